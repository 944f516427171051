/*
 * Reports wagon contact to the owning pin. While enabled, a trigger from a collider named
 * WagonCollider sets wagonHit on the Pin two levels up the hierarchy, and the pin's switch
 * coroutine reads that flag to refuse a switch.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
	public class PointWagonCollider : MonoBehaviour {
	
		//===============================
		// unity基本関数
		//===============================
		void Start () 
		{
		}
		
		void Update () 
		{
		}
		

		//===============================
		// public 関数定義
		//===============================

		public void OnTriggerEnter( Collider other )
		{
			if (other.name == "WagonCollider") {
				Debug.Log ("OnTriggerEnter other.name:" + other.name);
				transform.parent.parent.GetComponent<Pin>().wagonHit = true;
			}
		}
		
		public void OnTriggerStay( Collider other )
		{
			if (other.name == "WagonCollider") {
				Debug.Log ("OnTriggerStay other.name:" + other.name);
				transform.parent.parent.GetComponent<Pin>().wagonHit = true;
			}
		}
	}
}
