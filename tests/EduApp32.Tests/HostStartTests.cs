using System;
using System.IO;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The host starts like the app and each scene loads and runs without an error in the
	/// game's log (Debug.LogError or an exception thrown from a script).
	/// </summary>
	public class HostStartTests
	{
		[Fact]
		public void EachSceneLoadsAndRunsAFewSecondsWithoutAnError()
		{
			string data = Path.Combine(Path.GetTempPath(), "eduapp32-host-start-" + Guid.NewGuid().ToString("N"));
			try
			{
				GameHost host = GameHost.Start(data, SystemLanguage.English, false);
				Assert.Equal("Title", EngineHost.SceneName);
				host.Wait(3f);
				Assert.True(host.Errors == 0, "Title: " + host.StartLog);
				Assert.NotNull(host.Find("MyUI/BasicPanel"));

				// A first run: Start opens the tutorial on its template, with its first caption.
				host.Do("click MyUI/BasicPanel/Common/EN/Center/Mobile/btn_start");
				string log = host.Do("wait 3");
				Assert.Equal("Tutorial", EngineHost.SceneName);
				Assert.True(host.Errors == 0, "Tutorial: " + log);
				Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Rail>());

				// The Game scene on the default template, its pin selected and the arrows up.
				Define.world_id = null;
				EngineHost.LoadScene("Game");
				host.Wait(3f);
				Assert.Equal("Game", EngineHost.SceneName);
				Assert.True(host.Errors == 0, "Game: " + host.Do("show"));
				Assert.Equal(GameController.STATE.RAIL, GameController.Instance.state);
				Assert.Contains("SELECTED", host.Do("show pins"));
				Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Arrows>());

				Assert.Contains("bye", host.Do("quit"));
				Assert.True(host.Quit);
			}
			finally
			{
				EngineHost.Reset();
				if (Directory.Exists(data))
				{
					Directory.Delete(data, true);
				}
			}
		}
	}
}
