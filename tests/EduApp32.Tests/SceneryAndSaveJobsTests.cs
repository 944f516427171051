using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// Game scene jobs as a player runs them through the host: scenery (choose, place, rotate,
	/// stack, reselect, move, delete), the menu and the way back to the title, saving (title,
	/// files, overwrite, copy, reload), the Japanese attention notice and the back key.
	/// </summary>
	public class SceneryAndSaveJobsTests : TestHost
	{
		string lang = "EN";

		const string Ui = "GameUI/BasicPanel/";
		const string Grid = "/SightSelector/Container/SelectScrollView/Grid/Button_SightSelect(Clone)";
		const string Menu = "GameUI/MenuPanel/";

		/// <summary>
		/// Starts the app (tutorial already seen) and opens template_default from the title's layout list.
		/// </summary>
		void Open(SystemLanguage language = SystemLanguage.English, string streaming = null)
		{
			lang = language == SystemLanguage.Japanese ? "JA" : "EN";
			Start(language: language, streaming: streaming);
			Title();
		}

		void Title()
		{
			OpenTemplate(4f, lang);
			Assert.Equal(GameController.STATE.RAIL, Gc.state);
		}

		static GameController Gc { get { return GameController.Instance; } }

		bool OkEnabled()
		{
			return host.Find(Ui + lang + "/sight_btns/ok").GetComponent<UIButton>().isEnabled;
		}

		static IndependentSight Pending()
		{
			return Sights().SingleOrDefault(s => s.isPending);
		}

		/// <summary>Screen point of a world position through the scene's 3-D camera.</summary>
		static string Screen(Vector3 world)
		{
			Vector3 p = Gc.orbitCamera.WorldToScreenPoint(world);
			return p.x.ToString("0.#", CultureInfo.InvariantCulture) + " " + p.y.ToString("0.#", CultureInfo.InvariantCulture);
		}

		/// <summary>Where a finger at screen (x, y) meets the floor (layer 11), as GameController sees it.</summary>
		static Vector3 FloorAt(float x, float y)
		{
			Ray ray = Gc.orbitCamera.ScreenPointToRay(new Vector3(x, y, 0f));
			RaycastHit hit;
			Assert.True(Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << 11));
			return ray.GetPoint(hit.distance);
		}

		void EnterSightEdit(int button)
		{
			Click(Ui + lang + "/Bottom/btn_sight");
			host.Wait(1f);
			Click(Ui + lang + Grid + "[" + button + "]");
		}

		IndependentSight Place(float x, float y)
		{
			Do("tap " + x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture), 0.2f);
			IndependentSight s = Pending();
			Assert.NotNull(s);
			return s;
		}

		/// <summary>A finger drag of the piece to the screen point of a world position.</summary>
		void Drag(IndependentSight piece, Vector3 onto)
		{
			Do("press " + Kit.IndexedPath(piece.sightCollider.gameObject));
			Do("move " + Screen(onto));
			Do("release", 0.2f);
		}

		[Fact]
		public void SceneryModePlacesAPieceOnTheGridOnlyWhereItFitsOnTheFloor()
		{
			Open();
			Click(Ui + "EN/Bottom/btn_sight");
			host.Wait(1f);
			Assert.Equal(GameController.STATE.SIGHT_EDIT, Gc.state);
			Assert.False((bool)Kit.Get(Gc, "isShowPins"));
			Assert.Equal(SightDefine.Instance.sightParams.Count, host.Find(Ui + "EN/SightSelector/Container/SelectScrollView/Grid").transform.childCount);
			Assert.Equal("House1", Gc.continuousCreatingSightName);
			Assert.True(Shown(Ui + "EN/SightSelector/Container/Caption"));

			// A half-shift block goes to the centre of the 2.5 cell under the finger.
			Click(Ui + "EN" + Grid + "[16]");
			Assert.Equal("Block2.5x2.5", Gc.continuousCreatingSightName);
			Vector3 floor = FloorAt(300f, 300f);
			IndependentSight block = Place(300f, 300f);
			Assert.Equal(Mathf.Floor(floor.x / 2.5f) * 2.5f + 1.25f, block.transform.position.x, 3);
			Assert.Equal(Mathf.Floor(floor.z / 2.5f) * 2.5f + 1.25f, block.transform.position.z, 3);
			Assert.True(OkEnabled());
			// On free ground its highlight is white, with its move arrows; placed, both go.
			SightDispHitArea area = block.sightDispHitArea;
			Assert.True(area.DispHitAreaObj.enabled && area.ArrowsObj.activeSelf);
			Assert.StartsWith("CautionWhite", area.DispHitAreaObj.sharedMaterial.name);
			Click(Ui + "EN/sight_btns/ok");
			Assert.False(block.isPending);
			Assert.False(Shown(Ui + "EN/sight_btns"));
			Assert.False(area.DispHitAreaObj.enabled || area.ArrowsObj.activeSelf);

			// A house goes to the nearest grid point; dragged onto the block or the track its OK is refused.
			Click(Ui + "EN" + Grid + "[1]");
			floor = FloorAt(500f, 380f);
			IndependentSight house = Place(500f, 380f);
			Assert.Equal(Mathf.Round(floor.x / 2.5f) * 2.5f, house.transform.position.x, 3);
			Assert.Equal(Mathf.Round(floor.z / 2.5f) * 2.5f, house.transform.position.z, 3);
			Assert.True(OkEnabled());
			foreach (Vector3 onto in new[] { block.transform.position, Vector3.zero })
			{
				Drag(house, onto);
				Assert.True(Vector3.Distance(onto, house.transform.position) < 2f);
				Assert.False(OkEnabled());
				Assert.StartsWith("CautionRed", house.sightDispHitArea.DispHitAreaObj.sharedMaterial.name);
			}
			Assert.Contains("not clicked", host.Do("click " + Ui + "EN/sight_btns/ok"));
			Assert.True(house.isPending);

			// A tap elsewhere cancels a piece that does not fit: it is removed.
			Do("tap 300 600", 0.2f);
			Assert.True(house == null);

			// Past the floor's edge (the finger on touchFloor) OK is refused as well.
			IndependentSight outside = Place(5f, 400f);
			Assert.True(outside.transform.position.x < -Define.FLOOR_SIZE_X * 0.5f);
			Assert.False(OkEnabled());

			// Leaving the mode drops it and keeps the placed block.
			Click(Ui + "EN/SightSelector/Container/CloseBtn");
			host.Wait(1f);
			Assert.Equal(GameController.STATE.RAIL, Gc.state);
			Assert.Equal(new[] { block }, Sights());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void APiecePlacedUnderRaisedTrackRemovesThePillarsItOverlaps()
		{
			Open();
			// From the east end up to 3.5, on, and up to 7: the pin at (65,7,0) stands on two pillars.
			Tap(PinAt(new Vector3(15f, 0f, 0f)).transform.Find("Pin/Ball").gameObject);
			foreach (string arrow in new[] { "ForwardUp/Rotate/Offset/Model/forward_up", "Forward/Rotate/Offset/Model/forward", "ForwardUp/Rotate/Offset/Model/forward_up" })
			{
				Do("tap HitTest/Arrows/" + arrow, 1.5f);
			}
			Pin raised = PinAt(new Vector3(65f, 7f, 0f));
			Assert.True(raised.hasGirder);

			// A tree below the rails, over the pillars: it fits, and its OK takes them away.
			EnterSightEdit(23);
			Vector3 at = Gc.orbitCamera.WorldToScreenPoint(new Vector3(65.8f, 0f, 1.1f));
			IndependentSight tree = Place(at.x, at.y);
			Assert.Equal(new Vector3(65f, 0f, 0f), tree.transform.position);
			Assert.True(OkEnabled());
			Click(Ui + "EN/sight_btns/ok");
			host.Wait(0.5f);
			Assert.False(raised.hasGirder);
			Assert.Null(raised.transform.Find(PrefabHolder.Instance.girderPrefab.name));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void RotateTurnsAPieceByItsTypesStepAndTheNextPieceStartsAtThatAngle()
		{
			Open();
			EnterSightEdit(1);
			IndependentSight house = Place(300f, 300f);
			Click(Ui + "EN/sight_btns/rotate");
			Click(Ui + "EN/sight_btns/rotate");
			host.Wait(0.2f);
			Assert.Equal(90f, house.transform.rotation.eulerAngles.y, 2);
			Assert.True(OkEnabled());
			Click(Ui + "EN/sight_btns/ok");
			IndependentSight second = Place(800f, 250f);
			Assert.Equal(90f, second.transform.rotation.eulerAngles.y, 2);
			Do("tap 300 600", 0.2f);		// a tap elsewhere keeps a piece that fits
			Assert.False(second.isPending);
			Assert.Null(Pending());

			// Blocks turn by 90; choosing a type starts again from 0.
			Click(Ui + "EN" + Grid + "[11]");
			IndependentSight block = Place(1000f, 300f);
			Assert.Equal(0f, block.transform.rotation.eulerAngles.y, 2);
			Click(Ui + "EN/sight_btns/rotate");
			Assert.Equal(90f, block.transform.rotation.eulerAngles.y, 2);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void BlocksStackOnABlockUpToTheHeightLimitAndADraggedUpperBlockKeepsItsLevel()
		{
			Open();
			EnterSightEdit(11);
			IndependentSight ground = Place(300f, 300f);
			Click(Ui + "EN/sight_btns/ok");

			IndependentSight top = ground;
			for (int level = 1; level <= 3; level++)
			{
				Tap(top.sightCollider.gameObject, 0.2f);
				IndependentSight next = Pending();
				Assert.NotNull(next);
				Assert.Equal(3.5f * level, next.transform.position.y, 3);
				Assert.True(OkEnabled());
				if (level == 1)
				{
					// touchFloor follows the piece, so a drag keeps it on its level.
					Assert.Equal(3.5f - 2f, Gc.touchFloor.transform.position.y, 3);
					Drag(next, next.transform.position + new Vector3(10f, 0f, 0f));
					Assert.Equal(3.5f, next.transform.position.y, 3);
					Assert.True(next.transform.position.x > ground.transform.position.x + 5f);
					Drag(next, ground.transform.position + new Vector3(0f, 3.5f, 0f));
					Assert.Equal(0f, Vector3.Distance(ground.transform.position + new Vector3(0f, 3.5f, 0f), next.transform.position), 3);
				}
				Click(Ui + "EN/sight_btns/ok");
				Assert.Equal(-2f, Gc.touchFloor.transform.position.y, 3);
				top = next;
			}

			// A fifth level (17.5) is above 13.5: the tap on the top block makes nothing.
			Tap(top.sightCollider.gameObject, 0.2f);
			Assert.Null(Pending());
			Assert.Equal(4, Sights().Length);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void APlacedPieceIsReselectedByTapOrLongPressMovedWithTheSoundAndDeleted()
		{
			Open();
			EnterSightEdit(1);
			IndependentSight house = Place(300f, 300f);
			Click(Ui + "EN/sight_btns/ok");
			string collider = Kit.IndexedPath(house.sightCollider.gameObject);

			// A tap selects it again: highlight, arrows and buttons; OK unmoved plays no OK sound.
			Do("tap " + collider, 0.2f);
			Assert.True(house.sightDispHitArea.DispHitAreaObj.enabled);
			Assert.True(house.sightDispHitArea.ArrowsObj.activeSelf);
			Assert.True(Shown(Ui + "EN/sight_btns"));
			int sounds = Se.oneShotCount;
			Click(Ui + "EN/sight_btns/ok");
			Assert.Equal(sounds, Se.oneShotCount);
			Assert.False(Shown(Ui + "EN/sight_btns"));

			// A long press (0.43 s) selects it while the finger is still down.
			Do("press " + collider, 0.6f);
			Assert.True(Shown(Ui + "EN/sight_btns"));
			Do("release", 0.2f);

			// Dragged by the finger it moves on the grid; OK after a move plays the OK sound.
			Vector3 before = house.transform.position;
			Drag(house, before + new Vector3(12.5f, 0f, 0f));
			Assert.Equal(before + new Vector3(12.5f, 0f, 0f), house.transform.position);
			Click(Ui + "EN/sight_btns/ok");
			Assert.Same(SoundManager.Instance.se_SightButtonOK, Se.lastOneShot);

			Do("tap " + collider, 0.2f);
			Click(Ui + "EN/sight_btns/delete");
			host.Wait(0.2f);
			Assert.Empty(Sights());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TheMenuClosesAndReturnsToTheTitleOnlyAfterYesAndNothingIsSaved()
		{
			Open();
			Do("tap forward", 1f);
			Click(Ui + "EN/btn_menu");
			host.Wait(0.5f);
			Assert.Equal(GameController.STATE.MENU, Gc.state);
			Assert.False((bool)Kit.Get(Gc, "isShowPins"));
			Assert.True(Shown(Menu + "FirstMenu/EN"));
			Click(Menu + "FirstMenu/EN/btn_close");
			Assert.Equal(GameController.STATE.RAIL, Gc.state);
			Assert.False(Shown("GameUI/MenuPanel"));

			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_return_title");
			Assert.True(Shown(Menu + "ReturnTitleConfirm/EN"));
			Assert.False(Shown(Menu + "FirstMenu"));
			Click(Menu + "ReturnTitleConfirm/EN/btn_no");
			Assert.Equal(GameController.STATE.RAIL, Gc.state);
			Assert.Equal("Game", EngineHost.SceneName);

			ReturnToTitle();
			Assert.Empty(Directory.GetFiles(Define.path_save_data_dir));
			Assert.Equal(0, host.Errors);
		}

		/// <summary>Saves through the menu (a new layout keeps the title shown) and closes the "saved" panel.</summary>
		void Save()
		{
			Click(Ui + lang + "/btn_menu");
			Click(Menu + "FirstMenu/" + lang + "/btn_save");
			host.Wait(0.2f);
			Click(Menu + "SaveMenu/" + lang + "/btn_yes");
			Click(Menu + "SaveDone/" + lang + "/btn_ok");
		}

		static WorldMeta Meta(string id)
		{
			return JsonUtility.FromJson<WorldMeta>(File.ReadAllText(Define.path_save_data_dir + id + ".metadata", Encoding.UTF8));
		}

		static string[] Ids()
		{
			return Directory.GetFiles(Define.path_save_data_dir).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(x => x).ToArray();
		}

		[Fact]
		public void ANewLayoutIsSavedUnderTheNumberedDefaultOrTheTypedTitleWithItsThreeFiles()
		{
			Open();
			Do("tap forward", 1f);
			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_save");
			host.Wait(0.2f);
			Assert.True(Shown(Menu + "SaveMenu/EN/caption") && Shown(Menu + "SaveMenu/EN/btn_input"));
			Assert.False(Shown(Menu + "SaveMenu/EN/FileName2") || Shown(Menu + "SaveMenu/EN/toggle_overwrite"));
			Assert.Equal("Layout1", Label(Menu + "SaveMenu/EN/btn_input/FileName"));
			Assert.True(Gc.captureCamera.gameObject.activeSelf);
			Assert.True(Shown(Menu + "SaveMenu/EN/Image"));
			Click(Menu + "SaveMenu/EN/btn_yes");
			Assert.True(Shown(Menu + "SaveDone/EN"));
			Assert.False(Gc.captureCamera.gameObject.activeSelf);

			string id = Assert.Single(Ids());
			Assert.Equal(id, Define.world_id);
			Assert.Equal(new[] { ".data", ".metadata", ".png" }, Directory.GetFiles(Define.path_save_data_dir).Select(Path.GetExtension).OrderBy(x => x));
			WorldMeta meta = Meta(id);
			Assert.Equal("Layout1", meta.user_title);
			Assert.Equal(5, meta.version);
			Assert.Equal(4, JsonUtility.FromJson<WorldData>(File.ReadAllText(Define.path_save_data_dir + id + ".data")).rails.Count);
			byte[] png = File.ReadAllBytes(Define.path_save_data_dir + id + ".png");
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
			Click(Menu + "SaveDone/EN/btn_ok");
			Assert.Equal(GameController.STATE.RAIL, Gc.state);

			// A second new layout: the next number, then the keyboard's answer without commas, cut to 15.
			ReturnToTitle();
			Title();
			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_save");
			Assert.Equal("Layout2", Label(Menu + "SaveMenu/EN/btn_input/FileName"));
			Click(Menu + "SaveMenu/EN/btn_input");
			Do("type My, first layout with a long name", 0.1f);
			Assert.Equal("My first layout", Label(Menu + "SaveMenu/EN/btn_input/FileName"));
			Click(Menu + "SaveMenu/EN/btn_yes");
			Assert.Equal(2, Ids().Length);
			Assert.Equal("My first layout", Meta(Define.world_id).user_title);
			Assert.Equal(0, host.Errors);
		}

		static string V(Vector3 v)
		{
			return v.x.ToString("0.00", CultureInfo.InvariantCulture) + "," + v.y.ToString("0.00", CultureInfo.InvariantCulture) + "," + v.z.ToString("0.00", CultureInfo.InvariantCulture);
		}

		/// <summary>The layout as the player sees it: rails, pins, scenery and trains, sorted.</summary>
		static List<string> Layout()
		{
			List<string> list = new List<string>();
			foreach (Rail r in Rails())
			{
				list.Add("rail " + r.railType + " " + V(r.transform.position) + " " + r.fromto.from + " " + r.destination + " " + r.railAttachmentId);
			}
			foreach (Pin p in Pins())
			{
				list.Add("pin " + V(p.transform.position) + " level " + p.level + " girder " + p.hasGirder + " " + p.girderDegree + " tips " + p.tips.Count + " " + p.switchState);
			}
			foreach (IndependentSight s in Sights())
			{
				list.Add("sight " + s.sightName + " " + V(s.transform.position) + " " + Mathf.Round(s.transform.rotation.eulerAngles.y));
			}
			foreach (Train t in Trains())
			{
				string train = "train " + t.trainId + " dir " + t.Direction + " run " + t.runAtStart;
				foreach (Wagon w in t.wagons)
				{
					RailPathController c = w.GetComponent<RailPathController>();
					train += " | wagon on " + V(c.targetPath.cachedRail.transform.position) + " at " + c.distance.ToString("0.00", CultureInfo.InvariantCulture) + " " + w.currentReverse;
				}
				list.Add(train);
			}
			list.Sort(StringComparer.Ordinal);
			return list;
		}

		[Fact]
		public void ASavedLayoutReloadsEqualAndIsOverwrittenUnderItsIdOrCopiedUnderANewOne()
		{
			Open();
			Do("tap forward_up", 1.5f);
			Do("tap forward_left", 1.5f);
			EnterSightEdit(1);
			Place(300f, 300f);
			Click(Ui + "EN/sight_btns/rotate");
			Click(Ui + "EN/sight_btns/ok");
			Click(Ui + "EN/SightSelector/Container/CloseBtn");
			host.Wait(1f);
			Do("tap Nodes/Rail[1]/AxisOfRotation/S0/RailDispHitArea", 1f);
			Click(Ui + "EN/btn_rail/balloon/btn_addtrain");
			host.Wait(1.5f);
			Click(Ui + "EN/TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]");
			host.Wait(1.5f);
			for (int i = 0; i < 3; i++)
			{
				Click(Ui + "EN/add_train_btns/direction");	// wait, then turned and running, then turned and waiting
			}
			Click(Ui + "EN/add_train_btns/ok");
			host.Wait(1f);
			List<string> built = Layout();
			Assert.Contains(built, x => x.Contains("girder True"));
			Assert.Contains(built, x => x.StartsWith("sight House1") && x.EndsWith(" 45"));
			Assert.Contains(built, x => x.StartsWith("train Type01 dir -1 run False"));

			Save();
			string id = Define.world_id;
			ReturnToTitle();
			OpenFirstSave();
			Assert.Equal(built, Layout());

			// Overwrite (the default for a saved layout) keeps the id and the title.
			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_save");
			Assert.True(Shown(Menu + "SaveMenu/EN/toggle_overwrite"));
			Assert.False(Shown(Menu + "SaveMenu/EN/btn_input"));
			Assert.Equal("Layout1", Label(Menu + "SaveMenu/EN/FileName2"));
			Click(Menu + "SaveMenu/EN/btn_yes");
			Assert.Equal(new[] { id }, Ids());
			Assert.Equal("Layout1", Meta(id).user_title);
			Click(Menu + "SaveDone/EN/btn_ok");

			// Overwrite off: a copy under a new id and the copy title; the original stays.
			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_save");
			Click(Menu + "SaveMenu/EN/toggle_overwrite");
			Assert.Equal("btn_save_overwrite_off_en", host.Find(Menu + "SaveMenu/EN/toggle_overwrite").GetComponent<UISprite>().spriteName);
			Assert.Equal("Layout1 (2)", Label(Menu + "SaveMenu/EN/FileName2"));
			Click(Menu + "SaveMenu/EN/btn_yes");
			Assert.Equal(2, Ids().Length);
			Assert.NotEqual(id, Define.world_id);
			Assert.Equal("Layout1 (2)", Meta(Define.world_id).user_title);
			Assert.Equal("Layout1 (2)", Define.world_user_title);
			Assert.Equal("Layout1", Meta(id).user_title);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void TheAttentionNoticeShowsOnceInJapaneseAtTenPiecesNotCountingTheTemplates()
		{
			// template_default with nine pieces of scenery of its own.
			string streamingDir = Path.Combine(Data, "streaming");
			Directory.CreateDirectory(streamingDir);
			string shipped = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
			File.Copy(Path.Combine(shipped, "template_default.metadata"), Path.Combine(streamingDir, "template_default.metadata"));
			byte[] bytes = File.ReadAllBytes(Path.Combine(shipped, "template_default.data"));
			WorldData world = JsonUtility.FromJson<WorldData>(Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
			for (int i = 0; i < 9; i++)
			{
				world.independent_sights.Add(new IndependentSightData(i + 1, "House1", new Vector3(-100f + 20f * i, 0f, -110f)));
			}
			File.WriteAllBytes(Path.Combine(streamingDir, "template_default.data"), new byte[] { 0xEF, 0xBB, 0xBF }.Concat(Encoding.UTF8.GetBytes(JsonUtility.ToJson(world))).ToArray());

			Open(SystemLanguage.Japanese, streamingDir);
			Assert.Equal(9, Sights().Count(s => s.loadFromTemplate));
			EnterSightEdit(1);
			string attention = Menu + "Attention";
			float[] xs = { 150f, 350f, 550f, 750f, 950f, 1150f };
			for (int i = 0; i < 11; i++)
			{
				Place(xs[i % 6], i < 6 ? 200f : 540f);
				Click(Ui + "JA/sight_btns/ok");
				Assert.Equal(i == 9, Shown(attention));
				if (i == 9)
				{
					Click(attention + "/JA/btn_ok");
					Assert.False(Shown("GameUI/MenuPanel"));
				}
			}
			Assert.Equal(20, Sights().Length);

			// Kept with the layout.
			Click(Ui + "JA/SightSelector/Container/CloseBtn");
			host.Wait(1f);
			Save();
			Assert.True(Meta(Define.world_id).show_attention);
			Assert.Equal(0, host.Errors);
		}

		void Back(GameController.STATE expected)
		{
			Do("key U", 0.5f);
			Assert.Equal(expected, Gc.state);
		}

		void SelectFirstRail(string button)
		{
			Do("tap Nodes/Rail[1]/AxisOfRotation/S0/RailDispHitArea", 1f);
			Click(Ui + "EN/btn_rail/balloon/" + button);
			host.Wait(1.5f);
			Assert.Equal(GameController.STATE.ADD_TRAIN, Gc.state);
		}

		[Fact]
		public void TheBackKeyClosesTheTopmostLayerInTheCodesOrder()
		{
			Open();
			Do("key Escape", 0.5f);		// the back key of Android only
			Assert.Equal(GameController.STATE.RAIL, Gc.state);

			// Nothing open: the menu with the return-to-title question; again: closed.
			Back(GameController.STATE.MENU);
			Assert.True(Shown(Menu + "ReturnTitleConfirm/EN"));
			Back(GameController.STATE.RAIL);
			Assert.False(Shown("GameUI/MenuPanel"));

			Click(Ui + "EN/btn_menu");
			Back(GameController.STATE.RAIL);
			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_save");
			Back(GameController.STATE.RAIL);
			Assert.False(Gc.captureCamera.gameObject.activeSelf);
			Click(Ui + "EN/btn_menu");
			Click(Menu + "FirstMenu/EN/btn_save");
			Click(Menu + "SaveMenu/EN/btn_yes");
			Back(GameController.STATE.RAIL);
			Assert.False(Shown("GameUI/MenuPanel"));

			Click(Ui + "EN/Bottom/btn_sight");
			host.Wait(1f);
			Back(GameController.STATE.RAIL);
			host.Wait(1f);
			Assert.False(Shown(Ui + "EN/SightSelector"));

			SelectFirstRail("btn_addrailparts");
			Assert.True(Shown(Ui + "EN/RailAttachmentSelector"));
			Back(GameController.STATE.RAIL);
			host.Wait(1f);
			Assert.False(Shown(Ui + "EN/RailAttachmentSelector"));

			SelectFirstRail("btn_addtrain");
			Back(GameController.STATE.RAIL);
			host.Wait(1f);
			Assert.False(Shown(Ui + "EN/TrainSelector"));

			// A pending train is dropped.
			SelectFirstRail("btn_addtrain");
			Click(Ui + "EN/TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]");
			host.Wait(1.5f);
			Assert.True(Shown(Ui + "EN/add_train_btns"));
			Back(GameController.STATE.RAIL);
			host.Wait(0.5f);
			Assert.Empty(Trains());

			// In play: the driver's view is left first, then play stops.
			SelectFirstRail("btn_addtrain");
			Click(Ui + "EN/TrainSelector/Container/SelectScrollView/Grid/Button_TrainSelect(Clone)[1]");
			host.Wait(1.5f);
			Click(Ui + "EN/add_train_btns/ok");
			host.Wait(0.5f);
			Click(Ui + "EN/btn_play");
			host.Wait(1f);
			Click(Ui + "EN/Bottom/CameraMode");
			Click(Ui + "EN/btn_drive");
			host.Wait(1f);
			Assert.True(Gc.isTrainPlayDrive);
			Back(GameController.STATE.TRAIN_PLAY);
			Assert.False(Gc.isTrainPlayDrive);
			Back(GameController.STATE.RAIL);
			Assert.Equal(0, host.Errors);
		}
	}
}
