using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The scenes' content as the game's scripts use it: every wired UI handler exists on the game's
	/// script it targets, and the tutorial's template lets the guided steps close the track at the
	/// fixed points the scenario points at.
	/// </summary>
	public class ScenesTests
	{
		static string NewDataDir()
		{
			return Path.Combine(Path.GetTempPath(), "eduapp32-scenes-" + Guid.NewGuid().ToString("N"));
		}

		static void CleanUp(string data)
		{
			EngineHost.Reset();
			if (Directory.Exists(data))
			{
				Directory.Delete(data, true);
			}
		}

		static IEnumerable<EventDelegate> Handlers(GameObject root)
		{
			foreach (UIButton b in root.GetComponentsInChildren<UIButton>(true))
			{
				foreach (EventDelegate d in b.onClick)
				{
					yield return d;
				}
			}
			foreach (UIEventTrigger t in root.GetComponentsInChildren<UIEventTrigger>(true))
			{
				foreach (EventDelegate d in t.onPress.Concat(t.onRelease))
				{
					yield return d;
				}
			}
			foreach (UITweener t in root.GetComponentsInChildren<UITweener>(true))
			{
				foreach (EventDelegate d in t.onFinished)
				{
					yield return d;
				}
			}
		}

		static bool HasMethod(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
				{
					return true;
				}
			}
			return false;
		}

		[Theory]
		[InlineData(SystemLanguage.English, "EN")]
		[InlineData(SystemLanguage.Japanese, "JA")]
		[InlineData(SystemLanguage.ChineseTraditional, "zh_TW")]
		public void EachSceneOpensItsLanguageTreeAndEveryWiredHandlerExists(SystemLanguage language, string lang)
		{
			string data = NewDataDir();
			try
			{
				GameHost host = GameHost.Start(data, language, false);
				var scenes = new[] { ("Title", "MyUI", "MyUI/BasicPanel/Common/" + lang), ("Game", "GameUI", "GameUI/BasicPanel/" + lang), ("Tutorial", "GameUI", "GameUI/BasicPanel/" + lang) };
				foreach (var (scene, root, tree) in scenes)
				{
					if (scene != "Title")
					{
						Define.world_id = null;
						EngineHost.LoadScene(scene);
					}
					host.Wait(1f);
					Assert.True(host.Errors == 0, scene + ": " + host.StartLog);
					Assert.True(host.Find(tree).activeInHierarchy, scene + ": " + tree + " not shown");

					List<EventDelegate> handlers = Handlers(host.Find(root)).ToList();
					Assert.NotEmpty(handlers);
					foreach (EventDelegate d in handlers)
					{
						Assert.True(d.target != null, scene + ": a handler without target (" + d.methodName + ")");
						Assert.True(HasMethod(d.target.GetType(), d.methodName), scene + ": " + d);
					}
				}
			}
			finally
			{
				CleanUp(data);
			}
		}

		[Fact]
		public void TutorialTemplateLetsTheGuidedLeftCurvesCloseTheLoop()
		{
			string data = NewDataDir();
			try
			{
				GameHost host = GameHost.Start(data, SystemLanguage.English, false);
				host.Do("click MyUI/BasicPanel/Common/EN/Center/Mobile/btn_start");
				host.Wait(2f);
				Assert.Equal("Tutorial", EngineHost.SceneName);
				Assert.Equal(10, UnityEngine.Object.FindObjectsOfType<Rail>().Length);

				host.Do("click GameUI/TutorialPanel/Caption/Btn");
				host.Wait(0.5f);
				host.Do("click GameUI/TutorialPanel/Caption/Btn");
				host.Wait(0.5f);
				// Step 2010 points at (-10, 0, 10): the template's last pin, the one end of the open track.
				Pin last = UnityEngine.Object.FindObjectsOfType<Pin>().Single(p => p.tips.Count == 1 && Vector3.Distance(p.transform.position, new Vector3(-10f, 0f, 10f)) < 0.01f);
				host.Do("tap Nodes/Pin[11]/Pin/Ball");
				host.Wait(1.5f);
				host.Do("tap forward_left");
				host.Wait(1.5f);
				host.Do("click GameUI/TutorialPanel/Caption/Btn");
				host.Wait(1.5f);
				host.Do("tap forward_left");
				host.Wait(1.5f);

				// Two left curves from the last pin end on the first rail's start pin: a closed loop.
				Pin[] pins = UnityEngine.Object.FindObjectsOfType<Pin>();
				Assert.Equal(12, UnityEngine.Object.FindObjectsOfType<Rail>().Length);
				Assert.Equal(12, pins.Length);
				Assert.All(pins, p => Assert.Equal(2, p.tips.Count));
				Assert.Equal(2, last.tips.Count);
				Assert.Contains("step 2060", host.Do("show state"));
			}
			finally
			{
				CleanUp(data);
			}
		}
	}
}
