using System;
using System.Linq;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The Game scene's editing jobs as a player runs them through the host: entering from
	/// the title's template or save list, the loading screen, building track with the arrows and
	/// the free rail, the rail and train balloons, rail parts, adding trains and the reward trial.
	/// </summary>
	public class EditJobsTests : TestHost
	{
		readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

		public EditJobsTests()
		{
			Start();
			Action<string> sink = EngineHost.LogSink;
			EngineHost.LogSink = line =>
			{
				if (line != null && (line.StartsWith("Error") || line.StartsWith("Exception")))
				{
					errors.AppendLine(line);
				}
				sink(line);
			};
		}

		void NoErrors()
		{
			Assert.True(host.Errors == 0, errors.ToString());
		}

		/// <summary>A click on a button under UI; full paths go to TestHost's Click.</summary>
		void Click(string path, float wait = 0.5f)
		{
			base.Click(UI + path);
			host.Wait(wait);
		}

		void TapArrow(string holder, string collider)
		{
			Assert.Contains("first hit: HitTest/Arrows", Do("tap HitTest/Arrows/" + holder + "/Rotate/Offset/Model/" + collider, 1.5f));
		}

		/// <summary>Whether the object under UI is shown.</summary>
		new bool Shown(string path)
		{
			return base.Shown(UI + path);
		}

		bool Enabled(string path)
		{
			return host.Find(UI + path).GetComponent<UIButton>().isEnabled;
		}

		static Rail RailFrom(float x, float y, float z, RAIL_TYPE type = RAIL_TYPE.S0)
		{
			return Rails().Single(r => r.railType == type && Vector3.Distance(r.transform.position, new Vector3(x, y, z)) < 0.05f);
		}

		static Pin PinAt(float x, float y, float z)
		{
			return PinAt(new Vector3(x, y, z));
		}

		class Vector3Near : System.Collections.Generic.IEqualityComparer<Vector3>
		{
			readonly float tolerance;

			public Vector3Near(float tolerance)
			{
				this.tolerance = tolerance;
			}

			public bool Equals(Vector3 a, Vector3 b)
			{
				return Vector3.Distance(a, b) < tolerance;
			}

			public int GetHashCode(Vector3 v)
			{
				return 0;
			}
		}

		static bool Selected(Pin pin)
		{
			return pin.transform.Find("Pin/Ball").GetComponent<MeshRenderer>().sharedMaterial == pin.onMaterial;
		}

		// ---- layouts as the save files hold them ----

		static RailData R(WorldData w, int id, Vector3 start, DESTINATION dest, int fromPin, int toPin, string part = "")
		{
			RailData r = new RailData(id, start, DIRECTION.W, dest, part);
			r.start_tip_pin_id = fromPin;
			r.end_tip_pin_id = toPin;
			w.rails.Add(r);
			return r;
		}

		static PinData P(WorldData w, int id, Vector3 pos, int level, params int[] tips)
		{
			PinData p = new PinData(id, pos, level);
			foreach (int t in tips)
			{
				p.tips.Add(new TipData(Math.Abs(t), t > 0));		// +rail: its start tip, -rail: its end tip
			}
			w.pins.Add(p);
			return p;
		}

		static TrainData T(WorldData w, string id, float direction, int rail, params float[] at)
		{
			TrainData t = new TrainData(id, direction);
			foreach (float d in at)
			{
				t.wagons.Add(new WagonData(rail, d, false));
			}
			w.trains.Add(t);
			return t;
		}

		/// <summary>
		/// Eastward track: an S2 (-15..-10) and an S0 (-10..0) into a point at (0,0,0) whose
		/// branches are an S0 with a station (0..10) and a left curve; from (10,0,0) a slope up to a
		/// raised S0 (30..40, level 2) on girders; a house; a Type01 train on the slope, and a train
		/// of a locked pack.
		/// </summary>
		static WorldData Rich()
		{
			WorldData w = new WorldData();
			R(w, 1, new Vector3(0f, 0f, 0f), DESTINATION.STRAIGHT, 10, 11, "Station");
			R(w, 2, new Vector3(10f, 0f, 0f), DESTINATION.UP, 11, 12);
			R(w, 3, new Vector3(30f, 3.5f, 0f), DESTINATION.STRAIGHT, 12, 13);
			R(w, 4, new Vector3(-10f, 0f, 0f), DESTINATION.STRAIGHT, 14, 10);
			R(w, 5, new Vector3(0f, 0f, 0f), DESTINATION.TURNLEFT, 10, 15);
			R(w, 6, new Vector3(-15f, 0f, 0f), DESTINATION.STRAIGHT, 16, 14).is_short_stright = true;
			P(w, 10, new Vector3(0f, 0f, 0f), 1, 1, -4, 5).switch_state_left = true;
			P(w, 11, new Vector3(10f, 0f, 0f), 1, -1, 2);
			P(w, 12, new Vector3(30f, 3.5f, 0f), 2, -2, 3).hasGirder = true;
			P(w, 13, new Vector3(40f, 3.5f, 0f), 2, -3).hasGirder = true;
			P(w, 14, new Vector3(-10f, 0f, 0f), 1, 4, -6);
			P(w, 15, new Vector3(7.0717f, 0f, 2.9289f), 1, -5);
			P(w, 16, new Vector3(-15f, 0f, 0f), 1, 6);
			IndependentSightData house = new IndependentSightData(1, "House1", new Vector3(-20f, 0f, 20f));
			house.degree = 90f;
			w.independent_sights.Add(house);
			T(w, "Type01", -1f, 2, 3f, 6f).not_run_at_start = true;
			T(w, "Type22", 1f, 1, 3f, 6f);
			return w;
		}

		/// <summary>Three S0 rails from (-15,0,0) to (15,0,0), a Type01 train on the first, a Type02 on the last.</summary>
		static WorldData TwoTrains()
		{
			WorldData w = new WorldData();
			for (int i = 1; i <= 3; i++)
			{
				R(w, i, new Vector3(-25f + 10f * i, 0f, 0f), DESTINATION.STRAIGHT, i, i + 1);
				P(w, i, new Vector3(-25f + 10f * i, 0f, 0f), 1, i == 1 ? new[] { 1 } : new[] { -(i - 1), i });
			}
			P(w, 4, new Vector3(15f, 0f, 0f), 1, -3);
			T(w, "Type01", 1f, 1, 3f, 6f);
			T(w, "Type02", 1f, 3, 3f, 6f);
			return w;
		}

		// ---- jobs ----

		[Fact]
		public void EnteringFromTheTemplateSelectsItsFirstPinAndForgetsTheTemplate()
		{
			OpenTemplate();

			GameController gc = GameController.Instance;
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.Equal(3, Rails().Length);
			Pin first = PinAt(15f, 0f, 0f);
			Assert.True(Selected(first));
			Assert.Single(Pins(), Selected);
			Assert.Single(PrefabHolder.Instance.hitTest.GetComponentsInChildren<Arrows>(), a => a.targetPin == first);
			Assert.Equal(1, PlayerPrefs.GetInt("prefKeyHowManyGames", 0));
			// The next save makes a new file.
			Assert.Null(Define.world_id);
			Assert.False(Define.isTemplate);
			NoErrors();
		}

		[Fact]
		public void ASaveComesBackAsSavedAndSkipsATrainOfALockedPack()
		{
			OpenLayout(Rich());

			GameController gc = GameController.Instance;
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.DoesNotContain(Pins(), Selected);
			Assert.Equal(new[] { RAIL_TYPE.S0, RAIL_TYPE.U0, RAIL_TYPE.S0, RAIL_TYPE.S0, RAIL_TYPE.C0_L, RAIL_TYPE.S2 }, Rails().Select(r => r.railType));
			Rail station = RailFrom(0f, 0f, 0f);
			Assert.Equal("Station", station.railAttachmentId);
			Assert.NotNull(station.transform.Find("AxisOfRotation/S0/Station"));
			Assert.True(station.isStation);

			Assert.Equal(7, Pins().Length);
			Pin point = PinAt(0f, 0f, 0f);
			Assert.True(point.isPoint());
			Assert.Equal(Pin.SWITCH_STATE.L, point.switchState);
			Assert.Same(RailFrom(-10f, 0f, 0f).getEndTip(), point.pointTipMaster);
			foreach (Pin raised in new[] { PinAt(30f, 3.5f, 0f), PinAt(40f, 3.5f, 0f) })
			{
				Assert.Equal(2, raised.level);
				Assert.True(raised.hasGirder);
				Assert.NotNull(raised.transform.Find(PrefabHolder.Instance.girderPrefab.name));
			}

			IndependentSight house = Sights().Single();
			Assert.Equal("House1", house.sightName);
			Assert.Equal(new Vector3(-20f, 0f, 20f), house.transform.position);
			Assert.Equal(90f, house.transform.rotation.eulerAngles.y, 2);
			Assert.False(house.isPending);

			// The Type22 train (a pack not bought) is left out; the Type01 train stands where it was saved.
			Train train = Trains().Single();
			Assert.Equal("Type01", train.trainId);
			Assert.Equal(-1, train.Direction);
			Assert.False(train.runAtStart);
			Assert.Equal(new[] { 3f, 6f }, train.wagons.Select(w => (float)Math.Round(w.railPathController.distance, 3)));
			Assert.All(train.wagons, w => Assert.Same(RailFrom(10f, 0f, 0f, RAIL_TYPE.U0), w.railPathController.targetPath.cachedRail));
			Assert.NotNull(train.trainSound);
			Assert.True(Enabled("btn_play"));
			NoErrors();
		}

		[Fact]
		public void TheLoadingScreenClosesAfterItsWaitOrAtOnceWhenTheInterstitialFails()
		{
			OpenTemplate(0.5f);
			GameController gc = GameController.Instance;
			Assert.True(host.Find("GameUI/LoadingPanel").activeSelf);
			Assert.False(gc.stageLight.enabled);
			host.Wait(2f);
			Assert.True(host.Find("GameUI/LoadingPanel").activeSelf);
			host.Wait(1.5f);
			Assert.False(host.Find("GameUI/LoadingPanel").activeSelf);
			Assert.True(gc.stageLight.enabled);
			Assert.Same(SoundManager.Instance.bgm_Title, Bgm.clip);
			Assert.Equal("", PlayerPrefs.GetString("prefKeyLastInterstitialDate", ""));

			// From the 6th game on, the interstitial is asked for; it fails here and the screen goes at once.
			PlayerPrefs.SetInt("prefKeyHowManyGames", 5);
			EngineHost.LoadScene("Game");
			host.Wait(0.2f);
			gc = GameController.Instance;
			Assert.False(host.Find("GameUI/LoadingPanel").activeSelf);
			Assert.True(gc.stageLight.enabled);
			Assert.NotEqual("", PlayerPrefs.GetString("prefKeyLastInterstitialDate", ""));

			// Within 125 s of that attempt no ad is asked for: the plain wait again.
			EngineHost.LoadScene("Game");
			host.Wait(2f);
			Assert.True(host.Find("GameUI/LoadingPanel").activeSelf);
			host.Wait(1.5f);
			Assert.False(host.Find("GameUI/LoadingPanel").activeSelf);
			NoErrors();
		}

		bool Offered(string holder)
		{
			return host.Find("HitTest/Arrows/" + holder).activeSelf;
		}

		[Fact]
		public void ArrowsBuildUpDownLeftRightAndDiagonalRailsEachFromTheNewEnd()
		{
			OpenTemplate();
			Assert.False(Offered("ForwardDown"));		// ground level: no way down
			// A tap on the other loose end's ball selects it instead, with its own arrows; back again.
			Pin west = PinAt(-15f, 0f, 0f);
			Assert.Contains("/Ball", Tap(west.transform.Find("Pin/Ball").gameObject));
			Assert.Equal(new[] { west }, Pins().Where(Selected));
			Assert.Same(west, PrefabHolder.Instance.hitTest.GetComponentsInChildren<Arrows>().Single().targetPin);
			Assert.Same(SoundManager.Instance.se_ObjSelect, Se.lastOneShot);
			Tap(PinAt(15f, 0f, 0f).transform.Find("Pin/Ball").gameObject);
			TapArrow("ForwardUp", "forward_up");
			Assert.True(Selected(PinAt(35f, 3.5f, 0f)));
			Assert.False(Offered("ForwardUp") || Offered("ForwardDown"));		// no slope straight after a slope
			TapArrow("Forward", "forward");
			Assert.True(Offered("ForwardDown"));		// above the ground, off a level rail
			TapArrow("ForwardDown", "forward_down");
			TapArrow("ForwardLeft", "forward_left");
			TapArrow("ForwardLeft", "forward_left");
			TapArrow("ForwardRight", "forward_right");
			TapArrow("Forward", "forward");		// a diagonal straight; its probes under HitTest take no taps

			Assert.Equal(new[] { RAIL_TYPE.S0, RAIL_TYPE.S0, RAIL_TYPE.S0, RAIL_TYPE.U0, RAIL_TYPE.S0, RAIL_TYPE.D0, RAIL_TYPE.C0_L, RAIL_TYPE.C0_L, RAIL_TYPE.C0_R, RAIL_TYPE.S1 },
				Rails().Select(r => r.railType));
			foreach (Pin raised in new[] { PinAt(35f, 3.5f, 0f), PinAt(45f, 3.5f, 0f) })
			{
				Assert.Equal(2, raised.level);
				Assert.True(raised.hasGirder);
			}
			Assert.Equal(1, PinAt(65f, 0f, 0f).level);
			Assert.False(PinAt(65f, 0f, 0f).hasGirder);
			// Each new rail starts at the pin it was built from; only the far ends are loose.
			Pin end = Pins().Single(Selected);
			Assert.Equal(new Vector3(82.93f, 0f, 22.07f), end.transform.position, new Vector3Near(0.05f));
			Assert.Equal(11, Pins().Length);
			Assert.All(Pins().Where(p => p != end && p != PinAt(-15f, 0f, 0f)), p => Assert.Equal(2, p.tips.Count));
			NoErrors();
		}

		[Fact]
		public void TheFreeRailIsMovedTurnedAndBuiltOnOkOnlyWhereItFits()
		{
			OpenTemplate();
			GameController gc = GameController.Instance;
			Click("Bottom/btn_rail");
			Assert.Equal(GameController.STATE.ADD_SPECIAL_RAIL, gc.state);
			IndependentSight ghost = Sights().Single();
			Assert.Equal("TestRail2", ghost.sightName);
			Assert.Equal(new Vector3(15f, 0f, 0f), ghost.transform.position);		// the screen centre: the selected pin
			Assert.False(Enabled("add_rail_btns/ok"));		// it lies on the track's end
			Click("add_rail_btns/cancel");
			Assert.Empty(Sights());
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.Equal(3, Rails().Length);

			Click("Bottom/btn_rail");
			ghost = Sights().Single();
			Do("press 667 375");
			Do("move 667 250");
			Do("move 667 150");
			Do("release", 0.5f);
			Vector3 at = ghost.transform.position;
			Assert.True(at.z < -20f);
			Assert.Equal(0f, at.x % 5f);
			Assert.Equal(0f, at.z % 5f);
			Assert.True(Enabled("add_rail_btns/ok"));
			Click("add_rail_btns/rotate");
			Assert.True(ghost.isSightRailRotate);
			Assert.True(Enabled("add_rail_btns/ok"));
			Click("add_rail_btns/ok", 1f);

			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.Empty(Sights());
			Assert.Equal(4, Rails().Length);
			Assert.Equal(DIRECTION.S, RailFrom(at.x, 0f, at.z - 5f).fromto.from);		// along z once turned
			Assert.Equal(6, Pins().Length);
			Assert.True(Selected(PinAt(at.x, 0f, at.z + 5f)));
			NoErrors();
		}

		void Balloon(Rail rail, bool trash, bool addTrain, bool parts)
		{
			TapRail(rail);
			Assert.True(Shown("btn_rail"));
			Assert.Equal(trash, Enabled("btn_rail/balloon/btn_trash"));
			Assert.Equal(addTrain, Enabled("btn_rail/balloon/btn_addtrain"));
			Assert.Equal(parts, Enabled("btn_rail/balloon/btn_addrailparts"));
		}

		[Fact]
		public void TheRailBalloonOffersTrashTrainAndPartsByTheCodesRules()
		{
			OpenLayout(Rich());
			Balloon(RailFrom(-10f, 0f, 0f), false, true, true);		// it leads into the point: its master
			Balloon(RailFrom(0f, 0f, 0f), true, true, false);		// it has a station
			Balloon(RailFrom(10f, 0f, 0f, RAIL_TYPE.U0), true, false, false);		// a slope, with the train on it
			Assert.Equal(GameController.STATE.RAIL, GameController.Instance.state);
			Balloon(RailFrom(0f, 0f, 0f, RAIL_TYPE.C0_L), true, true, true);
			Balloon(RailFrom(-15f, 0f, 0f, RAIL_TYPE.S2), true, true, true);
			NoErrors();
		}

		static GameObject Body(Train train)
		{
			return train.wagons[0].transform.Find("AxisOfRotation/Body").gameObject;
		}

		[Fact]
		public void ASelectedTrainFlipsItsStartDirectionAndHandsTheSelectionToTheNextTrain()
		{
			OpenLayout(TwoTrains());
			Train a = Trains()[0];
			Train b = Trains()[1];
			Assert.Contains("first hit: " + Kit.IndexedPath(Body(a)), Tap(Body(a)));
			Assert.True(Shown("btn_trash/btn_train_direct"));
			Assert.True(Shown("btn_next_train2"));
			Assert.False(Shown("btn_rail"));

			// run -> wait at the start -> run the other way
			Click("btn_trash/btn_train_direct");
			Assert.False(a.runAtStart);
			Assert.Equal(1, a.Direction);
			Click("btn_trash/btn_train_direct");
			Assert.True(a.runAtStart);
			Assert.Equal(-1, a.Direction);
			Assert.All(a.wagons, w => Assert.Equal(-1, w.railPathController.Direction));

			Click("btn_next_train2");
			Click("btn_trash/btn_train_direct");
			Assert.False(b.runAtStart);
			Assert.True(a.runAtStart);
			NoErrors();
		}

		[Fact]
		public void TrashDeletesTheTrainOrTheRailWithItsLonePinsAndTheMenuRemovesAllTrains()
		{
			OpenLayout(TwoTrains());
			Train b = Trains()[1];
			Tap(Body(Trains()[0]));
			Click("btn_trash");
			Assert.Equal(new[] { b }, Trains());
			Assert.False(Shown("btn_trash"));
			Assert.Equal(3, Rails().Length);

			Click("btn_menu");
			base.Click("GameUI/MenuPanel/FirstMenu/EN/btn_train_reset");
			host.Wait(0.5f);
			base.Click("GameUI/MenuPanel/FirstMenu/EN/btn_close");
			host.Wait(0.5f);
			Assert.Empty(Trains());
			Assert.False(Enabled("btn_play"));

			// The end rail goes with its loose pin; the pin it shared stays with the other rail.
			TapRail(RailFrom(-15f, 0f, 0f));
			Click("btn_rail/balloon/btn_trash");
			Assert.Equal(2, Rails().Length);
			Assert.Null(PinAt(-15f, 0f, 0f));
			Assert.Single(PinAt(-5f, 0f, 0f).tips);
			TapRail(RailFrom(-5f, 0f, 0f));
			Click("btn_rail/balloon/btn_trash");
			Assert.Equal(2, Pins().Length);
			Balloon(RailFrom(5f, 0f, 0f), false, true, true);		// the last rail cannot go
			NoErrors();
		}

		string[] Parts(Rail rail)
		{
			TapRail(rail);
			Click("btn_rail/balloon/btn_addrailparts", 1f);
			return host.Find(UI + "RailAttachmentSelector/Container/SelectScrollView/Grid").GetComponentsInChildren<RailAttachmentSelectButton>().Select(b => b.id).ToArray();
		}

		[Fact]
		public void PartsListOnlyUnlockedPartsThatFitTheRailTypeAndLevel()
		{
			OpenLayout(Rich());
			GameController gc = GameController.Instance;
			Rail ground = RailFrom(-10f, 0f, 0f);
			Assert.Equal(new[] { "Platform", "Station", "Tunnel_S0" }, Parts(ground));		// no crossing: its pack is not bought
			Click("RailAttachmentSelector/Container/SelectScrollView/Grid/Button_RailAttachmentSelect(Clone)[2]", 1f);
			Assert.Equal("Station", ground.railAttachmentId);
			Assert.NotNull(ground.transform.Find("AxisOfRotation/S0/Station"));
			Assert.Same(SoundManager.Instance.se_Cheer, Se.lastOneShot);
			Assert.Equal(GameController.STATE.RAIL, gc.state);

			Rail curve = RailFrom(0f, 0f, 0f, RAIL_TYPE.C0_L);
			Assert.Equal(new[] { "Tunnel_C0_L" }, Parts(curve));
			Click("RailAttachmentSelector/Container/SelectScrollView/Grid/Button_RailAttachmentSelect(Clone)", 1f);
			Assert.NotNull(curve.transform.Find("AxisOfRotation/C0_L/Tunnel_C0_L"));

			Rail raised = RailFrom(30f, 3.5f, 0f);
			Assert.Equal(new[] { "Bridge" }, Parts(raised));
			Click("RailAttachmentSelector/Container/CloseBtn", 1f);
			Assert.Null(raised.railAttachmentId);
			Assert.Equal(GameController.STATE.RAIL, gc.state);

			NoErrors();
		}

		[Fact]
		public void ANewTrainStartsWithTwoWagonsGrowsToWhatTheTrackHoldsAndIsKeptOnOkOnly()
		{
			OpenTemplate();
			GameController gc = GameController.Instance;
			TapRail(RailFrom(-15f, 0f, 0f));
			Click("btn_rail/balloon/btn_addtrain", 1f);
			Assert.Equal(GameController.STATE.ADD_TRAIN, gc.state);
			Assert.Equal(TrainDefine.Instance.trainParams.Select(p => p.id),
				host.Find(UI + "TrainSelector/Container/SelectScrollView/Grid").GetComponentsInChildren<TrainSelectButton>().Select(b => b.id));
			Assert.False(Shown("TrainSelector/Container/RewardBalloon"));		// no ad loads in a run
			Click("TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]", 1f);
			Train train = Trains().Single();
			Assert.Equal("Type01", train.trainId);
			Assert.Equal(2, train.wagons.Count);
			Assert.True(Shown("add_train_btns"));
			Assert.False(Shown("TrainSelector"));

			// From the middle of the end rail 25 units of track: a wagon every 3 units.
			for (int i = 0; i < 8; i++)
			{
				Click("add_train_btns/plus", 0.3f);
			}
			Assert.Equal(9, train.wagons.Count);
			Assert.Same(SoundManager.Instance.se_common_error, Se.lastOneShot);
			for (int i = 0; i < 8; i++)
			{
				Click("add_train_btns/minus", 0.1f);
			}
			Assert.Equal(2, train.wagons.Count);
			Assert.Same(SoundManager.Instance.se_common_error, Se.lastOneShot);
			Click("add_train_btns/direction");
			Assert.False(train.runAtStart);
			Click("add_train_btns/direction");
			Assert.True(train.runAtStart);
			Assert.Equal(-1, train.Direction);
			Click("add_train_btns/ok", 1f);
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.NotNull(train.trainSound);
			Assert.False(Shown("add_train_btns"));
			Assert.True(Enabled("btn_play"));

			// Cancel drops the pending train.
			TapRail(RailFrom(5f, 0f, 0f));
			Click("btn_rail/balloon/btn_addtrain", 1f);
			Click("TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[2]", 1f);
			Assert.Equal(2, Trains().Length);
			Click("add_train_btns/cancel");
			Assert.Equal(new[] { train }, Trains());
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			NoErrors();
		}

		[Fact]
		public void ASecondPickAfterARefusedOneKeepsTheSelectorOpenAndItsCloseGoesBackToRail()
		{
			OpenTemplate();
			GameController gc = GameController.Instance;
			// A loop of six left curves off the middle pin ends in a 5-long S2, too short for any train.
			Tap(PinAt(-5f, 0f, 0f).transform.Find("Pin/Ball").gameObject);
			for (int i = 0; i < 6; i++)
			{
				TapArrow("ForwardLeft", "forward_left");
			}
			TapArrow("Forward", "forward");
			TapRail(RailFrom(-15f, 0f, 10f, RAIL_TYPE.S2));
			Click("btn_rail/balloon/btn_addtrain", 1f);
			Click("TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]", 1f);
			Click("TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[12]", 1f);
			Assert.Empty(Trains().Single().wagons);
			Assert.Same(SoundManager.Instance.se_common_error, Se.lastOneShot);
			Click("TrainSelector/Container/CloseBtn", 1f);
			Assert.Equal(GameController.STATE.RAIL, gc.state);
			Assert.Empty(Trains());
			Assert.True(Shown("btn_play"));
			Assert.False(Enabled("btn_play"));
			NoErrors();
		}

		[Fact]
		public void ACancelledFirstTrainLeavesPlayDisabled()
		{
			OpenTemplate();
			TapRail(RailFrom(-15f, 0f, 0f));
			Click("btn_rail/balloon/btn_addtrain", 1f);
			Click("TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]", 1f);
			Click("add_train_btns/cancel");
			Assert.Empty(Trains());
			Assert.False(Enabled("btn_play"));
			NoErrors();
		}

		[Fact]
		public void ARewardedVideoGivesALockedTrialTrainThatTheSavedLayoutDoesNotKeep()
		{
			OpenTemplate();		// no fill: the scene's ad load fails
			RewardVideoAdManager ads = host.Find("RewardVideoAdManager").GetComponent<RewardVideoAdManager>();
			Assert.True(ads.OnFailed);
			GoogleMobileAds.Api.RewardBasedVideoAd.TestFill("trial", 1);		// the next ad load fills
			ReturnToTitle();
			OpenTemplate();
			Assert.False(ads.OnFailed);		// the old failure is not read as this load's
			GameController gc = GameController.Instance;
			TapRail(RailFrom(-15f, 0f, 0f));
			Click("btn_rail/balloon/btn_addtrain", 1f);
			Assert.True(Shown("TrainSelector/Container/RewardBalloon"));
			Click("TrainSelector/Container/RewardBalloon");
			Assert.True(host.Find("GameUI/RewardVideoDialogPanel").activeSelf);
			base.Click("GameUI/RewardVideoDialogPanel/Center/EN/btn_yes");
			host.Wait(1.5f);

			Train trial = Trains().Single();
			Assert.Null(TrainDefine.Instance.getParam(trial.trainId, false));
			Assert.Contains(TrainDefine.Instance.lockTrainParams, p => p.id == trial.trainId);
			Assert.Equal(2, trial.wagons.Count);
			Assert.True(Shown("add_train_btns"));
			Assert.False(Bgm.mute);
			Click("add_train_btns/ok", 1f);
			Assert.Equal(GameController.STATE.RAIL, gc.state);

			gc.saveWorld("trial", true);
			EngineHost.LoadScene("Game");
			host.Wait(4f);
			Assert.Equal(3, Rails().Length);
			Assert.Empty(Trains());
			NoErrors();
		}
	}
}
