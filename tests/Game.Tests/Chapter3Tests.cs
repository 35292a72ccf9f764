/*
 * Plays chapter 3 in one Play session, driving it with gesture scripts and checking each puzzle's
 * Solved flag in turn: the control desk, then the room door, then the door entry, ending on the
 * end screen with nothing printed as an error. Each step builds on the state the earlier steps
 * left behind.
 */
using UnityEngine;
using Xunit;

// Chapter 3, the control room: the desk's levers and button, the room's door, the way out.
public class Chapter3Tests
{
	[Fact]
	public void TheLeversTheButtonTheDoorAndTheWayOutEndTheChapterLeverOneFirstDoesNothing()
	{
		using (Play play = new Play("Chapter 3"))
		{
			play.Do("wait 2", "doubletap \"ControlDeskPuzzle View\"", "wait 3");
			Quaternion lever1 = GameObject.Find("lever1").transform.localRotation;
			play.Do("swipe lever1 up", "wait 2");
			// The rotation read before the swipe is unchanged after it, so a first swipe on lever1
			// does not move that lever.
			Assert.Equal(lever1, GameObject.Find("lever1").transform.localRotation);
			play.Do("swipe lever3 up", "wait 2", "swipe lever1 up", "wait 2", "swipe lever2 up", "wait 2");
			// All three levers are up, yet the desk stays unsolved until the button is tapped.
			Assert.False(Object.FindObjectOfType<ControlDeskPuzzle>().Solved());
			play.Do("tap button", "wait 5");
			Assert.True(Object.FindObjectOfType<ControlDeskPuzzle>().Solved());
			play.Do("pinch", "wait 3", "doubletap \"ControlRoomDoorPuzzle View\"", "wait 3", "tap button", "wait 5");
			Assert.True(Object.FindObjectOfType<ControlRoomDoorPuzzle>().Solved());
			play.Do("pinch", "wait 3", "doubletap \"DoorEntryPuzzle View\"", "wait 3", "doubletap 1000,700", "wait 5");
			Assert.True(Object.FindObjectOfType<DoorEntryPuzzle>().Solved());
			Assert.True(play.OnScreen("EndScreen"));
			Assert.False(play.Printed("ERROR"));
		}
	}
}
