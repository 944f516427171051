using UnityEngine;

namespace Valrelio.EduApp32.Sight.Define
{
	/// <summary>
	/// Has no behaviour; Start and Update are empty.
	/// </summary>
	public class Tree1 : MonoBehaviour {

		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
		
		}
	}
}
