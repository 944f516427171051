using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// What the game asks the device: its language, its screen's shape and scale, and the
	/// native pages and dialogs (rating, more apps, update info). A native dialog answers
	/// through UnitySendMessage, e.g. to PleaseListener.
	/// </summary>
	public static class PlatformUtility
	{
		/// <summary>
		/// Minutes between two rating prompts (TitleScript compares it with TotalMinutes).
		/// </summary>
		const int PLEASE_RATE_INTERVAL_MINUTES = 3 * 24 * 60;

		public static bool isJP()
		{
			return Application.systemLanguage == SystemLanguage.Japanese;
		}

		public static bool is_zh_TW()
		{
			return Application.systemLanguage == SystemLanguage.ChineseTraditional;
		}

		/// <summary>
		/// Long side over short side of the screen.
		/// </summary>
		static float aspect()
		{
			float w = Screen.width;
			float h = Screen.height;
			if (w <= 0f || h <= 0f)
			{
				return 16f / 9f;
			}
			return w > h ? w / h : h / w;
		}

		/// <summary>
		/// Tablet screens are squarer than phones: 4:3 and 16:10, not 16:9 or longer.
		/// </summary>
		public static bool IsTablet()
		{
			return aspect() < 1.7f;
		}

		/// <summary>
		/// The notched phones (iPhone X family, 19.5:9, about 2.17) have a home indicator under
		/// the bottom bar.
		/// </summary>
		public static bool IsIphoneX()
		{
			return aspect() >= 2.1f;
		}

		/// <summary>
		/// Longer than 16:9. A 1334x750 screen (1.7787) counts as 16:9, hence the margin.
		/// </summary>
		public static bool IsLongerThan16to9()
		{
			return aspect() > 16f / 9f + 0.01f;
		}

		/// <summary>
		/// Device pixels per point, used to turn a bar height in points into pixels. Only the
		/// iOS players have point-scaled screens; elsewhere (desktop) it is 1.
		/// </summary>
		public static float ScreenScale()
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				return 1f;
			}
			int longSide = Screen.width > Screen.height ? Screen.width : Screen.height;
			// Plus sizes (1920, 2208) and the X family's 2436 and 2688 are 3x; the older
			// 1024x768 iPads are 1x; the rest are 2x.
			if (longSide == 1920 || longSide == 2208 || longSide == 2436 || longSide == 2688)
			{
				return 3f;
			}
			if (longSide <= 1024)
			{
				return 1f;
			}
			return 2f;
		}

		public static int getPleaseRateInterval()
		{
			return PLEASE_RATE_INTERVAL_MINUTES;
		}

		/// <summary>
		/// LINE sharing needs the LINE app's native bridge, which is not here.
		/// </summary>
		public static bool isLineReady()
		{
			return false;
		}

		/// <summary>
		/// Asks the platform for its rating dialog. The answer comes back as a
		/// UnitySendMessage to PleaseListener (PleaseNow, PleaseRater or PleaseNever).
		/// </summary>
		public static void KickPleaseDialog()
		{
			MyDebug.Log("PlatformUtility|KickPleaseDialog: rating dialog requested");
		}

		public static void KickMoreApps()
		{
			MyDebug.Log("PlatformUtility|KickMoreApps: more-apps page requested");
		}

		public static void KickUpdateInfo()
		{
			MyDebug.Log("PlatformUtility|KickUpdateInfo: update-info page requested");
		}
	}
}
