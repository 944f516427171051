// Small helpers the scene builders share: objects by path, NGUI widgets and buttons wired to their
// handlers, the UI root with its camera, the controls both play scenes' UIs have, and the 3-D pieces every
// play scene has (floor, light, orbit cameras, builders). Components and fields by name: Kit.
using UnityEngine;
using Valrelio.EduApp32;
using static EduApp32.Host.Kit;

namespace EduApp32.Host.Scenes
{
	public static class SceneKit
	{
		/// <summary>UI roots sit far from the 3-D world, so no world ray meets a widget collider.</summary>
		public static readonly Vector3 UIRootPosition = new Vector3(10000f, 0f, 0f);
		public const int ManualHeight = 750;

		/// <summary>The three UI languages the scripts read.</summary>
		public static readonly string[] Langs = { "JA", "EN", "zh_TW" };

		// ---------------------------------------------------------------- objects and fields

		/// <summary>
		/// The object at "a/b/c" below root (scene root when null), created where missing, with
		/// local position 0, rotation identity and scale 1; children take the parent's layer.
		/// </summary>
		public static GameObject Obj(GameObject root, string path)
		{
			GameObject cur = root;
			foreach (string part in path.Split('/'))
			{
				GameObject next = null;
				if (cur != null)
				{
					Transform t = cur.transform.Find(part);
					if (t != null)
					{
						next = t.gameObject;
					}
				}
				if (next == null)
				{
					next = new GameObject(part);
					if (cur != null)
					{
						next.transform.parent = cur.transform;
						next.layer = cur.layer;
					}
					next.transform.localPosition = Vector3.zero;
					next.transform.localRotation = Quaternion.identity;
					next.transform.localScale = Vector3.one;
				}
				cur = next;
			}
			return cur;
		}

		public static GameObject Obj(string path)
		{
			return Obj(null, path);
		}

		public static void Pos(GameObject go, float x, float y, float z = 0f)
		{
			go.transform.localPosition = new Vector3(x, y, z);
		}

		public static GameObject Off(GameObject go)
		{
			go.SetActive(false);
			return go;
		}

		// ---------------------------------------------------------------- NGUI widgets

		/// <summary>A widget of kind T at path, placed at (x, y) with that size.</summary>
		static T Widget<T>(GameObject parent, string path, float x, float y, int w, int h) where T : UIWidget
		{
			GameObject go = Obj(parent, path);
			Pos(go, x, y);
			T widget = Add<T>(go);
			widget.width = w;
			widget.height = h;
			return widget;
		}

		public static UIWidget Widget(GameObject parent, string path, float x = 0f, float y = 0f, int w = 100, int h = 100)
		{
			return Widget<UIWidget>(parent, path, x, y, w, h);
		}

		public static UISprite Sprite(GameObject parent, string path, string spriteName, float x = 0f, float y = 0f, int w = 100, int h = 100)
		{
			UISprite s = Widget<UISprite>(parent, path, x, y, w, h);
			s.spriteName = spriteName;
			return s;
		}

		public static UILabel Label(GameObject parent, string path, string text, float x = 0f, float y = 0f, int w = 300, int h = 40)
		{
			UILabel l = Widget<UILabel>(parent, path, x, y, w, h);
			l.text = text;
			return l;
		}

		/// <summary>A sprite (named sprite, else after its object) with a collider its size, so UICamera can hit it.</summary>
		static UISprite Pressable(GameObject parent, string path, string sprite, float x, float y, int w, int h)
		{
			UISprite s = Widget<UISprite>(parent, path, x, y, w, h);
			s.spriteName = sprite ?? s.gameObject.name;
			Box(s.gameObject, Vector3.zero, new Vector3(w, h, 1f));
			return s;
		}

		/// <summary>
		/// A button: sprite, collider the size of the widget (so UICamera can hit it) and UIButton whose
		/// onClick calls target.method, as the scene's inspector wires it. target null: no handler.
		/// </summary>
		public static UIButton Button(GameObject parent, string path, MonoBehaviour target, string method, float x, float y, int w = 110, int h = 80, string sprite = null)
		{
			UISprite s = Pressable(parent, path, sprite, x, y, w, h);
			UIButton b = Add<UIButton>(s.gameObject);
			b.normalSprite = s.spriteName;
			if (target != null && method != null)
			{
				b.onClick.Add(new EventDelegate(target, method));
			}
			return b;
		}

		/// <summary>A hold-type control: press and release call the two handlers (NGUI's UIEventTrigger).</summary>
		public static UIEventTrigger Hold(GameObject parent, string path, MonoBehaviour target, string pressMethod, string releaseMethod, float x, float y, int w = 90, int h = 90)
		{
			UIEventTrigger t = Add<UIEventTrigger>(Pressable(parent, path, null, x, y, w, h).gameObject);
			t.onPress.Add(new EventDelegate(target, pressMethod));
			t.onRelease.Add(new EventDelegate(target, releaseMethod));
			return t;
		}

		/// <summary>A TweenPosition from/to (local pixels) whose onFinished calls target.method (none when null).</summary>
		public static TweenPosition Tween(GameObject go, Vector3 from, Vector3 to, float duration, MonoBehaviour target, string method)
		{
			TweenPosition tw = Add<TweenPosition>(go);
			tw.from = from;
			tw.to = to;
			tw.duration = duration;
			go.transform.localPosition = from;
			if (target != null && method != null)
			{
				tw.onFinished.Add(new EventDelegate(target, method));
			}
			return tw;
		}

		public static UIGrid Grid(GameObject parent, string path, float cellWidth, float cellHeight, int maxPerLine)
		{
			GameObject go = Obj(parent, path);
			UIGrid g = Add<UIGrid>(go);
			g.cellWidth = cellWidth;
			g.cellHeight = cellHeight;
			g.maxPerLine = maxPerLine;
			return g;
		}

		// ---------------------------------------------------------------- the controls both play scenes' UIs have

		/// <summary>
		/// The zoom buttons (hold) of the bottom bar's CameraController (edit mode) and of CameraController2 (play
		/// mode, hidden) with its orbit joystick, target's joyStickOrbit_{sfx}; returns CameraController.
		/// </summary>
		public static GameObject CameraControllers(GameObject bottom, MonoBehaviour target, string sfx)
		{
			GameObject cc = Obj(bottom, "CameraController");
			Hold(cc, "btn_zoomin", target, "pressZoomIn", "releaseZoomIn", 300f, 0f);
			Hold(cc, "btn_zoomout", target, "pressZoomOut", "releaseZoomOut", 400f, 0f);
			GameObject cc2 = Off(Obj(bottom, "CameraController2"));
			Hold(cc2, "btn_zoomin", target, "pressZoomIn", "releaseZoomIn", 300f, 0f);
			Hold(cc2, "btn_zoomout", target, "pressZoomOut", "releaseZoomOut", 400f, 0f);
			GameObject joy = Hold(cc2, "orbitCon", target, "pressJoystickOrbit", "releaseJoystickOrbit", 540f, 40f, 120, 120).gameObject;
			Obj(joy, "Joystick");
			Set(target, "joyStickOrbit_" + sfx, joy);
			return cc;
		}

		/// <summary>The play camera's mode lever (hidden until play).</summary>
		public static void CameraModeLever(GameObject bottom, MonoBehaviour target)
		{
			GameObject mode = Button(bottom, "CameraMode", target, "actionCameraMode", -420f, 0f, 260, 80).gameObject;
			Tween(Obj(mode, "AM/Lever"), new Vector3(-40f, 0f, 0f), new Vector3(40f, 0f, 0f), 0.1f, null, null);
			Label(mode, "Label", string.Empty, 0f, 50f);
			Off(mode);
		}

		/// <summary>The pending train's buttons (hidden), target's add_train_buttons_{sfx}.</summary>
		public static void AddTrainButtons(GameObject l, MonoBehaviour target, string sfx)
		{
			GameObject addTrain = Obj(l, "add_train_btns");
			Pos(addTrain, 0f, -220f);
			Button(addTrain, "minus", target, "trainSelectMinusButton", -240f, 0f);
			Button(addTrain, "plus", target, "trainSelectPlusButton", -120f, 0f);
			Button(addTrain, "direction", target, "trainSelectChangeDirectionButton", 0f, 0f);
			Button(addTrain, "ok", target, "trainSelectOKButton", 120f, 0f);
			Button(addTrain, "cancel", target, "trainSelectCancelButton", 240f, 0f);
			Set(target, "add_train_buttons_" + sfx, Off(addTrain));
		}

		/// <summary>
		/// Play, stop and the drive-camera buttons at the top right, and "next train" running nextTrainMethod
		/// (all but play hidden); returns btn_play.
		/// </summary>
		public static GameObject PlayButtons(GameObject l, MonoBehaviour target, string nextTrainMethod)
		{
			GameObject play = Button(l, "btn_play", target, "actionPlay", 600f, 320f).gameObject;
			Off(Button(l, "btn_stop", target, "actionStop", 600f, 320f).gameObject);
			Off(Button(l, "btn_drive", target, "actionTrainPlayModeDrive", 600f, 210f).gameObject);
			Off(Button(l, "btn_drive_cancel", target, "actionTrainPlayModeDrive", 600f, 320f).gameObject);
			Off(Button(l, "btn_next_train", target, nextTrainMethod, 600f, 100f).gameObject);
			return play;
		}

		/// <summary>The dim background behind the selectors (hidden), target's Back_{sfx}.</summary>
		public static void Back(GameObject l, MonoBehaviour target, string sfx)
		{
			Set(target, "Back_" + sfx, Off(Widget(l, "Back", 0f, 0f, 1334, 750).gameObject));
		}

		// ---------------------------------------------------------------- roots, cameras, world

		/// <summary>
		/// The NGUI root: UIRoot (manualHeight 750), scaled so one unit is one pixel of a 750-high
		/// screen, and a child "Camera" (orthographic, size 1) with UICamera, all on the UI layer.
		/// </summary>
		public static GameObject UIRootObject(string name, out Camera uiCamera)
		{
			GameObject root = new GameObject(name);
			root.layer = Prefabs.UILayer;
			root.transform.position = UIRootPosition;
			root.transform.localScale = Vector3.one * (2f / ManualHeight);
			UIRoot r = root.AddComponent<UIRoot>();
			r.manualHeight = ManualHeight;

			GameObject camGO = Obj(root, "Camera");
			Pos(camGO, 0f, 0f, -500f);
			uiCamera = camGO.AddComponent<Camera>();
			uiCamera.orthographicSize = 1f;
			uiCamera.orthographic = true;
			uiCamera.nearClipPlane = -10f;
			camGO.AddComponent<UICamera>();
			return root;
		}

		public static Light DirectionalLight(GameObject parent, string path)
		{
			GameObject go = Obj(parent, path);
			go.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
			Light light = go.AddComponent<Light>();
			light.shadows = LightShadows.None;
			return light;
		}

		/// <summary>
		/// The floor on layer 11: "BG" covering Define.FLOOR_SIZE (250 x 250) centred on the origin, its
		/// top just below y = 0 so nothing standing on the ground touches it, and a wide "touchFloor"
		/// plane (object at y = -2, top at 0; GameController moves it up to a stacked piece's height),
		/// which it returns.
		/// </summary>
		public static GameObject Floor()
		{
			GameObject bg = Obj("BG");
			bg.layer = Prefabs.FloorLayer;
			Box(bg, new Vector3(0f, -0.1f, 0f), new Vector3(Define.FLOOR_SIZE_X, 0.1f, Define.FLOOR_SIZE_Z));

			GameObject touchFloor = Obj("touchFloor");
			touchFloor.layer = Prefabs.FloorLayer;
			touchFloor.transform.position = new Vector3(0f, -2f, 0f);
			// Its top 2 above the object (y = 0 at rest): raised to a piece's height - 2, drags
			// of a stacked piece (OnDrag -> SightMove keeps the hit's y) stay at its level.
			Box(touchFloor, new Vector3(0f, 1.95f, 0f), new Vector3(1000f, 0.1f, 1000f));

			// Walls just outside the floor: rail tips and the new-rail ghost refuse to reach them.
			GameObject walls = Obj("Walls");
			float half = Define.FLOOR_SIZE_X * 0.5f;
			Wall(walls, new Vector3(half + 1.5f, 2f, 0f), new Vector3(2f, 8f, Define.FLOOR_SIZE_Z + 6f));
			Wall(walls, new Vector3(-half - 1.5f, 2f, 0f), new Vector3(2f, 8f, Define.FLOOR_SIZE_Z + 6f));
			Wall(walls, new Vector3(0f, 2f, half + 1.5f), new Vector3(Define.FLOOR_SIZE_X + 6f, 8f, 2f));
			Wall(walls, new Vector3(0f, 2f, -half - 1.5f), new Vector3(Define.FLOOR_SIZE_X + 6f, 8f, 2f));
			return touchFloor;
		}

		static void Wall(GameObject parent, Vector3 pos, Vector3 size)
		{
			GameObject w = new GameObject("WallCollider");
			w.layer = Prefabs.WallLayer;
			w.transform.parent = parent.transform;
			w.transform.position = pos;
			Box(w, Vector3.zero, size, true);
		}

		/// <summary>
		/// The three orbit cameras of the play scenes, sharing one Target at the origin: 0 edit (rail),
		/// 1 play, 2 drive (orbit off: GameController parents it under the lead wagon).
		/// </summary>
		public static Camera[] OrbitCameras()
		{
			GameObject target = Obj("OrbitTarget");
			string[] names = { "Main Camera", "PlayCamera", "DriveCamera" };
			Camera[] cams = new Camera[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject go = Obj(names[i]);
				go.transform.position = new Vector3(0f, 94f, -34f);
				go.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
				Camera cam = go.AddComponent<Camera>();
				cam.fieldOfView = 60f;
				if (i == 0)
				{
					go.tag = "MainCamera";
				}
				bl_CameraOrbit1 orbit = go.AddComponent<bl_CameraOrbit1>();
				orbit.Target = target.transform;
				orbit.MovementType = CameraMovementType.Normal;
				orbit.DistanceClamp = new Vector2(5f, 220f);
				orbit.YLimitClamp = new Vector2(5f, 90f);
				orbit.initialHorizontal = 0f;
				orbit.initialVirtical = i == 1 ? 30f : 70f;
				orbit.initialDistance = 100f;
				orbit.isOrbitOn = i != 2;
				cams[i] = cam;
			}
			return cams;
		}

		/// <summary>"Nodes", "HitTest", "Trains", "Sights" and the "Builders" object with PrefabHolder and every builder singleton.</summary>
		public static PrefabHolder Builders()
		{
			GameObject nodes = Obj("Nodes");
			GameObject hitTest = Obj("HitTest");
			GameObject trains = Obj("Trains");
			GameObject sights = Obj("Sights");

			GameObject b = Obj("Builders");
			PrefabHolder holder = b.AddComponent<PrefabHolder>();
			Prefabs.FillPrefabHolder(holder);
			holder.nodeParent = nodes;
			holder.hitTest = hitTest;
			holder.trainParent = trains;
			holder.sightParent = sights;
			b.AddComponent<RailBuilder>();
			b.AddComponent<PinBuilder>();
			b.AddComponent<TrainBuilder>();
			b.AddComponent<IndependentSightBuilder>();
			b.AddComponent<ArrowsBuilder>();
			b.AddComponent<RailBuilderForRailHitTest>();
			return holder;
		}

		/// <summary>"SoundManager" with its BGM AudioSource and every clip field filled.</summary>
		public static SoundManager Sound()
		{
			GameObject go = Obj("SoundManager");
			go.AddComponent<AudioSource>();
			SoundManager s = go.AddComponent<SoundManager>();
			Prefabs.FillSoundManager(s);
			return s;
		}

		/// <summary>
		/// Unity gives a scene component's serialized List/array/string fields empty values, never null:
		/// after a scene is built, every root's game components get those defaults where still unset.
		/// </summary>
		public static void SerializedDefaults(params GameObject[] roots)
		{
			foreach (GameObject go in roots)
			{
				Prefabs.Serialized(go);
			}
		}

		/// <summary>Field-name suffix for a language child: ja, en, zh_TW.</summary>
		public static string Suffix(string lang)
		{
			return lang == "JA" ? "ja" : lang == "EN" ? "en" : "zh_TW";
		}
	}
}
