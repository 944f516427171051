using System;
using System.IO;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// What the host-driven tests share: a data folder of their own (persistentDataPath), the app
	/// started on it, the way from the title into template_default, and the clean-up after.
	/// </summary>
	public abstract class TestHost : IDisposable
	{
		protected readonly string Data = Path.Combine(Path.GetTempPath(), "eduapp32-test-" + Guid.NewGuid().ToString("N"));
		protected GameHost host;

		/// <summary>Starts the app on this test's data folder; tutorialSeen stores what the tutorial's step 2010 stores.</summary>
		protected GameHost Start(bool tutorialSeen = true, SystemLanguage language = SystemLanguage.English, bool online = false, Action prefs = null, string streaming = null)
		{
			EngineHost.PersistentDataPath = Data;
			if (tutorialSeen)
			{
				PlayerPrefs.SetInt("prefKeyFirstTutorial", 1);
			}
			else
			{
				PlayerPrefs.DeleteKey("prefKeyFirstTutorial");
			}
			prefs?.Invoke();
			PlayerPrefs.Save();
			host = GameHost.Start(Data, language, online, streaming);
			Assert.True(host.Errors == 0, host.StartLog);
			return host;
		}

		/// <summary>Start on the title (tutorial seen), then template_default in the layout list.</summary>
		protected void OpenTemplate(float wait = 4f, string lang = "EN")
		{
			Assert.Contains("\nclicked ", "\n" + host.Do("click MyUI/BasicPanel/Common/" + lang + "/Center/Mobile/btn_start"));
			host.Wait(1.1f);
			Assert.Contains("\nclicked ", "\n" + host.Do("click MyUI/SelectPanel/Container_Selector/Menu_Template/SelectScrollView/Grid/template_default"));
			host.Wait(wait);
			Assert.Equal("Game", EngineHost.SceneName);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("EDUAPP_HOSTMAP", null);
			Input.SetTouches();
			EngineHost.Reset();
			Define.world_id = null;
			try
			{
				Directory.Delete(Data, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
