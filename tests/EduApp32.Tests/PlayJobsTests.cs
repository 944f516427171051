using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>Play mode, on layouts built as a player does: template_default, arrows, rail balloon.</summary>
	public class PlayJobsTests : TestHost
	{
		public PlayJobsTests()
		{
			Start();
			OpenTemplate(3f);
		}

		/// <summary>A tap on an arrow of the selected pin's set: Forward, ForwardLeft, ForwardUp...</summary>
		void Arrow(string holder)
		{
			string name = "forward" + (holder.Length > 7 ? "_" + holder.Substring(7).ToLowerInvariant() : "");
			Assert.Contains("first hit: HitTest/Arrows", Do("tap HitTest/Arrows/" + holder + "/Rotate/Offset/Model/" + name, 1f));
		}

		/// <summary>
		/// template_default (three straights eastwards from x -15) closed into an oval: half a
		/// circle of left curves, three straights back west at z 20, half a circle down to the start.
		/// </summary>
		void Oval()
		{
			foreach (char a in "LLLLFFFLLLL")
			{
				Arrow(a == 'L' ? "ForwardLeft" : "Forward");
			}
			Assert.Equal(14, Rails().Length);
			Assert.Equal(2, PinAt(new Vector3(-15f, 0f, 0f)).tips.Count);		// the last curve joined the first pin
		}

		/// <summary>A right-hand branch eastwards at (5,0,0): that pin becomes a point. Returns the branch's curve.</summary>
		Rail Spur()
		{
			Do("tap Nodes/Pin[3]/Pin/Ball", 1.5f);
			Assert.Contains("first hit: HitTest/Arrows[1]/ForwardRight", Do("tap HitTest/Arrows[1]/ForwardRight/Rotate/Offset/Model/forward_right", 1f));
			Assert.True(PinAt(new Vector3(5f, 0f, 0f)).isPoint());
			return Array.Find(Rails(), r => r.railType == RAIL_TYPE.C0_R);
		}

		/// <summary>Adds a train through the rail's balloon: type button, extra wagons, direction clicks.</summary>
		Train AddTrain(int rail, int typeButton, int plus = 0, int directionClicks = 0)
		{
			TapRail(Rails()[rail - 1]);
			Do("click " + UI + "btn_rail/balloon/btn_addtrain", 1f);
			Do("click " + UI + "TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[" + typeButton + "]", 1f);
			for (int i = 0; i < plus; i++)
			{
				Do("click " + UI + "add_train_btns/plus");
			}
			for (int i = 0; i < directionClicks; i++)
			{
				Do("click " + UI + "add_train_btns/direction");
			}
			Do("click " + UI + "add_train_btns/ok", 1f);
			Train[] trains = Trains();
			Assert.Equal(2 + plus, trains[trains.Length - 1].wagons.Count);
			return trains[trains.Length - 1];
		}

		static Train.DRIVE_STATE State(Train t) => (Train.DRIVE_STATE)Kit.Get(t, "driveState");

		static float Speed(Train t) => (float)Kit.Get(t, "speed");

		static Wagon Lead(Train t) => t.Direction == 1 ? t.wagons[t.wagons.Count - 1] : t.wagons[0];

		static Transform Body(Wagon w) => w.transform.Find("AxisOfRotation/Body");

		static bool Shown(Wagon w) => Array.Exists(new string[] { "_01", "_02", "_03" }, part => Body(w).Find("Type01" + part).gameObject.activeSelf);

		static bool ButtonShown(Wagon w, string name)
		{
			Transform b = w.transform.Find("AxisOfRotation/" + name);
			return b.GetComponent<Renderer>().enabled && b.GetComponent<Collider>().enabled;
		}

		static bl_CameraOrbit1 Orbit => GameController.Instance.bl_CameraOrbit1;

		/// <summary>Runs until the condition holds (checked every frame); false after max seconds.</summary>
		bool RunUntil(Func<bool> done, float max)
		{
			for (float t = 0f; t < max; t += EngineHost.FrameTime)
			{
				if (done())
				{
					return true;
				}
				EngineHost.Step();
			}
			return done();
		}

		[Fact]
		public void PlayHidesPinsShowsPointsRunsOrHoldsEachTrainAndStopReturnsToEditing()
		{
			Oval();
			Spur();
			Train running = AddTrain(1, 1);
			Train waiting = AddTrain(9, 1, 0, 1);		// one direction click: does not run at start
			Do("click " + UI + "btn_play", 0.3f);

			GameController gc = GameController.Instance;
			Assert.Equal(GameController.STATE.TRAIN_PLAY, gc.state);
			Assert.Equal(1f / 30f, Time.fixedDeltaTime, 4);
			foreach (Pin p in Pins())
			{
				Assert.False(p.transform.Find("Pin/Ball").GetComponent<Renderer>().enabled);
				Assert.Equal(p.tips.Count == 3, p.transform.Find("Point").gameObject.activeSelf);
				Assert.Equal(p.tips.Count == 1, p.transform.Find("Pin/RailEndCollider").GetComponent<Collider>().enabled);
			}
			Assert.Equal(Train.DRIVE_STATE.ACCEL, State(running));
			Assert.Equal(Train.DRIVE_STATE.STOP, State(waiting));
			Assert.True(ButtonShown(waiting.wagons[0], "BtnDirectionBack"));
			Assert.True(ButtonShown(waiting.wagons[1], "BtnDirectionForward"));
			Assert.False(ButtonShown(running.wagons[0], "BtnDirectionBack"));

			// The camera follows the last train's lead wagon; a play track loops.
			Assert.Equal(GameController.CAMERA_STATE.AUTO, gc.cameraState);
			Assert.Same(Body(Lead(waiting)).gameObject, Orbit.lasttarget);
			Assert.Same(gc.orbitCameras[1], gc.orbitCamera);
			host.Wait(1f);
			Assert.Contains(Bgm.clip, SoundManager.Instance.bgm_Plays);
			Assert.True(Bgm.isPlaying && Bgm.loop);
			Assert.Equal("Chasing Camera:ON", Label(UI + "Bottom/CameraMode/Label"));
			Assert.True(Shown(UI + "btn_stop"));
			Assert.False(Shown(UI + "btn_play"));

			// stop brakes the trains and brings the editing state back.
			Do("click " + UI + "btn_stop", 2f);
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.Equal(Train.DRIVE_STATE.STOP, State(running));
			Assert.Equal(0f, Speed(running));
			Assert.Equal(0.02f, Time.fixedDeltaTime, 4);
			Assert.True(PinAt(new Vector3(15f, 0f, 20f)).transform.Find("Pin/Ball").GetComponent<Renderer>().enabled);
			Assert.True(running.wagons[0].transform.Find("AxisOfRotation/DirectionArrowForward").gameObject.activeSelf);
			Assert.True(Shown(UI + "btn_play"));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TrainAcceleratesToTopSpeedClimbsTheSlopeDerailsOffTheRaisedEndAndIsRemovedOnStop()
		{
			Arrow("ForwardUp");
			Arrow("Forward");			// a raised dead end at (45, 3.5, 0), level 2
			Train train = AddTrain(1, 1, 1);
			Do("click " + UI + "btn_play");

			// +6/s from rest up to the type's top speed (Type01: 5), then uniform.
			float t0 = Time.time;
			Assert.True(RunUntil(() => State(train) == Train.DRIVE_STATE.UNIFORM, 2f));
			Assert.InRange(Time.time - t0, 5f / 6f - 0.15f, 5f / 6f + 0.15f);
			Assert.Equal(5f, Speed(train));

			// Up the slope with the wagons 3 apart along the track, until the lead wagon derails.
			Rigidbody leadBody = Body(Lead(train)).GetComponent<Rigidbody>();
			float top = 0f;
			while (leadBody.isKinematic && Time.time - t0 < 20f)
			{
				for (int i = 1; i < train.wagons.Count; i++)
				{
					Assert.InRange(Vector3.Distance(train.wagons[i].transform.position, train.wagons[i - 1].transform.position), 2.6f, 3.05f);
				}
				top = Mathf.Max(top, Lead(train).transform.position.y);
				EngineHost.Step();
			}
			Assert.False(leadBody.isKinematic);		// speed 5 > 0.8 x 5 at level 2: derailed
			Assert.Equal(3.5f, top, 1);
			Assert.False(Lead(train).railPathController.enabled);
			host.Wait(1f);
			Assert.True(leadBody.transform.position.y < 3.5f);		// falling off

			Do("click " + UI + "btn_stop", 1f);
			Assert.Empty(Trains());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void WagonsFollowThePointIntoTheBranchBounceAtItsEndAndThePointRefusesUnderAWagon()
		{
			Oval();
			Rail spur = Spur();
			Pin point = PinAt(new Vector3(5f, 0f, 0f));
			Assert.Equal(Pin.SWITCH_STATE.R, point.switchState);
			Assert.Equal(2, point.pointType);		// a straight and a right branch
			Train train = AddTrain(1, 1, 1);
			Do("click " + UI + "btn_play");

			// Every wagon takes the branch the point is set to (right: the spur), one after the other.
			bool[] onSpur = new bool[3];
			bool reversed = RunUntil(() =>
			{
				for (int i = 0; i < 3; i++)
				{
					onSpur[i] |= train.wagons[i].railPathController.targetPath.cachedRail == spur;
				}
				return train.Direction == -1;
			}, 10f);
			Assert.True(reversed);
			Assert.Equal(new bool[] { true, true, true }, onSpur);

			// the dead end turns the train back and it brakes; then it waits with its buttons.
			Assert.Equal(Train.DRIVE_STATE.DECEL, State(train));
			float v = Speed(train);
			host.Wait(0.2f);
			Assert.Equal(v - 12f * 0.2f, Speed(train), 1);		// braking at 12 per second
			Assert.True(RunUntil(() => State(train) == Train.DRIVE_STATE.STOP, 1f));
			Assert.False(train.runAtStart);
			Assert.True(ButtonShown(train.wagons[0], "BtnDirectionBack") && ButtonShown(train.wagons[2], "BtnDirectionForward"));

			// The rear wagon stands on the point: a tap on it is refused.
			Assert.Contains("first hit: Nodes/Pin[3]/Point/PointCollider", Do("tap Nodes/Pin[3]/Point/PointCollider", 0.2f));
			Assert.Equal(Pin.SWITCH_STATE.R, point.switchState);
			Assert.Same(SoundManager.Instance.se_common_error, Se.lastOneShot);

			// the back button starts it towards wagons[0], off the spur; then the point switches.
			Assert.Contains("first hit: Trains/Train/Wagon[1]/AxisOfRotation/BtnDirectionBack", Tap(train.wagons[0].transform.Find("AxisOfRotation/BtnDirectionBack").gameObject, 0f));
			Assert.Equal(-1, train.Direction);
			Assert.True(train.runAtStart);
			Assert.False(ButtonShown(train.wagons[0], "BtnDirectionBack"));
			Assert.True(RunUntil(() => train.wagons[2].transform.position.x < 0f, 5f));
			Do("tap Nodes/Pin[3]/Point/PointCollider", 0.2f);
			Assert.Equal(Pin.SWITCH_STATE.L, point.switchState);
			Assert.Same(SoundManager.Instance.se_common_btn, Se.lastOneShot);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void PointButtonSwitchesTheNextJunctionAndATapStopsTheTrainWhoseButtonsRestartIt()
		{
			Oval();
			Rail spur = Spur();
			Train train = AddTrain(1, 1);
			Do("click " + UI + "btn_play", 0.2f);

			// The point ahead is offered by the point button with its current side (right).
			Assert.True(Shown(UI + "Bottom/btn_point/btn_point_type0_right"));
			Assert.False(Shown(UI + "Bottom/btn_point/btn_point_type0_left"));
			Do("click " + UI + "Bottom/btn_point/btn_point_type0_right", 0.2f);
			Assert.Equal(Pin.SWITCH_STATE.L, PinAt(new Vector3(5f, 0f, 0f)).switchState);
			Assert.True(Shown(UI + "Bottom/btn_point/btn_point_type0_left"));

			// Now the train keeps to the oval: it passes (15,0,0) into the curve, never the spur.
			bool spurTaken = false;
			Assert.True(RunUntil(() =>
			{
				foreach (Wagon w in train.wagons)
				{
					spurTaken |= w.railPathController.targetPath.cachedRail == spur;
				}
				return train.wagons[0].transform.position.z > 1f;
			}, 10f));
			Assert.False(spurTaken);

			// a tap on the running train brakes it; at rest it shows its direction buttons.
			Assert.Matches("first hit: Trains/Train/Wagon.*/AxisOfRotation/Body at", Tap(Body(Lead(train)).gameObject, 0f));
			Assert.Equal(Train.DRIVE_STATE.STOP, State(train));
			Assert.False(train.runAtStart);
			Assert.True(ButtonShown(train.wagons[1], "BtnDirectionForward"));
			Tap(train.wagons[1].transform.Find("AxisOfRotation/BtnDirectionForward").gameObject, 0f);
			Assert.Equal(1, train.Direction);
			Assert.Equal(Train.DRIVE_STATE.ACCEL, State(train));
			Assert.Same(Body(Lead(train)).gameObject, Orbit.lasttarget);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TwoTrainsMeetingBothTurnBackAndBrake()
		{
			Arrow("Forward");
			Arrow("Forward");			// straights from x -15 to 35
			Train east = AddTrain(1, 1);
			Train west = AddTrain(5, 1, 0, 2);		// two direction clicks: runs the other way
			Assert.Equal(-1, west.Direction);
			Do("click " + UI + "btn_play");

			float gap = float.MaxValue;
			Assert.True(RunUntil(() =>
			{
				gap = Mathf.Min(gap, west.wagons[0].transform.position.x - east.wagons[1].transform.position.x);
				return State(east) == Train.DRIVE_STATE.STOP && State(west) == Train.DRIVE_STATE.STOP;
			}, 10f));
			Assert.Equal(-1, east.Direction);
			Assert.Equal(1, west.Direction);
			Assert.InRange(gap, 1f, 4f);		// they touched and did not run through each other
			Assert.False(east.runAtStart || west.runAtStart);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void StationStopsAUniformTrainWhichLeavesAfterTheWaitButNotTwiceWithinTwelveSeconds()
		{
			Oval();
			Do("tap Nodes/Rail[9]/AxisOfRotation/S0/RailDispHitArea", 1f);
			Do("click " + UI + "btn_rail/balloon/btn_addrailparts", 1f);
			Do("click " + UI + "RailAttachmentSelector/Container/SelectScrollView/Grid/Button_RailAttachmentSelect(Clone)[2]", 1f);
			Rail station = Rails()[8];
			Assert.True(station.isStation);
			Train train = AddTrain(2, 1);
			Do("click " + UI + "btn_play");

			Assert.True(RunUntil(() => State(train) == Train.DRIVE_STATE.DECEL2, 20f));
			float stopStart = Time.time;
			Assert.Same(station, train.getCurrentForwardRail());
			float v0 = Speed(train);
			host.Wait(1f);
			Assert.Equal(v0 - 1.8f, Speed(train), 1);		// stationStopDecel 0.03 x 60 per second
			Assert.True(RunUntil(() => State(train) == Train.DRIVE_STATE.STOP, 5f));
			Assert.Same(station, Lead(train).railPathController.targetPath.cachedRail);
			float stopped = Time.time;
			Assert.True(RunUntil(() => State(train) == Train.DRIVE_STATE.ACCEL, 7f));
			Assert.InRange(Time.time - stopped, 4.9f, 5.2f);

			// Off the station (station mode ends), the same station again within 12 s is passed by.
			Assert.True(RunUntil(() => !train.stationMode && State(train) == Train.DRIVE_STATE.UNIFORM, 4f));
			Assert.True(Time.time - stopStart < 12f);
			train.SetOnStation(station);
			Assert.Equal(Train.DRIVE_STATE.UNIFORM, State(train));
			host.Wait(12f - (Time.time - stopStart));
			train.SetOnStation(station);
			Assert.Equal(Train.DRIVE_STATE.DECEL2, State(train));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void CrossingBeyondAPointClosesOnlyWhenThePointLeadsTheTrainOntoIt()
		{
			Oval();
			Spur();
			AddTrain(1, 1);
			Do("click " + UI + "btn_menu", 1f);
			Do("click GameUI/MenuPanel/FirstMenu/EN/btn_save", 1f);
			Do("click GameUI/MenuPanel/SaveMenu/EN/btn_input", 0.5f);
			Do("type crossing");
			Do("click GameUI/MenuPanel/SaveMenu/EN/btn_yes", 2f);
			// The crossing pack is not bought here: the save gets the crossing as a layout made with it holds it.
			string file = Define.path_save_data_dir + Define.world_id + ".data";
			WorldData world = JsonUtility.FromJson<WorldData>(File.ReadAllText(file));
			world.rails.Find(r => r.start_pos.x > 4f && r.start_pos.x < 6f && r.dest == DESTINATION.STRAIGHT).rail_attachment_id = "Crossing1";
			File.WriteAllText(file, JsonUtility.ToJson(world));
			Define.isTemplate = false;
			EngineHost.LoadScene("Game");
			host.Wait(4f);

			Rail crossingRail = Array.Find(Rails(), r => r.isCrossing);
			Func<bool> closed = () => (bool)Kit.Get(crossingRail.crossing, "isClosed");
			// The bars' arms stand along local +y when up and lie across the road when down.
			Func<float> highest = () => crossingRail.crossing.Bars.Max(b => (b.transform.localRotation * Vector3.up).y);
			Func<float> lowest = () => crossingRail.crossing.Bars.Min(b => (b.transform.localRotation * Vector3.up).y);
			Assert.True(lowest() > 0.95f);
			Train train = Trains()[0];
			Func<bool> onIt = () => train.wagons.Exists(w => w.railPathController.targetPath.cachedRail == crossingRail);
			// Set to the spur, the point does not lead onto the crossing: it stays open.
			Do("click " + UI + "btn_play");
			Assert.True(RunUntil(() => { Assert.False(closed()); return Lead(train).transform.position.x > -1f; }, 5f));
			Do("click " + UI + "btn_stop", 3f);
			Do("tap Nodes/Pin[3]/Point/PointCollider", 0.5f);
			Assert.Equal(Pin.SWITCH_STATE.L, PinAt(new Vector3(5f, 0f, 0f)).switchState);
			// Set to the straight, the crossing ahead closes before a wagon is on it.
			Do("click " + UI + "btn_play");
			Assert.True(RunUntil(closed, 1f));
			Assert.False(onIt());
			Assert.True(RunUntil(onIt, 5f));
			Assert.True(RunUntil(() => highest() < 0.2f, 1f));
			Assert.True(RunUntil(() => !closed(), 10f));
			Assert.False(onIt());
			Assert.True(RunUntil(() => lowest() > 0.95f, 1.5f));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void FollowCameraOffAndOnNextTrainLouderSoundAndJoystick()
		{
			Oval();
			Train a = AddTrain(2, 1);
			Train b = AddTrain(9, 12);
			Do("click " + UI + "btn_play", 1f);
			Assert.Equal(100f, b.trainSound.as_driving.maxDistance);
			Assert.Equal(40f, a.trainSound.as_driving.maxDistance);
			Assert.True(Vector3.Distance(Orbit.Target.position, Body(Lead(b)).position) < 1f);
			// No point on the oval: no point icon, and the bar behind it is no button.
			Assert.False(Shown(UI + "Bottom/btn_point/btn_point_type0_left") || Shown(UI + "Bottom/btn_point/btn_point_type0_right"));
			Assert.Contains("nothing handled it", Do("click " + UI + "Bottom/btn_point"));

			Do("click " + UI + "Bottom/CameraMode", 0.5f);
			Assert.Equal(GameController.CAMERA_STATE.MANUAL, GameController.Instance.cameraState);
			Assert.Equal("Chasing Camera:OFF", Label(UI + "Bottom/CameraMode/Label"));
			Assert.Equal(40f, b.trainSound.as_driving.maxDistance);
			Assert.True(Shown(UI + "btn_next_train") && Shown(UI + "btn_drive"));
			Assert.False(Shown(UI + "Bottom/btn_point"));
			Do("click " + UI + "btn_next_train");
			Assert.Same(Body(Lead(a)).gameObject, Orbit.lasttarget);
			Do("click " + UI + "Bottom/CameraMode", 0.5f);
			Assert.Equal(GameController.CAMERA_STATE.AUTO, GameController.Instance.cameraState);
			Assert.Equal(100f, a.trainSound.as_driving.maxDistance);
			Assert.Equal(40f, b.trainSound.as_driving.maxDistance);
			Assert.True(Vector3.Distance(Orbit.Target.position, Body(Lead(a)).position) < 1f);

			// The play-mode joystick: the knob right of centre turns the view.
			float h = Orbit.Horizontal;
			string knob = UI + "Bottom/CameraController2/orbitCon";
			Match at = Regex.Match(Do("press " + knob), @"pressed at \(([-0-9.]+), ([-0-9.]+)\)");
			Assert.True(at.Success);
			Do("move " + (float.Parse(at.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) + 60f) + " " + at.Groups[2].Value, 0.5f);
			Do("release");
			Assert.True(Orbit.Horizontal < h - 5f);
			Assert.Equal(Vector3.zero, Kit.Find(knob + "/Joystick").transform.localPosition);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void DriversViewRidesTheLeadWagonLooksAroundByDragAndReturns()
		{
			Oval();
			Train train = AddTrain(2, 1);
			Do("click " + UI + "btn_play", 1f);
			Do("click " + UI + "Bottom/CameraMode");
			Do("click " + UI + "btn_drive", 0.5f);

			GameController gc = GameController.Instance;
			Camera cab = gc.orbitCameras[2];
			Assert.True(gc.isTrainPlayDrive);
			Assert.True(cab.gameObject.activeSelf && !gc.orbitCameras[1].gameObject.activeSelf);
			Assert.Same(Body(Lead(train)), cab.transform.parent);
			Assert.Equal(new Vector3(0f, 0.8f, 0f), cab.transform.localPosition);
			Assert.Equal(5f, cab.transform.localEulerAngles.x, 1);
			Assert.False(Shown(Lead(train)));		// the train's bodies are hidden
			Assert.True(Shown(UI + "btn_drive_cancel"));

			// A drag of 0.15 screen widths to the right turns the view 0.3 x 135 degrees; released, it eases back.
			Do("press 667 500");
			Do("move " + (667 + Screen.width * 0.15f) + " 500");
			Assert.InRange(cab.transform.localEulerAngles.y, 39.5f, 41.5f);
			Do("release", 0.5f);
			Assert.True(Mathf.Abs(Mathf.DeltaAngle(cab.transform.localEulerAngles.y, 0f)) < 1f);

			Do("click " + UI + "btn_drive_cancel", 0.5f);
			Assert.False(gc.isTrainPlayDrive);
			Assert.Null(cab.transform.parent);
			Assert.Same(gc.orbitCameras[1], gc.orbitCamera);
			Assert.True(Shown(Lead(train)));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void CameraPansByFloorDragWithinTheFloorPinchesZoomButtonsCrossKeysAndReset()
		{
			bl_CameraOrbit1 orbit = Orbit;
			host.Wait(1f);
			// Floor drag: the floor point under the finger stays under it; swipe after swipe the
			// view stops at 60% of the floor size.
			Vector3 before = orbit.Target.position;
			Do("press 667 650");
			Do("move 667 550");
			Assert.Equal(GameController.CAMERA_STATE.MANUAL, GameController.Instance.cameraState);
			Assert.True(Vector3.Distance(before, orbit.Target.position) > 2f);
			float reach = 0f;
			for (int swipe = 0; swipe < 6 && reach < 149.99f; swipe++)
			{
				for (int y = 450; y >= 50; y -= 100)
				{
					Do("move 667 " + y);
					Vector3 far = orbit.Target.position;
					Assert.True(Mathf.Abs(far.x) <= 150f && Mathf.Abs(far.z) <= 150f);
					reach = Mathf.Max(Mathf.Abs(far.x), Mathf.Abs(far.z));
				}
				Do("release");
				Do("press 667 650");
			}
			Assert.Equal(150f, reach, 3);

			// Pinch with a second finger: twist turns, spread zooms in, a parallel move tilts.
			float h = orbit.Horizontal, v = orbit.Vertical;
			float d = (float)Kit.Get(orbit, "distance");
			Do("pinch 567 375 0 0 767 395 0 20");
			Assert.NotEqual(h, orbit.Horizontal);
			h = orbit.Horizontal;
			Do("pinch 667 300 0 -10 667 450 0 10");
			Assert.True((float)Kit.Get(orbit, "distance") < d);
			Assert.Equal(h, orbit.Horizontal);
			Do("pinch 567 380 0 10 767 380 0 10");
			Assert.Equal(v - 2f, orbit.Vertical, 2);
			Do("release");

			// Zoom buttons while held.
			d = (float)Kit.Get(orbit, "distance");
			Do("hold " + UI + "Bottom/CameraController/btn_zoomout 0.3");
			Assert.True((float)Kit.Get(orbit, "distance") > d + 5f);
			d = (float)Kit.Get(orbit, "distance");
			Do("hold " + UI + "Bottom/CameraController/btn_zoomin 0.3");
			Assert.True((float)Kit.Get(orbit, "distance") < d - 5f);

			// Cross keys: up to the top preset (up disabled), down again, a quarter turn, reset.
			string cross = UI + "Bottom/CameraController/Cross/";
			Do("click " + cross + "btn_up");
			Do("click " + cross + "btn_up");
			Assert.Equal(90f, orbit.Vertical);
			Assert.False(Kit.Find(cross + "btn_up").GetComponent<UIButton>().isEnabled);
			Do("click " + cross + "btn_down");
			Assert.Equal(70f, orbit.Vertical);
			Assert.True(Kit.Find(cross + "btn_up").GetComponent<UIButton>().isEnabled);
			Do("click " + cross + "btn_reset");
			Do("click " + cross + "btn_left");
			Assert.Equal(45f, orbit.Horizontal);
			Do("click " + cross + "btn_reset");
			Assert.Equal(0f, orbit.Horizontal);
			Assert.Equal(90f, orbit.Vertical);

			// The menu's camera reset: back to the origin at the editing angle.
			Do("click " + UI + "btn_menu", 1f);
			Do("click GameUI/MenuPanel/FirstMenu/EN/btn_camera_reset", 1f);
			Assert.Equal(Vector3.zero, orbit.Target.position);
			Assert.Equal(70f, orbit.Vertical);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void RailPathControllerCarriesAWagonAcrossJoinedRailsTurningItOnAReversedRailAndBouncesAtADeadEnd()
		{
			// A straight westwards from (-15,0,0): it meets the template's first rail start to start.
			Do("tap Nodes/Pin[1]/Pin/Ball", 1.5f);
			Arrow("Forward");
			Rail[] rails = Rails();
			Assert.Equal(DIRECTION.W, rails[3].direction);

			// Not playing, so no end colliders: only the path walk acts on the wagons.
			Train train = AddTrain(2, 1, 0, 2);		// runs west
			Wagon lead = train.wagons[0];
			RailPathController path = lead.railPathController;
			Assert.Equal(-1, path.Direction);
			foreach (Wagon w in train.wagons)
			{
				w.railPathController.speed = 8f;
			}
			List<Rail> visited = new List<Rail>();
			float minX = float.MaxValue;
			Assert.True(RunUntil(() =>
			{
				Rail r = path.targetPath.cachedRail;
				if (visited.Count == 0 || visited[visited.Count - 1] != r)
				{
					visited.Add(r);
				}
				minX = Mathf.Min(minX, lead.transform.position.x);
				return r == rails[3] && path.Direction == -1;
			}, 10f));
			Assert.Equal(new Rail[] { rails[1], rails[0], rails[3] }, visited.ToArray());
			// Entered at its start the reversed rail runs +1 and OnHanten turned the wagon round.
			Assert.True(lead.currentReverse);
			Assert.Equal(180f, lead.transform.Find("AxisOfRotation").localEulerAngles.y, 1);
			Assert.InRange(minX, -25.01f, -24f);		// bounced at the loose end
			host.Wait(0.5f);
			Assert.True(lead.transform.position.x > -24f);
			Assert.Equal(0, host.Errors);
		}
	}
}
