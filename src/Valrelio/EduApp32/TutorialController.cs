/*
 * Runs a scripted, step-by-step tutorial scene. Awake picks the locale-specific UI objects and
 * loads a tab-separated caption table. Start sets up the cameras and panels, loads a template
 * world and begins scenario 1010. Each tutorial step is a numbered scenario id: Senario stores it
 * and starts the _Senario coroutine, which shows a caption, points an arrow at a world spot or UI
 * widget, and toggles buttons. Player actions move the id on: the caption OK button,
 * pin/arrow/rail taps resolved by raycast in OnPress, and the play, drive, stop and train-selector
 * buttons. A three-value STATE, switched through changeState's leave/enter hooks, decides which
 * pins, cameras and trains are active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Valrelio.EduApp32 {
    public class TutorialController : MonoBehaviour {

        /// <summary>
        /// Singleton slot filled by the first instance to run Awake; a later instance removes its
        /// own component instead of replacing this reference.
        /// </summary>
        private static TutorialController instance = null;
        public static TutorialController Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Three editing modes. changeState runs the leave hook of the old value, records it in
        /// prev_state, then runs the enter hook of the new value.
        /// </summary>
        public enum STATE {
            RAIL,
            TRAIN_PLAY,
            ADD_TRAIN
        }
        /// <summary>
        /// Kept so enter hooks can react to where they came from: changeStateRailFirst calls
        /// StateRailEnter only when arriving from TRAIN_PLAY, and changeStatePlayFirst starts the
        /// trains only when arriving from RAIL.
        /// </summary>
        public STATE prev_state;
        public STATE state;

        public enum CAMERA_STATE {
            AUTO,
            MANUAL
        }

        /// <summary>
        /// While AUTO, Update asks the orbit component to re-aim at its target every frame. MANUAL
        /// leaves the camera to the joystick, pinch and zoom buttons. Several train actions switch
        /// it back to AUTO.
        /// </summary>
        public CAMERA_STATE cameraState = CAMERA_STATE.MANUAL;

        /// <summary>
        /// True while the camera rides on a wagon (camera index 2). LateUpdate then eases its
        /// rotation back to a base angle, and OnPress/OnDrag let a drag swivel it away from that
        /// angle.
        /// </summary>
        public bool isTrainPlayDrive = false;

        //ホーム画面では複数あり得る
        public Camera[] orbitCameras;
        /// <summary>
        /// The active entry of orbitCameras. The setCamera calls use index 0 for rail editing, 1
        /// for train play and 2 for driving. setCamera swaps this field and re-reads
        /// bl_CameraOrbit1 so both always refer to the same camera.
        /// </summary>
        public Camera orbitCamera;
        public bl_CameraOrbit1 bl_CameraOrbit1;
        public Light stageLight;

        public bool isSelectorAppear = false;


        // レール作成データ用
        GameObject createTrain_railTarget;
        /// <summary>
        /// Train being assembled on createTrain_railTarget, the rail the player tapped. Null means
        /// nothing is being built, and every createTrain_ method except selectTrain returns early
        /// in that case.
        /// </summary>
        GameObject createTrain_trainTarget;

        // 操作用
        Ray ray;
        /// <summary>
        /// Result of the last raycast. The release branch of OnPress reuses the ray built at press
        /// time.
        /// </summary>
        RaycastHit hit;
        /// <summary>
        /// Set only when a press hits layer 11. The release branch handles taps only while this is
        /// true, and always clears it afterwards.
        /// </summary>
        bool isFloorDrag = false;
        /// <summary>
        /// Set by OnDrag when a second finger appears during a floor drag. While it is set, Update
        /// turns the change in finger distance into zoom.
        /// </summary>
        bool isPinch = false;
        /// <summary>
        /// Floor hit point of the press, with y forced to 0.
        /// </summary>
        Vector3 prevDragFloorWorldPos;
        /// <summary>
        /// Assigned nowhere in the code shown.
        /// </summary>
        bool isPressHitArea = false;
        /// <summary>
        /// Orbit target position captured at press. At release it is compared with the current
        /// target position to tell a tap from a drag that moved the view.
        /// </summary>
        Vector3 firstPressWorldPos;

        //TrainPlayDrive
        bool isTrainPlayDriveDrag = false;
        /// <summary>
        /// Base drive-camera angles set by setCameraTarget. A drag adds offsets to them, and
        /// LateUpdate eases back to them once the drag ends.
        /// </summary>
        Vector3 trainPlayDriveCameraQuaternionEuler;
        /// <summary>
        /// Screen position of the press that started a drive-mode drag. OnDrag measures swipe
        /// distance from here.
        /// </summary>
        Vector2 firstPressScreenPos;

        // カメラ用
        Train[] cameraTargetTrains;
        /// <summary>
        /// Index into cameraTargetTrains. changeStatePlayFirst starts it at the last train, and
        /// changeCameraTarget steps it downward with wrap-around.
        /// </summary>
        int cameraTargetTrainIndex;

        

        //チュートリアル用
        Pin last_pin;
        /// <summary>
        /// deserializeWorld sets first_rail to the first loaded rail and last_pin to the last
        /// loaded pin. Scenarios 3020 and 2010 make them the only accepted tap targets.
        /// </summary>
        Rail first_rail;

        /// <summary>
        /// Set from outside through selectNextPin. Scenario 2050 calls selectPin on it, so it must
        /// be set by then.
        /// </summary>
        Pin created_pin;
        /// <summary>
        /// While non-null, OnPress accepts a pin tap only if the tapped Pin is this one. Scenario
        /// 2030 clears it.
        /// </summary>
        Pin senarioTargetPin;
        /// <summary>
        /// Same gate for rail taps. It is set in 3020 and cleared in 3030/3040.
        /// </summary>
        Rail senarioTargetRail;
        /// <summary>
        /// Counts the forward_left taps the script has used. At 0 a tap leads to 2040, and at 1 it
        /// leads to 2060. Scenarios 2040 and 2060 each add one, so from 2 on, further forward_left
        /// taps do nothing.
        /// </summary>
        int senarioArrowCount;

        /// <summary>
        /// Current step. actionCaptionOk reads it to choose the next step. Coroutines reread it
        /// after waits, so a newer Senario call cancels their follow-ups.
        /// </summary>
        int senario_id;

        public GameObject Back_ja;
        public GameObject Back_en;
        public GameObject Back_zh_TW;

        /// <summary>
        /// Backdrop chosen per locale in Awake. It is shown while the train selector opens and
        /// hidden when the selector finishes closing.
        /// </summary>
        GameObject Back;

        public GameObject BasicPanel;
        public GameObject TutorialPanel;

        bool isJA = false;

        /// <summary>
        /// Caption text keyed by the first column of the Strings-Howto file. _Senario looks up
        /// HOWTO keys directly, so a key missing from the loaded language file throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> csvDatas;

        //OrbitJoystick
        public Vector2 joyStickOrbitVec;
        public Camera nguiCamera;
        /// <summary>
        /// Clamp half-width of the joystick knob in its local units. Dividing the clamped offset by
        /// it gives each axis in -1..1. Example: an offset of (60, -20) clamps to (40, -20) and
        /// yields (1, -0.5).
        /// </summary>
        const float joyStickMoveLimit = 40.0f;
        public GameObject joyStickOrbit_en;
        public GameObject joyStickOrbit_ja;
        public GameObject joyStickOrbit_zh_TW;
        /// <summary>
        /// Joystick root chosen per locale in Awake. Update and releaseJoystickOrbit move its
        /// "Joystick" child.
        /// </summary>
        GameObject joyStickOrbit;
        bool isDragJoystickOrbit;
        /// <summary>
        /// Hold flags set by the press/release handlers. Update applies a zoom step and plays a
        /// sound on every frame while a flag stays set.
        /// </summary>
        bool isPressZoomIn;
        bool isPressZoomOut;



        public GameObject btn_start;
        public bool isRailButtonShow = false;

        public bool isTrainSelectorShow = false;
        public GameObject trainSelectBtnPrefab;

        /// <summary>
        /// Name of the locale subtree under BasicPanel: "JA", "zh_TW" or the default "EN". Awake
        /// copies it into BASE_NAME, which prefixes every BasicPanel lookup in this class.
        /// </summary>
        public string JA_OR_EN = "EN";
        public string jp_or_en = "en";
        string BASE_NAME = string.Empty;



        void Awake () {
            // Caps rendering at 30 fps. The LateUpdate lerp speed and the per-frame joystick and
            // zoom steps are all applied once per frame.
            Application.targetFrameRate = 30;
            // A duplicate controller destroys this component rather than its GameObject.
            if ( instance == null ) {
                instance = this;
            } else {
                Destroy( this );
            }

            // UI locale is chosen from PlatformUtility alone. The zh_TW branch keeps jp_or_en at
            // "en", and only the Japanese branch sets isJA.
            if ( PlatformUtility.isJP() ) {
                JA_OR_EN = "JA";
                jp_or_en = "jp";
                isJA = true;
                Back = Back_ja;
                add_train_buttons = add_train_buttons_ja;
                joyStickOrbit = joyStickOrbit_ja;
            } else if ( PlatformUtility.is_zh_TW() ) {
                JA_OR_EN = "zh_TW";
                Back = Back_zh_TW;
                add_train_buttons = add_train_buttons_zh_TW;
                joyStickOrbit = joyStickOrbit_zh_TW;
            } else {
                Back = Back_en;
                add_train_buttons = add_train_buttons_en;
                joyStickOrbit = joyStickOrbit_en;
            }

            //チュートリアル読み物データ
            csvDatas = new Dictionary<string, string>();
            // The caption language is chosen separately from the UI locale, from the system
            // language, and falls back to "en".
            string lang = "en";

            //各国語は作成した
            if ( Application.systemLanguage == SystemLanguage.French ) {
                // Each code picks a Resources file named Strings-Howto/<lang>.
                lang = "fr";
            } else if ( Application.systemLanguage == SystemLanguage.German ) {
                lang = "de";
            } else if ( Application.systemLanguage == SystemLanguage.Spanish ) {
                lang = "es";
            } else if ( Application.systemLanguage == SystemLanguage.Portuguese ) {
                lang = "pt";
            } else if ( Application.systemLanguage == SystemLanguage.Dutch ) {
                lang = "nl";
            }
            //各国語は作成してない
            else if ( Application.systemLanguage == SystemLanguage.Japanese ) {
                lang = "ja";
                // Bold caption text is applied for Japanese only on the iPhone player and the
                // macOS editor.
                if ( Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor ) {
                    TutorialPanel.transform.Find( "Caption/Text/Label" ).GetComponent<UILabel>().fontStyle = FontStyle.Bold;
                }
            } else if ( Application.systemLanguage == SystemLanguage.Korean ) {
                lang = "ko";
            } else if ( PlatformUtility.is_zh_TW() ) {
                // Reached only when the system language matched none of the earlier branches, so
                // an earlier match such as Korean wins even on a zh_TW platform.
                lang = "zh_TW";
            } else if ( Application.systemLanguage == SystemLanguage.ChineseTraditional ) {
                lang = "zh_TW";
            } else if ( Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.Chinese ) {
                lang = "zh_CN";
            } else if ( Application.systemLanguage == SystemLanguage.Vietnamese ) {
                lang = "vi";
            } else if ( Application.systemLanguage == SystemLanguage.Swedish ) {
                lang = "sv";
            } else if ( Application.systemLanguage == SystemLanguage.Russian ) {
                lang = "ru";
            } else if ( Application.systemLanguage == SystemLanguage.Polish ) {
                lang = "pl";
            } else if ( Application.systemLanguage == SystemLanguage.Italian ) {
                lang = "it";
            } else if ( Application.systemLanguage == SystemLanguage.Indonesian ) {
                lang = "id";
            } else if ( Application.systemLanguage == SystemLanguage.Czech ) {
                lang = "cs";
            }

            // If no file exists for lang, Resources.Load yields null and reading .text on the next
            // line throws.
            TextAsset textAsset = Resources.Load( "Strings-Howto/" + lang ) as TextAsset;
            StringReader textReader = new StringReader( textAsset.text );


            // Peek returns -1 at end of text, so every line is read, including a trailing line
            // without a newline.
            while ( textReader.Peek() > -1 ) {
                string line = textReader.ReadLine();
                string[] values = line.Split( '\t' );
                // Only lines that split into exactly two tab fields are kept. Add throws on a
                // duplicate key. "#####" becomes a line break, so "HOWTO001\tA#####B" stores
                // "A\nB" under HOWTO001.
                if ( values.Length == 2 ) {
                    csvDatas.Add( values[ 0 ], values[ 1 ].Replace( "#####", "\n" ) );  //key=Eng
                }
            }
            // Set last, so every Find path built from BASE_NAME afterwards uses the chosen locale
            // subtree.
            BASE_NAME = JA_OR_EN;
        }


        void Start () {

            // Reads the component from the inspector-assigned camera. stateRailInit then calls
            // setCamera(0), which replaces both references with orbitCameras[0].
            bl_CameraOrbit1 = orbitCamera.GetComponent<bl_CameraOrbit1>();
            bl_CameraOrbit1.lasttarget = gameObject;

            // Puts the scene into rail-editing layout: camera 0, pins shown, points and blinking
            // off, selector closed.
            stateRailInit();

            // Basicパネル
            NGUITools.SetActiveSelf( BasicPanel.transform.Find( BASE_NAME ).gameObject, true );
            // Makes the caption text container active before any scenario writes into it.
            NGUITools.SetActiveSelf( TutorialPanel.transform.Find( "Caption/Text" ).gameObject, true );
            // Basicパネルの高さを調整
            GameObject basic_panel = BasicPanel.transform.Find( BASE_NAME ).gameObject;
            // Bottom inset in NGUI units: the base pixels (110 tablet, 109 iPhone X, 65 otherwise)
            // times ScreenScale, converted by manualHeight / Screen.height. Example with scale 2,
            // manualHeight 1334 and height 2668: 65*2*1334/2668 = 65.
            float operation_height = 65;
            int manualHeight = GameObject.Find( "GameUI" ).GetComponent<UIRoot>().manualHeight;
            if ( PlatformUtility.IsTablet() ) {
                operation_height = 110 * PlatformUtility.ScreenScale() * manualHeight / Screen.height;
            } else if ( PlatformUtility.IsIphoneX() ) {
                operation_height = 109 * PlatformUtility.ScreenScale() * manualHeight / Screen.height;
            } else {
                operation_height = 65 * PlatformUtility.ScreenScale() * manualHeight / Screen.height;
            }
            // The float is truncated toward zero when cast, so 32.9 becomes 32.
            basic_panel.transform.Find( "Bottom" ).GetComponent<UIWidget>().bottomAnchor.absolute = ( int )operation_height;

            // iPadでOrbitDistance変更
            if ( Define.ios_type == Define.IOS_TYPE.IPAD ) {
                orbitCameras[ 1 ].GetComponent<bl_CameraOrbit1>().initialDistance = 20;
            } else {
                orbitCameras[ 1 ].GetComponent<bl_CameraOrbit1>().initialDistance = 20;
            }

            // Template
            Define.world_id = "template_tutorial";
            Define.isTemplate = true;
            // The template loads in a coroutine, so the world may not exist yet when scenario 1010
            // starts. Step 1010 only shows its caption after 0.5 s and does not touch world
            // objects.
            loadWorld();
            // Tutorialパネル
            NGUITools.SetActiveSelf( TutorialPanel, true );

            // 1010:最初のチュートリアル
            Senario( 1010 );

            //BGM
            SoundManager.Instance.playBGM( SoundManager.Instance.bgm_Title );


            // ShadowのON/OFF
            setShadow();

            // On screens longer than 16:9 the caption and the train grid shrink to 82%. The grid's
            // x position is scaled too, so a grid at x = -200 moves to -164 and keeps its relative
            // place.
            if ( PlatformUtility.IsLongerThan16to9() ) {
                const float SCALE = 0.820f;
                Vector3 pos = Vector3.zero;

                //Caption
                TutorialPanel.transform.Find( "Caption" ).localScale = Vector3.one * SCALE;

                //路線追加オブジェクト
                BasicPanel.transform.Find( BASE_NAME+ "/TrainSelector/Container/SelectScrollView/Grid" ).localScale = Vector3.one * SCALE;
                // The Draggable area is scaled to match the grid it drags.
                BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView/Draggable" ).localScale = Vector3.one * SCALE;

                // Only x is scaled; y and z stay as they were.
                pos = BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid" ).localPosition;
                BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid" ).localPosition = new Vector3( pos.x * SCALE, pos.y, pos.z );


            }

        }
        /// <summary>
        /// In drive mode with no drag in progress, rotation eases toward the base angles. At 30 fps
        /// the factor is about 0.67 per frame, so the camera settles within a few frames. Lerp
        /// clamps factors above 1.
        /// </summary>
        void LateUpdate () {
            // カメラ位置
            if ( isTrainPlayDrive ) {
                if ( !isTrainPlayDriveDrag ) {
                    orbitCamera.transform.localRotation = Quaternion.Lerp( orbitCamera.transform.localRotation, Quaternion.Euler( trainPlayDriveCameraQuaternionEuler ), Time.deltaTime * 20 );

                }
            }
        }

        void Update () {

            // escキーで戻る
            if ( Input.GetKeyDown( KeyCode.Escape ) && Application.platform == RuntimePlatform.Android
                || Input.GetKeyDown( KeyCode.U ) && Application.platform != RuntimePlatform.Android ) {

                // && binds tighter than ||, so Escape counts only on Android and U only elsewhere.
                // The title scene loads after 0.2 s.
                Invoke( "loadTitle", 0.2f );
            }

            // カメラ
            if ( cameraState == CAMERA_STATE.AUTO ) {
                // Null-checked because setCamera may still be replacing the reference.
                if ( bl_CameraOrbit1 != null ) {
                    bl_CameraOrbit1.setCameraTarget();
                }
            }


            //Pinch検知
            if ( isPinch ) {
                // Pinch zoom only runs while exactly two touches are present. With any other count
                // the flag stays set but nothing happens.
                if ( Input.touchCount == 2 ) {
                    Touch t1 = Input.GetTouch( 0 );
                    Touch t2 = Input.GetTouch( 1 );

                    Vector2 lastPosT1 = t1.position - t1.deltaPosition;
                    Vector2 lastPosT2 = t2.position - t2.deltaPosition;

                    // prevScale is the distance between the fingers in the last frame and nowScale the
                    // distance now, so a positive difference means the fingers are closing.
                    float prevScale = ( lastPosT1 - lastPosT2 ).magnitude;
                    // Example: fingers 300 px apart last frame and 280 px now give sub = 20, which
                    // is passed to SetPinchZoomIn.
                    float nowScale = ( t1.position - t2.position ).magnitude;
                    float sub = prevScale - nowScale;
                    bl_CameraOrbit1.SetPinchZoomIn( sub );
                }
            }

            //Zoomボタン検知
            if ( isPressZoomIn ) {
                // -1.8 per frame while zoom-in is held and +1.8 while zoom-out is held. The sound
                // also replays every held frame.
                bl_CameraOrbit1.ZoomInImmediately( -1.8f );
                SoundManager.Instance.playSEBtnZoomIn(); //カチカチ対策

            }
            if ( isPressZoomOut ) {
                bl_CameraOrbit1.ZoomInImmediately( 1.8f );
                SoundManager.Instance.playSEBtnZoomOut(); //カチカチ対策
            }

            //OrbitJoystick検知
            if ( isDragJoystickOrbit ) {
                // The pointer goes through the NGUI camera into the joystick's local space, is
                // clamped per axis to a ±40 square, and has z zeroed before moving the knob.
                Vector3 mousePos = nguiCamera.ScreenToWorldPoint( Input.mousePosition );
                Vector3 localpos = joyStickOrbit.transform.InverseTransformPoint( mousePos );
                localpos = new Vector3( Mathf.Clamp( localpos.x, -joyStickMoveLimit, joyStickMoveLimit ), Mathf.Clamp( localpos.y, -joyStickMoveLimit, joyStickMoveLimit ), 0 );
                joyStickOrbit.transform.Find( "Joystick" ).localPosition = localpos;
                joyStickOrbitVec = localpos / joyStickMoveLimit;
                // These are added every frame, so a held knob keeps rotating. Pushing right lowers
                // Horizontal and pushing up raises Vertical, each by up to 1 per frame.
                bl_CameraOrbit1.Horizontal += -joyStickOrbitVec.x;
                bl_CameraOrbit1.Vertical += joyStickOrbitVec.y;
            }


        }

        /// <summary>
        /// Advances only the steps whose caption shows an OK button. Steps driven by taps or other
        /// buttons are absent, so an OK press during them only plays the sound.
        /// </summary>
        public void actionCaptionOk() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_common_btn );

            // Example: OK during 2060 jumps to 3010, and OK during 3070 skips ahead to 4010, where
            // the play button appears.
            switch ( senario_id ) {
                case 1010:
                    Senario( 1020 );
                    break;
                case 1020:
                    Senario( 2010 );
                    break;
                case 2020:
                    Senario( 2030 );
                    break;
                case 2040:
                    Senario( 2050 );
                    break;
                case 2060:
                    Senario( 3010 );
                    break;
                case 3010:  //レール選択
                    Senario( 3020 );
                    break;
                case 3050:
                    Senario( 3060 );
                    break;
                case 3070: //この段階では出発できない。動くのかわからないから
                    Senario( 4010 );
                    break;
                case 5010:
                    Senario( 5020 );
                    break;
            }
        }

        /// <summary>
        /// senario_id is updated before the coroutine starts. Any earlier _Senario coroutine still
        /// waiting sees the new id when it resumes and skips its guarded follow-up.
        /// </summary>
        public void Senario( int _senario_id ) {
            senario_id = _senario_id;
            StartCoroutine( _Senario() );
        }



        // チュートリアルシナリオ
        IEnumerator _Senario() {
            // Each case shows the caption for its step, points the arrow and sets the tap gates.
            // Cases with waits recheck senario_id where a late action could overwrite a newer
            // step.
            switch ( senario_id ) {
                case 1010:
                    // The cancel button is offered only when the flag is already stored, which
                    // scenario 2010 does. A first-ever run therefore has no way out before
                    // reaching 2010.
                    if ( PlayerPrefs.GetInt( "prefKeyFirstTutorial", 0 ) != 0 ) {
                        NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_tutorial_cancel" ).gameObject, true );
                    }
                    yield return new WaitForSeconds( 0.5f );
                    showCaption( csvDatas[ "HOWTO001" ], true, 0 );
                    break;
                case 1020:
                    showCaption( csvDatas[ "HOWTO002" ], true, 0 );
                    break;
                case 2010:
                    //説明書の出っ放し防止
                    PlayerPrefs.SetInt( "prefKeyFirstTutorial", 1 );
                    // Once the first real action begins, the cancel button is hidden for the rest
                    // of the run.
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_tutorial_cancel" ).gameObject, false );

                    showCaption( csvDatas[ "HOWTO003" ], false, 0 );
                    // The arrow points at a fixed world spot, and last_pin becomes the one pin
                    // OnPress accepts.
                    showNavigateArrowAtWorldPoint( new Vector3( -10f, 0, 10f ), 0 );
                    senarioTargetPin = last_pin;

                    break;
                case 2030: //op
                    hideNavigateArrow();
                    // Moves the camera target to the arrow spot before the arrow appears 0.8 s
                    // later, so the projected position matches where the camera will point.
                    bl_CameraOrbit1.tellTargetPosition( new Vector3( -4.9f, 0, 0.8f ), false );
                    senarioTargetPin = null;
                    showCaption( csvDatas[ "HOWTO004" ], false, 0 );
                    yield return new WaitForSeconds( 0.8f );
                    showNavigateArrowAtWorldPoint( new Vector3( -4.9f, 0, 0.8f ), 0, new Vector2( 0 , 40 ) ); //ScreenOffset設定
                    break;
                case 2040:
                    // The count becomes 1, so the next forward_left tap leads to 2060 instead of
                    // 2040 again.
                    senarioArrowCount++;
                    showCaption( csvDatas[ "HOWTO005" ], true, 0 );
                    break;
                case 2050:
                    // created_pin must already be set through selectNextPin; a null value throws
                    // here.
                    created_pin.selectPin( true );
                    bl_CameraOrbit1.tellTargetPosition( new Vector3( 3f, 0, 0f ), false );
                    showCaption( csvDatas[ "HOWTO006" ], false, 0 );

                    yield return new WaitForSeconds( 1f );
                    // Skips the arrow if the player has already moved on during the one-second
                    // wait.
                    if ( senario_id == 2050 ) {
                        showNavigateArrowAtWorldPoint( new Vector3( 3f, 0, 0f ), 0, new Vector2( 0, 50f ) );
                    }

                    break;
                case 2060:
                    // The count becomes 2, so later forward_left taps match neither branch in
                    // OnPress.
                    senarioArrowCount++;
                    hideNavigateArrow();
                    showCaption( csvDatas[ "HOWTO007" ], true, 0 );
                    break;
                case 3010:
                    showCaption( csvDatas[ "HOWTO008" ], true, 0 );
                    bl_CameraOrbit1.tellTargetPosition( new Vector3( 5f, 0, 0f ), false );
                    break;
                case 3020:
                    showCaption( csvDatas[ "HOWTO009" ], false, 0 );
                    showNavigateArrowAtWorldPoint( new Vector3( 5f, 0, 0f ), 0, new Vector2( 0, -20 ) );
                    // From now on only this rail's tap is accepted; its blinking marks it as the
                    // target.
                    senarioTargetRail = first_rail;
                    first_rail.startBlink();
                    break;
                case 3030:
                    senarioTargetRail = null;
                    hideNavigateArrow();
                    first_rail.stopBlink();
                    yield return new WaitForSeconds( 0.7f );
                    showCaption( csvDatas[ "HOWTO010" ], false, 0 );
                    // Points at the add-train button. showRailButton was called just before with
                    // only that button enabled.
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/btn_rail/balloon/btn_addtrain" ), 0, new Vector2( 0, 60f ) ); //ScreenOffset設定
                    break;
                case 3040:
                    senarioTargetRail = null;
                    hideCaption();
                    hideNavigateArrow();
                    yield return new WaitForSeconds( 0.5f );
                    // Type 1 places the caption at a fixed height so it clears the train selector
                    // sliding in.
                    showCaption( csvDatas[ "HOWTO011" ], false, 1 );
                    // Targets the first TrainSelectButton in the grid, the one
                    // trainSelectorAnimationFinished wires to this controller.
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid/TrainSelectButton/Gray" ), 0, new Vector2( 0, 20f ) ); //ScreenOffset設定
                    break;
                case 3050: //力不足であきらめたとき
                    // iPad uses the fixed caption position (type 1); other devices anchor it to
                    // the bottom banner (type 0).
                    if ( Define.ios_type == Define.IOS_TYPE.IPAD ) {
                        showCaption( csvDatas[ "HOWTO012" ], true, 1 );
                    } else {
                        showCaption( csvDatas[ "HOWTO012" ], true, 0 );
                    }
                    // OK stays disabled while the caption explains the step; 3060 enables it.
                    BasicPanel.transform.Find( BASE_NAME + "/add_train_btns/ok" ).GetComponent<UIButton>().isEnabled = false;
                    break;
                case 3060: //マージンの力あって乗れるとき
                    if ( Define.ios_type == Define.IOS_TYPE.IPAD ) {
                        showCaption( csvDatas[ "HOWTO013" ], false, 1 );
                    } else {
                        showCaption( csvDatas[ "HOWTO013" ], false, 0 );
                    }
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/add_train_btns/ok" ), 0, new Vector2( 0, 40f ) ); //ScreenOffset設定
                    // The OK button is re-enabled here, and the arrow points at it.
                    BasicPanel.transform.Find( BASE_NAME + "/add_train_btns/ok" ).GetComponent<UIButton>().isEnabled = true;
                    break;
                case 3070:
                    showCaption( csvDatas[ "HOWTO014" ], true, 0 );
                    break;
                case 4010:
                    // The play button first appears here. actionPlay leads on to 4020.
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_play" ).gameObject, true );
                    showCaption( csvDatas[ "HOWTO015" ], false, 0 );

                    yield return new WaitForSeconds( 0.1f );
                    // Type 1 flips the arrow 180 degrees so it points down at the button from
                    // above.
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/btn_play" ), 1, new Vector2( 0, -50f ) ); //ScreenOffset設定
                    break;
                case 4020:
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_play" ).gameObject, false );
                    //上全体非表示→カメラMOVEボタン出現
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController2" ).gameObject, true );
                    // Swaps the play button for the camera controls and the drive button. The next
                    // caption waits 3 s and is skipped if the step has changed.
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive" ).gameObject, true );

                    hideNavigateArrow();
                    hideCaption();
                    yield return new WaitForSeconds( 3.0f );

                    if ( senario_id == 4020 ) {
                        showCaption( csvDatas[ "HOWTO016" ], false, 1 );

                        showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController2/orbitCon" ), 0, new Vector2( 0, 50f ) ); //ScreenOffset設定
                        yield return new WaitForSeconds( 10.0f );
                        // About 13 s after 4020 began, the script moves on to 4030 by itself,
                        // unless the player has already moved on.
                        if ( senario_id == 4020 ) {
                            Senario( 4030 );
                        }
                    }

                    break;
                case 4030:
                    showCaption( csvDatas[ "HOWTO017" ], false, 2 );
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/btn_drive" ), 1, new Vector2( 0, -50f ) ); //ScreenOffset設定


                    break;
                case 4040:
                    hideNavigateArrow();
                    hideCaption();
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController2" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive" ).gameObject, false );
                    yield return new WaitForSeconds( 2.0f );
                    showCaption( csvDatas[ "HOWTO018" ], false, 0 );
                    // Shows the swipe hint while the camera rides the train. The drive-cancel
                    // button is added 3 s later.
                    NGUITools.SetActiveSelf( TutorialPanel.transform.Find( "Swipe" ).gameObject, true ); //スワイプスワイプポイント設定

                    yield return new WaitForSeconds( 3.0f );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive_cancel" ).gameObject, true );

                    yield return new WaitForSeconds( 4.0f );
                    // Nine seconds after entering drive mode, the step advances to 4050 unless
                    // something else changed it first.
                    if ( senario_id == 4040 ) {
                        Senario( 4050 );
                    }

                    break;
                case 4050:
                    NGUITools.SetActiveSelf( TutorialPanel.transform.Find( "Swipe" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive_cancel" ).gameObject, true );
                    showCaption( csvDatas[ "HOWTO019" ], false, 0 );
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/btn_drive_cancel" ), 1, new Vector2( 0, -35f ) ); //ScreenOffset設定
                    break;
                case 4060:
                    // Reached from changeTrainPlayModeDrive when leaving drive mode. It brings
                    // back the camera controls and offers only the stop button.
                    NGUITools.SetActiveSelf( TutorialPanel.transform.Find( "Swipe" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController2" ).gameObject, true );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive_cancel" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive" ).gameObject, false );

                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_stop" ).gameObject, true );
                    showCaption( csvDatas[ "HOWTO020" ], false, 0 );
                    yield return new WaitForSeconds( 0.1f );
                    showNavigateArrowAtNguiTarget( BasicPanel.transform.Find( BASE_NAME + "/btn_stop" ), 1, new Vector2( 0, -35f ) ); //ScreenOffset設定

                    break;
                case 5010:
                    // After stopping, every play-mode control is hidden before the closing
                    // caption.
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController2" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive_cancel" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_drive" ).gameObject, false );
                    NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_stop" ).gameObject, false );
                    showCaption( csvDatas[ "HOWTO021" ], true, 0 );
                    break;
                case 5020:
                    // Final step: returns to the Title scene after 0.2 s.
                    Invoke( "loadTitle", 0.2f );
                    break;
                default:
                    break;
            }

            // Every case falls through to this one-frame yield before the coroutine ends.
            yield return null;
        }

        /// <summary>
        /// Type 0 places the caption over the bottom banner, type 1 at local y 105 and type 2 at y
        /// -335. Any other type leaves it where it was. Showing the OK button also hides the arrow;
        /// otherwise the OK button is hidden.
        /// </summary>
        public void showCaption( string value, bool showOkBtn, int type ) {
            NGUITools.SetActiveSelf( TutorialPanel.transform.Find( "Caption" ).gameObject, true );
            //ボトムオブジェクトの中心付近
            if ( type == 0 ) {
                // The caption goes to the banner's on-screen point via a screen-space round trip,
                // then into the caption parent's local space.
                Transform caption = TutorialPanel.transform.Find( "Caption" );

                Transform target = BasicPanel.transform.Find( BASE_NAME + "/Bottom/Panel/banner_wrapper" );

                Vector2 posOffset = new Vector2( 0, 0 );

                Vector3 screenPos = nguiCamera.WorldToScreenPoint( target.position );
                screenPos = new Vector3( screenPos.x + posOffset.x, screenPos.y + posOffset.y, 0 );
                Vector3 worldPos = nguiCamera.ScreenToWorldPoint( screenPos );
                Vector3 localPos = caption.parent.InverseTransformPoint( worldPos );


                caption.localPosition = localPos;
            }
            else if ( type == 1 ) {
                Transform caption = TutorialPanel.transform.Find( "Caption" );
                caption.localPosition = new Vector3( 0, 105, 0 );
            } else if ( type == 2 ) {
                Transform caption = TutorialPanel.transform.Find( "Caption" );
                caption.localPosition = new Vector3( 0, -335, 0 );
            }


            // The label is reactivated because hideCaption only clears its text.
            NGUITools.SetActive( TutorialPanel.transform.Find( "Caption/Text/Label" ).gameObject, true );
            TutorialPanel.transform.Find( "Caption/Text/Label" ).GetComponent<UILabel>().text = value;
            if ( showOkBtn ) {
                showOk();
                hideNavigateArrow();
            } else {
                hideOk();
            }
        }
        /// <summary>
        /// Clears the text as well as hiding the panel, so a stale caption cannot flash when it is
        /// next shown.
        /// </summary>
        public void hideCaption() {
            NGUITools.SetActiveSelf( TutorialPanel.transform.Find( "Caption" ).gameObject, false );
            TutorialPanel.transform.Find( "Caption/Text/Label" ).GetComponent<UILabel>().text = string.Empty;

            hideOk();
        }
        public void showOk() {
            NGUITools.SetActive( TutorialPanel.transform.Find( "Caption/Btn" ).gameObject, true );
        }
        public void hideOk() {
            NGUITools.SetActive( TutorialPanel.transform.Find( "Caption/Btn" ).gameObject, false );
        }



        /// <summary>
        /// Shorthand with no screen offset.
        /// </summary>
        public void showNavigateArrowAtWorldPoint( Vector3 worldPos, int type ) {
            showNavigateArrowAtWorldPoint( worldPos, type, Vector2.zero );
        }


        /// <summary>
        /// Converts a 3D point to screen space through the orbit camera, adds a pixel offset, then
        /// maps it into the arrow's NGUI parent. Example: a point projecting to (400, 300) with
        /// offset (0, 40) puts the arrow at screen (400, 340). Type 1 flips it 180 degrees.
        /// </summary>
        public void showNavigateArrowAtWorldPoint( Vector3 worldPos, int type, Vector2 screenOffset ) {
            Transform arrow = TutorialPanel.transform.Find( "Arrow" );
            if ( type == 1 ) {
                arrow.localRotation = Quaternion.Euler( new Vector3( 0, 0, 180 ) );
            } else {
                arrow.localRotation = Quaternion.identity;
            }

            // Arrow位置
            //ScreenOffsetの計算
            arrow.Find( "Sprite" ).GetComponent<UITweener>().ResetToBeginning();
            // The bounce tween is rewound before playing, so each call restarts it from its first
            // frame.
            arrow.Find( "Sprite" ).GetComponent<UITweener>().PlayForward();

            Vector3 screenPos = bl_CameraOrbit1.GetCamera.WorldToScreenPoint( worldPos );
            screenPos = new Vector3( screenPos.x + screenOffset.x, screenPos.y + screenOffset.y, 0 );

            Vector3 nguiWorldPos = nguiCamera.ScreenToWorldPoint( screenPos );
            Vector3 localPos = arrow.parent.InverseTransformPoint( nguiWorldPos );

            arrow.localPosition = localPos;
            NGUITools.SetActive( arrow.gameObject, true );


        }


        /// <summary>
        /// Shorthand with no screen offset.
        /// </summary>
        public void showNavigateArrowAtNguiTarget( Transform nguiTarget, int type ) {
            showNavigateArrowAtNguiTarget( nguiTarget, type, Vector2.zero );
        }
        /// <summary>
        /// Like the world-point version, but the target is already an NGUI transform, so both
        /// conversions use the NGUI camera.
        /// </summary>
        public void showNavigateArrowAtNguiTarget( Transform nguiTarget, int type, Vector2 screenOffset ) {
            Transform arrow = TutorialPanel.transform.Find( "Arrow" );
            if ( type == 1 ) {
                arrow.localRotation = Quaternion.Euler( new Vector3( 0, 0, 180 ) );
            } else {
                arrow.localRotation = Quaternion.identity;
            }

            // Arrow位置
            //ScreenOffsetの計算
            arrow.Find( "Sprite" ).GetComponent<UITweener>().ResetToBeginning();
            arrow.Find( "Sprite" ).GetComponent<UITweener>().PlayForward();

            Vector3 screenPos = nguiCamera.WorldToScreenPoint( nguiTarget.position );
            screenPos = new Vector3( screenPos.x + screenOffset.x, screenPos.y + screenOffset.y, 0 );


            Vector3 worldPos = nguiCamera.ScreenToWorldPoint( screenPos );
            Vector3 localPos = arrow.parent.InverseTransformPoint( worldPos );

            arrow.localPosition = localPos;
            NGUITools.SetActive( arrow.gameObject, true );
        }

        /// <summary>
        /// Hides only the arrow; captions are unaffected.
        /// </summary>
        public void hideNavigateArrow() {
            NGUITools.SetActive( TutorialPanel.transform.Find( "Arrow" ).gameObject, false );
        }

        /// <summary>
        /// NGUI sends touches that hit no widget to UICamera.fallThrough. Registering here routes
        /// them to OnPress and OnDrag below, and OnDisable removes the route.
        /// </summary>
        void OnEnable () {
            touchEnable();
        }
        void OnDisable () {
            touchDisable();
        }

        public void touchEnable() {
            UICamera.fallThrough = gameObject;
        }

        public void touchDisable() {
            UICamera.fallThrough = null;
        }

        /// <summary>
        /// Handles presses that reached the scene rather than the UI. Press records floor-drag
        /// state; release decides whether it was a tap and acts on the tapped object.
        /// </summary>
        void OnPress( bool isDown ) {
            // トレイン運転中にカメラを動かす処理
            if ( isTrainPlayDrive ) {
                // A drive-mode press starts a look-around drag; release ends it so LateUpdate can
                // ease back.
                if ( isDown ) {
                    firstPressScreenPos = Input.mousePosition;
                    isTrainPlayDriveDrag = true;
                } else {
                    isTrainPlayDriveDrag = false;
                }
            }

            if ( bl_CameraOrbit1 != null ) {
                if ( isDown ) {
                    // The first raycast against all layers only gates and logs. A floor drag needs
                    // a second hit on layer 11.
                    ray = orbitCamera.ScreenPointToRay( Input.mousePosition );
                    if ( Physics.Raycast( ray.origin, ray.direction, out hit, Mathf.Infinity ) ) {
                        MyDebug.Log( "isDown hit:" + hit.transform.name );

                        //疑似XZ平面だから
                        int layerMask = ( 1 << 11 );
                        if ( Physics.Raycast( ray.origin, ray.direction, out hit, Mathf.Infinity, layerMask ) ) {
                            isFloorDrag = true;
                            prevDragFloorWorldPos = ray.GetPoint( hit.distance );
                            prevDragFloorWorldPos.y = 0;
                            firstPressWorldPos = bl_CameraOrbit1.Target.position; //ターゲットではなくオービットカメラの位置
                        }
                    }
                } else {
                    if ( isFloorDrag ) {
                        Vector3 curr = bl_CameraOrbit1.Target.position;
                        // Counts as a tap only if the orbit target moved less than 2 units.
                        // Example: a press that shifted the target 1.5 units is a tap, while 2.5
                        // units is a drag and nothing is selected.
                        if ( Vector3.Distance( firstPressWorldPos, curr ) < 2f ) { //実機移動は0.6くらいからじゃないと判断されない
                            //Click確定
                            if ( Physics.Raycast( ray.origin, ray.direction, out hit, Mathf.Infinity ) ) {
                                // The ray is the one from the press, so the object under the
                                // original touch point is what gets handled.
                                MyDebug.Log( "isUp hit:" + hit.transform.name );
                                if ( hit.transform.name == "Ball" ) {
                                    if ( state == STATE.RAIL ) {
                                        // A pin tap counts only in RAIL state and only for the
                                        // scenario's target pin. It resets selection, selects that
                                        // pin and moves on to 2030.
                                        if ( hit.transform.parent.parent.GetComponent<Pin>() == senarioTargetPin ) {
                                            stateRailInit();
                                            hit.transform.parent.parent.GetComponent<Pin>().selectPin( false );
                                            Senario( 2030 );
                                        }

                                    }
                                } else if ( hit.transform.name == "forward" ) {
                                    // Direction arrows are tapped on their colliders, and the
                                    // Arrows component sits five levels above them.
                                    hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForward();
                                } else if ( hit.transform.name == "forward_left" ) {
                                    // forward_left is the only arrow tied to the script. The count
                                    // decides the next step, and once it reaches 2 the tap does
                                    // nothing.
                                    if ( senarioArrowCount == 0 ) {
                                        hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardLeft();
                                        Senario( 2040 );
                                    } else if ( senarioArrowCount == 1 ) {
                                        hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardLeft();
                                        Senario( 2060 );
                                    }
                                } else if ( hit.transform.name == "forward_right" ) {
                                    hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardRight();
                                } else if ( hit.transform.name == "forward_up" ) {
                                    hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardUp();
                                } else if ( hit.transform.name == "forward_down" ) {
                                    hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardDown();
                                } else if ( hit.transform.name == "Collider" || hit.transform.name == "RailDispHitArea" ) {
                                    if ( state == STATE.RAIL ) {
                                        // Only the scenario rail responds. Its Rail component is
                                        // three levels above the hit collider.
                                        if ( hit.transform.parent.parent.parent.GetComponent<Rail>() == senarioTargetRail ) {
                                            stateRailInit();

                                            hit.transform.parent.parent.parent.GetComponent<Rail>().startBlink();
                                            // Remembers the rail so createTrain_selectTrain can
                                            // build the train on it.
                                            createTrain_railTarget = hit.transform.parent.parent.parent.gameObject;
                                            cameraState = CAMERA_STATE.AUTO;
                                            // The camera switches to following the rail's
                                            // RailCenter child.
                                            bl_CameraOrbit1.tellTarget( hit.transform.parent.Find( "RailCenter" ).gameObject );

                                            SoundManager.Instance.playSE( SoundManager.Instance.se_ObjSelect );
                                            // Only the add-train button is enabled, matching the
                                            // arrow shown in 3030.
                                            showRailButton( false, true, false );
                                            Senario( 3030 );
                                        }
                                    }
                                }
                            }
                        }

                    }
                    // Both gestures end on every release, whatever was hit.
                    isFloorDrag = false;
                    isPinch = false;
                }
            }

        }

        void OnDrag( Vector2 delta ) {
            // トレイン運転中にカメラを動かす処理
            if ( isTrainPlayDriveDrag ) {
                // The drive look-around is measured from the press point, not accumulated per
                // frame.
                Vector2 currentPos = Input.mousePosition;
                Vector2 oneStandardF2Firstxy = ( currentPos - firstPressScreenPos ) / ( float )Screen.width;
                // The offset is divided by screen width, doubled and clamped to ±1, with x
                // negated. Example: 270 px right on a 1080 px screen gives 0.25*2 = 0.5, stored as
                // -0.5.
                oneStandardF2Firstxy = new Vector2( Mathf.Clamp( -( oneStandardF2Firstxy * 2 ).x, -1.0f, 1.0f ), Mathf.Clamp( ( oneStandardF2Firstxy * 2 ).y, -1.0f, 1.0f ) );

                // The clamped values map to at most ±70 degrees of pitch and ±135 of yaw.
                // Continuing the example, yaw becomes base -67.5 degrees.
                orbitCamera.transform.localRotation = Quaternion.Euler( trainPlayDriveCameraQuaternionEuler + new Vector3( -oneStandardF2Firstxy.y * 70.0f, oneStandardF2Firstxy.x * 135.0f, 0 ) ); //右にスワイプすると右を見るよう

            }

            if ( bl_CameraOrbit1 != null ) {
                if ( isFloorDrag ) { //床をPressしていた
                    // A second finger during a floor drag turns it into a pinch. Release then
                    // skips tap handling because isFloorDrag is cleared.
                    if ( Input.touchCount == 2 ) {
                        isFloorDrag = false;
                        isPinch = true;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so leave and enter hooks never run twice for
        /// the same state.
        /// </summary>
        public void changeState( STATE nextState ) {
            if ( state == nextState ) return;  // do nothing
            switch ( state ) {
                case STATE.RAIL:
                    changeStateRailLast();
                    break;
                case STATE.TRAIN_PLAY:
                    changeStatePlayLast();
                    break;
                case STATE.ADD_TRAIN:
                    changeStateAddTrainLast();
                    break;
            }

            prev_state = state;
            state = nextState;

            switch ( state ) {
                case STATE.RAIL:
                    changeStateRailFirst();
                    break;
                case STATE.TRAIN_PLAY:
                    changeStatePlayFirst();
                    break;
                case STATE.ADD_TRAIN:
                    changeStateAddTrainFirst();
                    break;
            }
        }

        /// <summary>
        /// Restores the title music and the rail-editing layout. The orbit component gets
        /// StateRailEnter only when returning from train play.
        /// </summary>
        void changeStateRailFirst() {

            SoundManager.Instance.playBGM( SoundManager.Instance.bgm_Title );
            stateRailInit();
            if ( prev_state == STATE.TRAIN_PLAY ) {
                bl_CameraOrbit1.StateRailEnter();
            }

        }
        void changeStateRailLast() {
            stateRailInit();
        }

        /// <summary>
        /// The horizontal orbit angle is read before setCamera(1) swaps the component, so the play
        /// camera starts at the same angle. cameraTargetTrains is taken from the current train
        /// list, and following starts with the last one.
        /// </summary>
        void changeStatePlayFirst() {
            hidePins();
            float oldHolizontal = bl_CameraOrbit1.Horizontal;
            this.setCamera( 1 );
            bl_CameraOrbit1.StatePlayEnter( oldHolizontal );
            Invoke( "changeStatePlayFirst2", 0.2f );

            cameraTargetTrains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();

            if ( prev_state == STATE.RAIL ) {
                playTrains();
            }

            cameraTargetTrainIndex = cameraTargetTrains.Length - 1;
            cameraState = CAMERA_STATE.AUTO;
            updateDisplayUI();
            setCameraTarget();

            // Picks a random play track; Random.Range with ints excludes the upper bound, so any
            // index is valid.
            SoundManager.Instance.playBGM( SoundManager.Instance.bgm_Plays[ UnityEngine.Random.Range( 0, SoundManager.Instance.bgm_Plays.Length ) ] );


        }
        void changeStatePlayFirst2() {
        }
        /// <summary>
        /// Stopping trains also disables the end-of-rail colliders that playTrains enabled.
        /// </summary>
        void changeStatePlayLast() {
            stopTrains();
        }

        /// <summary>
        /// Hides pins, which deselects them first, then lets the orbit component set up for adding
        /// a train.
        /// </summary>
        void changeStateAddTrainFirst() {
            hidePins();
            bl_CameraOrbit1.StateAddTrainEnter();
            updateDisplayUI();
        }

        void changeStateAddTrainLast() {
            bl_CameraOrbit1.StateAddTrainExit();
        }



        /// <summary>
        /// Full reset for rail editing: stateRailInit2 restores the camera and visuals, then every
        /// pin is deselected and the hit-test children are cleared.
        /// </summary>
        void stateRailInit() {
            stateRailInit2();
            deselectPins();
        }

        /// <summary>
        /// Switches to camera 0, shows pins only if hidden, hides points, stops all rail blinking
        /// and closes the train selector.
        /// </summary>
        void stateRailInit2() {
            setCamera( 0 );
            showPins( false );
            hidePoints();
            stopRailsBlink();
            updateDisplayUI();
        }

        /// <summary>
        /// Toggles drive mode. Leaving detaches the camera from the wagon before switching to
        /// camera 1; entering switches to camera 2. Both call setCameraTarget after updating the
        /// flag, so it takes the matching branch.
        /// </summary>
        public void changeTrainPlayModeDrive() {
            if ( isTrainPlayDrive ) {
                Senario( 4060 );
                orbitCamera.transform.parent = null;
                setCamera( 1 );
                isTrainPlayDrive = false;

                updateDisplayUI();
                setCameraTarget();
            } else {
                Senario( 4040 );
                setCamera( 2 );
                isTrainPlayDrive = true;
                updateDisplayUI();
                setCameraTarget();
            }
        }

        public void stageLightOnOff( bool on ) {
            stageLight.enabled = on;
        }

        /// <summary>
        /// Shadows are hard when the stored setting is 1 and off for any other value, including
        /// when nothing is stored.
        /// </summary>
        void setShadow() {
            bool isShadow = ( PlayerPrefs.GetInt( "prefKeyShadow2", 0 ) == 1 );
            if ( isShadow ) {
                stageLight.shadows = UnityEngine.LightShadows.Hard;
            } else {
                stageLight.shadows = UnityEngine.LightShadows.None;
            }
        }

        public void changeAuto() {
            cameraState = CAMERA_STATE.AUTO;
            updateDisplayUI();
        }
        public void changeManual() {
            cameraState = CAMERA_STATE.MANUAL;
            updateDisplayUI();
        }
        /// <summary>
        /// Activates only the chosen camera and deactivates the rest. The index must be within
        /// orbitCameras or the array access throws.
        /// </summary>
        void setCamera( int index ) {
            //カメラを変更する
            orbitCamera = orbitCameras[ index ];

            //他をOFFにする
            for ( int i = 0; i < orbitCameras.Length; i++ ) {
                orbitCameras[ i ].gameObject.SetActive( index == i ); //IndexだけON
            }

            bl_CameraOrbit1 = orbitCamera.GetComponent<bl_CameraOrbit1>();
        }
        /// <summary>
        /// Steps backward with wrap-around. Example: with 3 trains, index 0 becomes 2.
        /// </summary>
        public void changeCameraTarget() {
            cameraTargetTrainIndex--;
            if ( cameraTargetTrainIndex < 0 ) {
                cameraTargetTrainIndex = cameraTargetTrains.Length - 1;
            }
            setCameraTarget();
        }
        /// <summary>
        /// Aims at the leading wagon: the last one when Direction is 1, otherwise the first. In
        /// drive mode it hides that train's wagons and parents the camera to the wagon's
        /// AxisOfRotation at height 0.8, facing yaw 0 or 180. Otherwise it shows the wagons and
        /// orbits the chosen wagon.
        /// </summary>
        void setCameraTarget() {
            List<Wagon> wagons = cameraTargetTrains[ cameraTargetTrainIndex ].wagons;
            int targetWagonIndex = 0;
            int dir = cameraTargetTrains[ cameraTargetTrainIndex ].Direction;
            if ( dir == 1 ) {
                targetWagonIndex = wagons.Count - 1;
            }

            if ( isTrainPlayDrive ) {
                cameraTargetTrains[ cameraTargetTrainIndex ].setWagonsHide();

                orbitCamera.transform.parent = wagons[ targetWagonIndex ].transform.Find( "AxisOfRotation" );
                if ( dir == 1 ) {
                    orbitCamera.transform.localPosition = new Vector3( 0f, 0.8f, 0.0f );
                    trainPlayDriveCameraQuaternionEuler = new Vector3( 5.0f, 0f, 0 );
                } else {
                    orbitCamera.transform.localPosition = new Vector3( 0f, 0.8f, -0f );
                    trainPlayDriveCameraQuaternionEuler = new Vector3( 5.0f, 180f, 0 );
                }
                orbitCamera.transform.localRotation = Quaternion.Euler( trainPlayDriveCameraQuaternionEuler );

            } else {
                cameraTargetTrains[ cameraTargetTrainIndex ].setWagonsDisp();

                bl_CameraOrbit1.tellTarget( wagons[ targetWagonIndex ].gameObject );
            }
        }


        /// <summary>
        /// Moves the script to 3050 first, discards any train already being built, then creates the
        /// new one on the selected rail and builds its minimum wagons asynchronously.
        /// </summary>
        public void createTrain_selectTrain( string trainId ) {
            Senario( 3050 );
            createTrain_cancel();

            createTrain_trainTarget = TrainBuilder.Instance.InstantiateTrainObject( createTrain_railTarget, trainId );
            StartCoroutine( _createTrain_createMinWagons() );
        }
        /// <summary>
        /// Waits for the wagon coroutine to finish. On success it closes the selector and shows the
        /// add-train buttons; on failure it only plays the error sound, and the train object
        /// remains.
        /// </summary>
        IEnumerator _createTrain_createMinWagons() {
            yield return StartCoroutine( createTrain_trainTarget.GetComponent<Train>().createMinWagons() );
            if ( createTrain_trainTarget.GetComponent<Train>().createMinWagonsSucceed ) {
                SoundManager.Instance.playSE( SoundManager.Instance.se_ThumbSelect );
                trainSelectButtonSucceeded();
            } else {
                SoundManager.Instance.playSE( SoundManager.Instance.se_common_error );
            }
        }

        public void createTrain_incrementTrain() {
            if ( createTrain_trainTarget == null ) {
                return;
            }
            StartCoroutine( _createTrain_incrementTrain() );
        }
        /// <summary>
        /// Adds a wagon asynchronously. On success the camera follows the train's targetWagon in
        /// AUTO mode; otherwise only the error sound plays.
        /// </summary>
        IEnumerator _createTrain_incrementTrain() {
            yield return StartCoroutine( createTrain_trainTarget.GetComponent<Train>().incrementWagon() );
            MyDebug.Log( createTrain_trainTarget.GetComponent<Train>().incrementWagonSucceed );
            if ( createTrain_trainTarget.GetComponent<Train>().incrementWagonSucceed ) {
                cameraState = CAMERA_STATE.AUTO;
                bl_CameraOrbit1.tellTarget( createTrain_trainTarget.GetComponent<Train>().targetWagon );

                //SE
                SoundManager.Instance.playSE( SoundManager.Instance.se_common_btn );
            } else {
                SoundManager.Instance.playSE( SoundManager.Instance.se_common_error );

            }
        }

        /// <summary>
        /// decrementWagon returns the object to look at, or null when no wagon can be removed.
        /// </summary>
        public void createTrain_decrementTrain() {
            if ( createTrain_trainTarget == null ) {
                return;
            }

            GameObject decrementTarget = createTrain_trainTarget.GetComponent<Train>().decrementWagon();
            if ( decrementTarget == null ) {
                SoundManager.Instance.playSE( SoundManager.Instance.se_common_error );

            } else {

                SoundManager.Instance.playSE( SoundManager.Instance.se_Cancel );
                cameraState = CAMERA_STATE.AUTO;
                bl_CameraOrbit1.tellTarget( decrementTarget );
            }
        }

        public void createTrain_changeDirection() {
            if ( createTrain_trainTarget == null ) {
                return;
            }

            createTrain_trainTarget.GetComponent<Train>().changeDirection();
        }

        /// <summary>
        /// Destroys the unfinished train and forces pins back on.
        /// </summary>
        public void createTrain_cancel() {
            if ( createTrain_trainTarget == null ) {
                return;
            }
            Destroy( createTrain_trainTarget );
            createTrain_trainTarget = null;
            showPins( true );
        }

        /// <summary>
        /// Commits the train via prepare and drops the reference, so a later cancel cannot destroy
        /// it.
        /// </summary>
        public void createTrain_ok() {
            if ( createTrain_trainTarget == null ) {
                return;
            }
            createTrain_trainTarget.GetComponent<Train>().prepare();
            createTrain_trainTarget = null;
            showPins( true );
        }


        /// <summary>
        /// Clears the hit areas and pin selection, then forces all pins visible.
        /// </summary>
        public void tapArrowAfter() {
            destroyHitTest();
            deselectPins();
            showPins( true );
        }

        // タッチ用HitAreaを削除
        public void destroyHitTest() {
            // Destroy takes effect after the frame, so childCount stays the same during the loop
            // and every child is queued for removal.
            for ( int i = 0; i < GameObject.Find( "HitTest" ).transform.childCount; i++ ) {
                Destroy( GameObject.Find( "HitTest" ).transform.GetChild( i ).gameObject );
            }
        }
        public void deselectPins() {
            destroyHitTest();
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                pin.deselectPin();
            }
        }

        /// <summary>
        /// Tracks whether pins are shown. showPins(false) is skipped when they already are, while
        /// showPins(true) always reshows them.
        /// </summary>
        bool isShowPins = true;
        public void showPins( bool forced ) {
            if ( !forced && isShowPins ) { //forceで表示 or isShowPins=Falseのときのみ
                return;
            }
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                pin.showPin();
            }
            isShowPins = true;
        }
        /// <summary>
        /// Deselects first on every call. Hiding itself is skipped when the pins are already
        /// hidden.
        /// </summary>
        public void hidePins() {
            deselectPins();
            if ( !isShowPins ) { //isShowPins=FalseのときはPinはHide済みスキップ
                return;
            }
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                pin.hidePin();
            }
            isShowPins = false;
        }
        public void selectNextPin( Pin pin ) {
            created_pin = pin;
        }
        /// <summary>
        /// Applies to every Pin under nodeParent.
        /// </summary>
        public void showPoints() {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                pin.showPoint();
            }
        }
        public void hidePoints() {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                pin.hidePoint();
            }
        }

        /// <summary>
        /// Applies to every Rail under nodeParent.
        /// </summary>
        void startRailsBlink() {
            Rail[] rails = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
            foreach ( Rail rail in rails ) {
                rail.startBlink();
            }
        }
        void stopRailsBlink() {
            Rail[] rails = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
            foreach ( Rail rail in rails ) {
                rail.stopBlink();
            }
        }

        /// <summary>
        /// End-of-rail colliders are enabled before the trains start.
        /// </summary>
        void playTrains() {
            enableEndPinsCollider();
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach ( Train train in trains ) {
                train.play();
            }
        }
        void stopTrains() {
            disableEndPinsCollider();
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach ( Train train in trains ) {
                train.stop();
            }
        }

        /// <summary>
        /// Counts Train components currently under trainParent.
        /// </summary>
        public int currentTrainCount() {
            return PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>().Length;
        }


        /// <summary>
        /// A pin with exactly one tip is the end of a line, and only those get their
        /// RailEndCollider enabled. disableEndPinsCollider switches it off on every pin.
        /// </summary>
        void enableEndPinsCollider() {

            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                if ( pin.tips.Count == 1 ) {
                    pin.transform.Find( "Pin/RailEndCollider" ).GetComponent<Collider>().enabled = true;
                }
            }
        }
        void disableEndPinsCollider() {

            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach ( Pin pin in pins ) {
                pin.transform.Find( "Pin/RailEndCollider" ).GetComponent<Collider>().enabled = false;
            }
        }


        public void loadWorld() {
            if ( Define.isTemplate ) {
                StartCoroutine( loadWorldTemplate( Define.world_id ) );
            } else {
                string path = Define.path_save_data_dir + Define.world_id;
                path += ".data";
                deserializeWorld( File.ReadAllText( path, System.Text.Encoding.UTF8 ), int.MinValue );

                path = Define.path_save_data_dir + Define.world_id;
                path += ".metadata";
                WorldMeta wm = JsonUtility.FromJson<WorldMeta>( File.ReadAllText( path, System.Text.Encoding.UTF8 ) );
                Define.world_user_title = wm.user_title;
            }
        }

        /// <summary>
        /// Loads data and metadata in sequence. It drops the first three bytes of each before
        /// decoding, rebuilds the world, then clears the template flags so a later loadWorld reads
        /// saved data.
        /// </summary>
        IEnumerator loadWorldTemplate( string template_id ) {
            string path = Define.path_template_dir + Define.world_id;
            path += ".data";
            WWW www = new WWW( path );
            yield return www;
            // The .data path uses Define.world_id while .metadata uses template_id; Start passes
            // the same value for both.
            string dataStr = System.Text.Encoding.UTF8.GetString( www.bytes, 3, www.bytes.Length - 3 ); //BOM対策のため先頭３を外す

            path = Define.path_template_dir + template_id;
            path += ".metadata";
            WWW www2 = new WWW( path );
            yield return www2;
            string metaStr = System.Text.Encoding.UTF8.GetString( www2.bytes, 3, www2.bytes.Length - 3 ); //BOM対策のため先頭３を外す
            WorldMeta wm = JsonUtility.FromJson<WorldMeta>( metaStr );
            deserializeWorld( dataStr, wm.first_target_pin_id );

            Define.world_id = null;
            Define.isTemplate = false;
            Define.world_user_title = null;
        }
        /// <summary>
        /// Rebuilds the world in passes: rails, then pins with optional girders, then links between
        /// them, then sights. Example: a rail whose start_tip_pin_id is 7 gets pins[j] as its start
        /// tip's belongPin when that pin's pin_id is 7.
        /// </summary>
        void deserializeWorld( string jsonStr, int first_target_pin_id ) {
            WorldData wd = JsonUtility.FromJson<WorldData>( jsonStr );

            Rail[] rails = new Rail[ wd.rails.Count ];
            for ( int i = 0; i < wd.rails.Count; i++ ) {
                RailData rd = wd.rails[ i ];
                GameObject g = RailBuilder.Instance.InstantiateRestoreRailObject( rd.start_pos, rd.from, rd.dest );
                rails[ i ] = g.GetComponent<Rail>();
            }
            Pin[] pins = new Pin[ wd.pins.Count ];
            for ( int i = 0; i < wd.pins.Count; i++ ) {
                PinData pd = wd.pins[ i ];
                GameObject g = PinBuilder.Instance.InstantiatePinObject( pd.position, pd.level, null );
                if ( pd.hasGirder ) {
                    g.GetComponent<Pin>().addGirder( pd.girderDegree );
                }
                pins[ i ] = g.GetComponent<Pin>();
            }
            // Matching checks every rail against every pin and each pin's tip list, so the cost
            // grows with rails × pins × tips.
            for ( int i = 0; i < wd.rails.Count; i++ ) {
                for ( int j = 0; j < wd.pins.Count; j++ ) {
                    if ( wd.rails[ i ].start_tip_pin_id == wd.pins[ j ].pin_id ) {
                        rails[ i ].getStartTip().belongPin = pins[ j ];
                    }
                    if ( wd.rails[ i ].end_tip_pin_id == wd.pins[ j ].pin_id ) {
                        rails[ i ].getEndTip().belongPin = pins[ j ];
                    }

                    List<TipData> tips = wd.pins[ j ].tips;
                    for ( int k = 0; k < tips.Count; k++ ) {
                        // A tip whose rail_id matches adds that rail's start or end tip to the
                        // pin, as chosen by is_start_tip.
                        if ( tips[ k ].rail_id == wd.rails[ i ].rail_id ) {
                            if ( tips[ k ].is_start_tip ) {
                                pins[ j ].AddTip( rails[ i ].getStartTip() );
                            } else {
                                pins[ j ].AddTip( rails[ i ].getEndTip() );
                            }
                        }
                    }
                }
            }
            for ( int i = 0; i < wd.independent_sights.Count; i++ ) {
                IndependentSightData isd = wd.independent_sights[ i ];
                IndependentSight sight = IndependentSightBuilder.Instance.RestoreSight( isd.position, isd.sight_string_id, 0.0f );

                // Restored sights start with their hit area and arrows off.
                sight.sightDispHitArea.TurnOff();
                sight.sightDispHitArea.TurnOffArrows();

            }
            // Indexes assume at least one rail and one pin; an empty list throws here.
            first_rail = rails[ 0 ];
            last_pin = pins[ pins.Length - 1 ];

            cameraState = CAMERA_STATE.AUTO;
            // The camera is sent to the last pin in AUTO mode; the second argument is true here
            // and false in the scenario steps.
            bl_CameraOrbit1.tellTargetPosition( last_pin.transform.position, true );
        }

        /// <summary>
        /// Currently only closes the train selector.
        /// </summary>
        public void updateDisplayUI() {
            hideTrainSelector();
        }


        /// <summary>
        /// Leaves the tutorial for the Title scene after 0.2 s.
        /// </summary>
        public void actionTutorialCancel() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_common_btn );
            Invoke( "loadTitle", 0.2f );
        }

        public void loadTitle() {
            Application.LoadLevel( "Title" );
        }

        /// <summary>
        /// Advances to 4020 before switching to TRAIN_PLAY. The lever tween snaps to its start
        /// instantly because duration is 0, matching the AUTO camera mode set on entering play.
        /// </summary>
        public void actionPlay() {
            Senario( 4020 );
            SoundManager.Instance.playSE( SoundManager.Instance.se_ModeBtn );
            changeState( STATE.TRAIN_PLAY );


            UITweener t = BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraMode/AM/Lever" ).GetComponent<UITweener>();
            t.duration = 0;
            t.Play( false );

            BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraMode/Label" ).GetComponent<UILabel>().text = "電車追従:ON";


        }

        public void actionCameraMode() {
            actionCameraMode2();
        }

        /// <summary>
        /// Flips the camera mode, animates the lever over 0.1 s (forward when going manual),
        /// updates the label and returns the new mode.
        /// </summary>
        public bool actionCameraMode2() {
            bool isAutoMode = ( cameraState == CAMERA_STATE.AUTO );
            isAutoMode = !isAutoMode;

            UITweener t = BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraMode/AM/Lever" ).GetComponent<UITweener>();
            t.duration = 0.1f;
            t.Play( !isAutoMode );

            if ( isAutoMode ) {
                BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraMode/Label" ).GetComponent<UILabel>().text = "電車追従:ON";
                changeAuto();
            } else {
                BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraMode/Label" ).GetComponent<UILabel>().text = "電車追従:OFF";
                changeManual();
            }
            return isAutoMode;
        }
        /// <summary>
        /// Advances to 5010 and returns to rail editing, which stops the trains. It also re-enables
        /// the up/down camera buttons.
        /// </summary>
        public void actionStop() {
            Senario( 5010 );
            SoundManager.Instance.playSE( SoundManager.Instance.se_Cancel );
            changeState( STATE.RAIL );

            BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController/Cross/btn_up" ).GetComponent<UIButton>().isEnabled = true;
            BasicPanel.transform.Find( BASE_NAME + "/Bottom/CameraController/Cross/btn_down" ).GetComponent<UIButton>().isEnabled = true;
        }

        /// <summary>
        /// Plays the button sound, then toggles drive mode.
        /// </summary>
        public void actionTrainPlayModeDrive() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_common_btn );
            changeTrainPlayModeDrive();
        }

        public void actionHome() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_common_btn );
            Application.LoadLevel( "Title" );
        }

        /// <summary>
        /// Sets which balloon buttons are enabled now and shows the panel 0.3 s later.
        /// isRailButtonShow only becomes true then, so hideRailButton during that delay does
        /// nothing.
        /// </summary>
        public void showRailButton( bool canTrash, bool canAddTrain, bool canAddRailParts ) {
            BasicPanel.transform.Find( BASE_NAME + "/btn_rail/balloon/btn_trash" ).GetComponent<UIButton>().isEnabled = canTrash;
            BasicPanel.transform.Find( BASE_NAME + "/btn_rail/balloon/btn_addtrain" ).GetComponent<UIButton>().isEnabled = canAddTrain;
            BasicPanel.transform.Find( BASE_NAME + "/btn_rail/balloon/btn_addrailparts" ).GetComponent<UIButton>().isEnabled = canAddRailParts;
            Invoke( "_showRailButton", 0.3f );
        }
        void _showRailButton() {
            NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_rail" ).gameObject, true );
            isRailButtonShow = true;
        }


        /// <summary>
        /// Does nothing unless the panel has been shown.
        /// </summary>
        public void hideRailButton() {
            if ( !isRailButtonShow ) {
                return;
            }
            NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/btn_rail" ).gameObject, false );
            isRailButtonShow = false;
        }

        public void actionAddTrain() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_common_btn );
            showTrainSelector();
        }

        public void pressZoomIn() {
            isPressZoomIn = true;
        }
        public void releaseZoomIn() {
            isPressZoomIn = false;
        }
        public void pressZoomOut() {
            isPressZoomOut = true;
        }
        public void releaseZoomOut() {
            isPressZoomOut = false;
        }

        /// <summary>
        /// Update moves the knob and orbits only while this flag is set.
        /// </summary>
        public void pressJoystickOrbit() {
            isDragJoystickOrbit = true;
        }
        /// <summary>
        /// Recentres the knob and zeroes the stored vector on release.
        /// </summary>
        public void releaseJoystickOrbit() {
            isDragJoystickOrbit = false;
            joyStickOrbit.transform.Find( "Joystick" ).localPosition = Vector3.zero;
            joyStickOrbitVec = Vector2.zero;

        }

        /// <summary>
        /// Ignored while already shown. It hides the rail buttons, moves to scenario 3040 and to
        /// ADD_TRAIN, then slides the container in. isTrainSelectorShow flips only when the
        /// animation finishes.
        /// </summary>
        public void showTrainSelector() {
            if ( isTrainSelectorShow ) {
                return;
            }
            hideRailButton();

            //for senario
            Senario( 3040 );

            changeState( STATE.ADD_TRAIN );
            NGUITools.SetActive( Back, true );

            SoundManager.Instance.playSE( SoundManager.Instance.se_WindowOpen );

            NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector" ).gameObject, true );
            TweenPosition t = BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container" ).GetComponent<TweenPosition>();
            t.Play( true );
        }

        /// <summary>
        /// Hides the scroll view and close button at once, then slides the container out. The open
        /// flag is cleared in trainSelectorAnimationFinished.
        /// </summary>
        public void hideTrainSelector() {
            if ( !isTrainSelectorShow ) {
                return;
            }
            NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView" ).gameObject, false );
            NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/CloseBtn" ).gameObject, false );
            TweenPosition t = BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container" ).GetComponent<TweenPosition>();
            t.Play( false );
        }

        /// <summary>
        /// Completes whichever animation just ended, decided by the current flag. When it was open,
        /// it finishes closing and hides the backdrop; when it was closed, it wires the button to
        /// this controller and shows the scroll view.
        /// </summary>
        public void trainSelectorAnimationFinished() {
            if ( isTrainSelectorShow ) {
                NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView" ).gameObject, false );
                NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector" ).gameObject, false );
                isTrainSelectorShow = false;

                //Back
                NGUITools.SetActive( Back, false );
            } else {
                BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid/TrainSelectButton" ).GetComponent<TrainSelectButton>().uiscript = this;

                UIScrollView scrollView = BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView" ).GetComponent<UIScrollView>();

                NGUITools.SetActive( scrollView.gameObject, true );

                isTrainSelectorShow = true;
            }
        }

        public void createTrainSelectMenuInner() {
        }



        /// <summary>
        /// Entry point for a train button press; the id is passed on unchanged.
        /// </summary>
        public void trainSelectButton( string id ) {

            MyDebug.Log( id );
            createTrain_selectTrain( id );

        }

        /// <summary>
        /// Runs only after minimum wagons were built. The scroll view is hidden at once, before the
        /// close animation starts.
        /// </summary>
        public void trainSelectButtonSucceeded() {

            NGUITools.SetActive( BasicPanel.transform.Find( BASE_NAME + "/TrainSelector/Container/SelectScrollView" ).gameObject, false );
            hideTrainSelector();

            showAddTrainButtons();
        }

        /// <summary>
        /// Button group chosen per locale in Awake; the three serialized locale variants follow.
        /// </summary>
        GameObject add_train_buttons;
        [SerializeField]
        GameObject add_train_buttons_ja;
        [SerializeField]
        GameObject add_train_buttons_en;
        [SerializeField]
        GameObject add_train_buttons_zh_TW;

        void showAddTrainButtons() {
            NGUITools.SetActive( add_train_buttons, true );
        }
        void hideAddTrainButtons() {
            NGUITools.SetActive( add_train_buttons, false );
        }

        /// <summary>
        /// Discards the unfinished train and returns to rail editing, hiding the train and rail
        /// buttons.
        /// </summary>
        public void trainSelectCancelButton() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_Cancel );
            createTrain_cancel();
            changeState( STATE.RAIL );
            hideAddTrainButtons();
            hideRailButton();
        }

        // 列車追加
        public void trainSelectOKButton() {
            // Commits the train and returns to rail editing. Scenario 3070 is set last, so its
            // caption replaces the OK-button arrow from 3060.
            SoundManager.Instance.playSE( SoundManager.Instance.se_ModeBtn );
            createTrain_ok();
            changeState( STATE.RAIL );
            hideAddTrainButtons();
            hideRailButton();
            Senario( 3070 );
        }
        /// <summary>
        /// Flips the direction of the train being assembled, if there is one.
        /// </summary>
        public void trainSelectChangeDirectionButton() {
            SoundManager.Instance.playSE( SoundManager.Instance.se_trainSelectChangeDirection );
            createTrain_changeDirection();
        }

        public void trainSelectPlusButton() {
            createTrain_incrementTrain();
        }

        public void trainSelectMinusButton() {
            createTrain_decrementTrain();
        }

    }
}
