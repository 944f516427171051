// The "Tutorial" scene as TutorialController finds it: the same world as the Game scene (floor, walls,
// light, three orbit cameras, builders, parents, SoundManager, "HitTest"), the controller on an object
// named "GameController" (Rail and Pin SendMessage there), and "GameUI" (UIRoot) with TutorialPanel
// (caption, OK, navigation arrow, swipe hint) and BasicPanel/{LANG} holding the guided buttons, the
// train selector with its one scene-placed TrainSelectButton, and the pending-train buttons.
using UnityEngine;
using Valrelio.EduApp32;
using static EduApp32.Host.Kit;
using static EduApp32.Host.Scenes.SceneKit;

namespace EduApp32.Host.Scenes
{
	public static class TutorialScene
	{
		/// <summary>The train the tutorial's selector offers.</summary>
		public const string TutorialTrainId = "Type01";

		public static void Build()
		{
			// ---- world
			Floor();
			Light light = DirectionalLight(null, "Stage/Directional Light");
			Camera[] cams = OrbitCameras();
			PrefabHolder holder = Builders();
			SoundManager sound = Sound();

			TutorialController tc = Obj("GameController").AddComponent<TutorialController>();
			tc.orbitCameras = cams;
			tc.orbitCamera = cams[0];
			tc.stageLight = light;
			tc.trainSelectBtnPrefab = Prefabs.TrainSelectButton;

			// ---- UI
			Camera uiCamera;
			GameObject gameUI = UIRootObject("GameUI", out uiCamera);
			tc.nguiCamera = uiCamera;

			GameObject basic = Obj(gameUI, "BasicPanel");
			tc.BasicPanel = basic;
			foreach (string lang in Langs)
			{
				BuildBasicLang(tc, Off(Obj(basic, lang)), lang);
			}

			GameObject panel = Obj(gameUI, "TutorialPanel");
			Pos(panel, 0f, 0f, -20f);
			tc.TutorialPanel = panel;
			GameObject caption = Obj(panel, "Caption");
			Off(Obj(caption, "Text"));
			Label(caption, "Text/Label", string.Empty, 0f, 40f, 900, 120);
			Off(Button(caption, "Btn", tc, "actionCaptionOk", 380f, -40f).gameObject);
			Off(caption);
			GameObject arrow = Obj(panel, "Arrow");
			GameObject arrowSprite = Sprite(arrow, "Sprite", "arrow", 0f, 0f, 60, 80).gameObject;
			Tween(arrowSprite, new Vector3(0f, 30f, 0f), new Vector3(0f, 0f, 0f), 0.5f, null, null);
			Off(arrow);
			Off(Sprite(panel, "Swipe", "swipe", 0f, 0f, 300, 200).gameObject);
			Off(panel);

			SerializedDefaults(tc.gameObject, gameUI, holder.gameObject, sound.gameObject);
		}

		static void BuildBasicLang(TutorialController tc, GameObject l, string lang)
		{
			string sfx = Suffix(lang);

			GameObject bottom = Widget(l, "Bottom", 0f, -330f, 1334, 90).gameObject;
			// The caption of most steps is placed at this point (showCaption type 0).
			Obj(bottom, "Panel/banner_wrapper").transform.localPosition = new Vector3(0f, 150f, 0f);

			// The cross keys are there (actionStop re-enables them) but the tutorial has no handler for them.
			GameObject cross = Obj(CameraControllers(bottom, tc, sfx), "Cross");
			Pos(cross, 560f, 60f);
			Button(cross, "btn_up", null, null, 0f, 70f, 70, 60);
			Button(cross, "btn_down", null, null, 0f, -70f, 70, 60);
			CameraModeLever(bottom, tc);

			Off(Button(l, "btn_tutorial_cancel", tc, "actionTutorialCancel", -600f, 320f).gameObject);

			// Rail balloon: only "add train" has a handler here.
			GameObject rail = Obj(l, "btn_rail");
			Button(rail, "balloon/btn_trash", null, null, -130f, 140f);
			Button(rail, "balloon/btn_addtrain", tc, "actionAddTrain", 0f, 140f);
			Button(rail, "balloon/btn_addrailparts", null, null, 130f, 140f);
			Off(rail);

			// Train selector with its one preset button (the controller binds it to itself when the tween ends).
			GameObject trainSel = Obj(l, "TrainSelector");
			GameObject c = Obj(trainSel, "Container");
			Tween(c, new Vector3(0f, -600f, -5f), new Vector3(0f, 0f, -5f), 0.3f, tc, "trainSelectorAnimationFinished");
			Off(Button(c, "CloseBtn", tc, "trainSelectCancelButton", 420f, 200f).gameObject);
			GameObject sv = Obj(c, "SelectScrollView");
			sv.AddComponent<UIScrollView>();
			GameObject grid = Obj(sv, "Grid");
			Pos(grid, -296f, 100f, -1f);
			GameObject b = Button(grid, "TrainSelectButton", null, null, 0f, 0f, 140, 100, "train_btn").gameObject;
			TrainSelectButton tsb = b.AddComponent<TrainSelectButton>();
			tsb.id = TutorialTrainId;
			tsb.icon = TutorialTrainId;
			tsb.badge = 0;
			b.GetComponent<UIButton>().onClick.Add(new EventDelegate(tsb, "click"));
			Sprite(b, "Gray", "Train_" + TutorialTrainId, 0f, 0f, 140, 100);
			Sprite(b, "New", "ic_NEW", 50f, 40f, 40, 24);
			Sprite(b, "BadgeCircle", "badge_circle", -50f, 40f, 30, 30);
			Label(b, "BadgeCircle/Badge", "0", 0f, 0f, 30, 30);
			Add<UISprite>(Obj(b, "Red")).spriteName = "select_red";
			b.transform.Find("Red").GetComponent<UISprite>().enabled = false;
			Widget(sv, "Draggable", -370f, 157f, 740, 112);
			Off(sv);
			Off(trainSel);

			AddTrainButtons(l, tc, sfx);
			Off(PlayButtons(l, tc, "changeCameraTarget"));
			Back(l, tc, sfx);
		}
	}
}
