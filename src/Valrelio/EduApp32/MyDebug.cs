using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// The game's debug log and debug switches.
	/// </summary>
	public static class MyDebug
	{
		/// <summary>
		/// When true, the Game scene's loading screen (and its ad) is skipped.
		/// </summary>
		public static bool loadSkip = false;

		public static void Log(object message)
		{
			Debug.Log(message);
		}
	}
}
