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
	/// What the host-driven tests share: a data folder of their own (persistentDataPath), the app
	/// started on it, a user's clicks and taps, the ways between the title and the Game scene, the
	/// Game scene's rails, pins, trains and scenery, and the clean-up after.
	/// </summary>
	public abstract class TestHost : IDisposable
	{
		protected readonly string Data = Path.Combine(Path.GetTempPath(), "eduapp32-test-" + Guid.NewGuid().ToString("N"));
		protected GameHost host;
		protected const string Center = "MyUI/BasicPanel/Common/EN/Center/Mobile/";
		protected const string UI = "GameUI/BasicPanel/EN/";

		/// <summary>Starts the app on this test's data folder; tutorialSeen stores what the tutorial's step 2010 stores.</summary>
		protected GameHost Start(bool tutorialSeen = true, SystemLanguage language = SystemLanguage.English, bool online = false, Action prefs = null, string streaming = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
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
			host = GameHost.Start(Data, language, online, streaming, platform);
			Assert.True(host.Errors == 0, host.StartLog);
			return host;
		}

		/// <summary>The scene object at path (host paths); a test fails naming a path that is not there.</summary>
		protected GameObject Find(string path)
		{
			return host.Find(path) ?? throw new Xunit.Sdk.XunitException("no " + path);
		}

		protected bool Shown(string path)
		{
			return Find(path).activeInHierarchy;
		}

		/// <summary>The text of the label at path.</summary>
		protected string Label(string path)
		{
			return Find(path).GetComponent<UILabel>().text;
		}

		/// <summary>A click the host says a button took and handled.</summary>
		protected string Click(string path)
		{
			string output = host.Do("click " + path);
			Assert.True(("\n" + output).Contains("\nclicked ") && !output.Contains("not clicked") && !output.Contains("nothing handled"), output);
			return output;
		}

		/// <summary>A host command, then the game runs on for wait seconds.</summary>
		protected string Do(string command, float wait = 0f)
		{
			string output = host.Do(command);
			host.Wait(wait);
			return output;
		}

		/// <summary>A finger tap on a 3-D object; the host says what the ray met first.</summary>
		protected string Tap(GameObject go, float wait = 1f)
		{
			return Do("tap " + Kit.IndexedPath(go), wait);
		}

		/// <summary>A tap on the rail's hit area, which the ray meets as that rail.</summary>
		protected string TapRail(Rail rail)
		{
			string said = Tap(rail.transform.Find("AxisOfRotation/" + rail.railType + "/RailDispHitArea").gameObject);
			Assert.Contains("first hit: " + Kit.IndexedPath(rail.gameObject), said);
			return said;
		}

		/// <summary>Start on the title (tutorial seen), then template_default in the layout list.</summary>
		protected void OpenTemplate(float wait = 4f, string lang = "EN")
		{
			Click("MyUI/BasicPanel/Common/" + lang + "/Center/Mobile/btn_start");
			host.Wait(1.1f);
			Click("MyUI/SelectPanel/Container_Selector/Menu_Template/SelectScrollView/Grid/template_default");
			host.Wait(wait);
			Assert.Equal("Game", EngineHost.SceneName);
		}

		/// <summary>The layout written as a save file, then opened from the title's saved list.</summary>
		protected void OpenLayout(WorldData world)
		{
			File.WriteAllText(Define.path_save_data_dir + "layout.data", JsonUtility.ToJson(world));
			File.WriteAllBytes(Define.path_save_data_dir + "layout.png", new Texture2D(4, 4).EncodeToPNG());
			File.WriteAllText(Define.path_save_data_dir + "layout.metadata", JsonUtility.ToJson(new WorldMeta("layout", 5, "layout")));
			OpenFirstSave();
		}

		/// <summary>From the title, the first save of the saved list into the Game scene.</summary>
		protected void OpenFirstSave()
		{
			Click(Center + "btn_savedata");
			host.Wait(2f);
			Click("MyUI/SelectPanel/Container_Selector/Menu_SaveData/SelectScrollView/Grid/Button_SaveData(Clone)");
			host.Wait(4f);
			Assert.Equal("Game", EngineHost.SceneName);
		}

		/// <summary>From the Game scene's menu back to the title, as a user does; returns the log of the Yes.</summary>
		protected string ReturnToTitle()
		{
			Click(UI + "btn_menu");
			host.Wait(0.5f);
			Click("GameUI/MenuPanel/FirstMenu/EN/btn_return_title");
			string log = Click("GameUI/MenuPanel/ReturnTitleConfirm/EN/btn_yes");
			host.Wait(0.5f);
			Assert.Equal("Title", EngineHost.SceneName);
			return log;
		}

		// ---- the Game scene as the game holds it ----

		protected static Rail[] Rails()
		{
			return PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Rail>();
		}

		protected static Pin[] Pins()
		{
			return PrefabHolder.Instance.nodeParent.GetComponentsInChildren<Pin>();
		}

		protected static Pin PinAt(Vector3 at)
		{
			return Pins().SingleOrDefault(p => Vector3.Distance(p.transform.position, at) < 0.05f);
		}

		protected static Train[] Trains()
		{
			return PrefabHolder.Instance.trainParent.GetComponentsInChildren<Train>();
		}

		protected static IndependentSight[] Sights()
		{
			return PrefabHolder.Instance.sightParent.GetComponentsInChildren<IndependentSight>();
		}

		protected static AudioSource Bgm { get { return SoundManager.Instance.GetComponent<AudioSource>(); } }

		/// <summary>SoundManager's source of the sound effects (one-shots).</summary>
		protected static AudioSource Se { get { return (AudioSource)Kit.Get(SoundManager.Instance, "seAudioSource"); } }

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
