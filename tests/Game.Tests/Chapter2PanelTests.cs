using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 2, the obelisk's panels: played once the combination has raised the obelisk, the panels in its windows and cubby.
public class Chapter2PanelTests
{
	// The combination dialled: the obelisk rises and its panels can be entered.
	internal static readonly string[] obeliskRaised =
	{
		"wait 2", "doubletap \"Obelisk Distant Orbit\"", "wait 3", "doubletap \"ObeliskCombinationPuzzle View\"", "wait 3", "circle ComboLock_Dial 44", "wait 2",
		"circle ComboLock_Dial -284", "wait 2", "circle ComboLock_Dial 90", "wait 2", "circle ComboLock_Dial -282", "wait 25",
	};

	// Each key taken from the cubby the code names (the slider window's swipes move the cubby), dropped in its door and turned.
	internal static readonly string[] fourKey =
	{
		"doubletap \"ObeliskFourKeyPuzzle View\"", "wait 3", "swipe \"4-Key Puzzle\" left", "wait 2", "swipe \"4-Key Puzzle\" down", "wait 2",
		"tap \"Door_001 0 0\"", "wait 3", "drag FourKey_Hourglass \"Door_001 0 0 Correct Location\"", "wait 3", "circle \"Door_001 0 0\" 100", "wait 4",
		"swipe \"4-Key Puzzle\" right", "wait 2", "swipe \"4-Key Puzzle\" up", "wait 2", "swipe \"4-Key Puzzle\" up", "wait 2",
		"tap \"Door_002 0 0\"", "wait 3", "drag FourKey_Circle \"Door_002 0 0 Correct Location\"", "wait 3", "circle \"Door_002 0 0\" 100", "wait 4",
		"swipe \"4-Key Puzzle\" left", "wait 2", "swipe \"4-Key Puzzle\" down", "wait 2",
		"tap \"Door_003 0 0\"", "wait 3", "drag FourKey_Figure8 \"Door_003 0 0 Correct Location\"", "wait 3", "circle \"Door_003 0 0\" 100", "wait 4",
		"swipe \"4-Key Puzzle\" right", "wait 2", "swipe \"4-Key Puzzle\" right", "wait 2", "swipe \"4-Key Puzzle\" down", "wait 2",
		"tap \"Door_004 0 0\"", "wait 3", "drag FourKey_Triangles \"Door_004 0 0 Correct Location\"", "wait 3", "circle \"Door_004 0 0\" 100", "wait 4",
	};

	// The ruzzle hack's key taken beside the four keys, dropped and turned; its cells traced; the drawer and the door inside opened.
	internal static readonly string[] ruzzleHack =
	{
		"tap RuzzlePuzzle2Key", "wait 3", "pinch", "wait 3", "doubletap \"ObeliskRuzzleHackPuzzle View\"", "wait 3",
		"drag Ruzzle2Key \"RuzzlePuzzle2Key Correct Location\"", "wait 3", "circle RuzzlePuzzle2KeyHolder 100", "wait 5",
		"drag 553,384 552,374 542,374 541,363 551,363 561,363 571,363 572,374 573,384 563,384 564,394 554,394 544,394", "wait 5",
		"tap Ruzzle2Puzzle/Inside_Drawer_000", "wait 2", "tap Ruzzle2Puzzle/Inside_Door_000", "wait 2",
	};

	// The octagon taken from the ruzzle hack's drawer; the slider window turned to the eight buttons; the octagon inserted.
	internal static readonly string[] octagon =
	{
		"tap Inside_Drawer_000/Button_001", "wait 3", "pinch", "wait 3", "swipe \"4-Key Puzzle\" left", "wait 2", "doubletap \"ObeliskEightButtonPuzzle View\"",
		"wait 3", "drag OctagonButton \"ButtonHolder_001/Button_001 Correct Location\"", "wait 4",
	};

	// The big window turned to the rover key; its spare key taken from the eight buttons' cubby, inserted, the nut screwed down; the
	// gem behind the turned door taken.
	internal static readonly string[] roverKey =
	{
		"wait 5", "pinch", "wait 3", "swipe Ruzzle2Puzzle right", "wait 2", "doubletap \"ObeliskEightButtonPuzzle View\"", "wait 3",
		"tap \"Spare_Key_for_hidden_place 1\"", "wait 3", "pinch", "wait 3", "doubletap \"ObeliskRoverKeyPuzzle View\"", "wait 3",
		"drag RoverKeyPuzzleDoorKey \"Spare_Key_for_hidden_place Correct Location\"", "wait 4", "drag RoverKeyPuzzle/Nut 551,1500", "wait 3",
		"tap Panel5Key", "wait 3",
	};

	// The slider window turned to the person key; the gem inserted, both bars' sliders pulled, the frame slid.
	internal static readonly string[] personKey =
	{
		"pinch", "wait 3", "swipe \"9-Button Puzzle\" left", "wait 2", "doubletap \"ObeliskPersonKeyPuzzle View\"", "wait 3",
		"drag Gem_BluePink \"Panel5Key Correct Location\"", "wait 4", "drag PersonKeyPuzzle/Slider_Horizontal 200,700", "wait 2",
		"drag PersonKeyPuzzle/Slider_Vert 900,1500", "wait 2", "drag PersonKeyPuzzle/Slider_Frame 200,700", "wait 2",
	};

	// The rover camera's three buttons gathered from the rover key's, ruzzle hack's and eight buttons' panels (the windows turned to
	// each), dropped in their sockets; the big window turned to the rover camera.
	internal static readonly string[] roverCamButtons =
	{
		"pinch", "wait 3", "doubletap \"ObeliskRoverKeyPuzzle View\"", "wait 3", "tap RoverCamButton_000", "wait 3", "pinch", "wait 3",
		"swipe RoverKeyPuzzle left", "wait 2", "doubletap \"ObeliskRuzzleHackPuzzle View\"", "wait 3", "tap RoverCamButton_001", "wait 3", "pinch", "wait 3",
		"swipe PersonKeyPuzzle right", "wait 2", "doubletap \"ObeliskEightButtonPuzzle View\"", "wait 3", "tap RoverCamButton_002", "wait 3", "pinch", "wait 3",
		"swipe Ruzzle2Puzzle left", "wait 2", "doubletap \"ObeliskRoverCamPuzzle View\"", "wait 3",
		"drag RoverCamButton0 \"RoverCamButton_000 Correct Location\"", "wait 3", "drag RoverCamButton1 \"RoverCamButton_001 Correct Location\"", "wait 3",
		"drag RoverCamButton2 \"RoverCamButton_002 Correct Location\"", "wait 3",
	};

	// The dials turned +300°, +90° and -120°.
	internal static readonly string[] roverCamDials =
		{ "drag RoverCamPuzzle/Dial-8_000 549,876", "wait 2", "drag RoverCamPuzzle/Dial-8_001 409,431", "wait 2", "drag RoverCamPuzzle/Dial-8_002 477,44", "wait 3" };

	// The two keys taken from the rover camera's panel, the windows turned back to the rover key and person key, the rover key inserted
	// (the rover flies round to look at it), then the person key.
	internal static readonly string[] nuclearKeys =
	{
		"wait 3", "tap RoverKey", "wait 3", "tap PersonKey", "wait 3", "pinch", "wait 3", "swipe \"9-Button Puzzle\" left", "wait 2",
		"swipe RoverCamPuzzle left", "wait 2", "doubletap \"ObeliskRoverKeyPuzzle View\"", "wait 3", "drag RoverKey \"RoverKey Correct Location\"",
		"wait 12", "pinch", "wait 3", "doubletap \"ObeliskPersonKeyPuzzle View\"", "wait 3", "drag PersonKey \"PersonKey Correct Location\"", "wait 4",
	};

	internal static string[] EightButtons(params int[] buttons)
	{
		// EightButtons(1, 2) gives "tap ButtonHolder_001/Button_001", "wait 1", "tap
		// ButtonHolder_002/Button_002", "wait 1". Only single-digit numbers form these names.
		return buttons.SelectMany(i => new[] { "tap ButtonHolder_00" + i + "/Button_00" + i, "wait 1" }).ToArray();
	}

	static T Puzzle<T>() where T : Puzzle
	{
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void EachKeyFromItsCubbyInsertedAndTurnedSolvesTheFourKeyAKeyInTheWrongDoorDoesNotSeat()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// The first eight steps reach the first cubby and tap Door_001. The hourglass is then
			// dropped on Door_002, the wrong door, and stays in the inventory.
			play.Do(obeliskRaised).Do(fourKey.Take(8).ToArray()).Do("drag FourKey_Hourglass \"Door_002 0 0 Correct Location\"", "wait 3");
			Assert.True(play.OnScreen("FourKey_Hourglass"));
			// Steps 8 to 41 finish three keys and tap Door_004. The triangles key is not yet
			// dropped.
			play.Do(fourKey.Skip(8).Take(34).ToArray());
			Assert.False(Puzzle<ObeliskFourKeyPuzzle>().Solved());
			// The last four steps drop the triangles key in its door and turn it.
			play.Do(fourKey.Skip(42).ToArray());
			Assert.True(Puzzle<ObeliskFourKeyPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheKeyTurnedTheCellsTracedAndTheDrawerAndDoorInsideSolveTheRuzzleHack()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// The first twelve steps insert and turn the key, then trace the cells.
			play.Do(obeliskRaised).Do(fourKey).Do(ruzzleHack.Take(12).ToArray());
			// the traced pattern stays green when the finger is lifted (cell 3 is the model's material 11)
			Assert.Equal(Color.green, GameObject.Find("RuzzlePuzzle2Game").renderer.materials[11].color);
			// Only the drawer is opened. The door inside stays shut, so the puzzle is not yet
			// solved.
			play.Do(ruzzleHack.Skip(12).Take(2).ToArray());
			Assert.False(Puzzle<ObeliskRuzzleHackPuzzle>().Solved());
			play.Do(ruzzleHack.Skip(14).ToArray());
			Assert.True(Puzzle<ObeliskRuzzleHackPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheOctagonInsertedAndTheEightButtonsPressedInOrderSolveItAWrongButtonStartsOver()
	{
		using (Play play = new Play("Chapter 2"))
		{
			play.Do(obeliskRaised).Do(fourKey).Do(ruzzleHack).Do(octagon);
			Assert.Null(GameObject.Find("4-Key Puzzle"));
			// a wrong button while the second is still going in: the second comes back all the way out
			play.Do("tap ButtonHolder_001/Button_001", "wait 1", "tap ButtonHolder_002/Button_002", "tap ButtonHolder_004/Button_004", "wait 1");
			// Local z of 0, to four decimals, means the button is all the way out.
			Assert.Equal(0f, GameObject.Find("9-Button Puzzle/ButtonHolder_002/Button_002").transform.localPosition.z, 4);
			// After the wrong button 4, the order starts over from 1. Going on from 3 does not
			// solve it.
			play.Do(EightButtons(1, 2, 4)).Do(EightButtons(3, 4, 5, 6, 7, 8)).Do("wait 5");
			Assert.False(Puzzle<ObeliskEightButtonPuzzle>().Solved());
			play.Do(EightButtons(1, 2, 3, 4, 5, 6, 7, 8)).Do("wait 5");
			Assert.True(Puzzle<ObeliskEightButtonPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheSpareKeyInsertedAndTheNutTurnedOpenTheRoverKeyPanelAndItsGemSolvesThePersonKeyWithTheFrameSlid()
	{
		using (Play play = new Play("Chapter 2"))
		{
			// The first fifteen steps end once the spare key is in. The nut is not screwed down,
			// so the gem's door stays shut.
			play.Do(obeliskRaised).Do(fourKey).Do(ruzzleHack).Do(octagon).Do(EightButtons(1, 2, 3, 4, 5, 6, 7, 8)).Do(roverKey.Take(15).ToArray());
			Assert.False(Puzzle<ObeliskRoverKeyPuzzle>().GetRotatingGemDoorOpen());
			play.Do(roverKey.Skip(15).ToArray());
			Assert.True(Puzzle<ObeliskRoverKeyPuzzle>().Solved());
			// Only the frame is slid, with no gem and neither bar's slider pulled.
			play.Do(personKey.Take(6).ToArray()).Do("drag PersonKeyPuzzle/Slider_Frame 200,700", "wait 2");
			Assert.False(Puzzle<ObeliskPersonKeyPuzzle>().Solved());
			play.Do(personKey.Skip(6).ToArray());
			Assert.True(Puzzle<ObeliskPersonKeyPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheThreeButtonsInTheirSocketsAndTheDialsTurnedToTheirGlyphsSolveTheRoverCam()
	{
		using (Play play = new Play("Chapter 2"))
		{
			play.Do(obeliskRaised).Do(fourKey).Do(ruzzleHack).Do(octagon).Do(EightButtons(1, 2, 3, 4, 5, 6, 7, 8)).Do(roverKey).Do(personKey)
				.Do(roverCamButtons);
			// each button, pressed, turns the rover's camera to its glyph
			foreach (int i in new[] { 0, 1, 2 })
			{
				play.Do("tap RoverCamButton_00" + i, "wait 3");
				// Buttons 0, 1 and 2 point at glyphs 2, 9 and 4.
				Vector3 glyph = Object.FindObjectOfType<Chapter_2>().obeliskManager.glyphs[new[] { 2, 9, 4 }[i]].transform.position;
				// Precision 0 rounds the angle to whole degrees, so anything under 0.5° counts as
				// 0.
				Assert.Equal(0f, Vector3.Angle(Controller.roverCam.transform.forward, glyph - Controller.roverCam.transform.position), 0);
			}
			// Only the first two dials are turned; the third is left.
			play.Do(roverCamDials.Take(4).ToArray());
			Assert.False(Puzzle<ObeliskRoverCamPuzzle>().Solved());
			play.Do(roverCamDials.Skip(4).ToArray());
			Assert.True(Puzzle<ObeliskRoverCamPuzzle>().Solved());
		}
	}

	[Fact]
	public void ThePersonKeyTurnedThenTheRoverKeySolveTheNuclearTheRoverKeyAloneTurnsBack()
	{
		using (Play play = new Play("Chapter 2"))
		{
			play.Do(obeliskRaised).Do(fourKey).Do(ruzzleHack).Do(octagon).Do(EightButtons(1, 2, 3, 4, 5, 6, 7, 8)).Do(roverKey).Do(personKey)
				.Do(roverCamButtons).Do(roverCamDials).Do(nuclearKeys).Do("doubletap RoverKey", "wait 3", "circle RoverKey 100", "wait 3");
			// It has turned back to line up with its hole, to within 0.5°.
			Assert.Equal(0f, Quaternion.Angle(GameObject.Find("RoverKeyHole").transform.rotation, GameObject.Find("RoverKey").transform.rotation), 0);
			Assert.False(Puzzle<ObeliskNuclearPuzzle>().Solved());
			// The person key is turned first, then the rover key.
			play.Do("pinch", "wait 3", "circle PersonKey 100", "wait 3", "doubletap RoverKey", "wait 3", "circle RoverKey 100", "wait 3");
			Assert.True(Puzzle<ObeliskNuclearPuzzle>().Solved());
		}
	}
}
