/*
 * Plays the second half of Chapter 1 through scripted touch commands and checks each puzzle's
 * outcome. Every test first runs Chapter1Tests.EyePlaced to finish the first half. It then feeds
 * in, in order, the step arrays panel, engine, controller and journal for every puzzle before the
 * one under test. To try a wrong or early move, a test splits an array with Take and Skip, inserts
 * the move, asserts the puzzle is still unsolved, and then plays the rest. The last test saves
 * progress to a temporary prefs file, then boots a new Play from that file to check what a resumed
 * game keeps.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 1, second half: the panel's latches, the engine crank, the controller, the journal, the end, and saved progress.
public class Chapter1EndTests
{
	// The rocker switch, then both latches at once, two fingers pulling them to their ends.
	static readonly string[] panel =
	{
		"doubletap \"FanPanelLeftAccessPuzzle View\"", "wait 2", "doubletap rockerSwitchCameraView", "wait 2", "tap rockerSwitch", "wait 1",
		"drag2 latch1 1600,561 latch2 1380,561", "wait 4", "pinch", "wait 2",
	};

	// The crank taken beside the panel, dropped in its socket and turned three times.
	static readonly string[] engine =
	{
		"tap EngineCrank", "wait 3", "pinch", "wait 2", "doubletap \"EngineAccessPuzzle View\"", "wait 2",
		"drag EngineCrank \"EngineCrank Correct Location\"", "wait 3", "circle EngineCrank 370", "wait 3", "circle EngineCrank 740", "wait 12",
	};

	// The three rings turned back to 0 (from 60°, 150° and 250°), then the controller taken.
	static readonly string[] controller =
	{
		"circle rings0 -72", "wait 2", "circle rings1 -160", "wait 2", "circle rings2 128", "wait 4",
		"doubletap \"ControllerPuzzle View\"", "wait 2", "tap controller", "wait 3", "pinch", "wait 2",
	};

	// The layers slid by +2, -2, +1 and +1 hundredths, then the journal taken (its callout closed).
	static readonly string[] journal =
	{
		"doubletap \"JournalPuzzle View\"", "wait 3", "drag \"layerParent 0\" 693,374", "wait 2", "drag \"layerParent 1\" 782,495", "wait 2",
		"drag \"layerParent 2\" 751,665", "wait 2", "drag \"layerParent 3\" 799,807", "wait 2", "tap journal", "wait 3", "tap \"x, red\"", "wait 1",
	};

	/// <summary>
	/// These are horizontal swipes along the row y = 768. forward goes from right to left and back
	/// from left to right; the journal tests use them to turn pages.
	/// </summary>
	const string forward = "drag 1600,768 400,768", back = "drag 400,768 1600,768";

	/// <summary>
	/// Delegates to the shared helper, which returns the first scene object of type T found by
	/// Object.FindObjectOfType.
	/// </summary>
	static T Puzzle<T>() where T : Puzzle
	{
		return Chapter1Tests.Puzzle<T>();
	}

	/// <summary>
	/// Plays the first half through EyePlaced, then each given array in turn. Passing no arrays
	/// starts right after the eye is placed. It returns the same Play so the caller's using block
	/// disposes it.
	/// </summary>
	static Play Played(Play play, params string[][] parts)
	{
		Chapter1Tests.EyePlaced(play);
		foreach (string[] part in parts)
			play.Do(part);
		return play;
	}

	[Fact]
	public void BothLatchesDraggedTogetherOpenThePanelOneAloneSpringsBack()
	{
		using (Play play = Played(new Play("Chapter 1")))
		{
			// Take(6) stops after the rocker switch tap and before the two-finger drag2, so latch1
			// is dragged alone here.
			play.Do(panel.Take(6).ToArray()).Do("drag latch1 1600,561", "wait 3");
			// Precision 5 means x must round to -0.0001 at five decimals, which is where a lone
			// latch ends up.
			Assert.Equal(-0.0001f, GameObject.Find("latch1").transform.localPosition.x, 5);
			Assert.False(Puzzle<FanPanelLeftAccessPuzzle>().Solved());
			// Skip(6) replays the drag of both latches together, then the pinch.
			play.Do(panel.Skip(6).ToArray());
			Assert.True(Puzzle<FanPanelLeftAccessPuzzle>().Done());
		}
	}

	[Fact]
	public void TheCrankTurnedThreeTimesStartsTheEngineOneTurnDoesNotAndTheCrankWaitsForThePanel()
	{
		using (Play play = Played(new Play("Chapter 1")))
		{
			// Take(2) only opens the panel's view, so the crank is tapped while the panel is still
			// shut.
			play.Do(panel.Take(2).ToArray()).Do("tap EngineCrank", "wait 3");
			// The crank was not taken, so it appears nowhere on screen.
			Assert.False(play.OnScreen("EngineCrank"));
			// Take(10) ends after the first circle of 370, about one turn of 360. The 740 in
			// Skip(10) brings the total to 1110, about three turns.
			play.Do(panel.Skip(2).ToArray()).Do(engine.Take(10).ToArray());
			Assert.False(Puzzle<EngineAccessPuzzle>().Solved());
			play.Do(engine.Skip(10).ToArray());
			Assert.True(Puzzle<EngineAccessPuzzle>().Done());
			// Solving the engine moves the camera on to the controller puzzle's view.
			Assert.Equal("ControllerPuzzle View", CameraViewManager.instance.currentCameraView.name);
		}
	}

	[Fact]
	public void TheRingsTurnedToZeroSolveTheControllerWhichOpensAndClosesFromItsSlotEvenWhenItIsTakenFirst()
	{
		using (Play play = Played(new Play("Chapter 1"), panel, engine))
		{
			// The controller is tapped before the rings are set. Take(4) then turns only rings0
			// and rings1, leaving rings2 wrong.
			play.Do("tap controller", "wait 3").Do(controller.Take(4).ToArray());
			Assert.False(Puzzle<ControllerPuzzle>().Solved());
			// Skip(4).Take(2) turns rings2 and waits. The view and take steps are not needed
			// because the controller was already tapped.
			play.Do(controller.Skip(4).Take(2).ToArray());
			Assert.True(Puzzle<ControllerPuzzle>().Done());
			// Tapping the small controller icon opens its close-up. Closing the close-up must
			// leave the icon in place.
			play.Do("tap Controller_small", "wait 2");
			Assert.True(play.OnScreen("VelveRio_wLines"));
			play.Do("tap \"x, red\"", "wait 2");
			Assert.False(play.OnScreen("VelveRio_wLines"));
			Assert.True(play.OnScreen("Controller_small"));
		}
	}

	[Fact]
	public void TheLayersSlidAsTheCodeWantsFreeTheJournalAWrongSlideDoesNot()
	{
		using (Play play = Played(new Play("Chapter 1"), panel, engine, controller))
		{
			// Take(8) slides layers 0 to 2 correctly. Layer 3 is then dragged to y 780 instead of
			// 807, so the journal must stay locked and must not reach the inventory.
			play.Do(journal.Take(8).ToArray()).Do("drag \"layerParent 3\" 799,780", "wait 2", "tap journal", "wait 3");
			Assert.False(Puzzle<JournalPuzzle>().Solved());
			Assert.False(play.OnScreen("Journal4_small"));
			// Skip(8) redoes the layer 3 drag to 799,807, takes the journal and closes its
			// callout.
			play.Do(journal.Skip(8).ToArray());
			Assert.True(Puzzle<JournalPuzzle>().Done());
			Assert.True(play.OnScreen("Journal4_small"));
		}
	}

	[Fact]
	public void TheJournalPagesUpToTheAllowedPageAndClosingItThereEndsTheChapterAndChapter2Begins()
	{
		using (Play play = Played(new Play("Chapter 1"), panel, engine, controller, journal))
		{
			// After two forward swipes and one back, Page1 shows and no close button is on screen.
			play.Do("tap Journal4_small", "wait 2", forward, "wait 1", forward, "wait 1", back, "wait 1");
			Assert.True(play.OnScreen("Page1"));
			Assert.False(play.OnScreen("x, red"));
			// A tap elsewhere at this point must not close the journal.
			play.Do("tap 1840,150", "wait 2");
			Assert.Equal(Journal.JournalState.Open, Journal.journalState);
			// Five forward swipes from Page1 end on Page4, so paging stops there. Only there does
			// the close button end the chapter.
			play.Do(forward, "wait 1", forward, "wait 1", forward, "wait 1", forward, "wait 1", forward, "wait 1");
			Assert.True(play.OnScreen("Page4"));
			play.Do("tap \"x, red\"", "wait 2");
			Assert.True(Puzzle<EndingPuzzle>().Solved());
			// The clock is read before the 25-second wait, to show that TimeHelper.time keeps
			// rising across the scene change.
			float clock = TimeHelper.time;
			play.Do("wait 25");
			// the game's clock goes on into the next chapter
			Assert.True(TimeHelper.time > clock);
			Assert.True(play.Printed("[scene] Chapter Transition"));
			Assert.Equal("Chapter 2", Application.loadedLevelName);
			Assert.Equal(1, SavedGame.Get("LastLoadedLevel", 0));
			// The newly loaded Chapter 2 scene holds 22 unsolved puzzles.
			Assert.Equal(22, Object.FindObjectsOfType<Puzzle>().Count(puzzle => !puzzle.Solved()));
		}
	}

	[Fact]
	public void TheOpenJournalItsPageTheControllerAndTheSolvedPuzzlesAreKeptAfterQuitAndResume()
	{
		// Both Plays share this temporary prefs file. The first Play quits using the same taps as
		// the first-half resume test, and the second boots from the file.
		string prefs = Path.GetTempFileName();
		using (Play play = Played(new Play("Chapter 1", prefsFile: prefs), panel, engine, controller, journal))
			play.Do("tap Journal4_small", "wait 2", forward, "wait 1", forward, "wait 1", "tap 1988,60", "wait 1.5", "tap 1023,1268");
		// Starts from the boot scene with the same prefs, then resumes through the menu item.
		using (Play play = new Play(SceneBuilder.Boot, prefsFile: prefs))
		{
			play.Do("wait 1.5", "tap MenuItem_ResumeGame", "wait 5");
			Assert.True(play.OnScreen("Page2"));
			Assert.True(play.OnScreen("Controller_small"));
			Assert.True(Puzzle<JournalPuzzle>().Done());
			Assert.True(Puzzle<FanPanelLeftAccessPuzzle>().Done() && Puzzle<EngineAccessPuzzle>().Done() && Puzzle<ControllerPuzzle>().Done());
			Assert.False(Puzzle<EndingPuzzle>().Solved());
		}
		File.Delete(prefs);
	}
}
