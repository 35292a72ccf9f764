using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game's state is static, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started as the player starts it (the host's start, scenes and gesture player), with its own saved progress.
public class Play : IDisposable
{
	public readonly List<string> printed = new List<string>();
	public readonly string prefs;
	bool ownPrefs;

	public Play(string scene, bool desktop = false, string prefsFile = null)
	{
		// Only a prefs file this Play made itself is deleted on Dispose. A file passed in belongs
		// to the caller and can be shared by two Plays.
		ownPrefs = prefsFile == null;
		prefs = prefsFile ?? Path.GetTempFileName();
		StandIn.Clear();
		IM.Reset();
		IM.inputs.Clear();
		IM.previousFingerId = InputData.noFingerId;
		// the game's clock as a new launch has it
		foreach (FieldInfo field in typeof(TimeHelper).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			field.SetValue(null, Activator.CreateInstance(field.FieldType));
		// All log and player output goes into printed, which Printed searches.
		StandIn.Log = printed.Add;
		Player.Print = printed.Add;
		Program.Start(desktop, prefs, scene);
	}

	public Play Do(params string[] gestures)
	{
		// A new Player is made for each Do call.
		Player player = new Player();
		foreach (string gesture in gestures)
			player.Run(gesture);
		return this;
	}

	public bool Printed(string text)
	{
		return printed.Any(line => line.Contains(text));
	}

	public IEnumerable<string> Screen
	{
		get { return GUI.Current.Select(d => d.kind + " " + d.text); }
	}

	public bool OnScreen(string text)
	{
		return GUI.Current.Any(d => d.text == text);
	}

	public void Dispose()
	{
		StandIn.Clear();
		if (ownPrefs)
			File.Delete(prefs);
	}
}
