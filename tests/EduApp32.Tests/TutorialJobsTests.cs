using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The guided tutorial and the sound settings, run as a player runs them
	/// through the host: start at the title, click, tap, press keys and wait. Each test has its own
	/// data folder. The scenario's steps are recorded frame by frame, so each test can check the
	/// order in which the game moved through them.
	/// </summary>
	public class TutorialJobsTests : TestHost
	{
		const string Ok_ = "GameUI/TutorialPanel/Caption/Btn";
		const string Top = "MyUI/BasicPanel/Common/EN/Top/";
		const string LastPin = "Nodes/Pin[11]/Pin/Ball";
		const string FirstRail = "Nodes/Rail[1]/AxisOfRotation/S0/RailDispHitArea";
		const string Left = "HitTest/Arrows/ForwardLeft/Rotate/Offset/Model/forward_left";

		readonly List<int> steps = new List<int>();

		static TutorialController Tc { get { return TutorialController.Instance; } }
		static int Step { get { return (int)Kit.Get(Tc, "senario_id"); } }
		static bl_CameraOrbit1 Orbit { get { return Tc.bl_CameraOrbit1; } }
		static float Distance(bl_CameraOrbit1 o) { return (float)Kit.Get(o, "distance"); }
		static int Count<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>().Length; }
		string Caption { get { return Label("GameUI/TutorialPanel/Caption/Text/Label"); } }
		static string Howto(int n) { return ((Dictionary<string, string>)Kit.Get(Tc, "csvDatas"))["HOWTO" + n.ToString("000")]; }

		void Record()
		{
			if (EngineHost.SceneName == "Tutorial" && Tc != null && Step != 0 && (steps.Count == 0 || steps[steps.Count - 1] != Step))
			{
				steps.Add(Step);
			}
		}

		/// <summary>A host command, then the game runs on, recording each step (TestHost.Do records none).</summary>
		new string Do(string command, float wait = 0f)
		{
			string output = host.Do(command);
			Record();
			Run(wait);
			return output;
		}

		/// <summary>Runs the game frame by frame, recording each step the scenario enters.</summary>
		void Run(float seconds)
		{
			for (float t = 0f; t < seconds - 0.001f; t += EngineHost.FrameTime)
			{
				EngineHost.Step();
				Record();
			}
		}

		void Ok()
		{
			Assert.True(Shown(Ok_), "OK is not offered at step " + Step);
			Do("click " + Ok_, 1.5f);
		}

		/// <summary>A first run: Start at the title opens the tutorial.</summary>
		void Open()
		{
			Start(tutorialSeen: false);
			Do("click " + Center + "btn_start", 1f);
			Assert.Equal("Tutorial", EngineHost.SceneName);
		}

		/// <summary>From a first run to step 2060: the two guided left curves close the loop.</summary>
		void CloseLoop()
		{
			Open();
			Ok();
			Ok();
			Do("tap " + LastPin, 1.5f);
			Do("tap " + Left, 1.5f);
			Ok();
			Do("tap " + Left, 1.5f);
			Assert.Equal(2060, Step);
		}

		/// <summary>From a first run to step 3070: the preset train is placed on the first rail.</summary>
		void PlaceTrain()
		{
			CloseLoop();
			Ok();
			Ok();
			Do("tap " + FirstRail, 1.5f);
			Do("click " + UI + "btn_rail/balloon/btn_addtrain", 1.5f);
			Do("click " + UI + "TrainSelector/Container/SelectScrollView/Grid/TrainSelectButton", 1.5f);
			Ok();
			Do("click " + UI + "add_train_btns/ok", 1.5f);
			Assert.Equal(3070, Step);
		}

		[Theory]
		[InlineData(SystemLanguage.English, "EN", "Welcome!")]
		[InlineData(SystemLanguage.Japanese, "JA", "ようこそ")]
		[InlineData(SystemLanguage.ChineseTraditional, "zh_TW", "歡迎")]
		public void TutorialOpensOnItsTemplateWithTheFirstCaptionOfTheSystemLanguage(SystemLanguage language, string tree, string welcome)
		{
			Start(tutorialSeen: false, language: language);
			Do("click MyUI/BasicPanel/Common/" + tree + "/Center/Mobile/btn_start", 1f);
			Assert.Equal("Tutorial", EngineHost.SceneName);
			Assert.Equal(10, Count<Rail>());
			Assert.Equal(11, Count<Pin>());
			// The camera looks at the template's last pin, the open end the player will build from.
			Vector3 end = ((Pin)Kit.Get(Tc, "last_pin")).transform.position;
			Assert.True(Vector3.Distance(new Vector3(-10f, 0f, 10f), end) < 0.01f, "last pin " + end);
			Assert.Equal(end, Orbit.Target.position);
			Assert.Equal(1010, Step);
			Assert.StartsWith(welcome, Caption);
			Assert.Equal(Howto(1), Caption);
			Assert.Contains("\n", Caption);
			Assert.True(Shown(Ok_));
			foreach (string other in new[] { "EN", "JA", "zh_TW" })
			{
				Assert.Equal(other == tree, host.Find("GameUI/BasicPanel/" + other).activeSelf);
			}
			Assert.Same(SoundManager.Instance.bgm_Title, Bgm.clip);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void OkMovesTheOpeningStepsAndStep2010StoresTheFirstTutorialFlag()
		{
			Open();
			Ok();
			Assert.Equal(Howto(2), Caption);
			Assert.Equal(0, PlayerPrefs.GetInt("prefKeyFirstTutorial", 0));
			Ok();
			Assert.Equal(new[] { 1010, 1020, 2010 }, steps);
			Assert.Equal(1, PlayerPrefs.GetInt("prefKeyFirstTutorial", 0));
			Assert.Equal(Howto(3), Caption);
			Assert.False(Shown(Ok_));
			Assert.True(Shown("GameUI/TutorialPanel/Arrow"));
			Assert.Same(Kit.Get(Tc, "last_pin"), Kit.Get(Tc, "senarioTargetPin"));

			// A step without OK is not moved on by it: this one waits for the pin.
			Tc.actionCaptionOk();
			Run(1f);
			Assert.Equal(2010, Step);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void GuidedRailAcceptsOnlyTheTargetPinThenTwoLeftCurves()
		{
			Open();
			Ok();
			// Before step 2010 no pin is the target: a tap on the end pin does nothing.
			Do("tap " + LastPin, 1f);
			Assert.Equal(1020, Step);
			Ok();
			Do("tap Nodes/Pin[1]/Pin/Ball", 1f);
			Do("tap " + FirstRail, 1f);
			Assert.Equal(2010, Step);
			Assert.Equal(0, Count<Arrows>());

			Do("tap " + LastPin, 1.5f);
			Assert.Equal(2030, Step);
			Assert.Equal(1, Count<Arrows>());
			Assert.Equal(Howto(4), Caption);
			Assert.True(Shown("GameUI/TutorialPanel/Arrow"));
			Assert.Null(Kit.Get(Tc, "senarioTargetPin"));

			Do("tap " + Left, 1.5f);
			Assert.Equal(11, Count<Rail>());
			Pin created = (Pin)Kit.Get(Tc, "created_pin");
			Assert.Single(created.tips);
			Assert.Equal(Howto(5), Caption);
			Ok();
			// Step 2050 selects the new end pin, so its arrows are up for the second curve.
			Assert.Equal(1, Count<Arrows>());
			Assert.Equal(Howto(6), Caption);
			Do("tap " + Left, 1.5f);
			Assert.Equal(12, Count<Rail>());
			Assert.Equal(2, created.tips.Count);
			// The second curve ends on the first rail's start pin: the track is a closed loop.
			Assert.Equal(12, Count<Pin>());
			Assert.All(UnityEngine.Object.FindObjectsOfType<Pin>(), p => Assert.Equal(2, p.tips.Count));
			Assert.Equal(0, Count<Arrows>());
			Assert.Equal(2, (int)Kit.Get(Tc, "senarioArrowCount"));
			Assert.Equal(new[] { 1010, 1020, 2010, 2030, 2040, 2050, 2060 }, steps);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void StraightArrowStillBuildsInTheGuidedStepButDoesNotMoveTheScenario()
		{
			Open();
			Ok();
			Ok();
			Do("tap " + LastPin, 1.5f);
			Do("tap HitTest/Arrows/Forward/Rotate/Offset/Model/forward", 1.5f);
			Assert.Equal(11, Count<Rail>());
			Assert.Equal(0, Count<Arrows>());
			Assert.Equal(2030, Step);
			Assert.Equal(0, (int)Kit.Get(Tc, "senarioArrowCount"));
			// The target pin was used up: tapping it again does not bring the arrows back.
			Do("tap " + LastPin, 1f);
			Assert.Equal(0, Count<Arrows>());
			Assert.Equal(2030, Step);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void GuidedTrainGoesOnTheBlinkingFirstRailFromThePresetButtonAndIsSetUp()
		{
			CloseLoop();
			Ok();
			Rail first = (Rail)Kit.Get(Tc, "first_rail");
			// Before step 3020 the first rail is not the target: a tap on it is ignored.
			Do("tap " + FirstRail, 1f);
			Assert.Equal(3010, Step);
			Ok();
			Assert.Equal(Rail.LIGHT_STATE.BLINK, Kit.Get(first, "lightState"));
			Do("tap Nodes/Rail[3]/AxisOfRotation/C0_L/RailDispHitArea", 1f);
			Assert.Equal(3020, Step);

			Do("tap " + FirstRail, 1.5f);
			Assert.Equal(3030, Step);
			Assert.True(Shown(UI + "btn_rail"));
			Assert.True(host.Find(UI + "btn_rail/balloon/btn_addtrain").GetComponent<UIButton>().isEnabled);
			Assert.False(host.Find(UI + "btn_rail/balloon/btn_trash").GetComponent<UIButton>().isEnabled);
			Assert.False(host.Find(UI + "btn_rail/balloon/btn_addrailparts").GetComponent<UIButton>().isEnabled);

			Do("click " + UI + "btn_rail/balloon/btn_addtrain", 1.5f);
			Assert.Equal(TutorialController.STATE.ADD_TRAIN, Tc.state);
			GameObject preset = host.Find(UI + "TrainSelector/Container/SelectScrollView/Grid/TrainSelectButton");
			Assert.True(preset.activeInHierarchy);
			Assert.Same(Tc, preset.GetComponent<TrainSelectButton>().uiscript);

			Do("click " + UI + "TrainSelector/Container/SelectScrollView/Grid/TrainSelectButton", 1.5f);
			Train train = UnityEngine.Object.FindObjectOfType<Train>();
			Assert.Equal(2, train.wagons.Count);
			Assert.True(Shown(UI + "add_train_btns"));
			Assert.Contains("disabled", Do("click " + UI + "add_train_btns/ok"));
			Do("click " + UI + "add_train_btns/plus", 1f);
			Assert.Equal(3, train.wagons.Count);
			Do("click " + UI + "add_train_btns/minus", 1f);
			Assert.Equal(2, train.wagons.Count);
			Do("click " + UI + "add_train_btns/direction", 1f);
			Assert.False(train.runAtStart);
			Do("click " + UI + "add_train_btns/direction", 1f);
			Assert.True(train.runAtStart);
			Assert.Equal(-1, train.Direction);

			Ok();
			Assert.True(host.Find(UI + "add_train_btns/ok").GetComponent<UIButton>().isEnabled);
			Do("click " + UI + "add_train_btns/ok", 1.5f);
			Assert.Equal(TutorialController.STATE.RAIL, Tc.state);
			Assert.False(Shown(UI + "add_train_btns"));
			Assert.Equal(1, Count<Train>());
			Assert.Equal(Howto(14), Caption);
			Assert.Equal(new[] { 2060, 3010, 3020, 3030, 3040, 3050, 3060, 3070 }, steps.SkipWhile(s => s != 2060));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void GuidedPlayDrivesAndStopsThenTheLastOkReturnsToATitleThatSkipsTheTutorial()
		{
			PlaceTrain();
			Ok();
			Do("click " + UI + "btn_play", 3.5f);
			Assert.Equal(TutorialController.STATE.TRAIN_PLAY, Tc.state);
			Assert.True(Tc.orbitCameras[1].gameObject.activeSelf);
			Assert.NotEqual("STOP", Kit.Get(UnityEngine.Object.FindObjectOfType<Train>(), "driveState").ToString());
			Assert.Equal(Howto(16), Caption);
			// The follow-camera label is set in Japanese whatever the language.
			Assert.Equal("電車追従:ON", Label(UI + "Bottom/CameraMode/Label"));
			// The caption asks to turn the view with the stick: held to the right, the view turns.
			float h = Orbit.Horizontal;
			Do("press " + UI + "Bottom/CameraController2/orbitCon");
			Input.mousePosition += new Vector3(60f, 0f, 0f);
			Run(0.5f);
			Do("release");
			Assert.True(Orbit.Horizontal < h - 5f, "horizontal " + h + " -> " + Orbit.Horizontal);
			Run(10f);
			Assert.Equal(4030, Step);

			Do("click " + UI + "btn_drive", 2.5f);
			Assert.True(Tc.isTrainPlayDrive);
			Assert.Same(Tc.orbitCameras[2], Tc.orbitCamera);
			Assert.Equal("AxisOfRotation", Tc.orbitCamera.transform.parent.name);
			Assert.NotNull(Tc.orbitCamera.transform.parent.parent.GetComponent<Wagon>());
			// Swiping looks around from the driver's seat; let go, the view eases back.
			Quaternion ahead = Tc.orbitCamera.transform.localRotation;
			Do("press 667 375");
			Do("move 967 375");
			Assert.True(Quaternion.Angle(ahead, Tc.orbitCamera.transform.localRotation) > 30f);
			Do("release", 1f);
			Assert.True(Quaternion.Angle(ahead, Tc.orbitCamera.transform.localRotation) < 1f);
			Run(6f);
			Assert.Equal(4050, Step);
			Do("click " + UI + "btn_drive_cancel", 1f);
			Assert.False(Tc.isTrainPlayDrive);
			Assert.Null(Tc.orbitCameras[2].transform.parent);
			Assert.Same(Tc.orbitCameras[1], Tc.orbitCamera);

			Do("click " + UI + "btn_stop", 1.5f);
			Assert.Equal(TutorialController.STATE.RAIL, Tc.state);
			Assert.False((bool)Kit.Get(UnityEngine.Object.FindObjectOfType<Train>(), "canPlay"));
			Assert.Equal(Howto(21), Caption);
			Ok();
			Assert.Equal(new[] { 3070, 4010, 4020, 4030, 4040, 4050, 4060, 5010, 5020 }, steps.SkipWhile(s => s != 3070));
			Assert.Equal("Title", EngineHost.SceneName);
			Assert.True(Shown(Top + "btn_tutorial"));
			Do("click " + Center + "btn_start", 1.5f);
			Assert.Equal("Title", EngineHost.SceneName);
			Assert.True(Shown("MyUI/SelectPanel/Container_Selector/Menu_Template"));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TutorialCameraZoomsByButtonAndPinchButAFloorDragDoesNotPan()
		{
			Open();
			bl_CameraOrbit1 orbit = Orbit;
			float d = Distance(orbit);
			int se = Se.oneShotCount;
			Do("hold " + UI + "Bottom/CameraController/btn_zoomin 1");
			Assert.InRange(d - Distance(orbit), 45f, 60f);
			// The zoom click repeats once per clip length (1 s here), not every frame.
			Assert.InRange(Se.oneShotCount - se, 1, 2);
			Assert.Same(SoundManager.Instance.se_btn_zoomin, Se.lastOneShot);
			d = Distance(orbit);
			Do("hold " + UI + "Bottom/CameraController/btn_zoomout 0.5");
			Assert.True(Distance(orbit) > d + 20f);

			Vector3 target = orbit.Target.position;
			Do("press 300 300");
			Do("move 500 400");
			Do("move 800 500");
			d = Distance(orbit);
			// A second finger turns the press into a pinch: spreading the fingers zooms in.
			Assert.StartsWith("pinched", Do("pinch 567 375 -20 0 767 375 20 0"));
			Do("release", 1f);
			Assert.Equal(d - 40f * orbit.PINCH_ZOOM_SPEED, Distance(orbit), 3);
			Assert.Equal(target, orbit.Target.position);
			Assert.Equal(TutorialController.CAMERA_STATE.AUTO, Tc.cameraState);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TutorialIsLeftByCancelOnlyOnceSeenByTheBackKeyAndByHome()
		{
			Open();
			Assert.False(Shown(UI + "btn_tutorial_cancel"));
			Ok();
			Ok();
			// Only U is the back key off Android.
			Do("key Escape", 0.5f);
			Assert.Equal("Tutorial", EngineHost.SceneName);
			Do("key U", 0.1f);
			Assert.Equal("Tutorial", EngineHost.SceneName);
			Run(0.2f);
			Assert.Equal("Title", EngineHost.SceneName);

			// Seen before: the title's tutorial button opens it with the cancel button, until step 2010.
			Do("click " + Top + "btn_tutorial", 1f);
			Assert.True(Shown(UI + "btn_tutorial_cancel"));
			Do("click " + UI + "btn_tutorial_cancel");
			Assert.Equal("Tutorial", EngineHost.SceneName);
			Run(0.2f);
			Assert.Equal("Title", EngineHost.SceneName);
			Do("click " + Top + "btn_tutorial", 1f);
			Ok();
			Ok();
			Assert.False(Shown(UI + "btn_tutorial_cancel"));

			// Home (no button of the scene is wired to it) goes at once.
			GameObject.Find("GameController").GetComponent<TutorialController>().actionHome();
			EngineHost.Step();
			Assert.Equal("Title", EngineHost.SceneName);
			Assert.Equal(0, host.Errors);
		}

		/// <summary>Title (tutorial seen) → layout list → template_default with one train placed on its middle rail.</summary>
		Train GameWithTrain()
		{
			OpenTemplate(3f);
			Do("tap Nodes/Rail[2]/AxisOfRotation/S0/RailDispHitArea", 1f);
			Do("click " + UI + "btn_rail/balloon/btn_addtrain", 1f);
			Do("click " + UI + "TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]", 1f);
			Do("click " + UI + "add_train_btns/ok", 1f);
			Assert.Equal(1, Count<Train>());
			return UnityEngine.Object.FindObjectOfType<Train>();
		}

		[Fact]
		public void SoundSwitchesPersistAcrossScenesAndRunsAndMusicLoopsWithoutRestarting()
		{
			Start();
			Assert.True(SoundManager.Instance.isPlayBGM && SoundManager.Instance.isPlaySE);
			Assert.True(Bgm.isPlaying && Bgm.loop);
			Assert.Equal(0.4f, Bgm.volume);
			Run(2f);
			float t = Bgm.time;
			SoundManager.Instance.playBGM(SoundManager.Instance.bgm_Title);
			Assert.True(Bgm.time >= t, "the same clip was restarted");

			Do("click " + Top + "btn_se");
			Do("click " + Top + "btn_music");

			// Another scene keeps both off: no music, no button sound, a silent train.
			Do("click " + Top + "btn_tutorial", 1f);
			Assert.False(SoundManager.Instance.isPlayBGM || SoundManager.Instance.isPlaySE);
			Assert.False(Bgm.isPlaying);
			Do("click " + Ok_, 0.5f);
			Assert.Equal(0, Se.oneShotCount);
			Do("key U", 0.5f);
			Train train = GameWithTrain();
			Assert.False(Bgm.isPlaying);
			Do("click " + UI + "btn_play", 0.5f);
			Assert.False(train.trainSound.as_start.isPlaying || train.trainSound.as_driving.isPlaying);
			Assert.Equal(0, Se.oneShotCount);

			// A new run reads them back off.
			host = GameHost.Start(Data, SystemLanguage.English, false);
			Assert.False(SoundManager.Instance.isPlayBGM || SoundManager.Instance.isPlaySE);
			Assert.False(Bgm.isPlaying);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TrainSoundFollowsStartDrivingBrakeAndStop()
		{
			Start();
			TrainSound s = GameWithTrain().trainSound;
			AudioSource[] all = { s.as_start, s.as_driving, s.as_brake, s.as_stop };
			Do("click " + UI + "btn_play", 0.2f);
			Assert.True(s.as_start.isPlaying);
			Assert.Equal(0f, s.as_driving.time);
			Run(1.2f);
			Assert.False(s.as_start.isPlaying);
			Assert.True(s.as_driving.isPlaying && s.as_driving.time > 0f);

			// On this short line the train soon reaches the dead end and brakes.
			for (int i = 0; i < 300 && !s.as_brake.isPlaying; i++)
			{
				Run(EngineHost.FrameTime);
			}
			Assert.True(s.as_brake.isPlaying);
			Assert.False(s.as_driving.isPlaying);
			Do("click " + UI + "btn_stop", 0.2f);
			Assert.DoesNotContain(all, a => a.isPlaying);
			Assert.Equal(0, host.Errors);
		}
	}
}
