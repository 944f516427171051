/*
 * Moves this object each frame along a chain of connected rails. It advances distance by speed in
 * the sense given by Direction and turns it into an index into the rail type's point list. At a
 * rail's end (going forward) or its start (going backward), it follows the tip connected through
 * that tip's pin. With no connection it reverses in place; otherwise it carries the overshoot onto
 * the next rail, calling hanten whenever that flips Direction.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Valrelio.EduApp32
{
	public class RailPathController1 : MonoBehaviour
	{
		public UnityEvent OnHanten;

		public RailPath targetPath;
		/// <summary>
		/// Measured from the current rail's start; Direction 1 increases it and any other value
		/// decreases it.
		/// </summary>
		public float distance;
		public int idx;

		private RailPath nextTargetPath;
		private Tip endTipOfDirection;
		private Tip nextTip;

		private Vector3 targetLocalPosition;
		private Vector3 localLookDirection;

		/// <summary>
		/// This hides the inherited Behaviour.enabled, so clearing it only stops the movement in
		/// Update.
		/// </summary>
		public bool enabled = true;
		public int Direction = 1;
		public float speed = 0.1f;

		public RailPathController nextCon;
		public RailPathController prevCon;

		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{
			if (!enabled) return;

			if (targetPath == null) return;

			if (Direction == 1) distance += speed * Time.deltaTime;
			else distance -= speed * Time.deltaTime;

			// For example, interval 0.5 and distance 1.2 give segment idx 2.
			idx = (int)(distance / RailPathDefine.interval[targetPath.railTypeI]);

			if (Direction == 1)
			{
				if (idx >= RailPathDefine.PathVecs[targetPath.railTypeI].Length - 1) 
				{
					endTipOfDirection = targetPath.cachedRail.getEndTip ();
					nextTip = endTipOfDirection.belongPin.getConnectTip (endTipOfDirection);

					if (nextTip == null) 
					{
						// Dead end: reverse on the same rail with idx clamped to the last point.
						Direction = -1;
						idx = RailPathDefine.PathVecs[targetPath.railTypeI].Length - 1;
					} else
					{
						nextTargetPath = nextTip.getRail ().railPath;

						if (nextTip == nextTip.getRail ().getStartTip ()) 
						{
							// Keeps only the overshoot, e.g. length 10 and distance 10.3 leave 0.3
							// from the next rail's start.
							distance -=  RailPathDefine.length [targetPath.railTypeI];
			
							Direction = 1;
						} else
						{
							distance -=  RailPathDefine.length [targetPath.railTypeI];
							// Entered at its end tip, so the overshoot counts back from that
							// rail's length, e.g. 0.3 on length 8 gives 7.7.
							distance = RailPathDefine.length [nextTargetPath.railTypeI] - distance;

							Direction = -1;
							hanten ();
						}
						idx = (int)(distance / RailPathDefine.interval[nextTargetPath.railTypeI]);					
						targetPath = nextTargetPath;
					}

				}
			} 
				else
			{
				if(distance <= 0f)
				{
					endTipOfDirection = targetPath.cachedRail.getStartTip ();
					nextTip = endTipOfDirection.belongPin.getConnectTip (endTipOfDirection);

					if (nextTip == null) 
					{
						Direction = 1;
						idx = 0;
					} else
					{
						nextTargetPath = nextTip.getRail ().railPath;

						if (nextTip == nextTip.getRail ().getStartTip ()) 
						{
							// Going backward the overshoot is negative, so -0.2 becomes 0.2 past
							// the next rail's start.
							distance = - distance;
							Direction = 1;
							hanten ();
						} else
						{
							distance = - distance;
							// Entered at its end tip, e.g. 0.2 on length 8 gives 7.8 while travel
							// stays backward.
							distance = RailPathDefine.length [nextTargetPath.railTypeI] - distance;
							Direction = -1;
						}
						idx = (int)(distance / RailPathDefine.interval[nextTargetPath.railTypeI]);
						targetPath = nextTargetPath;
					}
				}	
			}

			if (idx < 0 || idx > RailPathDefine.PathVecs[targetPath.railTypeI].Length - 1) 
			{
				Debug.LogError ("Error:" + idx);
			}

			targetLocalPosition = RailPathDefine.PathVecs[targetPath.railTypeI][idx];

			// Keeps idx + 1 a valid point for interpolation and facing.
			if (idx > RailPathDefine.PathVecs[targetPath.railTypeI].Length - 2) 
			{
				idx = RailPathDefine.PathVecs[targetPath.railTypeI].Length - 2;
			}

			// For example, distance 1.2 with interval 0.5 places the object 0.2 along the unit
			// direction from point idx.
			targetLocalPosition = RailPathDefine.PathVecs[targetPath.railTypeI][idx] +
				(distance % RailPathDefine.interval[targetPath.railTypeI]) *
				(RailPathDefine.PathVecs[targetPath.railTypeI][idx + 1] - RailPathDefine.PathVecs[targetPath.railTypeI][idx]).normalized;

			transform.position = targetPath.cachedTransform.TransformPoint(targetLocalPosition);

			// Either way the object faces from point idx toward idx + 1, converted to world space.
			if (Direction == 1) 
			{
				localLookDirection =
					(RailPathDefine.PathVecs [targetPath.railTypeI] [idx + 1] - RailPathDefine.PathVecs [targetPath.railTypeI] [idx]);
				
				transform.rotation = Quaternion.LookRotation (targetPath.cachedTransform.TransformDirection (localLookDirection));
			} else 
			{
				localLookDirection =
					(RailPathDefine.PathVecs [targetPath.railTypeI] [idx + 1] - RailPathDefine.PathVecs [targetPath.railTypeI] [idx]);
				
				transform.rotation = Quaternion.LookRotation (targetPath.cachedTransform.TransformDirection (localLookDirection));
			}
		}

		public void hanten()
		{
			if(OnHanten != null)
				OnHanten.Invoke();
		}
	}
}
