// The "Game" scene as GameController and UIScript find it: the layer-11 floor ("BG", "touchFloor"), the
// walls around it, the stage light, three orbit cameras and the thumbnail camera, "GameController",
// "HitTest", the node/train/sight parents with PrefabHolder and the builder singletons, the SoundManager,
// and "GameUI" (UIRoot + UIScript) with BasicPanel/{LANG} (JA, EN, zh_TW), MenuPanel, LoadingPanel and
// RewardVideoDialogPanel, every button wired to the UIScript handler it serves.
using UnityEngine;
using Valrelio.EduApp32;
using static EduApp32.Host.Kit;
using static EduApp32.Host.Scenes.SceneKit;

namespace EduApp32.Host.Scenes
{
	public static class GameScene
	{
		public static void Build()
		{
			// ---- world
			GameObject touchFloor = Floor();
			Light light = DirectionalLight(null, "Stage/Directional Light");
			Camera[] cams = OrbitCameras();

			GameObject capGO = Obj("CaptureCamera");
			capGO.transform.position = new Vector3(0f, 150f, -90f);
			capGO.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
			Camera capture = capGO.AddComponent<Camera>();
			capture.fieldOfView = 60f;
			RenderTexture captureTexture = new RenderTexture(320, 180, 24);
			Off(capGO);

			PrefabHolder holder = Builders();
			SoundManager sound = Sound();

			// ---- controller (the name matters: Rail and Pin SendMessage to "GameController")
			GameController gc = Obj("GameController").AddComponent<GameController>();
			gc.orbitCameras = cams;
			gc.orbitCamera = cams[0];
			gc.stageLight = light;
			gc.captureTexture = captureTexture;
			gc.captureCamera = capture;
			gc.touchFloor = touchFloor;

			// ---- UI
			Camera uiCamera;
			GameObject gameUI = UIRootObject("GameUI", out uiCamera);
			UIScript ui = gameUI.AddComponent<UIScript>();
			ui.nguiCamera = uiCamera;
			ui.CameraOrbit = cams[0].GetComponent<bl_CameraOrbit1>();
			ui.sightSelectBtnPrefab = Prefabs.SightSelectButton;
			ui.trainSelectBtnPrefab = Prefabs.TrainSelectButton;
			ui.railAttachmentSelectBtnPrefab = Prefabs.RailAttachmentSelectButton;

			GameObject basic = Obj(gameUI, "BasicPanel");
			ui.BasicPanel = basic;
			foreach (string lang in Langs)
			{
				BuildBasicLang(ui, Off(Obj(basic, lang)), lang);
			}

			GameObject menu = Off(Obj(gameUI, "MenuPanel"));
			Pos(menu, 0f, 0f, -20f);
			ui.MenuPanel = menu;
			ui.MenuPanelTweener = Tween(menu, new Vector3(0f, 0f, -20f), new Vector3(0f, 0f, -20f), 0.3f, null, null);
			BuildMenu(ui, menu, captureTexture);

			GameObject reward = Off(Obj(gameUI, "RewardVideoDialogPanel"));
			Pos(reward, 0f, 0f, -30f);
			ui.RewardVideoDialogPanel = reward;
			foreach (string lang in Langs)
			{
				GameObject c = Off(Obj(reward, "Center/" + lang));
				Label(c, "Label", "?", 0f, 80f);
				Button(c, "btn_yes", ui, "actionRewardVideoDialogYes", -120f, -80f);
				Button(c, "btn_no", ui, "actionRewardVideoDialogNo", 120f, -80f);
			}

			GameObject loading = Obj(gameUI, "LoadingPanel");
			Pos(loading, 0f, 0f, -40f);
			ui.LoadingPanel = loading;
			LoadingLetters(loading);

			SerializedDefaults(gc.gameObject, gameUI, holder.gameObject, sound.gameObject);
		}

		static void BuildBasicLang(UIScript ui, GameObject l, string lang)
		{
			string sfx = Suffix(lang);

			// ---- bottom bar
			GameObject bottom = Widget(l, "Bottom", 0f, -330f, 1334, 90).gameObject;
			Button(bottom, "btn_sight", ui, "showSightSelector", -600f, 0f);
			Button(bottom, "btn_rail", ui, "actionNewRail", -480f, 0f);

			CameraModeLever(bottom, ui);

			// Camera controls: zoom (hold), the edit mode's cross keys, the play mode's orbit joystick.
			GameObject cross = Obj(CameraControllers(bottom, ui, sfx), "Cross");
			Pos(cross, 560f, 60f);
			Button(cross, "btn_up", ui, "actionChangeAngleUp", 0f, 70f, 70, 60);
			Button(cross, "btn_down", ui, "actionChangeAngleDown", 0f, -70f, 70, 60);
			Button(cross, "btn_left", ui, "actionChangeAngleLeft", -70f, 0f, 60, 70);
			Button(cross, "btn_right", ui, "actionChangeAngleRight", 70f, 0f, 60, 70);
			Button(cross, "btn_reset", ui, "actionChangeAngleReset", 0f, 0f, 60, 60);

			// The icon of the point ahead is the button; with no point ahead both are hidden.
			GameObject point = Off(Obj(bottom, "btn_point"));
			Off(Button(point, "btn_point_type0_left", ui, "actionNextPointChange", 0f, 0f).gameObject);
			Off(Button(point, "btn_point_type0_right", ui, "actionNextPointChange", 0f, 0f).gameObject);

			// ---- top and side buttons
			Button(l, "btn_menu", ui, "actionMenuOpen", -600f, 320f);
			PlayButtons(l, ui, "actionNextTrain");
			Off(Button(l, "btn_next_train2", ui, "actionNextTrain2", 160f, 140f).gameObject);

			// Selected train: trash, and its start-direction switch.
			GameObject trash = Button(l, "btn_trash", ui, "actionTrash", 0f, 140f).gameObject;
			Button(trash, "btn_train_direct", ui, "actionRechangeTrainDirection", -130f, 0f);
			Off(trash);

			// Selected rail: the balloon above it.
			GameObject rail = Obj(l, "btn_rail");
			Button(rail, "balloon/btn_trash", ui, "actionTrash", -130f, 140f);
			Button(rail, "balloon/btn_addtrain", ui, "actionAddTrain", 0f, 140f);
			Button(rail, "balloon/btn_addrailparts", ui, "actionAddRailAttachment", 130f, 140f);
			Off(rail);

			AddTrainButtons(l, ui, sfx);

			// Scenery piece being placed: its buttons follow it on screen.
			GameObject sight = Obj(l, "sight_btns");
			// Placed in a row below the piece's point, so a tap on the piece itself still reaches the world.
			Button(sight, "ok", ui, "actionSightButtonOK", 0f, -130f);
			Button(sight, "rotate", ui, "actionSightButtonRotate", -120f, -130f);
			Button(sight, "delete", ui, "actionSightButtonDelete", 120f, -130f);
			Set(ui, "sight_buttons_" + sfx, Off(sight));
			Set(ui, "sight_buttons_ok_" + sfx, sight.transform.Find("ok").gameObject);

			// New free-standing rail (ghost): OK, rotate, cancel follow it.
			GameObject special = Obj(l, "add_rail_btns");
			Button(special, "ok", ui, "actionAddSpecialRailButtonOK", 0f, -130f);
			Button(special, "rotate", ui, "actionAddSpecialRailButtonRotate", -120f, -130f);
			Button(special, "cancel", ui, "actionAddSpecialRailButtonCancel", 120f, -130f);
			Set(ui, "add_special_rail_buttons_" + sfx, Off(special));
			Set(ui, "add_special_rail_buttons_ok_" + sfx, special.transform.Find("ok").gameObject);

			Back(l, ui, sfx);

			// ---- the three selectors: their containers slide in and out, and each tween's end calls UIScript
			GameObject sightSel = Obj(l, "SightSelector");
			GameObject sc = Obj(sightSel, "Container");
			// The sight strip lies along the bottom edge (UIScript puts its grid 55.5 above the container).
			Tween(sc, new Vector3(0f, -600f, -5f), new Vector3(0f, -375f, -5f), 0.3f, ui, "sightSelectorAnimationFinished");
			Off(Label(sc, "Caption", lang == "JA" ? "置きたい場所をタップしてね" : lang == "EN" ? "Tap where to place it" : "點擊要放置的地方", 0f, 200f).gameObject);
			Off(Button(sc, "CloseBtn", ui, "actionSightEditExit", 600f, 150f).gameObject);
			GameObject ssv = Obj(sc, "SelectScrollView");
			ssv.AddComponent<UIScrollView>();
			Grid(ssv, "Grid", 112f, 112f, 0);
			Off(ssv);
			Off(sightSel);

			GameObject trainSel = Obj(l, "TrainSelector");
			GameObject tc = Obj(trainSel, "Container");
			Tween(tc, new Vector3(0f, -600f, -5f), new Vector3(0f, 0f, -5f), 0.3f, ui, "trainSelectorAnimationFinished");
			Off(Button(tc, "CloseBtn", ui, "trainSelectCancelButton", 420f, 200f).gameObject);
			Off(Button(tc, "RewardBalloon", ui, "actionRewardVideoDialogOpen", -420f, 200f, 200, 90).gameObject);
			GameObject tsv = Obj(tc, "SelectScrollView");
			tsv.AddComponent<UIScrollView>();
			Pos(Grid(tsv, "Grid", 148f, 112f, 5).gameObject, -296f, 100f, -1f);
			DragArea(tsv);
			Off(tsv);
			Off(trainSel);

			GameObject raSel = Obj(l, "RailAttachmentSelector");
			GameObject rc = Obj(raSel, "Container");
			Tween(rc, new Vector3(0f, -600f, -5f), new Vector3(0f, 0f, -5f), 0.3f, ui, "railAttachmentSelectorAnimationFinished");
			Off(Button(rc, "CloseBtn", ui, "railAttachmentSelectCancelButton", 420f, 200f).gameObject);
			GameObject rsv = Obj(rc, "SelectScrollView");
			rsv.AddComponent<UIScrollView>();
			Pos(Grid(rsv, "Grid", 148f, 112f, 5).gameObject, -296f, 100f, -1f);
			DragArea(rsv);
			Off(rsv);
			Off(raSel);
		}

		/// <summary>
		/// The scroll view's drag area: a widget with a collider that UIScript sizes to the grid. The grid
		/// sits one unit nearer the UI camera, so a press on a button reaches the button.
		/// </summary>
		static void DragArea(GameObject scrollView)
		{
			GameObject d = Widget(scrollView, "Draggable", -370f, 157f, 740, 112).gameObject;
			d.transform.localPosition = new Vector3(-370f, 157f, 5f);
			Box(d, new Vector3(370f, -56f, 0f), new Vector3(740f, 112f, 0f));
		}

		static void BuildMenu(UIScript ui, GameObject menu, RenderTexture captureTexture)
		{
			GameObject first = Obj(menu, "FirstMenu");
			GameObject save = Off(Obj(menu, "SaveMenu"));
			GameObject done = Off(Obj(menu, "SaveDone"));
			GameObject ret = Off(Obj(menu, "ReturnTitleConfirm"));
			foreach (string lang in Langs)
			{
				GameObject f = Off(Obj(first, lang));
				Button(f, "btn_save", ui, "actionMenuSaveOpen", 0f, 180f, 300, 80);
				Button(f, "btn_return_title", ui, "actionMenuReturnTitleConfirmOpen", 0f, 80f, 300, 80);
				Button(f, "btn_camera_reset", ui, "actionMenuCameraReset", 0f, -20f, 300, 80);
				Button(f, "btn_train_reset", ui, "actionMenuTrainReset", 0f, -120f, 300, 80);
				Button(f, "btn_close", ui, "actionMenuClose", 0f, -240f, 300, 80);

				GameObject s = Off(Obj(save, lang));
				// The thumbnail preview shows what the capture camera renders.
				UITexture image = Add<UITexture>(Obj(s, "Image"));
				image.mainTexture = captureTexture;
				image.SetDimensions(320, 180);
				Pos(image.gameObject, 0f, 150f);
				Off(image.gameObject);
				Label(s, "caption", lang == "JA" ? "名前をつけて保存" : lang == "EN" ? "Save as" : "另存新檔", 0f, 30f);
				GameObject input = Button(s, "btn_input", ui, "actionMenuSaveInput", 0f, -40f, 400, 70).gameObject;
				Label(input, "FileName", string.Empty, 0f, 0f);
				Label(s, "FileName2", string.Empty, 0f, -40f);
				Button(s, "toggle_overwrite", ui, "actionToggleOverwrite", 0f, -120f, 300, 60, "btn_save_overwrite_on");
				Button(s, "btn_yes", ui, "actionMenuSaveYes", -130f, -230f);
				Button(s, "btn_no", ui, "actionMenuSaveNo", 130f, -230f);

				GameObject d = Off(Obj(done, lang));
				Label(d, "Label", lang == "JA" ? "保存しました" : lang == "EN" ? "Saved" : "已儲存", 0f, 40f);
				Button(d, "btn_ok", ui, "actionMenuClose", 0f, -100f);

				GameObject r = Off(Obj(ret, lang));
				Label(r, "Label", lang == "JA" ? "タイトルに戻りますか？" : lang == "EN" ? "Return to the title?" : "返回標題畫面嗎？", 0f, 60f);
				Button(r, "btn_yes", ui, "actionHome", -130f, -100f);
				Button(r, "btn_no", ui, "actionMenuClose", 130f, -100f);
			}

			// The attention notice is Japanese only (the code reads Attention/JA/Label).
			GameObject att = Off(Obj(menu, "Attention"));
			Label(att, "JA/Label", "保護者の方へ", 0f, 60f, 600, 200);
			Button(att, "JA/btn_ok", ui, "hideAttention", 0f, -200f);
		}

		/// <summary>LoadingObj and the twelve letters it animates (L O A D I N G N I D A O), each with a spinning child.</summary>
		static void LoadingLetters(GameObject loading)
		{
			GameObject go = Obj(loading, "LoadingObj");
			LoadingObj lo = go.AddComponent<LoadingObj>();
			string[] letters = { "L", "O", "A", "D", "I", "N", "G", "N2", "I2", "D2", "A2", "O2" };
			for (int i = 0; i < letters.Length; i++)
			{
				GameObject letter = Obj(go, "obj" + letters[i]);
				Pos(letter, -330f + 60f * i, 0f);
				GameObject child = Obj(letter, "child" + letters[i]);
				Set(lo, "obj" + letters[i], letter);
				Set(lo, "child" + letters[i], child);
			}
		}
	}
}
