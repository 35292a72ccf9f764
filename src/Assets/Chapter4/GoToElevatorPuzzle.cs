/*
 * Carries the camera down in an elevator. If the first earlier puzzle is solved when the view
 * finishes entering, the new view's camera object is parented to the elevator, which moves to
 * local Z -8.69 over 5 s.
 */
using UnityEngine;

public class GoToElevatorPuzzle : Puzzle
{
	// constants
	const float elevatorLoweredZ = -8.69f;

	// objects
	public GameObject elevator;
	Animate elevatorAnimation;
	Transform cameraTargetParent;

	public override void DoStart()
		
	{
		elevatorAnimation = new Animate(elevator, 5.0f);
		elevatorAnimation.SetPosition(elevatorLoweredZ, Vector3.forward);
		cameraTargetParent = defaultCameraView.transform.parent;
	}

    public override void LoadPuzzle()
        
	{
		// Puts the default view back under the parent saved in DoStart, undoing the move onto the
		// elevator.
		defaultCameraView.transform.parent = cameraTargetParent;
	}

    public override void DoUpdate()
        
	{
		elevatorAnimation.Update();		
	}

    public override void EndEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
                
	{
		solved = earlierPuzzles[0].Solved();
		if (solved)
		{
			newCameraView.parent = null;
			newCameraView.cameraViewGameObject.transform.parent = elevator.transform;
			elevatorAnimation.Start();
		}
	}

    public override bool Done()
        
	{
		// Done also waits for the ride to finish.
		return base.Done() && elevatorAnimation.Done;
	}
}
