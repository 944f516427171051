using System;
using System.IO;
using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// Global settings and the state that lives across scenes: the layout being edited
	/// (world_id, isTemplate, world_user_title), where saves and templates are, the floor size,
	/// the pack unlock value and a few fixed titles and limits.
	/// </summary>
	public static class Define
	{
		public enum IOS_TYPE
		{
			IPHONE,
			IPAD,
		}

		/// <summary>
		/// Stored in PlayerPrefs under a product id once that pack is bought. 0 (the default of a
		/// missing key) means locked or refunded, so this must never be 0.
		/// </summary>
		public const int prefValueUnlockInt = 1;

		/// <summary>
		/// The layout being edited: a template id, a save stem (yyyyMMddHHmmssfff), or null for a
		/// layout that has not been saved yet.
		/// </summary>
		public static string world_id = null;

		/// <summary>
		/// true: world_id is read from path_template_dir; false: from path_save_data_dir.
		/// </summary>
		public static bool isTemplate = false;

		public static string world_user_title = null;

		/// <summary>
		/// Written as DateTime.ToString and read back with TryParseExact, both with the current
		/// culture; digits only, so the culture's separators do not matter.
		/// </summary>
		public const string dateFormat = "yyyyMMddHHmmss";

		/// <summary>
		/// The floor is centred on the origin. The Game scene sets these on start; the Tutorial
		/// scene never does, so the defaults are the Game scene's final size.
		/// </summary>
		public static float FLOOR_SIZE_X = 250f;
		public static float FLOOR_SIZE_Z = 250f;

		/// <summary>
		/// Interstitial calls in this session (UIScript counts them).
		/// </summary>
		public static int howManyCallAdmobInterstitial = 0;

		/// <summary>
		/// Prefix of a new layout's title, followed by DataUtil.getDefaultUserTitleNumber().
		/// Short enough that prefix and number stay within the 15-character title limit.
		/// </summary>
		public const string defaultUserTitle_ja = "レールセット";
		public const string defaultUserTitle_en = "Layout";
		public const string defaultUserTitle_zh_TW = "軌道組合";

		/// <summary>
		/// The attention notice shows once the player has placed this many trains, or this many
		/// sights, of their own (template objects are not counted).
		/// </summary>
		public const int SHOW_ATTENTION_TRAIN_COUNT = 5;
		public const int SHOW_ATTENTION_INDEPENDENT_SIGHT_COUNT = 10;

		/// <summary>
		/// The iPad build is its own app (its store ids use "com.valrelio.ios.eduapp32pad."), so
		/// the tablet layout follows the app identifier.
		/// </summary>
		public static IOS_TYPE ios_type
		{
			get
			{
				string id = Application.identifier;
				if (id != null && id.IndexOf("eduapp32pad", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return IOS_TYPE.IPAD;
				}
				return IOS_TYPE.IPHONE;
			}
		}

		/// <summary>
		/// Folder of the saves (&lt;id&gt;.data, .metadata, .png), ending in a separator. It is
		/// created when missing, since the title lists it with Directory.GetFiles.
		/// </summary>
		public static string path_save_data_dir
		{
			get
			{
				string dir = Path.Combine(Application.persistentDataPath, "savedata") + Path.DirectorySeparatorChar;
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				return dir;
			}
		}

		/// <summary>
		/// URL prefix of the layout templates (read with WWW), ending in "/".
		/// </summary>
		public static string path_template_dir
		{
			get
			{
				string path = Application.streamingAssetsPath.Replace('\\', '/');
				if (path.Contains("://"))
				{
					// Already a URL (jar:file:// on Android).
					return path.TrimEnd('/') + "/";
				}
				if (!path.StartsWith("/"))
				{
					path = "/" + path;
				}
				return "file://" + path.TrimEnd('/') + "/";
			}
		}
	}
}
