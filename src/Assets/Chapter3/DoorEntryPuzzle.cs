/*
 * Once the first earlier puzzle is done, blocks camera view changes, consuming the input and
 * marking itself solved; otherwise it allows them.
 */
using UnityEngine;

public class DoorEntryPuzzle : Puzzle
{
	public override bool CameraViewChangeAllowed()
		
	{
		if (earlierPuzzles[0].Done())
		{
			IM.InputConsumed = true;
			solved = true;
			return false;
		}
		else
			return true;
	}
}
