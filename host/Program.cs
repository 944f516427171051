using System;
using UnityEngine;

namespace EduApp32.Host
{
	/// <summary>
	/// The start of the program: opens the Title scene like the app, then reads the player's
	/// commands from standard input, one per line, and prints what happens. `quit`, the end of
	/// the input or the game quitting stops it.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			Console.OutputEncoding = System.Text.Encoding.UTF8;
			GameHost host = GameHost.Start();
			Console.WriteLine("EduApp32 toy-train layout game on a stand-in engine (no graphics).");
			Console.WriteLine(host.Settings());
			Console.Write(host.StartLog);
			Console.WriteLine("scene: " + EngineHost.SceneName + "   (type help for the commands)");
			string line;
			while (!host.Quit && (line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length == 0)
				{
					continue;
				}
				if (Console.IsInputRedirected)
				{
					Console.WriteLine("> " + line.Trim());
				}
				Console.Write(host.Do(line));
			}
			// Unity writes PlayerPrefs when the application quits.
			PlayerPrefs.Save();
			return 0;
		}
	}
}
