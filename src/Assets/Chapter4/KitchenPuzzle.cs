/*
 * Solved by any double-click that no earlier handler consumed; the click is then consumed.
 */
using UnityEngine;

public class KitchenPuzzle : Puzzle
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
