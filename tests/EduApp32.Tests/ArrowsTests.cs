using System;
using System.IO;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// Track building with the arrows at a selected pin (jobs 26–27), level crossings (job 42) and
	/// the scenery highlight (jobs 49–53), in the Game scene opened on a saved layout.
	/// </summary>
	public class ArrowsTests : IDisposable
	{
		readonly string dataDir;
		readonly GameHost host;

		public ArrowsTests()
		{
			dataDir = Path.Combine(Path.GetTempPath(), "eduapp32-arrows-" + Guid.NewGuid().ToString("N"));
			host = GameHost.Start(dataDir);
		}

		/// <summary>
		/// Opens the Game scene on a saved layout, as the title's save list does, and waits for the
		/// loading screen to close.
		/// </summary>
		void Open(WorldData world)
		{
			File.WriteAllText(Define.path_save_data_dir + "layout.data", JsonUtility.ToJson(world));
			File.WriteAllText(Define.path_save_data_dir + "layout.metadata", JsonUtility.ToJson(new WorldMeta("layout", 5, "layout")));
			Define.world_id = "layout";
			Define.isTemplate = false;
			EngineHost.LoadScene("Game");
			host.Wait(4f);
		}

		/// <summary>
		/// count straight rails eastwards from (40,0,0) with their pins; attachment on rail
		/// attachedRail (index) if given.
		/// </summary>
		static WorldData Line(int count, int attachedRail = -1, string attachment = "")
		{
			WorldData world = new WorldData();
			for (int i = 0; i < count; i++)
			{
				RailData rail = new RailData(i + 1, new Vector3(40f + 10f * i, 0f, 0f), DIRECTION.W, DESTINATION.STRAIGHT, i == attachedRail ? attachment : "");
				rail.start_tip_pin_id = 100 + i;
				rail.end_tip_pin_id = 101 + i;
				world.rails.Add(rail);
			}
			for (int i = 0; i <= count; i++)
			{
				PinData pin = new PinData(100 + i, new Vector3(40f + 10f * i, 0f, 0f), 1);
				if (i > 0)
				{
					pin.tips.Add(new TipData(i, false));
				}
				if (i < count)
				{
					pin.tips.Add(new TipData(i + 1, true));
				}
				world.pins.Add(pin);
			}
			return world;
		}

		public void Dispose()
		{
			Define.world_id = null;
			try
			{
				Directory.Delete(dataDir, true);
			}
			catch (IOException)
			{
			}
		}

		static Rail[] Rails()
		{
			return PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
		}

		/// <summary>
		/// The arrow set at pos whose arrows point along heading (a through pin has two).
		/// </summary>
		static Arrows ArrowsAt(Vector3 pos, Vector3 heading)
		{
			foreach (Arrows a in PrefabHolder.Instance.hitTest.GetComponentsInChildren<Arrows>())
			{
				if (Vector3.Distance(a.transform.position, pos) < 0.01f
				 && Vector3.Distance(a.transform.TransformDirection(Vector3.right), heading) < 0.01f)
				{
					return a;
				}
			}
			return null;
		}

		static Arrows ArrowsAt(Vector3 pos)
		{
			return ArrowsAt(pos, Vector3.right);
		}

		static Pin PinAt(Vector3 pos)
		{
			foreach (Pin p in PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>())
			{
				if (Vector3.Distance(p.transform.position, pos) < 0.1f)
				{
					return p;
				}
			}
			return null;
		}

		/// <summary>
		/// A finger tap on the pin's ball, as the player selects a pin.
		/// </summary>
		string TapPin(Vector3 pos)
		{
			string said = host.Do("tap " + Kit.IndexedPath(PinAt(pos).transform.Find("Pin/Ball").gameObject));
			Assert.Contains("/Ball", said.Substring(said.IndexOf("first hit:")));
			host.Wait(1f);
			return said;
		}

		static bool Shown(Arrows arrows, string holder)
		{
			return arrows.transform.Find(holder).gameObject.activeSelf;
		}

		/// <summary>
		/// A finger tap on one arrow of the set; the host says what the ray met first.
		/// </summary>
		string Tap(Arrows arrows, string holder)
		{
			string said = host.Do("tap " + Kit.IndexedPath(arrows.transform.Find(holder).GetComponentInChildren<Collider>().gameObject));
			Assert.Contains("first hit: HitTest/Arrows", said);
			host.Wait(1f);
			return said;
		}

		[Fact]
		public void SelectedPinOffersItsArrowsAndEachBuildsItsRail()
		{
			Open(Line(1));
			TapPin(new Vector3(50f, 0f, 0f));

			Arrows arrows = ArrowsAt(new Vector3(50f, 0f, 0f));
			Assert.NotNull(arrows);
			Assert.True(Shown(arrows, "Forward"));
			Assert.True(Shown(arrows, "ForwardLeft"));
			Assert.True(Shown(arrows, "ForwardRight"));
			Assert.True(Shown(arrows, "ForwardUp"));
			Assert.False(Shown(arrows, "ForwardDown"));		// ground level: no way down

			Tap(arrows, "Forward");
			Assert.Equal(2, Rails().Length);
			Assert.Contains(Rails(), r => r.railType == RAIL_TYPE.S0 && Vector3.Distance(r.transform.position, new Vector3(50f, 0f, 0f)) < 0.01f);

			// The new end pin (60,0,0) is selected next; going up makes a raised pin with a girder.
			arrows = ArrowsAt(new Vector3(60f, 0f, 0f));
			Assert.NotNull(arrows);
			Tap(arrows, "ForwardUp");
			Pin top = PinAt(new Vector3(80f, 3.5f, 0f));
			Assert.NotNull(top);
			Assert.Equal(2, top.level);
			Assert.True(top.hasGirder);

			// A slope hangs at the raised loose end: no slope straight after it, a straight is fine.
			arrows = ArrowsAt(top.transform.position);
			Assert.NotNull(arrows);
			Assert.False(Shown(arrows, "ForwardUp"));
			Assert.False(Shown(arrows, "ForwardDown"));
			Assert.True(Shown(arrows, "Forward"));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void ArrowWhoseRailWouldOverlapAnotherIsNotOffered()
		{
			Open(Line(2));
			// A rail lying where a left curve eastwards from (50,0,0) would go, clear of the straights.
			RailBuilder.Instance.InstantiateRailObject(new Vector3(52f, 0f, 3f), DIRECTION.W, DESTINATION.STRAIGHT, true);
			host.Wait(1f);

			// (50,0,0) joins two rails: one arrow set each way, offering only branches beside them.
			TapPin(new Vector3(50f, 0f, 0f));
			Arrows east = ArrowsAt(new Vector3(50f, 0f, 0f), Vector3.right);
			Arrows west = ArrowsAt(new Vector3(50f, 0f, 0f), Vector3.left);
			Assert.False(Shown(east, "Forward"));		// along the rail already there
			Assert.False(Shown(east, "ForwardLeft"));	// across the rail at z 3
			Assert.True(Shown(east, "ForwardRight"));
			Assert.False(Shown(east, "ForwardUp"));
			Assert.False(Shown(west, "Forward"));
			Assert.True(Shown(west, "ForwardLeft"));
			Assert.True(Shown(west, "ForwardRight"));

			// The branch makes the pin a point.
			Tap(east, "ForwardRight");
			Assert.True(PinAt(new Vector3(50f, 0f, 0f)).isPoint());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void GapTooShortForAStraightIsClosedWithTheShortStraight()
		{
			WorldData world = Line(1);
			// A second straight from (55,0,0): a full straight from (50,0,0) would run into it.
			RailData far = new RailData(2, new Vector3(55f, 0f, 0f), DIRECTION.W, DESTINATION.STRAIGHT, "");
			far.start_tip_pin_id = 102;
			far.end_tip_pin_id = 103;
			world.rails.Add(far);
			PinData a = new PinData(102, new Vector3(55f, 0f, 0f), 1);
			a.tips.Add(new TipData(2, true));
			PinData b = new PinData(103, new Vector3(65f, 0f, 0f), 1);
			b.tips.Add(new TipData(2, false));
			world.pins.Add(a);
			world.pins.Add(b);
			Open(world);

			TapPin(new Vector3(50f, 0f, 0f));
			Arrows arrows = ArrowsAt(new Vector3(50f, 0f, 0f));
			Assert.True(Shown(arrows, "Forward"));
			Tap(arrows, "Forward");

			Assert.Contains(Rails(), r => r.railType == RAIL_TYPE.S2);
			Assert.Equal(3, Rails().Length);
			Assert.Equal(4, PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>().Length);
			Assert.Equal(2, PinAt(new Vector3(55f, 0f, 0f)).tips.Count);
			Assert.Equal(0, host.Errors);
		}

		static bool BarsDown(Crossing crossing)
		{
			foreach (GameObject bar in crossing.Bars)
			{
				if ((bar.transform.localRotation * Vector3.up).y > 0.2f)
				{
					return false;
				}
			}
			return true;
		}

		static bool BarsUp(Crossing crossing)
		{
			foreach (GameObject bar in crossing.Bars)
			{
				if ((bar.transform.localRotation * Vector3.up).y < 0.95f)
				{
					return false;
				}
			}
			return true;
		}

		[Fact]
		public void CrossingClosesWhileATrainPassesAndOpensAfter()
		{
			// A level crossing as a saved layout brings it back (the attachment's pack is not bought here).
			WorldData world = Line(8, 1, "Crossing1");
			TrainData train = new TrainData("Type01", 1f);
			train.wagons.Add(new WagonData(1, 6f, false));
			train.wagons.Add(new WagonData(1, 3f, false));
			world.trains.Add(train);
			Open(world);

			Crossing crossing = null;
			foreach (Rail r in Rails())
			{
				if (r.isCrossing)
				{
					crossing = r.crossing;
				}
			}
			Assert.NotNull(crossing);
			Assert.True(BarsUp(crossing));

			host.Do("click GameUI/BasicPanel/EN/btn_play");
			Train running = PrefabHolder.Instance.trainParent.GetComponentInChildren<Train>();
			bool closed = false;
			bool reopened = false;
			for (float t = 0f; t < 20f && !reopened; t += 0.1f)
			{
				host.Wait(0.1f);
				closed |= BarsDown(crossing);
				float rear = float.MaxValue;
				foreach (Wagon w in running.wagons)
				{
					rear = Mathf.Min(rear, w.transform.position.x);
				}
				// Past the crossing rail (50..60) and the one after it, plus the reopening delay.
				if (closed && rear > 80f)
				{
					reopened = BarsUp(crossing);
				}
			}
			Assert.True(closed);
			Assert.True(reopened);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void SceneryHighlightIsRedOnARailWhiteOnFreeGroundAndOffWhenPlaced()
		{
			Open(Line(1));
			GameController gc = GameController.Instance;
			host.Do("click GameUI/BasicPanel/EN/Bottom/btn_sight");
			host.Wait(1f);
			host.Do("click GameUI/BasicPanel/EN/SightSelector/Container/SelectScrollView/Grid/Button_SightSelect(Clone)[1]");
			Assert.Equal("House1", gc.continuousCreatingSightName);

			// Put on the rail: red.
			gc.makeSightTemporary(new Vector3(45f, 0f, 0f));
			host.Wait(0.2f);
			SightDispHitArea area = PrefabHolder.Instance.sightParent.GetComponentInChildren<SightDispHitArea>();
			Assert.True(area.DispHitAreaObj.enabled);
			Assert.StartsWith("CautionRed", area.DispHitAreaObj.sharedMaterial.name);
			Assert.True(area.ArrowsObj.activeSelf);
			gc.makeSightCancel();		// not placeable: removed
			host.Wait(0.2f);

			// A tap on free ground: white.
			host.Do("press 300 300");
			host.Do("release");
			host.Wait(0.2f);
			IndependentSight sight = PrefabHolder.Instance.sightParent.GetComponentInChildren<IndependentSight>();
			area = sight.sightDispHitArea;
			Assert.True(area.DispHitAreaObj.enabled);
			Assert.StartsWith("CautionWhite", area.DispHitAreaObj.sharedMaterial.name);
			host.Do("click GameUI/BasicPanel/EN/sight_btns/ok");
			Assert.False(area.DispHitAreaObj.enabled);
			Assert.False(area.ArrowsObj.activeSelf);
			Assert.Single(PrefabHolder.Instance.sightParent.GetComponentsInChildren<IndependentSight>());

			// A tap on the placed piece selects it again with its highlight and arrows.
			host.Do("tap " + Kit.IndexedPath(sight.sightCollider.gameObject));
			Assert.True(area.DispHitAreaObj.enabled);
			Assert.True(area.ArrowsObj.activeSelf);
			Assert.Equal(0, host.Errors);
		}
}
}
