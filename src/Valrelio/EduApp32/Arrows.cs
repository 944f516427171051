using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// The placement arrows at a selected pin, one per destination, made by ArrowsBuilder. An arrow
	/// is shown only when a probe rail for it fits; a tap on it builds that rail from the pin.
	/// </summary>
	public class Arrows : MonoBehaviour
	{
		//===============================
		// public 変数宣言
		//===============================
		public DIRECTION fromDirection;		// Tipのワールド方向（Pinから既存レールへ）。新レールはこの逆へ伸びる
		public Pin targetPin;
		public Tip targetTip;

		//===============================
		// private 変数宣言
		//===============================
		// Child objects holding each arrow (its tap collider sits four levels below), in probe order.
		static readonly string[] arrowNames = { "Forward", "ForwardLeft", "ForwardRight", "ForwardUp", "ForwardDown" };
		static readonly DESTINATION[] arrowDestinations = { DESTINATION.STRAIGHT, DESTINATION.TURNLEFT, DESTINATION.TURNRIGHT, DESTINATION.UP, DESTINATION.DOWN };

		// Probe rails of two sets would hit each other, so only one set probes at a time.
		static Arrows probingArrows = null;

		bool isShortForward;	// 通常の直線が置けず短い直線(S2)なら置ける

		//===============================
		// public 関数定義
		//===============================
		public void showArrows()
		{
			for (int i = 0; i < arrowNames.Length; i++) {
				setArrowActive(i, false);
			}
			StartCoroutine(_showArrows());
		}

		public void tapArrowForward()
		{
			buildRail(DESTINATION.STRAIGHT, isShortForward);
		}

		public void tapArrowForwardLeft()
		{
			buildRail(DESTINATION.TURNLEFT, false);
		}

		public void tapArrowForwardRight()
		{
			buildRail(DESTINATION.TURNRIGHT, false);
		}

		public void tapArrowForwardUp()
		{
			buildRail(DESTINATION.UP, false);
		}

		public void tapArrowForwardDown()
		{
			buildRail(DESTINATION.DOWN, false);
		}

		//===============================
		// private 関数定義
		//===============================
		/// <summary>
		/// Probes the candidate destinations one after another with a probe rail under hitTest and
		/// shows each arrow whose rail fits. The probes are left there, inert, until destroyHitTest.
		/// </summary>
		IEnumerator _showArrows()
		{
			while (probingArrows != null && probingArrows != this) {
				yield return null;
			}
			probingArrows = this;

			RailBuilderForRailHitTest probe = GetComponent<RailBuilderForRailHitTest>();
			if (probe == null) {
				probe = gameObject.AddComponent<RailBuilderForRailHitTest>();
			}
			// The rails already at this pin touch every probe at its start, so they are not hits.
			probe.excludeRails = targetPin.getRails();
			Vector3 pos = targetPin.transform.position;

			for (int i = 0; i < arrowNames.Length; i++) {
				DESTINATION dest = arrowDestinations[i];
				if (!isCandidate(dest)) {
					continue;
				}

				probe.usableRail = false;
				yield return StartCoroutine(probe.InstantiateTestRailObject(pos, fromDirection, dest, false));
				bool usable = probe.usableRail;

				// 直線が置けない場合は短い直線(S2)を試す（軸方向のみ）
				if (!usable && dest == DESTINATION.STRAIGHT
				 && RailHelper.getRailType(fromDirection, dest, pos, true) == RAIL_TYPE.S2) {
					probe.usableRail = false;
					yield return StartCoroutine(probe.InstantiateTestRailObject(pos, fromDirection, dest, true));
					usable = probe.usableRail;
					isShortForward = usable;
				}

				setArrowActive(i, usable);
			}

			probingArrows = null;
		}

		/// <summary>
		/// Rules the probes cannot see, since the pin's own rails are excluded from them. A rail
		/// already leaving the pin on the arrows' side (a through pin) may only get a branch beside
		/// it: not its own destination, and none beside a slope. Slopes start only from a loose end
		/// that has no slope, and go down only above the ground (level 1).
		/// </summary>
		bool isCandidate(DESTINATION dest)
		{
			if (dest == DESTINATION.UP || dest == DESTINATION.DOWN) {
				if (targetPin.tips.Count != 1 || targetPin.isExistSlope()) {
					return false;
				}
				return dest == DESTINATION.UP || targetPin.level >= 2;
			}

			// A pin with arrows has at most two tips, so there is at most one such tip.
			foreach (Tip sideTip in targetPin.getOppositeTips(targetTip)) {
				Rail sideRail = sideTip.getRail();
				if (sideRail.isSlope() || sideRail.getDestinationFromTip(sideTip) == dest) {
					return false;
				}
			}
			return true;
		}

		void setArrowActive(int index, bool val)
		{
			Transform arrow = transform.Find(arrowNames[index]);
			if (arrow != null) {
				arrow.gameObject.SetActive(val);
			}
		}

		/// <summary>
		/// Builds the rail from the pin as placed track, and tells the scene's controller in the
		/// same frame, so its destroyHitTest clears these arrows before the new rail's pinSetting
		/// selects the next pin.
		/// </summary>
		void buildRail(DESTINATION dest, bool isShort)
		{
			RailBuilder.Instance.InstantiateRailObject(targetPin.transform.position, fromDirection, dest, false, isShort);
			GameObject.Find("GameController").SendMessage("tapArrowAfter", SendMessageOptions.DontRequireReceiver);
		}
	}
}
