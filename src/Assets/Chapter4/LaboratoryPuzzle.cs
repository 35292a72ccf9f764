/*
 * Any unconsumed double-click solves this puzzle and marks the input consumed so nothing else
 * reacts.
 */
using UnityEngine;

public class LaboratoryPuzzle : Puzzle
{
    // constants
    const float transitionTime = 3.0f;

    public override void DoActiveUpdate()
        
    {
        if (!IM.InputConsumed && IM.doubleClick)
        {
            solved = true;
            IM.InputConsumed = true;
        }
    }
}
