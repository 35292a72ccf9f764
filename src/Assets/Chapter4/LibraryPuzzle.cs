/*
 * Solved on the first double-click not yet consumed, which is then marked consumed.
 */
using UnityEngine;

public class LibraryPuzzle : Puzzle
{
    // constants
    const float transitionTime = 1.0f;

    public override void DoActiveUpdate()
      
    {
        if (!IM.InputConsumed && IM.doubleClick)
        {
            solved = true;
            IM.InputConsumed = true;
        }
    }
}
