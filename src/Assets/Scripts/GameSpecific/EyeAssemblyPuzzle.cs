/*
 * Runs a six-piece assembly puzzle. Pieces are dragged from the tabletop onto their drop targets
 * in a fixed order, then turned by hand until they seat. DragAndDrop handles picking up and
 * dropping pieces. A successful drop marks the piece solved, starts a slow idle spin and enables
 * its collider, and DoActiveUpdate then passes input to that piece's Rotate helper. Releasing a
 * rotator within 10 degrees of the piece's starting local rotation seats it and plays a
 * click-and-return animation. CanDrop accepts a piece only after the one before it is dropped and
 * seated, so seating the last piece solves the puzzle and enables the broken eye's collider.
 * DoStart must run before LoadPuzzle and SetUpTabletop, which use the helpers it builds.
 */
using UnityEngine;
using System.Collections.Generic;

public class EyeAssemblyPuzzle : Puzzle {

	private const int numPieces = 6;

    private const float seatingHeight = 0.00005f;
    /// <summary>
    /// Largest angle, in degrees, between a released piece's rotation and its target for it to
    /// seat. For example, 8 degrees off seats and 12 does not.
    /// </summary>
    private const float successDeltaAngle = 10f;
    private bool DEBUG_RESET = false;

	/// <summary>
	/// The order matches the piece arrays and the drop order: index 0 (Key) can always be dropped,
	/// and index 5 (IrisRing) is seated last and solves the puzzle.
	/// </summary>
	private enum EyePieces {Key, Wedge, Iris, Spokes, Lens, IrisRing};
	/// <summary>
	/// Z angle per piece, indexed like EyePieces, applied both to its puzzle location and to its
	/// tabletop drop target.
	/// </summary>
	private float[] pieceRotations = {-160f, 100f, 50f, -110f, 150f, -60f};
	
	public GameObject[] eyePieces = new GameObject[numPieces];
	public GameObject brokenEye;
	public GameObject[] eyePiecePuzzleLocations = new GameObject[numPieces];
	public EyePlacementPuzzle eyePlacementPuzzle;
	
	private DragAndDrop dragAndDrop;
    private Rotate[] rotatePieces = new Rotate[numPieces];
    private bool[] seated = new bool[numPieces];
    private Animate[] seatingAnimations = new Animate[numPieces];
    /// <summary>
    /// Each piece's local rotation at DoStart. It is both the rotation the player must turn the
    /// piece back to and the rotation the seating animation returns to.
    /// </summary>
    private Quaternion[] targetSeatingRotation = new Quaternion[numPieces];
    private Vector3[] originalLocalPositions = new Vector3[numPieces];
	private TransformOnly[] startingLocations;
    /// <summary>
    /// Set when a piece drops into place and cleared when the player starts rotating it. It is
    /// saved so the idle spin resumes after loading.
    /// </summary>
    private bool[] slowlySpin = new bool[numPieces];
	
	private Dictionary<EyePieces, aldaNor_LightingInterface.PorchTableItem> shadowMapping;

    public EyeAssemblyPuzzle() {
        shadowMapping = new Dictionary<EyePieces, aldaNor_LightingInterface.PorchTableItem>  {
            {EyePieces.Key,     aldaNor_LightingInterface.PorchTableItem.EyeKey},
            {EyePieces.Wedge,   aldaNor_LightingInterface.PorchTableItem.EyeWedge},
            {EyePieces.Iris,    aldaNor_LightingInterface.PorchTableItem.EyeIris},
            {EyePieces.Spokes,  aldaNor_LightingInterface.PorchTableItem.EyeSpokes},
            {EyePieces.Lens,    aldaNor_LightingInterface.PorchTableItem.EyeLens},
            {EyePieces.IrisRing,aldaNor_LightingInterface.PorchTableItem.EyeIrisRing}
        };
    }
	public override void DoStart() {
		for (int i = 0; i < numPieces; i++) {
			rotatePieces[i] = new Rotate(eyePieces[i], Vector3.forward);
			rotatePieces[i].helperId = i;
			rotatePieces[i].StartedRotatingCallback = RotatorStarted;
            rotatePieces[i].StoppedRotatingCallback = RotatorDropped;
			targetSeatingRotation[i] = eyePieces[i].transform.localRotation;
			originalLocalPositions[i] = eyePieces[i].transform.localPosition;
			eyePiecePuzzleLocations[i].transform.localEulerAngles = Vector3.forward * pieceRotations[i];
			slowlySpin[i] = false;
		}
		
		// Must follow the loop so the animations capture the same rotations and positions that
		// were just recorded.
		CreateSeatingAnimations();

		dragAndDrop = new DragAndDrop(this, numPieces, eyePieces, eyePiecePuzzleLocations);
		dragAndDrop.minDropDistanceThreshold = 0.01f;
		dragAndDrop.maxDropDistanceThreshold = 0.01f;
	    dragAndDrop.pickUpDistance = 0.03f;
		dragAndDrop.PieceSolved = PieceSolved;
        dragAndDrop.CanDrop = CanDrop;
        dragAndDrop.DroppedObjectAnimationDone = DroppedObjectAnimationDone;
        dragAndDrop.PiecePickedUp = PiecePickedUp;
        dragAndDrop.PieceDropped = PieceDropped;
		dragAndDrop.AddBoxColliders();
	}

    public override void LoadPuzzle() {
        if (DEBUG_RESET) {
			solved = false;
            ResetPuzzle();
		}
		
		for (int i = 0; i < numPieces; i++) {
			// A piece counts as dropped if its own key says so or the whole puzzle is solved.
			bool isSolved = SavedGame.Get(this, "pieceSolved" + i, false) || solved;
			dragAndDrop.SetPieceSolved(i, isSolved);
            // When no key exists, the seated flag falls back to the puzzle's solved flag.
            seated[i] = SavedGame.Get(this, "pieceSeated" + i, false || solved);
			// Only pieces that are still loose on the table cast a shadow.
			aldaNor_LightingInterface.ShowItemShadow(shadowMapping[(EyePieces) i], !isSolved);
            slowlySpin[i] = SavedGame.Get(this, "slowlySpin" + i, false);
		}
	}

    public override void ResetPuzzle() {
		for (int i = 0; i < numPieces; i++) {
			SavedGame.DeleteKey(this, "pieceSolved" + i);
            SavedGame.DeleteKey(this, "pieceSeated" + i);
			SavedGame.DeleteKey(this, "slowlySpin" + i);
        }
    }

    public override void SavePuzzle() {
		for (int i = 0; i < numPieces; i++) {
			SavedGame.Set(this, "pieceSolved" + i, dragAndDrop.GetPieceSolved(i));
            SavedGame.Set(this, "pieceSeated" + i, seated[i]);
			SavedGame.Set(this, "slowlySpin" + i, slowlySpin[i]);
		}
    }

    public void SetUpTabletop() {
		// Starting transforms are captured on the first call only, so later calls lay pieces out
		// against the same snapshot rather than wherever they have since moved.
		if (startingLocations == null) {
			startingLocations = new TransformOnly[numPieces];
			for (int i = 0; i < numPieces; i++) {
				startingLocations[i] = new TransformOnly(eyePieces[i]);
			}
		}
		dragAndDrop.SetTargetLocations(startingLocations, Vector3.forward * seatingHeight);
        for (int i = 0; i < numPieces; i++) {
            // Each piece's first drop target is pushed 0.005 units along its own forward axis and
            // turned to the piece's table angle.
            dragAndDrop.dropTargets[i][0].target.transform.position += dragAndDrop.dropTargets[i][0].target.transform.forward * 0.005f;
			dragAndDrop.dropTargets[i][0].target.transform.localEulerAngles = Vector3.forward * pieceRotations[i];
		}
		dragAndDrop.DistributePieces();
		for (int i = 0; i < numPieces; i++) {
            // After DistributePieces, seated pieces are put back in their assembled pose.
            if (seated[i]) {
                eyePieces[i].transform.localPosition = originalLocalPositions[i];
                eyePieces[i].transform.localRotation = targetSeatingRotation[i];
            }
            // Only pieces that can still be dragged keep a collider.
            eyePieces[i].collider.enabled = !solved && !seated[i];
		}
	}

    public override void DoActiveUpdate() {
        dragAndDrop.ActiveUpdate();
		for (int i = 0; i < numPieces; i++) {
            // A piece takes rotation input only once it has been dropped, its drop animation has
            // finished and it is not yet seated.
            if (seated[i] || !dragAndDrop.GetPieceSolved(i) || !dragAndDrop.droppedObjects[i].done) continue;
            rotatePieces[i].ActiveUpdate();
        }
    }

    public override void DoUpdate() {
        dragAndDrop.Update();
		for (int i = 0; i < numPieces; i++) {
            rotatePieces[i].Update();
            seatingAnimations[i].Update();
			aldaNor_LightingInterface.AttenuateItemShadow(shadowMapping[(EyePieces) i], eyePieces[i].transform);

			if (slowlySpin[i]) {
				// 20 degrees per second about the local z axis, independent of frame rate.
				eyePieces[i].transform.Rotate(Vector3.forward * 20f * Time.deltaTime);
			}
		}
    }
	
	private void PiecePickedUp(GameObject piece, int pieceIndex) {
		aldaNor_LightingInterface.ShowItemShadow(shadowMapping[(EyePieces) pieceIndex], false);
	}

    private void PieceDropped(GameObject piece, int pieceIndex) {
	    aldaNor_LightingInterface.ShowItemShadow(shadowMapping[(EyePieces) pieceIndex], true);
    }

    private void PieceSolved(GameObject piece, int pieceIndex, DropTarget dropTarget) {
        // The collider is re-enabled so the Rotate helper can grab the piece where it now lies.
        piece.collider.enabled = true;
		slowlySpin[pieceIndex] = true;
		aldaNor_LightingInterface.ShowItemShadow(shadowMapping[(EyePieces) pieceIndex], false);
    }

    private bool CanDrop(GameObject piece, int pieceIndex, DropTarget dropTarget) {
        // Enforces the order: for example, Iris (2) can only drop once Wedge (1) is both dropped
        // and seated.
        return (pieceIndex == 0) || (dragAndDrop.GetPieceSolved(pieceIndex - 1) && seated[pieceIndex - 1]);
    }

    private void DroppedObjectAnimationDone(GameObject piece, int pieceIndex) {

    }

	private bool CheckCorrectPositionForSeating(int i) {
		// Quaternion.Angle gives the unsigned angle between the rotations, so overshooting in
		// either direction counts the same.
		float angle = Quaternion.Angle(eyePieces[i].transform.localRotation, targetSeatingRotation[i]);
		return angle < successDeltaAngle;
	}

	private void CreateSeatingAnimations() {
        for (int i = 0; i < numPieces; i++) {
            // Builds a four-step chain totalling 0.95 s: +45 degrees over 0.1 s, -45 over 0.4 s,
            // back to the start over 0.2 s, then a move to the DoStart position over 0.25 s. Only
            // the first step is stored, and starting it plays the rest.
            Quaternion initialRot = eyePieces[i].transform.localRotation;

            // Rotate back CCW one click
            Animate spin1 = new Animate(eyePieces[i], 0.1f);
            spin1.SetRotation((initialRot * Quaternion.AngleAxis(45f, Vector3.forward)).eulerAngles);
            seatingAnimations[i] = spin1;

            // Rotate CW one click to snap seat
            Animate spin2 = new Animate(eyePieces[i], 0.4f);
            spin2.SetRotation((initialRot * Quaternion.AngleAxis(-45f, Vector3.forward)).eulerAngles);
            spin1.AddChild(spin2);

            // Rotate back CCW one click
            Animate spin3 = new Animate(eyePieces[i], 0.2f);
            spin3.SetRotation(initialRot.eulerAngles);
            spin2.AddChild(spin3);

            // Move back to initial position
            Animate moveBack = new Animate(eyePieces[i], 0.25f);
            // Captures the local position at DoStart, so a piece returns to its assembled spot.
            moveBack.SetPosition(eyePieces[i].transform.localPosition);
            spin3.AddChild(moveBack);
        }
	}

    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        // This view opens only once the fan placement puzzle is done.
        return (chapter as Chapter_1).fanPlacementPuzzle.Done();
	}
	
	private void RotatorStarted(Rotate rotator) {
		// Stops the idle spin so it does not fight the player's rotation.
		slowlySpin[rotator.helperId] = false;
	}
	
	private void RotatorDropped(Rotate rotator) {
		if (CheckCorrectPositionForSeating(rotator.helperId)) {
			seated[rotator.helperId] = true;
			seatingAnimations[rotator.helperId].Start();
			// A seated piece cannot be grabbed and turned again.
			eyePieces[rotator.helperId].collider.enabled = false;
			// Reaching the last index implies every earlier piece is seated, because CanDrop
			// enforces the order.
			if (rotator.helperId == numPieces - 1) {
				solved = true;
				brokenEye.collider.enabled = true;
			}
		}
	}
}
