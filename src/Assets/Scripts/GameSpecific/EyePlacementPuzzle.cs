/*
 * Runs the drone-eye faceplate puzzle. The broken eye can be picked up from the table once the
 * assembly puzzle is done, and is placed as an inventory item onto the largest gear. The player
 * then turns the faceplate until the gears line up. Placed eyes become handles of a Rotate on the
 * faceplate. Each face rotation turns the four puzzle gears at fixed ratios, switches red or green
 * gear lights on alignment changes and plays a gear sound sequence. When rotation stops,
 * CheckSeating pushes each eye in or out by its gear's angle. Once all three eyes and the middle
 * gear are within 10 degrees of zero, it plays a chained gear-and-panel animation once and marks
 * the puzzle solved. Gear angles, the face angle and the placed flag are saved and restored in
 * LoadPuzzle.
 */
using UnityEngine;

public class EyePlacementPuzzle : Puzzle {

    /// <summary>
    /// Only the first eye is an inventory item the player places; SetUpTabletop attaches the other
    /// eyes to their gears.
    /// </summary>
    private const int numPieces = 1;
    private enum Eyes {Large, Medium, Small};
    /// <summary>
    /// Index 0 is both the broken eye and the largest gear it is placed on.
    /// </summary>
    private const int brokenEyeIndex = (int) Eyes.Large;
    private const int numEyes = 3;
    private const int numGears = 5;
    /// <summary>
    /// The first four gears follow the faceplate and are checked for alignment. The fifth moves
    /// only in the solved animation and on load.
    /// </summary>
    private const int numPuzzleGears = 4;

    private bool DEBUG_RESET = false;
    /// <summary>
    /// Distance along local forward that an eye moves out when its gear is off angle.
    /// </summary>
    private const float unseatedDistance = 0.00005f;
    /// <summary>
    /// Degrees from zero within which a gear counts as aligned.
    /// </summary>
    private const float seatingRotationThreshold = 10f;
    /// <summary>
    /// On a fresh load each gear defaults to 1.3 turns times its ratio. For example, gear 0 gets
    /// 936 degrees (216 after wrapping), so it starts away from zero.
    /// </summary>
    private const float numBigGearRevolutions = 1.3f;
    /// <summary>
    /// Per-gear ratio applied to face rotation and to the solved animation offsets; a negative
    /// ratio turns the gear the opposite way.
    /// </summary>
    private float[] gearMultipler = new float[]{2f, 3.2f, 4f, -4.8f, 1f};
    public GameObject faceplate;
    public GameObject brokenEye;
    public Puzzle eyeAssemblyPuzzle;
    public GameObject[] eyes = new GameObject[numPieces];
    public GameObject[] eyePuzzleLocations = new GameObject[numPieces];
    public Texture2D[] icons;
    public CameraView[] zoomedCameraViews;
    public CameraView faceCameraView;
	private InventoryItem[] inventoryItems = new InventoryItem[numPieces];
    public GameObject[] gears = new GameObject[numGears];
    private bool[] piecesSolved = new bool[numPieces];
    private Animate[] seatingAnimations = new Animate[numEyes];
    private Animate[] unseatingAnimations = new Animate[numEyes];

    /// <summary>
    /// Large gear angle at the last gear sound; another sound plays once the gear has moved more
    /// than panelDegrees from it.
    /// </summary>
    private float previousSfxDegree;
    private Rotate rotateFace;
    private const float panelDegrees = 15f;
    /// <summary>
    /// Six solved-animation steps. Each lasts its absolute angle divided by 175 seconds, with a 0.5
    /// s pause before the third and fifth steps.
    /// </summary>
    private float[] solvedAnimationRotations = new float[]{45, -45, 20, -20, -90, 90};
    private float solvedAnimationVelocityScalar = 175f;
    private float solvedAnimationStepDelay = 0.5f;
    private Animate solvedAnimation = new Animate();
    GameObject panel1;
    GameObject panel2;
	public GameObject rockerSwitchCameraView;
    /// <summary>
    /// Whether CheckRotations last set each puzzle gear's lights green, so the lights switch only
    /// on changes.
    /// </summary>
    private bool[] previouslyWithinThreshold = new bool[numPuzzleGears];
	private GameObject middleGearFaceLight;
	private GameObject middleGearLight;
	private Vector3 middleGearFaceLightPosition = new Vector3(0.0000042f, 0.0001274f, 0f);
	private Vector3 middleGearFaceLightRotation = Vector3.forward * 260f;
	private Vector3 middleGearLightPosition = new Vector3(0.0000620f, 0.0000480f, 0.0000153f);
	private Vector3 middleGearLightRotation = Vector3.forward * 248f;
	/// <summary>
	/// Last value of the flash counter, so the lights change only when it ticks.
	/// </summary>
	private int lightFlashingIndex;
	
    public override void DoStart() {
		AudioManager.instance.LoadSequenceFromResources(faceplate, "Eye Crank/Gears", 10, 0.5f);

        panel1 = GameObject.Find("GearFaceDoor_000");
        panel2 = GameObject.Find("GearFaceDoor_001");
		
		for (int i = 0; i < numEyes; i++) {
            seatingAnimations[i] = new Animate(eyes[i], 1f);
            seatingAnimations[i].SetPosition();
            unseatingAnimations[i] = new Animate(eyes[i], 1f);
            // The unseating target is the eye's start local position pushed unseatedDistance along
            // forward.
            unseatingAnimations[i].SetPosition(eyes[i].transform.localPosition + Vector3.forward * unseatedDistance);
            Utilities.AddBoxCollider(eyes[i]);
        }
		
		for (int i = 0; i < numPieces; i++) {
			inventoryItems[i] = new InventoryItem(
                InventoryItemId.DroneEye1, eyes[i],
                Resources.Load<Texture2D>("InventoryIcons/DroneEye"),
                Vector3.zero, 
                zoomedCameraViews[i], faceCameraView, 
                InventoryItemStateChange);
            inventoryItems[i].helperIndex = i;
            inventoryItems[i].CanPickUpCustom = CanPickUpCustom;
            InventoryManager.instance.Register(inventoryItems[i]);
        }

        CreateSolvedAnimation();
        
        rotateFace = new Rotate(faceplate, Vector3.forward);
        // The faceplate itself is not a handle. SetEyeToFace adds placed eyes as handles, so the
        // face is turned by dragging an eye.
        rotateFace.RemoveRotateHandle(faceplate);
        rotateFace.RotatedCallback = RotatedFace;
        rotateFace.StartedRotatingCallback = StartedRotating;
        rotateFace.StoppedRotatingCallback = StoppedRotating;
		
		middleGearFaceLight = Utilities.LoadGameObject("Light_EyePlate_Middle");
		middleGearFaceLight.transform.localPosition = middleGearFaceLightPosition;
		middleGearFaceLight.transform.localEulerAngles = middleGearFaceLightRotation;
		
		middleGearLight = Utilities.LoadGameObject("Light_Gear_Middle");
		middleGearLight.transform.localPosition = middleGearLightPosition;
		middleGearLight.transform.localEulerAngles = middleGearLightRotation;
    }
	
	public void InventoryItemStateChange(InventoryItem inventoryItem) {		
        // While the item is being added, its close-up view is withdrawn and, for the broken eye,
        // the housing shadow is hidden.
        if (inventoryItem.state == InventoryItem.State.Adding) {
            zoomedCameraViews[inventoryItem.helperIndex].allowed = false;
			if (inventoryItem.gameObject == brokenEye) {
				aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.EyeHousing, false);
			}
        } else if (inventoryItem.state == InventoryItem.State.Dropped) {
			piecesSolved[inventoryItem.helperIndex] = true;
			SetEyeToFace(inventoryItem.helperIndex);
        } else if (inventoryItem.state == InventoryItem.State.Placed) {
			// The eye's gear lights are forced red, then alignment and seating are re-evaluated
			// with the eye now counted.
			TurnLightsRed((Gears) inventoryItem.helperIndex);
			CheckRotations();
			CheckSeating();
		}
    }
	
    private bool CanPickUpCustom(InventoryItem inventoryItem) {
        bool canPickUp = true;
		if (inventoryItem.gameObject == brokenEye) {
			// The broken eye can be picked up only after the assembly puzzle is done.
			canPickUp = eyeAssemblyPuzzle.Done();
		}
		return canPickUp;
    }

    public override void LoadPuzzle() {
        if (DEBUG_RESET) {
			solved = false;
            ResetPuzzle();
		}
		
		for (int i = 0; i < numPieces; i++) {
			piecesSolved[i] = solved || SavedGame.Get(this, "pieceSolved" + i, false);
			if (piecesSolved[i]) {
				inventoryItems[i].enabled = false;
				zoomedCameraViews[i].allowed = false;
			} else if (eyes[i] == brokenEye) {
				if (inventoryItems[i].state != InventoryItem.State.Inventory) {
					aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.EyeHousing, true);
				}
			}
		}

        // When no key exists, the face keeps its current angle.
        float faceRotation = SavedGame.Get(this, "faceRotation", faceplate.transform.localEulerAngles.z);
        Utilities.SetLocalEulerAngles(faceplate, Vector3.forward * faceRotation);
        for (int i = 0; i < numGears; i++) {
            float defaultRotation = numBigGearRevolutions * 360f * gearMultipler[i];
            float gearRotation = SavedGame.Get(this, "gearRotation" + i, defaultRotation);
            Utilities.SetLocalEulerAngles(gears[i], Vector3.forward * gearRotation);
        }

		// InitLights sets every puzzle gear light outright; the CheckRotations call after it acts
		// only on threshold changes.
		InitLights();
        CheckRotations();
        CheckSeating();
		MakeRockerSwitchCameraViewUpright();

		// Panels snap here instead of animating, because CheckSeating starts the solved animation
		// only when the puzzle was not already solved.
		if (solved) {
			SnapPanelsOpen();
		} else {
			SnapPanelsClosed();
		}
    }

    public override void ResetPuzzle() {
		for (int i = 0; i < numPieces; i++) {
			SavedGame.DeleteKey(this, "pieceSolved" + i);
		}
        for (int i = 0; i < numGears; i++) {
            SavedGame.DeleteKey(this, "gearRotation" + i);
        }
        SavedGame.DeleteKey(this, "faceRotation");
    }

    public override void SavePuzzle() {
		for (int i = 0; i < numPieces; i++) {
			SavedGame.Set(this, "pieceSolved" + i, piecesSolved[i]);
		}
        for (int i = 0; i < numGears; i++) {
            SavedGame.Set(this, "gearRotation" + i, gears[i].transform.localEulerAngles.z);
        }
        SavedGame.Set(this, "faceRotation", faceplate.transform.localEulerAngles.z);
    }

    public void SetUpTabletop() {
        for (int i = 0; i < numEyes; i++) {
            // Only the placeable eye, while not yet placed, goes to its table spot under that
            // spot's parent. Every other eye is attached to its gear.
            if (i < numPieces && !piecesSolved[i]) {
                eyes[i].transform.position = eyePuzzleLocations[i].transform.position;
                eyes[i].transform.rotation = eyePuzzleLocations[i].transform.rotation;
                eyes[i].transform.parent = eyePuzzleLocations[i].transform.parent;
            } else {
                SetEyeToFace(i);
            }
        }
    }

    private void SetEyeToFace(int i) {
        // The eye becomes a drag handle for the faceplate and, as a child of the gear with the
        // same index, turns with that gear.
        rotateFace.AddRotateHandle(eyes[i]);
        eyes[i].transform.parent = gears[i].transform;
    }

    public override void DoActiveUpdate() {
        rotateFace.ActiveUpdate();
    }

    public override void DoUpdate() {
        rotateFace.Update();
        solvedAnimation.Update();
        for (int i = 0; i < numEyes; i++) {
            seatingAnimations[i].Update();
            unseatingAnimations[i].Update();
			// The housing shadow follows the broken eye only while its item is outside the
			// inventory.
			if (eyes[i] == brokenEye && inventoryItems[i].state == InventoryItem.State.Outside) {
				aldaNor_LightingInterface.AttenuateItemShadow(aldaNor_LightingInterface.PorchTableItem.EyeHousing, eyes[i].transform);
			}
        }
		
		if (!piecesSolved[brokenEyeIndex]) {
			// Flash broken eye gears
			int tempFlash = (int) (TimeHelper.time * 3f);
			if (tempFlash != lightFlashingIndex) {
				lightFlashingIndex = tempFlash;
				if (lightFlashingIndex % 2 == 0) {
					TurnLightsRed(Gears.Large);
				} else {
					TurnLightsOff(Gears.Large);
				}
			}
		}
    }
	
    private void InitLights() {
        for (int i = 0; i < numPuzzleGears; i++) {
            // The large gear counts as aligned only once the broken eye is placed on it.
            if (CorrectRotation(i) && (i != (int) Eyes.Large || piecesSolved[i])) {
				TurnLightsGreen((Gears) i);
            } else {
				TurnLightsRed((Gears) i);
			}
        }
    }

    public void RotatedFace(Rotate rotate, float degrees) {
        for (int i = 0; i < numPuzzleGears; i++) {
            // Each gear turns opposite to the face, scaled by its ratio. A 10 degree face turn
            // moves gear 0 by -20 degrees and gear 3 by +48.
            gears[i].transform.Rotate(Vector3.forward * -degrees * gearMultipler[i]);
        }

        // The comparison uses raw 0–360 euler values of the large gear.
        if (Mathf.Abs(gears[(int) Eyes.Large].transform.localEulerAngles.z - previousSfxDegree) > panelDegrees) {
            previousSfxDegree = gears[(int) Eyes.Large].transform.localEulerAngles.z;
            AudioManager.instance.PlaySequence(faceplate);
        }
		MakeRockerSwitchCameraViewUpright();
        // Seating is not checked here; it waits for StoppedRotating.
        CheckRotations();
    }
	
	private void MakeRockerSwitchCameraViewUpright() {
		Vector3 euler = rockerSwitchCameraView.transform.eulerAngles;
		// Clears the world roll after every face turn and on load, so this view stays level.
		euler.z = 0f;
		rockerSwitchCameraView.transform.eulerAngles = euler;
	}

    private void StartedRotating(Rotate rotate) {
        
    }
	
	private bool CorrectRotation(int i) {
		// DeltaAngle returns the signed shortest difference in -180..180. For example, z = 355
		// gives 5 and passes, while z = 15 gives -15 and fails.
		float rotationDifference = Mathf.DeltaAngle(gears[i].transform.localEulerAngles.z, 0f);
		return Mathf.Abs(rotationDifference) < seatingRotationThreshold;
    }
	
	private void CheckRotations() {
        for (int i = 0; i < numPuzzleGears; i++) {
            // Lights switch only when the alignment state changes, as tracked in
            // previouslyWithinThreshold.
            if (CorrectRotation(i) && (i != (int) Eyes.Large || piecesSolved[i])) {
                if (!previouslyWithinThreshold[i]) {
					TurnLightsGreen((Gears) i);
                    previouslyWithinThreshold[i] = true;
                }
            } else if (previouslyWithinThreshold[i]) {
				TurnLightsRed((Gears) i);
                previouslyWithinThreshold[i] = false;
            }
        }
    }

    private void StoppedRotating(Rotate rotate) {
        CheckSeating();
    }

    private void CheckSeating() {
		// Starts from the middle gear, which has no eye. Any eye that is off angle, or a broken
		// eye not yet placed, clears the result.
		bool seated = CorrectRotation(numPuzzleGears - 1);
        for (int i = 0; i < numEyes; i++) {
            // Each placed eye slides in or out to match its gear. An unplaced broken eye leaves
            // its animations untouched but blocks solving.
            if (i != (int) Eyes.Large || piecesSolved[i]) {
                if (CorrectRotation(i)) {
					unseatingAnimations[i].Stop();
                    seatingAnimations[i].Start();
                } else {
					seatingAnimations[i].Stop();
                    unseatingAnimations[i].Start();
					seated = false;
                }
            } else {
				seated = false;
			}
        }
        if (seated) {
            // The solved animation plays only on the transition to solved.
            if (!solved)
                solvedAnimation.Start();
            solved = true;
        }
    }

    private void CreateSolvedAnimation() {
        // Each step adds one animation per gear as children of the previous step's last gear
        // animation, so all gears move together step after step. For example, step 0 turns gear 0
        // by 90 degrees and gear 3 by -216 over about 0.26 s.
        Animate current = solvedAnimation;
        for (int i = 0; i < solvedAnimationRotations.Length; i++) {
            float duration = Mathf.Abs(solvedAnimationRotations[i] / solvedAnimationVelocityScalar);
            // The delay applies only to steps 2 and 4.
            float delay = i % 2 == 0 && i != 0 ? solvedAnimationStepDelay : 0f;
            Animate animate = null;
            for (int j = 0; j < numGears; j++) {
                animate = new Animate(gears[j], duration, delay);
                animate.SetRotationOffset(Vector3.forward * solvedAnimationRotations[i] * gearMultipler[j]);
                current.AddChild(animate);
            }
            current = animate;
        }

        // After the last step, both panels open 15 degrees in opposite directions over 1 s after a
        // 0.5 s delay. These are the same end angles SnapPanelsOpen sets.
        Animate panelAnimate1 = new Animate(panel1, 1f, 0.5f);
        panelAnimate1.SetRotationOffset(Vector3.forward * -panelDegrees);
        Animate panelAnimate2 = new Animate(panel2, 1f, 0.5f);
        panelAnimate2.SetRotationOffset(Vector3.forward * panelDegrees);
        current.AddChild(panelAnimate1);
        current.AddChild(panelAnimate2);
    }

	private void TurnLightsRed(Gears gear) {
        aldaNor_LightingInterface.SetDroneEyeGearLightState(gear, aldaNor_LightingInterface.DroneEyeLightState.Red);
        aldaNor_LightingInterface.SetDroneEyeGearPanelLightState(gear, aldaNor_LightingInterface.DroneEyeLightState.Red);
    }

	private void TurnLightsGreen(Gears gear) {
        aldaNor_LightingInterface.SetDroneEyeGearLightState(gear, aldaNor_LightingInterface.DroneEyeLightState.Green);
        aldaNor_LightingInterface.SetDroneEyeGearPanelLightState(gear, aldaNor_LightingInterface.DroneEyeLightState.Green);
    }

	private void TurnLightsOff(Gears gear) {
        aldaNor_LightingInterface.SetDroneEyeGearLightState(gear, aldaNor_LightingInterface.DroneEyeLightState.Off);
        aldaNor_LightingInterface.SetDroneEyeGearPanelLightState(gear, aldaNor_LightingInterface.DroneEyeLightState.Off);
    }
	
	public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);
        // When debugging starts from this puzzle unsolved, the broken eye is added to the
        // inventory so it can be placed.
        if (!solved && chapter.debugPuzzle == this) {
            InventoryManager.instance.DebugAdd(inventoryItems[brokenEyeIndex]);
        }
    }
	
	public void RepositionDrone() {
		for (int i = 0; i < numPieces; i++) {
			inventoryItems[i].ResetDestination();
		}
	}
	
	private void SnapPanelsOpen() {
		panel1.transform.localEulerAngles = Vector3.forward * -panelDegrees;
		panel2.transform.localEulerAngles = Vector3.forward * panelDegrees;
	}
	
	private void SnapPanelsClosed() {
		panel1.transform.localEulerAngles = Vector3.zero;
		panel2.transform.localEulerAngles = Vector3.zero;
	}
}

// The drone eye's gears in the puzzle's order (largest first, the middle gear last); each has a gear light (aldaNor_LightingInterface)
public enum Gears { Large, Medium, Small, Middle }
