using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// Scene singleton that puts the placement arrows at a selected pin. Instances past the first
	/// remove only this component.
	/// </summary>
	public class ArrowsBuilder : MonoBehaviour
	{
		private static ArrowsBuilder instance = null;

		public static ArrowsBuilder Instance
		{
			get { return instance; }
		}

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else
			{
				Destroy(this);
			}
		}

		/// <summary>
		/// _dir is the tip's world direction, from the pin into the tip's rail. The arrows face the
		/// other way, where a new rail built from that tip would run. They go under hitTest, so
		/// destroyHitTest clears them together with their probe rails.
		/// </summary>
		public GameObject InstantiateArrowsObject(Vector3 _pos, DIRECTION _dir, Pin _pin, Tip _tip)
		{
			GameObject gameObj = Instantiate(PrefabHolder.Instance.arrowsPrefab);
			gameObj.name = PrefabHolder.Instance.arrowsPrefab.name;
			Arrows self = gameObj.GetComponent<Arrows>();
			self.fromDirection = _dir;
			self.targetPin = _pin;
			self.targetTip = _tip;

			Transform tran = gameObj.transform;
			tran.parent = PrefabHolder.Instance.hitTest.transform;
			tran.position = _pos;
			// Same turn as a rail model: local +x points along the new rail's heading.
			tran.rotation = Quaternion.AngleAxis(RailHelper.getDegree(RailHelper.getInverseDirection(_dir)), Vector3.down);
			tran.localScale = Vector3.one;

			return gameObj;
		}
	}
}
