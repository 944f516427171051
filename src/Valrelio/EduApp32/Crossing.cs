using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// Level crossing attachment (Crossing1, Crossing2). Trains call BarClose every frame while a
	/// wagon is on the crossing rail or it is the next rail ahead; nothing calls an open, so the
	/// bars rise again by themselves once the calls have stopped for a while, and at once when
	/// play is no longer running.
	/// </summary>
	public class Crossing : MonoBehaviour
	{
		/// <summary>
		/// Bar pivots. Open the arm stands up along local +y (local z 0); closed the pivot is
		/// turned to local z -90, which lays the arm along its local +x across the road. Turn a
		/// pivot about y to choose which way its arm goes down.
		/// </summary>
		public GameObject[] Bars;

		const float openDelay = 1.0f;	// 最後のBarCloseから遮断機が上がるまでの秒数
		const float barTime = 0.8f;

		bool isClosed;
		float lastCloseTime;

		void Update()
		{
			if (!isClosed) {
				return;
			}

			bool isPlaying = GameController.Instance == null || GameController.Instance.state == GameController.STATE.TRAIN_PLAY;
			if (!isPlaying || Time.time - lastCloseTime > openDelay) {
				BarOpen();
			}
		}

		public void BarClose()
		{
			lastCloseTime = Time.time;
			if (isClosed) {
				return;
			}
			isClosed = true;
			foreach (GameObject bar in Bars) {
				iTween.Stop(bar);
				iTween.RotateTo(bar, iTween.Hash("z", -90f, "islocal", true, "time", barTime, "easetype", "easeOutExpo"));
			}
		}

		void BarOpen()
		{
			isClosed = false;
			foreach (GameObject bar in Bars) {
				iTween.Stop(bar);
				iTween.RotateTo(bar, iTween.Hash("z", 0f, "islocal", true, "time", barTime, "easetype", "easeOutExpo"));
			}
		}
	}
}
