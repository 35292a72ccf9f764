/*
 * Drives chapter 4 through Play sessions, each test launching the scene afresh, running gesture
 * scripts, then checking the camera controller's theta, the current camera view, puzzle flags, the
 * screens shown and the prefs file that Play points the game at. The helpers find the current
 * view, a puzzle by its type's name and the chapter, read a solved flag from the prefs file, and
 * chain room solves so the end-screen tests start from a finished chapter. Resume tests share one
 * prefs file between two Play sessions, the second booting from the start scene and resuming from
 * the menu.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 4: the camera views, its seven puzzles, the chapter's end, the pause screen, save and resume.
public class Chapter4Tests
{
	/// <summary>
	/// The five rooms that one double-tap inside solves; with the telescope and the elevator, which
	/// need their own steps, they make the chapter's seven puzzles.
	/// </summary>
	static readonly string[] rooms = { "LivingRoomPuzzle", "KitchenPuzzle", "LaboratoryPuzzle", "LibraryPuzzle", "AscendStairsPuzzle" };

	static string View()
	{
		// "Chapter_4 View" is the zoomed-out view the tests expect after a pinch.
		return CameraViewManager.instance.currentCameraView.name;
	}

	static Puzzle Puzzle(string type)
	{
		// Single throws when no puzzle or more than one has that type name, so a wrong name fails
		// the test instead of giving null.
		return Object.FindObjectsOfType<Puzzle>().Single(p => p.GetType().Name == type);
	}

	static Chapter Chapter()
	{
		return Object.FindObjectOfType<Chapter>();
	}

	static bool SavedSolved(Play play, string key)
	{
		// A solved room is saved as one tab-separated line, type "i", key
		// "Chapter_4_<key>_solved", value 1; the key keeps the caller's casing, so
		// ADoubleTapInARoomSolvesIt passes "laboratoryPuzzle" with a lower-case first letter.
		return File.ReadAllLines(play.prefs).Contains("i\tChapter_4_" + key + "_solved\t1");
	}

	// Into the room's view, a double-tap there, and back out.
	static void SolveRoom(Play play, string room)
	{
		play.Do("doubletap \"" + room + " View\"", "wait 2", "doubletap 1000,700", "pinch", "wait 2");
	}

	static void SolveAll(Play play)
	{
		play.Do("wait 1");
		foreach (string room in rooms)
			SolveRoom(play, room);
		// The telescope comes before the elevator, since the elevator is only solved once the
		// telescope is done, and the last wait lets the elevator finish so the end screen is
		// shown.
		play.Do("doubletap \"LookThroughTelescopePuzzle View\"", "wait 2", "pinch", "wait 2", "doubletap \"GoToElevatorPuzzle View\"", "wait 9");
	}

	[Fact]
	public void DragOrbitsAndEasesToAStop()
	{
		using (Play play = new Play("Chapter 4"))
		{
			play.Do("wait 1");
			float theta = Chapter().cameraController.theta;
			play.Do("drag 1000,700 1300,700");
			// Read straight after the drag, while the camera is still moving.
			float moving = Chapter().cameraController.theta;
			play.Do("wait 1");
			float stopped = Chapter().cameraController.theta;
			play.Do("wait 1");
			Assert.NotEqual(theta, moving);
			Assert.NotEqual(moving, stopped);
			// The second reading must differ from the first and a third, a second later, must
			// match it to two decimals: the orbit goes on after release, then settles.
			Assert.Equal(stopped, Chapter().cameraController.theta, 2);
		}
	}

	[Fact]
	public void DoubleTapZoomsInAndPinchZoomsOut()
	{
		using (Play play = new Play("Chapter 4"))
		{
			play.Do("wait 1", "doubletap \"KitchenPuzzle View\"", "wait 2");
			Assert.Equal("KitchenPuzzle View", View());
			play.Do("pinch", "wait 2");
			Assert.Equal("Chapter_4 View", View());
		}
	}

	[Fact]
	public void OnTheDesktopADoubleClickOnNothingZoomsOut()
	{
		using (Play play = new Play("Chapter 4", desktop: true))
		{
			play.Do("wait 1", "doubletap \"LibraryPuzzle View\"", "wait 2");
			Assert.Equal("LibraryPuzzle View", View());
			play.Do("doubletap 1000,700", "wait 2");
			Assert.Equal("Chapter_4 View", View());
			// The double-tap that solves a room on touch (ADoubleTapInARoomSolvesIt) only zooms
			// out on the desktop and leaves the room unsolved.
			Assert.False(Puzzle("LibraryPuzzle").Solved());
		}
	}

	[Fact]
	public void ADoubleTapInARoomSolvesIt()
	{
		using (Play play = new Play("Chapter 4"))
		{
			play.Do("wait 1", "doubletap \"LaboratoryPuzzle View\"", "wait 2");
			Assert.False(Puzzle("LaboratoryPuzzle").Solved());
			play.Do("doubletap 1000,700");
			Assert.True(Puzzle("LaboratoryPuzzle").Solved());
			// Only the room the double-tap was made in is solved.
			Assert.False(Puzzle("KitchenPuzzle").Solved());
			Assert.True(SavedSolved(play, "laboratoryPuzzle"));
		}
	}

	[Fact]
	public void TapsTooFarApartAreNoDoubleTap()
	{
		using (Play play = new Play("Chapter 4"))
		{
			// Taps 0.4 s apart count as two single taps, neither zooming in from the overview nor
			// solving inside the room.
			play.Do("wait 1", "tap \"LibraryPuzzle View\"", "wait 0.4", "tap \"LibraryPuzzle View\"", "wait 2");
			Assert.Equal("Chapter_4 View", View());
			play.Do("doubletap \"LibraryPuzzle View\"", "wait 2", "tap 1000,700", "wait 0.4", "tap 1000,700");
			Assert.False(Puzzle("LibraryPuzzle").Solved());
		}
	}

	[Fact]
	public void TheElevatorDescendsOnlyOnceTheTelescopeIsDone()
	{
		using (Play play = new Play("Chapter 4"))
		{
			Puzzle elevator = Puzzle("GoToElevatorPuzzle");
			play.Do("wait 1", "doubletap \"GoToElevatorPuzzle View\"", "wait 2");
			// Before the telescope is done, a double-tap in the elevator's view does not solve it.
			Assert.False(elevator.Solved());
			play.Do("pinch", "wait 2", "doubletap \"LookThroughTelescopePuzzle View\"", "wait 2");
			Assert.True(Puzzle("LookThroughTelescopePuzzle").Done());
			play.Do("pinch", "wait 2", "doubletap \"GoToElevatorPuzzle View\"", "wait 2");
			Assert.True(elevator.Solved());
			// Solved at once but not done until the descent ends, five seconds later.
			Assert.False(elevator.Done());
			play.Do("wait 5");
			Assert.True(elevator.Done());
			Assert.Equal(-8.69f, ((GoToElevatorPuzzle)elevator).elevator.transform.localPosition.z, 3);
		}
	}

	[Fact]
	public void TheEndLeadsThroughTheQuestionsToTheCreditsAndTheMenu()
	{
		using (Play play = new Play("Chapter 4"))
		{
			SolveAll(play);
			Assert.True(play.OnScreen("EndScreen"));
			// The saved level is cleared at the end; a saved LastLoadedLevel is what makes the
			// menu offer ResumeGame in MenuTests.
			Assert.False(SavedGame.HasKey("LastLoadedLevel"));
			play.Do("tap 1848,127", "wait 1.5");
			Assert.True(play.OnScreen("LovedTheGame"));
			play.Do("tap 882,1192", "wait 1.5");
			Assert.True(play.OnScreen("RateTheGame"));
			// The tap after "LovedTheGame" leads to "RateTheGame"; the next one prints the OpenURL
			// line and moves on to the credits.
			play.Do("tap 637,1038", "wait 1.5");
			Assert.True(play.Printed("[OpenURL] market://details?id=com.MiteRex.PuzzleHouse"));
			Assert.True(play.OnScreen("Credits"));
			// from the end screens only the forward arrow is drawn: a tap where the back arrow would be does nothing
			play.Do("tap 200,127", "wait 1.5");
			Assert.True(play.OnScreen("Credits"));
			play.Do("tap 1848,127", "wait 1.5");
			Assert.Equal("zB_Menu", Application.loadedLevelName);
		}
	}

	[Fact]
	public void NoToTheQuestionGoesStraightToTheCredits()
	{
		using (Play play = new Play("Chapter 4"))
		{
			SolveAll(play);
			// A tap at a different point on "LovedTheGame" skips the rating screen and opens no
			// URL.
			play.Do("tap 1848,127", "wait 1.5", "tap 1195,1192", "wait 1.5");
			Assert.True(play.OnScreen("Credits"));
			Assert.False(play.Printed("[OpenURL]"));
		}
	}

	[Fact]
	public void PauseSavesResumesAndShowsTheCredits()
	{
		using (Play play = new Play("Chapter 4"))
		{
			play.Do("wait 1", "drag 1000,700 1200,700", "wait 2", "tap 1988,60", "wait 1.5");
			Assert.True(play.OnScreen("PauseScreenIndieRes"));
			// The pause saves the camera's theta as an "f" line; it is parsed with the invariant
			// culture so the check does not hang on the machine's decimal separator.
			string saved = File.ReadAllLines(play.prefs).Single(l => l.StartsWith("f\tCurrentCameraTargetTheta\t")).Split('\t')[2];
			Assert.Equal(Chapter().cameraController.theta, float.Parse(saved, System.Globalization.CultureInfo.InvariantCulture), 3);
			play.Do("tap 1023,1142", "wait 1.5");
			Assert.True(play.OnScreen("Credits"));
			// from the pause screen only the back arrow is drawn: a tap where the forward arrow would be does nothing
			play.Do("tap 1848,127", "wait 1.5");
			// Unlike from the end screens, where the forward arrow loads the menu scene, here the
			// chapter scene stays loaded.
			Assert.Equal("Chapter 4", Application.loadedLevelName);
			Assert.True(play.OnScreen("Credits"));
			play.Do("tap 200,127", "wait 1.5");
			Assert.True(play.OnScreen("PauseScreenIndieRes"));
			// This tap closes the pause screen, and the double-tap after it proves that gestures
			// reach the chapter again.
			play.Do("tap 1022,668", "wait 1.5");
			Assert.False(play.OnScreen("PauseScreenIndieRes"));
			play.Do("doubletap \"KitchenPuzzle View\"", "wait 2");
			Assert.Equal("KitchenPuzzle View", View());
		}
	}

	[Fact]
	public void RestartFromPauseResetsAndGoesBackToChapterOne()
	{
		using (Play play = new Play("Chapter 4"))
		{
			play.Do("wait 1", "tap 1988,60", "wait 1.5", "tap 1023,1013", "wait 1.5");
			Assert.Equal("Chapter Transition", Application.loadedLevelName);
			Assert.True(SavedGame.Get("ResetChapter", false));
			// LastLoadedLevel counts from 0: 3 resumes "Chapter 4" in MenuTests, and 0 here leads
			// on to "Chapter 1".
			Assert.Equal(0, SavedGame.Get("LastLoadedLevel", -1));
			play.Do("wait 4");
			Assert.Equal("Chapter 1", Application.loadedLevelName);
		}
	}

	[Fact]
	public void SolvedRoomsAndTheViewAreKeptAfterQuitAndResume()
	{
		// Play deletes only prefs files it made itself, so this shared file outlives the first
		// session and is deleted by the test.
		string prefs = Path.GetTempFileName();
		float theta;
		using (Play play = new Play("Chapter 4", prefsFile: prefs))
		{
			play.Do("wait 1");
			SolveRoom(play, "LivingRoomPuzzle");
			// The kitchen is solved but not left, so its view is the one saved; the drag changes
			// theta before the pause.
			play.Do("doubletap \"KitchenPuzzle View\"", "wait 2", "doubletap 1000,700", "drag 1000,700 1100,700", "wait 2");
			theta = Chapter().cameraController.theta;
			play.Do("tap 1988,60", "wait 1.5", "tap 1023,1268");
			Assert.True(StandIn.quitting);
		}
		using (Play play = new Play(SceneBuilder.Boot, prefsFile: prefs))
		{
			play.Do("wait 1.5", "tap MenuItem_ResumeGame", "wait 1.5");
			Assert.Equal("Chapter 4", Application.loadedLevelName);
			Assert.True(Puzzle("LivingRoomPuzzle").Solved());
			Assert.True(Puzzle("KitchenPuzzle").Solved());
			Assert.False(Puzzle("LaboratoryPuzzle").Solved());
			Assert.Equal("KitchenPuzzle View", View());
			// Theta is compared to one decimal only.
			Assert.Equal(theta, Chapter().cameraController.theta, 1);
		}
		File.Delete(prefs);
	}

	[Fact]
	public void DebugButtonsStartAChapter()
	{
		// These flags are static and outlive the Play session, so finally puts them back for the
		// tests that follow.
		Constants.showDebugButtons = true;
		try
		{
			using (Play play = new Play("Chapter 4"))
			{
				play.Do("wait 1", "key LeftControl", "tap Open");
				Assert.True(play.OnScreen("Start Chapter 1"));
				play.Do("tap Close");
				Assert.False(play.OnScreen("Close") || play.OnScreen("Start Chapter 1"));
				// A tenth of a second is enough for the chapter 2 scene to load and for its reset
				// to be printed.
				play.Do("key LeftControl", "tap Open", "tap \"Start Chapter 2\"", "wait 0.1");
				Assert.Equal("Chapter 2", Application.loadedLevelName);
				Assert.True(play.Printed("Resetting Chapter_2"));
			}
		}
		finally
		{
			Constants.showDebugButtons = false;
		}
	}

	[Fact]
	public void FrameRateIsShownAndSCapturesTheScreen()
	{
		Constants.showFramesPerSecond = true;
		Constants.enableScreenCaptureScript = true;
		string data = Application.dataPath;
		// A fresh random folder under the temp path makes the "../ScreenCapture" folder beside
		// dataPath start empty, so Single counts only this capture; finally puts back the old
		// path.
		Application.dataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Data");
		try
		{
			using (Play play = new Play("Chapter 4"))
			{
				play.Do("wait 1");
				Assert.Contains(GUI.Current, d => d.text == "FPS: 30");
				play.Do("key S");
				string[] pictures = Directory.GetFiles(Path.Combine(Application.dataPath, "../ScreenCapture"), "*.png");
				Assert.Single(pictures);
			}
		}
		finally
		{
			Constants.showFramesPerSecond = false;
			Constants.enableScreenCaptureScript = false;
			Application.dataPath = data;
		}
	}
}
