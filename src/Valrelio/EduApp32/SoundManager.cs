/*
 * Plays looping background music and one-shot sound effects from one scene object. Each has an
 * on/off flag that Awake restores from PlayerPrefs and the setters write back. Instance finds the
 * component in the scene on first access, and any other copy destroys its own GameObject. Music
 * uses the object's existing AudioSource, while Start adds a second AudioSource for effects, so
 * playSE and the zoom methods depend on Start having run.
 */
using System;
using UnityEngine;

namespace Valrelio.EduApp32 {
    public class SoundManager : MonoBehaviour {

        //Singleton with lazy initialization
        static SoundManager instance;
        /// <summary>
        /// The scene lookup repeats on every access while the cached reference is null; if none
        /// exists, an error is logged and null is returned.
        /// </summary>
        public static SoundManager Instance {
            get {
                if (instance == null)
                {
                    Type t = typeof(SoundManager);
                    instance = (SoundManager)FindObjectOfType(t);
                    if (instance == null)
                    {
                        Debug.LogError(t + " をアタッチしているGameObjectはありません");
                    }
                }

                return instance;
            }
        }

        public bool isPlayBGM;
        public bool isPlaySE;

        public AudioClip bgm_Title;
        public AudioClip[] bgm_Plays;

        private AudioSource seAudioSource;

        public AudioClip se_common_btn;
        public AudioClip se_common_error;

        public AudioClip se_btn_zoomin;
        public AudioClip se_btn_zoomout;

        public AudioClip se_PinTouch;
        public AudioClip se_RailSetOk;
        public AudioClip se_Trash;

        public AudioClip se_ObjSelect;
        public AudioClip se_ModeBtn;
        public AudioClip se_SightButtonOK;

        public AudioClip se_trainSelectChangeDirection;

        public AudioClip se_Cancel;
        public AudioClip se_WindowOpen;
        public AudioClip se_ThumbSelect;

        public AudioClip se_Cheer;
        public AudioClip se_CameraAngleChange;

        private float seBtnZoomInSoundTime = 0f;
        private float seBtnZoomOutSoundTime = 0f;

        private void Awake() {
            // A copy that is not the one Instance found removes its whole GameObject and skips
            // loading the preferences.
            if (this != Instance) {
                Destroy(this.gameObject);
                Debug.LogWarning(
                    typeof(SoundManager) +
                    " は既に他のGameObjectにアタッチされているため、コンポーネントを破棄しました." +
                    " アタッチされているGameObjectは " + Instance.gameObject.name + " です."
                );
                return;
            }

            // A missing key defaults to 1, so music and effects start enabled; any stored value
            // above zero counts as on.
            int isPlayBGMConfig = PlayerPrefs.GetInt("prefKeySound", 1);
            if (isPlayBGMConfig>0) {
                isPlayBGM = true;
            } else {
                isPlayBGM = false;
            }

            int isPlaySEConfig = PlayerPrefs.GetInt("prefKeySE", 1);
            if (isPlaySEConfig>0) {
                isPlaySE = true;
            } else {
                isPlaySE = false;
            }
        }

        private void Start() {
            initSE();
        }

        private void Update() {
        }

        /// <summary>
        /// Stores 1 or 0 and saves at once, so Awake restores the choice on the next launch;
        /// setIsPlaySE uses the same scheme under its own key.
        /// </summary>
        public void setIsPlayBGM(bool setValue) {
            isPlayBGM = setValue;
            if (isPlayBGM) {
                PlayerPrefs.SetInt("prefKeySound", 1);
                PlayerPrefs.Save();
            } else {
                PlayerPrefs.SetInt("prefKeySound", 0);
                PlayerPrefs.Save();
            }
        }

        public void setIsPlaySE(bool setValue) {
            isPlaySE = setValue;
            if (isPlaySE) {
                PlayerPrefs.SetInt("prefKeySE", 1);
                PlayerPrefs.Save();
            } else {
                PlayerPrefs.SetInt("prefKeySE", 0);
                PlayerPrefs.Save();
            }
        }

        public void playBGM(AudioClip audioClip) {
            MyDebug.Log ("playBGM");
            // When music is off, the request is dropped, not queued; turning music back on later
            // does not start a track by itself.
            if (!isPlayBGM) {
                return;
            }
            // A request for the clip that is already playing is ignored, so repeated calls do not
            // restart the track; the same clip while stopped is scheduled again.
            if (this.GetComponent<AudioSource>().clip==audioClip) {
                if (this.GetComponent<AudioSource>().isPlaying) {
                    return;
                }
            }
            this.GetComponent<AudioSource>().clip = audioClip;
            this.GetComponent<AudioSource>().loop = true;
            this.GetComponent<AudioSource>().volume = 0.4f;
            // Playback begins half a second after the current DSP time, not immediately.
            this.GetComponent<AudioSource>().PlayScheduled(AudioSettings.dspTime + 0.5f);
        }

        public void stopBGM() {
            MyDebug.Log ("stopBGM");
            this.GetComponent<AudioSource>().Stop();
        }

        /// <summary>
        /// Muting leaves the track running silently, unlike stopBGM, so unmuteBGM continues from
        /// the current position.
        /// </summary>
        public void muteBGM() {
            this.GetComponent<AudioSource>().mute = true;
        }
        public void unmuteBGM() {
            this.GetComponent<AudioSource>().mute = false;
        }

        public void initSE() {
            // Each call adds another AudioSource; a spatialBlend of 0 makes effects fully 2D.
            seAudioSource = this.gameObject.AddComponent<AudioSource>();
            seAudioSource.spatialBlend = 0;
        }

        public void playSE(AudioClip clip) {
            if (!isPlaySE) {
                return;
            }
            seAudioSource.PlayOneShot(clip);
        }

        public void playSEBtnZoomIn() {
            if (!isPlaySE) {
                return;
            }
            // Meant to be called every frame while the button is held. The countdown falls by the
            // frame time, and a new one-shot starts only once the last clip's length has passed.
            // For example, a 0.3 s clip at 60 fps replays about every 18 frames. The remainder
            // persists between presses, so the next press may wait for it.
            seBtnZoomInSoundTime-=Time.deltaTime;
            if (seBtnZoomInSoundTime<=0) {
                seAudioSource.PlayOneShot(se_btn_zoomin);
                seBtnZoomInSoundTime = se_btn_zoomin.length;
            }
        }

        public void playSEBtnZoomOut() {
            if (!isPlaySE) {
                return;
            }
            // Same throttling as zoom-in, with its own countdown.
            seBtnZoomOutSoundTime-=Time.deltaTime;
            if (seBtnZoomOutSoundTime<=0) {
                seAudioSource.PlayOneShot(se_btn_zoomout);
                seBtnZoomOutSoundTime = se_btn_zoomout.length;
            }
        }
    }
}
