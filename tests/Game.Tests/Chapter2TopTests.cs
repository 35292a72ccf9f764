using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 2, the obelisk's top: played once the nuclear keys have raised it.
public class Chapter2TopTests
{
	// The obelisk raised by the base's and panels' puzzles, as Chapter2PanelTests plays them.
	internal static Play TopRaised(Play play)
	{
		// This plays Chapter2PanelTests.obeliskRaised first, then the seven panels.
		return PanelsSolved(play.Do(Chapter2PanelTests.obeliskRaised));
	}

	// The obelisk's seven panels, once it has risen.
	static Play PanelsSolved(Play play)
	{
		play.Do(Chapter2PanelTests.fourKey).Do(Chapter2PanelTests.ruzzleHack).Do(Chapter2PanelTests.octagon)
			.Do(Chapter2PanelTests.EightButtons(1, 2, 3, 4, 5, 6, 7, 8)).Do(Chapter2PanelTests.roverKey).Do(Chapter2PanelTests.personKey)
			.Do(Chapter2PanelTests.roverCamButtons).Do(Chapter2PanelTests.roverCamDials).Do(Chapter2PanelTests.nuclearKeys);
		// After the nuclear keys, the person key and then the rover key are turned. The wait of 20
		// comes before zooming out.
		return play.Do("circle PersonKey 100", "wait 3", "doubletap RoverKey", "wait 3", "circle RoverKey 100", "wait 20", "pinch", "wait 3");
	}

	// The opening slider to its end, the button, then the slats: left row 3 out, left row 4 across, left row 3 across, left row 4 out,
	// left row 2 across, left row 4 across, right row 5 out, right row 2 out.
	internal static readonly string[] slats =
	{
		"doubletap \"TopSlatsPuzzle View\"", "wait 3", "drag OpeningSlider 200,374", "wait 3", "tap SlatsPuzzle_OpenButton", "wait 8",
		"drag 437,430 237,430", "wait 3", "drag 454,547 654,547", "wait 3", "drag 437,430 637,430", "wait 3", "drag 454,547 254,547", "wait 3",
		"drag 419,306 619,306", "wait 3", "drag 454,547 654,547", "wait 3", "drag 692,657 892,657", "wait 3", "drag 661,306 861,306", "wait 5",
	};

	// The ring taken from under the slats and dropped in the iris; the three rings turned to 0; the top gear cranked five turns; the
	// rings, turned over, to 0 again; the bottom gear cranked.
	internal static readonly string[] iris =
	{
		"wait 10", "tap RingPuzzle_001", "wait 3", "pinch", "wait 3", "doubletap \"TopIrisPuzzle View\"", "wait 3",
		"drag IrisRing \"RingPuzzle_001 Correct Location\"", "wait 4", "circle RingPuzzle_001 -77 316,339", "wait 2", "circle RingPuzzle_002 -165",
		"wait 2", "circle RingPuzzle_003 -107", "wait 3", "circle Gear_Top 1850 Gear_Top/GearCrank", "wait 8", "circle RingPuzzle_001 110 425,333",
		"wait 2", "circle RingPuzzle_002 60 447,374", "wait 2", "circle RingPuzzle_003 160 498,414", "wait 6",
		"circle Gear_Bottom 1850 Gear_Bottom/GearCrank", "wait 8",
	};

	// The crank taken from the iris's bottom gear, dropped on the gyroscope's gear and turned five times.
	internal static readonly string[] gyroscopeCrank =
	{
		"wait 5", "tap Gear_Bottom/GearCrank", "wait 3", "pinch", "wait 3", "doubletap \"TopGyroscopePuzzle View\"", "wait 3",
		"drag GearCrank \"Gear/GearCrank Correct Location\"", "wait 4", "circle GyroscopePuzzle/Gear 1850 Gear/GearCrank", "wait 8",
	};

	// The marbles tapped in the code's two sequences (Marble_000..007: red, green, orange, yellow, cyan, white, magenta, gray).
	internal static string[] Marbles(params int[] marbles)
	{
		// Only 0 to 7 give a real name: 10 would give "Marble_0010".
		return marbles.SelectMany(marble => new[] { "tap Marble_00" + marble, "wait 2" }).ToArray();
	}

	// The gyroscope's marbles in both sequences and its key taken.
	internal static readonly string[] gyroscopeMarbles = Marbles(0, 3, 1, 2, 3, 1, 2, 0).Concat(new[] { "wait 10" })
		.Concat(Marbles(0, 3, 6, 5, 7, 4, 5, 7, 4, 2, 1, 6, 0, 6, 5, 2, 1, 6)).Concat(new[] { "wait 8", "tap BoxKey", "wait 3" }).ToArray();

	// The box's key inserted, the latch pulled up past three quarters, the lid lifted.
	internal static readonly string[] box =
	{
		"wait 10", "doubletap \"ObeliskBoxPuzzle View\"", "wait 3", "drag BoxKey \"BoxKey Correct Location\"", "wait 5", "drag Box/Latch 494,79",
		"wait 3", "drag Box/Box_Lid 557,179", "wait 15",
	};

	// The gate's three keys: the sun key from the box's pedestal turned a full turn, the moon key half a turn, the star key put in;
	// then a double-tap toward the house, and another once it has appeared.
	internal static readonly string[] gate =
	{
		"wait 8", "tap GateKey", "wait 3", "pinch", "wait 3", "doubletap \"GateEntryPuzzle View\"", "wait 3", "drag GateKey \"GateKey Correct Location\"",
		"wait 4", "circle GateKeyHole 380 GateKeyHole/GateKey", "wait 8", "doubletap GateMoonOrbit", "wait 3", "tap Moon_Key_Final", "wait 3",
		"drag MoonKey \"Moon_Key_Final Correct Location\"", "wait 4", "circle Moon_KeyHole 190 Moon_KeyHole/Moon_Key_Final", "wait 8",
		"doubletap GateStarKeyOrbit", "wait 3", "tap StarKey_Final", "wait 3", "pinch", "wait 3", "doubletap GateStarKeyholeOrbit", "wait 3",
		"drag StarKey \"StarKey_Final Correct Location\"", "wait 10", "doubletap 1024,700", "wait 12", "doubletap 1024,700", "wait 10",
	};

	[Fact]
	public void TheOpeningSliderTheButtonAndTheEightSlatMovesTheCodeWantsSolveTheSlats()
	{
		using (Play play = TopRaised(new Play("Chapter 2")))
		{
			// The first 20 steps open the slats and make seven of the eight moves. Only "right row
			// 2 out" is left.
			play.Do(slats.Take(20).ToArray());
			Assert.False(Object.FindObjectOfType<TopSlatsPuzzle>().Solved());
			play.Do(slats.Skip(20).ToArray());
			Assert.True(Object.FindObjectOfType<TopSlatsPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheRingsTurnedToZeroTwiceAndBothGearsCrankedSolveTheIris()
	{
		using (Play play = TopRaised(new Play("Chapter 2")))
		{
			// The first 23 steps go as far as the rings' second turn to 0. The bottom gear is not
			// yet cranked.
			play.Do(slats).Do(iris.Take(23).ToArray());
			Assert.False(Object.FindObjectOfType<TopIrisPuzzle>().Solved());
			play.Do(iris.Skip(23).ToArray());
			Assert.True(Object.FindObjectOfType<TopIrisPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheCrankAndBothMarbleSequencesOpenTheGyroscopeItsKeyTakenSolvesItAMarbleWithNowhereToGoStays()
	{
		using (Play play = TopRaised(new Play("Chapter 2")))
		{
			play.Do(slats).Do(iris).Do(gyroscopeCrank);
			// Cyan is tapped before any sequence and has nowhere to go. Its position must be
			// exactly the same afterward.
			Vector3 cyan = GameObject.Find("Marble_004").transform.position;
			play.Do(Marbles(4));
			Assert.Equal(cyan, GameObject.Find("Marble_004").transform.position);
			// Both sequences are played but the key is left, so the gyroscope must still be
			// unsolved.
			play.Do(gyroscopeMarbles.Take(gyroscopeMarbles.Length - 2).ToArray());
			Assert.False(Object.FindObjectOfType<TopGyroscopePuzzle>().Solved());
			play.Do(gyroscopeMarbles.Skip(gyroscopeMarbles.Length - 2).ToArray());
			Assert.True(Object.FindObjectOfType<TopGyroscopePuzzle>().Solved());
		}
	}

	[Fact]
	public void TheKeyTheLatchAndTheLidOpenTheBoxAndTheKeyStaysInTheLockAfterQuitAndResume()
	{
		string prefs = Path.GetTempFileName();
		Vector3 keyPosition;
		Quaternion keyRotation;
		using (Play play = TopRaised(new Play("Chapter 2", prefsFile: prefs)))
		{
			// The first seven steps insert the key and pull the latch. The lid is still shut.
			play.Do(slats).Do(iris).Do(gyroscopeCrank).Do(gyroscopeMarbles).Do(box.Take(7).ToArray());
			Assert.False(Object.FindObjectOfType<ObeliskBoxPuzzle>().Solved());
			play.Do(box.Skip(7).ToArray());
			Assert.True(Object.FindObjectOfType<ObeliskBoxPuzzle>().Solved());
			// The key's local pose is recorded after solving, to compare after resume.
			keyPosition = GameObject.Find("BoxKey").transform.localPosition;
			keyRotation = GameObject.Find("BoxKey").transform.localRotation;
			play.Do("tap 1988,60", "wait 1.5", "tap 1023,1268");
		}
		using (Play play = new Play(SceneBuilder.Boot, prefsFile: prefs))
		{
			play.Do("wait 1.5", "tap MenuItem_ResumeGame", "wait 5");
			Assert.True(Object.FindObjectOfType<ObeliskBoxPuzzle>().Solved());
			// xUnit compares to the given decimal places: the distance to 4, the angle to 1.
			Assert.Equal(0f, Vector3.Distance(keyPosition, GameObject.Find("BoxKey").transform.localPosition), 4);
			Assert.Equal(0f, Quaternion.Angle(keyRotation, GameObject.Find("BoxKey").transform.localRotation), 1);
		}
		File.Delete(prefs);
	}

	[Fact]
	public void TheSunMoonAndStarKeysAndADoubleTapTowardTheHouseOpenTheGate()
	{
		using (Play play = TopRaised(new Play("Chapter 2")))
		{
			// The first 29 steps put in all three keys. The gate needs the two double-tap pairs as
			// well.
			play.Do(slats).Do(iris).Do(gyroscopeCrank).Do(gyroscopeMarbles).Do(box).Do(gate.Take(29).ToArray());
			Assert.False(Object.FindObjectOfType<GateEntryPuzzle>().Solved());
			play.Do(gate.Skip(29).ToArray());
			Assert.True(Object.FindObjectOfType<GateEntryPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheWholeObeliskAndTheGateEndTheStory()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// The base is played here step by step, so only obeliskRaised's steps from the fourth
			// on follow.
			play.Do(Chapter2Tests.toObelisk).Do(Chapter2Tests.ruzzle).Do(Chapter2Tests.leftPillar).Do(Chapter2Tests.rightPillar)
				.Do("wait 20", "tap \"Back of Left Panel/Button\"", "wait 4", "doubletap \"Obelisk Distant Orbit\"", "wait 3", "doubletap \"RotoscopePuzzle View\"",
					"wait 3", "tap \"Pieces 0\"", "tap \"Pieces 1\"", "tap \"Pieces 2\"", "tap \"Pieces 3\"", "wait 2", "pinch", "wait 3")
				.Do(Chapter2Tests.pyramid).Do(Chapter2Tests.levitatingCubes).Do(Chapter2Tests.pneumatic)
				.Do("doubletap \"Obelisk Distant Orbit\"", "wait 3", "doubletap \"RockRingPanelPuzzle View\"", "wait 3", "tap PowerButton_Flap/PowerButton", "wait 15",
					"circle RockRing -165 RockRing/Moveable_Piece", "wait 3", "drag RockRing/Moveable_Piece 1100,1400", "wait 8", "pinch", "wait 3")
				.Do(Chapter2PanelTests.obeliskRaised.Skip(3).ToArray());
			PanelsSolved(play).Do(slats).Do(iris).Do(gyroscopeCrank).Do(gyroscopeMarbles).Do(box).Do(gate).Do("wait 20");
			Assert.True(play.OnScreen("EndScreen"));
			// The story's end removes the saved level, so there is nothing to resume.
			Assert.False(PlayerPrefs.HasKey("LastLoadedLevel"));
		}
	}
}
