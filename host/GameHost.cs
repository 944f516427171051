using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace EduApp32.Host
{
	/// <summary>
	/// Plays Unity's part for the game: engine settings, prefabs and resources, the scenes, the
	/// frame loop and the player's commands. Settings come from environment variables (the
	/// start command) or from Start's arguments (tests):
	///   EDUAPP_DATA       persistent data folder (saves, PlayerPrefs); default ~/.local/share/eduapp32-host
	///   EDUAPP_STREAMING  StreamingAssets folder (templates); default StreamingAssets beside the binary
	///   EDUAPP_SCREEN     screen size WxH; default 1334x750
	///   EDUAPP_LANG       English | Japanese | ChineseTraditional (Application.systemLanguage); default English
	///   EDUAPP_NETWORK    offline | online (Application.internetReachability); default offline
	///   EDUAPP_PLATFORM   a RuntimePlatform name, e.g. IPhonePlayer, Android (Application.platform); default LinuxPlayer
	///   EDUAPP_HOSTMAP    host=addr:port[,host=addr:port...] for web requests, e.g. appinfo.example=127.0.0.1:8123
	///   EDUAPP_LOG        all (default) | errors (only warnings and errors of the game's log) | none
	/// </summary>
	public class GameHost
	{
		public static GameHost Current { get; private set; }

		readonly StringBuilder output = new StringBuilder();
		int logLinesThisCommand;
		string lastLogLine;
		int lastLogRepeat;
		public const int MaxLogLinesPerCommand = 400;

		/// <summary>all | errors | none: which game log lines reach the output.</summary>
		public string LogMode = "all";

		/// <summary>True once `quit` ran or the game called Application.Quit.</summary>
		public bool Quit { get; private set; }

		/// <summary>The output of Start (banner excluded): the log of the first frames.</summary>
		public string StartLog { get; private set; }

		/// <summary>Errors (Debug.LogError, exceptions in script callbacks) seen since Start.</summary>
		public int Errors { get { return EngineHost.ErrorCount; } }

		/// <summary>
		/// Resets the engine, applies the settings, registers prefabs, resources and scenes, loads
		/// "Title" and runs a few frames. dataDir (or EDUAPP_DATA) is the persistent data folder;
		/// language, online and platform override EDUAPP_LANG, EDUAPP_NETWORK and EDUAPP_PLATFORM.
		/// </summary>
		public static GameHost Start(string dataDir = null, SystemLanguage? language = null, bool? online = null, string streamingDir = null, RuntimePlatform? platform = null)
		{
			EngineHost.Reset();
			GameHost host = new GameHost();
			Current = host;
			EngineHost.LogSink = host.Sink;
			host.ApplySettings(dataDir, language, online, streamingDir, platform);
			ResetGameStatics();

			Prefabs.SetupLayers();
			Prefabs.Build();
			EngineHost.RegisterScene("Title", EduApp32.Host.Scenes.TitleScene.Build);
			EngineHost.RegisterScene("Game", EduApp32.Host.Scenes.GameScene.Build);
			EngineHost.RegisterScene("Tutorial", EduApp32.Host.Scenes.TutorialScene.Build);

			EngineHost.LoadScene("Title");
			EngineHost.Run(0.5f);
			host.StartLog = host.TakeOutput();
			return host;
		}

		void ApplySettings(string dataDir, SystemLanguage? language, bool? online, string streamingDir, RuntimePlatform? platform)
		{
			string data = dataDir ?? Env("EDUAPP_DATA") ?? DefaultDataDir();
			EngineHost.PersistentDataPath = Path.GetFullPath(data);
			Directory.CreateDirectory(EngineHost.PersistentDataPath);

			string streaming = streamingDir ?? Env("EDUAPP_STREAMING") ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
			EngineHost.StreamingAssetsPath = Path.GetFullPath(streaming);

			EngineHost.ScreenWidth = 1334;
			EngineHost.ScreenHeight = 750;
			string screen = Env("EDUAPP_SCREEN");
			if (screen != null)
			{
				string[] wh = screen.ToLowerInvariant().Split('x');
				int w, h;
				if (wh.Length == 2 && int.TryParse(wh[0], out w) && int.TryParse(wh[1], out h) && w > 0 && h > 0)
				{
					EngineHost.ScreenWidth = w;
					EngineHost.ScreenHeight = h;
				}
				else
				{
					Print("EDUAPP_SCREEN: expected WxH, e.g. 1334x750; kept " + EngineHost.ScreenWidth + "x" + EngineHost.ScreenHeight);
				}
			}

			EngineHost.Language = SystemLanguage.English;
			string lang = Env("EDUAPP_LANG");
			if (language.HasValue)
			{
				EngineHost.Language = language.Value;
			}
			else if (lang != null)
			{
				SystemLanguage l;
				if (Enum.TryParse(lang, true, out l))
				{
					EngineHost.Language = l;
				}
				else
				{
					Print("EDUAPP_LANG: expected English, Japanese or ChineseTraditional; kept English");
				}
			}

			bool isOnline = online ?? string.Equals(Env("EDUAPP_NETWORK"), "online", StringComparison.OrdinalIgnoreCase);
			EngineHost.Reachability = isOnline ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

			EngineHost.Platform = platform ?? RuntimePlatform.LinuxPlayer;
			string os = Env("EDUAPP_PLATFORM");
			if (!platform.HasValue && os != null)
			{
				RuntimePlatform p;
				if (Enum.TryParse(os, true, out p) && Enum.IsDefined(p))
				{
					EngineHost.Platform = p;
				}
				else
				{
					Print("EDUAPP_PLATFORM: expected " + string.Join(", ", Enum.GetNames<RuntimePlatform>()) + "; kept LinuxPlayer");
				}
			}

			EngineHost.HostMap = new Dictionary<string, string>();
			string map = Env("EDUAPP_HOSTMAP");
			if (map != null)
			{
				foreach (string pair in map.Split(',', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0)
					{
						EngineHost.HostMap[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
					}
				}
			}

			string log = Env("EDUAPP_LOG");
			if (log != null)
			{
				LogMode = log.ToLowerInvariant();
			}
		}

		/// <summary>
		/// A fresh start of the app: the game's static state as at launch, and the definitions
		/// read again from this data folder's PlayerPrefs (they list the unlocked packs).
		/// </summary>
		static void ResetGameStatics()
		{
			Valrelio.EduApp32.Define.world_id = null;
			Valrelio.EduApp32.Define.isTemplate = false;
			Valrelio.EduApp32.Define.world_user_title = null;
			Valrelio.EduApp32.Define.howManyCallAdmobInterstitial = 0;
			Valrelio.EduApp32.Define.FLOOR_SIZE_X = 250f;
			Valrelio.EduApp32.Define.FLOOR_SIZE_Z = 250f;
			// No store is running yet at launch (Purchaser keeps its controller in statics).
			foreach (string field in new string[] { "m_StoreController", "m_StoreExtensionProvider" })
			{
				System.Reflection.FieldInfo f = typeof(Valrelio.EduApp32.Purchaser).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
				if (f != null)
				{
					f.SetValue(null, null);
				}
			}
			Valrelio.EduApp32.TrainDefine.Instance.updateDefine();
			Valrelio.EduApp32.SightDefine.Instance.updateDefine();
			Valrelio.EduApp32.RailAttachmentDefine.Instance.updateDefine();
		}

		/// <summary>
		/// ~/.local/share/eduapp32-host (the user's local application data), else ./savedata-host.
		/// </summary>
		static string DefaultDataDir()
		{
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (string.IsNullOrEmpty(appData))
			{
				return Path.Combine(Directory.GetCurrentDirectory(), "savedata-host");
			}
			return Path.Combine(appData, "eduapp32-host");
		}

		static string Env(string name)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrWhiteSpace(v) ? null : v.Trim();
		}

		/// <summary>
		/// A one-line description of the settings in force.
		/// </summary>
		public string Settings()
		{
			return "data " + EngineHost.PersistentDataPath + " | templates " + EngineHost.StreamingAssetsPath
				+ " | screen " + EngineHost.ScreenWidth + "x" + EngineHost.ScreenHeight
				+ " | language " + EngineHost.Language + " | network " + (EngineHost.Reachability == NetworkReachability.NotReachable ? "offline" : "online")
				+ " | platform " + EngineHost.Platform;
		}

		/// <summary>
		/// Runs one command line and returns what it printed, the game's log included.
		/// </summary>
		public string Do(string line)
		{
			TakeOutput();
			int errorsBefore = EngineHost.ErrorCount;
			string sceneBefore = EngineHost.SceneName;
			try
			{
				Commands.Run(this, line ?? "");
			}
			catch (Exception e)
			{
				Print("host error: " + e.GetType().Name + ": " + e.Message);
			}
			FlushRepeat();
			if (EngineHost.SceneName != sceneBefore)
			{
				Print("scene: " + EngineHost.SceneName);
			}
			int newErrors = EngineHost.ErrorCount - errorsBefore;
			if (newErrors > 0)
			{
				Print("!! " + newErrors + " error(s) in the game's log during this command");
			}
			if (EngineHost.QuitRequested && !Quit)
			{
				Quit = true;
				Print("the game quit (Application.Quit)");
			}
			return TakeOutput();
		}

		/// <summary>The scene object at "Root/a/b" (inactive too; "name[2]" picks the 2nd of that name).</summary>
		public GameObject Find(string path)
		{
			return Kit.Find(path);
		}

		/// <summary>Runs the frame loop for that much simulated time.</summary>
		public void Wait(float seconds)
		{
			EngineHost.Run(seconds);
		}

		internal void SetQuit()
		{
			Quit = true;
		}

		/// <summary>Host output (always shown).</summary>
		internal void Print(string line)
		{
			FlushRepeat();
			output.Append(line).Append('\n');
		}

		void Sink(string line)
		{
			if (line == null)
			{
				return;
			}
			bool important = line.StartsWith("Error") || line.StartsWith("Exception") || line.StartsWith("Warning");
			if (LogMode == "none" || (LogMode == "errors" && !important))
			{
				return;
			}
			if (line == lastLogLine)
			{
				lastLogRepeat++;
				return;
			}
			FlushRepeat();
			lastLogLine = line;
			logLinesThisCommand++;
			if (logLinesThisCommand <= MaxLogLinesPerCommand || important)
			{
				output.Append("  | ").Append(line).Append('\n');
			}
		}

		void FlushRepeat()
		{
			if (lastLogRepeat > 0)
			{
				output.Append("  | (the line above " + lastLogRepeat + " more time" + (lastLogRepeat > 1 ? "s" : "") + ")\n");
			}
			lastLogRepeat = 0;
			lastLogLine = null;
		}

		string TakeOutput()
		{
			FlushRepeat();
			if (logLinesThisCommand > MaxLogLinesPerCommand)
			{
				output.Append("  | (" + (logLinesThisCommand - MaxLogLinesPerCommand) + " more log lines not shown)\n");
			}
			logLinesThisCommand = 0;
			string text = output.ToString();
			output.Clear();
			return text;
		}
	}
}
