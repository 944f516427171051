/*
 * Drives the title screen through the host the way a user would, and checks what shows on screen
 * and what lands on disk and in PlayerPrefs. Each test calls Start on its own fresh data folder.
 * It then clicks, presses keys, types or sends native messages, and waits host time so tweens and
 * scene loads can finish. Small helpers write save files straight to the save folder, read the
 * save list's titles, open that list, and play a template round trip. Most tests follow one path:
 * start, open a list or panel, act, assert, and end by checking that the host logged no errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EduApp32.Host;
using UnityEngine;
using UnityEngine.Purchasing;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The title screen's jobs as a user runs them through the host: clicks, keys, typed
	/// answers and native messages, each on a fresh data folder.
	/// </summary>
	public class TitleJobsTests : TestHost
	{
		/// <summary>
		/// Path prefixes for the English title trees. Other languages swap "EN" for their own
		/// folder, as the Theory test at the end does by hand.
		/// </summary>
		const string Top = "MyUI/BasicPanel/Common/EN/Top/";
		const string Sel = "MyUI/SelectPanel/Container_Selector/";
		const string Template = Sel + "Menu_Template/SelectScrollView/Grid/template_default";
		const string SaveGrid = Sel + "Menu_SaveData/SelectScrollView/Grid";
		/// <summary>
		/// Every listed save is a clone of one prefab, so all share this name. A host path picks
		/// the nth of them with a 1-based "[n]" suffix, and [1] is the top of the list (the newest
		/// save).
		/// </summary>
		const string SaveButton = SaveGrid + "/Button_SaveData(Clone)";
		const string EditMenu = "MyUI/EditMenuPanel/FirstMenu/EN/";
		const string Packs = "MyUI/AddPackPanel/Container_Selector/Menu_AddPack/SelectScrollView/Grid/";

		/// <summary>
		/// Returns the sprite a button shows, after checking that it is also the button's
		/// normalSprite. A state switch that changed only one of the two would show the wrong
		/// sprite on the next hover or press.
		/// </summary>
		static string Sprite(GameObject go)
		{
			Assert.Equal(go.GetComponent<UISprite>().spriteName, go.GetComponent<UIButton>().normalSprite);
			return go.GetComponent<UISprite>().spriteName;
		}

		int Named(string name)
		{
			// The host answers with lines such as "1 object(s) named SoundManager". The count is
			// the first space-separated word of the first line that carries that phrase.
			string output = host.Do("show find " + name);
			return int.Parse(output.Split('\n').First(l => l.Contains("object(s) named")).Split(' ')[0]);
		}

		/// <summary>A save's three files as the Game scene writes them; the metadata's write time orders the list.</summary>
		string Save(string id, string title, int playSec, DateTime written, int thumbWidth = 64)
		{
			// The data file holds only "{}", because the title list reads titles, play time and
			// thumbnail from the other two files.
			string dir = Define.path_save_data_dir;
			WorldMeta meta = new WorldMeta(id, 1, title);
			meta.play_sec = playSec;
			File.WriteAllText(dir + id + ".data", "{}", Encoding.UTF8);
			// The thumbnail is always 48 high, and its width can be chosen so a test can see that
			// the list sizes the widget to the texture.
			File.WriteAllBytes(dir + id + ".png", new Texture2D(thumbWidth, 48).EncodeToPNG());
			File.WriteAllText(dir + id + ".metadata", JsonUtility.ToJson(meta), Encoding.UTF8);
			// The write time is set after the write. Otherwise every file would carry the moment
			// it was written, and the list order could not be arranged.
			File.SetLastWriteTime(dir + id + ".metadata", written);
			return id;
		}

		string[] ListedTitles()
		{
			// Reads the titles in scene order under the grid, which is the order the list shows
			// them.
			return Find(SaveGrid).GetComponentsInChildren<TitleSaveDataButton>().Select(b => b.transform.Find("Text_Title").GetComponent<UILabel>().text).ToArray();
		}

		void OpenSaveList()
		{
			Click(Center + "btn_savedata");
			// The camera move before the panel appears takes about a second, so the wait must come
			// before the panel check.
			host.Wait(1.1f);
			Assert.True(Shown(Sel + "Menu_SaveData"));
		}

		string PlayTemplateAndReturn()
		{
			// The short wait only lets the Game scene load. ReturnToTitle then goes through the
			// menu and its Yes and returns that click's log, which is where a rating prompt would
			// show.
			OpenTemplate(0.5f);
			return ReturnToTitle();
		}

		[Fact]
		public void BootMakesEachManagerOnceAndShowsTheStoredSettings()
		{
			// The stored SE off and shadow on must reach the bar's sprites and the light at boot.
			// Music is left unset and shows as on.
			Start(prefs: () => { PlayerPrefs.SetInt("prefKeySE", 0); PlayerPrefs.SetInt("prefKeyShadow2", 1); });
			Assert.Equal(30, Application.targetFrameRate);
			Assert.Equal("btn_se_off", Sprite(Find(Top + "btn_se")));
			Assert.Equal("btn_music_on", Sprite(Find(Top + "btn_music")));
			Assert.Equal("btn_shadow_on", Sprite(Find(Top + "btn_shadow")));
			Assert.Equal(LightShadows.Hard, Find("Title_Obj/Stage/Directional Light").GetComponent<Light>().shadows);
			Assert.Same(SoundManager.Instance.bgm_Title, Bgm.clip);
			Assert.True(Bgm.isPlaying);
			// Bottom bars sit 65 px up (a 16:9 phone, manualHeight = screen height).
			Assert.Equal(65, Find("MyUI/BasicPanel/Common/EN/Bottom").GetComponent<UIWidget>().bottomAnchor.absolute);
			Assert.Equal(65, Find("MyUI/SelectPanel/Bottom").GetComponent<UIWidget>().bottomAnchor.absolute);

			// The logo's circles turn 30 degrees a second.
			Transform circle = Find("MyUI/BasicPanel/Common/EN/Bottom/valrelioBtn/circle1").transform;
			// DeltaAngle takes the turn across the 0/360 wrap. For example, going from 350 to 20
			// counts as +30, not -330.
			float z0 = circle.eulerAngles.z;
			host.Wait(1f);
			Assert.InRange(Mathf.DeltaAngle(z0, circle.eulerAngles.z), 25f, 35f);

			// A second visit finds the managers by name and makes none again.
			PlayTemplateAndReturn();
			// After a trip to Game and back, each of these manager objects must exist exactly
			// once. A second copy would mean the title made it again instead of finding the one
			// already there.
			foreach (string name in new[] { "Purchaser", "ValrelioAccessLogger", "GoogleMobileAdsManager", "GAv4", "SoundManager" })
			{
				Assert.True(Named(name) == 1, name);
			}
			Assert.Equal("btn_se_off", Sprite(Find(Top + "btn_se")));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void StartOpensTheTutorialUntilItWasSeenThenTheLayoutList()
		{
			Start(tutorialSeen: false);
			// While the tutorial flag is unset, the tutorial button is inactive and Start leads
			// into the Tutorial scene rather than the layout list.
			Assert.False(Find(Top + "btn_tutorial").activeSelf);
			Click(Center + "btn_start");
			host.Wait(0.3f);
			Assert.Equal("Tutorial", EngineHost.SceneName);

			// The tutorial's end stores the flag and comes back to the title.
			PlayerPrefs.SetInt("prefKeyFirstTutorial", 1);
			EngineHost.LoadScene("Title");
			host.Wait(0.2f);
			Assert.True(Shown(Top + "btn_tutorial"));
			Click(Center + "btn_start");
			host.Wait(1.1f);
			Assert.Equal("Title", EngineHost.SceneName);
			Assert.True(Shown(Sel + "Menu_Template"));
			// F6 closes the layout list. The 0.6 s wait lets the camera come back down before the
			// tutorial button is clicked.
			host.Do("key F6");
			host.Wait(0.6f);
			Click(Top + "btn_tutorial");
			host.Wait(0.3f);
			Assert.Equal("Tutorial", EngineHost.SceneName);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void LayoutListOpensAfterTheCameraMoveCancelReturnsAndATemplateStartsTheGame()
		{
			Start();
			Transform cam = Find("MyUI").GetComponent<TitleScript>().mainCamera.transform;
			float y0 = cam.position.y;
			Click(Center + "btn_start");
			// Right after the click the camera is partway up, above its start height and below its
			// final 5, and both panels are hidden while it moves.
			Assert.True(cam.position.y > y0 && cam.position.y < 5f, "the camera is on its way up: " + cam.position.y);
			Assert.False(Find("MyUI/BasicPanel").activeSelf);
			Assert.False(Find("MyUI/SelectPanel").activeSelf);
			host.Wait(1f);
			// After a second the camera rests at height 5 (checked to three decimals), and only
			// then is the layout tab shown, with the template list open.
			Assert.Equal(5f, cam.position.y, 3);
			Assert.True(Shown(Sel + "Menu_Template"));
			Assert.False(Shown(Sel + "Menu_SaveData"));
			Assert.Equal("btn_load_layout_on_en", Sprite(Find(Sel + "EN/tab_layout")));
			Assert.Equal("btn_load_savedata_off_en", Sprite(Find(Sel + "EN/tab_savedata")));
			Assert.True(Shown("MyUI/SelectPanel/Container_Title/EN/TitleGameSelect"));

			Click(Sel + "EN/btn_close");
			Assert.False(Find("MyUI/SelectPanel").activeSelf);
			host.Wait(0.5f);
			// Closing sends the camera back down to 0.7 within half a second and brings back the
			// start button, while the btn_line object stays inactive.
			Assert.Equal(0.7f, cam.position.y, 3);
			Assert.True(Shown(Center + "btn_start"));
			Assert.False(Find("MyUI/btn_line").activeSelf);

			Click(Center + "btn_start");
			host.Wait(1f);
			Click(Template);
			// The id and the template flag are already set when the click returns, before the Game
			// scene has loaded.
			Assert.Equal("template_default", Define.world_id);
			Assert.True(Define.isTemplate);
			host.Wait(0.3f);
			Assert.Equal("Game", EngineHost.SceneName);
			// Rails found in the loaded scene show that the template's layout was built, not just
			// that the scene changed.
			Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Rail>());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void SavedListShowsNoDataThenEachSaveNewestFirstWithTitleTimeAndThumbnail()
		{
			Start();
			OpenSaveList();
			// With no metadata files the list shows its NoData marker and has no buttons.
			Assert.True(Shown(Sel + "Menu_SaveData/NoData"));
			Assert.Empty(ListedTitles());

			// Ids sort the other way round from the write times: the list follows the write times.
			DateTime now = DateTime.Now;
			// The ids sort in reverse of the write times. A list ordered by id would show Oldest
			// first, so the expected order proves it goes by write time.
			Save("20240103000000000", "Oldest", 59, now.AddDays(-3));
			Save("20240101000000000", "Newest", 3725, now.AddMinutes(-1), 80);
			Save("20240102000000000", "Middle", 360000, now.AddDays(-1));
			// A data file with no metadata or thumbnail beside it is not listed, which leaves
			// three titles.
			File.WriteAllText(Define.path_save_data_dir + "orphan.data", "{}");
			// Switching tabs is what makes the list read the folder again after the files were
			// written.
			Click(Sel + "EN/tab_layout");
			Click(Sel + "EN/tab_savedata");
			Assert.Equal(new[] { "Newest", "Middle", "Oldest" }, ListedTitles());
			Assert.False(Shown(Sel + "Menu_SaveData/NoData"));
			// 3725 s is 1 h (3600), then 125 s, which is 2 min 5 s, so the label reads 01:02:05.
			Assert.Equal("TIME 01:02:05", Label(SaveButton + "[1]/Text_Time"));
			// 360000 s is exactly 100 h. The hours field keeps all three digits and does not wrap
			// at 24 or 99.
			Assert.Equal("TIME 100:00:00", Label(SaveButton + "[2]/Text_Time"));
			UITexture thumb = Find(SaveButton + "[1]/Thumb").GetComponent<UITexture>();
			// The newest save's thumbnail was written 80 wide. The widget takes that width and
			// keeps the height of 48.
			Assert.Equal(80, thumb.mainTexture.width);
			Assert.Equal(80, thumb.width);
			Assert.Equal(48, thumb.height);
			Assert.Equal("btn_load_savedata_on_en", Sprite(Find(Sel + "EN/tab_savedata")));

			// Built once: a later file shows only after a forced rebuild (here a delete).
			Save("20240104000000000", "Later", 0, now);
			Click(Sel + "EN/tab_layout");
			Click(Sel + "EN/tab_savedata");
			// The fourth save was written after the list was built, and switching tabs again still
			// shows three. The list is built once and not reread on each switch.
			Assert.Equal(3, ListedTitles().Length);
			// [3] is Oldest. Deleting it rebuilds the list from the folder, and that rebuild picks
			// up Later, which is newest and so goes on top.
			Click(SaveButton + "[3]/Button_Edit");
			Click(EditMenu + "btn_delete");
			Click(EditMenu + "delete_confirm/btn_yes");
			Assert.Equal(new[] { "Later", "Newest", "Middle" }, ListedTitles());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void RenameDropsCommasCutsTo15KeepsTheOldTitleWhenEmptyAndKeepsTheOrder()
		{
			Start();
			// The older save sits second in the list, so [2] below is the one being renamed.
			string older = Save("20240101000000000", "Old one", 0, DateTime.Now.AddDays(-2));
			Save("20240102000000000", "New one", 0, DateTime.Now.AddDays(-1));
			string meta = Define.path_save_data_dir + older + ".metadata";
			DateTime written = File.GetLastWriteTime(meta);
			OpenSaveList();

			Click(SaveButton + "[2]/Button_Edit");
			Assert.True(Shown(EditMenu + "Text_Title"));
			Assert.Equal("Old one", Label(EditMenu + "Text_Title"));
			Assert.False(Find(EditMenu + "delete_confirm").activeSelf);
			// Rename opens the native keyboard with the current title already filled in, and the
			// host's click log reports that.
			Assert.Contains("Keyboard opened: \"Old one\"", Click(EditMenu + "btn_rename"));
			// The commas are dropped, which gives "Mylonglayoutname2024", and that is cut to its
			// first 15 characters, "Mylonglayoutnam".
			host.Do("type My,long,layout,name,2024");
			Assert.Equal("Mylonglayoutnam", JsonUtility.FromJson<WorldMeta>(File.ReadAllText(meta)).user_title);
			// The rename keeps the metadata's old write time, so the renamed save keeps its place
			// below the newer one.
			Assert.Equal(written, File.GetLastWriteTime(meta));
			Assert.False(Find("MyUI/EditMenuPanel").activeSelf);
			Assert.Equal(new[] { "New one", "Mylonglayoutnam" }, ListedTitles());

			Click(SaveButton + "[2]/Button_Edit");
			Click(EditMenu + "btn_rename");
			// An empty answer keeps the old title instead of storing an empty one.
			host.Do("type ");
			Assert.Equal("Mylonglayoutnam", JsonUtility.FromJson<WorldMeta>(File.ReadAllText(meta)).user_title);

			// Cancel closes the menu and changes nothing.
			Click(SaveButton + "[1]/Button_Edit");
			Click(EditMenu + "btn_cancel");
			Assert.False(Find("MyUI/EditMenuPanel").activeSelf);
			Assert.Equal(new[] { "New one", "Mylonglayoutnam" }, ListedTitles());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void CopyMakesANewSaveOfThreeFilesWithTheCopyTitleOnTop()
		{
			Start();
			string id = Save("20240101000000000", "Layout1", 42, DateTime.Now.AddDays(-1));
			OpenSaveList();
			Click(SaveButton + "/Button_Edit");
			Click(EditMenu + "btn_copy");
			Assert.False(Find("MyUI/EditMenuPanel").activeSelf);

			string dir = Define.path_save_data_dir;
			// The copy is the one metadata file whose name does not contain the source id. Its
			// name becomes the new save's id.
			string copy = Path.GetFileNameWithoutExtension(Directory.GetFiles(dir, "*.metadata").Single(f => !f.Contains(id)));
			// A new id is 17 digits, the same shape as the ids the tests write.
			Assert.Matches("^[0-9]{17}$", copy);
			WorldMeta meta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(dir + copy + ".metadata"));
			Assert.Equal(copy, meta.world_id);
			// The copy gets " (2)" after the source title and keeps its play time.
			Assert.Equal("Layout1 (2)", meta.user_title);
			Assert.Equal(42, meta.play_sec);
			Assert.Equal(File.ReadAllBytes(dir + id + ".data"), File.ReadAllBytes(dir + copy + ".data"));
			Assert.Equal(File.ReadAllBytes(dir + id + ".png"), File.ReadAllBytes(dir + copy + ".png"));
			// Two saves of three files each: nothing else was written.
			Assert.Equal(6, Directory.GetFiles(dir).Length);
			// The copy's metadata was just written, so it is the newest and goes to the top.
			Assert.Equal(new[] { "Layout1 (2)", "Layout1" }, ListedTitles());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void DeleteAsksFirstNoKeepsTheFilesYesRemovesAllThree()
		{
			Start();
			Save("20240101000000000", "Keep", 0, DateTime.Now.AddDays(-2));
			string gone = Save("20240102000000000", "Gone", 0, DateTime.Now.AddDays(-1));
			OpenSaveList();
			// Gone was written later, so it sits at [1]. That is the save being deleted.
			Click(SaveButton + "[1]/Button_Edit");
			Click(EditMenu + "btn_delete");
			Assert.True(Shown(EditMenu + "delete_confirm"));
			// No closes only the confirm box and leaves all six files in place.
			Click(EditMenu + "delete_confirm/btn_no");
			Assert.False(Find(EditMenu + "delete_confirm").activeSelf);
			Assert.Equal(6, Directory.GetFiles(Define.path_save_data_dir).Length);

			Click(EditMenu + "btn_delete");
			Click(EditMenu + "delete_confirm/btn_yes");
			// Yes removes the data, thumbnail and metadata of Gone, and leaves Keep's three files.
			Assert.Empty(Directory.GetFiles(Define.path_save_data_dir, gone + ".*"));
			Assert.Equal(3, Directory.GetFiles(Define.path_save_data_dir).Length);
			Assert.False(Find("MyUI/EditMenuPanel").activeSelf);
			Assert.Equal(new[] { "Keep" }, ListedTitles());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void LogoAsksThePlatformForMoreApps()
		{
			Start();
			// The logo's click is passed to the platform as a more-apps request, which appears in
			// the host's click log.
			Assert.Contains("KickMoreApps", Click("MyUI/BasicPanel/Common/EN/Bottom/valrelioBtn"));
		}

		[Fact]
		public void TitleBarSwitchesSoundEffectsMusicAndShadows()
		{
			Start();
			Light light = Find("Title_Obj/Stage/Directional Light").GetComponent<Light>();
			// Shadows are off by default, since no preference was stored.
			Assert.Equal(LightShadows.None, light.shadows);

			Click(Top + "btn_se");
			// Each switch writes its preference at once. The defaults passed to GetInt are the
			// opposite value, so an unwritten key would fail the check.
			Assert.Equal(0, PlayerPrefs.GetInt("prefKeySE", 1));
			Assert.Equal("btn_se_off", Sprite(Find(Top + "btn_se")));
			Click(Top + "btn_music");
			Assert.Equal(0, PlayerPrefs.GetInt("prefKeySound", 1));
			Assert.Equal("btn_music_off", Sprite(Find(Top + "btn_music")));
			Assert.False(Bgm.isPlaying);
			Click(Top + "btn_shadow");
			Assert.Equal(1, PlayerPrefs.GetInt("prefKeyShadow2", 0));
			Assert.Equal("btn_shadow_on", Sprite(Find(Top + "btn_shadow")));
			Assert.Equal(LightShadows.Hard, light.shadows);

			// A second click on each switch puts all three back. Music playing again and the
			// shadows going off show that the game follows the stored value, not just the sprite.
			Click(Top + "btn_se");
			Click(Top + "btn_music");
			Click(Top + "btn_shadow");
			Assert.Equal(1, PlayerPrefs.GetInt("prefKeySE", 0));
			Assert.Equal("btn_music_on", Sprite(Find(Top + "btn_music")));
			Assert.True(Bgm.isPlaying);
			Assert.Equal(LightShadows.None, light.shadows);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void OptionMenuShowsTheStoredStatesAndEachSwitchSavesAndSlides()
		{
			// Music is stored off before boot, so the menu must open with the music knob already
			// in its off place.
			Start(prefs: () => PlayerPrefs.SetInt("prefKeySound", 0));
			string item = "MyUI/MenuPanel/Center/EN/item";
			// A knob stands at "from" when on, at "to" when off (music, SE, shadow, auto-scroll).
			Action<bool[]> knobs = on =>
			{
				for (int i = 0; i < 4; i++)
				{
					TweenPosition k = Find(item + (i + 1) + "/switch/switch").GetComponent<TweenPosition>();
					Assert.Equal(on[i] ? k.from : k.to, k.transform.localPosition);
				}
			};
			Click(Top + "btn_option");
			Assert.True(Shown("MyUI/MenuPanel/Center/EN"));
			// Only music was stored off. SE and auto-scroll have no stored value and show on, and
			// shadow shows off.
			knobs(new[] { false, true, false, true });

			for (int i = 1; i <= 4; i++)
			{
				Click(item + i + "/switch");
			}
			// The knobs slide over 0.2 s rather than jump (the last one is still on its way).
			TweenPosition autoScroll = Find(item + "4/switch/switch").GetComponent<TweenPosition>();
			// Right after the clicks the last knob has not yet reached "to", so the knobs move by
			// tween and do not jump.
			Assert.NotEqual(autoScroll.to, autoScroll.transform.localPosition);
			// After 0.2 s every tween has finished and every preference holds the opposite of its
			// start.
			host.Wait(0.2f);
			Assert.Equal(1, PlayerPrefs.GetInt("prefKeySound", 0));
			Assert.True(Bgm.isPlaying);
			Assert.Equal(0, PlayerPrefs.GetInt("prefKeySE", 1));
			Assert.Equal(1, PlayerPrefs.GetInt("prefKeyShadow2", 0));
			Assert.Equal(LightShadows.Hard, Find("Title_Obj/Stage/Directional Light").GetComponent<Light>().shadows);
			Assert.Equal(0, PlayerPrefs.GetInt("prefKeyAutoScroll", 1));
			knobs(new[] { true, false, true, false });

			Click("MyUI/MenuPanel/Center/EN/btn_close");
			Assert.False(Find("MyUI/MenuPanel").activeSelf);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void AddPacksAreHiddenOfflineListedOnlineAndNothingUnlocks()
		{
			// Offline, the add-pack button stays hidden.
			Start(online: false);
			Assert.False(Find(Center + "AddPack").activeSelf);
			// Online too, it stays hidden while the tutorial has not been seen.
			Start(tutorialSeen: false, online: true);
			Assert.False(Find(Center + "AddPack").activeSelf);

			PlayerPrefs.SetInt("prefKeyFirstTutorial", 1);
			// Reloading the title with the flag set shows the button, and its new badge, at last.
			EngineHost.LoadScene("Title");
			host.Wait(0.2f);
			Assert.True(Shown(Center + "AddPack/Badge"));
			Click(Center + "AddPack");
			host.Wait(1f);
			Assert.True(Shown("MyUI/AddPackPanel/Container_Title/EN/TitleAddPack"));
			// Opening the panel stores this badge id and hides the badge, so the badge does not
			// come back on a later visit.
			Assert.Equal("AddPackBadgeID_181002", PlayerPrefs.GetString("prefKeyAddPackBadge"));
			Assert.False(Find(Center + "AddPack/Badge").activeSelf);
			TitleAddPackButton[] packs = Find("MyUI/AddPackPanel").GetComponentsInChildren<TitleAddPackButton>();
			Assert.Equal(25, packs.Length);
			foreach (TitleAddPackButton p in packs)
			{
				// Sold, with no price known here: enabled, its English name, no "Purchased".
				Assert.True(p.GetComponent<UIButton>().isEnabled, p.addpack_id);
				Assert.Equal(p.product_name_en, p.transform.Find("Desc").GetComponent<UILabel>().text);
				Assert.Equal(string.Empty, p.transform.Find("Price").GetComponent<UILabel>().text);
			}

			// A buy with no paid receipt fails. The confirm panel shows its failure label, and OK
			// closes it.
			Assert.Contains("OnPurchaseFailed", Click(Packs + "fivetrainpack3/Button"));
			Assert.True(Shown("MyUI/ConfirmPanel/EN/LabelFailure"));
			Assert.False(Find("MyUI/ConfirmPanel/EN/LabelSuccess").activeSelf);
			Click("MyUI/ConfirmPanel/EN/btn_ok");
			Assert.False(Find("MyUI/ConfirmPanel").activeSelf);

			// Even paid, the receipt is refused: no dialog, nothing stored, still for sale.
			UnityPurchasing.TestMarkPaid("tensightpack1");
			Assert.Contains("Invalid receipt", Click(Packs + "tensightpack1/Button"));
			Assert.False(Find("MyUI/ConfirmPanel").activeSelf);
			Assert.True(packs.All(p => PlayerPrefs.GetInt(p.addpack_id, 0) != Define.prefValueUnlockInt));
			Assert.True(Find(Packs + "tensightpack1/Button").GetComponent<UIButton>().isEnabled);

			// Restore runs on Apple players only; here it says so and shows nothing.
			Assert.Contains("Not supported on this platform", Click("MyUI/AddPackPanel/Container_Selector/EN/btn_restore"));
			Assert.False(Find("MyUI/ConfirmPanel").activeSelf);
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void RestoreOnAnApplePlayerAsksTheStoreAndUnlocksNothingNotBought()
		{
			Start(online: true, platform: RuntimePlatform.IPhonePlayer);
			Click(Center + "AddPack");
			host.Wait(1f);
			// On this player the restore call reaches the store and reports that it is continuing.
			// Nothing was bought, so no pack gets unlocked.
			Assert.Contains("RestorePurchases continuing: True", Click("MyUI/AddPackPanel/Container_Selector/EN/btn_restore"));
			Assert.False(Find("MyUI/ConfirmPanel").activeSelf);
			Assert.True(Find("MyUI/AddPackPanel").GetComponentsInChildren<TitleAddPackButton>().All(p => PlayerPrefs.GetInt(p.addpack_id, 0) != Define.prefValueUnlockInt));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void RatingIsAskedAfterThreeGamesAgainAfterTheIntervalNeverAfterNever()
		{
			Start();
			// The first two round trips do not ask. The third asks and stores the date it asked.
			Assert.DoesNotContain("KickPleaseDialog", PlayTemplateAndReturn());
			Assert.DoesNotContain("KickPleaseDialog", PlayTemplateAndReturn());
			Assert.Contains("KickPleaseDialog", PlayTemplateAndReturn());
			Assert.NotEmpty(PlayerPrefs.GetString("prefKeyLastPleaseDate"));
			// Choosing to rate does not store "never", and a fourth trip within the interval is
			// not asked.
			host.Do("send PleaseListener PleaseRater");
			Assert.Equal(0, PlayerPrefs.GetInt("prefKeyPleaseNever", 0));
			Assert.DoesNotContain("KickPleaseDialog", PlayTemplateAndReturn());

			// The interval (minutes) passes: asked again, and the date moves on.
			string longAgo = DateTime.UtcNow.AddMinutes(-PlatformUtility.getPleaseRateInterval() - 1).ToString(Define.dateFormat);
			PlayerPrefs.SetString("prefKeyLastPleaseDate", longAgo);
			Assert.Contains("KickPleaseDialog", PlayTemplateAndReturn());
			Assert.NotEqual(longAgo, PlayerPrefs.GetString("prefKeyLastPleaseDate"));

			// After "never", even an old last-ask date brings no more prompts.
			Assert.Contains("PleaseNever", host.Do("send PleaseListener PleaseNever"));
			PlayerPrefs.SetString("prefKeyLastPleaseDate", longAgo);
			Assert.DoesNotContain("KickPleaseDialog", PlayTemplateAndReturn());
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void UpdateInfoBadgeShowsForANewerDateAndOpeningStoresIt()
		{
			string badge = "MyUI/BasicPanel/Common/JA/Top/btn_info/btn_info_badge";
			// Offline the request fails: the failure is logged and the badge stays hidden.
			Start(language: SystemLanguage.Japanese);
			Assert.Contains("appinfo.example", host.StartLog);
			Assert.False(Find(badge).activeSelf);

			// Binding port 0 and stopping at once gives a port number that is free right now, and
			// the local server below takes it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string served = null;
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add("http://127.0.0.1:" + port + "/");
				server.Start();
				AsyncCallback answer = null;
				// The callback answers each request with a fixed date string, notes the path it
				// was asked for, and then waits for the next request. Once the listener stops,
				// EndGetContext throws and the loop ends quietly.
				answer = ar =>
				{
					try
					{
						HttpListenerContext c = server.EndGetContext(ar);
						served = c.Request.Url.AbsolutePath;
						c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("20261201000000"));
						c.Response.Close();
						server.BeginGetContext(answer, null);
					}
					catch (Exception)
					{
						// the listener stopped
					}
				};
				server.BeginGetContext(answer, null);
				// This variable maps the info host to the local server. TestHost.Dispose clears it
				// afterwards.
				Environment.SetEnvironmentVariable("EDUAPP_HOSTMAP", "appinfo.example=127.0.0.1:" + port);

				Start(language: SystemLanguage.Japanese, online: true);
				host.Wait(0.2f);
				// The info request reaches the local server with this path, and a served date
				// newer than the stored one shows the badge.
				Assert.Equal("/date_app_update_traingo", served);
				Assert.True(Shown(badge));
				// Opening the info hides the badge and stores the served date as the last one
				// seen.
				Assert.Contains("KickUpdateInfo", Click("MyUI/BasicPanel/Common/JA/Top/btn_info"));
				Assert.False(Find(badge).activeSelf);
				Assert.Equal("20261201000000", PlayerPrefs.GetString("prefKeyLastUpdateInfoDate"));

				// The same date again is not newer.
				Start(language: SystemLanguage.Japanese, online: true);
				host.Wait(0.2f);
				Assert.False(Find(badge).activeSelf);
				server.Stop();
			}
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void BackKeyClosesTheTopmostLayerInTheCodesOrderAndQuitsFromTheBareTitle()
		{
			Start(online: true);
			Save("20240101000000000", "One", 0, DateTime.Now);
			Click(Center + "AddPack");
			host.Wait(1f);
			// The buy fails and opens the confirm panel over the add-pack panel. The line panel is
			// then switched on by hand above both.
			Click(Packs + "trainpack1/Button");
			GameObject line = Find("MyUI").GetComponentInChildren<LineScript>().LinePanel;
			NGUITools.SetActive(line, true);

			// F6 acts as the back key here. Each press closes only the top open layer: the line
			// panel, then the confirm panel, then the add-pack panel.
			host.Do("key F6");
			Assert.False(line.activeSelf);
			Assert.True(Find("MyUI/ConfirmPanel").activeSelf);
			host.Do("key F6");
			Assert.False(Find("MyUI/ConfirmPanel").activeSelf);
			Assert.True(Find("MyUI/AddPackPanel").activeSelf);
			host.Do("key F6");
			Assert.False(Find("MyUI/AddPackPanel").activeSelf);
			// Closing a panel starts the camera's move back down. The wait lets that finish before
			// the save list is opened.
			host.Wait(0.6f);

			OpenSaveList();
			Click(SaveButton + "/Button_Edit");
			Click(EditMenu + "btn_delete");
			// With the delete confirm open, back closes only the confirm. Then it closes the edit
			// menu, and then the select panel.
			host.Do("key F6");
			Assert.False(Find(EditMenu + "delete_confirm").activeSelf);
			Assert.True(Find("MyUI/EditMenuPanel").activeSelf);
			host.Do("key F6");
			Assert.False(Find("MyUI/EditMenuPanel").activeSelf);
			Assert.True(Find("MyUI/SelectPanel").activeSelf);
			host.Do("key F6");
			Assert.False(Find("MyUI/SelectPanel").activeSelf);
			host.Wait(0.6f);
			Assert.True(Shown(Center + "btn_start"));
			Assert.False(host.Quit);
			// Only on the bare title does back quit the game, and the host reports that.
			Assert.Contains("the game quit", host.Do("key F6"));
			Assert.True(host.Quit);
			// The back key deleted nothing, so the single save is still there.
			Assert.Single(Directory.GetFiles(Define.path_save_data_dir, "*.metadata"));
			Assert.Equal(0, host.Errors);
		}

		/// <summary>
		/// Each language has its own UI tree and sprite suffix. Japanese has no suffix, and
		/// Traditional Chinese also has its own NEW mark and save-button prefab.
		/// </summary>
		[Theory]
		[InlineData(SystemLanguage.English, "EN", "_en", "ic_NEW", "Button_SaveData(Clone)")]
		[InlineData(SystemLanguage.Japanese, "JA", "", "ic_NEW", "Button_SaveData(Clone)")]
		[InlineData(SystemLanguage.ChineseTraditional, "zh_TW", "_zh_TW", "ic_NEW_zh_TW", "Button_SaveData_zh_TW(Clone)")]
		public void EachLanguageOpensItsOwnTreesSpritesAndNames(SystemLanguage language, string lang, string suffix, string newMark, string saveButton)
		{
			Start(language: language, online: true);
			Save("20240101000000000", "One", 0, DateTime.Now);
			// Only the chosen language's tree is active. The other two stay inactive.
			foreach (string other in new[] { "EN", "JA", "zh_TW" }.Where(l => l != lang))
			{
				Assert.False(Find("MyUI/BasicPanel/Common/" + other).activeSelf, other);
			}
			string center = "MyUI/BasicPanel/Common/" + lang + "/Center/Mobile/";
			Click(center + "btn_start");
			host.Wait(1f);
			string template = Template + "/";
			Assert.Equal("template_default" + suffix, Find(template + "Sprite").GetComponent<UISprite>().spriteName);
			Assert.Equal(newMark, Find(template + "NEW").GetComponent<UISprite>().spriteName);
			Click(Sel + lang + "/tab_savedata");
			Assert.Equal("btn_load_layout_off" + suffix, Sprite(Find(Sel + lang + "/tab_layout")));
			Assert.Equal("btn_load_savedata_on" + suffix, Sprite(Find(Sel + lang + "/tab_savedata")));
			// The grid's first child takes its prefab's clone name, which differs only for
			// Traditional Chinese.
			Assert.Equal(saveButton, Find(SaveGrid).transform.GetChild(0).name);
			Click(SaveGrid + "/" + saveButton + "/Button_Edit");
			Assert.Equal("One", Label("MyUI/EditMenuPanel/FirstMenu/" + lang + "/Text_Title"));
			Click("MyUI/EditMenuPanel/FirstMenu/" + lang + "/btn_cancel");
			Click(Sel + lang + "/btn_close");
			host.Wait(0.5f);

			Click(center + "AddPack");
			host.Wait(1f);
			TitleAddPackButton pack = Find(Packs + "trainpack1/Button").GetComponent<TitleAddPackButton>();
			// The pack's description label shows the product name for the UI's language.
			string name = lang == "JA" ? pack.product_name_ja : lang == "EN" ? pack.product_name_en : pack.product_name_zh_TW;
			Assert.Equal(name, pack.transform.Find("Desc").GetComponent<UILabel>().text);
			Assert.Equal(newMark, Find(Packs + "trainpack1/NEW").GetComponent<UISprite>().spriteName);
			Click(Packs + "trainpack1/Button");
			// The failed buy shows the failure label from the chosen language's confirm tree.
			Assert.True(Shown("MyUI/ConfirmPanel/" + lang + "/LabelFailure"));
			Assert.Equal(0, host.Errors);
		}
	}
}
