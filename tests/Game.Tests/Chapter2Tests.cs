/*
 * Tests for the puzzles at the obelisk's base in Chapter 2. Each test opens a fresh Play session
 * on the scene and replays scripts of touch and wait steps. Many tests stop partway through a
 * script with Take, assert the puzzle is not yet solved, then play the rest with Skip. The scripts
 * build on one another, because a later one uses items taken in an earlier one. For example,
 * leftPillar drops the DialKnob that ruzzle picked up, and levitatingCubes inserts the key that
 * pyramid took. Chapter2TopTests replays these same arrays, so changing a step or a wait here also
 * changes its full playthrough.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 2, the obelisk's base: its puzzles, each played in its view from the obelisk's distant orbit.
public class Chapter2Tests
{
	/// <summary>
	/// Every test here starts with this, and so does Chapter2TopTests' full playthrough. It opens
	/// the obelisk's distant orbit, which is where each puzzle view gets its double-tap.
	/// </summary>
	internal static readonly string[] toObelisk = { "wait 2", "doubletap \"Obelisk Distant Orbit\"", "wait 3" };

	// The intercom's cells traced; the dial's knob taken from the intercom.
	internal static readonly string[] ruzzle =
	{
		"doubletap \"RuzzlePuzzle View\"", "wait 3", "tap Intercom/IntercomButton", "wait 5",
		"drag 1071,327 1040,327 1008,327 1008,358 977,358 977,389 977,421 1008,421 1040,421 1040,389", "wait 8", "tap DialKnob", "wait 3", "pinch", "wait 3",
	};

	// The latch to both ends, the knob dropped on the dial, the dial cranked about two and a half turns; the gem behind the iris taken.
	internal static readonly string[] leftPillar =
	{
		"doubletap \"LeftPillarLeftPanel View\"", "wait 3", "drag DialDoor_Frame/DialDoor_Latch 600,700", "wait 2",
		"drag DialDoor_Frame/DialDoor_Latch 1500,700", "wait 3", "drag DialKnob \"DialKnob Correct Location\"", "wait 3",
		"circle Dial 1000 DialKnob", "wait 5", "tap Gem", "wait 3", "pinch", "wait 3",
	};

	// The slider back, then up; the purple gem dropped in its holder.
	internal static readonly string[] rightPillar =
	{
		"doubletap \"RightPillarLeftPanel View\"", "wait 3", "drag \"RSP - Left Panel/Slider\" 500,700", "wait 2",
		"drag \"RSP - Left Panel/Slider\" 500,200", "wait 3", "drag Gem_Purple \"Gem Correct Location\"", "wait 15",
	};

	// The six pyramid buttons; the levitating cubes' key taken from behind the pyramid's door.
	internal static readonly string[] pyramid =
	{
		"doubletap \"ButtonPyramidPuzzle View\"", "wait 3", "tap Pyramid_Puzzle_Door/Button_000", "wait 1", "tap Pyramid_Puzzle_Door/Button_001", "wait 1",
		"tap Pyramid_Puzzle_Door/Button_002", "wait 1", "tap RotoscopePuzzle1/Button_003", "wait 1", "tap RotoscopePuzzle1/Button_004", "wait 1",
		"tap RotoscopePuzzle1/Button_005", "wait 6", "tap LevCubes_Key", "wait 3", "pinch", "wait 3",
	};

	// The key in and turned; the three latches down, left and right; each cube spun until its face looks out of its door.
	internal static readonly string[] levitatingCubes =
	{
		"doubletap \"LevitatingCubesPuzzle View\"", "wait 3", "drag LevCubesKey \"LevCubes_Key Correct Location\"", "wait 3",
		"circle LevCubes_KeyHole 140 LevCubes_Key", "wait 3", "drag LevCubes_Panel/LevCube_Slider_000 900,1400", "wait 4",
		"drag LevCubes_Panel/LevCube_Slider_001 100,700", "wait 4", "drag LevCubes_Panel/LevCube_Slider_002 1900,700", "wait 4",
		"drag LevCube_000 1480,839", "wait 3", "drag LevCube_001 802,1170", "wait 3", "drag LevCube_001 355,838", "wait 3",
		"drag LevCube_002 1024,1170", "wait 3", "drag LevCube_002 578,836", "wait 8",
	};

	// The blue gem taken from the vacuum tube, the gem door turned twice, the gem dropped.
	internal static readonly string[] pneumatic =
	{
		"tap 814,1030", "wait 3", "pinch", "wait 3", "doubletap \"PneumaticPuzzle View\"", "wait 3", "drag Gem_Door 322,374", "wait 3",
		"drag Gem_Door 322,374", "wait 3", "drag Gem_Blue \"Gem_Holder/Gem Correct Location\"", "wait 15",
	};

	/// <summary>
	/// FindObjectOfType returns the first loaded object of type T, or null if there is none. A
	/// puzzle missing from the scene therefore makes the assertion throw rather than simply fail.
	/// </summary>
	static T Puzzle<T>() where T : Puzzle
	{
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void TheIntercomsCellsTracedInTheCodesOrderSolveTheRuzzleAWrongTraceDoesNot()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// Take(4) plays only the view and the intercom button, with their waits. The four-cell
			// trace that follows starts on the code's first cell but leaves its path after the
			// second cell.
			play.Do(toObelisk).Do(ruzzle.Take(4).ToArray()).Do("drag 1071,327 1040,327 1040,358 1008,358", "wait 2");
			Assert.False(Puzzle<RuzzlePuzzle>().Solved());
			// Skip(4).Take(2) plays the correct ten-cell trace and its 8-second wait. This shows
			// that a wrong trace does not stop a later correct one from solving the puzzle.
			play.Do(ruzzle.Skip(4).Take(2).ToArray());
			Assert.True(Puzzle<RuzzlePuzzle>().Done());
		}
	}

	[Fact]
	public void EachOfThePyramidsSixButtonsTappedOnceInAnyOrderSolvesIt()
	{
		using (Play play = new Play("Chapter 2"))
		{
			play.Do(toObelisk).Do("doubletap \"ButtonPyramidPuzzle View\"", "wait 3");
			string[] buttons = { "Pyramid_Puzzle_Door/Button_000", "Pyramid_Puzzle_Door/Button_001", "Pyramid_Puzzle_Door/Button_002",
				"RotoscopePuzzle1/Button_003", "RotoscopePuzzle1/Button_004", "RotoscopePuzzle1/Button_005" };
			// Indices 5, 1, 4, 2 and 3 tap five of the six buttons in scrambled order. Index 0 is
			// held back, so the puzzle must still be unsolved after these taps.
			play.Do(new[] { 5, 1, 4, 2, 3 }.SelectMany(i => new[] { "tap " + buttons[i], "wait 1" }).ToArray());
			Assert.False(Puzzle<ButtonPyramidPuzzle>().Solved());
			play.Do("tap " + buttons[0], "wait 3");
			Assert.True(Puzzle<ButtonPyramidPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheLatchToBothEndsTheKnobOnTheDialAndTwoAndAHalfTurnsOpenTheLeftPillarsIris()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// Take(8) covers the view, both latch drags and the knob drop, each with its wait, and
			// stops before the crank. One turn of 360° does not open the iris.
			play.Do(toObelisk).Do(ruzzle).Do(leftPillar.Take(8).ToArray()).Do("circle Dial 360 DialKnob", "wait 3");
			Assert.False(Puzzle<LeftPillarLeftPanel>().Solved());
			// 360° plus 640° makes 1000°, the same as leftPillar's single crank. The dial's
			// turning therefore adds up across separate gestures.
			play.Do("circle Dial 640 DialKnob", "wait 3");
			Assert.True(Puzzle<LeftPillarLeftPanel>().Solved());
		}
	}

	[Fact]
	public void TheSliderBackAndUpAndThePurpleGemSolveTheRightPillarAndItsBackPanelsButtonTheBackPanel()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// The whole chain is replayed because each pillar script needs what the scripts before
			// it have done or taken.
			play.Do(toObelisk).Do(ruzzle).Do(leftPillar).Do(rightPillar);
			Assert.True(Puzzle<RightPillarLeftPanel>().Solved());
			Assert.False(Puzzle<BackPanelPuzzle>().Solved());
			// The back panel stays unsolved after the right pillar is solved. Its button is only
			// tapped after a 20-second wait.
			play.Do("wait 20", "tap \"Back of Left Panel/Button\"", "wait 4");
			Assert.True(Puzzle<BackPanelPuzzle>().Solved());
		}
	}

	[Fact]
	public void EachRotoscopePieceTappedBackToItsSideSolvesItOneTappedTwiceDoesNot()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// Piece 2 is tapped twice, which undoes its first tap, so the puzzle is still
			// unsolved. The third tap below leaves it tapped an odd number of times, and that
			// solves it.
			play.Do(toObelisk).Do("doubletap \"RotoscopePuzzle View\"", "wait 3", "tap \"Pieces 0\"", "tap \"Pieces 1\"", "tap \"Pieces 2\"",
				"tap \"Pieces 2\"", "tap \"Pieces 3\"", "wait 1");
			Assert.False(Puzzle<RotoscopePuzzle>().Solved());
			play.Do("tap \"Pieces 2\"", "wait 1");
			Assert.True(Puzzle<RotoscopePuzzle>().Solved());
		}
	}

	[Fact]
	public void TheDialTo1CWThen4CCW7CWAnd10CCWSolvesTheCombinationAWrongNumberStartsItOver()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// Only the first number is dialled here: 44, clockwise by the test's naming. The first
			// progress light should turn green.
			play.Do(toObelisk).Do("doubletap \"ObeliskCombinationPuzzle View\"", "wait 3", "circle ComboLock_Dial 44", "wait 2");
			Renderer firstLight = GameObject.Find("Progress_Light_Holder").transform.GetChild(0).renderer;
			Assert.Equal(Color.green, firstLight.material.color);
			// Dialling -250 where -284 is expected turns the same light red.
			play.Do("circle ComboLock_Dial -250", "wait 2");
			Assert.Equal(Color.red, firstLight.material.color);
		}
		// A new session gives the second half a lock untouched by the wrong number above.
		using (Play play = new Play("Chapter 2"))
		{
			// Three of the four numbers are dialled, 44, -284 and 90, with signs alternating as
			// the test's name says. The last one, -282, is left for after the assertion.
			play.Do(toObelisk).Do("doubletap \"ObeliskCombinationPuzzle View\"", "wait 3", "circle ComboLock_Dial 44", "wait 2",
				"circle ComboLock_Dial -284", "wait 2", "circle ComboLock_Dial 90", "wait 2");
			Assert.False(Puzzle<ObeliskCombinationPuzzle>().Solved());
			play.Do("circle ComboLock_Dial -282", "wait 2");
			Assert.True(Puzzle<ObeliskCombinationPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheKeyTurnedTheLatchesOpenedAndEachCubeSpunToItsFaceSolveTheLevitatingCubes()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// Take(18) stops after LevCube_001's two drags. LevCube_002 is left unspun, so the
			// puzzle is not solved.
			play.Do(toObelisk).Do(pyramid).Do(levitatingCubes.Take(18).ToArray());
			Assert.False(Puzzle<LevitatingCubesPuzzle>().Solved());
			play.Do(levitatingCubes.Skip(18).ToArray());
			Assert.True(Puzzle<LevitatingCubesPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheBlueGemDropsOnlyWithTheGemDoorTurnedAndSolvesThePneumaticThenTheRockRingsButtonRingAndPiece()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// Take(2) opens only the cubes' view. Tapping the vacuum tube's point (814,1030) while
			// the cubes are unsolved should not bring out the blue gem.
			play.Do(toObelisk).Do(pyramid).Do(levitatingCubes.Take(2).ToArray()).Do("tap 814,1030", "wait 3");
			Assert.False(play.OnScreen("Gem_Blue"));
			// Take(6) takes the gem and opens the pneumatic view but leaves the gem door unturned.
			// The gem dropped at this point should not solve the puzzle.
			play.Do(levitatingCubes.Skip(2).ToArray()).Do(pneumatic.Take(6).ToArray()).Do("drag Gem_Blue \"Gem_Holder/Gem Correct Location\"", "wait 3");
			Assert.False(Puzzle<PneumaticPuzzle>().Solved());
			play.Do(pneumatic.Skip(6).ToArray());
			Assert.True(Puzzle<PneumaticPuzzle>().Solved());
			play.Do("doubletap \"Obelisk Distant Orbit\"", "wait 3", "doubletap \"RockRingPanelPuzzle View\"", "wait 3",
				"tap PowerButton_Flap/PowerButton", "wait 15", "circle RockRing -165 RockRing/Moveable_Piece", "wait 3");
			Assert.False(Puzzle<RockRingPanelPuzzle>().Solved());
			play.Do("drag RockRing/Moveable_Piece 1100,1400", "wait 8");
			Assert.True(Puzzle<RockRingPanelPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheSolvedPuzzlesAndTheObelisksTurnedWindowAreKeptAfterQuitAndResume()
	{
		// A temporary file isolates the saved prefs from other runs, and it is deleted once both
		// sessions are done.
		string prefs = Path.GetTempFileName();
		using (Play play = new Play("Chapter 2", prefsFile: prefs))
		{
			play.Do(toObelisk).Do(pyramid).Do("doubletap \"ObeliskCombinationPuzzle View\"", "wait 3", "circle ComboLock_Dial 44", "wait 2",
				"circle ComboLock_Dial -284", "wait 2", "circle ComboLock_Dial 90", "wait 2", "circle ComboLock_Dial -282", "wait 25",
				"swipe Ruzzle2Puzzle left", "wait 2");
			Assert.NotNull(GameObject.Find("RoverCamPuzzle"));
			// These taps end the game, as the test's name describes, so the second session can
			// resume from the same prefs file.
			play.Do("tap 1988,60", "wait 1.5", "tap 1023,1268");
		}
		// The second session boots the boot scene instead of Chapter 2, so it is the resume that
		// must load the chapter.
		using (Play play = new Play(SceneBuilder.Boot, prefsFile: prefs))
		{
			play.Do("wait 1.5", "tap MenuItem_ResumeGame", "wait 5");
			Assert.Equal("Chapter 2", Application.loadedLevelName);
			Assert.True(Puzzle<ButtonPyramidPuzzle>().Done() && Puzzle<ObeliskCombinationPuzzle>().Done());
			// The ruzzle was never played, so it should still be unsolved after resuming.
			Assert.False(Puzzle<RuzzlePuzzle>().Solved());
			Assert.NotNull(GameObject.Find("RoverCamPuzzle"));
			// Ruzzle2Puzzle is absent and RoverCamPuzzle is present, which shows the turned window
			// was restored and not reset.
			Assert.Null(GameObject.Find("Ruzzle2Puzzle"));
		}
		File.Delete(prefs);
	}
}
