// Stand-in for Unity's static services: Time (simulated), Screen and Application (host settings), Input (fed by
// the host), PlayerPrefs (a JSON file under persistentDataPath), Debug (EngineHost.LogSink) and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)EngineHost.time; } }
		public static float deltaTime { get; internal set; } = 1f / 30f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
	}

	public static class Screen
	{
		public static int width { get { return EngineHost.ScreenWidth; } }
		public static int height { get { return EngineHost.ScreenHeight; } }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		// no mouse axes or keys in the host (the finger comes through UICamera): always 0
		public static float GetAxis(string axisName) { return 0f; }

		// host side: true during the next Step only
		public static void SetKeyDown(KeyCode key) { keysDown.Add(key); }
		// host side: the fingers on the screen until set again (none: no arguments)
		public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }

		internal static void EndFrame()
		{
			keysDown.Clear();
		}

		internal static void Clear()
		{
			EndFrame();
			touchList = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform { get { return EngineHost.Platform; } }
		public static SystemLanguage systemLanguage { get { return EngineHost.Language; } }
		public static string identifier { get { return EngineHost.Identifier; } }
		public static NetworkReachability internetReachability { get { return EngineHost.Reachability; } }
		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
		public static string streamingAssetsPath { get { return EngineHost.StreamingAssetsPath; } }

		public static void LoadLevel(string name) { EngineHost.RequestScene(name); }
		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			EngineHost.Log("Application.Quit");
		}
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store store;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json"); } }

		static Store S
		{
			get
			{
				if (store == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					store = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(loadedFrom)) ?? new Store() : new Store();
				}
				return store;
			}
		}

		internal static void Unload() { store = null; }

		public static int GetInt(string key, int defaultValue = 0) { int v; return S.ints.TryGetValue(key, out v) ? v : defaultValue; }
		/// <summary>
		/// No SetFloat exists here, unlike Unity. A float can come only from a saved file, and
		/// SetInt or SetString under the same key removes it.
		/// </summary>
		public static float GetFloat(string key, float defaultValue = 0) { float v; return S.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { string v; return S.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; }
		public static void SetString(string key, string value) { Remove(key); S.strings[key] = value ?? ""; }
		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); }
		/// <summary>
		/// Only this call writes the file. Unity also saves PlayerPrefs by itself when the
		/// application quits, so values set without Save are lost here once Unload drops the store
		/// and it is read again from disk.
		/// </summary>
		public static void Save()
		{
			Directory.CreateDirectory(EngineHost.PersistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(S, Formatting.Indented));
		}

		static void Remove(string key)
		{
			S.ints.Remove(key);
			S.floats.Remove(key);
			S.strings.Remove(key);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Log(Text(message)); }
		public static void LogWarning(object message) { EngineHost.Log("Warning: " + Text(message)); }
		/// <summary>
		/// The context object is dropped; in Unity it only links the console entry to that object.
		/// </summary>
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message)
		{
			EngineHost.ErrorCount++;
			EngineHost.Log("Error: " + Text(message));
		}
		public static void LogException(Exception exception)
		{
			EngineHost.ErrorCount++;
			EngineHost.Log("Exception: " + exception);
		}

		static string Text(object message)
		{
			if (message == null)
			{
				return "Null";
			}
			return message is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : message.ToString();
		}
	}

	public static class Resources
	{
		public static Object Load(string path) { Object o; return EngineHost.resources.TryGetValue(path, out o) ? o : null; }
	}
}
