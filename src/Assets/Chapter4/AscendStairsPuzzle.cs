/*
 * Solved by any double-click not already consumed, which it then consumes; LoadPuzzle restores
 * nothing.
 */
using UnityEngine;

public class AscendStairsPuzzle : Puzzle
{
	// constants
	const float transitionTime = 20.0f;

    public override void LoadPuzzle()
        
	{
	}

    public override void DoActiveUpdate()
        
	{
		if (!IM.InputConsumed && IM.doubleClick)
		{
			solved = true;
			IM.InputConsumed = true;
		}
	}
}
