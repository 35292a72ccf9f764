/*
 * Runs a puzzle where a controller sits behind two hinged doors and three rings must each end up
 * within 10 degrees of zero on their local y axis. DoStart registers the controller as an
 * inventory item, builds the door and ring animations, and wraps each ring in a Rotate helper
 * whose stop callback checks for a solution. StartPuzzle zooms the camera in, and the EndEntering
 * that follows plays the door animation. After a solve the rings animate to zero and the camera
 * zooms out, and Done stays false until that zoom-out has finished.
 */
using UnityEngine;

public class ControllerPuzzle : Puzzle
{
	/// <summary>
	/// Shared by the lift animation and LiftController, so a loaded game puts the controller where
	/// the animation would have left it.
	/// </summary>
	const float controllerLiftOffset = 0.00005F;
	const float doorRotationDegrees = 27; // same value for both doors, just in opposite directions
	
	// how many rings on Zeta's controller
	const int numRings = 3;
	
	// how many degrees does each ring have to be within to achieve a solution
	const float achievalDegrees = 10;

	/// <summary>
	/// Set only by StartPuzzle and cleared by the next EndEntering, so the door animation plays on
	/// that zoom-in and not on later ones.
	/// </summary>
	bool startingPuzzle;
	Animate startingAnimation;
	
	/// <summary>
	/// True from a solve until EndLeaving; Done() reports false meanwhile, so anything waiting on
	/// this puzzle waits for the camera to leave.
	/// </summary>
	bool leavingPuzzleAfterSolved;
	
	public GameObject controller;
	InventoryItem controllerInventoryItem;
	public GameObject controllerDoor0;
	public GameObject controllerDoor1;
	public GameObject[] rings;

	Animate ringAnimation;
	
	// degree offsets for each ring
	float[] ringOffsets = new float[] {60.0F, 150.0F, 250.0F};
	
	Rotate[] ringRotaters = new Rotate[numRings];
	
	public override void DoStart()
	{
		Utilities.AddBoxCollider(controller);
		controllerInventoryItem = new InventoryItem(
			InventoryItemId.Controller, controller, Controller.icon);
		controllerInventoryItem.CanPickUpCustom = CanPickUpController;
		controllerInventoryItem.iconSmall = Controller.iconSmall;
		InventoryManager.instance.RegisterController(controllerInventoryItem);
	
		CreateStartingAnimation();
		
		CreateRingAnimation();
	
		for ( int i = 0; i < numRings; i++ )
		{
			Utilities.AddMeshCollider(rings[i]);
			ringRotaters[i] = new Rotate(rings[i], Vector3.up);
			ringRotaters[i].StoppedRotatingCallback = StoppedRotating;
			ringRotaters[i].helperId = i;
		}
	}

	public override void LoadPuzzle()
	{
	
		// The doors and controller jump straight to the end pose of startingAnimation instead of
		// replaying it.
		if ( earlierPuzzles[0].Done() )
		{
			OpenControllerDoors();
			LiftController();
		}
		
		// Saved angles are applied only while the puzzle is unsolved; a missing key falls back to
		// ringOffsets, so ring1, for example, starts at 150.
		if ( !solved )
		{
			// rotate the rings to their previous locations, or start locations if not found
			for ( int i = 0; i < numRings; i++ )
			{
				rings[i].transform.localEulerAngles =
					Vector3.up * SavedGame.Get(this, "ring" + i, ringOffsets[i]);
			}
		}
	}
	
	public override void SavePuzzle()
	{
		for ( int i = 0; i < numRings; i++ )
		{
			SavedGame.Set(this, "ring" + i, rings[i].transform.localEulerAngles.y);
		}
	}
	
	public override void ResetPuzzle()
	{
		for ( int i = 0; i < numRings; i++ )
		{
			// With the keys gone, the next LoadPuzzle places the rings at ringOffsets.
			SavedGame.DeleteKey(this, "ring" + i);
		}
	}
	
	public override void DoActiveUpdate()
	{
		for ( int i = 0; i < numRings; i++ )
		{
			ringRotaters[i].ActiveUpdate();
		}
	}

	public override void DoUpdate()
	{
		startingAnimation.Update();
		ringAnimation.Update();
		
		for ( int i = 0; i < numRings; i++ )
		{
			ringRotaters[i].Update();
		}
	}
	
	void StoppedRotating(Rotate rotate)
	{
		// check for rings that are within the specified degrees
		bool solved = true;
		for ( int i = 0; i < numRings; i++ )
		{
			// DeltaAngle maps the 0..360 Euler value into -180..180, so 355 counts as -5 and
			// passes, while the starting angles of 60, 150 and 250 all fail.
			if ( Mathf.Abs(Mathf.DeltaAngle(0, rings[i].transform.localEulerAngles.y)) > achievalDegrees )
			{
				solved = false;
				break;
			}
		}
		
		if ( solved )
		{
			// The local solved hides the field, so this. is needed to mark the puzzle itself
			// solved.
			this.solved = true;
			leavingPuzzleAfterSolved = true;
			ringAnimation.Start();
			
			for ( int i = 0; i < numRings; i++ )
			{
				ringRotaters[i].Drop();
			}
		}
	}
	
	void CreateStartingAnimation()
	{
		startingAnimation = new Animate();
		
		Animate animation0 = new Animate(controllerDoor0, 2);
		animation0.SetRotationOffset(Vector3.forward * -doorRotationDegrees);
		animation0.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5F);
		startingAnimation.AddChild(animation0);
		
		Animate animation1 = new Animate(controllerDoor1, 2);
		animation1.SetRotationOffset(Vector3.forward * doorRotationDegrees);
		startingAnimation.AddChild(animation1);

		// offset the controller as if it were sitting on a saucer
		Animate animation2 = new Animate(controller, 1);
		animation2.SetPositionOffset(Vector3.up * controllerLiftOffset);
		// Attached under the second door's animation rather than under the root.
		animation1.AddChild(animation2);
	}
	
	void CreateRingAnimation()
	{
		ringAnimation = new Animate();
	
		Animate lastAnimation = null;
		for ( int i = 0; i < numRings; i++ )
		{
			lastAnimation = new Animate(rings[i], 1);
			lastAnimation.SetRotation(Vector3.zero);
			ringAnimation.AddChild(lastAnimation);
		}
		// Only the last ring's animation gets the done callback, which zooms the camera out; with
		// three rings lastAnimation is never null here.
		lastAnimation.AnimationDone = RingAnimationDone;
	}
	
	void RingAnimationDone(Animate animation)
	{
		CameraViewManager.instance.ZoomOut();
	}

	public override bool Done()
	{
		return base.Done() && !leavingPuzzleAfterSolved;
	}

	public void StartPuzzle()
	{
		startingPuzzle = true;
		
		CameraViewManager.instance.ZoomIn(defaultCameraView);
	}

	public override void EndEntering(
		CameraView oldCameraView,
		CameraView newCameraView,
		ZoomType zoomType
		)
	{
		if ( startingPuzzle )
		{
			startingPuzzle = false;
			IM.AllowInput = true;
			startingAnimation.Start();
		}
	}
	
	public override void EndLeaving(
		CameraView oldCameraView,
		CameraView newCameraView,
		ZoomType zoomType
		)
	{
		leavingPuzzleAfterSolved = false;
	}
	
	void OpenControllerDoors()
	{
		// Adds to the current angles, so it assumes the doors are still closed when LoadPuzzle
		// calls it.
		controllerDoor0.transform.localEulerAngles += Vector3.forward * -doorRotationDegrees;
		controllerDoor1.transform.localEulerAngles += Vector3.forward * doorRotationDegrees;
	}
	
	void LiftController()
	{
		controller.transform.localPosition += Vector3.up * controllerLiftOffset;
	}
	
	bool CanPickUpController(InventoryItem _controllerInventoryItem)
	{
		return earlierPuzzles[0].Done();
	}
}
