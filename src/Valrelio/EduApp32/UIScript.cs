/*
 * Runs the NGUI interface of a rail-and-train building scene. It picks a locale variant of each
 * widget group, lays out panels for the device, and turns button presses, joystick drags and the
 * back key into calls on the GameController singleton, which holds the mode (RAIL, TRAIN_PLAY,
 * MENU, SIGHT_EDIT, ADD_TRAIN, ADD_SPECIAL_RAIL). Update polls held buttons, the joystick, the
 * on-screen keyboard and ad flags each frame, and moves world-anchored button groups to follow
 * their targets. Selector panels open and close through tweens whose finish callbacks flip a shown
 * flag and build or hide their contents. A loading panel covers stage transitions and may show an
 * interstitial ad, and a reward-video flow selects a random locked train.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Valrelio.EduApp32 {
	/// <summary>
	/// Most widget groups are held as three serialized locale variants. Awake copies the active one
	/// into the unsuffixed field, and later methods use only that field or lookup paths rooted at
	/// BASE_NAME.
	/// </summary>
	public class UIScript : MonoBehaviour {
		public GameObject Back_en;
		public GameObject Back_ja;
		public GameObject Back_zh_TW;
		/// <summary>
		/// Backdrop for the chosen locale: shown when the train or rail-attachment selector opens,
		/// hidden when a selector's closing tween finishes.
		/// </summary>
		GameObject Back;

		/// <summary>
		/// Locale key: "JA", "zh_TW" or the default "EN". It is also the child name that Start
		/// activates under BasicPanel, under each MenuPanel page and under the reward dialog, so
		/// each of those nodes needs a child with this name.
		/// </summary>
		public string JA_OR_EN = "EN";
		/// <summary>
		/// Awake changes this to "jp" only for the Japanese locale; the zh_TW locale keeps "en".
		/// </summary>
		public string jp_or_en = "en";
		/// <summary>
		/// Copied from JA_OR_EN in Awake and used as the first segment of most BasicPanel lookup
		/// paths, e.g. "EN/btn_play" or "JA/Bottom/btn_sight".
		/// </summary>
		string BASE_NAME = string.Empty;
		public GameObject BasicPanel;
		public GameObject LoadingPanel;
		public GameObject MenuPanel;

		public UITweener MenuPanelTweener;

		/// <summary>
		/// True from the moment loadingStart shows the panel until _hideLoadingPanel hides it. It
		/// guards the hide, so extra timeout or ad callbacks after the first do nothing.
		/// </summary>
		bool dispLoadingPanel = false;


		/// <summary>
		/// Set when the interstitial reports it has opened. WaitTimeOut then leaves the panel up,
		/// and the close or failure callback hides it instead. Cleared on every hide.
		/// </summary>
		bool isLoadAdmob;

		/// <summary>
		/// Request flag. hideLoadingPanel only sets it, and Update does the real hide on its next
		/// frame, so ad callbacks and coroutines pass the teardown to the per-frame loop.
		/// </summary>
		bool kickHideLoadingPanel = false;


		/// <summary>
		/// Locale flags set in Awake. At most one is true; when both are false, the English strings
		/// and the "_en" sprite suffix are used.
		/// </summary>
		bool isJA = false;
		bool is_zh_TW = false;

		//カメラ操作
		public Vector2 joyStickOrbitVec = Vector2.zero;
		/// <summary>
		/// UI camera that turns screen positions into NGUI world positions for the joystick and the
		/// floating button groups.
		/// </summary>
		public Camera nguiCamera;
		/// <summary>
		/// Half-width of the square the joystick knob may move in, in joystick-local units. It is
		/// also the divisor that scales joyStickOrbitVec to the range -1..1 per axis.
		/// </summary>
		const float joyStickMoveLimit = 40f;

		public GameObject joyStickOrbit_en;
		public GameObject joyStickOrbit_ja;
		public GameObject joyStickOrbit_zh_TW;
		GameObject joyStickOrbit;

		/// <summary>
		/// True while the orbit joystick is held; Update reads the pointer only while it is set.
		/// </summary>
		bool isDragJoystickOrbit = false;

		/// <summary>
		/// Orbit camera controller that receives zoom steps, angle steps and the per-frame joystick
		/// rotation.
		/// </summary>
		[SerializeField]
		public bl_CameraOrbit1 CameraOrbit;

		/// <summary>
		/// Held-button flags set by the press and release handlers. While one is set, Update
		/// applies a zoom step and plays its sound every frame.
		/// </summary>
		bool isPressZoomIn = false;
		bool isPressZoomOut = false;

		bool isPressCrossKeyUp = false;
		bool isPressCrossKeyRight = false;
		bool isPressCrossKeyDown = false;
		bool isPressCrossKeyLeft = false;

		public GameObject btn_start;
		float menuWidth;

		public UILabel label1;
		public UILabel label2;

		public Light light;

		/// <summary>
		/// Shown state of the trash button, the rail balloon and the three selectors. Hide calls
		/// return early when the flag is clear, and show calls return early when a selector flag is
		/// set. Selector flags flip only when the open or close tween finishes.
		/// </summary>
		public bool isTrashButtonShow = false;
		public bool isRailButtonShow = false;
		public bool isSightSelectorShow = false;
		public bool isTrainSelectorShow = false;
		public bool isRailAttachmentSelectorShow = false;
		/// <summary>
		/// Prefabs cloned into each selector grid. Each needs the matching SightSelectButton,
		/// TrainSelectButton or RailAttachmentSelectButton component.
		/// </summary>
		public GameObject sightSelectBtnPrefab;
		public GameObject trainSelectBtnPrefab;
		public GameObject railAttachmentSelectBtnPrefab;

		[SerializeField]
		GameObject sight_buttons_ja;
		[SerializeField]		
		GameObject sight_buttons_en;
		[SerializeField]		
		GameObject sight_buttons_zh_TW;
		/// <summary>
		/// Sight button group for the chosen locale. While show_sight_buttons is set, Update moves
		/// it every frame to sit over currentSight_worldPosition.
		/// </summary>
		GameObject sight_buttons;
		[SerializeField]
		GameObject sight_buttons_ok_ja;
		[SerializeField]		
		GameObject sight_buttons_ok_en;
		[SerializeField]		
		GameObject sight_buttons_ok_zh_TW;
		/// <summary>
		/// The OK button of the chosen sight group; Update sets its UIButton.isEnabled from
		/// is_sight_buttons_ok each frame the group follows its anchor.
		/// </summary>
		GameObject sight_buttons_ok;
		/// <summary>
		/// This class only reads the pending, ok and position fields. pending turns
		/// actionSightButtonOK into a no-op, ok enables the OK button, and the position is the
		/// world anchor.
		/// </summary>
		public bool show_sight_buttons = false;
		public bool is_sight_buttons_pending = false;
		public bool is_sight_buttons_ok = false;
		public Vector3 currentSight_worldPosition = Vector3.zero;

		[SerializeField]
		GameObject add_special_rail_buttons_ja;
		[SerializeField]		
		GameObject add_special_rail_buttons_en;
		[SerializeField]		
		GameObject add_special_rail_buttons_zh_TW;
		/// <summary>
		/// Floating buttons for a special rail, chosen per locale. They follow
		/// currentSpecialRail_worldPosition the same way the sight buttons do.
		/// </summary>
		GameObject add_special_rail_buttons;
		[SerializeField]
		GameObject add_special_rail_buttons_ok_ja;
		[SerializeField]		
		GameObject add_special_rail_buttons_ok_en;
		[SerializeField]		
		GameObject add_special_rail_buttons_ok_zh_TW;
		GameObject add_special_rail_buttons_ok;
		/// <summary>
		/// This class only reads the pending, ok and position fields. pending blocks
		/// actionAddSpecialRailButtonOK, ok drives the OK button's enabled state, and the position
		/// is the anchor Update follows.
		/// </summary>
		public bool show_add_special_rail_buttons = false;
		public bool is_add_special_rail_buttons_pending = false;
		public bool is_add_special_rail_buttons_ok = false;
		public Vector3 currentSpecialRail_worldPosition = Vector3.zero;

		[SerializeField]
		GameObject add_train_buttons_ja;
		[SerializeField]		
		GameObject add_train_buttons_en;
		[SerializeField]		
		GameObject add_train_buttons_zh_TW;
		/// <summary>
		/// Button group shown once a train has been picked. The back key uses its active state to
		/// decide which cancel path applies.
		/// </summary>
		GameObject add_train_buttons;

		/// <summary>
		/// Title built by actionMenuSaveOpen for a new world. Update uses it when the keyboard
		/// returns empty, and actionMenuSaveInput opens the keyboard blank while the label still
		/// shows it.
		/// </summary>
		string defaultUserTitle = string.Empty;

		/// <summary>
		/// The most recently opened on-screen keyboard. Update copies its text into the file-name
		/// label every frame once it reports done, for as long as the save page is active.
		/// </summary>
		TouchScreenKeyboard keyboard;
		/// <summary>
		/// For an existing world, chooses between saving under its own title (true) and under a
		/// copy title (false). actionMenuSaveOpen sets it back to true.
		/// </summary>
		bool isOverwrite = false;

		/// <summary>
		/// Found by name in Awake, or created from the Resources prefab when no object of that name
		/// exists.
		/// </summary>
		RewardVideoAdManager rewardVideoAdManager;
		public GameObject RewardVideoDialogPanel;
		/// <summary>
		/// Countdown for rewardChecker. The manager's flags are read only when it reaches zero; it
		/// then restarts at 0.3 s. It starts at 0, so the first check happens on the first
		/// ADD_TRAIN frame.
		/// </summary>
		float checkTimer = 0f;

		/// <summary>
		/// Chooses the locale through PlatformUtility: Japanese first, then zh_TW, otherwise
		/// English. It copies the matching serialized variants into the fields used everywhere
		/// else. It must run before Start and before any handler, because every later lookup
		/// depends on BASE_NAME, JA_OR_EN and these fields.
		/// </summary>
		void Awake() {
			if (PlatformUtility.isJP()) {
				JA_OR_EN = "JA";
				jp_or_en = "jp";
				isJA = true;
				sight_buttons = sight_buttons_ja;
				sight_buttons_ok = sight_buttons_ok_ja;
				add_special_rail_buttons = add_special_rail_buttons_ja;
				add_special_rail_buttons_ok = add_special_rail_buttons_ok_ja;
				add_train_buttons = add_train_buttons_ja;
				joyStickOrbit = joyStickOrbit_ja;
				Back = Back_ja;
			} else if (PlatformUtility.is_zh_TW()) {
				JA_OR_EN = "zh_TW";
				is_zh_TW = true;
				sight_buttons = sight_buttons_zh_TW;
				sight_buttons_ok = sight_buttons_ok_zh_TW;
				add_special_rail_buttons = add_special_rail_buttons_zh_TW;
				add_special_rail_buttons_ok = add_special_rail_buttons_ok_zh_TW;
				add_train_buttons = add_train_buttons_zh_TW;
				joyStickOrbit = joyStickOrbit_zh_TW;
				Back = Back_zh_TW;
			} else {
				sight_buttons = sight_buttons_en;
				sight_buttons_ok = sight_buttons_ok_en;
				add_special_rail_buttons = add_special_rail_buttons_en;
				add_special_rail_buttons_ok = add_special_rail_buttons_ok_en;
				add_train_buttons = add_train_buttons_en;
				joyStickOrbit = joyStickOrbit_en;
				Back = Back_en;
			}
			BASE_NAME = JA_OR_EN;

			//リワード広告ロード
			if (GameObject.Find("RewardVideoAdManager") == null) {
				GameObject obj = Instantiate(Resources.Load("RewardVideoAdManager"), new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
				obj.name = "RewardVideoAdManager";
			}
			rewardVideoAdManager = GameObject.Find("RewardVideoAdManager").GetComponent<RewardVideoAdManager>();
		}

		/// <summary>
		/// Activates the locale child of each panel and sets the bottom bar's anchor offset for the
		/// device type. On long screens it shrinks the selectors and menus. It then opens the
		/// loading panel and prepares the reward ad if any train is still locked.
		/// </summary>
		void Start () {
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME).gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("FirstMenu/" + JA_OR_EN).gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN).gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveDone/" + JA_OR_EN).gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("ReturnTitleConfirm/" + JA_OR_EN).gameObject, true);
			NGUITools.SetActive(RewardVideoDialogPanel.transform.Find("Center/" + JA_OR_EN).gameObject, true);

			GameObject obj = BasicPanel.transform.Find(BASE_NAME).gameObject;
			// Bottom offset in UIRoot units: a per-device base height times ScreenScale, converted
			// from pixels by manualHeight / Screen.height. E.g. base 65, scale 1, manualHeight 640
			// on a 1280-pixel screen gives 65 * 640 / 1280 = 32.5, cast to 32 for the anchor.
			float height = 65f;
			// Requires an object named "GameUI" with a UIRoot; its manualHeight is the virtual
			// height used in the conversion.
			int uiRootHeight = GameObject.Find("GameUI").GetComponent<UIRoot>().manualHeight;
			if (PlatformUtility.IsTablet()) {
				height = 110f * PlatformUtility.ScreenScale() * uiRootHeight / Screen.height;
			} else if (PlatformUtility.IsIphoneX()) {
				height = 109f * PlatformUtility.ScreenScale() * uiRootHeight / Screen.height;
			} else {
				height = 65f * PlatformUtility.ScreenScale() * uiRootHeight / Screen.height;
			}
			obj.transform.Find("Bottom").GetComponent<UIWidget>().bottomAnchor.absolute = (int)height;
		
			//16:9より長い場合（iPhoneX対応）UI部品サイズ調整
			if (PlatformUtility.IsLongerThan16to9()) {
				float magnification = 0.82f;
				Vector3 v = Vector3.zero;
				BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid").localScale = Vector3.one * magnification;
				BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView/Draggable").localScale = Vector3.one * magnification;
				v = BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid").localPosition;
				BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView/Grid").localPosition = new Vector3(v.x * magnification, v.y, v.z); 
				BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView/Grid").localScale = Vector3.one * magnification;
				BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView/Draggable").localScale = Vector3.one * magnification;
				v = BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView/Grid").localPosition;
				BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView/Grid").localPosition = new Vector3(v.x * magnification, v.y, v.z); 
				MenuPanel.transform.Find("SaveMenu").localScale = Vector3.one * 0.87f;
				MenuPanel.transform.Find("ReturnTitleConfirm").localScale = Vector3.one * 0.87f;
				BasicPanel.transform.Find(BASE_NAME + "/btn_rail").localScale = Vector3.one * magnification;
				// The rail balloon is also pinned to a fixed local position here, replacing
				// whatever the prefab held.
				BasicPanel.transform.Find(BASE_NAME + "/btn_rail").localPosition = new Vector3(0f, -15f, 0f);
				BasicPanel.transform.Find(BASE_NAME + "/add_train_btns").localScale = Vector3.one * magnification;
				BasicPanel.transform.Find(BASE_NAME + "/sight_btns").localScale = Vector3.one * magnification;
				BasicPanel.transform.Find(BASE_NAME + "/btn_trash").localScale = Vector3.one * magnification;
				RewardVideoDialogPanel.transform.Find("Center").localScale = Vector3.one * magnification;
			}

			// first = true: if no ad is shown, the loading panel plays the long animation and uses
			// the 3.1 s timeout.
			loadingStart(true);

			//リワード広告呼び出し
			if (TrainDefine.Instance.leftLockId()) {
				if (rewardVideoAdManager.IsLoaded) {
					dispHideRewardVideoBalloon();
				} else {
					rewardVideoAdManager.Load();
				}
			}
		}

		/// <summary>
		/// Per-frame order: back key, held zoom, joystick drag, world-anchored button groups,
		/// keyboard result, reward polling in ADD_TRAIN, and last the deferred loading-panel hide.
		/// </summary>
		void Update () {
			// Escape is the back key on Android and U on other platforms. Branches are tried in
			// priority order: play states first, then any open menu page (each closes the whole
			// menu), sight edit, the attachment selector, train placement, and otherwise the menu
			// opens directly on the return-to-title confirmation.
			if ((Input.GetKeyDown(KeyCode.Escape) && Application.platform == RuntimePlatform.Android) || 
				(Input.GetKeyDown(KeyCode.U) && Application.platform != RuntimePlatform.Android)) {
				GameController.STATE state = GameController.Instance.state;
				if (state == GameController.STATE.TRAIN_PLAY && GameController.Instance.isTrainPlayDrive) {
					actionTrainPlayModeDrive();
				} else if (state == GameController.STATE.TRAIN_PLAY && !GameController.Instance.isTrainPlayDrive) {
					actionStop();
				} else if (MenuPanel.activeSelf && MenuPanel.transform.Find("SaveDone").gameObject.activeSelf) {
					actionMenuClose();
				} else if (MenuPanel.activeSelf && MenuPanel.transform.Find("SaveMenu").gameObject.activeSelf) {
					actionMenuClose();
				} else if (MenuPanel.activeSelf && MenuPanel.transform.Find("ReturnTitleConfirm").gameObject.activeSelf) {
					actionMenuClose();
				} else if (MenuPanel.activeSelf) {
					actionMenuClose();
				} else if (state == GameController.STATE.SIGHT_EDIT) {
					actionSightEditExit();
				//レールアタッチメント作成キャンセル
				} else if (state == GameController.STATE.ADD_TRAIN && BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector").gameObject.activeSelf) {
					railAttachmentSelectCancelButton();
				//車輛増結キャンセル
				} else if (state == GameController.STATE.ADD_TRAIN && add_train_buttons.activeSelf) {
					trainSelectCancelButton();
				//新規配置
				} else if (state == GameController.STATE.ADD_TRAIN && !add_train_buttons.activeSelf) {
					trainSelectCancelButton();
				} else {
					actionMenuOpen();
					actionMenuReturnTitleConfirmOpen();
				}
			}

			// Zoom is applied once per frame while held, so its speed depends on the frame rate. A
			// step of -1.2 zooms in and +1.2 zooms out, and the sound call repeats each frame.
			if (isPressZoomIn) {
				CameraOrbit.ZoomInImmediately(-1.2f);
				SoundManager.Instance.playSEBtnZoomIn();
			}

			if (isPressZoomOut) {
				CameraOrbit.ZoomInImmediately(1.2f);
				SoundManager.Instance.playSEBtnZoomOut();
			}

			// Maps the pointer into the joystick's local space, clamps each axis to ±40 and
			// divides by 40. E.g. a pointer 60 units right and 20 up becomes (40, 20), vec (1,
			// 0.5), so Horizontal falls by 0.9 and Vertical rises by 0.45 this frame.
			if (isDragJoystickOrbit) {
				Vector3 uiPos = nguiCamera.ScreenToWorldPoint(Input.mousePosition);
				Vector3 localPos = joyStickOrbit.transform.InverseTransformPoint(uiPos);
				localPos = new Vector3(Mathf.Clamp(localPos.x, -joyStickMoveLimit, joyStickMoveLimit), Mathf.Clamp(localPos.y, -joyStickMoveLimit, joyStickMoveLimit), 0f);
				joyStickOrbit.transform.Find("Joystick").localPosition = localPos;
				joyStickOrbitVec = localPos / joyStickMoveLimit;
				CameraOrbit.Horizontal += -joyStickOrbitVec.x * 0.9f;
				CameraOrbit.Vertical += joyStickOrbitVec.y * 0.9f;
			}

			//sight buttons position
			if (show_sight_buttons) {
				//update camera position
				Vector3 dir = Quaternion.AngleAxis(CameraOrbit.GetCamera.transform.rotation.eulerAngles.y, Vector3.up) * Vector3.back;
				// The anchor is 8 units from the target toward the camera, using only the camera's
				// yaw so pitch does not move it sideways. The screen depth is zeroed before
				// converting through the UI camera, and the result is converted into the group's
				// parent space to give a local position.
				Vector3 v1 = currentSight_worldPosition + dir * 8f;
				Vector3 screenPos1 = CameraOrbit.GetCamera.WorldToScreenPoint(v1);
				sight_buttons_ok.GetComponent<UIButton>().isEnabled = is_sight_buttons_ok;
				screenPos1 = new Vector3(screenPos1.x, screenPos1.y, 0f);
				Vector3 uiPos1 = nguiCamera.ScreenToWorldPoint(screenPos1);
				Vector3 localPos = sight_buttons.transform.parent.InverseTransformPoint(uiPos1);
				sight_buttons.transform.localPosition = localPos;	
			}

			//add rail buttons position
			if (show_add_special_rail_buttons) {
				//update camera position
				Vector3 dir = Quaternion.AngleAxis(CameraOrbit.GetCamera.transform.rotation.eulerAngles.y, Vector3.up) * Vector3.back;
				// Same follow calculation as the sight buttons, anchored on
				// currentSpecialRail_worldPosition and gated by is_add_special_rail_buttons_ok.
				Vector3 v1 = currentSpecialRail_worldPosition + dir * 8f;
				Vector3 screenPos1 = CameraOrbit.GetCamera.WorldToScreenPoint(v1);
				add_special_rail_buttons_ok.GetComponent<UIButton>().isEnabled = is_add_special_rail_buttons_ok;
				screenPos1 = new Vector3(screenPos1.x, screenPos1.y, 0f);
				Vector3 uiPos1 = nguiCamera.ScreenToWorldPoint(screenPos1);
				Vector3 localPos = add_special_rail_buttons.transform.parent.InverseTransformPoint(uiPos1);
				add_special_rail_buttons.transform.localPosition = localPos;	
			}

			//名前入力
			if (MenuPanel.transform.Find("SaveMenu").gameObject.activeSelf && keyboard != null && keyboard.done == true) {
				string result = keyboard.text;
				// For a new world, an empty keyboard result falls back to the default title shown
				// when the page opened.
				if (Define.world_id == null) {
					//作成時ならキーボードに初期値入ってくるから取得できないのでセット
					if (result == null || result == string.Empty) {
						result = defaultUserTitle;
					}
				}
				// Commas are removed before the text is cut to 15 characters; e.g. "My,Line"
				// becomes "MyLine", and a 20-character name keeps only its first 15.
				result = result.Replace (",", string.Empty);
				if (result.Length > 15) {
					result = result.Substring (0, 15);
				}
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/btn_input/FileName").GetComponent<UILabel>().text = result;
			}

			//報酬広告結果のハンドリング
			//電車製作画面
			if (GameController.Instance.state == GameController.STATE.ADD_TRAIN) {
				rewardChecker();
			}
		
			// Performs a hide requested earlier by hideLoadingPanel and clears the request in the
			// same frame.
			if (kickHideLoadingPanel) {
				_hideLoadingPanel();		
				kickHideLoadingPanel = false;
			}
		}

		/// <summary>
		/// Sets each main button's visibility from the controller's state, camera mode and drive
		/// flag, then closes the sight selector, train selector and trash button. RAIL shows menu,
		/// play, sight and rail. TRAIN_PLAY without driving shows stop, camera mode and the second
		/// camera controller, plus next-train and drive under MANUAL. Driving shows the
		/// drive-cancel button. The point button needs TRAIN_PLAY with AUTO.
		/// </summary>
		public void updateDisplayUI() {
			GameController.STATE state = GameController.Instance.state;
			GameController.CAMERA_STATE cameraState = GameController.Instance.cameraState;

			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_menu").gameObject, state == GameController.STATE.RAIL);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_play").gameObject, state == GameController.STATE.RAIL);
			// Play stays visible in RAIL but is disabled while no trains are placed.
			BasicPanel.transform.Find(BASE_NAME + "/btn_play").GetComponent<UIButton>().isEnabled = GameController.Instance.currentTrainCount() > 0;
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_sight").gameObject, state == GameController.STATE.RAIL);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_rail").gameObject, state == GameController.STATE.RAIL);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_stop").gameObject, state == GameController.STATE.TRAIN_PLAY && !GameController.Instance.isTrainPlayDrive);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraMode").gameObject, state == GameController.STATE.TRAIN_PLAY && !GameController.Instance.isTrainPlayDrive);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_next_train").gameObject, state == GameController.STATE.TRAIN_PLAY && cameraState == GameController.CAMERA_STATE.MANUAL && !GameController.Instance.isTrainPlayDrive);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_drive").gameObject, state == GameController.STATE.TRAIN_PLAY && cameraState == GameController.CAMERA_STATE.MANUAL && !GameController.Instance.isTrainPlayDrive);
			// The first camera controller is shown in every state except TRAIN_PLAY, ADD_TRAIN and
			// SIGHT_EDIT, so it is also active in MENU and ADD_SPECIAL_RAIL.
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController").gameObject, state != GameController.STATE.TRAIN_PLAY && state != GameController.STATE.ADD_TRAIN && state != GameController.STATE.SIGHT_EDIT);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController2").gameObject, state == GameController.STATE.TRAIN_PLAY && !GameController.Instance.isTrainPlayDrive);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_drive_cancel").gameObject, state == GameController.STATE.TRAIN_PLAY && GameController.Instance.isTrainPlayDrive);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_point").gameObject, state == GameController.STATE.TRAIN_PLAY && cameraState == GameController.CAMERA_STATE.AUTO);

			hideSightSelector();
			hideTrainSelector();
			hideTrashButton();
		}

		/// <summary>
		/// When canUse is true, shows the left or right switch icon that matches switchState; a
		/// state other than L or R leaves both hidden. When canUse is false, both are hidden.
		/// </summary>
		public void updateBtnPoint(bool canUse, Pin.SWITCH_STATE switchState) {
			if (canUse) {
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_point/btn_point_type0_left").gameObject, switchState == Pin.SWITCH_STATE.L);
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_point/btn_point_type0_right").gameObject, switchState == Pin.SWITCH_STATE.R);
			} else {
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_point/btn_point_type0_left").gameObject, false);
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/Bottom/btn_point/btn_point_type0_right").gameObject, false);
			}
		}

		/// <summary>
		/// Enters TRAIN_PLAY and snaps the camera-mode lever to its reversed end with zero
		/// duration. That is the end actionCameraMode2 uses for ON, matching the ON label set here.
		/// </summary>
		public void actionPlay() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_ModeBtn);
			GameController.Instance.changeState(GameController.STATE.TRAIN_PLAY);
			UITweener tw = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraMode/AM/Lever").GetComponent<UITweener>();
			tw.duration = 0f;
			tw.Play(false);
			BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraMode/Label").GetComponent<UILabel>().text = isJA ? "電車追従:ON" : is_zh_TW ? "鏡頭追蹤ON" : "Chasing Camera:ON";
		}

		/// <summary>
		/// Entry point with no return value; it drops the result of actionCameraMode2.
		/// </summary>
		public void actionCameraMode() {
			actionCameraMode2();
		}

		/// <summary>
		/// Toggles between AUTO and MANUAL based on the controller's current camera state. It
		/// animates the lever over 0.1 s (reversed for AUTO, forward for MANUAL), updates the
		/// label, and returns true when the new mode is AUTO.
		/// </summary>
		public bool actionCameraMode2() {
			bool isAuto = GameController.Instance.cameraState == GameController.CAMERA_STATE.AUTO;
			isAuto = !isAuto;
			UITweener tw = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraMode/AM/Lever").GetComponent<UITweener>();
			tw.duration = 0.1f;
			tw.Play(!isAuto);
			if (isAuto) {
				BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraMode/Label").GetComponent<UILabel>().text = isJA ? "電車追従:ON" : is_zh_TW ? "鏡頭追蹤ON" : "Chasing Camera:ON";
				GameController.Instance.changeAuto();
			} else {
				BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraMode/Label").GetComponent<UILabel>().text = isJA ? "電車追従:OFF" : is_zh_TW ? "鏡頭追蹤OFF" : "Chasing Camera:OFF";
				GameController.Instance.changeManual();
			}
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			return isAuto;
		}

		/// <summary>
		/// Returns from play to RAIL, re-enables both vertical angle buttons, and runs the short
		/// loading sequence (first = false, 1 s if no ad).
		/// </summary>
		public void actionStop() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			GameController.Instance.changeState(GameController.STATE.RAIL);
			UIButton upButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_up").GetComponent<UIButton>();
			upButton.isEnabled = true;
			UIButton downButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_down").GetComponent<UIButton>();
			downButton.isEnabled = true;
			loadingStart(false);
		}
	
		//ドライブ運転ON/OFF
		public void actionTrainPlayModeDrive() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			GameController.Instance.changeTrainPlayModeDrive();
		}

		public void actionNextTrain() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			GameController.Instance.changeCameraTarget();
		}

		public void actionNextPointChange() {
			GameController.Instance.changeNextPoint();
		}

		/// <summary>
		/// Shows the menu on its first page with the other pages hidden, tweens it in over 0.3 s,
		/// and switches to MENU. The back-key path calls actionMenuReturnTitleConfirmOpen right
		/// after this to jump to the confirmation page.
		/// </summary>
		public void actionMenuOpen() {
			NGUITools.SetActive(MenuPanel.transform.Find("FirstMenu").gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveDone").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("ReturnTitleConfirm").gameObject, false);
			NGUITools.SetActive(MenuPanel, true);
			MenuPanelTweener.duration = 0.3f;
			MenuPanelTweener.Play(true);
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			GameController.Instance.changeState(GameController.STATE.MENU);
		}

		/// <summary>
		/// Closes the menu from any page: the tween plays back with zero duration before the panel
		/// is deactivated, the capture camera that actionMenuSaveOpen starts is switched off, and
		/// the state returns to RAIL.
		/// </summary>
		public void actionMenuClose() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			MenuPanelTweener.duration = 0f;
			MenuPanelTweener.Play(false);
			NGUITools.SetActive (MenuPanel, false);
			GameController.Instance.captureCameraOff();
			GameController.Instance.changeState(GameController.STATE.RAIL);
		}

		public void actionMenuClose2() {
		}

		public void actionMenuReturnTitleConfirmOpen() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			NGUITools.SetActive(MenuPanel.transform.Find("FirstMenu").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("ReturnTitleConfirm").gameObject, true);
		}

		/// <summary>
		/// Loads the scene named "Title" through the Application.LoadLevel API.
		/// </summary>
		public void actionHome() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			Application.LoadLevel("Title");
		}

		/// <summary>
		/// Prepares the save page for one of two cases. A new world (world_id null) gets an
		/// editable title: the locale's base title followed by DataUtil's next number. An existing
		/// world gets its fixed title and the overwrite toggle reset to on. The preview image stays
		/// hidden until captureCameraReady shows it.
		/// </summary>
		public void actionMenuSaveOpen() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			NGUITools.SetActive(MenuPanel.transform.Find("FirstMenu").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu").gameObject, true);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/Image").gameObject, false);
			if (Define.world_id == null) {
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/caption").gameObject, true);
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/btn_input").gameObject, true);
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/FileName2").gameObject, false);
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").gameObject, false);
				// The number is appended as text directly after the base title, with no separator
				// between them.
				defaultUserTitle = (isJA ? Define.defaultUserTitle_ja : is_zh_TW ? Define.defaultUserTitle_zh_TW : Define.defaultUserTitle_en) + DataUtil.getDefaultUserTitleNumber().ToString(); 
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/btn_input/FileName").GetComponent<UILabel>().text = defaultUserTitle;
			} else {
				isOverwrite = true;
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/caption").gameObject, false);
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/btn_input").gameObject, false);
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/FileName2").gameObject, true);
				NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").gameObject, true);
				// Sprite names get a locale suffix: none for Japanese, "_zh_TW" or "_en", e.g.
				// "btn_save_overwrite_on_en". The sprite and both button states are set so
				// pressing does not revert the image.
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UISprite>().spriteName = "btn_save_overwrite_on" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UIButton>().normalSprite = "btn_save_overwrite_on" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UIButton>().pressedSprite = "btn_save_overwrite_on" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/FileName2").GetComponent<UILabel>().text = Define.world_user_title;
			}

			GameController.Instance.captureCameraOn();
		}

		public void captureCameraReady() {
			NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/Image").gameObject, true);
		}

		/// <summary>
		/// Opens the system keyboard filled with the current title. For a new world whose label
		/// still shows the default title, it opens empty, and Update falls back to the default if
		/// the user enters nothing. The prompt text is the same in every locale.
		/// </summary>
		public void actionMenuSaveInput() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			string oldText = string.Empty;
			string userTitle = MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/btn_input/FileName").GetComponent<UILabel>().text;
			string keyboardTitle = null;
			if (Define.world_id == null) {
				if (userTitle != defaultUserTitle) {
					oldText = userTitle;
				}
				keyboardTitle = "レールセットの名前を入力：";
			} else {			
				oldText = userTitle;
				keyboardTitle = "レールセットの名前を変更：";
			}
			// Autocorrection, multiline, secure and alert are all off; the last argument is the
			// placeholder text.
			keyboard = TouchScreenKeyboard.Open(oldText, TouchScreenKeyboardType.Default, false, false, false, false, keyboardTitle);
		}

		/// <summary>
		/// Flips the overwrite choice and shows either the world's own title or DataUtil's copy
		/// title in FileName2, so the label previews the name actionMenuSaveYes will save under.
		/// </summary>
		public void actionToggleOverwrite() {
			isOverwrite = !isOverwrite;
			if (isOverwrite) {
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UISprite>().spriteName = "btn_save_overwrite_on" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UIButton>().normalSprite = "btn_save_overwrite_on" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UIButton>().pressedSprite = "btn_save_overwrite_on" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/FileName2").GetComponent<UILabel>().text = Define.world_user_title;
			} else {
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UISprite>().spriteName = "btn_save_overwrite_off" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UIButton>().normalSprite = "btn_save_overwrite_off" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/toggle_overwrite").GetComponent<UIButton>().pressedSprite = "btn_save_overwrite_off" + (isJA ? string.Empty : is_zh_TW ? "_zh_TW" : "_en");
				MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/FileName2").GetComponent<UILabel>().text = DataUtil.getCopyUserTitle(Define.world_user_title);
			}
		}

		/// <summary>
		/// A new world is saved under the label text with the second argument true. An existing
		/// world is saved under its own title with false when overwriting, or under a copy title
		/// with true otherwise. The menu then switches to the SaveDone page, which the back key or
		/// a close handler dismisses.
		/// </summary>
		public void actionMenuSaveYes() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			if (Define.world_id == null) {
				string userTitle = MenuPanel.transform.Find("SaveMenu/" + JA_OR_EN + "/btn_input/FileName").GetComponent<UILabel>().text;
				GameController.Instance.saveWorld(userTitle, true);
			} else {
				if (isOverwrite) {
					GameController.Instance.saveWorld(Define.world_user_title, false);
				} else {
					GameController.Instance.saveWorld(DataUtil.getCopyUserTitle(Define.world_user_title), true);
				}
			}
			NGUITools.SetActive(MenuPanel.transform.Find("FirstMenu").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveMenu").gameObject, false);
			NGUITools.SetActive(MenuPanel.transform.Find("SaveDone").gameObject, true);
		}

		/// <summary>
		/// Same teardown as actionMenuClose: instant tween back, panel off, capture camera off,
		/// state RAIL.
		/// </summary>
		public void actionMenuSaveNo() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			MenuPanelTweener.duration = 0f;
			MenuPanelTweener.Play(false);
			NGUITools.SetActive (MenuPanel, false);
			GameController.Instance.captureCameraOff();
			GameController.Instance.changeState(GameController.STATE.RAIL);
		}

		/// <summary>
		/// Resets the orbit for the rail view and re-enables both vertical angle buttons, since a
		/// reset leaves the angle away from either limit.
		/// </summary>
		public void actionMenuCameraReset() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			CameraOrbit.ResetCameraForStateRail();
			UIButton upButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_up").GetComponent<UIButton>();
			upButton.isEnabled = true;
			UIButton downButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_down").GetComponent<UIButton>();
			downButton.isEnabled = true;
		}

		public void actionMenuTrainReset() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			GameController.Instance.eraseTrains();
		}

		/// <summary>
		/// Only the Japanese locale shows the attention page; in other locales the call does
		/// nothing.
		/// </summary>
		public void showAttention() {
			if (isJA) {
				NGUITools.SetActive(MenuPanel.transform.Find("Attention").gameObject, true);
				NGUITools.SetActive(MenuPanel, true);
			}
		}

		/// <summary>
		/// Hides the attention page and the whole menu panel together.
		/// </summary>
		public void hideAttention() {
			NGUITools.SetActive(MenuPanel.transform.Find("Attention").gameObject, false);
			NGUITools.SetActive(MenuPanel, false);
		}

		/// <summary>
		/// Hides any visible trash button at once and shows it 0.3 s later through the coroutine.
		/// isTrashButtonShow becomes true only when the button appears.
		/// </summary>
		public void showTrashButton(bool isTrain) {
			hideTrashButton();
			StartCoroutine (_showTrashButton(isTrain));
		}

		IEnumerator _showTrashButton(bool isTrain) {
			//少し遅らせる
			yield return new WaitForSeconds (0.3f);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_trash").gameObject, true);
			// The direction and next-train buttons appear only when the selected object is a
			// train.
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_trash/btn_train_direct").gameObject, isTrain);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_next_train2").gameObject, isTrain);
			isTrashButtonShow = true;
		}

		public void hideTrashButton() {
			if (!isTrashButtonShow) {
				return;
			}
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_trash").gameObject, false);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_next_train2").gameObject, false);
			isTrashButtonShow = false;
		}

		/// <summary>
		/// Erases the selection through the controller, then closes both the trash button and the
		/// rail balloon.
		/// </summary>
		public void actionTrash() {
			GameController.Instance.eraseTrash();
			SoundManager.Instance.playSE(SoundManager.Instance.se_Trash);
			hideTrashButton();
			hideRailButton();
		}

		public void actionRechangeTrainDirection() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_trainSelectChangeDirection);
			GameController.Instance.rechangeTrainDirection();
		}

		public void actionNextTrain2() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			GameController.Instance.changeTrainTarget();
		}

		/// <summary>
		/// Sets which balloon actions are enabled right away, then shows the balloon 0.3 s later.
		/// Invoke finds _showRailButton by its name string, so renaming that method stops the
		/// balloon from appearing.
		/// </summary>
		public void showRailButton(bool canTrash, bool canAddTrain, bool canAddRailParts) {
			hideTrashButton();
			BasicPanel.transform.Find(BASE_NAME + "/btn_rail/balloon/btn_trash").GetComponent<UIButton>().isEnabled = canTrash;
			BasicPanel.transform.Find(BASE_NAME + "/btn_rail/balloon/btn_addtrain").GetComponent<UIButton>().isEnabled = canAddTrain;
			BasicPanel.transform.Find(BASE_NAME + "/btn_rail/balloon/btn_addrailparts").GetComponent<UIButton>().isEnabled = canAddRailParts;
			Invoke ("_showRailButton", 0.3f);
		}

		void _showRailButton() {
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_rail").gameObject, true);
			isRailButtonShow = true;
		}

		/// <summary>
		/// The flag check makes repeated hides harmless, and the flag is set only once the delayed
		/// show has run.
		/// </summary>
		public void hideRailButton() {
			if (!isRailButtonShow) {
				return;
			}
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/btn_rail").gameObject, false);
			isRailButtonShow = false;
		}

		public void actionAddTrain() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			showTrainSelector();
		}

		public void actionAddRailAttachment() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			showRailAttachmenSelector();	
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
		/// The orbit reports through result whether more downward steps are possible; the down
		/// button is enabled only then, and the up button is re-enabled.
		/// </summary>
		public void actionChangeAngleDown() {
			bool result;
			CameraOrbit.changeAngleDown(out result);
			SoundManager.Instance.playSE(SoundManager.Instance.se_CameraAngleChange);
			UIButton upButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_up").GetComponent<UIButton>();
			upButton.isEnabled = true;
			UIButton downButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_down").GetComponent<UIButton>();
			downButton.isEnabled = result;
		}

		/// <summary>
		/// Mirror of the downward step: result controls the up button and down is re-enabled.
		/// </summary>
		public void actionChangeAngleUp() {
			bool result;
			CameraOrbit.changeAngleUp(out result);
			SoundManager.Instance.playSE(SoundManager.Instance.se_CameraAngleChange);
			UIButton upButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_up").GetComponent<UIButton>();
			upButton.isEnabled = result;
			UIButton downButton = BasicPanel.transform.Find(BASE_NAME + "/Bottom/CameraController/Cross/btn_down").GetComponent<UIButton>();
			downButton.isEnabled = true;
		}

		public void actionChangeAngleLeft() {
			CameraOrbit.changeAngleLeft();
			SoundManager.Instance.playSE(SoundManager.Instance.se_CameraAngleChange);
		}
		
		public void actionChangeAngleRight() {
			CameraOrbit.changeAngleRight();
			SoundManager.Instance.playSE(SoundManager.Instance.se_CameraAngleChange);
		}

		public void actionChangeAngleReset() {
			CameraOrbit.changeAngleReset();
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
		}

		public void pressJoystickOrbit() {
			isDragJoystickOrbit = true;
		}
		
		/// <summary>
		/// Recentres the knob and zeroes the vector. Update rotates the camera only while dragging,
		/// so the rotation stops on release.
		/// </summary>
		public void releaseJoystickOrbit() {
			isDragJoystickOrbit = false;
			joyStickOrbit.transform.Find("Joystick").localPosition = Vector3.zero;
			joyStickOrbitVec = Vector2.zero;
		}
	
		/// <summary>
		/// Enters SIGHT_EDIT, cancels any pending placement, hides the floating buttons, activates
		/// the panel and plays its open tween. isSightSelectorShow stays false until
		/// sightSelectorAnimationFinished runs, which then builds the contents.
		/// </summary>
		public void showSightSelector() {
			if (isSightSelectorShow) {
				return;
			}

			GameController.Instance.changeState(GameController.STATE.SIGHT_EDIT);

			//テスト用レールの場合、クリア
			if (GameController.Instance.continuousCreatingSightName == "TestRail2") {
				GameController.Instance.continuousCreatingSightName = string.Empty;
			}

			GameController.Instance.makeSightCancel();
			hideSightButtons();
			SoundManager.Instance.playSE(SoundManager.Instance.se_WindowOpen);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector").gameObject, true);
			
			TweenPosition tw = BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container").GetComponent<TweenPosition>();
			tw.Play(true);
			// The caption stays hidden while the panel slides in; sightSelectorAnimationFinished
			// shows it again.
			hideSightEditCaption();
		}

		/// <summary>
		/// Hides the contents and the close button, then plays the tween backwards. The panel is
		/// deactivated and the flag cleared by sightSelectorAnimationFinished.
		/// </summary>
		public void hideSightSelector() {
			if (!isSightSelectorShow) {
				return;
			}
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/SelectScrollView").gameObject, false);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/CloseBtn").gameObject, false);
			
			TweenPosition tw = BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container").GetComponent<TweenPosition>();
			tw.Play(false);
		}
		
		/// <summary>
		/// Tween completion handler for both directions. A set flag means the panel just closed, so
		/// it is torn down; a clear flag means it just opened, so its contents are built.
		/// </summary>
		public void sightSelectorAnimationFinished() {
			if (isSightSelectorShow) {
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/SelectScrollView").gameObject, false);
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector").gameObject, false);
				isSightSelectorShow = false;
				NGUITools.SetActive(Back, false);
				hideSightEditCaption();
			} else {
				createSightSelectMenuInner();
				isSightSelectorShow = true;
				showSightEditCaption();
			}
		}
		
		/// <summary>
		/// Defaults to the first sight when none is chosen. Buttons, one per sight, are built only
		/// when the grid is empty, so later opens reuse the existing buttons and their last
		/// highlight. The new grid is then shifted left by half the bottom bar's width.
		/// </summary>
		public void createSightSelectMenuInner() {
			UIScrollView sv = BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/SelectScrollView").GetComponent<UIScrollView>();
			NGUITools.SetActive(sv.gameObject, false);
			if (GameController.Instance.continuousCreatingSightName == string.Empty && SightDefine.Instance.sightParams.Count > 0) {
				GameController.Instance.continuousCreatingSightName = SightDefine.Instance.sightParams[0].id;
				GameController.Instance.creatingSightRotateDegree = 0f;
			}
			Transform gridTr = sv.transform.Find("Grid");
			if (gridTr.childCount == 0) {
				for (int i=0; i<SightDefine.Instance.sightParams.Count; i++) {
					GameObject obj = NGUITools.AddChild(sv.transform.Find("Grid").gameObject, sightSelectBtnPrefab);
					obj.GetComponent<SightSelectButton>().uiscript = this;
					obj.GetComponent<SightSelectButton>().id = SightDefine.Instance.sightParams[i].id;
					obj.GetComponent<SightSelectButton>().icon = "Sight_" + SightDefine.Instance.sightParams[i].id;
					obj.GetComponent<SightSelectButton>().badge = 0;
					obj.GetComponent<SightSelectButton>().setSelected(GameController.Instance.continuousCreatingSightName);
				}
				sv.transform.Find("Grid").GetComponent<UIGrid>().Reposition();
				
				//レール置き場が中心に来る位置に補正しておく
				float width = BasicPanel.transform.Find(BASE_NAME + "/Bottom").GetComponent<UIWidget>().localSize.x;
				// E.g. a bottom bar 1136 wide places the grid at x = -568, with y fixed at 55.5.
				sv.transform.Find("Grid").localPosition = new Vector3(- width * 0.5f, 55.5f, 0);
			}
			NGUITools.SetActive(sv.gameObject, true);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/CloseBtn").gameObject, true);
		}
	
		/// <summary>
		/// Cancels any placement in progress, makes id the sight for later placements with rotation
		/// reset to 0, and updates each button's highlight. Grid children must be in sightParams
		/// order, and there must be at least as many children as params.
		/// </summary>
		public void sightSelectButton(string id) {
			MyDebug.Log(id);
			GameController.Instance.makeSightCancel();
			SoundManager.Instance.playSE(SoundManager.Instance.se_ThumbSelect);
			GameController.Instance.continuousCreatingSightName = id;
			GameController.Instance.creatingSightRotateDegree = 0f;

			UIScrollView sv = BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/SelectScrollView").GetComponent<UIScrollView>();
			Transform gridTr = sv.transform.Find("Grid");
			for (int i=0; i<SightDefine.Instance.sightParams.Count; i++) {
				gridTr.GetChild(i).GetComponent<SightSelectButton>().setSelected(id);
			}
		}

		/// <summary>
		/// The caption and the floating buttons are shown alternately: showing the buttons hides
		/// the caption, and hiding them shows it.
		/// </summary>
		public void showSightButtons() {
			NGUITools.SetActive(sight_buttons, true);
			show_sight_buttons = true;
			hideSightEditCaption();
		}

		public void hideSightButtons() {
			NGUITools.SetActive(sight_buttons, false);
			show_sight_buttons = false;
			showSightEditCaption();
		}

		/// <summary>
		/// While placement is pending the OK press is ignored and the buttons stay up.
		/// </summary>
		public void actionSightButtonOK() {
			if (is_sight_buttons_pending) {
				return;
			}
			GameController.Instance.makeSightOk();
			hideSightButtons();
		}

		public void actionSightButtonDelete() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			GameController.Instance.makeSightDelete();
			hideSightButtons();
		}

		public void actionSightButtonRotate() {
			GameController.Instance.makeSightRotate();
			SoundManager.Instance.playSE(SoundManager.Instance.se_CameraAngleChange);
		}

		/// <summary>
		/// Starts the selector's close tween, returns to RAIL, then cancels the unfinished
		/// placement and hides its buttons.
		/// </summary>
		public void actionSightEditExit() {
			hideSightSelector();
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			GameController.Instance.changeState(GameController.STATE.RAIL);
			GameController.Instance.makeSightCancel();
			hideSightButtons();
		}

		/// <summary>
		/// The caption and the Japanese attention label turn bold on Japanese iPhone builds and in
		/// the macOS editor. This class never sets them back to normal.
		/// </summary>
		public void showSightEditCaption() {
			if ((isJA && Application.platform == RuntimePlatform.IPhonePlayer) || Application.platform == RuntimePlatform.OSXEditor) {
				BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/Caption").GetComponent<UILabel>().fontStyle = FontStyle.Bold;
				MenuPanel.transform.Find("Attention/JA/Label").GetComponent<UILabel>().fontStyle = FontStyle.Bold;
			}
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/Caption").gameObject, true);
		}

		public void hideSightEditCaption() {
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/SightSelector/Container/Caption").gameObject, false);
		}

		/// <summary>
		/// Enters ADD_SPECIAL_RAIL and asks the controller for a temporary rail; the floating
		/// buttons are shown separately through showAddSpecialRailButtons.
		/// </summary>
		public void actionNewRail() {
			GameController.Instance.changeState (GameController.STATE.ADD_SPECIAL_RAIL);
			SoundManager.Instance.playSE(SoundManager.Instance.se_ThumbSelect);
			GameController.Instance.makeSpecialRailTemporary();
		}
		
		public void showAddSpecialRailButtons() {
			NGUITools.SetActive(add_special_rail_buttons, true);
			show_add_special_rail_buttons = true;
		}
		
		public void hideAddSpecialRailButtons() {
			NGUITools.SetActive(add_special_rail_buttons, false);
			show_add_special_rail_buttons = false;
		}
		
		/// <summary>
		/// While pending, the OK press is ignored; otherwise the rail is confirmed and the buttons
		/// hidden.
		/// </summary>
		public void actionAddSpecialRailButtonOK() {
			if (is_add_special_rail_buttons_pending) {
				return;
			}
			GameController.Instance.makeSpecialRailOk();
			hideAddSpecialRailButtons();
		}
		
		public void actionAddSpecialRailButtonCancel() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			GameController.Instance.makeSpecialRailCancel();
			hideAddSpecialRailButtons();
		}
		
		public void actionAddSpecialRailButtonRotate() {
			GameController.Instance.makeSpecialRailRotate();
		}

		/// <summary>
		/// Enters ADD_TRAIN, shows the backdrop and plays the open tween. The contents are built
		/// and the flag set in trainSelectorAnimationFinished.
		/// </summary>
		public void showTrainSelector() {
			if (isTrainSelectorShow) {
				return;
			}
			GameController.Instance.changeState(GameController.STATE.ADD_TRAIN);
			NGUITools.SetActive(Back, true);
			SoundManager.Instance.playSE(SoundManager.Instance.se_WindowOpen);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector").gameObject, true);

			TweenPosition tw = BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container").GetComponent<TweenPosition>();
			tw.Play(true);
		}
		
		public void hideTrainSelector() {
			if (!isTrainSelectorShow) {
				return;
			}
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView").gameObject, false);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/CloseBtn").gameObject, false);
			TweenPosition tw = BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container").GetComponent<TweenPosition>();
			tw.Play(false);
		}
		
		/// <summary>
		/// Completion handler shared by both tween directions, with the same flag logic as the
		/// sight selector. Closing also hides the backdrop.
		/// </summary>
		public void trainSelectorAnimationFinished() {
			if (isTrainSelectorShow) {
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView").gameObject, false);
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector").gameObject, false);
				isTrainSelectorShow = false;
				NGUITools.SetActive(Back, false);
			} else {
				createTrainSelectMenuInner();
				isTrainSelectorShow = true;
			}
		}
		
		/// <summary>
		/// Rebuilds the contents on every open. Old buttons are first collected, then detached and
		/// destroyed. Detaching inside the first loop would shift child indices and skip every
		/// other child. Then one button per train is added, and the drag area is sized for rows of
		/// five.
		/// </summary>
		public void createTrainSelectMenuInner() {
			UIScrollView sv = BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView").GetComponent<UIScrollView>();
			NGUITools.SetActive(sv.gameObject, false);
			Transform gridTr = sv.transform.Find("Grid");
			if (gridTr.childCount > 0) {
				GameObject[] destroyObjs = new GameObject[gridTr.childCount];				
				for (int i=0; i<gridTr.childCount; i++) {
					destroyObjs[i] = gridTr.GetChild(i).gameObject;
				}
				for (int i=0; i<destroyObjs.Length; i++) {
					destroyObjs[i].transform.parent = null;
					NGUITools.Destroy(destroyObjs[i]);
				}
			}
			for (int i=0; i<TrainDefine.Instance.trainParams.Count; i++) {
				GameObject obj = NGUITools.AddChild(sv.transform.Find("Grid").gameObject, trainSelectBtnPrefab);
				obj.GetComponent<TrainSelectButton>().uiscript = this;
				obj.GetComponent<TrainSelectButton>().id = TrainDefine.Instance.trainParams[i].id;
				obj.GetComponent<TrainSelectButton>().icon = TrainDefine.Instance.trainParams[i].id;
				obj.GetComponent<TrainSelectButton>().badge = 0;
				obj.GetComponent<TrainSelectButton>().setSelected(string.Empty);
			}
			sv.transform.Find("Grid").GetComponent<UIGrid>().Reposition();

			UIWidget w = sv.transform.Find("Draggable").GetComponent<UIWidget>();
			w.width = 740;
			// Height is 112 per row of five, rounded up: 12 trains give (12 - 1) / 5 + 1 = 3 rows,
			// 336 high. With zero trains, integer division gives -1 / 5 = 0, so one row.
			w.height = 112 * ((TrainDefine.Instance.trainParams.Count - 1) / 5 + 1);
			w.transform.localPosition = new Vector3(-370f, 157f, 0);
			// The collider centre is offset by half the size, so the box runs right and down from
			// the widget's origin at (-370, 157).
			w.GetComponent<BoxCollider>().size = new Vector3(w.width, w.height, 0);
			w.GetComponent<BoxCollider>().center = new Vector3(w.width * 0.5f, w.height * -0.5f, 0);

			NGUITools.SetActive(sv.gameObject, true);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/CloseBtn").gameObject, true);
			sv.ResetPosition();
		}

		/// <summary>
		/// Highlights the chosen train, then hands the id to the controller. Closing the selector
		/// happens later in trainSelectButtonSucceeded.
		/// </summary>
		public void trainSelectButton(string id) {
			MyDebug.Log(id);
			UIScrollView sv = BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView").GetComponent<UIScrollView>();
			Transform gridTr = sv.transform.Find("Grid");
			for (int i=0; i<TrainDefine.Instance.trainParams.Count; i++) {
				gridTr.GetChild(i).GetComponent<TrainSelectButton>().setSelected(id);
			}
			GameController.Instance.createTrain_selectTrain(id);
		}
		
		/// <summary>
		/// Hides the scroll view immediately instead of waiting for the close tween, then swaps in
		/// the add-train button group.
		/// </summary>
		public void trainSelectButtonSucceeded() {
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/TrainSelector/Container/SelectScrollView").gameObject, false);
			hideTrainSelector();
			showAddTrainButtons();
		}
		
		private void showAddTrainButtons() {
			NGUITools.SetActive(add_train_buttons, true);
		}
		
		private void hideAddTrainButtons() {
			NGUITools.SetActive(add_train_buttons, false);
		}
		
		/// <summary>
		/// Cancels creation, returns to RAIL and hides the button group and balloon.
		/// updateDisplayUI runs 0.1 s later through Invoke, called by its name string.
		/// </summary>
		public void trainSelectCancelButton() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			GameController.Instance.createTrain_cancel();
			GameController.Instance.changeState(GameController.STATE.RAIL);
			hideAddTrainButtons();
			hideRailButton();
			Invoke("updateDisplayUI", 0.1f);
		}
		
		/// <summary>
		/// Confirms creation and returns to RAIL. Unlike cancel, it does not schedule
		/// updateDisplayUI.
		/// </summary>
		public void trainSelectOKButton() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_ModeBtn);
			GameController.Instance.createTrain_ok();
			GameController.Instance.changeState(GameController.STATE.RAIL);
			hideAddTrainButtons();
			hideRailButton();
		}
		
		public void trainSelectChangeDirectionButton() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_trainSelectChangeDirection);
			GameController.Instance.createTrain_changeDirection();
		}
				
		public void trainSelectPlusButton() {
			GameController.Instance.createTrain_incrementTrain();
		}

		public void trainSelectMinusButton() {
			GameController.Instance.createTrain_decrementTrain();
		}

		/// <summary>
		/// Uses the same ADD_TRAIN state as the train selector, which is why the back key tests
		/// this panel before the train buttons.
		/// </summary>
		public void showRailAttachmenSelector() {
			if (isRailAttachmentSelectorShow) {
				return;
			}
			GameController.Instance.changeState(GameController.STATE.ADD_TRAIN);
			NGUITools.SetActive(Back, true);
			SoundManager.Instance.playSE(SoundManager.Instance.se_WindowOpen);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector").gameObject, true);
			
			TweenPosition tw = BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container").GetComponent<TweenPosition>();
			tw.Play(true);
		}
		
		public void hideRailAttachmentSelector() {
			if (!isRailAttachmentSelectorShow) {
				return;
			}
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView").gameObject, false);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/CloseBtn").gameObject, false);
			TweenPosition tw = BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container").GetComponent<TweenPosition>();
			tw.Play(false);
		}
		
		public void railAttachmentSelectorAnimationFinished() {
			if (isRailAttachmentSelectorShow) {
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView").gameObject, false);
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector").gameObject, false);
				isRailAttachmentSelectorShow = false;
				NGUITools.SetActive(Back, false);
			} else {
				createRailAttachmentSelectMenuInner();
				isRailAttachmentSelectorShow = true;
			}
		}
		
		/// <summary>
		/// Rebuilds on each open in the same way as the train selector. The usable ids depend on
		/// the target rail's type and the level of its start tip's pin. A null list leaves the grid
		/// empty with only the close button shown.
		/// </summary>
		public void createRailAttachmentSelectMenuInner() {
			UIScrollView sv = BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView").GetComponent<UIScrollView>();
			NGUITools.SetActive(sv.gameObject, false);
			Transform gridTr = sv.transform.Find("Grid");
			if (gridTr.childCount > 0) {
				GameObject[] destroyObjs = new GameObject[gridTr.childCount];				
				for (int i=0; i<gridTr.childCount; i++) {
					destroyObjs[i] = gridTr.GetChild(i).gameObject;
				}
				for (int i=0; i<destroyObjs.Length; i++) {
					destroyObjs[i].transform.parent = null;
					NGUITools.Destroy(destroyObjs[i]);
				}
			}

			List<string> ids = RailAttachmentDefine.Instance.getUsableAttachementIds(GameController.Instance.railAttachmentTarget.railType, GameController.Instance.railAttachmentTarget.getStartTip().belongPin.level);
			if (ids == null) {
				NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/CloseBtn").gameObject, true);
				return;
			}

			for (int i=0; i<ids.Count; i++) {
				GameObject obj = NGUITools.AddChild(sv.transform.Find("Grid").gameObject, railAttachmentSelectBtnPrefab);
				obj.GetComponent<RailAttachmentSelectButton>().uiscript = this;
				obj.GetComponent<RailAttachmentSelectButton>().id = ids[i];
				obj.GetComponent<RailAttachmentSelectButton>().icon = ids[i];
				obj.GetComponent<RailAttachmentSelectButton>().badge = 0;
				obj.GetComponent<RailAttachmentSelectButton>().setSelected(string.Empty);
			}
			sv.transform.Find("Grid").GetComponent<UIGrid>().Reposition();

			UIWidget w = sv.transform.Find("Draggable").GetComponent<UIWidget>();
			w.width = 740;
			// Same row formula as the train selector: 7 ids give (7 - 1) / 5 + 1 = 2 rows, 224
			// high.
			w.height = 112 * ((ids.Count - 1) / 5 + 1);
			w.transform.localPosition = new Vector3(-370f, 157f, 0);
			w.GetComponent<BoxCollider>().size = new Vector3(w.width, w.height, 0);
			w.GetComponent<BoxCollider>().center = new Vector3(w.width * 0.5f, w.height * -0.5f, 0);

			NGUITools.SetActive(sv.gameObject, true);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/CloseBtn").gameObject, true);
			sv.ResetPosition();
		}
		
		/// <summary>
		/// Creates the attachment, hides the list at once, starts the close tween, returns to RAIL
		/// and plays two sounds together.
		/// </summary>
		public void railAttachmentSelectButton(string id) {
			MyDebug.Log(id);
			GameController.Instance.makeRailAttachment(id);

			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView").gameObject, false);
			hideRailAttachmentSelector();
			GameController.Instance.changeState(GameController.STATE.RAIL);
			SoundManager.Instance.playSE(SoundManager.Instance.se_SightButtonOK);
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cheer);
		}
		
		public void railAttachmentSelectCancelButton() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_Cancel);
			NGUITools.SetActive(BasicPanel.transform.Find(BASE_NAME + "/RailAttachmentSelector/Container/SelectScrollView").gameObject, false);
			hideRailAttachmentSelector();
			GameController.Instance.changeState(GameController.STATE.RAIL);
		}

		/// <summary>
		/// Shows the loading panel with stage lights off and BGM stopped, then decides whether to
		/// show an interstitial. An ad is called when more than 5 games are stored and the last-ad
		/// time is either missing or at least 125 s old; otherwise skipAd chooses the animation
		/// length. MyDebug.loadSkip skips all of it.
		/// </summary>
		public void loadingStart(bool first) {
			if (MyDebug.loadSkip) {
				return;
			}
			SoundManager.Instance.stopBGM();
			NGUITools.SetActive(LoadingPanel, true);
			GameController.Instance.stageLightOnOff(false);
			dispLoadingPanel = true;
			
			//プレイした回数の取得
			int howManyGames = PlayerPrefs.GetInt("prefKeyHowManyGames", 0);
			//プレイ回数が一定数超えたらロード画面でAdを表示する
			if (howManyGames > 5) {
				//前回AD表示した時間
				string lastInterstitialDate = PlayerPrefs.GetString("prefKeyLastInterstitialDate", string.Empty);
				MyDebug.Log("lastInterstitialDate:" + lastInterstitialDate);
				if (lastInterstitialDate == string.Empty) {
					callAd();
				} else {
					DateTime dateTime;
					// If parsing fails, dateTime stays DateTime.MinValue, so the elapsed time is
					// huge and an ad is shown. E.g. a last ad 200 s ago passes the 125 s check,
					// and the count is kept because 200 < 3600.
					DateTime.TryParseExact(lastInterstitialDate, Define.dateFormat, null, DateTimeStyles.None, out dateTime);
					//一定時間経ってたら
					if ((DateTime.UtcNow-dateTime).TotalSeconds >= 125) {
						//1時間放置してたら表示回数クリア
						if ((DateTime.UtcNow-dateTime).TotalSeconds >= 3600f) {
							Define.howManyCallAdmobInterstitial = 0;
						}
						callAd();
					} else {
						skipAd(first);
					}
				}
			} else {
				skipAd(first);
			}
		}

		/// <summary>
		/// Plays the long animation, counts the call and logs an event if the tracker object
		/// exists. It starts an 8 s fallback timeout, stores the current UTC time as the last ad
		/// time, and asks the ads manager to show an interstitial if the manager exists.
		/// </summary>
		void callAd() {
			LoadingObj loadObj = LoadingPanel.transform.GetComponentInChildren<LoadingObj>();
			loadObj.ObjAnimationPlay(true);
			Define.howManyCallAdmobInterstitial++;
			if (GameObject.Find("GAv4") != null) {
				GameObject.Find("GAv4").GetComponent<GoogleAnalyticsV4>().LogEvent("ad", "admob_inter", "admob_inter", 1);
			}
			//普段は長いが、アドモブ配信停止されている時はこちらのタイムアウトが先に起こるようにしておく
			StartCoroutine(WaitTimeOut(8f));
			PlayerPrefs.SetString("prefKeyLastInterstitialDate", DateTime.UtcNow.ToString(Define.dateFormat));
			PlayerPrefs.Save();
			if (GameObject.Find("GoogleMobileAdsManager") != null) {
				GameObject.Find("GoogleMobileAdsManager").GetComponent<GoogleMobileAdsManager>().ShowInterstitial();
			}
		}

		/// <summary>
		/// isLong (the first load) uses the long animation and a 3.1 s wait; otherwise the short
		/// animation and a 1 s wait.
		/// </summary>
		void skipAd(bool isLong) {
			LoadingObj loadObj = LoadingPanel.transform.GetComponentInChildren<LoadingObj>();
			if (isLong) {
				loadObj.ObjAnimationPlay(true);
				StartCoroutine(WaitTimeOut(3.1f));
			} else {
				loadObj.ObjAnimationPlay(false);
				StartCoroutine(WaitTimeOut(1f));
			}
		}

		/// <summary>
		/// After the wait, hides the panel unless an ad has opened; in that case the close or
		/// failure callback hides it.
		/// </summary>
		IEnumerator WaitTimeOut(float waitTime) {
			yield return new WaitForSeconds(waitTime);
			if (!isLoadAdmob) {
				MyDebug.Log("WaitTimeOut");
				hideLoadingPanel();
			}
		}

		/** 
		 * インタースティシャルを開いたときに呼ばれます。 
		 */
		public void AdmobInterstitialOpened () { 
			MyDebug.Log("GameUI AdmobInterstitialOpened");
			// Stops a pending WaitTimeOut from hiding the panel while the ad is on screen.
			isLoadAdmob = true;
		} 
		
		/** 
		 * インタースティシャル情報の取得と表示に失敗した時に呼ばれます。 
		 */
		public void AdmobInterstitialFailed () { 
			MyDebug.Log("GameUI AdmobInterstitialFailed");
			// The hide is only requested here; Update carries it out on the next frame.
			hideLoadingPanel();
		} 
		
		/** 
		 * インタースティシャルが閉じた時に呼ばれます。 
		 */
		public void AdmobInterstitialClosed () { 
			MyDebug.Log("GameUI AdmobInterstitialClosed");
			hideLoadingPanel();
		} 

		void hideLoadingPanel() {
			kickHideLoadingPanel = true;
		}

		/// <summary>
		/// Does nothing unless the panel is showing, so repeated requests are harmless. It restores
		/// the lights, starts the title BGM and clears isLoadAdmob for the next load.
		/// </summary>
		void _hideLoadingPanel() {
			if (!dispLoadingPanel) return;
			LoadingObj loadObj = LoadingPanel.transform.GetComponentInChildren<LoadingObj>();
			loadObj.ObjAnimationPause();
			NGUITools.SetActive(LoadingPanel, false);
			GameController.Instance.stageLightOnOff(true);
			dispLoadingPanel = false;
			SoundManager.Instance.playBGM(SoundManager.Instance.bgm_Title);
			isLoadAdmob = false;
		}

		//報酬Video
		public void actionRewardVideoDialogOpen() {
			// The dialog opens only when an ad is loaded; otherwise the press does nothing and
			// makes no sound.
			if (rewardVideoAdManager.IsLoaded) {
				SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
				NGUITools.SetActive(RewardVideoDialogPanel, true);
			}
		}

		public void actionRewardVideoDialogYes() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			NGUITools.SetActive(RewardVideoDialogPanel, false);
			// BGM is muted before the video plays and unmuted by rewardChecker once the manager
			// reports the video closed. The balloon is hidden because the loaded ad is about to be
			// used.
			SoundManager.Instance.muteBGM();
			// JA_OR_EN equals BASE_NAME, so this is the same balloon that
			// dispHideRewardVideoBalloon toggles.
			NGUITools.SetActive(BasicPanel.transform.Find(JA_OR_EN + "/TrainSelector/Container/RewardBalloon").gameObject, false);
			rewardVideoAdManager.Show();
		}

		public void actionRewardVideoDialogNo() {
			SoundManager.Instance.playSE(SoundManager.Instance.se_common_btn);
			NGUITools.SetActive(RewardVideoDialogPanel, false);
		}

		//吹き出し表示
		public void dispHideRewardVideoBalloon() {
			// Balloon visibility matches the manager's IsLoaded state at the time of the call.
			if (rewardVideoAdManager.IsLoaded) {
				NGUITools.SetActive(BasicPanel.transform.Find(JA_OR_EN + "/TrainSelector/Container/RewardBalloon").gameObject, true);
			} else {
				NGUITools.SetActive(BasicPanel.transform.Find(JA_OR_EN + "/TrainSelector/Container/RewardBalloon").gameObject, false);
			}
		}

		/// <summary>
		/// Every 0.3 s, checks the manager's one-shot flags in priority order and handles at most
		/// one per tick. Loaded or failed refreshes the balloon and clears that flag. Closed
		/// unmutes BGM; if rewarded and a train is still locked, it also clears the reward and
		/// selects a random locked train. It then resets the flags and either shows the balloon or
		/// starts loading the next ad.
		/// </summary>
		void rewardChecker() {
			checkTimer -= Time.deltaTime; //タイマー減算
			if (checkTimer <= 0) {
				if (rewardVideoAdManager.OnLoaded) {
					dispHideRewardVideoBalloon();
					rewardVideoAdManager.OnLoaded = false;
				} else if (rewardVideoAdManager.OnFailed) {
					dispHideRewardVideoBalloon();
					rewardVideoAdManager.OnFailed = false;
				} else if (rewardVideoAdManager.OnClosed) {
					//閉じてたら
					if (rewardVideoAdManager.IsRewarded) {
						//リワード取得できてたら報酬付与
						MyDebug.Log("報酬ありでクローズ");
						if (TrainDefine.Instance.leftLockId()) {
							//表示されていない電車は1種類以上あるので報酬電車取得
							string lockTrainId = TrainDefine.Instance.getRamdomLockId();
							MyDebug.Log("お試し：" + lockTrainId);
							//お試しをロックしたら報酬を消しておく
							rewardVideoAdManager.IsRewarded = false;
							//電車選択
							GameController.Instance.createTrain_selectTrain(lockTrainId);
						}
						//BGMをmute解除
						SoundManager.Instance.unmuteBGM();
					} else {
						//リワード取得できてなかったら
						MyDebug.Log("報酬なしでクローズ");
						//BGMをmute解除
						SoundManager.Instance.unmuteBGM();
					}
					//フラグリセット
					rewardVideoAdManager.ResetFlag();
					//再度ロードしておく
					if (rewardVideoAdManager.IsLoaded) {
						dispHideRewardVideoBalloon();
					} else {
						rewardVideoAdManager.Load();
					}
				}

				//再度、チェック間隔セット
				checkTimer = 0.3f;
			}
		}

		/// <summary>
		/// Selects a random locked train directly, without the video, the reward flags or BGM
		/// muting.
		/// </summary>
		public void testReward() {
			if (TrainDefine.Instance.leftLockId()) {
				//表示されていない電車は1種類以上あるので報酬電車取得
				string lockTrainId = TrainDefine.Instance.getRamdomLockId();
				//電車選択
				GameController.Instance.createTrain_selectTrain(lockTrainId);
			}
		}
	}
}
