/*
 * Drives an orbit camera around the Target transform. Each LateUpdate first eases the applied
 * distance toward a requested distance, then eases yaw and pitch toward requested horizontal and
 * vertical angles and places the camera that far behind the target. Public methods for app states,
 * gestures and angle buttons only change those requested values, and some set adaptImmediately so
 * the next frame snaps instead of easing. The add-train and sight-edit Enter methods save the
 * current zoom and their Exit methods restore it, so each Exit must follow its Enter.
 */
using UnityEngine;

namespace Valrelio.EduApp32
{
    public class bl_CameraOrbit1 : bl_CameraBase
    {
        /// <summary>
        /// When false, LateUpdate returns at once and requested angles and distance wait until it
        /// is true again.
        /// </summary>
        public bool isOrbitOn = true;


        /// <summary>
        /// Ascending pitch stops in degrees; changeAngleUp and changeAngleDown depend on this
        /// order, and changeAngleReset uses the last entry.
        /// </summary>
        private float[] angle_Virticals = new float[]{
            30,        //見下ろし
			70,            //ねだんがふやけないぎりぎり
            90,
        };

        public float initialHorizontal = 0;
        public float initialVirtical = 45;
        public float initialDistance = 100;

        // カメラをズームさせるときに参考にする、拡大縮小率
        public float PINCH_ZOOM_SPEED = 0.2f;

        /// <summary>
        /// Requests still pass through DistanceClamp, so a distance of 100 holds only while
        /// DistanceClamp.y is at least 100.
        /// </summary>
        const float ZOOM_STATE_RAIL = 100f;
        const float VIRTICAL_STATE_RAIL = 70;

        /// <summary>
        /// Used both as the target distance and as the new DistanceClamp minimum in the add-train
        /// state.
        /// </summary>
        const float ZOOM_STATE_ADD_TRAIN = 50f;
        const float ZOOM_STATE_ADD_TRAIN_IPAD = 40f;
        float zoom_prev_state_add_train;
        Vector2 DistanceClamp_prev_state_add_train;


        float zoom_prev_state_sight_edit;
        const float ZOOM_STATE_SIGHT_EDIT = 150f;
        const float ZOOM_STATE_SIGHT_EDIT_IPAD = 150f;
        
        public const float ZOOM_STATE_PLAY = 40f;
        public const float ZOOM_STATE_PLAY_IPAD = 30f;
        const float vertical_STATE_PLAY = 30f;

        /// <summary>
        /// LateUpdate clears this only after both steps have run, so it affects the next frame that
        /// gets past LateUpdate's early returns.
        /// </summary>
        bool adaptImmediately = false;

        /// <summary>
        /// lasttarget is what setCameraTarget pulls Target toward; pos_target is the helper object
        /// tellTargetPosition creates for that.
        /// </summary>
        public GameObject lasttarget;
        public GameObject pos_target;

        #region Public varibles
        [Header("Target")]
        public Transform Target;
        public bool useKeys = false;

        [Header("Movement")]
        public CameraMovementType MovementType;
 
        [Header("Settings")]
        public float Distance = 5.0f;
        public Vector2 DistanceClamp = new Vector2(1.5f, 5);
        public Vector2 YLimitClamp = new Vector2(-20, 80);
        public Vector2 SpeedAxis = new Vector2(100, 100);

        /// <summary>
        /// InputMultiplier scales key input, InputLerp sets how fast applied angles chase requested
        /// ones, and LerpSpeed sets how the transform follows in Dynamic and Towars modes.
        /// </summary>
        [Header("Input")]
        [Range(0.001f, 0.07f)]
        public float InputMultiplier = 0.02f;
        [Range(0.1f, 50)]
        public float InputLerp = 7;
        [Range(0.1f, 20f)]
        public float LerpSpeed = 7;
        [Range(1f, 100f)]
        public float OutInputSpeed = 20;

        [Header("Fog")]
        [Range(1, 10)]
        public float ScrollSensitivity = 5;
        [Range(1f, 25)]
        public float ZoomSpeed = 7;
        [Range(1f, 7)]
        public float DistanceInfluence = 2;

        /// <summary>
        /// x and y are the yaw and pitch applied, trailing the requested horizontal and vertical;
        /// distance is the requested zoom that Distance trails.
        /// </summary>
        private float y = 0.0f;
        private float x = 0.0f;
        float distance;
        float horizontal;
        float vertical;
        Vector3 ZoomVector;
        Quaternion CurrentRotation;
        Vector3 CurrentPosition;
        #endregion
        #region Public Property

        public float Horizontal
        {
            get { return this.horizontal; }
            set { horizontal = value; }
        }

        public float Vertical
        {
            get { return this.vertical; }
            set { vertical = value; }
        }
        #endregion



        /// <summary>
        /// SetUp runs first so distance starts at initialDistance; the flag makes the first frame
        /// snap to the initial angles instead of easing.
        /// </summary>
        void Start()
        {
            SetUp();
            vertical = initialVirtical;
            horizontal = initialHorizontal;
            adaptImmediately = true;
        }

        void SetUp()
        {
            Vector3 Angles = Transform.eulerAngles;
            x = Angles.y;
            y = Angles.x;

            x += AxisX * SpeedAxis.x * Distance * 0.02f;
            y -= AxisY * SpeedAxis.y * 0.02f;

            Distance = initialDistance;
            distance = Distance;
        }

        void LateUpdate()
        {
            if (!isOrbitOn)
            {
                return;
            }

            if (Target == null)
            {
                Debug.LogWarning("Target is not assigned to orbit camera!", this);
                return;
            }

			// Zoom runs first because OrbitControll builds the position from the ZoomVector this
			// step updates.
			ZoomControll (adaptImmediately);
			OrbitControll (adaptImmediately);

            adaptImmediately = false;
        }

        void OrbitControll(bool adaptImmediately)
        {
            if (useKeys)
            {
                horizontal -= KeyAxisX * SpeedAxis.x * Distance * InputMultiplier;
                vertical += KeyAxisY * SpeedAxis.y * InputMultiplier;
            }
  
            // Clamped before easing so y never heads toward an out-of-range pitch.
            vertical = bl_CameraUtils.ClampAngle(vertical, YLimitClamp.x, YLimitClamp.y);

            if (adaptImmediately)
            {
                x = horizontal;
                y = vertical;
            }
            else
            {
                // Easing by a share of the gap: with deltaTime 0.016 and InputLerp 7, x covers
                // about 11% of the remaining gap each frame.
                x = Mathf.Lerp(x, horizontal, Time.deltaTime * InputLerp);
                y = Mathf.Lerp(y, vertical, Time.deltaTime * InputLerp);
            }


            // Beyond distance 1000, yaw is divided by distance / (DistanceInfluence * 10); with
            // DistanceInfluence 2 and distance 2000 that divisor is 100, and horizontal is lowered
            // to the result when larger.
            if (distance > 1000)
            {
                x = x / (distance / (DistanceInfluence * 10));
                if (horizontal > x) horizontal = x;
            }
  
            y = bl_CameraUtils.ClampAngle(y, YLimitClamp.x, YLimitClamp.y);
            
            CurrentRotation = Quaternion.Euler(y, x, 0);
            // ZoomVector points Distance units along negative local z, so after rotation the
            // camera sits Distance behind Target, facing it.
            CurrentPosition = CurrentRotation * ZoomVector + Target.position;

            switch (MovementType)
            {
                case CameraMovementType.Dynamic:
                    Transform.position = Vector3.Lerp(Transform.position, CurrentPosition, LerpSpeed * Time.deltaTime);
                    Transform.rotation = Quaternion.Lerp(Transform.rotation, CurrentRotation, (LerpSpeed * 2) * Time.deltaTime);
                    break;
                case CameraMovementType.Normal:
                    Transform.rotation = CurrentRotation;
                    Transform.position = CurrentPosition;
                    break;
                // Towars moves at most LerpSpeed units and degrees per frame, with no deltaTime
                // scaling.
                case CameraMovementType.Towars:
                    Transform.rotation = Quaternion.RotateTowards(Transform.rotation, CurrentRotation, LerpSpeed);
                    Transform.position = Vector3.MoveTowards(Transform.position, CurrentPosition, LerpSpeed);
                    break;
            }
        }

        void ZoomControll(bool adaptImmediately)
        {
            // Clamped to DistanceClamp, then raised to at least 1; a positive MouseScrollWheel
            // reading shortens the request by that reading times ScrollSensitivity.
            distance = Mathf.Clamp(distance - MouseScrollWheel * ScrollSensitivity, DistanceClamp.x, DistanceClamp.y);
            distance = (distance < 1) ? 1 : distance;

            if (adaptImmediately)
            {
                Distance = distance;
            }
            else
            {
                // SmoothStep eases Distance by a fraction deltaTime * ZoomSpeed, which Unity
                // clamps to the range 0 to 1.
                Distance = Mathf.SmoothStep(Distance, distance, Time.deltaTime * ZoomSpeed);
            }

            ZoomVector = new Vector3(0.0f, 0.0f, -Distance);
        }

        /// <summary>
        /// A positive value raises the requested distance, moving the camera away; it is clamped
        /// and eased next frame.
        /// </summary>
        public void ZoomIn(float value)
        {
            this.distance += value;
        }

        public void ZoomInImmediately(float value)
        {
            this.adaptImmediately = true;

            this.distance += value;
        }
       
        /// <summary>
        /// A pinch value of 10 adds 2 to the requested distance, applied next frame without easing.
        /// </summary>
        public void SetPinchZoomIn(float value)
        {
            this.adaptImmediately = true;
            this.distance += value * PINCH_ZOOM_SPEED;
        }
       
        public void StateRailEnter(){
            distance = ZOOM_STATE_RAIL;
            vertical = VIRTICAL_STATE_RAIL;
        }

        /// <summary>
        /// Snaps to the play view, using the closer distance when Define.ios_type is IPAD and the
        /// caller's yaw.
        /// </summary>
        public void StatePlayEnter(float _horizontal)
        {
            adaptImmediately = true;


            if ( Define.ios_type == Define.IOS_TYPE.IPAD ) {
                distance = ZOOM_STATE_PLAY_IPAD;
            }  else {
                distance = ZOOM_STATE_PLAY;
            }

            vertical = vertical_STATE_PLAY;
            horizontal = _horizontal;
        }

        /// <summary>
        /// Raising the clamp minimum stops zooming closer than the add-train distance; a second
        /// call before StateAddTrainExit overwrites the saved values.
        /// </summary>
        public void StateAddTrainEnter()
        {
            zoom_prev_state_add_train = distance;
            DistanceClamp_prev_state_add_train = DistanceClamp;


            if ( Define.ios_type == Define.IOS_TYPE.IPAD ) {

                DistanceClamp = new Vector2(ZOOM_STATE_ADD_TRAIN_IPAD, DistanceClamp.y);
                distance = ZOOM_STATE_ADD_TRAIN_IPAD;

            } else {

                DistanceClamp = new Vector2(ZOOM_STATE_ADD_TRAIN, DistanceClamp.y);
                distance = ZOOM_STATE_ADD_TRAIN;

            }
        }
        /// <summary>
        /// Without a prior Enter the saved fields are zero, so the clamp collapses and the distance
        /// ends at 1.
        /// </summary>
        public void StateAddTrainExit()
        {
            distance = zoom_prev_state_add_train;
            DistanceClamp = DistanceClamp_prev_state_add_train;
        }

        /// <summary>
        /// Always saves the zoom but changes it only within 1 of the rail-state distance (99 to
        /// 101), so a zoom the user adjusted is kept.
        /// </summary>
        public void StateSightEditEnter(){
			zoom_prev_state_sight_edit = distance;
			if ( ZOOM_STATE_RAIL - 1 <= distance && distance <= ZOOM_STATE_RAIL + 1 ) {
				if ( Define.ios_type == Define.IOS_TYPE.IPAD ) {
					distance = ZOOM_STATE_SIGHT_EDIT_IPAD;
				} else {
					distance = ZOOM_STATE_SIGHT_EDIT;
				}
			}
        }
        public void StateSightEditExit(){
            distance = zoom_prev_state_sight_edit;
        }

        /// <summary>
        /// Unlike StateRailEnter, also resets yaw and moves Target itself to the world origin.
        /// </summary>
        public void ResetCameraForStateRail()
        {
            distance = ZOOM_STATE_RAIL;
            vertical = VIRTICAL_STATE_RAIL;
            horizontal = 0;
            Target.position = Vector3.zero;
        }



        // 角度を上げる
        public void changeAngleUp( out bool moreAngleUp )
        {
            // Takes the first stop above the current pitch and reports whether a higher one
            // remains: 45 becomes 70 with true, 80 becomes 90 with false.
            moreAngleUp = false;
            for ( int i = 0; i < angle_Virticals.Length; i++ ) {
                if ( vertical < angle_Virticals[i]) {
    	            vertical = angle_Virticals[i]; 
                    if ( i == (angle_Virticals.Length-1) ) {
                        moreAngleUp = false;
                    } else {
                        moreAngleUp = true;
                    }
                    return;
    	        } 
            }
        	// Reached when vertical is already at or above the top stop, which also pulls larger
        	// values back to it.
        	vertical = angle_Virticals[angle_Virticals.Length-1];
        }

        // 角度を下げる
        public void changeAngleDown( out bool moreAngleDown) 
        {
            // Mirror of changeAngleUp scanning down: 80 becomes 70 with true, 45 becomes 30 with
            // false, and anything at or below 30 becomes 30.
            moreAngleDown = false;
        	for ( var i = angle_Virticals.Length - 1; i >= 0 ; i -- ) {
        		if ( vertical > angle_Virticals[i]) {
    	            vertical = angle_Virticals[i]; 
                    if ( i == 0 ) {
                        moreAngleDown = false;
                    } else {
                        moreAngleDown = true;
                    }
                    return;
    	        }
        	}
            vertical = angle_Virticals[0];
        }

        // 角度を左に、水平方向に回す
        public void changeAngleLeft()
        {
        	// The int cast and integer division snap to a multiple of 45: horizontal 10 gives 55,
        	// then 1 * 45 = 45.
        	horizontal = (int)(horizontal + 45) / 45 * 45;
        }
        // 角度を右に、水平方向に回す
        public void changeAngleRight()
        {
        	// Same snapping the other way: horizontal 50 gives 5, which truncates to 0.
        	horizontal = (int)(horizontal - 45) / 45 * 45;
        }

        /// <summary>
        /// Gesture deltas are added in degrees and applied next frame without easing.
        /// </summary>
        public void changeAngleLeftRightForGesture( float value )
        {
            this.adaptImmediately = true;
            horizontal += value;
        }

        public void changeAngleUpDownForGesture( float value )
        {
            this.adaptImmediately = true;
            vertical += value;
        }        
        
        // カメラを初期の姿勢に戻す
        public void changeAngleReset()
        {
        	vertical = angle_Virticals[angle_Virticals.Length-1];
        	horizontal = 0;
        }

        // state_corridorの時の目的地を教えてもらう
        public void tellTarget(GameObject go)
        {
    		// Only records the destination; Target moves when setCameraTarget is called.
    		lasttarget = go;
            return;
        }

        // state_corridorの時の目的地を教えてもらう
        public void tellTargetPosition(Vector3 targetposition, bool immediately)
        {
            // Created once and reused for later positions.
            if ( null == pos_target ) 
            {
                pos_target = new GameObject( "CameraTarget" );
            }

            pos_target.transform.position = targetposition;
            lasttarget = pos_target;

            if( immediately ){
                Target.position = lasttarget.transform.position;
            }
        }
    	public void setCameraTarget()
        {
            // Each call moves Target 15 * deltaTime of the way, 30% at deltaTime 0.02, so it must
            // be called every frame to keep following.
            if ( lasttarget != null) {
                Target.position = Vector3.Lerp(Target.position, lasttarget.transform.position, 15 * Time.deltaTime);
    	    }
        }
	}
}

#region Public Enums
public enum CameraMouseInputType { LeftMouse, RightMouse, LeftAndRight, MouseScroll, MobileTouch, All }
/// <summary>
/// Chooses the branch OrbitControll uses to move the transform.
/// </summary>
public enum CameraMovementType { Normal, Dynamic, Towars }

#endregion
