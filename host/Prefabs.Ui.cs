using UnityEngine;
using Valrelio.EduApp32;

namespace EduApp32.Host
{
	internal static partial class PrefabBuild
	{
		/// <summary>
		/// The selector buttons of the Game scene (added to their grid by NGUITools.AddChild) and
		/// the save-data button of the title's list. Each root has a UIButton whose onClick runs
		/// the button class's click(); the save button also has Button_Edit running edit().
		/// </summary>
		public static void UiButtons()
		{
			Prefabs.SightSelectButton = SelectButton<SightSelectButton>("Button_SightSelect", "Sight_House1");
			Prefabs.TrainSelectButton = SelectButton<TrainSelectButton>("Button_TrainSelect", "Train_Type01");
			Prefabs.RailAttachmentSelectButton = SelectButton<RailAttachmentSelectButton>("Button_RailAttachmentSelect", "RailAttachment_Bridge");
			Prefabs.SaveDataButton = SaveButton("Button_SaveData");
			Prefabs.SaveDataButton_zh_TW = SaveButton("Button_SaveData_zh_TW");
		}

		static GameObject SelectButton<T>(string name, string defaultIcon) where T : MonoBehaviour
		{
			GameObject root = Widget<UISprite>(null, name, 140, 104).gameObject;
			Kit.Box(root, Vector3.zero, new Vector3(140f, 104f, 1f));
			T handler = Kit.Add<T>(root);
			UIButton button = Kit.Add<UIButton>(root);
			button.onClick.Add(new EventDelegate(handler, "click"));
			Widget<UISprite>(root, "Gray", 120, 90).spriteName = defaultIcon;
			Widget<UISprite>(root, "New", 40, 20).spriteName = "New";
			GameObject badgeCircle = Widget<UISprite>(root, "BadgeCircle", 30, 30).gameObject;
			Widget<UILabel>(badgeCircle, "Badge", 30, 30).text = "0";
			UISprite red = Widget<UISprite>(root, "Red", 140, 104);
			red.spriteName = "Red";
			red.enabled = false;
			Prefabs.Serialized(root);
			// Unity keeps an unset string as "", but the buttons test icon against null.
			Kit.Set(handler, "icon", null);
			return root;
		}

		static GameObject SaveButton(string name)
		{
			GameObject root = Widget<UISprite>(null, name, 600, 120).gameObject;
			Kit.Box(root, Vector3.zero, new Vector3(600f, 120f, 1f));
			TitleSaveDataButton handler = Kit.Add<TitleSaveDataButton>(root);
			UIButton button = Kit.Add<UIButton>(root);
			button.onClick.Add(new EventDelegate(handler, "click"));
			Widget<UILabel>(root, "Text_Title", 300, 40);
			Widget<UILabel>(root, "Text_Time", 300, 40);
			Widget<UITexture>(root, "Thumb", 160, 90);
			UISprite edit = Widget<UISprite>(root, "Button_Edit", 80, 80);
			edit.transform.localPosition = new Vector3(250f, 0f, 0f);
			Kit.Box(edit.gameObject, Vector3.zero, new Vector3(80f, 80f, 1f));
			UIButton editButton = Kit.Add<UIButton>(edit.gameObject);
			editButton.onClick.Add(new EventDelegate(handler, "edit"));
			Prefabs.Serialized(root);
			return root;
		}

		static T Widget<T>(GameObject parent, string name, int width, int height) where T : UIWidget
		{
			GameObject go = Kit.Child(parent, name);
			go.layer = Prefabs.UILayer;
			T w = go.AddComponent<T>();
			w.width = width;
			w.height = height;
			return w;
		}

		/// <summary>
		/// The managers TitleScript and UIScript load with Resources.Load.
		/// </summary>
		public static void ResourcePrefabs()
		{
			Prefabs.Purchaser = new GameObject("Purchaser");
			Kit.Add<Purchaser>(Prefabs.Purchaser);
			Prefabs.Serialized(Prefabs.Purchaser);

			// Its component is not in the game's code; the object only has to exist by name.
			Prefabs.ValrelioAccessLogger = new GameObject("ValrelioAccessLogger");

			Prefabs.GoogleMobileAdsManager = new GameObject("GoogleMobileAdsManager");
			Kit.Add<GoogleMobileAdsManager>(Prefabs.GoogleMobileAdsManager);
			Prefabs.Serialized(Prefabs.GoogleMobileAdsManager);

			Prefabs.GAv4 = new GameObject("GAv4");
			Kit.Add<GoogleAnalyticsV4>(Prefabs.GAv4);

			Prefabs.RewardVideoAdManager = new GameObject("RewardVideoAdManager");
			Kit.Add<RewardVideoAdManager>(Prefabs.RewardVideoAdManager);
			Prefabs.Serialized(Prefabs.RewardVideoAdManager);
		}
	}

	/// <summary>
	/// Crossing1/Crossing2: two bar pivots beside the track (the attachment sits at the S0 model's
	/// local (5,0,0), track along x), arms standing up; Crossing turns them about local z to close.
	/// </summary>
	internal static class Crossings
	{
		public static void Build(GameObject attachment)
		{
			Crossing crossing = Kit.Add<Crossing>(attachment);
			GameObject a = Kit.Child(attachment, "Bar1", new Vector3(0f, 0f, 2.5f));
			Kit.Renderer(Kit.Child(a, "Arm", new Vector3(0f, 2f, 0f)), "CrossingBar");
			GameObject b = Kit.Child(attachment, "Bar2", new Vector3(0f, 0f, -2.5f));
			b.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			Kit.Renderer(Kit.Child(b, "Arm", new Vector3(0f, 2f, 0f)), "CrossingBar");
			crossing.Bars = new GameObject[] { a, b };
		}
	}
}
