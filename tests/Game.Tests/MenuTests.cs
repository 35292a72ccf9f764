/*
 * Covers the game's entry scenes: boot, the main menu with its settings and credits, the title and
 * the chapter transition. Each test opens a Play on one scene, runs gestures and reads the GUI's
 * drawn items, the music's AudioSource and the saved game. The tests that resume write a prefs
 * file first, in tab-separated lines of type, key and value, and hand it to Play. Settings are
 * checked across two sessions on one prefs file, and the boot test also runs Program.Main on a
 * gesture script file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The start, the main menu and its screens, the title and the chapter transition.
public class MenuTests
{
	static string[] MenuButtons()
	{
		// Drops the nine-character "MenuItem_" prefix, so "MenuItem_NewGame" becomes "NewGame",
		// keeping the order in which they were drawn.
		return GUI.Current.Where(d => d.text.StartsWith("MenuItem_")).Select(d => d.text.Substring(9)).ToArray();
	}

	static float MusicVolume()
	{
		// The music's volume as its AudioSource plays it, which may differ from the stored
		// soundtrack volume while fading.
		return AudioManager.instance.GetComponent<AudioSource>().volume;
	}

	[Fact]
	public void BootGoesToTheMenuWithoutASave()
	{
		using (Play play = new Play(SceneBuilder.Boot))
		{
			play.Do("wait 1.5");
			Assert.Equal("zB_Menu", Application.loadedLevelName);
			Assert.Equal(new[] { "NewGame", "Settings", "Credits" }, MenuButtons());
		}
		// the start's gesture script: a line with a bad number is reported, and the lines after it are played
		string script = Path.GetTempFileName(), prefs = Path.GetTempFileName();
		// "wait soon" has no number; "quit" ends the script.
		File.WriteAllLines(script, new[] { "wait soon", "wait 1.5", "quit" });
		// The environment variable points the saved progress at a temporary file while Main runs,
		// and it is cleared afterwards.
		System.Environment.SetEnvironmentVariable("PUZZLEHOUSE_PREFS", prefs);
		using (Play play = new Play(SceneBuilder.Boot))
		{
			// Main still returns 0 despite the bad line.
			Assert.Equal(0, Program.Main(new[] { script }));
			Assert.True(play.Printed("[quit]"));
		}
		System.Environment.SetEnvironmentVariable("PUZZLEHOUSE_PREFS", null);
		File.Delete(script);
		File.Delete(prefs);
	}

	[Fact]
	public void ASavedChapterIsResumedFromTheMenu()
	{
		string prefs = Path.GetTempFileName();
		// Level 3 is what makes the menu offer ResumeGame and RestartGame.
		File.WriteAllText(prefs, "i\tLastLoadedLevel\t3\n");
		using (Play play = new Play("zB_Menu", prefsFile: prefs))
		{
			play.Do("wait 1.5");
			Assert.Equal(new[] { "ResumeGame", "Settings", "Credits", "RestartGame" }, MenuButtons());
			play.Do("tap MenuItem_ResumeGame", "wait 1.5");
			Assert.Equal("Chapter 4", Application.loadedLevelName);
		}
		File.Delete(prefs);
	}

	[Fact]
	public void NewGameResetsTheChapterFadesOutAndAsksForChapterOne()
	{
		using (Play play = new Play("zB_Menu"))
		{
			// the fade-in waits half a second and fades for half a second
			play.Do("wait 1.1");
			Assert.True(GUIManager.fadeIn.done);
			// Past the one-second fade-in, with the music's volume taken as the baseline.
			play.Do("wait 0.4");
			float music = MusicVolume();
			play.Do("tap MenuItem_NewGame", "wait 0.4");
			Assert.True(SavedGame.Get("ResetChapter", false));
			Assert.True(MusicVolume() < music);
			// A full-width item with alpha above 0.5 is the fade-out overlay.
			Assert.Contains(GUI.Current, d => d.rect.width == Screen.width && d.color.a > 0.5f);
			play.Do("wait 1");
			Assert.True(play.Printed("[scene] Chapter 1"));
			// Chapter 1 opens with ten puzzles, all unsolved after the reset.
			Assert.Equal(10, Object.FindObjectsOfType<Puzzle>().Length);
			Assert.DoesNotContain(Object.FindObjectsOfType<Puzzle>(), puzzle => puzzle.Solved());
		}
	}

	[Fact]
	public void SettingsAreChangedSavedAndReadBack()
	{
		string prefs = Path.GetTempFileName();
		using (Play play = new Play("zB_Menu", prefsFile: prefs))
		{
			// The drag along the slider ends at a soundtrack volume of 0.8, which the AudioSource
			// follows.
			play.Do("wait 1.5", "tap MenuItem_Settings", "wait 1.5", "drag 120,24 180,24");
			Assert.Equal(0.8f, AudioManager.instance.soundtrackVolume, 2);
			Assert.Equal(0.8f, MusicVolume(), 2);
			play.Do("tap 105,37");
			Assert.False(AudioManager.instance.GetComponent<AudioSource>().isPlaying);
			play.Do("tap 105,77");
			// The second toggle is stored under "Sound Effects" as false.
			Assert.False(SavedGame.Get("Sound Effects", true));
			play.Do("tap Back", "wait 1.5");
			Assert.Equal(new[] { "NewGame", "Settings", "Credits" }, MenuButtons());
			// The second session below reads the same prefs file and finds 0.8 there.
			play.Do("quit");
		}
		using (Play play = new Play("zB_Menu", prefsFile: prefs))
		{
			play.Do("wait 0.1");
			Assert.Equal(0.8f, AudioManager.instance.soundtrackVolume, 2);
		}
		File.Delete(prefs);
	}

	[Fact]
	public void CreditsAreShownUntilBack()
	{
		using (Play play = new Play("zB_Menu"))
		{
			GameObject credits = Object.FindObjectOfType<Credits>().credits;
			play.Do("wait 1.5");
			Assert.False(credits.activeSelf);
			play.Do("tap MenuItem_Credits", "wait 1.5");
			Assert.True(credits.activeSelf);
			play.Do("tap Back", "wait 1.5");
			Assert.False(credits.activeSelf);
		}
	}

	[Fact]
	public void ATapBesideTheButtonsChangesNothing()
	{
		using (Play play = new Play("zB_Menu"))
		{
			play.Do("wait 1.5", "tap 790,900", "tap 190,1050", "tap 500,1290", "tap 1500,700", "wait 1.5");
			Assert.Equal("zB_Menu", Application.loadedLevelName);
			Assert.Equal(new[] { "NewGame", "Settings", "Credits" }, MenuButtons());
			// A stray tap must neither change scene nor start a reset.
			Assert.False(SavedGame.HasKey("ResetChapter"));
		}
	}

	[Fact]
	public void TitleLeadsThroughTheLoadingScreenToTheSavedChapter()
	{
		string prefs = Path.GetTempFileName();
		File.WriteAllText(prefs, "i\tLastLoadedLevel\t3\n");
		using (Play play = new Play("Title", prefsFile: prefs))
		{
			// A tap one second in leaves the title; the same tap 1.3 seconds in leads to the
			// transition.
			play.Do("tap 1025,1244", "wait 1");
			Assert.Equal("Title", Application.loadedLevelName);
			play.Do("wait 0.3", "tap 1025,1244", "wait 1");
			Assert.Equal("Chapter Transition", Application.loadedLevelName);
			play.Do("wait 1.6");
			int dots = GUI.Current.Count(d => d.text == "Loading dot");
			play.Do("wait 1");
			// One more loading dot is drawn after each further second.
			Assert.Equal(dots + 1, GUI.Current.Count(d => d.text == "Loading dot"));
			play.Do("wait 1");
			// Level 3 in the prefs file leads, via the transition, to "Chapter 4".
			Assert.Equal("Chapter 4", Application.loadedLevelName);
		}
		File.Delete(prefs);
	}
}
