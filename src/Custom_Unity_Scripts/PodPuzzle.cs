using UnityEngine;

public class PodPuzzle : Puzzle
{
	enum Pod { Left = 0, Right = 1, Bottom = 2 };
	const int numPieces = 3;
	const int numDoorWedges = 6;

	enum PodState { Table, Inventory, Inserted };

	//canned constants
	#region constants
	// from upper bay to lower bay, target local position offsets are 0.0013, 0.0013, and 0.002
	const float topBaysTargetOffset = 0.0013f;
	const float bottomBayTargetOffset = 0.002f;

	const float ejectButtonAvailableZ = 0.00017f;
	const float ejectButtonUnavailableZ = 0.00015f;
	//how far back to push the ejection button
	const float ejectButtonOffsetZ = 0.00002f;

	//the way the lip of the door moves is the same across all 6 pods
	const float doorLipOffsetZ = -0.00008f;
	//delay opening and closing to be a little more dramatic
	const float doorOpeningDelayMultiplier = 1.5f;
	const float doorClosingDelayMultiplier = 0.75f;
	const float wedgeTranslateY = 0.00002f;
	const float podEjectY = -0.003f;
	#endregion
	
	//if true, the saved state of the puzzle is reset when it is loaded
	bool DEBUG_RESET = false;
	

	//pod sets: three physical pieces, each has a bay, each bay has a door with 6 wedges
	public GameObject[] podsLRB = new GameObject[numPieces];
	public GameObject[] podDoors = new GameObject[numPieces];
	public GameObject[] podCameraTargets = new GameObject[numPieces];
	public GameObject[] podPuzzleLocations = new GameObject[numPieces];
	public GameObject[] podButtons = new GameObject[numPieces];

	public Texture2D[] podIcons = new Texture2D[numPieces];

	//the degree to which the wedges must be rotated as they open -
	//set up so 0, 1, and 2 are the first three to move, then 3, 4, and 5
	float[] wedgeRotations = new float[numDoorWedges] { -30, -60, -90, 90, 60, 30 };

	//the y-axis translation amount for door wedges while the rotations occur
	float[] wedgeTranslations = new float[numDoorWedges] { 0, .00002f, .00004f, .00004f, .00002f, 0f };

	//variables to track the pod status, position, and open/close animations
	PodState[] podStates = new PodState[numPieces];
	Vector3[] bayLocalPositions = new Vector3[numPieces];
	Vector3[] doorWedgeLocalPositions = new Vector3[numPieces];
	Animate[] openDoorAnimation = new Animate[numPieces];
	Animate[] closeDoorAnimation = new Animate[numPieces];
	float ejectButtonAnimationPeriod = 1.0f;
	Animate[] ejectAnimations = new Animate[numPieces];
	float ejectAnimationPeriod = 1.0f;
	float doorWedgeRotationAnimationPeriod = 1.0f;
	float doorWedgePositionAnimationPeriod = 1.0f;
	float doorLipAnimationPeriod = 1.0f;

	GameObject droneBody;

	DragAndDrop dragAndDrop;

	bool zoomedIn = false;


	//called when the puzzle is first initialized  every time the level is reset
	public override void DoStart()
	{
		dragAndDrop = new DragAndDrop(this, numPieces, podsLRB, podPuzzleLocations);
		dragAndDrop.icons = podIcons;
		dragAndDrop.PieceReady = PieceReady;
        dragAndDrop.PieceSolved = PieceSolved;
		dragAndDrop.DroppedObjectAnimationDone = DroppedObjectAnimationDone;
		dragAndDrop.maxDropDistanceThreshold = 0.05f;
		// Targets start 0.005 below each piece's location.
		dragAndDrop.SetTargetLocationsToPieceLocations(Vector3.down * 0.005f);
		
		//Assign the targets for each drop target
		dragAndDrop.dropTargets[(int)Pod.Left].Add(dragAndDrop.dropTargets[(int)Pod.Right][0]);
		dragAndDrop.dropTargets[(int)Pod.Left].Add(dragAndDrop.dropTargets[(int)Pod.Bottom][0]);
		dragAndDrop.dropTargets[(int)Pod.Right].Add(dragAndDrop.dropTargets[(int)Pod.Left][0]);
		dragAndDrop.dropTargets[(int)Pod.Right].Add(dragAndDrop.dropTargets[(int)Pod.Bottom][0]);
		dragAndDrop.dropTargets[(int)Pod.Bottom].Add(dragAndDrop.dropTargets[(int)Pod.Left][0]);
		dragAndDrop.dropTargets[(int)Pod.Bottom].Add(dragAndDrop.dropTargets[(int)Pod.Right][0]);
		
		dragAndDrop.AddBoxColliders();
		// Pods placed in bays are reparented under this object, the parent of the first pod.
		droneBody = podsLRB[0].transform.parent.gameObject;

		//set up bays, doors, and eject button
		for (int bayIndex = 0; bayIndex < numPieces; bayIndex++)
		{
			//eject buttons need box colliders added in code
			podButtons[bayIndex].AddComponent<BoxCollider>();

			//set up the opening animation - eject button moves back, followed by all 6 wedges moving simultaneously ('winding down')
			openDoorAnimation[bayIndex] = new Animate();
			Animate ejectButtonAnimation = new Animate(podButtons[bayIndex], ejectButtonAnimationPeriod);
			ejectButtonAnimation.SetPositionOffset(Vector3.back * ejectButtonOffsetZ);
			openDoorAnimation[bayIndex].AddChild(ejectButtonAnimation);

			for (int wedgeIndex = 0; wedgeIndex < numDoorWedges; wedgeIndex++)
			{
				//each wedge does the same, but in synch
				Animate wedgePositionAnimation = new Animate(podDoors[bayIndex].transform.GetChild(wedgeIndex).gameObject, doorWedgePositionAnimationPeriod);
				wedgePositionAnimation.SetPositionOffset(Vector3.up * wedgeTranslations[wedgeIndex]);
				openDoorAnimation[bayIndex].AddChild(wedgePositionAnimation);

				//the first 3 wedges rotate, then pause, then the last 3 rotate
				float wedgeAnimationPeriod = ((wedgeIndex <= 2) ? (wedgeIndex + 1) : (numDoorWedges - wedgeIndex)) * doorWedgeRotationAnimationPeriod / 3;
				float wedgeAnimationDelay = ((wedgeIndex <= 2) ? (2 - wedgeIndex) : (wedgeIndex - (numDoorWedges / 2))) * doorWedgeRotationAnimationPeriod / 3 * doorOpeningDelayMultiplier;

				Animate wedgeRotationAnimation = new Animate(podDoors[bayIndex].transform.GetChild(wedgeIndex).gameObject, wedgeAnimationPeriod, wedgeAnimationDelay);
				wedgeRotationAnimation.SetRotationOffset(Vector3.up * wedgeRotations[wedgeIndex]);
				wedgePositionAnimation.AddChild(wedgeRotationAnimation);

				//once the door wedges are done rotating, trigger the door lip to move back. Add it to the same object as the last wedge
				if (wedgeIndex == 5)
				{
					Animate openLipAnimation = new Animate(podDoors[bayIndex], doorLipAnimationPeriod, 0.0f, OpenDoorAnimationDone, bayIndex);
					openLipAnimation.SetPositionOffset(Vector3.forward * doorLipOffsetZ);
					wedgeRotationAnimation.AddChild(openLipAnimation);
				}
			}
			
			//set up the closing animation - door lip moves forward, followed by wedges all moving simultaneously, then eject button moves forward
			closeDoorAnimation[bayIndex] = new Animate();
			Animate ejectButtonCloseAnimation = new Animate(podButtons[bayIndex], ejectButtonAnimationPeriod);
			ejectButtonCloseAnimation.SetPositionOffset(Vector3.forward * ejectButtonOffsetZ);
			closeDoorAnimation[bayIndex].AddChild(ejectButtonCloseAnimation);

			Animate closeLipAnimation = new Animate(podDoors[bayIndex], doorLipAnimationPeriod);
			closeLipAnimation.SetPositionOffset(Vector3.back * doorLipOffsetZ);

			closeDoorAnimation[bayIndex].AddChild(closeLipAnimation);

			for (int wedgeIndex = 0; wedgeIndex < numDoorWedges; wedgeIndex++)
			{
				//the first 3 wedges rotate, then pause, then the last 3 rotate
				float wedgeAnimationPeriod = ((wedgeIndex <= 2) ? (wedgeIndex + 1) : (numDoorWedges - wedgeIndex)) * doorWedgeRotationAnimationPeriod / 3;
				// Closing delays are 0, 0.25, 0.5, 0.5, 0.25 and 0. Rotation ends at 0.33, 0.92,
				// 1.5, 1.5, 0.92 and 0.33, so wedges 2 and 3 finish last.
				float wedgeAnimationDelay = ((wedgeIndex <= 2) ? (wedgeIndex) : (numDoorWedges - (1 + wedgeIndex))) * doorWedgeRotationAnimationPeriod / 3 * doorClosingDelayMultiplier;

				//each wedge does the same, but in synch
				Animate wedgeAnimation = new Animate(podDoors[bayIndex].transform.GetChild(wedgeIndex).gameObject, wedgeAnimationPeriod, wedgeAnimationDelay);
				wedgeAnimation.SetRotationOffset(Vector3.down * wedgeRotations[wedgeIndex]);

				closeLipAnimation.AddChild(wedgeAnimation);

				//position animation contains a delay so that the wedge is rotated back to its original rotation before moving ('winding up')
				//no need to animate back along the same path because they should be in the door bay anyways
				Animate wedgeDownAnimation = new Animate(podDoors[bayIndex].transform.GetChild(wedgeIndex).gameObject, doorWedgePositionAnimationPeriod, wedgeAnimationDelay + wedgeAnimationPeriod);
				wedgeDownAnimation.SetPositionOffset(Vector3.down * wedgeTranslations[wedgeIndex]);
				closeLipAnimation.AddChild(wedgeDownAnimation);

				//once the last wedge is done moving down, reset the puzzle checking function
				if (wedgeIndex == 2)
				{
					wedgeDownAnimation.AnimationDone = CloseDoorAnimationDone;
				}
			}


			//set up ejection animation - pod eject
			ejectAnimations[bayIndex] = new Animate(podsLRB[bayIndex], ejectAnimationPeriod, 0.0f, EjectAnimationDone, bayIndex);
			// podEjectY is negative, so this moves the pod 0.003 down along local Y.
			ejectAnimations[bayIndex].SetPositionOffset(Vector3.up * podEjectY);

			//store the bay and door local positions
			bayLocalPositions[bayIndex] = podsLRB[bayIndex].transform.localPosition;
			// Stored so InitDoorOpen can set an absolute open position rather than adding to the
			// current one.
			doorWedgeLocalPositions[bayIndex] = podDoors[bayIndex].transform.localPosition;
		}
	}
	
	//called when the puzzle is loaded from a saved game
	public override void LoadPuzzle()
	{
		//for testing
		if (DEBUG_RESET)
		{
			// solved is cleared first. ResetPuzzle only deletes keys, so the reads below fall back
			// to their defaults.
			solved = false;
			ResetPuzzle();
		}

		//if the puzzle has been solved, no need to update
		if (solved)
		{
			return;
		}

		//check the states of the pods
		for (int index = 0; index < numPieces; index++)
		{
			// -1 means the pod is in no bay, the same marker CheckSolution tests.
			int bayIndex = SavedGame.Get(this, "podInBay" + index, -1);
			podStates[index] = (PodState)SavedGame.Get(this, "podState" + index, (int)PodState.Table);

			// Any state other than Table counts as placed in bayIndex.
			dragAndDrop.SetPieceSolved(index, podStates[index] != PodState.Table, bayIndex);
		}

		CheckSolution();
	}

	//called when the puzzle is reset back to the zero state
	public override void ResetPuzzle()
	{
		for (int podIndex = 0; podIndex < numPieces; podIndex++)
		{
			SavedGame.DeleteKey(this, "podState" + podIndex);
			SavedGame.DeleteKey(this, "podInBay" + podIndex);
		}
	}
	
	//called when the game is saved
	public override void SavePuzzle()
	{
		for (int podIndex = 0; podIndex < numPieces; podIndex++)
		{
			SavedGame.Set(this, "podState" + podIndex, (int)podStates[podIndex]);
			// -1 is saved when the pod is in no bay.
			SavedGame.Set(this, "podInBay" + podIndex, dragAndDrop.pieceToDropTarget[podIndex]);
		}
	}
	
	public void SetUpTabletop()
	{
        //distribute the pieces around the puzzle area
		dragAndDrop.DistributePieces();
        dragAndDrop.EnableBoxColliders();

		for (int podIndex = 0; podIndex < numPieces; podIndex++)
		{
			//if the drop target is available, set its button back, otherwise forward
			Vector3 buttonLocalPos = podButtons[podIndex].transform.localPosition;
			// An empty bay puts the button at ejectButtonUnavailableZ (0.00015). That is exactly
			// ejectButtonOffsetZ (0.00002) behind 0.00017, where the opening animation leaves it.
			buttonLocalPos.z = dragAndDrop.dropTargets[podIndex][0].available ? ejectButtonUnavailableZ : ejectButtonAvailableZ;
			podButtons[podIndex].transform.localPosition = buttonLocalPos;
            
            //if its drop target is available, need to set the door wedges to an open position
			if (dragAndDrop.dropTargets[podIndex][0].available)
			{
				InitDoorOpen(podIndex);
			}
			
			//if the corresponding dragAndDrop piece has not been solved, reset its parent
			if (!dragAndDrop.GetPieceSolved(podIndex))
			{
                // Unplaced pods go back under the parent of the table locations.
                dragAndDrop.pieces[podIndex].transform.parent = podPuzzleLocations[0].transform.parent;
			}
			
			//if the pod is in the proper position, move the drop target towards the front of the bay
			UpdateDropTargetPosition(podIndex, dragAndDrop.dropTargets[podIndex][0].available);
		}
	}

    public override void DoActiveUpdate()
	{
		//send the player input to the dad object
		dragAndDrop.ActiveUpdate();

		// Button clicks count only while zoomed into the puzzle.
		if (zoomedIn && !IM.InputConsumed && IM.downThisFrame)
		{
			GameObject clickedObject = Utilities.GetClickedGameObject(IM.position);
			for (int bayIndex = 0; bayIndex < numPieces; bayIndex++)
			{
				// Ignore clicks on an empty bay and while either door animation is still running,
				// so the animations never restart midway.
				if (clickedObject == podButtons[bayIndex] && !dragAndDrop.dropTargets[bayIndex][0].available && openDoorAnimation[bayIndex].Done && closeDoorAnimation[bayIndex].Done)
				{
					IM.InputConsumed = true;
					openDoorAnimation[bayIndex].Start();
					// This takes the piece in the bay, which can be a different pod from bayIndex,
					// because any pod can drop into any bay.
					SetPodState(dragAndDrop.dropTargets[bayIndex][0].indexOfCurrentPiece, PodState.Table);
					UpdateDropTargetPosition(bayIndex, true);
					break;
				}
			}
		}
	}
	
	public override void DoUpdate()
	{
		//check if any of the pieces are near enough to their targets which allows them 
		//to be placed automatically also positions the table items
		dragAndDrop.Update();

		for (int bayIndex = 0; bayIndex < numPieces; bayIndex++)
		{
			openDoorAnimation[bayIndex].Update();
			closeDoorAnimation[bayIndex].Update();
			ejectAnimations[bayIndex].Update();
		}
	}


	bool PieceReady(GameObject piece, int podIndex)
    {
		// Pods already inserted cannot be picked up until ejected.
		return podStates[podIndex] != PodState.Inserted;
	}
	
	void PieceSolved(GameObject piece, int podIndex, DropTarget dropTarget)
    {
		piece.transform.parent = droneBody.transform;
		SetPodState(podIndex, PodState.Inserted);
        UpdateDropTargetPosition(dropTarget.pieceIndex, false);
	}

	void DroppedObjectAnimationDone(GameObject piece, int podIndex)
	{
		if (dragAndDrop.GetPieceSolved(podIndex))
		{
			// Close the door of the bay the piece landed in, not the bay with the piece's own
			// index.
			closeDoorAnimation[dragAndDrop.pieceToDropTarget[podIndex]].Start();
		}
	}

	void SetPodState(int podIndex, PodState newPodState)
	{
		podStates[podIndex] = newPodState;
	}
	
	void UpdateDropTargetPosition(int bayIndex, bool frontOfBay)
	{
		if (frontOfBay)
		{
			// The target moves down 0.002 for the bottom bay and 0.0013 for the two top bays.
			dragAndDrop.dropTargets[bayIndex][0].target.transform.localPosition = bayLocalPositions[bayIndex] + (Vector3.down * (bayIndex == (int)Pod.Bottom ? bottomBayTargetOffset : topBaysTargetOffset));
		}
		else
		{
			dragAndDrop.dropTargets[bayIndex][0].target.transform.localPosition = bayLocalPositions[bayIndex];
		}
	}

	void EjectAnimationDone(Animate animation)
	{
		// ejectAnimations are built per pod, so helper here is the pod index.
		int bayIndex = (int)animation.helper;
		dragAndDrop.pieces[bayIndex].transform.parent = podPuzzleLocations[0].transform.parent;
		dragAndDrop.SetPieceSolved(bayIndex, false);
		dragAndDrop.ReturnToPuzzleLocation(animation.gameObject, bayIndex);
	}

	void InitDoorOpen(int bayIndex)
	{
		// Same lip offset the opening animation applies, so a restored bay matches one opened in
		// play.
		podDoors[bayIndex].transform.localPosition = doorWedgeLocalPositions[bayIndex] + (Vector3.forward * doorLipOffsetZ);
		for (int wedgeIndex = 0; wedgeIndex < numDoorWedges; wedgeIndex++)
		{
			// Sets the open pose directly, without animating, for bays that are empty on setup.
			podDoors[bayIndex].transform.GetChild(wedgeIndex).localRotation = Quaternion.AngleAxis((wedgeIndex < (numDoorWedges / 2)) ? -30 : 180, Vector3.up);
			podDoors[bayIndex].transform.GetChild(wedgeIndex).localPosition = (Vector3.up * wedgeTranslations[wedgeIndex]);
		}
	}
	
	void OpenDoorAnimationDone(Animate animation)
	{
		// helper is the bay index given when the lip animation was built.
		int bayIndex = (int)animation.helper;

		// Zoom out only if the camera is on this bay.
		if (CameraViewManager.instance.currentCameraView.cameraViewGameObject == podCameraTargets[bayIndex])
		{
			CameraViewManager.instance.ZoomOut();
		}

		int pieceIndex = dragAndDrop.dropTargets[bayIndex][0].indexOfCurrentPiece;
		// Eject whichever pod sits in this bay.
		ejectAnimations[pieceIndex].Start();
    }
	
	void CloseDoorAnimationDone(Animate animation)
	{
		CheckSolution();
    }
	
	private void CheckSolution()
	{
		// If any pod is out of a bay, return and leave solved as it was.
		for (int podIndex = 0; podIndex < numPieces; podIndex++)
		{
			if (dragAndDrop.pieceToDropTarget[podIndex] == -1)
			{
				return;
			}
		}
		
		solved = true;
		// Solved only when pod i sits in bay i for all three.
		for (int targetIndex = 0; targetIndex < numPieces; targetIndex++)
		{
			if (dragAndDrop.pieceToDropTarget[targetIndex] != targetIndex)
			{
				solved = false;
				Debug.Log("Item " + targetIndex + " is in the incorrect bay -- turn light red");
            }
			else
			{
				Debug.Log("Item " + targetIndex + " is in the correct bay -- turn light green");
			}
		}
	}

	public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
	{
		zoomedIn = true;
	}

	public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
	{
		zoomedIn = false;
	}
	
	public override void DebugSetSolved(bool _solved)
	{
		base.DebugSetSolved(_solved);
		if (solved)
        {
			for (int podIndex = 0; podIndex < numPieces; podIndex++)
			{
				// The target is moved back to the bay position before its transform is copied onto
				// the pod.
				podsLRB[podIndex].transform.parent = droneBody.transform;
				UpdateDropTargetPosition(podIndex, false);
				Utilities.CopyTransform(dragAndDrop.dropTargets[podIndex][0].target, podsLRB[podIndex]);
			}
		}
		else
        {
			SetUpTabletop();
        }
    }
}
