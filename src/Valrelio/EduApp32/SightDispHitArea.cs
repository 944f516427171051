using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// Highlight of a scenery piece while it is placed or moved: white where it may go, red where
	/// it overlaps or leaves the floor, as DispHitArea does for rails, plus the move arrows around
	/// the selected piece. It sits beside the piece's IndependentSight_Collider and stays active;
	/// only its renderer and the arrows object are switched.
	/// </summary>
	public class SightDispHitArea : MonoBehaviour
	{
		public Material CautionWhite;
		public Material CautionRed;
		public Renderer DispHitAreaObj;
		public GameObject ArrowsObj;	// 移動用の矢印（表示のみ、コライダーなし）

		/// <summary>
		/// 0–255 scale, divided by 255 for iTween, as in DispHitArea.
		/// </summary>
		float AlphaOn = 120;

		void Awake()
		{
			// Hidden until a caller turns it on.
			TurnOff();
			TurnOffArrows();
		}

		public void TurnOn()
		{
			iTween.Stop(DispHitAreaObj.gameObject);
			DispHitAreaObj.enabled = true;
			DispHitAreaObj.material = CautionWhite;
			iTween.FadeTo(DispHitAreaObj.gameObject, iTween.Hash("alpha", (AlphaOn / 255), "time", 0f));
		}

		public void TurnOnForWarning()
		{
			iTween.Stop(DispHitAreaObj.gameObject);
			DispHitAreaObj.enabled = true;
			DispHitAreaObj.material = CautionRed;
			iTween.FadeTo(DispHitAreaObj.gameObject, iTween.Hash("alpha", (AlphaOn / 255), "time", 0f));
		}

		public void TurnOff()
		{
			iTween.Stop(DispHitAreaObj.gameObject);
			DispHitAreaObj.enabled = false;
		}

		public void TurnOnArrows()
		{
			ArrowsObj.SetActive(true);
		}

		public void TurnOffArrows()
		{
			ArrowsObj.SetActive(false);
		}
	}
}
