/*
 * A double-click left unconsumed solves the puzzle and is then consumed by it.
 */
using UnityEngine;

public class LivingRoomPuzzle : Puzzle
{
    // constants
    const float transitionTime = 4.0f;

    public override void DoActiveUpdate()
      
    {
        if (!IM.InputConsumed && IM.doubleClick)
        {
            solved = true;
            IM.InputConsumed = true;
        }
    }
}
