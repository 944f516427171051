/*
 * Plays a train's start, driving, brake and stop sounds on four AudioSources. Each play method
 * first stops all four, so only one sequence sounds at a time, and when sound effects are off the
 * play methods only stop playback.
 */
using UnityEngine;

//列車の音を鳴らすコンポーネント

namespace Valrelio.EduApp32{
	public class TrainSound : MonoBehaviour {
		public AudioSource as_start;
		public AudioSource as_driving;
		public AudioSource as_brake;
		public AudioSource as_stop;
		public bool isPlaySE = true;

		// Use this for initialization
		void Start () {
			// Copied once in Start, so a later change in SoundManager is not seen unless this
			// field is set again.
			isPlaySE = SoundManager.Instance.isPlaySE;
		}
		
		// 発車音を鳴らした後、走行音を鳴らす
		public void trainStart(){
			if (isPlaySE) {
				soundStop();
				as_start.Play ();
				// Driving is scheduled on the DSP clock to begin 0.1 s after the start clip ends;
				// with a 2.5 s clip it begins 2.6 s after this call.
				as_driving.PlayScheduled (AudioSettings.dspTime + as_start.clip.length + 0.1f);
			}else{
				soundStop();
			}
		}
		//故障して止まる音を鳴らす
		public void trainStop(){
			MyDebug.Log ("trainStop");
			if (isPlaySE) {
				soundStop();
				as_brake.Play ();
			}else{
				soundStop();
			}
		}
		//所定の位置に止まり音を鳴らす
		public void trainStop2(){
			MyDebug.Log ("trainStop2");
			if (isPlaySE) {
				soundStop();
				as_stop.Play ();
			}else{
				soundStop();
			}
		}
		//列車音をすべて止める
		public void soundStop(){
			as_start.Stop ();
			as_driving.Stop ();
			as_brake.Stop ();
			as_stop.Stop ();
		}

        //音量の設定
		public void setVolumeLarge(){
			// With Linear rolloff the sound fades to silence at maxDistance: 100 here, against 40
			// in setVolumeSmall.
			as_start.rolloffMode = AudioRolloffMode.Linear;
			as_start.maxDistance = 100f;
			as_driving.rolloffMode = AudioRolloffMode.Linear;
			as_driving.maxDistance = 100f;
			as_brake.rolloffMode = AudioRolloffMode.Linear;
			as_brake.maxDistance = 100f;
			as_stop.rolloffMode = AudioRolloffMode.Linear;
			as_stop.maxDistance = 100f;
		}
		//音量の設定
		public void setVolumeSmall(){
			as_start.rolloffMode = AudioRolloffMode.Linear;
			as_start.maxDistance = 40f;
			as_driving.rolloffMode = AudioRolloffMode.Linear;
			as_driving.maxDistance = 40f;
			as_brake.rolloffMode = AudioRolloffMode.Linear;
			as_brake.maxDistance = 40f;
			as_stop.rolloffMode = AudioRolloffMode.Linear;
			as_stop.maxDistance = 40f;
		}
	}
}
