using System;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Starts the game at its main menu and plays the commands typed on standard input, one a line,
	/// until the input ends or the game quits. "--prefs FILE" picks the file that PlayerPrefs use.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			PlayerPrefs.FilePath = "game.prefs.json";
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--prefs")
				{
					PlayerPrefs.FilePath = args[i + 1];
				}
			}

			Host host = new Host();
			string line;
			while (!host.Quit && (line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				host.Execute(line);
			}
		}
	}
}
