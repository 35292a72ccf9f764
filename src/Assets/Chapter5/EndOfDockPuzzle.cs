/*
 * Solved by an unconsumed double-click on the hull or the lid, which is then consumed; only the
 * hull gets a box collider here.
 */
using UnityEngine;

public class EndOfDockPuzzle : Puzzle
{
	// constants
	const float transitionTime = 5.0f;

	// objects
	public GameObject hull;
	public GameObject lid;

    public override void DoStart()
       
	{
		Utilities.AddBoxCollider(hull);
	}

    public override void LoadPuzzle()
      
	{
		// don't do anything
	}

    public override void DoActiveUpdate()
        
	{
		if (!IM.InputConsumed && IM.doubleClick)
		{
			if (IM.ClickedObject == hull || IM.ClickedObject == lid)
			{
				solved = true;
				IM.InputConsumed = true;
			}
		}
	}
}
