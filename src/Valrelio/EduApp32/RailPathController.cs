/*
 * Moves its GameObject along a chain of connected rails each frame. distance, the position along
 * the current RailPath, rises or falls by speed times deltaTime according to Direction, and
 * RailPathDefine turns it into an index of sampled points to interpolate between. When distance
 * passes either end, the pin at that tip supplies the connected rail; with none the mover
 * reverses, otherwise targetPath switches and distance and Direction are remapped by which tip of
 * the new rail was entered.
 */
using UnityEngine;
using Valrelio.EduApp32;
using UnityEngine.Events;

namespace Valrelio.EduApp32 {
	public class RailPathController : MonoBehaviour {
		/// <summary>
		/// Invoked through hanten when the mover enters a rail laid the opposite way to its travel;
		/// turning back at a dead end does not invoke it.
		/// </summary>
		public UnityEvent OnHanten;
		public RailPath targetPath;
		public float distance;
		public int idx;

		private RailPath nextTargetPath;
		private Rail nextTargetRail;
		private Tip endTipOfDirection,nextTip,nextTip2;
		private Vector3 targetLocalPosition;
		private Vector3 localLookDirection;
		/// <summary>
		/// At a branch pin this controller takes whatever rail forwardCon is on, so movers chained
		/// by forwardCon take the same branch.
		/// </summary>
		public RailPathController forwardCon;
		public bool enabled = true;

		/// <summary>
		/// 1 moves toward the end tip with distance rising; any other value is handled as backward.
		/// </summary>
		public int Direction = 1;

		public float speed = 0.1f;

		// Use this for initialization
		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
			if (!enabled) {
				return;
			}
			if (targetPath == null) {
				return;
			}
			
			if (Direction == 1) {
				distance += speed * Time.deltaTime;
			}
			else {
				distance -= speed * Time.deltaTime;
			}
			// Example: with an interval of 0.1, distance 0.35 gives idx 3.
			idx = (int)(distance / RailPathDefine.interval [targetPath.railTypeI]);
			if (Direction == 1) {
				if (idx >= RailPathDefine.PathVecs [targetPath.railTypeI].Length - 1) {
					endTipOfDirection = targetPath.cachedRail.getEndTip ();
					nextTip = endTipOfDirection.belongPin.getConnectTip (endTipOfDirection);
					// No rail connected: the mover turns back and idx is clamped to the last
					// sample.
					if (nextTip == null) {
						Direction = -1;
						idx = RailPathDefine.PathVecs [targetPath.railTypeI].Length - 1;
					} else {
						if (endTipOfDirection.belongPin.isBranch (endTipOfDirection) && forwardCon != null) {
							nextTargetRail = forwardCon.targetPath.cachedRail;
							nextTip = endTipOfDirection.belongPin.pointTipBranchL;
							nextTip2 = endTipOfDirection.belongPin.pointTipBranchR;
						} else {
							nextTargetRail = nextTip.getRail ();
							nextTip2 = null;
						}
						nextTargetPath = nextTargetRail.railPath;
						// Entered at its start, the overshoot carries on forward: with a current
						// length of 1.0 and distance 1.03 the new distance is 0.03. Entered at its
						// end, it becomes the new length minus 0.03, travel turns backward and
						// OnHanten fires.
						if (nextTip == nextTargetRail.getStartTip () || nextTip2 == nextTargetRail.getStartTip ()) {
							distance -= RailPathDefine.length [targetPath.railTypeI];
							Direction = 1;
						} else {
							distance -= RailPathDefine.length [targetPath.railTypeI];
							distance = RailPathDefine.length [nextTargetPath.railTypeI] - distance;
							Direction = -1;
							hanten ();
						}
						idx = (int)(distance / RailPathDefine.interval [nextTargetPath.railTypeI]);
						targetPath = nextTargetPath;
					}
				}
			} else {
				// Backward travel leaves at the start tip and -distance is the overshoot, so -0.02
				// becomes 0.02 forward when entering a start tip, with OnHanten, or the new length
				// minus 0.02 backward when entering an end tip.
				if (distance <= 0) {
					endTipOfDirection = targetPath.cachedRail.getStartTip ();
					nextTip = endTipOfDirection.belongPin.getConnectTip (endTipOfDirection);
					if (nextTip == null) {
						Direction = 1;
						idx = 0;
					} else {
						if (endTipOfDirection.belongPin.isBranch (endTipOfDirection) && forwardCon != null) {
							nextTargetRail = forwardCon.targetPath.cachedRail;
							nextTip = endTipOfDirection.belongPin.pointTipBranchL;
							nextTip2 = endTipOfDirection.belongPin.pointTipBranchR;
						} else {
							nextTargetRail = nextTip.getRail ();
							nextTip2 = null;
						}
						nextTargetPath = nextTargetRail.railPath;
						if (nextTip == nextTargetRail.getStartTip () || nextTip2 == nextTargetRail.getStartTip ()) {
							distance = -distance;
							Direction = 1;
							hanten ();
						} else {
							distance = -distance;
							distance = RailPathDefine.length [nextTargetPath.railTypeI] - distance;
							Direction = -1;
						}
						idx = (int)(distance / RailPathDefine.interval [nextTargetPath.railTypeI]);
						targetPath = nextTargetPath;
					}
				}
			}
			// Only logged. A negative idx still throws on the indexing below.
			if (idx < 0 || idx > RailPathDefine.PathVecs [targetPath.railTypeI].Length - 1) {
				Debug.LogError("Error:"+idx);
			}
			targetLocalPosition = RailPathDefine.PathVecs [targetPath.railTypeI] [idx];
			// Clamped to the second-to-last sample so idx + 1 stays in range for the segment
			// direction.
			if (idx > RailPathDefine.PathVecs [targetPath.railTypeI].Length - 2) {
				idx = RailPathDefine.PathVecs [targetPath.railTypeI].Length - 2;
			}
			// Starts at sample idx and moves the remainder of distance past that sample along the
			// unit direction toward the next sample; TransformPoint below then turns this
			// path-local point into world space.
			targetLocalPosition = RailPathDefine.PathVecs [targetPath.railTypeI] [idx] + (distance % RailPathDefine.interval [targetPath.railTypeI]) * (RailPathDefine.PathVecs [targetPath.railTypeI] [idx + 1] - RailPathDefine.PathVecs [targetPath.railTypeI] [idx]).normalized;
			transform.position = targetPath.cachedTransform.TransformPoint (targetLocalPosition);
			if (Direction == 1) {
				localLookDirection = RailPathDefine.PathVecs [targetPath.railTypeI] [idx + 1] - RailPathDefine.PathVecs [targetPath.railTypeI] [idx];
				transform.rotation = Quaternion.LookRotation (targetPath.cachedTransform.TransformDirection (localLookDirection));
			} else {
				localLookDirection = RailPathDefine.PathVecs [targetPath.railTypeI] [idx + 1] - RailPathDefine.PathVecs [targetPath.railTypeI] [idx];
				transform.rotation = Quaternion.LookRotation (targetPath.cachedTransform.TransformDirection (localLookDirection));
			}
		}

		public void hanten() {
			if (OnHanten != null) {
				OnHanten.Invoke ();
			}
		}
	}
}
