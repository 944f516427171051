using System;
using System.IO;
using System.Linq;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The Game scene's editing jobs 23–37 as a player runs them through the host: entering from
	/// the title's template or save list, the loading screen, building track with the arrows and
	/// the free rail, the rail and train balloons, rail parts, adding trains and the reward trial.
	/// </summary>
	public class EditJobsTests : IDisposable
	{
		const string UI = "GameUI/BasicPanel/EN/";
		readonly string dataDir;
		readonly GameHost host;
		readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

		public EditJobsTests()
		{
			dataDir = Path.Combine(Path.GetTempPath(), "eduapp32-edit-" + Guid.NewGuid().ToString("N"));
			host = GameHost.Start(dataDir);
			Action<string> sink = EngineHost.LogSink;
			EngineHost.LogSink = line =>
			{
				if (line != null && (line.StartsWith("Error") || line.StartsWith("Exception")))
				{
					errors.AppendLine(line);
				}
				sink(line);
			};
			PlayerPrefs.SetInt("prefKeyFirstTutorial", 1);		// the tutorial was seen: Start opens the lists
		}

		public void Dispose()
		{
			EngineHost.Reset();
			try
			{
				Directory.Delete(dataDir, true);
			}
			catch (IOException)
			{
			}
		}

		void NoErrors()
		{
			Assert.True(host.Errors == 0, errors.ToString());
		}

		string Do(string command)
		{
			string said = host.Do(command);
			if (command.StartsWith("click "))
			{
				Assert.StartsWith("clicked", said);
			}
			return said;
		}

		void Click(string path, float wait = 0.5f)
		{
			Do("click " + UI + path);
			host.Wait(wait);
		}

		/// <summary>Start on the title, then the template in the layout list.</summary>
		void EnterTemplate(float wait = 4f)
		{
			Do("click MyUI/BasicPanel/Common/EN/Center/Mobile/btn_start");
			host.Wait(2f);
			Do("click MyUI/SelectPanel/Container_Selector/Menu_Template/SelectScrollView/Grid/template_default");
			host.Wait(wait);
		}

		/// <summary>The layout written as a save file, then opened from the title's saved list.</summary>
		void EnterSave(WorldData world)
		{
			File.WriteAllText(Define.path_save_data_dir + "layout.data", JsonUtility.ToJson(world));
			File.WriteAllBytes(Define.path_save_data_dir + "layout.png", new Texture2D(4, 4).EncodeToPNG());
			File.WriteAllText(Define.path_save_data_dir + "layout.metadata", JsonUtility.ToJson(new WorldMeta("layout", 5, "layout")));
			Do("click MyUI/BasicPanel/Common/EN/Center/Mobile/btn_savedata");
			host.Wait(2f);
			Do("click MyUI/SelectPanel/Container_Selector/Menu_SaveData/SelectScrollView/Grid/Button_SaveData(Clone)");
			host.Wait(4f);
			Assert.Equal("Game", EngineHost.SceneName);
		}

		/// <summary>A finger tap on a 3-D object; the host says what the ray met first.</summary>
		string Tap(GameObject go, float wait = 1f)
		{
			string said = host.Do("tap " + Kit.IndexedPath(go));
			host.Wait(wait);
			return said;
		}

		string TapRail(Rail rail)
		{
			string said = Tap(rail.transform.Find("AxisOfRotation/" + rail.railType + "/RailDispHitArea").gameObject);
			Assert.Contains("first hit: " + Kit.IndexedPath(rail.gameObject), said);
			return said;
		}

		void TapArrow(string holder, string collider)
		{
			string said = host.Do("tap HitTest/Arrows/" + holder + "/Rotate/Offset/Model/" + collider);
			Assert.Contains("first hit: HitTest/Arrows", said);
			host.Wait(1.5f);
		}

		bool Shown(string path)
		{
			return host.Find(UI + path).activeInHierarchy;
		}

		bool Enabled(string path)
		{
			return host.Find(UI + path).GetComponent<UIButton>().isEnabled;
		}

		static Rail[] Rails()
		{
			return PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
		}

		static Rail RailFrom(float x, float y, float z, RAIL_TYPE type = RAIL_TYPE.S0)
		{
			return Rails().Single(r => r.railType == type && Vector3.Distance(r.transform.position, new Vector3(x, y, z)) < 0.05f);
		}

		static Pin[] Pins()
		{
			return PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
		}

		static Pin PinAt(float x, float y, float z)
		{
			return Pins().SingleOrDefault(p => Vector3.Distance(p.transform.position, new Vector3(x, y, z)) < 0.05f);
		}

		static bool Selected(Pin pin)
		{
			return pin.transform.Find("Pin/Ball").GetComponent<MeshRenderer>().sharedMaterial == pin.onMaterial;
		}

		static Train[] Trains()
		{
			return PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
		}

		static AudioClip LastSE()
		{
			return SoundManager.Instance.GetComponents<AudioSource>().Select(s => s.lastOneShot).LastOrDefault(c => c != null);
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
		public void Job23_EnteringFromTheTemplateSelectsItsFirstPinAndForgetsTheTemplate()
		{
			EnterTemplate();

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
		public void Job24_ASaveComesBackAsSavedAndSkipsATrainOfALockedPack()
		{
			EnterSave(Rich());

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
			Assert.Same(point, RailFrom(-10f, 0f, 0f).getEndTip().belongPin);

			IndependentSight house = PrefabHolder.Instance.sightParent.GetComponentsInChildren<IndependentSight>().Single();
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
		public void Job25_TheLoadingScreenClosesAfterItsWaitOrAtOnceWhenTheInterstitialFails()
		{
			EnterTemplate(0.5f);
			GameController gc = GameController.Instance;
			Assert.True(host.Find("GameUI/LoadingPanel").activeSelf);
			Assert.False(gc.stageLight.enabled);
			host.Wait(2f);
			Assert.True(host.Find("GameUI/LoadingPanel").activeSelf);
			host.Wait(1.5f);
			Assert.False(host.Find("GameUI/LoadingPanel").activeSelf);
			Assert.True(gc.stageLight.enabled);
			Assert.Same(SoundManager.Instance.bgm_Title, SoundManager.Instance.GetComponent<AudioSource>().clip);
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
	}
}
