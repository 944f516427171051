/*
 * Runs the main scene of a rail-layout game: a mode state machine, pointer and two-finger gesture
 * handling, camera switching, placement of scenery and special rails, train building, and saving
 * and restoring a world. OnPress and OnDrag arrive because this object is the UI fall-through
 * target. They share the ray, hit and drag flags with Update, so flags set on a press decide what
 * a later drag or release does. changeState runs the old mode's exit hook, records prev_state,
 * then runs the new mode's entry hook. Start loads a world; the restore coroutine passes through
 * LOAD and ends in RAIL.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Valrelio.EduApp32;
using Object = UnityEngine.Object;

namespace Valrelio.EduApp32
{
    /// <summary>
    /// Scene-wide controller reached through the static Instance property. Other components call
    /// its public methods to change modes, move the camera, build trains and save the world. Most
    /// methods find rails, pins, sights and trains through PrefabHolder.Instance's parent objects
    /// at call time rather than caching them, so newly built objects are picked up on the next
    /// call.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Modes of the scene. changeState has entry and exit hooks for every value except LOAD, so
        /// entering or leaving LOAD runs no hook; only the restore coroutine enters it.
        /// </summary>
        public enum STATE
        {
            LOAD,
            RAIL,
            TRAIN_PLAY,
            MENU,
            SIGHT_EDIT,
            ADD_TRAIN,
            ADD_RAILPARTS,
            ADD_SPECIAL_RAIL,
        }

        /// <summary>
        /// Current mode, starting at RAIL. prev_state is written by changeState just before the new
        /// mode's entry hook runs, so entry hooks can branch on where they came from.
        /// </summary>
        public STATE state = STATE.RAIL;
        public STATE prev_state;

        /// <summary>
        /// True while the play camera rides on a wagon (camera index 2). OnPress, OnDrag and
        /// LateUpdate switch to first-person look handling while it is set.
        /// </summary>
        public bool isTrainPlayDrive = false;

        public enum CAMERA_STATE
        {
            AUTO,
            MANUAL,
        }

        /// <summary>
        /// AUTO makes Update keep calling setCameraTarget on the orbit component and, in
        /// TRAIN_PLAY, scan ahead of the followed train for a switchable point. A floor press in
        /// RAIL, entering SIGHT_EDIT or ADD_SPECIAL_RAIL, or placing a special rail drops it back
        /// to MANUAL.
        /// </summary>
        public CAMERA_STATE cameraState = CAMERA_STATE.MANUAL;

        /// <summary>
        /// Set by the first instance's Awake; any later instance removes its own component instead.
        /// </summary>
        private static GameController instance = null;

        public static GameController Instance
        {
            get { return instance; }
        }

        private UIScript uiScript;

        /// <summary>
        /// Cameras by role as the code uses them: index 0 for rail editing (stateRailInit2), 1 for
        /// train play, 2 for riding on a wagon. setCamera activates exactly one, so the array needs
        /// at least three entries.
        /// </summary>
        public Camera[] orbitCameras;
        /// <summary>
        /// The currently active camera. bl_CameraOrbit1 is fetched from it again on every setCamera
        /// call, so both fields change together.
        /// </summary>
        public Camera orbitCamera;
        public bl_CameraOrbit1 bl_CameraOrbit1;

        public Light stageLight;

        public bool isSelectorAppear = false;

        public GameObject firstRail;

        /// <summary>
        /// Objects marked by the last tap in RAIL: Rail components and train GameObjects.
        /// eraseTrash deletes them; cancelTrash replaces the list with a new empty one.
        /// </summary>
        private List<Object> trashTargets;

        /// <summary>
        /// Rail last tapped in RAIL; makeRailAttachment attaches a part to it and then clears it.
        /// </summary>
        public Rail railAttachmentTarget;

        /// <summary>
        /// Rail a new train will be built on. It is written only when the tapped rail carries no
        /// train.
        /// </summary>
        private GameObject createTrain_railTarget;
        /// <summary>
        /// Train being assembled in ADD_TRAIN; null when none. The increment, decrement, direction,
        /// cancel and ok methods return early while it is null.
        /// </summary>
        private GameObject createTrain_trainTarget;

        /// <summary>
        /// Shared between press, drag, release and Update. Many raycasts overwrite hit, and each
        /// floor drag frame replaces ray, so a release reuses the last ray computed, not
        /// necessarily the press ray.
        /// </summary>
        private Ray ray;
        private RaycastHit hit;

        /// <summary>
        /// isFloorDrag is set on a press that reaches the floor layer and is what release checks
        /// before treating the gesture as a tap. A second finger during the drag turns it off and
        /// turns isPinch on.
        /// </summary>
        private bool isFloorDrag = false;
        private bool isFloorScrolling = false;
        private bool isPinch = false;

        /// <summary>
        /// Floor point under the pointer at press time, with y forced to 0. It is not updated
        /// during the drag: each drag frame moves the orbit target by the difference between this
        /// point and the current floor point.
        /// </summary>
        private Vector3 prevDragFloorWorldPos = Vector3.zero;

        private bool isPressHitArea = false;
        /// <summary>
        /// Orbit target position and time at press. Release counts the gesture as a tap only if the
        /// target moved less than 2 units; SIGHT_EDIT treats a press held 0.43 s or more without
        /// such movement as a long press.
        /// </summary>
        private Vector3 firstPressWorldPos;
        private float firstPressTime;

        /// <summary>
        /// First-person look state: the drag flag, the resting Euler rotation set by
        /// setCameraTarget, and the screen position where the look drag began.
        /// </summary>
        private bool isTrainPlayDriveDrag = false;
        private Vector3 trainPlayDriveCameraQuaternionEuler;
        private Vector2 firstPressScreenPos;

        /// <summary>
        /// Train body or point switch hit on press; acted on at release only if the gesture stays a
        /// tap, then cleared.
        /// </summary>
        private Train tapTrainOnPlayState;
        private Pin tapPointOnPlayState;

        /// <summary>
        /// Trains the play camera can follow, refreshed on entering and leaving TRAIN_PLAY. Update,
        /// setCameraTarget and setTrainSoundVolume index it, so cameraTargetTrainIndex must stay
        /// inside its length.
        /// </summary>
        private Train[] cameraTargetTrains;
        private int cameraTargetTrainIndex;

        /// <summary>
        /// Yaw given to the next sight created; makeSightRotate stores the last sight's yaw here,
        /// so consecutive sights keep the same rotation.
        /// </summary>
        public float creatingSightRotateDegree = 0f;
        /// <summary>
        /// Sight being placed or reselected in SIGHT_EDIT, null when none. Its presence changes how
        /// presses on sight colliders and on the floor are handled.
        /// </summary>
        private IndependentSight creatingSight;
        /// <summary>
        /// Preview object for a special rail, built from the "TestRail2" sight;
        /// makeNewStraightRail2 replaces it with a real rail.
        /// </summary>
        private IndependentSight creatingSpecialRail;

        /// <summary>
        /// isSightDrag and isSpecialRailDrag make OnDrag move the preview object instead of
        /// panning; release clears both.
        /// </summary>
        private bool isSightDrag = false;
        private bool isSightLongPress = false;

        private bool isSpecialRailDrag = false;

        public RenderTexture captureTexture;
        public Camera captureCamera;

        /// <summary>
        /// Play-time bookkeeping: datetime_resume marks when counting last restarted, and play_sec
        /// holds whole seconds counted so far. Pause, save and load update both.
        /// </summary>
        private DateTime datetime_resume;
        private int play_sec;

        /// <summary>
        /// Switchable pin found ahead of the followed train by Update; changeNextPoint flips it.
        /// </summary>
        private Pin nextPointPin;

        /// <summary>
        /// Floor collider moved under a stacked or reselected sight (2 units below it) and returned
        /// to y -2 when placement ends.
        /// </summary>
        public GameObject touchFloor;

        /// <summary>
        /// Sight created by a floor tap in SIGHT_EDIT; an empty name disables floor-tap creation.
        /// </summary>
        public string continuousCreatingSightName = string.Empty;

        /// <summary>
        /// Last pin visibility set by showPins or hidePins, used to skip redundant passes over all
        /// pins.
        /// </summary>
        private bool isShowPins = true;

        /// <summary>
        /// Caps the frame rate at 30 and sets up the singleton. Destroy(this) removes only this
        /// component from a duplicate, leaving its GameObject in place.
        /// </summary>
        void Awake()
        {
            Application.targetFrameRate = 30;

            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(this);
            }

            trashTargets = new List<Object>();
        }

        /// <summary>
        /// Adds the time since the last resume when the app pauses and restarts the clock when it
        /// resumes. Example: resumed, then paused 90.9 s later, adds 90 (truncated). A non-positive
        /// span, e.g. from a clock set back, adds nothing.
        /// </summary>
        void OnApplicationPause(bool isPause)
        {
            if (isPause)
            {
                DateTime now = DateTime.UtcNow;
                TimeSpan ts = now - this.datetime_resume;
                if (ts.TotalSeconds > 0)
                {
                    this.play_sec += (int)ts.TotalSeconds;
                }
            }
            else
            {
                this.datetime_resume = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Startup order: physics step, launch counter, UI and camera lookup, default world id,
        /// stage size, world load, rail-mode reset, shadows. loadWorld only starts a coroutine, so
        /// trains (and for a template, the whole world) appear in later frames, after stateRailInit
        /// here has run.
        /// </summary>
        void Start()
        {
            // Physics step for editing; play mode switches it to about 1/30 s and changePlayLast
            // sets 0.02 back.
            Time.fixedDeltaTime = 0.02f;

            // Counts scene starts in PlayerPrefs; a missing key reads as 0, so the first start
            // stores 1.
            int count = PlayerPrefs.GetInt("prefKeyHowManyGames", 0);
            count++;
            PlayerPrefs.SetInt("prefKeyHowManyGames", count);

            // Requires a scene object named "GameUI" carrying UIScript; Find returns null
            // otherwise and GetComponent would then throw.
            uiScript = GameObject.Find("GameUI").GetComponent<UIScript>();
            bl_CameraOrbit1 = orbitCamera.GetComponent<bl_CameraOrbit1>();
            bl_CameraOrbit1.lasttarget = gameObject;
            // Sets the starting zoom distance of the play camera (index 1), with a separate
            // constant for iPad.
            if (Define.ios_type == Define.IOS_TYPE.IPAD)
            {
                orbitCameras[1].GetComponent<bl_CameraOrbit1>().initialDistance = bl_CameraOrbit1.ZOOM_STATE_PLAY_IPAD;
            }
            else
            {
                orbitCameras[1].GetComponent<bl_CameraOrbit1>().initialDistance = bl_CameraOrbit1.ZOOM_STATE_PLAY;
            }

            // No world chosen: load the default template instead of a saved file.
            if (Define.world_id == null)
            {
                Define.world_id = "template_default";
                Define.isTemplate = true;
            }

            // setStageSize sets 250 by 110 and enlargeStage then overwrites it with 250 by 250,
            // which is the size drag panning clamps against (±150 on each axis).
            this.setStageSize();
            this.enlargeStage();

            this.loadWorld();

            this.stateRailInit();

            this.setShadow();
        }

        /// <summary>
        /// In drive mode, while the player is not dragging, eases the riding camera back to its
        /// resting rotation. The blend factor is Time.deltaTime * 20, about 0.67 per frame at 30
        /// fps, so most of the offset closes within two or three frames.
        /// </summary>
        void LateUpdate()
        {
            if (this.isTrainPlayDrive )
            {
                if (!this.isTrainPlayDriveDrag)
                {
                    orbitCamera.transform.localRotation = Quaternion.Lerp(orbitCamera.transform.localRotation, Quaternion.Euler(this.trainPlayDriveCameraQuaternionEuler), Time.deltaTime * 20f);
                }
            }
        }

        /// <summary>
        /// Per-frame work: auto camera follow, two-finger gesture handling (or the SIGHT_EDIT long
        /// press), the look-ahead for a switchable point, and station and crossing checks for every
        /// train in TRAIN_PLAY.
        /// </summary>
        void Update()
        {
            if (this.cameraState == CAMERA_STATE.AUTO
             && this.bl_CameraOrbit1 != null)
            {
                this.bl_CameraOrbit1.setCameraTarget();
            }

            // isPinch is set by OnDrag when a second finger appears and cleared on release; each
            // frame reads the two touches' current and previous positions.
            if (this.isPinch)
            {
                if (Input.touchCount == 2)
                {
                    Touch touch0 = Input.GetTouch(0);
                    Touch touch1 = Input.GetTouch(1);
                    Vector2 prevpos0, prevpos1;
                    prevpos0 = touch0.position - touch0.deltaPosition;
                    prevpos1 = touch1.position - touch1.deltaPosition;

                    //回転
                    float angle = Vector2.Angle(touch1.position - touch0.position, prevpos1 - prevpos0);
                    // Vector2.Angle is unsigned, so the sign comes from the z of the cross product
                    // of the current and previous finger-to-finger vectors. Example: a 2 degree
                    // twist gives a 2.6 degree orbit change, negated when the cross product's z is
                    // positive.
                    if (Vector3.Cross(touch1.position - touch0.position, prevpos1 - prevpos0).z > 0)
                    {
                        angle *= -1;
                    }

                    // Rotation wins when the twist reaches 1 degree; smaller twists fall through
                    // to zoom or tilt.
                    if (Mathf.Abs(angle) >= 1f)
                    {
                        this.bl_CameraOrbit1.changeAngleLeftRightForGesture(angle*1.3f);
                    }
                    else
                    {
                        // Fingers moving vertically in opposite directions zoom. pinchDelta is
                        // previous spread minus current spread: fingers closing from 300 to 250
                        // pixels apart give +50.
                        if (//ズーム
                            (touch0.deltaPosition.y * touch1.deltaPosition.y) < 0
                        )
                        {
                            float prevScale = (prevpos0 - prevpos1).magnitude;
                            float nowScale = (touch0.position - touch1.position).magnitude;
                            float pinchDelta = prevScale - nowScale;

                            this.bl_CameraOrbit1.SetPinchZoomIn(pinchDelta);
                        }
                        else
                        {
                            //カメラ上向き下方向
                            float rot = touch0.deltaPosition.y;
                            // Both fingers moving the same vertical way tilt the camera by a fifth
                            // of the first finger's movement, inverted: 10 pixels up gives -2.
                            this.bl_CameraOrbit1.changeAngleUpDownForGesture(-rot * 0.2f);
                        }
                    }
                }
            }
            else if (this.state == STATE.SIGHT_EDIT)
            {
                // Long press in SIGHT_EDIT: after 0.43 s with the orbit target still within 2
                // units of where it was at press, a placed sight under the stored ray is
                // reselected. Clearing isFloorDrag stops the later release from acting as a tap.
                if (this.isFloorDrag
                && Time.time - this.firstPressTime >= 0.43f
                )
                {
                    Vector3 floorWorldPos = this.bl_CameraOrbit1.Target.position;
                    if (Vector3.Distance(this.firstPressWorldPos, floorWorldPos) < 2f)
                    {
                        if (this.tapTrainOnPlayState != null)
                        {
                            // A tapped train or point at press blocks the long-press reselect and
                            // ends this frame's Update early.
                            return;
                        }

                        if (this.tapPointOnPlayState != null)
                        {
                            return;
                        }

                        // Uses this.ray as left by the press or the last drag frame, not the
                        // pointer's current position.
                        if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity))
                        {
                            if (this.creatingSight == null
                             && this.hit.transform.name == "IndependentSight_Collider")
                            {
                                // The collider sits two levels below the IndependentSight
                                // component. Both branches of the canStacking check below do the
                                // same thing.
                                IndependentSight sight = hit.transform.parent.parent.GetComponent<IndependentSight>();
                                Debug.Log(sight.sightName);
                                if (SightDefine.Instance.GetSightParam( sight.sightName ).canStacking)
                                {
                                    this.reselectSight(sight);
                                    isFloorDrag = false;
                                }
                                else
                                {
                                    this.reselectSight(sight);
                                    isFloorDrag = false;
                                }
                            }
                        }
                    }
                }
            }

            // Looks ahead of the followed train for a switchable point to show on the point
            // button. Starting from the front tip, a pin with exactly two tips is passed through
            // to its other tip and then to the far end of that tip's rail; the walk stops at a
            // branch, at a pin with any other tip count, or after three pins.
            if (this.state == STATE.TRAIN_PLAY
            && this.cameraState == CAMERA_STATE.AUTO)
            {
                Tip tip = this.cameraTargetTrains[this.cameraTargetTrainIndex].getCurrentForwardFirstTip();

                Tip tipTemp = tip;
                Pin pinSwitchable = null;
                // Example: the first pin has two tips and is not a branch, so the walk moves to
                // the next rail end; if that pin is a branch, it becomes pinSwitchable.
                for (int i = 0; i < 3; i++)
                {
                    if (tipTemp.belongPin.isBranch(tipTemp))
                    {
                        pinSwitchable = tipTemp.belongPin;
                        break;
                    }
                    else
                    {
                        if (tipTemp.belongPin.tips.Count == 2)
                        {
                            tipTemp = tipTemp.belongPin.getOppositeTip(tipTemp);
                            tipTemp = tipTemp.getRail().getOppositeTip(tipTemp);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // A found point enables the button with its current switch state; otherwise the
                // button is hidden and L is passed only to fill the argument.
                if (pinSwitchable != null)
                {
                    this.nextPointPin = pinSwitchable;
                    this.uiScript.updateBtnPoint(true, this.nextPointPin.switchState);
                }
                else
                {
                    this.uiScript.updateBtnPoint(false, Pin.SWITCH_STATE.L);
                }
            }

            // Every frame of play, each train checks the rail ahead for a station and checks
            // crossings.
            if (this.state == STATE.TRAIN_PLAY)
            {
                for (int i = 0; i < this.cameraTargetTrains.Length; i++)
                {
                    this.cameraTargetTrains[i].SetOnStation(this.cameraTargetTrains[i].getCurrentForwardRail());
                    this.cameraTargetTrains[i].checkCrossing();
                }
            }
        }

        /// <summary>
        /// Registering as UICamera.fallThrough routes presses and drags that hit no UI widget to
        /// OnPress and OnDrag here; disabling removes the route.
        /// </summary>
        void OnEnable()
        {
            this.touchEnable();
        }

        void OnDisable()
        {
            this.touchDisable();
        }

        public void touchEnable()
        {
            UICamera.fallThrough = this.gameObject;
        }

        public void touchDisable()
        {
            UICamera.fallThrough = null;
        }

        /// <summary>
        /// Press and release handler. On press it raycasts, records what was hit and prepares a
        /// sight drag, special rail drag or floor drag. On release, if a floor drag stayed a tap,
        /// it dispatches on the name of the object hit. Every release then clears the drag flags
        /// and tapped objects.
        /// </summary>
        void OnPress(bool isDown)
        {
            if (isTrainPlayDrive)
            {
                if (isDown)
                {
                    // Anchors the first-person look drag; OnDrag measures the pointer's offset
                    // from here.
                    this.firstPressScreenPos = Input.mousePosition;
                    this.isTrainPlayDriveDrag = true;
                }
                else
                {
                    this.isTrainPlayDriveDrag = false;
                }
            }

            if (this.bl_CameraOrbit1 != null)
            {
                if (isDown)
                {
                    // Raycasts all layers from the active camera through the pointer.
                    this.ray = this.orbitCamera.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity))
                    {
                        MyDebug.Log("isDown hit:" + hit.transform.name);

                        // Object names identify what was tapped: a "Body" collider sits three
                        // levels below its Train and a "PointCollider" two levels below its Pin.
                        // They are only recorded here and acted on at release.
                        if (this.hit.transform.name == "Body")
                        {
                            if (this.state == STATE.TRAIN_PLAY)
                            {
                                this.tapTrainOnPlayState = this.hit.transform.parent.parent.parent.GetComponent<Train>();
                            }
                        }
                        else if (this.hit.transform.name == "PointCollider")
                        {
                            if (this.state == STATE.TRAIN_PLAY
                            || this.state == STATE.RAIL)
                            {
                                this.tapPointOnPlayState = this.hit.transform.parent.parent.GetComponent<Pin>();
                            }
                        }

                        bool isFloorDragPreparation = false;
                        // With a sight being placed, pressing its own collider starts dragging it
                        // (when the pointer also reaches layer 11); pressing another sight's
                        // collider ends the current placement through makeSightCancel and
                        // continues as a floor press.
                        if (this.creatingSight != null
                        && this.hit.transform.name == "IndependentSight_Collider")
                        {
                            if (this.hit.transform.GetComponentInChildren<IndependentSight_Collider>()
                            == this.creatingSight.sightCollider)
                            {
                                //スイッチ以外をタップ
                                this.ray = this.orbitCamera.ScreenPointToRay(Input.mousePosition);
                                // 1 << 11 is 2048, a mask that limits the raycast to layer 11
                                // alone. Drags and floor presses use this same mask to find the
                                // floor point.
                                int layerMask = 1 << 11;

                                if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
                                {
                                    this.isSightDrag = true;
                                }
                            }
                            else
                            {
                                // Keeps the current sight if its colliders report OK, otherwise
                                // deletes it, then lets the press start a floor drag.
                                this.makeSightCancel();
                                isFloorDragPreparation = true;
                            }
                        }
                        else if (this.creatingSpecialRail != null
                        && this.hit.transform.name == "IndependentSight_Collider"
                        && this.hit.transform.GetComponentInChildren<IndependentSight_Collider>()
                        == this.creatingSpecialRail.sightCollider)
                        {

                            //スイッチ以外をタップ
                            this.ray = this.orbitCamera.ScreenPointToRay(Input.mousePosition);
                            int layerMask = 1 << 11;

                            // Pressing the special rail preview moves it to the press point at
                            // once and starts dragging it.
                            if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
                            {
                                Vector3 hitPos = this.ray.GetPoint(this.hit.distance);
                                this.makeSpecialRailMove(hitPos);
                                this.isSpecialRailDrag = true;
                            }
                        }
                        else
                        {
                            isFloorDragPreparation = true;
                        }

                        // Floor press: records the floor point (y 0), the orbit target and the
                        // time for the tap and long-press tests. In RAIL a floor press switches an
                        // auto camera to manual.
                        if (isFloorDragPreparation)
                        {
                            int layerMask = 1 << 11;
                            if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
                            {
                                this.isFloorDrag = true;
                                this.prevDragFloorWorldPos = this.ray.GetPoint(this.hit.distance);
                                this.prevDragFloorWorldPos.y = 0;
                                this.firstPressWorldPos = this.bl_CameraOrbit1.Target.position;
                                this.firstPressTime = Time.time;

                                if (this.state == STATE.RAIL)
                                {
                                    if (this.cameraState == CAMERA_STATE.AUTO)
                                    {
                                        this.cameraState = CAMERA_STATE.MANUAL;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only presses that started a floor drag reach tap handling, so releasing
                    // after a sight or special rail drag does nothing else. The orbit target
                    // moving less than 2 units means a tap: a drag that panned 1.5 units still
                    // counts, one that panned 3 does not.
                    if (this.isFloorDrag)
                    {
                        Vector3 floorWorldPos = this.bl_CameraOrbit1.Target.position;

                        if (Vector3.Distance(this.firstPressWorldPos, floorWorldPos) < 2f)
                        {
                            // A train tapped at press takes precedence over a point tapped at
                            // press; the raycast dispatch below still runs afterwards.
                            if (this.tapTrainOnPlayState != null)
                            {
                                this.tapTrainOnPlayState.tapTrain();
                            }
                            else if (this.tapPointOnPlayState != null)
                            {
                                this.tapPointOnPlayState.changeSwitchState();
                            }

                            if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity))
                            {
                                // Pin "Ball": in RAIL it resets the editing view, optionally flies
                                // the camera to the pin (auto-scroll pref, default on) and selects
                                // it; in TRAIN_PLAY it flips the switch.
                                if (this.hit.transform.name == "Ball")
                                {
                                    if (this.state == STATE.RAIL)
                                    {
                                        this.stateRailInit();
                                        if (PlayerPrefs.GetInt("prefKeyAutoScroll", 1) == 1)
                                        {
                                            this.cameraState = CAMERA_STATE.AUTO;
                                            this.bl_CameraOrbit1.tellTargetPosition(this.hit.transform.parent.parent.transform.position, false);
                                        }

                                        this.hit.transform.parent.parent.GetComponent<Pin>().selectPin(true);
                                    }
                                    else if (this.state == STATE.TRAIN_PLAY)
                                    {
                                        this.hit.transform.parent.parent.GetComponent<Pin>().changeSwitchState();
                                    }
                                }
                                else if (this.hit.transform.name == "forward")
                                {
                                    // Arrow colliders sit five levels below their Arrows
                                    // component; each name calls the matching extend action.
                                    this.hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForward();
                                }
                                else if (this.hit.transform.name == "forward_left")
                                {
                                    this.hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardLeft();
                                }
                                else if (this.hit.transform.name == "forward_right")
                                {
                                    this.hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardRight();
                                }
                                else if (this.hit.transform.name == "forward_up")
                                {
                                    this.hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardUp();
                                }
                                else if (this.hit.transform.name == "forward_down")
                                {
                                    this.hit.transform.parent.parent.parent.parent.parent.GetComponent<Arrows>().tapArrowForwardDown();
                                }
                                else if (this.hit.transform.name == "BtnDirectionForward")
                                {
                                    MyDebug.Log("BtnDirectionForward");
                                    // A wagon's direction buttons sit two levels below the Wagon.
                                    // A non-null result means the direction changed, and an auto
                                    // camera then re-targets the lead wagon.
                                    Wagon setTarget = this.hit.transform.parent.parent.GetComponent<Wagon>().goForward();
                                    if (setTarget != null
                                     && this.cameraState == CAMERA_STATE.AUTO)
                                    {
                                        this.setCameraTarget();
                                    }
                                }
                                else if (this.hit.transform.name == "BtnDirectionBack")
                                {
                                    MyDebug.Log("BtnDirectionBack");
                                    Wagon setTarget = this.hit.transform.parent.parent.GetComponent<Wagon>().goBack();
                                    if (setTarget != null
                                     && this.cameraState == CAMERA_STATE.AUTO)
                                    {
                                        this.setCameraTarget();
                                    }
                                }

                                else if (this.hit.transform.name == "Body")
                                {
                                    // Tapping a train body in RAIL marks the whole train for
                                    // deletion, blinks it, focuses the camera on it and shows the
                                    // trash button.
                                    if (this.state == STATE.RAIL)
                                    {
                                        this.stateRailInit();
                                        this.hit.transform.parent.parent.parent.GetComponent<Train>().startBlinkForWarning();
                                        this.trashTargets.Add(this.hit.transform.parent.parent.parent.gameObject);
                                        this.cameraState = CAMERA_STATE.AUTO;
                                        this.bl_CameraOrbit1.tellTarget(this.hit.transform.gameObject);

                                        this.uiScript.showTrashButton(true);

                                        SoundManager.Instance.playSE(SoundManager.Instance.se_ObjSelect);
                                    }
                                }

                                else if (this.hit.transform.name == "Collider"
                                || this.hit.transform.name == "RailDispHitArea"
                                )
                                {
                                    // Tapping a rail in RAIL selects it: it decides which rail
                                    // buttons to show, marks it and any trains on it for deletion,
                                    // blinks them and focuses the camera on the rail centre.
                                    if (this.state == STATE.RAIL)
                                    {
                                        Rail[] rails = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();

                                        if (rails != null)
                                        {
                                            // Defaults: edit and create-train buttons shown,
                                            // add-part button hidden.
                                            bool isDispRailEditButton = true;
                                            bool isDispTrainCreateButton = true;
                                            bool isDispRailAddButton = false;

                                            this.stateRailInit();
                                            Rail targetRail = this.hit.transform.parent.parent.parent.GetComponent<Rail>();

                                            // The edit button is hidden when the layout has fewer
                                            // than two rails, or when either end of the rail is
                                            // its pin's pointTipMaster.
                                            if (rails.Length < 2)
                                            {
                                                isDispRailEditButton = false;
                                            }
                                            else if (targetRail.getStartTip() == targetRail.getStartTip().belongPin.pointTipMaster)
                                            {
                                                isDispRailEditButton = false;
                                            }
                                            else if (targetRail.getEndTip() == targetRail.getEndTip().belongPin.pointTipMaster)
                                            {
                                                isDispRailEditButton = false;
                                            }

                                            // The add-part button needs a rail with no attachment
                                            // yet and one of the seven listed types; any other
                                            // type keeps it hidden.
                                            if (targetRail.railAttachmentId != null)
                                            {
                                                isDispRailAddButton = false;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.S0)
                                            {
                                                isDispRailAddButton = true;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.S1)
                                            {
                                                isDispRailAddButton = true;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.S2)
                                            {
                                                isDispRailAddButton = true;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.C0_R)
                                            {
                                                isDispRailAddButton = true;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.C0_L)
                                            {
                                                isDispRailAddButton = true;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.C1_R)
                                            {
                                                isDispRailAddButton = true;
                                            }
                                            else if (targetRail.railType == RAIL_TYPE.C1_L)
                                            {
                                                isDispRailAddButton = true;
                                            }

                                            // The rail is marked for deletion and remembered as
                                            // the attachment target.
                                            this.trashTargets.Add(targetRail);
                                            this.railAttachmentTarget = targetRail;
                                            this.hit.transform.parent.parent.parent.GetComponent<Rail>().startBlink();

                                            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
                                            foreach (Train train in trains)
                                            {
                                                // Any train on this rail is marked too, and building
                                                // a new train here is disabled.
                                                if (train.isOnRail(this.hit.transform.parent.parent.parent.gameObject))
                                                {
                                                    train.startBlinkForWarning();
                                                    this.trashTargets.Add(train.gameObject);
                                                    isDispTrainCreateButton = false;
                                                }
                                            }

                                            // Only a rail with no train on it becomes the build
                                            // target for a new train.
                                            if (isDispTrainCreateButton)
                                            {
                                                this.createTrain_railTarget = this.hit.transform.parent.parent.parent.gameObject;
                                            }

                                            this.cameraState = CAMERA_STATE.AUTO;
                                            // Focuses the camera on the "RailCenter" child beside
                                            // the hit collider.
                                            this.bl_CameraOrbit1.tellTarget(this.hit.transform.parent.Find("RailCenter").gameObject);

                                            SoundManager.Instance.playSE(SoundManager.Instance.se_ObjSelect);
                                            this.uiScript.showRailButton(isDispRailEditButton, isDispTrainCreateButton, isDispRailAddButton);
                                        }
                                    }
                                }

                                //SIGHT
                                else if (this.creatingSight == null
                                && this.hit.transform.name == "IndependentSight_Collider")
                                {
                                    // In SIGHT_EDIT with nothing being placed: a tap on a
                                    // stackable sight at least 3.45 units above its base stacks a
                                    // new sight on top; any other tap on a sight reselects it.
                                    if (this.state == STATE.SIGHT_EDIT)
                                    {
                                        IndependentSight sight = hit.transform.parent.parent.GetComponent<IndependentSight>();
                                        if (SightDefine.Instance.GetSightParam(sight.sightName).canStacking
                                         && this.ray.GetPoint(hit.distance).y >= sight.transform.position.y + 3.45f)
                                        {
                                            this.makeChildSightTemporary(this.ray.GetPoint(this.hit.distance), sight);
                                        }
                                        else
                                        {
                                            this.reselectSight(sight);
                                        }
                                    }
                                }

                                //SPECIAL RAIL
                                else if (this.creatingSpecialRail == null
                                && this.hit.transform.name == "IndependentSight_Collider")
                                {
                                    // In ADD_SPECIAL_RAIL, tapping a sight collider with no
                                    // preview active adopts that object as the special rail
                                    // preview, shows its hit area and arrows, and reads its OK
                                    // state 0.05 s later.
                                    if (this.state == STATE.ADD_SPECIAL_RAIL)
                                    {
                                        this.uiScript.showSightButtons();
                                        this.creatingSpecialRail = this.hit.transform.parent.parent.GetComponent<IndependentSight>();
                                        this.creatingSpecialRail.sightDispHitArea.TurnOn();
                                        this.creatingSpecialRail.sightDispHitArea.TurnOnArrows();
                                        this.uiScript.currentSight_worldPosition = this.creatingSpecialRail.transform.position;
                                        Invoke("makeSightTemporary2", 0.05f);
                                    }
                                }
                                //FLOOR
                                else
                                {
                                    // Floor tap in SIGHT_EDIT: ends the current placement if there
                                    // is one, otherwise creates a new sight of the chosen kind at
                                    // the tap point on y 0.
                                    if (this.state == STATE.SIGHT_EDIT)
                                    {
                                        if (this.hit.transform.name == "BG"
                                        || this.hit.transform.name == "touchFloor"
                                        )
                                        {
                                            if (this.creatingSight != null)
                                            {
                                                this.makeSightCancel();
                                            }
                                            else if (this.continuousCreatingSightName != string.Empty
                                            && this.creatingSight == null
                                            )
                                            {
                                                Vector3 hitPos = this.ray.GetPoint(this.hit.distance);
                                                hitPos.y = 0f;
                                                this.makeSightTemporary(hitPos);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs on every release, whatever happened above, so no drag or tapped-object
                    // state carries into the next press.
                    this.isFloorDrag = false;
                    this.isFloorScrolling = false;
                    this.isSightDrag = false;
                    this.isSpecialRailDrag = false;
                    this.isPinch = false;
                    this.tapTrainOnPlayState = null;
                    this.tapPointOnPlayState = null;
                }
            }
        }

        /// <summary>
        /// Drag handler: drive-mode look, then floor panning (turning into a pinch if a second
        /// finger appears), sight dragging or special rail dragging.
        /// </summary>
        void OnDrag(Vector2 delta)
        {
            if (this.isTrainPlayDriveDrag)
            {
                // Look offset is divided by screen width, doubled and clamped to ±1, then mapped
                // to up to ±70 degrees of pitch and ±135 of yaw. Example: width 1000 and a 250
                // pixel drag right give 0.5, i.e. a 67.5 degree turn from the resting rotation.
                Vector2 pointerPos = Input.mousePosition;
                Vector2 dragOffset = pointerPos - this.firstPressScreenPos;
                dragOffset /= Screen.width;
                dragOffset = new Vector2(Mathf.Clamp((dragOffset * 2f).x, -1, 1), Mathf.Clamp((dragOffset * 2f).y, -1, 1));

                this.orbitCamera.transform.localRotation = Quaternion.Euler(this.trainPlayDriveCameraQuaternionEuler + new Vector3(-dragOffset.y * 70f, dragOffset.x * 135f, 0));
            }

            if (this.bl_CameraOrbit1 != null)
            {
                if (this.isFloorDrag)
                {
                    // Dragging in RAIL clears the current selection, trash marks and rail buttons
                    // on every drag event.
                    if (this.state == STATE.RAIL)
                    {
                        stateRailInit2();
                    }

                    // A second finger switches from panning to pinch handling in Update and
                    // cancels the other drag modes.
                    if (Input.touchCount == 2)
                    {
                        this.isFloorDrag = false;
                        this.isFloorScrolling = false;
                        this.isSpecialRailDrag = false;
                        this.isSightDrag = false;
                        this.isPinch = true;
                        return;
                    }

                    {
                        //scroll
                        if (this.state == STATE.TRAIN_PLAY
                        && this.cameraState == CAMERA_STATE.AUTO)
                        {
                            // Scrolling during play with the auto camera asks the UI to switch
                            // camera mode.
                            uiScript.actionCameraMode();
                        }
                        this.isFloorScrolling = true;
                    }

                    this.ray = this.orbitCamera.ScreenPointToRay(Input.mousePosition);

                    int layerMask = 1 << 11;
                    if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
                    {
                        Vector3 floorWorldPos = this.ray.GetPoint(this.hit.distance);
                        floorWorldPos.y = 0;

                        // Moves the orbit target by the gap between the press-time floor point and
                        // the current one, then clamps x and z to 60% of the floor size. Example:
                        // pressing at x 10 and dragging to x 8 moves the target +2 in x; with a
                        // 250 floor the limit is ±150.
                        Vector3 position = this.bl_CameraOrbit1.Target.position + (this.prevDragFloorWorldPos - floorWorldPos);
                        position.x = Mathf.Clamp(position.x, -Define.FLOOR_SIZE_X * 0.6f, Define.FLOOR_SIZE_X * 0.6f);
                        position.z = Mathf.Clamp(position.z, -Define.FLOOR_SIZE_Z * 0.6f, Define.FLOOR_SIZE_Z * 0.6f);

                        this.bl_CameraOrbit1.Target.position = position;
                    }
                }
                else if (this.isSightDrag)
                {
                    // Moves the sight being placed to the floor point under the pointer.
                    this.ray = this.orbitCamera.ScreenPointToRay(Input.mousePosition);

                    int layerMask = 1 << 11;
                    if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
                    {
                        Vector3 worldHitPoint = this.ray.GetPoint(this.hit.distance);
                        this.makeSightMove(worldHitPoint);
                    }
                }
                else if (this.isSpecialRailDrag)
                {
                    // Moves the special rail preview the same way.
                    this.ray = this.orbitCamera.ScreenPointToRay(Input.mousePosition);

                    int layerMask = 1 << 11;
                    if (Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
                    {
                        Vector3 worldHitPoint = this.ray.GetPoint(this.hit.distance);
                        this.makeSpecialRailMove(worldHitPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if already in nextState. Otherwise the old mode's exit hook runs first,
        /// prev_state is updated, and the new mode's entry hook then runs with prev_state already
        /// holding the old mode.
        /// </summary>
        public void changeState(STATE nextState)
        {
            if (this.state == nextState)
            {
                return;
            }

            switch (this.state)
            {
                case STATE.RAIL: this.changeStateRailLast(); break;
                case STATE.TRAIN_PLAY: this.changeStatePlayLast(); break;
                case STATE.MENU: this.changeStateMenuLast(); break;
                case STATE.SIGHT_EDIT: this.changeStateSightEditLast(); break;
                case STATE.ADD_TRAIN: this.changeStateAddTrainLast(); break;
                case STATE.ADD_RAILPARTS: this.changeStateAddRailpartsLast(); break;
                case STATE.ADD_SPECIAL_RAIL: this.changeStateAddSpecialRailLast(); break;
            }
            this.prev_state = this.state;
            this.state = nextState;
            switch (this.state)
            {
                case STATE.RAIL: this.changeStateRailFirst(); break;
                case STATE.TRAIN_PLAY: this.changeStatePlayFirst(); break;
                case STATE.MENU: this.changeStateMenuFirst(); break;
                case STATE.SIGHT_EDIT: this.changeStateSightEditFirst(); break;
                case STATE.ADD_TRAIN: this.changeStateAddTrainFirst(); break;
                case STATE.ADD_RAILPARTS: this.changeStateAddRailpartsFirst(); break;
                case STATE.ADD_SPECIAL_RAIL: this.changeStateAddSpecialRailFirst(); break;
            }
        }

        /// <summary>
        /// Resets the editing view; the orbit component runs its rail-entry step only when
        /// returning from TRAIN_PLAY.
        /// </summary>
        private void changeStateRailFirst()
        {
            this.stateRailInit();
            if (this.prev_state == STATE.TRAIN_PLAY)
            {
                this.bl_CameraOrbit1.StateRailEnter();
            }
        }

        private void changeStateRailLast()
        {
            this.stateRailInit();
        }

        /// <summary>
        /// Order matters: the horizontal angle is read from the rail camera before setCamera(1)
        /// swaps the orbit component, so play starts facing the same way. Trains only start when
        /// coming from RAIL. The camera follows the last train in the list, which needs at least
        /// one train.
        /// </summary>
        private void changeStatePlayFirst()
        {
            // Physics step of about 1/30 s during play, restored to 0.02 on leaving.
            Time.fixedDeltaTime = 0.033333335f;
            this.hidePins();
            this.showTrainModePoints();

            float current_horizontal_angle = this.bl_CameraOrbit1.Horizontal;
            this.setCamera(1);

            this.bl_CameraOrbit1.StatePlayEnter(current_horizontal_angle);
            this.cameraTargetTrains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            if (this.prev_state == STATE.RAIL)
            {
                this.playTrains();
            }

            IndependentSightObject[] sightObjects = PrefabHolder.Instance.sightParent.GetComponentsInChildren<IndependentSightObject>();
            foreach (IndependentSightObject io in sightObjects)
            {
                io.Play();
            }

            this.cameraTargetTrainIndex = this.cameraTargetTrains.Length - 1;
            this.cameraState = CAMERA_STATE.AUTO;
            this.uiScript.updateDisplayUI();
            this.setCameraTarget();
            this.setTrainSoundVolume();

            // Picks a random play track; Random.Range with int bounds excludes the upper bound, so
            // every index is valid.
            SoundManager.Instance.playBGM(SoundManager.Instance.bgm_Plays[UnityEngine.Random.Range(0, SoundManager.Instance.bgm_Plays.Length)]);
        }

        /// <summary>
        /// Stops trains and sight animations, refreshes the train list with the index at 0, and
        /// restores the editing physics step.
        /// </summary>
        private void changeStatePlayLast()
        {
            this.stopTrains();
            this.cameraTargetTrains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            this.cameraTargetTrainIndex = 0;

            IndependentSightObject[] sightObjects = PrefabHolder.Instance.sightParent.GetComponentsInChildren<IndependentSightObject>();
            foreach (IndependentSightObject io in sightObjects)
            {
                io.Stop();
            }

            Time.fixedDeltaTime = 0.02f;
        }

        private void changeStateMenuFirst()
        {
            this.hidePins();
            this.uiScript.updateDisplayUI();
        }

        private void changeStateMenuLast()
        {
        }

        /// <summary>
        /// Hides pins, sets the orbit for scenery editing and turns an auto camera manual so taps
        /// don't get overridden by following.
        /// </summary>
        private void changeStateSightEditFirst()
        {
            this.hidePins();
            this.bl_CameraOrbit1.StateSightEditEnter();
            this.uiScript.updateDisplayUI();
            if (this.cameraState == CAMERA_STATE.AUTO)
            {
                this.cameraState = CAMERA_STATE.MANUAL;
            }
        }

        private void changeStateSightEditLast()
        {
            this.bl_CameraOrbit1.StateSightEditExit();
        }

        /// <summary>
        /// Hides pins and lets the orbit component enter and later exit its train-adding setup.
        /// </summary>
        private void changeStateAddTrainFirst()
        {
            this.hidePins();
            this.bl_CameraOrbit1.StateAddTrainEnter();
            this.uiScript.updateDisplayUI();
        }

        private void changeStateAddTrainLast()
        {
            this.bl_CameraOrbit1.StateAddTrainExit();
        }

        private void changeStateAddRailpartsFirst()
        {
            this.hidePins();
            this.uiScript.updateDisplayUI();
        }

        private void changeStateAddRailpartsLast()
        {
        }

        /// <summary>
        /// Hides pins and forces a manual camera; leaving needs no cleanup here.
        /// </summary>
        private void changeStateAddSpecialRailFirst()
        {
            this.hidePins();
            this.uiScript.updateDisplayUI();
            if (this.cameraState == CAMERA_STATE.AUTO)
            {
                this.cameraState = CAMERA_STATE.MANUAL;
            }
        }

        private void changeStateAddSpecialRailLast()
        {
        }


        /// <summary>
        /// Full reset of rail editing: stateRailInit2 plus deselecting every pin (which also clears
        /// the "HitTest" children).
        /// </summary>
        private void stateRailInit()
        {
            this.stateRailInit2();

            this.deselectPins();
        }

        /// <summary>
        /// Lighter reset used while dragging and after attaching parts: rail camera, pins shown if
        /// hidden, all blinking stopped, trash marks and buttons cleared, UI refreshed.
        /// </summary>
        private void stateRailInit2()
        {
            this.setCamera(0);
            this.showPins(false);
            this.stopRailsBlink();
            this.stopTrainsBlink();

            this.cancelTrash();

            this.uiScript.updateDisplayUI();
        }

        /// <summary>
        /// Toggles riding on a wagon. Leaving first detaches the riding camera from the wagon, then
        /// returns to the play camera; setCameraTarget then re-parents or re-targets for the new
        /// mode.
        /// </summary>
        public void changeTrainPlayModeDrive()
        {
            if (this.isTrainPlayDrive)
            {
                this.orbitCamera.transform.parent = null;
                this.setCamera(1);
                this.isTrainPlayDrive = false;
            }
            else
            {
                this.setCamera(2);
                this.isTrainPlayDrive = true;
            }
            this.uiScript.updateDisplayUI();
            this.setCameraTarget();
        }

        public void changeAuto()
        {
            this.cameraState = CAMERA_STATE.AUTO;
            this.uiScript.updateDisplayUI();
            this.setTrainSoundVolume();
        }

        public void changeManual()
        {
            this.cameraState = CAMERA_STATE.MANUAL;
            this.uiScript.updateDisplayUI();
            this.setTrainSoundVolume();
        }

        /// <summary>
        /// Activates only the camera at index and rebinds the orbit component to it, also passing
        /// it to the UI, so later calls act on the new camera.
        /// </summary>
        private void setCamera(int index)
        {
            this.orbitCamera = this.orbitCameras[index];
            for (int i = 0; i < this.orbitCameras.Length; i++)
            {
                this.orbitCameras[i].gameObject.SetActive(index == i);
            }

            this.bl_CameraOrbit1 = this.orbitCamera.GetComponent<bl_CameraOrbit1>();
            this.uiScript.CameraOrbit = this.bl_CameraOrbit1;
        }

        //camera target seleect
        public void changeCameraTarget()
        {
            // Steps backwards through the followed trains and wraps: with three trains, index 0
            // goes to 2.
            this.cameraTargetTrainIndex--;
            if (this.cameraTargetTrainIndex < 0)
            {
                this.cameraTargetTrainIndex = this.cameraTargetTrains.Length - 1;
            }

            this.setCameraTarget();
            this.setTrainSoundVolume();
        }

        /// <summary>
        /// The lead wagon is the last one when Direction is 1 and the first otherwise. Riding hides
        /// the train's wagons and parents the camera 0.8 units above the wagon's
        /// "AxisOfRotation/Body", pitched 5 degrees and turned 180 for the non-1 direction;
        /// orbiting shows the wagons and targets that body.
        /// </summary>
        private void setCameraTarget()
        {
            List<Wagon> wagons = this.cameraTargetTrains[this.cameraTargetTrainIndex].wagons;
            int wagon_index = 0;

            int node_direction = this.cameraTargetTrains[this.cameraTargetTrainIndex].Direction;
            if (node_direction == 1)
            {
                wagon_index = wagons.Count - 1;
            }

            if (this.isTrainPlayDrive)
            {
                this.cameraTargetTrains[this.cameraTargetTrainIndex].setWagonsHide();

                this.orbitCamera.transform.parent = wagons[wagon_index].transform.Find("AxisOfRotation/Body").transform;
                if (node_direction == 1)
                {
                    this.orbitCamera.transform.localPosition = new Vector3(0, 0.8f, 0);
                    this.trainPlayDriveCameraQuaternionEuler = new Vector3(5, 0, 0);
                }
                else
                {
                    this.orbitCamera.transform.localPosition = new Vector3(0, 0.8f, 0);
                    this.trainPlayDriveCameraQuaternionEuler = new Vector3(5, 180, 0);
                }
                this.orbitCamera.transform.localRotation = Quaternion.Euler(this.trainPlayDriveCameraQuaternionEuler);
            }
            else
            {
                this.cameraTargetTrains[this.cameraTargetTrainIndex].setWagonsDisp();

                this.bl_CameraOrbit1.tellTarget(wagons[wagon_index].transform.Find("AxisOfRotation/Body").gameObject);
            }
        }

        /// <summary>
        /// Re-targets the lead wagon when a train asks, but only for the followed train, with the
        /// auto camera and not while riding.
        /// </summary>
        public void setCameraTargetLeadWagon(Train t)
        {
            if (this.isTrainPlayDrive)
            {
                return;
            }
            if (this.cameraState != CAMERA_STATE.AUTO)
            {
                return;
            }
            if (t != this.cameraTargetTrains[this.cameraTargetTrainIndex])
            {
                return;
            }

            List<Wagon> wagons = this.cameraTargetTrains[this.cameraTargetTrainIndex].wagons;
            int wagon_index = 0;

            int node_direction = this.cameraTargetTrains[this.cameraTargetTrainIndex].Direction;
            if (node_direction == 1)
            {
                wagon_index = wagons.Count - 1;
            }

            this.bl_CameraOrbit1.tellTarget(wagons[wagon_index].transform.Find("AxisOfRotation/Body").gameObject);
        }
        
        /// <summary>
        /// Only the followed train is loud, and only with the auto camera; every other train is set
        /// quiet.
        /// </summary>
        private void setTrainSoundVolume()
        {
            for (int i = 0; i < this.cameraTargetTrains.Length; i++)
            {
                if (i == cameraTargetTrainIndex && this.cameraState == CAMERA_STATE.AUTO)
                {
                    this.cameraTargetTrains[i].trainSound.setVolumeLarge();
                }
                else
                {
                    this.cameraTargetTrains[i].trainSound.setVolumeSmall();
                }
            }
        }

        //ライトの切替
        public void stageLightOnOff(bool on)
        {
            this.stageLight.enabled = on;
        }

        /// <summary>
        /// Hard shadows only when the stored setting is 1; a missing key reads 0, so shadows stay
        /// off.
        /// </summary>
        private void setShadow()
        {
            if (PlayerPrefs.GetInt("prefKeyShadow2", 0) == 1)
            {
                this.stageLight.shadows = LightShadows.Hard;
            }
            else
            {
                this.stageLight.shadows = LightShadows.None;
            }
        }

        //------------------------
        //Sight
        //------------------------

        public void makeSightTemporary(Vector3 floorWorldPos)
        {
            // Snaps to the grid before creating the sight. Half-shifting kinds go to the centre of
            // the cell containing the point; others go to the nearest grid line. Example with unit
            // g: x = 1.3g becomes 1.5g for half-shifting, and floor(1.8g / g) * g = g otherwise.
            this.uiScript.showSightButtons();
            if (SightDefine.Instance.GetSightParam(continuousCreatingSightName).isHalfShifting)
            {
                floorWorldPos = new Vector3(Mathf.Floor(floorWorldPos.x / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT + IndependentSight.GRID_UNIT / 2f, floorWorldPos.y, Mathf.Floor(floorWorldPos.z / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT + IndependentSight.GRID_UNIT / 2f);
            }
            else
            {
                floorWorldPos = new Vector3(floorWorldPos.x + IndependentSight.GRID_UNIT / 2f, floorWorldPos.y, floorWorldPos.z + IndependentSight.GRID_UNIT / 2f);
                floorWorldPos = new Vector3(Mathf.Floor(floorWorldPos.x / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT, floorWorldPos.y, Mathf.Floor(floorWorldPos.z / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT);
            }

            this.creatingSight = IndependentSightBuilder.Instance.InstantiateSight(floorWorldPos, this.continuousCreatingSightName, this.creatingSightRotateDegree);

            this.uiScript.currentSight_worldPosition = this.creatingSight.transform.position;

            // The OK state is read 0.05 s later, not now, so the new object's colliders exist for
            // a few frames before SightColliderIsOk is checked.
            Invoke("makeSightTemporary2", 0.05f);

            SoundManager.Instance.playSE(SoundManager.Instance.se_ThumbSelect);
        }

        public void makeChildSightTemporary(Vector3 floorWorldPos, IndependentSight parentSight)
        {
            // The child sits 3.5 units above its parent. A stackable kind is refused above 13.5: a
            // parent at 10.5 gives 14 and is refused, a parent at 7 gives 10.5 and is allowed.
            floorWorldPos.y = parentSight.transform.position.y + 3.5f;
            if (floorWorldPos.y > 13.5f
             && SightDefine.Instance.GetSightParam(continuousCreatingSightName).canStacking
            )
            {
                return;
            }

            this.uiScript.showSightButtons();
            // Lifts the floor collider to 2 below the new level so floor taps and drags land at
            // that height.
            touchFloor.transform.position = new Vector3(0, floorWorldPos.y - 2f, 0);

            if (SightDefine.Instance.GetSightParam(continuousCreatingSightName).isHalfShifting)
            {
                floorWorldPos = new Vector3(Mathf.Floor(floorWorldPos.x / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT + IndependentSight.GRID_UNIT / 2f, floorWorldPos.y, Mathf.Floor(floorWorldPos.z / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT + IndependentSight.GRID_UNIT / 2f);
            }
            else
            {
                floorWorldPos = new Vector3(floorWorldPos.x + IndependentSight.GRID_UNIT / 2f, floorWorldPos.y, floorWorldPos.z + IndependentSight.GRID_UNIT / 2f);
                floorWorldPos = new Vector3(Mathf.Floor(floorWorldPos.x / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT, floorWorldPos.y, Mathf.Floor(floorWorldPos.z / IndependentSight.GRID_UNIT) * IndependentSight.GRID_UNIT);
            }

            this.creatingSight = IndependentSightBuilder.Instance.InstantiateSight(floorWorldPos, this.continuousCreatingSightName, this.creatingSightRotateDegree);
            this.uiScript.currentSight_worldPosition = this.creatingSight.transform.position;

            Invoke("makeSightTemporary2", 0.05f);

            SoundManager.Instance.playSE(SoundManager.Instance.se_ThumbSelect);
        }

        /// <summary>
        /// Makes an existing sight the one being placed, records its position so makeSightOk can
        /// tell whether it moved, and lifts the floor collider under it.
        /// </summary>
        private void reselectSight(IndependentSight sight)
        {
            touchFloor.transform.position = new Vector3(0, sight.transform.position.y - 2f, 0);
            this.uiScript.showSightButtons();
            this.creatingSight = sight;
            this.creatingSight.reSelectFirstPos = sight.transform.position;
            this.creatingSight.sightDispHitArea.TurnOn();
            this.creatingSight.sightDispHitArea.TurnOnArrows();
            this.uiScript.currentSight_worldPosition = this.creatingSight.transform.position;

            Invoke("makeSightTemporary2", 0.05f);
        }

        private void makeSightTemporary2()
        {
            this.uiScript.is_sight_buttons_ok = this.creatingSight.SightColliderIsOk();
        }

        /// <summary>
        /// A pending sight is confirmed with true. A reselected one gets true only if it moved:
        /// squared distance over 0.1, i.e. more than about 0.32 units. Afterwards non-template
        /// sights are counted and the attention message shows once per world when the count reaches
        /// its threshold.
        /// </summary>
        public void makeSightOk()
        {
            if (this.creatingSight.isPending)
            {
                this.creatingSight.SightOk(true);
            }
            else
            {
                if (Vector3.SqrMagnitude(this.creatingSight.reSelectFirstPos - this.creatingSight.transform.position) > 0.1f)
                {
                    this.creatingSight.SightOk(true);
                }
                else
                {
                    this.creatingSight.SightOk(false);
                }
            }
            this.creatingSight = null;
            touchFloor.transform.position = new Vector3(0, -2f, 0);

            IndependentSight[] independentSights = PrefabHolder.Instance.sightParent.transform.GetComponentsInChildren<IndependentSight>();
            int indeiSightCount = 0;
            for (int i = 0; i < independentSights.Length; i++)
            {
                if (independentSights[i].loadFromTemplate)
                {
                    continue;
                }
                indeiSightCount++;
            }
            if (isShowAttention == false && indeiSightCount >= Define.SHOW_ATTENTION_INDEPENDENT_SIGHT_COUNT)
            {
                this.uiScript.showAttention();
                isShowAttention = true;
            }
        }

        /// <summary>
        /// Rotates the sight and remembers its yaw for the next one; the OK state is re-read 0.07 s
        /// later.
        /// </summary>
        public void makeSightRotate()
        {
            this.creatingSight.SightRotate(this.continuousCreatingSightName);
            this.creatingSightRotateDegree = this.creatingSight.transform.rotation.eulerAngles.y;
            Invoke("_makeSightRotateButtonUpdate", 0.07f);
        }

        private void _makeSightRotateButtonUpdate()
        {
            this.uiScript.is_sight_buttons_ok = this.creatingSight.SightColliderIsOk();
        }

        /// <summary>
        /// Deletes any sight being placed and returns the floor collider to its base height.
        /// </summary>
        public void makeSightDelete()
        {
            if (this.creatingSight != null)
            {
                this.creatingSight.SightDelete();
                this.creatingSight = null;
            }

            touchFloor.transform.position = new Vector3(0, -2f, 0);
        }

        /// <summary>
        /// Closing a placement keeps the sight when its colliders report OK and deletes it
        /// otherwise, then hides the buttons.
        /// </summary>
        public void makeSightCancel()
        {
            if (this.creatingSight == null)
            {
                return;
            }

            if (this.creatingSight.SightColliderIsOk())
            {
                this.makeSightOk();
            }
            else
            {
                this.makeSightDelete();
            }
            this.uiScript.hideSightButtons();
        }

        private void makeSightMove(Vector3 pos)
        {
            StartCoroutine(this._makeSightMove(pos));
        }

        /// <summary>
        /// Moves the sight, marks the buttons pending for one frame, then re-reads the OK state
        /// after the move has had a frame to take effect.
        /// </summary>
        private IEnumerator _makeSightMove(Vector3 pos)
        {
            this.creatingSight.SightMove(pos);
            this.uiScript.currentSight_worldPosition = pos;
            this.uiScript.is_sight_buttons_pending = true;
            yield return null;
            this.uiScript.is_sight_buttons_pending = false;
            this.uiScript.is_sight_buttons_ok = this.creatingSight.SightColliderIsOk();
        }

        /// <summary>
        /// Creates the special rail preview at the floor point under the screen centre, snapped
        /// down to multiples of 2.5: (7.3, 0, -1.2) becomes (5, 0, -2.5). If the centre ray misses
        /// layer 11, only the buttons are shown.
        /// </summary>
        public void makeSpecialRailTemporary()
        {
            this.uiScript.showAddSpecialRailButtons();
            this.ray = this.orbitCamera.ScreenPointToRay(new Vector2(Screen.width / 2f, Screen.height / 2f));

            int layerMask = 1 << 11;
            if (!Physics.Raycast(this.ray.origin, this.ray.direction, out this.hit, Mathf.Infinity, layerMask))
            {
                return;
            }

            Vector3 floorWorldPos = this.ray.GetPoint(this.hit.distance);
            floorWorldPos = new Vector3(Mathf.Floor(floorWorldPos.x / 2.5f) * 2.5f, 0, Mathf.Floor(floorWorldPos.z / 2.5f) * 2.5f);

            this.creatingSpecialRail = IndependentSightBuilder.Instance.InstantiateSight(floorWorldPos, "TestRail2", 0f);

            this.uiScript.currentSpecialRail_worldPosition = this.creatingSpecialRail.transform.position;

            if (this.cameraState == CAMERA_STATE.AUTO)
            {
                this.cameraState = CAMERA_STATE.MANUAL;
            }

            Invoke("makeSpecialRailTemporary2", 0.05f);
        }

        private void makeSpecialRailTemporary2()
        {
            this.uiScript.is_add_special_rail_buttons_ok = this.creatingSpecialRail.SightColliderIsOk();
        }

        /// <summary>
        /// Switching to RAIL first resets the editing view; the preview is then turned into a real
        /// rail.
        /// </summary>
        public void makeSpecialRailOk()
        {
            this.changeState(STATE.RAIL);
            this.makeNewStraightRail2();
        }

        /// <summary>
        /// Rotates the preview and re-reads its OK state 0.07 s later.
        /// </summary>
        public void makeSpecialRailRotate()
        {
            this.creatingSpecialRail.SightRotate("TestRail2");
            Invoke("_makeSpecialRailRotateButtonUpdate", 0.07f);
        }

        private void _makeSpecialRailRotateButtonUpdate()
        {
            this.uiScript.is_add_special_rail_buttons_ok = this.creatingSpecialRail.SightColliderIsOk();
        }

        /// <summary>
        /// Cancels only when a preview exists: returns to RAIL and deletes the preview.
        /// </summary>
        public void makeSpecialRailCancel()
        {
            if (this.creatingSpecialRail != null)
            {
                this.changeState(STATE.RAIL);
                this.creatingSpecialRail.SightDelete();
                this.creatingSpecialRail = null;
            }
        }

        private void makeSpecialRailMove(Vector3 pos)
        {
            StartCoroutine(this._makeSpecialRailMove(pos));
        }

        /// <summary>
        /// Same one-frame pending pattern as sight moves, for the special rail buttons.
        /// </summary>
        private IEnumerator _makeSpecialRailMove(Vector3 pos)
        {
            this.creatingSpecialRail.SightMove(pos);
            this.uiScript.currentSpecialRail_worldPosition = pos;
            this.uiScript.is_add_special_rail_buttons_pending = true;
            yield return null;
            this.uiScript.is_add_special_rail_buttons_pending = false;
            this.uiScript.is_add_special_rail_buttons_ok = this.creatingSpecialRail.SightColliderIsOk();
        }

        /// <summary>
        /// Reads position and rotation before deleting the preview, then builds a straight rail
        /// starting 5 units back along -z heading S (rotated) or along -x heading W. Pins are shown
        /// 0.04 s later.
        /// </summary>
        public void makeNewStraightRail2()
        {
            Vector3 floorWorldPos = this.creatingSpecialRail.transform.position;
            bool isRotate = this.creatingSpecialRail.isSightRailRotate;

            this.creatingSpecialRail.SightDelete();

            if (isRotate)
            {
                RailBuilder.Instance.InstantiateRailObject(floorWorldPos - Vector3.forward * 5f, DIRECTION.S, DESTINATION.STRAIGHT, false);
            }
            else
            {
                RailBuilder.Instance.InstantiateRailObject(floorWorldPos - Vector3.right * 5f, DIRECTION.W, DESTINATION.STRAIGHT, false);
            }

            StartCoroutine (showPinsAsync(true));
        }

        /// <summary>
        /// Attaches the part to the rail tapped last and records its id so it is saved; needs
        /// railAttachmentTarget set by a rail tap in RAIL.
        /// </summary>
        public void makeRailAttachment(string id)
        {
            this._makeRailAttachment(this.railAttachmentTarget, id);
            this.railAttachmentTarget.railAttachmentId = id;
            this.railAttachmentTarget = null;

            this.stateRailInit2();
        }

        /// <summary>
        /// Finds the prefab whose name is the canonical id, instantiates it and parents it under
        /// the rail's per-type model, 5 units along local x with no rotation and unit scale. For a
        /// rail type outside the seven cases no parent is set, so the local values act in world
        /// space.
        /// </summary>
        private void _makeRailAttachment(Rail target, string id)
        {
            GameObject ra_Lib = PrefabHolder.Instance.railAttachmentPrefabs.Find(item => item.name == RailAttachmentDefine.Instance.getCanonicalId(id));
            GameObject ra_Obj = Instantiate(ra_Lib);
            ra_Obj.name = ra_Lib.name;
            Transform child = ra_Obj.transform;

            switch (target.railType)
            {
                case RAIL_TYPE.S0:
                    child.parent = target.transform.Find("AxisOfRotation/S0");
                    break;
                case RAIL_TYPE.S1:
                    child.parent = target.transform.Find("AxisOfRotation/S1");
                    break;
                case RAIL_TYPE.S2:
                    child.parent = target.transform.Find("AxisOfRotation/S2");
                    break;
                case RAIL_TYPE.C0_R:
                    child.parent = target.transform.Find("AxisOfRotation/C0_R");
                    break;
                case RAIL_TYPE.C0_L:
                    child.parent = target.transform.Find("AxisOfRotation/C0_L");
                    break;
                case RAIL_TYPE.C1_R:
                    child.parent = target.transform.Find("AxisOfRotation/C1_R");
                    break;
                case RAIL_TYPE.C1_L:
                    child.parent = target.transform.Find("AxisOfRotation/C1_L");
                    break;
            }
            child.localPosition = Vector3.right * 5f;
            child.localRotation = Quaternion.identity;
            child.localScale = Vector3.one;

            // Crossing parts are also registered on the rail so its crossing can be driven.
            if (id == "Crossing1"
             || id == "Crossing2")
            {
                target.crossing = ra_Obj.GetComponent<Crossing>();
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of 5 on x and z with y 0: x = 12.4 gives floor(14.9 / 5)
        /// * 5 = 10, x = 12.6 gives 15.
        /// </summary>
        public void makeNewStraightRail(Vector3 floorWorldPos)
        {
            float dist = 5;

            floorWorldPos = new Vector3(Mathf.Floor((floorWorldPos.x + (dist / 2.0f)) / dist) * dist, 0, Mathf.Floor((floorWorldPos.z + (dist / 2.0f)) / dist) * dist);

            StartCoroutine(_makeNewStraightRail(floorWorldPos));
        }

        /// <summary>
        /// Probes the spot with a temporary "TestRail2" for 0.03 s and builds a westward straight
        /// rail only if the probe's colliders report OK.
        /// </summary>
        public IEnumerator _makeNewStraightRail(Vector3 pos)
        {
            IndependentSight testRail = IndependentSightBuilder.Instance.InstantiateSight(pos, "TestRail2", 0f);
            yield return new WaitForSeconds(0.03f);

            bool result = testRail.SightColliderIsOk();
            testRail.SightDelete();

            //判定できたら、直線レールをつくる
            if (result)
            {
                RailBuilder.Instance.InstantiateRailObject(pos - Vector3.right * 5f, DIRECTION.W, DESTINATION.STRAIGHT, false);
            }
        }

        /// <summary>
        /// Discards any train still being assembled, then builds the chosen train on the stored
        /// rail and adds its minimum wagons.
        /// </summary>
        public void createTrain_selectTrain(string trainId)
        {
            createTrain_cancel();

            this.createTrain_trainTarget = TrainBuilder.Instance.InstantiateTrainObject(this.createTrain_railTarget, trainId);

            StartCoroutine(this._createTrain_createMinWagons());
        }

        /// <summary>
        /// Waits for the wagon coroutine and plays a success or error sound from its result; the UI
        /// is told only on success.
        /// </summary>
        private IEnumerator _createTrain_createMinWagons()
        {
            yield return StartCoroutine(this.createTrain_trainTarget.GetComponent<Train>().createMinWagons());
            if (this.createTrain_trainTarget.GetComponent<Train>().createMinWagonsSucceed)
            {
                SoundManager.Instance.playSE(SoundManager.Instance.se_ThumbSelect);
                this.uiScript.trainSelectButtonSucceeded();
            }
            else
            {
                SoundManager.Instance.playSE(SoundManager.Instance.se_common_error);
            }
        }

        public void createTrain_incrementTrain()
        {
            if (this.createTrain_trainTarget == null)
            {
                return;
            }
            this.StartCoroutine(this._createTrain_incrementTrain());
        }

        /// <summary>
        /// On success the camera follows the newly added wagon; on failure only the error sound
        /// plays.
        /// </summary>
        private IEnumerator _createTrain_incrementTrain()
        {
            yield return StartCoroutine(this.createTrain_trainTarget.GetComponent<Train>().incrementWagon());
            MyDebug.Log(this.createTrain_trainTarget.GetComponent<Train>().incrementWagonSucceed);

            if (this.createTrain_trainTarget.GetComponent<Train>().incrementWagonSucceed)
            {
                this.cameraState = CAMERA_STATE.AUTO;
                this.bl_CameraOrbit1.tellTarget(this.createTrain_trainTarget.GetComponent<Train>().targetWagon);

                SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
            }
            else
            {
                SoundManager.Instance.playSE(SoundManager.Instance.se_common_error);
            }
        }

        public void createTrain_decrementTrain()
        {
            if (this.createTrain_trainTarget == null)
            {
                return;
            }

            // A null wagon means no wagon could be removed; otherwise the camera moves to the
            // wagon returned.
            GameObject targetWagon = this.createTrain_trainTarget.GetComponent<Train>().decrementWagon();
            if (targetWagon == null)
            {
                SoundManager.Instance.playSE(SoundManager.Instance.se_common_error);
            }
            else
            {
                SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
                this.cameraState = CAMERA_STATE.AUTO;
                this.bl_CameraOrbit1.tellTarget(targetWagon);
            }
        }

        public void createTrain_changeDirection()
        {
            if (this.createTrain_trainTarget == null)
            {
                return;
            }

            this.createTrain_trainTarget.GetComponent<Train>().changeDirection();
        }

        /// <summary>
        /// Destroys the unfinished train and shows pins again.
        /// </summary>
        public void createTrain_cancel()
        {
            if (this.createTrain_trainTarget == null)
            {
                return;
            }
            Object.Destroy(this.createTrain_trainTarget);
            this.createTrain_trainTarget = null;
            this.showPins(true);
        }

        /// <summary>
        /// Finalises the train, releases it from assembly and shows pins; non-template trains are
        /// then counted and the attention message shows once per world at the threshold.
        /// </summary>
        public void createTrain_ok()
        {
            if (this.createTrain_trainTarget == null)
            {
                return;
            }
            this.createTrain_trainTarget.GetComponent<Train>().prepare();
            this.createTrain_trainTarget = null;
            this.showPins(true);

            Train[] trains = PrefabHolder.Instance.trainParent.transform.GetComponentsInChildren<Train>();
            int trainCount = 0;
            for (int i = 0; i < trains.Length; i++)
            {
                if (trains[i].loadFromTemplate)
                {
                    continue;
                }
                trainCount++;
            }
            if (isShowAttention == false && trainCount >= Define.SHOW_ATTENTION_TRAIN_COUNT)
            {
                this.uiScript.showAttention();
                isShowAttention = true;
            }
        }

        /// <summary>
        /// After an arrow extends the layout: clear hit tests, deselect pins and show them 0.04 s
        /// later.
        /// </summary>
        public void tapArrowAfter()
        {
            this.destroyHitTest();
            this.deselectPins();
            StartCoroutine(showPinsAsync(true));
        }

        public void deselectPins()
        {
            this.destroyHitTest();

            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                pin.deselectPin();
            }
        }

        /// <summary>
        /// Delays pin display 0.04 s so it runs after the objects built this frame are in place.
        /// </summary>
        public IEnumerator showPinsAsync(bool forced)
        {
            yield return new WaitForSeconds(0.04f);
            this.showPins(forced);
        }

        /// <summary>
        /// Unforced calls are skipped while pins are already marked visible; forced calls show
        /// every pin.
        /// </summary>
        public void showPins(bool forced)
        {
            if (!forced && isShowPins)
            {
                return;
            }

            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                pin.showPin();
            }

            isShowPins = true;
        }

        /// <summary>
        /// Deselection runs even when pins are already hidden.
        /// </summary>
        public void hidePins()
        {
            deselectPins();
            if (!isShowPins)
            {
                return;
            }

            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                pin.hidePin();
            }

            isShowPins = false;
        }

        /// <summary>
        /// Optionally moves an auto camera to the pin (pref default on) before selecting it.
        /// </summary>
        public void selectNextPin(Pin pin)
        {
            if (PlayerPrefs.GetInt("prefKeyAutoScroll", 1) == 1)
            {
                this.cameraState = CAMERA_STATE.AUTO;
                this.bl_CameraOrbit1.tellTargetPosition(pin.transform.position, false);
            }

            pin.selectPin(false);
        }

        public void showPoints()
        {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                pin.showPoint();
            }
        }

        public void hidePoints()
        {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                pin.hidePoint();
            }
        }

        private void startRailsBlink()
        {
            Rail[] rails = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
            foreach (Rail rail in rails)
            {
                rail.startBlink();
            }
        }

        private void stopRailsBlink()
        {
            Rail[] rails = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
            foreach (Rail rail in rails)
            {
                rail.stopBlink();
            }
        }

        private void stopRailsBlinkForWarning()
        {
            Rail[] rails = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
            foreach (Rail rail in rails)
            {
                rail.stopBlinkForWarning();
            }
        }

        private void stopTrainsBlink()
        {
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach (Train train in trains)
            {
                train.stopBlink();
            }
        }

        private void stopTrainsBlinkForWaring()
        {
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach (Train train in trains)
            {
                train.stopBlinkForWarning();
            }
        }


        private void playTrains()
        {
            this.enableEndPinsCollider();
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach (Train train in trains)
            {
                train.play();
            }
        }

        private void stopTrains()
        {
            this.disableEndPinsCollider();
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach (Train train in trains)
            {
                train.stop();
            }
        }

        public int currentTrainCount()
        {
            return PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>().Length;
        }

        /// <summary>
        /// Shows the "Point" child only on pins with more than two tips, the junctions.
        /// </summary>
        public void showTrainModePoints()
        {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                if (pin.tips.Count > 2)
                {
                    pin.transform.Find("Point").gameObject.SetActive(true);
                }
                else
                {
                    pin.transform.Find("Point").gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Enables the end collider on pins with exactly one tip while trains run; disabling turns
        /// it off on every pin.
        /// </summary>
        private void enableEndPinsCollider()
        {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                if (pin.tips.Count == 1)
                {
                    pin.transform.Find("Pin/RailEndCollider").GetComponent<Collider>().enabled = true;
                }
            }
        }

        private void disableEndPinsCollider()
        {
            Pin[] pins = PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
            foreach (Pin pin in pins)
            {
                pin.transform.Find("Pin/RailEndCollider").GetComponent<Collider>().enabled = false;
            }
        }

        /// <summary>
        /// Object.Destroy takes effect at the end of the frame, so the child count and indices stay
        /// stable during this loop.
        /// </summary>
        public void destroyHitTest()
        {
            for (int i = 0; i < GameObject.Find("HitTest").transform.childCount; i++)
            {
                Object.Destroy(GameObject.Find("HitTest").transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Rails are removed through deleteRail; train objects are destroyed and the UI refreshed
        /// 0.1 s later, after the destruction has happened.
        /// </summary>
        public void eraseTrash()
        {
            foreach (Object trash in this.trashTargets)
            {
                if (trash is Rail)
                {
                    ((Rail)trash).deleteRail();
                }
                else if (trash is GameObject)
                {
                    Object.Destroy(trash);
                    Invoke("eraseTrainAfter", 0.1f);
                }
            }
            this.showPins(true);
        }

        /// <summary>
        /// Acts only when exactly one object is marked, as after tapping a train body in RAIL.
        /// </summary>
        public void rechangeTrainDirection()
        {
            if (this.trashTargets == null)
            {
                return;
            }
            if (this.trashTargets.Count != 1)
            {
                return;
            }

            Train train = ((GameObject)this.trashTargets[0]).GetComponent<Train>();
            if (train == null)
            {
                return;
            }

            train.rechangeDirection();
        }

        /// <summary>
        /// Moves the single mark to the next train in order and wraps: with trains A, B, C and C
        /// marked, index 2 becomes 3 and wraps to 0, so A is marked.
        /// </summary>
        public void changeTrainTarget()
        {
            if (this.trashTargets == null)
            {
                return;
            }
            if (this.trashTargets.Count != 1)
            {
                return;
            }

            Train firstTrain = ((GameObject)this.trashTargets[0]).GetComponent<Train>();
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            if (trains == null || trains.Length < 2)
            {
                return;
            }

            int trainIndex = 0;
            for (int i = 0; i < trains.Length; i++)
            {
                trainIndex = i;
                if (trains[i] == firstTrain)
                {
                    break;
                }
            }
            trainIndex++;
            if (trainIndex >= trains.Length)
            {
                trainIndex = 0;
            }

            this.trashTargets = new List<Object>();
            this.trashTargets.Add(trains[trainIndex].gameObject);

            this.bl_CameraOrbit1.tellTarget(trains[trainIndex].wagons[0].transform.gameObject);
        }

        private void eraseTrainAfter()
        {
            this.uiScript.updateDisplayUI();
        }

        /// <summary>
        /// Clears marks and both button sets and stops both kinds of rail blinking and train
        /// warning blinks.
        /// </summary>
        private void cancelTrash()
        {
            this.trashTargets = new List<Object>();
            this.uiScript.hideTrashButton();
            this.uiScript.hideRailButton();
            this.stopRailsBlink();
            this.stopRailsBlinkForWarning();
            this.stopTrainsBlinkForWaring();
        }

        public void eraseTrains()
        {
            Train[] trains = PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
            foreach (Train train in trains)
            {
                Object.Destroy(train.gameObject);
            }
        }

        /// <summary>
        /// nextPointPin is set by Update's look-ahead during play.
        /// </summary>
        public void changeNextPoint()
        {
            nextPointPin.changeSwitchState();
        }

        public void captureCameraOn()
        {
            this.StartCoroutine("_captureCameraOn");
        }

        /// <summary>
        /// Activates the capture camera and waits one frame before telling the UI it is ready.
        /// </summary>
        IEnumerator _captureCameraOn()
        {
            this.captureCamera.gameObject.SetActive(true);

            yield return null;

            uiScript.captureCameraReady();
        }

        public void captureCameraOff()
        {
            this.captureCamera.gameObject.SetActive(false);
        }

        public void setStageSize()
        {
            Define.FLOOR_SIZE_X = 250f;
            Define.FLOOR_SIZE_Z = 110f;
        }

        public void enlargeStage()
        {
            Define.FLOOR_SIZE_X = 250f;
            Define.FLOOR_SIZE_Z = 250f;
        }

        /// <summary>
        /// Whether the attention message has been shown for this world; saved in and restored from
        /// the metadata.
        /// </summary>
        private bool isShowAttention = false;

        /// <summary>
        /// Writes three files named by the world id: the world JSON, the metadata and a PNG. A new
        /// world gets a 17-digit UTC id down to milliseconds and the user's title. Elapsed play
        /// time is added and the clock restarted before the metadata is written.
        /// </summary>
        public void saveWorld(string user_title, bool isNew)
        {
            if (isNew)
            {
                DateTime datetime = DateTime.UtcNow;
                string str = datetime.ToString("yyyyMMddHHmmssfff");
                Define.world_id = str;

                Define.world_user_title = user_title;
            }

            DateTime update_datetime = DateTime.UtcNow;
            TimeSpan dur_datetime = update_datetime - this.datetime_resume;
            if (dur_datetime.TotalSeconds > 0)
            {
                this.play_sec += (int)dur_datetime.TotalSeconds;
            }
            this.datetime_resume = DateTime.UtcNow;

            string path = Define.path_save_data_dir + Define.world_id + ".data";
            File.WriteAllText(path, this.serializeWorld(), Encoding.UTF8);

            WorldMeta metaObj = new WorldMeta(Define.world_id, 5, user_title);
            metaObj.play_sec = this.play_sec;
            metaObj.show_attention = isShowAttention;
            string metaStr = JsonUtility.ToJson(metaObj);
            path = Define.path_save_data_dir + Define.world_id + ".metadata";
            File.WriteAllText(path, metaStr, Encoding.UTF8);

            path = Define.path_save_data_dir + Define.world_id + ".png";
            // Saves captureTexture as it stands; captureCameraOn activates the camera that renders
            // into it, and this call turns it off afterwards.
            this.saveCapture(path);

            this.captureCameraOff();
        }

        /// <summary>
        /// ReadPixels copies from RenderTexture.active, so the capture texture is made active for
        /// the read and unset afterwards; the temporary texture is destroyed once encoded.
        /// </summary>
        private void saveCapture(string path)
        {
            RenderTexture.active = this.captureTexture;

            Texture2D tex = new Texture2D(this.captureTexture.width, this.captureTexture.height, TextureFormat.ARGB32, false);

            tex.ReadPixels(new Rect(0, 0, this.captureTexture.width, this.captureTexture.height), 0, 0);
            tex.Apply();

            RenderTexture.active = null;

            byte[] png = tex.EncodeToPNG();
            Destroy(tex);

            System.IO.File.WriteAllBytes(path, png);
        }

        /// <summary>
        /// A template loads asynchronously from the template folder. A saved world starts restoring
        /// its .data file, then reads its metadata for title, attention flag and play time.
        /// int.MinValue as first pin id means no pin is selected unless a saved id equals it.
        /// </summary>
        public void loadWorld()
        {
            if (Define.isTemplate)
            {
                this.StartCoroutine(this.loadWorldTemplate(Define.world_id));
            }
            else
            {
                string path = Define.path_save_data_dir + Define.world_id + ".data";
                string jsonStr = File.ReadAllText(path, Encoding.UTF8);

                this.deserializeWorld(jsonStr, int.MinValue, false);

                path = Define.path_save_data_dir + Define.world_id + ".metadata";
                string metaStr = File.ReadAllText(path, Encoding.UTF8);
                WorldMeta wmeta = JsonUtility.FromJson<WorldMeta>(metaStr);
                Define.world_user_title = wmeta.user_title;
                this.isShowAttention = wmeta.show_attention;

                this.datetime_resume = DateTime.UtcNow;
                this.play_sec = wmeta.play_sec;
            }
        }

        /// <summary>
        /// Loads a template's data and metadata over WWW, restores it, then clears the world id,
        /// template flag and title and restarts play time at 0, so the layout carries no id or
        /// title.
        /// </summary>
        private IEnumerator loadWorldTemplate(string template_id)
        {
            string path = Define.path_template_dir + Define.world_id + ".data";
            WWW www = new WWW(path);
            yield return www;

            // Drops the first three bytes of each file before decoding as UTF-8.
            string dataStr = System.Text.Encoding.UTF8.GetString(www.bytes, 3, www.bytes.Length - 3);
            www.Dispose();

            path = Define.path_template_dir + template_id + ".metadata";
            WWW www2 = new WWW(path);
            yield return www2;
            string metaStr = System.Text.Encoding.UTF8.GetString(www2.bytes, 3, www2.bytes.Length - 3);
            www2.Dispose();
            WorldMeta wm = JsonUtility.FromJson<WorldMeta>(metaStr);

            this.deserializeWorld(dataStr, wm.first_target_pin_id, true);

            Define.world_id = null;
            Define.isTemplate = false;
            Define.world_user_title = null;

            this.datetime_resume = DateTime.UtcNow;
            this.play_sec = 0;
        }

        /// <summary>
        /// Rails, pins, sights and wagons reference each other by GetInstanceID values of this
        /// session; the loader rebinds them by matching those numbers, not by reusing them.
        /// </summary>
        private string serializeWorld()
        {
            WorldData world_data = new WorldData();

            Rail[] rails = PrefabHolder.Instance.nodeParent.transform.GetComponentsInChildren<Rail>();
            for (int i = 0; i < rails.Length; i++)
            {
                RailData rail_data = new RailData(rails[i].GetInstanceID(), rails[i].transform.position, rails[i].fromto.from, rails[i].destination, rails[i].railAttachmentId);
                // The short straight type is stored as a flag so restore builds the short variant.
                if (rails[i].railType == RAIL_TYPE.S2)
                {
                    rail_data.is_short_stright = true;
                }

                if (rails[i].getStartTip().belongPin != null)
                {
                    rail_data.start_tip_pin_id = rails[i].getStartTip().belongPin.GetInstanceID();
                }
                if (rails[i].getEndTip().belongPin != null)
                {
                    rail_data.end_tip_pin_id = rails[i].getEndTip().belongPin.GetInstanceID();
                }
                world_data.rails.Add(rail_data);
            }

            Pin[] pins = PrefabHolder.Instance.nodeParent.transform.GetComponentsInChildren<Pin>();
            for (int i = 0; i < pins.Length; i++)
            {
                PinData pin_data = new PinData(pins[i].GetInstanceID(), pins[i].transform.position, pins[i].level);
                pin_data.hasGirder = pins[i].hasGirder;
                pin_data.girderDegree = pins[i].girderDegree;

                // Only whether the switch is left is stored; restore sets L when true and leaves
                // the default otherwise.
                pin_data.switch_state_left = ( pins[i].switchState == Pin.SWITCH_STATE.L );

                foreach (Tip tip in pins[i].tips)
                {
                    // Each tip is stored as its rail's id plus whether it is that rail's start
                    // tip.
                    bool isStartTip = (tip.getRail().getStartTip() == tip);
                    pin_data.tips.Add(new TipData(tip.getRail().GetInstanceID(), isStartTip));
                }
                world_data.pins.Add(pin_data);
            }

            //独立視界
            IndependentSight[] independent_sights = PrefabHolder.Instance.sightParent.transform.GetComponentsInChildren<IndependentSight>();
            // Pending sights are skipped, so only placed ones are saved.
            for (int i = 0; i < independent_sights.Length; i++)
            {
                if (independent_sights[i].isPending)
                {
                    continue;
                }
                IndependentSightData sight_data = new IndependentSightData(
                        independent_sights[i].GetInstanceID(),
                        independent_sights[i].sightName,
                        independent_sights[i].transform.position
                );
                sight_data.degree = independent_sights[i].transform.rotation.eulerAngles.y;
                world_data.independent_sights.Add(sight_data);
            }

            Train[] trains = PrefabHolder.Instance.trainParent.transform.GetComponentsInChildren<Train>();
            for (int i = 0; i < trains.Length; i++)
            {
                TrainData train_data = new TrainData(
                    trains[i].trainId,
                    trains[i].Direction
                );
                train_data.not_run_at_start = !trains[i].runAtStart;

                for (int j = 0; j < trains[i].wagons.Count; j++)
                {
                    // Each wagon is stored by the rail under it, its distance along that rail's
                    // path and its reverse flag.
                    RailPathController railPathController = trains[i].wagons[j].GetComponent<RailPathController>();
                    Rail railtarget = railPathController.targetPath.cachedRail;
                    train_data.wagons.Add(new WagonData(
                            railtarget.GetInstanceID(),
                            railPathController.distance,
                            trains[i].wagons[j].currentReverse
                        )
                    );
                }
                world_data.trains.Add(train_data);
            }

            return JsonUtility.ToJson(world_data);
        }

        /// <summary>
        /// Restore runs as a coroutine, so callers continue before it finishes.
        /// </summary>
        private void deserializeWorld(string jsonStr, int first_target_pin_id, bool loadFromTemplate)
        {
            this.StartCoroutine(this._deserializeWorld(jsonStr, first_target_pin_id, loadFromTemplate));
        }

        /// <summary>
        /// Enters LOAD, rebuilds rails and pins, links them by saved ids, restores sights and rail
        /// parts, waits, restores trains one by one, then returns to RAIL, focuses the first target
        /// pin if any and shows pins.
        /// </summary>
        private IEnumerator _deserializeWorld(string jsonStr, int first_target_pin_id, bool loadFromTemplate)
        {
            this.changeState(STATE.LOAD);

            this.uiScript.updateDisplayUI();

            WorldData world_data = JsonUtility.FromJson<WorldData>(jsonStr);

            Pin first_target_pin = null;

            //Objectの再作成 -----------------

            Rail[] rails = new Rail[world_data.rails.Count];
            // Rails are rebuilt in saved order, so rails[i] matches world_data.rails[i].
            for (int i = 0; i < world_data.rails.Count; i++)
            {
                RailData rail_data = world_data.rails[i];

                GameObject rail = null;
                if (rail_data.is_short_stright)
                {
                    rail = RailBuilder.Instance.InstantiateRestoreRailObject(rail_data.start_pos, rail_data.from, rail_data.dest, true);
                }
                else
                {
                    rail = RailBuilder.Instance.InstantiateRestoreRailObject(rail_data.start_pos, rail_data.from, rail_data.dest);
                }

                rails[i] = rail.GetComponent<Rail>();
                // A stored empty id is read back as null, the value rails without an attachment
                // carry.
                rails[i].railAttachmentId = ( rail_data.rail_attachment_id == string.Empty ) ? null : rail_data.rail_attachment_id;
            }

            Pin[] pins = new Pin[world_data.pins.Count];
            for (int i = 0; i < world_data.pins.Count; i++)
            {
                PinData pin_data = world_data.pins[i];

                GameObject pinObject = PinBuilder.Instance.InstantiatePinObject(pin_data.position, pin_data.level, null);
                if (pin_data.hasGirder)
                {
                    pinObject.GetComponent<Pin>().addGirder(pin_data.girderDegree);
                }

                if ( pin_data.switch_state_left )
                {
                    pinObject.GetComponent<Pin>().switchState = Pin.SWITCH_STATE.L;
                    pinObject.transform.Find("Point/PointCollider").GetComponent<PointSwitch>().TurnLeft();
                }

                pins[i] = pinObject.GetComponent<Pin>();
                // Remembers the pin whose saved id matches first_target_pin_id for the camera at
                // the end.
                if (pin_data.pin_id == first_target_pin_id)
                {
                    first_target_pin = pinObject.GetComponent<Pin>();
                }
            }

            // Links every rail end and pin tip by comparing saved ids across all rails and pins;
            // each pin tip naming this rail adds the rail's start or end tip.
            for (int i = 0; i < world_data.rails.Count; i++)
            {
                for (int j = 0; j < world_data.pins.Count; j++)
                {
                    if (world_data.rails[i].start_tip_pin_id == world_data.pins[j].pin_id)
                    {
                        rails[i].getStartTip().belongPin = pins[j];
                    }

                    if (world_data.rails[i].end_tip_pin_id == world_data.pins[j].pin_id)
                    {
                        rails[i].getEndTip().belongPin = pins[j];
                    }

                    List<TipData> tips = world_data.pins[j].tips;
                    for (int k = 0; k < tips.Count; k++)
                    {
                        if (tips[k].rail_id == world_data.rails[i].rail_id)
                        {
                            if (tips[k].is_start_tip)
                            {
                                pins[j].AddTip(rails[i].getStartTip());
                            }
                            else
                            {
                                pins[j].AddTip(rails[i].getEndTip());
                            }
                        }
                    }
                }
            }

            // Restored sights get their hit area and arrows turned off and carry the template flag
            // used by the attention counts.
            for (int i = 0; i < world_data.independent_sights.Count; i++)
            {
                IndependentSightData sight_data = world_data.independent_sights[i];
                IndependentSight sight = IndependentSightBuilder.Instance.RestoreSight(sight_data.position, sight_data.sight_string_id, sight_data.degree);
                sight.sightDispHitArea.TurnOff();
                sight.sightDispHitArea.TurnOffArrows();
                sight.loadFromTemplate = loadFromTemplate;
            }

            // crossingのあるレール
            for (int i = 0; i < rails.Length; i++)
            {
                // Rebuilds each saved rail part on its rail.
                if (rails[i].railAttachmentId != null)
                {
                    Debug.Log(rails[i].railAttachmentId);
                    this._makeRailAttachment(rails[i], rails[i].railAttachmentId);
                }
            }

            {
                // Waits 0.03 s after building the track before placing trains.
                yield return new WaitForSeconds(0.03f);

                for (int i = 0; i < world_data.trains.Count; i++)
                {
                    // Trains whose id has no parameters are skipped.
                    TrainParam param = TrainDefine.Instance.getParam(world_data.trains[i].train_id, false);
                    if (param == null)
                    {
                        continue;
                    }

                    GameObject trainGO = TrainBuilder.Instance.InstantiateRestoreTrainObject(world_data.trains[i].train_id);
                    for (int j = 0; j < world_data.trains[i].wagons.Count; j++)
                    {
                        WagonData wagonData = world_data.trains[i].wagons[j];
                        RailPath wagonRailPath = null;
                        // Finds the wagon's rail by saved id; a wagon whose rail is not found is
                        // not rebuilt.
                        for (int k = 0; k < world_data.rails.Count; k++)
                        {
                            if (world_data.rails[k].rail_id == wagonData.rail_id_for_target_spline)
                            {
                                wagonRailPath = rails[k].transform.Find("AxisOfRotation/RailPath").GetComponent<RailPath>();
                                break;
                            }
                        }

                        if (wagonRailPath != null)
                        {
                            TrainBuilder.Instance.InstantiateRestoreWagonObject(trainGO, wagonRailPath, wagonData.target_spline_position, wagonData.is_reverse);
                        }
                    }

                    trainGO.GetComponent<Train>().runAtStart = !world_data.trains[i].not_run_at_start;
                    trainGO.GetComponent<Train>().loadFromTemplate = loadFromTemplate;
                    // A saved direction of -1 restores the reversed direction; any other value
                    // restores the normal one.
                    if (world_data.trains[i].direction == -1)
                    {
                        trainGO.GetComponent<Train>().changeDirectionForRestore(true);
                    }
                    else
                    {
                        trainGO.GetComponent<Train>().changeDirectionForRestore(false);
                    }

                    // Waits 0.03 s after placing the wagons before preparing the train.
                    yield return new WaitForSeconds(0.03f);

                    trainGO.GetComponent<Train>().prepare();
                    this.uiScript.updateDisplayUI();
                }
            }

            // Leaving LOAD runs no exit hook; entering RAIL resets the editing view.
            this.changeState(STATE.RAIL);
            this.uiScript.updateDisplayUI();

            // A matched first pin gets the camera's auto mode and focus, then is selected.
            if (first_target_pin != null)
            {
                this.cameraState = CAMERA_STATE.AUTO;
                this.bl_CameraOrbit1.tellTargetPosition(first_target_pin.transform.position, true);
                first_target_pin.selectPin(false);
            }

            this.showPins(true);
        }
    }
}
