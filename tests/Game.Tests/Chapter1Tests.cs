using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 1, first half: the crash and the rocking chair, the fan, the fans into the drone, the eye, and saved progress.
public class Chapter1Tests
{
	// The drone crashes on the table (the callouts closed on the way); a double-tap on the table.
	static readonly string[] crash = { "wait 30", "tap \"x, red\"", "doubletap tableCollider", "wait 3" };

	// The six parts in the order the code wants; the ring spun round to reach the underside for the last two.
	static readonly string[] fanAssembly =
	{
		"doubletap \"FanAssemblyPuzzle View\"", "wait 3",
		"drag fanPieces0 \"fanPieces0 Correct Location\"", "wait 2", "drag fanPieces1 \"fanPieces1 Correct Location\"", "wait 2",
		"drag fanPieces2 \"fanPieces2 Correct Location\"", "wait 2", "drag fanPieces3 \"fanPieces3 Correct Location\"", "wait 2",
		"drag brokenFan 900,1162", "wait 3",
		"drag fanPieces4 \"fanPieces4 Correct Location\"", "wait 2", "drag fanPieces5 \"fanPieces5 Correct Location\"", "wait 3", "pinch", "wait 2",
	};

	// Both fans into the inventory: the small one from its close-up, the big one from the puzzle's view.
	static readonly string[] fansTaken =
	{
		"doubletap \"FanPlacementPuzzle View\"", "wait 2", "doubletap fanPuzzleZoomRegions1", "wait 2", "tap \"x, red\"", "tap fans1", "wait 3",
		"pinch", "wait 2", "tap brokenFan", "wait 3",
	};

	// The eye's parts in order, each twisted back to upright (they spin slowly once on) and released.
	static readonly string[] eyeAssembly =
	{
		"doubletap \"EyeAssemblyPuzzle View\"", "wait 2",
		"drag eyePieces0 \"eyePieces0 Correct Location\"", "wait 2", "circle eyePieces0 133", "wait 2",
		"drag eyePieces1 \"eyePieces1 Correct Location\"", "wait 2", "circle eyePieces1 233", "wait 2",
		"drag eyePieces2 \"eyePieces2 Correct Location\"", "wait 2", "circle eyePieces2 283", "wait 2",
		"drag eyePieces3 \"eyePieces3 Correct Location\"", "wait 2", "circle eyePieces3 83", "wait 2",
		"drag eyePieces4 \"eyePieces4 Correct Location\"", "wait 2", "circle eyePieces4 183", "wait 2",
		"drag eyePieces5 \"eyePieces5 Correct Location\"", "wait 2", "circle eyePieces5 33", "wait 2", "pinch", "wait 2",
	};

	// The mended eye taken from its close-up, set in the drone's face, and the face turned until the gears line up.
	static readonly string[] eyePlacement =
	{
		"doubletap \"EyePlacementPuzzle View\"", "wait 2", "doubletap zoomedCameraViews0", "wait 2", "tap brokenEye", "wait 3",
		"pinch", "wait 2", "doubletap faceCameraView", "wait 2", "drag DroneEye \"brokenEye Correct Location\"", "wait 3",
		"circle faceplate -480 eyes1", "wait 2",
	};

	internal static T Puzzle<T>() where T : Puzzle
	{
		// Gives the first puzzle of that type in the scene. Every test assumes each type occurs
		// once.
		return Object.FindObjectOfType<T>();
	}

	internal static Vector3 Position(string name)
	{
		return GameObject.Find(name).transform.position;
	}

	// The first half of the chapter played through, back at the table.
	internal static Play EyePlaced(Play play)
	{
		// The two pinches back out from the face to the table.
		return FansPlaced(play).Do(eyeAssembly).Do(eyePlacement).Do("pinch", "wait 2", "pinch", "wait 2");
	}

	static Play FansPlaced(Play play)
	{
		return play.Do(crash).Do(fanAssembly).Do(fansTaken)
			.Do("drag Fan_Big \"brokenFan Correct Location\"", "wait 3", "drag Fan_Small \"fans1 Correct Location\"", "wait 25");
	}

	// The drone's recorded flight is read alike on a device whose numbers have a decimal comma.
	[Fact]
	public void TheDroneCrashesAndADoubleTapOnTheTableSolvesTheRockingChair()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// A decimal comma here must not change how the recorded flight is read.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			using (Play play = new Play("Chapter 1"))
			{
				play.Do("wait 3", "tap Binoc", "wait 1");
				Assert.True(play.OnScreen("Binoculars_005"));
				play.Do("tap 1000,700", "wait 1");
				Assert.False(play.OnScreen("Binoculars_005"));
				// Long enough for the drone's flight to end in the crash and the prompt to appear.
				play.Do("wait 38");
				Assert.True(play.OnScreen("double tap"));
				GameObject sparks = Object.FindObjectOfType<zK_DroneSmoke>().sparks;
				Assert.True(sparks.activeSelf && sparks.GetComponent<ParticleEmitter>().enabled);
				// Height taken before the mug is tapped; afterwards it must be lower.
				float chocolate = Position("Chocloate").y;
				// Two callouts are open at this point, so both are closed before the mug.
				play.Do("tap \"x, red\"", "tap \"x, red\"", "tap Mug_pivot", "wait 2");
				Assert.False(play.OnScreen("double tap"));
				Assert.True(Position("Chocloate").y < chocolate);
				Assert.False(Puzzle<RockingChairPuzzle>().Solved());
				play.Do("doubletap tableCollider", "wait 3");
				Assert.True(Puzzle<RockingChairPuzzle>().Done());
				Assert.Equal("tableCameraView", CameraViewManager.instance.currentCameraView.name);
				// The stub's == allows a squared distance under 1e-10, so a drone placed within
				// rounding passes.
				Assert.True(Position("droneTableLocation") == Position("Drone"));
			}
		}
		finally
		{
			// Restored in finally so later tests run under the original culture even if this one
			// fails.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void FanPartsGoOnOnlyInTheirOrder()
	{
		using (Play play = new Play("Chapter 1"))
		{
			// Piece 1 is dragged before piece 0. It is not attached and goes back to its puzzle
			// location.
			play.Do(crash).Do(fanAssembly.Take(2).ToArray()).Do("drag fanPieces1 \"fanPieces1 Correct Location\"", "wait 2");
			Assert.Null(GameObject.Find("fanPieces1").transform.parent);
			Assert.Equal(0f, Vector3.Distance(Position("fanPiecePuzzleLocations1"), Position("fanPieces1")), 3);
			play.Do("drag fanPieces0 \"fanPieces0 Correct Location\"", "wait 2");
			Assert.Equal("brokenFan", GameObject.Find("fanPieces0").transform.parent.name);
			// Resumes after piece 0's drag, which already happened above.
			play.Do(fanAssembly.Skip(4).ToArray());
			Assert.True(Puzzle<FanAssemblyPuzzle>().Done());
		}
	}

	[Fact]
	public void BothFansGoIntoTheInventoryAndOntoTheDrone()
	{
		using (Play play = new Play("Chapter 1"))
		{
			play.Do(crash).Do(fanAssembly).Do(fansTaken);
			// Where the big fan's icon sits in the inventory, before a drag to a wrong place.
			Rect home = GUI.Current.Single(d => d.text == "Fan_Big").rect;
			Assert.True(play.OnScreen("Fan_Small"));
			play.Do("drag Fan_Big 1000,300", "wait 2");
			Assert.Equal(home, GUI.Current.Single(d => d.text == "Fan_Big").rect);
			play.Do("drag Fan_Big \"brokenFan Correct Location\"", "wait 3", "drag Fan_Small \"fans1 Correct Location\"", "wait 25");
			Assert.False(play.OnScreen("Fan_Big") || play.OnScreen("Fan_Small"));
			Assert.True(Puzzle<FanPlacementPuzzle>().Done());
		}
	}

	[Fact]
	public void EyePartsSeatOnlyWhenTwistedUpright()
	{
		using (Play play = new Play("Chapter 1"))
		{
			// Piece 0 is twisted 60° instead of 133°. It is not upright, so piece 1 cannot seat.
			FansPlaced(play).Do(eyeAssembly.Take(4).ToArray()).Do("circle eyePieces0 60", "wait 2");
			play.Do("drag eyePieces1 \"eyePieces1 Correct Location\"", "wait 2");
			Assert.Equal(0f, Vector3.Distance(Position("eyePiecePuzzleLocations1"), Position("eyePieces1")), 3);
			// 60 + 73 = 133°, which brings piece 0 upright.
			play.Do("circle eyePieces0 73", "wait 2").Do(eyeAssembly.Skip(6).ToArray());
			Assert.True(Puzzle<EyeAssemblyPuzzle>().Done());
		}
	}

	[Fact]
	public void TheMendedEyeOnTheFaceTurnedUntilTheGearsLineUpSolvesTheEyePlacement()
	{
		using (Play play = new Play("Chapter 1"))
		{
			// The first twelve steps set the eye in the face but do not turn it.
			FansPlaced(play).Do(eyeAssembly).Do(eyePlacement.Take(12).ToArray());
			Assert.False(play.OnScreen("DroneEye"));
			Assert.False(Puzzle<EyePlacementPuzzle>().Solved());
			play.Do(eyePlacement.Skip(12).ToArray());
			Assert.True(Puzzle<EyePlacementPuzzle>().Solved());
		}
		// the face turned before the broken eye is in: the small gear's light turns green, the broken eye's gear has none yet
		using (Play play = new Play("Chapter 1"))
		{
			// Skips the two steps that set the eye, then turns the face.
			FansPlaced(play).Do(eyeAssembly).Do(eyePlacement.Take(10).ToArray()).Do(eyePlacement.Skip(12).ToArray());
			// Only the green channel is checked, above 0.9.
			Assert.True(EyeGearLights.Small.g > 0.9f);
			Assert.False(Puzzle<EyePlacementPuzzle>().Solved());
		}
	}

	[Fact]
	public void SolvedPuzzlesAndTheFanInTheInventoryAreKeptAfterQuitAndResume()
	{
		string prefs = Path.GetTempFileName();
		using (Play play = new Play("Chapter 1", prefsFile: prefs))
		{
			// Only the big fan goes on the drone. The small one stays in the inventory through
			// quitting.
			play.Do(crash).Do(fanAssembly).Do(fansTaken).Do("drag Fan_Big \"brokenFan Correct Location\"", "wait 3");
			play.Do("tap 1988,60", "wait 1.5", "tap 1023,1268");
		}
		using (Play play = new Play(SceneBuilder.Boot, prefsFile: prefs))
		{
			play.Do("wait 1.5", "tap MenuItem_ResumeGame", "wait 5");
			Assert.Equal("Chapter 1", Application.loadedLevelName);
			Assert.True(Puzzle<RockingChairPuzzle>().Done());
			Assert.True(Puzzle<FanAssemblyPuzzle>().Done());
			Assert.False(Puzzle<FanPlacementPuzzle>().Solved());
			Assert.True(play.OnScreen("Fan_Small"));
			Assert.False(play.OnScreen("Fan_Big"));
			Assert.Equal("FanPlacementPuzzle View", CameraViewManager.instance.currentCameraView.name);
			// Assert.Equal goes through Equals, which compares the fields exactly. The == above
			// allows a tolerance.
			Assert.Equal(Position("droneTableLocation"), Position("Drone"));
		}
		File.Delete(prefs);
	}
}

// The drone eye's gear lights as the lighting interface coloured them: the small gear's light.
class EyeGearLights : aldaNor_LightingInterface
{
	/// <summary>
	/// Read through the derived class; it is never instantiated here.
	/// </summary>
	internal static Color Small
	{
		get { return material_GearLight0.color; }
	}
}
