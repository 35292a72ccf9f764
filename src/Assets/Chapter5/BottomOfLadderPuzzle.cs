/*
 * Double-clicking the viewing chamber solves the puzzle and moves the camera along the
 * LadderToView track over 3 s toward the next puzzle's default view.
 */
using UnityEngine;

public class BottomOfLadderPuzzle : Puzzle
{
	// constants
	const float transitionTime = 3.0f;

	// objects
	public GameObject viewingChamber;

	// variables
	bool splineMovementDone;

    public override void DoStart()
     
	{
		Utilities.AddBoxCollider(viewingChamber);
	}

    public override void LoadPuzzle()
        
	{
		// don't do anything
	}

    public override void DoActiveUpdate()
      
	{
		if (!IM.InputConsumed && IM.doubleClick && IM.ClickedObject == viewingChamber)
		{
			solved = true;
			IM.InputConsumed = true;
			// Cleared before the track starts, so Done stays false until SplineMovementDone runs.
			splineMovementDone = false;
			chapter.FollowCustomCameraTrack((int)zK_Chapter5CameraTransitions.CameraTrack.LadderToView, transitionTime, laterPuzzles[0].defaultCameraView.gameObject, SplineMovementDone);
		}
	}

	void SplineMovementDone()
		
	{
		splineMovementDone = true;
	}

    public override bool Done()
       
	{
		return solved && splineMovementDone;
	}
}
