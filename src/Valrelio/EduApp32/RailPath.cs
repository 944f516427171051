using UnityEngine;
using Valrelio.EduApp32;

namespace Valrelio.EduApp32 {
	/// <summary>
	/// Marker on a rail's path object. It holds the rail type that selects the shared path tables
	/// in RailPathDefine.
	/// </summary>
	public class RailPath : MonoBehaviour {
		public Transform cachedTransform;
		public Rail cachedRail;

		public RAIL_TYPE railType;
		public int railTypeI {
			get{ return (int)railType; }
			set{ railType = (RAIL_TYPE)value; }
		}

		// Use this for initialization
		void Start () {
			cachedTransform = transform;
			// Assumes the path sits two levels below its Rail. Another hierarchy leaves cachedRail
			// null.
			cachedRail = transform.parent.parent.GetComponent<Rail> ();
		}
	
		// Update is called once per frame
		void Update () {
		
		}
	}
}
