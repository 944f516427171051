// The "Title" scene as the scripts find it: "MyUI" (UIRoot + TitleScript, the receiver of the store's
// messages) with its panels and the {LANG} subtrees JA, EN and zh_TW, the buttons wired to TitleScript's
// handlers, the template and add-pack buttons, "Title_Obj/Stage/Directional Light", the camera that
// iTween moves up to the lists, the SoundManager and the rating dialog's PleaseListener.
using UnityEngine;
using Valrelio.EduApp32;
using static EduApp32.Host.Kit;
using static EduApp32.Host.Scenes.SceneKit;

namespace EduApp32.Host.Scenes
{
	public static class TitleScene
	{
		/// <summary>The layouts offered in the template list (files in StreamingAssets).</summary>
		public static readonly string[] TemplateIds = { "template_default" };

		/// <summary>Every store product of Purchaser, one add-pack button each.</summary>
		public static readonly string[] ProductIds =
		{
			"trainpack1",
			"fivetrainpack1", "fivetrainpack2", "fivetrainpack3", "fivetrainpack4", "fivetrainpack5", "fivetrainpack6",
			"fivetrainpack7", "fivetrainpack8", "fivetrainpack9", "fivetrainpack10", "fivetrainpack11", "fivetrainpack12",
			"fivetrainpack13", "fivetrainpack14", "fivetrainpack15", "fivetrainpack16", "fivetrainpack17",
			"railattachment1", "railattachment2", "railattachment3", "railattachment4", "railattachment5",
			"tensightpack1", "tensightpack2",
		};

		public static void Build()
		{
			// ---- 3-D side: stage light and the camera the lists are reached by
			GameObject titleObj = Obj("Title_Obj");
			Light light = DirectionalLight(titleObj, "Stage/Directional Light");

			GameObject camGO = Obj("Main Camera");
			camGO.tag = "MainCamera";
			camGO.transform.position = new Vector3(0f, 0.7f, -10f);
			Camera mainCamera = camGO.AddComponent<Camera>();
			mainCamera.fieldOfView = 60f;

			SoundManager sound = Sound();
			GameObject please = Obj("PleaseListener");
			please.AddComponent<PleaseListener>();

			// ---- UI root: receives Purchaser's SendMessage by the name "MyUI"
			Camera uiCamera;
			GameObject myUI = UIRootObject("MyUI", out uiCamera);
			TitleScript ts = myUI.AddComponent<TitleScript>();

			GameObject basic = Obj(myUI, "BasicPanel");
			GameObject select = Off(Obj(myUI, "SelectPanel"));
			GameObject edit = Off(Obj(myUI, "EditMenuPanel"));
			GameObject addPack = Off(Obj(myUI, "AddPackPanel"));
			GameObject confirm = Off(Obj(myUI, "ConfirmPanel"));
			GameObject menu = Off(Obj(myUI, "MenuPanel"));
			GameObject banner = Obj(myUI, "BannerPanel");
			// Panels opened over others sit nearer the UI camera, so their buttons are hit first.
			Pos(edit, 0f, 0f, -20f);
			Pos(confirm, 0f, 0f, -30f);
			Pos(menu, 0f, 0f, -20f);

			ts.BasicPanel = basic;
			ts.SelectPanel = select;
			ts.EditMenuPanel = edit;
			ts.AddPackPanel = addPack;
			ts.ConfirmPanel = confirm;
			ts.MenuPanel = menu;
			ts.BannerPanel = banner;
			ts.mainCamera = mainCamera;
			ts.MenuPanelTweener = Tween(Obj(menu, "Center"), Vector3.zero, Vector3.zero, 0.3f, null, null);
			ts.Button_SaveDataPrefab = Prefabs.SaveDataButton;
			ts.Button_SaveDataPrefab_zh_TW = Prefabs.SaveDataButton_zh_TW;

			BuildBasicPanel(ts, basic);
			BuildSelectPanel(ts, select);
			BuildEditMenu(ts, edit);
			BuildAddPack(ts, addPack);
			BuildConfirm(ts, confirm);
			BuildMenu(ts, menu);
			Widget(banner, "Bottom", 0f, -345f, 1334, 60);

			// LINE: the button stays hidden unless the platform has LINE; its panel is closed by the back key.
			ts.lineBtn = Off(Obj(myUI, "btn_line"));
			Button(myUI, "btn_line", null, null, 560f, -300f);
			GameObject lineGO = Obj(myUI, "Line");
			LineScript line = lineGO.AddComponent<LineScript>();
			line.LinePanel = Off(Obj(lineGO, "LinePanel"));
			Pos(line.LinePanel, 0f, 0f, -40f);
			Button(line.LinePanel, "btn_close", line, "actionLineMenuClose", 0f, -200f);

			SerializedDefaults(myUI, sound.gameObject, please);
		}

		static void BuildBasicPanel(TitleScript ts, GameObject basic)
		{
			foreach (string lang in Langs)
			{
				GameObject l = Off(Obj(basic, "Common/" + lang));
				foreach (string kind in new[] { "Mobile", "Tablet" })
				{
					GameObject c = Obj(l, "Center/" + kind);
					Button(c, "btn_start", ts, "actionStartBtn", 0f, -40f, 320, 120);
					Button(c, "btn_savedata", ts, "actionSaveDataBtn", 0f, -190f, 320, 100);
					GameObject ap = Button(c, "AddPack", ts, "actionAddPackBtn", 400f, -110f, 160, 160).gameObject;
					Sprite(ap, "Badge", "ic_badge", 60f, 60f, 40, 40);
					Off(ap);
					if (kind == "Tablet")
					{
						Off(c);
					}
				}

				GameObject top = Obj(l, "Top");
				Button(top, "btn_tutorial", ts, "actionTutorialBtn", -560f, 320f);
				Button(top, "btn_option", ts, "actionMenuOpen", 560f, 320f);
				Button(top, "btn_se", ts, "actionSE", 440f, 320f, 110, 80, "btn_se_on");
				Button(top, "btn_music", ts, "actionMusic", 320f, 320f, 110, 80, "btn_music_on");
				Button(top, "btn_shadow", ts, "actionShadow", 200f, 320f, 110, 80, "btn_shadow_off");
				if (lang == "JA")
				{
					// The update-info button exists in the JA tree only: the code reads it there whatever the language.
					GameObject info = Button(top, "btn_info", ts, "actionUpdateInfoOpen", -440f, 320f).gameObject;
					Off(Sprite(info, "btn_info_badge", "ic_badge", 40f, 30f, 30, 30).gameObject);
				}

				GameObject bottom = Widget(l, "Bottom", 0f, -340f, 1334, 60).gameObject;
				// The maker's logo: its two circles turn; a tap asks the platform for the maker's other apps.
				GameObject logo = Button(bottom, "valrelioBtn", ts, "actionMoreApps", -560f, 40f, 120, 120).gameObject;
				Obj(logo, "circle1");
				Obj(logo, "circle2");
				Set(ts, "valrelioBtn_" + Suffix(lang), logo);
			}
		}

		static void BuildSelectPanel(TitleScript ts, GameObject select)
		{
			foreach (string lang in Langs)
			{
				GameObject title = Off(Obj(select, "Container_Title/" + lang));
				Off(Widget(title, "TitleGameSelect", 0f, 320f, 400, 60).gameObject);

				GameObject sel = Off(Obj(select, "Container_Selector/" + lang));
				Button(sel, "tab_layout", ts, "actionSelectMenuTemplate", -200f, 250f, 300, 80, "btn_load_layout_on");
				Button(sel, "tab_savedata", ts, "actionSelectMenuSaveData", 200f, 250f, 300, 80, "btn_load_savedata_off");
				Button(sel, "btn_close", ts, "actionSelectMenuCancel", -580f, 320f);
			}

			// Template list: scene-placed TitleTemplateButtons, one per template file.
			GameObject tmpl = Obj(select, "Container_Selector/Menu_Template");
			Obj(tmpl, "SelectScrollView").AddComponent<UIScrollView>();
			UIGrid tGrid = Grid(tmpl, "SelectScrollView/Grid", 280f, 220f, 4);
			Pos(tGrid.gameObject, -420f, 100f);
			for (int i = 0; i < TemplateIds.Length; i++)
			{
				GameObject b = Button(tGrid.gameObject, TemplateIds[i], null, null, 0f, 0f, 240, 180, "template").gameObject;
				TitleTemplateButton tb = b.AddComponent<TitleTemplateButton>();
				tb.titleScript = ts;
				tb.template_id = TemplateIds[i];
				b.GetComponent<UIButton>().onClick.Add(new EventDelegate(tb, "click"));
				Sprite(b, "Sprite", TemplateIds[i], 0f, 0f, 240, 180);
				Sprite(b, "NEW", "ic_NEW", 90f, 70f, 50, 30);
			}
			tGrid.Reposition();

			// Saved layouts: TitleScript adds a button per save under the grid.
			GameObject save = Off(Obj(select, "Container_Selector/Menu_SaveData"));
			Obj(save, "SelectScrollView").AddComponent<UIScrollView>();
			UIGrid sGrid = Grid(save, "SelectScrollView/Grid", 280f, 240f, 4);
			Pos(sGrid.gameObject, -420f, 100f);
			Widget(save, "SelectScrollView/Draggable", -560f, 180f, 1120, 480);
			Off(Label(save, "NoData", "No Data", 0f, 0f).gameObject);

			Widget(select, "Bottom", 0f, -345f, 1334, 60);
		}

		static void BuildEditMenu(TitleScript ts, GameObject edit)
		{
			foreach (string lang in Langs)
			{
				GameObject l = Off(Obj(edit, "FirstMenu/" + lang));
				Label(l, "Text_Title", string.Empty, 0f, 150f);
				Button(l, "btn_rename", ts, "renameSaveData", -250f, 0f, 200, 90);
				Button(l, "btn_copy", ts, "copySaveData", 0f, 0f, 200, 90);
				Button(l, "btn_delete", ts, "deleteSaveDataConfirm", 250f, 0f, 200, 90);
				Button(l, "btn_cancel", ts, "editSaveDataCancel", 0f, -220f, 200, 80);
				GameObject confirm = Off(Obj(l, "delete_confirm"));
				Pos(confirm, 0f, 0f, -5f);
				Label(confirm, "Label", lang == "JA" ? "削除しますか？" : lang == "EN" ? "Delete?" : "刪除嗎？", 0f, -60f);
				Button(confirm, "btn_yes", ts, "deleteSaveDataYes", -120f, -120f);
				Button(confirm, "btn_no", ts, "deleteSaveDataNo", 120f, -120f);
			}
		}

		static void BuildAddPack(TitleScript ts, GameObject addPack)
		{
			foreach (string lang in Langs)
			{
				GameObject title = Off(Obj(addPack, "Container_Title/" + lang));
				Off(Widget(title, "TitleAddPack", 0f, 320f, 400, 60).gameObject);
				GameObject sel = Off(Obj(addPack, "Container_Selector/" + lang));
				Button(sel, "btn_close", ts, "actionAddPackMenuCancel", -580f, 320f);
				Button(sel, "btn_restore", ts, "actionRestoreForIOS", 560f, 320f);
			}

			GameObject list = Obj(addPack, "Container_Selector/Menu_AddPack");
			Obj(list, "SelectScrollView").AddComponent<UIScrollView>();
			UIGrid grid = Grid(list, "SelectScrollView/Grid", 300f, 130f, 4);
			Pos(grid.gameObject, -450f, 230f);
			Widget(list, "SelectScrollView/Draggable", -600f, 280f, 1200, 560);
			foreach (string id in ProductIds)
			{
				// Item root: the NEW mark sits on the button's parent (TitleAddPackButton.updateDisp).
				GameObject item = Obj(grid.gameObject, id);
				Sprite(item, "NEW", "ic_NEW", -110f, 40f, 50, 30);
				GameObject b = Button(item, "Button", null, null, 0f, 0f, 280, 110, "btn_addpack").gameObject;
				TitleAddPackButton ab = b.AddComponent<TitleAddPackButton>();
				ab.titleScript = ts;
				ab.addpack_id = id;
				string[] names = ProductNames(id);
				ab.product_name_ja = names[0];
				ab.product_name_en = names[1];
				ab.product_name_zh_TW = names[2];
				b.GetComponent<UIButton>().onClick.Add(new EventDelegate(ab, "click"));
				Label(b, "Desc", string.Empty, 0f, 20f, 260, 30);
				Label(b, "Price", string.Empty, 0f, -25f, 260, 30);
			}
			grid.Reposition();

			Widget(addPack, "Bottom", 0f, -345f, 1334, 60);
		}

		/// <summary>The product's name in JA, EN and zh_TW, from the kind of pack its id names.</summary>
		static string[] ProductNames(string id)
		{
			string n = System.Text.RegularExpressions.Regex.Match(id, "[0-9]+$").Value;
			if (id.StartsWith("fivetrainpack"))
			{
				return new[] { "電車5両パック" + n, "5 Trains Pack " + n, "5輛火車包" + n };
			}
			if (id.StartsWith("trainpack"))
			{
				return new[] { "電車パック" + n, "Trains Pack " + n, "火車包" + n };
			}
			if (id.StartsWith("railattachment"))
			{
				return new[] { "レールパーツ" + n, "Rail Parts " + n, "軌道配件" + n };
			}
			return new[] { "情景10個パック" + n, "10 Sights Pack " + n, "10景物包" + n };
		}

		static void BuildConfirm(TitleScript ts, GameObject confirm)
		{
			foreach (string lang in Langs)
			{
				GameObject l = Off(Obj(confirm, lang));
				Off(Label(l, "LabelSuccess", string.Empty, 0f, 60f).gameObject);
				Off(Label(l, "LabelFailure", lang == "JA" ? "購入できませんでした" : lang == "EN" ? "Failed" : "購買失敗", 0f, 60f).gameObject);
				Button(l, "btn_ok", ts, "actionConfirmOK", 0f, -120f);
			}
		}

		static void BuildMenu(TitleScript ts, GameObject menu)
		{
			string[] handlers = { "actionMenuSwitchMusic", "actionMenuSwitchSE", "actionMenuSwitchShadow", "actionMenuSwitchAutoScroll" };
			foreach (string lang in Langs)
			{
				GameObject l = Off(Obj(menu, "Center/" + lang));
				for (int i = 0; i < 4; i++)
				{
					GameObject item = Obj(l, "item" + (i + 1));
					Pos(item, 0f, 150f - 100f * i);
					// The switch is the button; its knob "switch/switch" is the tween the script plays (from = on).
					GameObject sw = Button(item, "switch", ts, handlers[i], 150f, 0f, 140, 70, "switch_base").gameObject;
					GameObject knob = Obj(sw, "switch");
					Add<UISprite>(knob).spriteName = "switch_knob";
					Tween(knob, new Vector3(-35f, 0f, 0f), new Vector3(35f, 0f, 0f), 0.2f, null, null);
				}
				Button(l, "btn_close", ts, "actionMenuClose", 260f, 260f);
			}
		}
	}
}
