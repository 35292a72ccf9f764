// The start: does Unity's part for the game's scripts on the stand-in engine. It registers the scenes, loads the
// first one, runs the player loop and plays the touch screen (or, with --desktop, the mouse) from a gesture script.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		bool desktop = false;
		string scene = SceneBuilder.Boot;
		string script = null;
		SceneBuilder.Register();
		foreach (string arg in args)
		{
			if (arg == "--desktop")
				desktop = true;
			else if (SceneBuilder.Exists(arg))
				scene = arg;
			else if (File.Exists(arg))
				script = arg;
			else
			{
				Console.Error.WriteLine("Not a scene or a gesture file: " + arg);
				Console.Error.WriteLine("Usage: PuzzleHouse [--desktop] [scene] [gesture-file]");
				return 2;
			}
		}
		string prefs = Environment.GetEnvironmentVariable("PUZZLEHOUSE_PREFS") ?? "PuzzleHouse.playerprefs";
		Player player = Start(desktop, prefs, scene);
		TextReader input = script == null ? Console.In : new StreamReader(script);
		string line;
		while (!StandIn.quitting && (line = input.ReadLine()) != null)
		{
			try
			{
				player.Run(line);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException)
			{
				Console.WriteLine("? " + e.Message);
			}
		}
		return 0;
	}

	// What the player sees when the game starts: the device, the saved progress, the first scene.
	public static Player Start(bool desktop, string prefsFile, string scene)
	{
		SystemInfo.deviceType = desktop ? DeviceType.Desktop : DeviceType.Handheld;
		IM.isTouch = !desktop;
		PlayerPrefs.Open(prefsFile);
		SceneBuilder.Register();
		StandIn.LoadScene(scene);
		return new Player();
	}
}
