/*
 * Plays chapter 5 through Play sessions with gesture scripts, checking puzzle flags and the
 * positions of the submarine, lid, pirate ship and camera as each puzzle is worked. FirstTwo
 * solves the submarine's rise and the end of the dock, and returns the Play so more gestures can
 * follow it. The long test goes on through the sub's lid, the ladder and the viewing chamber,
 * waiting out timed sequences before checking them. The resume test quits from the pause screen
 * and boots a second session on the same prefs file.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Chapter 5, the dock: the pirate ship's search, the sub rising, the end of the dock, the sub's lid, the ladder's camera track,
// the sub chase, save and resume.
public class Chapter5Tests
{
	static T Puzzle<T>() where T : Puzzle
	{
		// FindObjectOfType returns one match, so it suits puzzles the scene holds once.
		return Object.FindObjectOfType<T>();
	}

	// The button, a double-tap down to the side (50–75° off +Z), then a double-tap on the dock's lid.
	static Play FirstTwo(Play play)
	{
		// The six-second wait lets the sub rise before the double-tap at 2040,1530, which the next
		// test shows is the point that solves it.
		return play.Do("wait 1", "doubletap \"SubmarineRisingPuzzle View\"", "wait 2", "tap button", "wait 6", "doubletap 2040,1530", "pinch", "wait 2",
			"doubletap \"EndOfDockPuzzle View\"", "wait 2", "doubletap lid", "pinch", "wait 2");
	}

	[Fact]
	public void TheButtonRaisesTheSubAndOnlyADoubleTapFiftyToSeventyFiveDegreesOffZSolvesIt()
	{
		using (Play play = new Play("Chapter 5"))
		{
			// Read before any gesture, so the later value proves the sub moved.
			float down = GameObject.Find("submarine").transform.localPosition.y;
			// Before the button, even the double-tap that later solves it does nothing.
			play.Do("wait 1", "doubletap \"SubmarineRisingPuzzle View\"", "wait 2", "doubletap 2040,1530");
			Assert.False(Puzzle<SubmarineRisingPuzzle>().Solved());
			play.Do("tap button", "wait 6", "doubletap 1000,700");
			Assert.NotEqual(down, GameObject.Find("submarine").transform.localPosition.y);
			// With the sub up, a double-tap at 1000,700 still fails, so the point matters as well
			// as the order.
			Assert.False(Puzzle<SubmarineRisingPuzzle>().Solved());
			play.Do("doubletap 2040,1530");
			Assert.True(Puzzle<SubmarineRisingPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheFirstDoubleTapRaisesTheLidAndTheSecondSolves()
	{
		using (Play play = new Play("Chapter 5"))
		{
			play.Do("wait 1", "doubletap \"TopOfSubPuzzle View\"", "wait 2", "doubletap subLid", "wait 1");
			Assert.False(Puzzle<TopOfSubPuzzle>().Solved());
			Assert.NotEqual(Quaternion.identity, GameObject.Find("subLid").transform.localRotation);
			play.Do("doubletap subLid");
			Assert.True(Puzzle<TopOfSubPuzzle>().Solved());
		}
	}

	[Fact]
	public void TheShipSearchesTheLadderEndsWithItsCameraTrackAndTheSubChaseEndsTheChapter()
	{
		using (Play play = new Play("Chapter 5"))
		{
			Transform ship = GameObject.Find("pirateShip").transform;
			play.Do("wait 1");
			Vector3 searching = ship.position;
			FirstTwo(play);
			// The ship has moved more than five units during FirstTwo, so its search runs while
			// the first two puzzles are played.
			Assert.True(Vector3.Distance(searching, ship.position) > 5f);
			play.Do("doubletap \"TopOfSubPuzzle View\"", "wait 2", "doubletap subLid", "wait 1", "doubletap subLid", "pinch", "wait 2",
				"doubletap \"BottomOfLadderPuzzle View\"", "wait 2", "doubletap viewingChamber", "wait 1");
			Assert.True(Puzzle<BottomOfLadderPuzzle>().Solved());
			// The ladder is solved on the double-tap but is only done after the camera track, 2.5
			// seconds later.
			Assert.False(Puzzle<BottomOfLadderPuzzle>().Done());
			play.Do("wait 2.5");
			Assert.True(Puzzle<BottomOfLadderPuzzle>().Done());
			Transform chamber = GameObject.Find("ViewingChamberPuzzle View").transform;
			// The track leaves the main camera within five units of the viewing chamber's view.
			Assert.True(Vector3.Distance(chamber.position, Camera.main.transform.position) < 5f);
			play.Do("doubletap \"ViewingChamberPuzzle View\"", "wait 5");
			Transform start = GameObject.Find("pirateShipStartLocation").transform, sub = GameObject.Find("sub").transform;
			Assert.False(Puzzle<ViewingChamberPuzzle>().Solved());
			play.Do("wait 28");
			Assert.True(Puzzle<ViewingChamberPuzzle>().Solved());
			// the ship went after the sub, on the water
			Vector3 apart = sub.position - ship.position;
			// With the height difference zeroed, only the distance along the water is checked.
			apart.y = 0;
			Assert.True(Vector3.Distance(start.position, ship.position) > 10f && apart.magnitude < 11f);
			// The ship keeps its start height to three decimals all through the chase.
			Assert.Equal(start.position.y, ship.position.y, 3);
			play.Do("wait 3");
			Assert.True(play.OnScreen("EndScreen"));
			Assert.False(play.Printed("ERROR"));
		}
	}

	[Fact]
	public void TwoRoomsSolvedComeBackAfterQuitAndResume()
	{
		string prefs = Path.GetTempFileName();
		try
		{
			using (Play play = new Play("Chapter 5", prefsFile: prefs))
				FirstTwo(play).Do("tap 1988,60", "wait 1.5", "tap 1023,1268");
			using (Play play = new Play(SceneBuilder.Boot, prefsFile: prefs))
			{
				play.Do("wait 1.5", "tap MenuItem_ResumeGame", "wait 5");
				Assert.Equal("Chapter 5", Application.loadedLevelName);
				Assert.True(Puzzle<SubmarineRisingPuzzle>().Solved());
				Assert.True(Puzzle<EndOfDockPuzzle>().Solved());
				// Progress beyond the two saved rooms is not restored.
				Assert.False(Puzzle<TopOfSubPuzzle>().Solved());
			}
		}
		finally
		{
			File.Delete(prefs);
		}
	}
}
