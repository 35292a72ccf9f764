/*
 * Runs the obelisk's rover-cam panel, with three buttons found elsewhere, three holders, three
 * dials and a pair of side doors. Each button is an inventory item that can be dropped into any
 * free holder. The right holder turns it green and slides open a door to its dial; the wrong
 * holder turns it red, and the button can be picked up again. Pressing a correctly placed button
 * makes it the active one: it turns blue, ejects the previous one, moves the drone to an orbit
 * angle and zooms to a glyph. Once every dial rests within 10 degrees of its solution, the dials
 * settle exactly, the side doors swing open and the puzzle is solved. Button states, the active
 * button, drop positions and dial rotations are kept through SavedGame.
 */
using UnityEngine;

public class ObeliskRoverCamPuzzle : Puzzle {

    private const int numButtons = 3;
    private const int numSides = 12;
    private const int numDegreesPerSide = 30;

    /// <summary>
    /// Turns the dials at a quarter of the Rotate helper's default velocity.
    /// </summary>
    private const float dialRotatorVelocityMultiplier = 0.25f;

    /// <summary>
    /// How far, in degrees, each dial may sit from its solution rotation and still count as solved.
    /// </summary>
    private const float maxAchievalDelta = 10f;

    private ObeliskManager obeliskManager;

    GameObject leftDoor;
    GameObject rightDoor;

    Animate openSideDoorsAnimation;

    private enum ButtonState {
        Unplaced,
        PlacedIncorrectly,
        PlacedCorrectly,
    }

    GameObject[] buttons = new GameObject[numButtons];
    ButtonHelper[] buttonHandlers = new ButtonHelper[numButtons];
    ButtonState[] buttonStates = new ButtonState[numButtons];
    /// <summary>
    /// Ejected positions for the three ButtonHelpers; each helper's other position is 0.04 lower.
    /// </summary>
    float[] buttonEjectedPositions = new float[] {0.9902678f, 1f, 0.9902678f};
    /// <summary>
    /// Index of the button last pressed and not yet ejected, or -1 for none.
    /// </summary>
    int activeButton = -1;

    InventoryItem[] inventoryItems = new InventoryItem[numButtons];
    Vector3 stagingDistance = Vector3.forward * 0.1f;
    GameObject[] buttonOriginalParents = new GameObject[numButtons];
    GameObject[] buttonPuzzleLocations = new GameObject[numButtons];

    GameObject[] dials = new GameObject[numButtons];
    Rotate[] dialRotators = new Rotate[numButtons];
    Animate[] dialCorrectionAnimations = new Animate[numButtons];
    Vector3 leftDoorOpenRotation = Vector3.up * 40f;
    Vector3 rightDoorOpenRotation = Vector3.down * 40f;

    GameObject[] dialDoors = new GameObject[numButtons];
    Animate[] dialDoorAnimations = new Animate[numButtons];
    Vector3 dialDoorTranslation = Vector3.down * 0.120f;
    Vector3[] dialTranslations = new Vector3[] { Vector3.forward * 0.01f, Vector3.forward * 0.02f, Vector3.forward * 0.01f }; 

    GameObject[] zoomTargets = new GameObject[numButtons];
    /// <summary>
    /// Orbit angles passed to the drone, indexed by the active button.
    /// </summary>
    float[] roverAngles = { 120f, 180f, 240f };

    /// <summary>
    /// Each dial's solution is its scene rotation turned by these degrees about local x; for
    /// example, dial 1 is 90 degrees from its start.
    /// </summary>
    int[] solutionDegrees = { 300, 90, -120 };
    /// <summary>
    /// Indexes into the obelisk manager's glyphs, giving the zoom target for each active button.
    /// </summary>
    int[] solutionGlyphs = { 2, 9, 4 };
    Quaternion[] solutionRotations = new Quaternion[numButtons];

    public ObeliskRoverCamPuzzle() {
    }

    public override void DoStart() {

        obeliskManager = ((Chapter_2)chapter).obeliskManager;

        GameObject puzzlePanel = Utilities.LoadGameObject("RoverCamPuzzle");
        obeliskManager.RegisterPuzzle(ObeliskManager.Panel.RoverCamPanel, this, puzzlePanel);

        leftDoor = Utilities.LoadGameObject("RoverCamDoor_001");
        rightDoor = Utilities.LoadGameObject("RoverCamDoor_000");

        for (int i = 0; i < numButtons; i++) {
            buttons[i] = Utilities.LoadGameObject("RoverCamButton_00" + i);
            dials[i] = Utilities.LoadGameObject("Dial-8_00" + i);
            buttonPuzzleLocations[i] = Utilities.LoadGameObject("RoverCam Button Location " + i);
            buttonOriginalParents[i] = buttons[i].transform.parent.gameObject;
            // Solution rotations come from each dial's starting local rotation, so this must run
            // before any saved dial rotation is loaded and before the correction animations are
            // built.
            solutionRotations[i] = dials[i].transform.localRotation * Quaternion.Euler(Vector3.right * solutionDegrees[i]);

            Utilities.AddBoxCollider(buttons[i]);
            Utilities.AddBoxCollider(dials[i]);

            // Assumes the three button IDs follow each other in the enum, starting at
            // RoverCamButton0.
            InventoryItemId inventoryItemId = (InventoryItemId)((int)InventoryItemId.RoverCamButton0 + i);
            inventoryItems[i] = new InventoryItem(inventoryItemId, buttons[i], Resources.Load<Texture2D>("InventoryIcons/RoverCamButton" + i), stagingDistance, null, defaultCameraView, InventoryItemStateChange);
            inventoryItems[i].CanPickUpCustom = CanPickUpButton;
            inventoryItems[i].CanDropCustom = CanDropButton;
            inventoryItems[i].helperIndex = i;
            inventoryItems[i].dropDistanceThreshold *= 2f;
            InventoryManager.instance.Register(inventoryItems[i]);

            buttonHandlers[i] = new ButtonHelper(this, buttons[i], Vector3.forward, buttonEjectedPositions[i], buttonEjectedPositions[i] - 0.04f, ButtonStateChanged);
            buttonHandlers[i].allowEjecting = true;
            buttonHandlers[i].helperId = i;
            buttonHandlers[i].CanActivateCallback = CanPressButton;

            zoomTargets[i] = Utilities.LoadGameObject("ButtonHolder_001");

            dialRotators[i] = new Rotate(this, dials[i], Vector3.right, Vector3.down);
            dialRotators[i].CanGrabCallback = CanGrabDialRotator;
            dialRotators[i].helperId = i;
            dialRotators[i].StoppedRotatingCallback = DialDropped;
            dialRotators[i].rotationalVelocityMultiplier *= dialRotatorVelocityMultiplier;

            dialDoors[i] = Utilities.LoadGameObject("RoverCamDialDoor_00" + i);
        }

        // These builders need the dials, doors and solution rotations filled in by the loop above.
        CreateDialCorrectionAnimations();
        CreateOpenSideDoorsAnimation();
        CreateDialDoorAnimations();

        // Each item gets the other two as extra destinations, so a button can be dropped into a
        // holder meant for another button. InventoryItemStateChange then compares helper IDs to
        // tell right from wrong.
        for (int i = 0; i < numButtons; i++) {
            for (int k = 0; k < numButtons; k++) {
                if (i == k) {
                    continue;
                }
                inventoryItems[i].AddAdditionalPotentialDestination(inventoryItems[k]);
            }
        }
    }

    public override void LoadPuzzle() {
        // Also unlocked live by EarlierPuzzleSolved; this covers loading a game where the earlier
        // puzzle is already done.
        if (earlierPuzzles[0].Done())
            Journal.SetPageAllowed(Journal.JournalPage.RoverCam);

        activeButton = SavedGame.Get(this, "activeButton", -1);
        if (activeButton != -1 && !solved)
            Controller.ZoomCamera(obeliskManager.glyphs[solutionGlyphs[activeButton]], true);

        if (solved) {
            SetSideDoorsOpen();
        }

        for (int i = 0; i < numButtons; i++) {
            buttonHandlers[i].Load();
            // Stored as an int; 0 maps to Unplaced when there is no saved value.
            buttonStates[i] = (ButtonState)SavedGame.Get(this, "buttonStates" + i, 0);
            // A button not yet found is put at its hidden spot in the scene. Button 0 also takes
            // that spot's scale, and the Dropped handler likewise copies a holder's scale for it.
            if (buttonStates[i] == ButtonState.Unplaced && inventoryItems[i].state != InventoryItem.State.Inventory) {
                Utilities.CopyPositionRotation(buttonPuzzleLocations[i], buttons[i]);
                buttons[i].transform.parent = buttonPuzzleLocations[i].transform.parent;
                if (i == 0) {
                    buttons[i].transform.localScale = buttonPuzzleLocations[i].transform.localScale;
                }
            } else if (buttonStates[i] == ButtonState.PlacedIncorrectly) {
                inventoryItems[i].destinationIndex = SavedGame.Get(this, "destinationIndex" + i, -1);
                if (inventoryItems[i].destinationIndex != -1) {
                    Utilities.CopyPositionRotation(inventoryItems[i].potentialDestinations[inventoryItems[i].destinationIndex], buttons[i]);
                }
                SetButtonIncorrect(i);
            } else if (i == activeButton) {
                SetButtonSelected(i);
            } else if (buttonStates[i] == ButtonState.PlacedCorrectly) {
                SetButtonCorrect(i);
            }

            dialRotators[i].Load();
        }
    }

    public override void SavePuzzle() {
        SavedGame.Set(this, "activeButton", activeButton);
        for (int i = 0; i < numButtons; i++) {
            buttonHandlers[i].Save();
            SavedGame.Set(this, "buttonStates" + i, (int)(buttonStates[i]));
            SavedGame.Set(this, "destinationIndex" + i, inventoryItems[i].destinationIndex);

            dialRotators[i].Save();
        }
    }

    public override void ResetPuzzle() {
        SavedGame.DeleteKey(this, "activeButton");
        for (int i = 0; i < numButtons; i++) {
            buttonHandlers[i].Reset();
            SavedGame.DeleteKey(this, "buttonStates" + i);
            SavedGame.DeleteKey(this, "destinationIndex" + i);

            dialRotators[i].Reset();
        }
    }

    public override void DoActiveUpdate() {
        for (int i = 0; i < numButtons; i++) {
            buttonHandlers[i].ActiveUpdate();

            dialRotators[i].ActiveUpdate();
        }
    }

    public override void DoUpdate() {
        for (int i = 0; i < numButtons; i++) {
            buttonHandlers[i].Update();

            dialRotators[i].Update();
            dialCorrectionAnimations[i].Update();

            dialDoorAnimations[i].Update();
        }

        openSideDoorsAnimation.Update();
    }

    void ButtonStateChanged(ButtonHelper buttonHandler, ButtonHelper.State newState) {
        // On a press, any previous active button is set green and ejected before this one becomes
        // active. The drone is then sent to this button's angle and the camera zooms to its glyph.
        if (newState == ButtonHelper.State.Pressing) {
            if (activeButton != -1) {
                SetLightCorrect(activeButton);
                buttonHandlers[activeButton].EjectButton();
            }
            activeButton = buttonHandler.helperId;
            SetLightSelected(activeButton);
            DroneBehavior.instance.SetDesiredAngleAroundOrbit(roverAngles[activeButton]);
            Controller.ZoomCamera(obeliskManager.glyphs[solutionGlyphs[activeButton]], true);
        } else if (newState == ButtonHelper.State.Ejecting && buttonHandler.helperId == activeButton) {
            SetLightCorrect(activeButton);
            activeButton = -1;
            Controller.UnZoomCamera();
        }
    }

    void SetButtonIncorrect(int buttonIndex) {
        SetLightIncorrect(buttonIndex);
    }

    void SetButtonCorrect(int buttonIndex) {
        SetLightCorrect(buttonIndex);
        SetDialDoorOpen(buttonIndex);
    }

    void SetButtonSelected(int buttonIndex) {
        SetLightSelected(buttonIndex);
        SetDialDoorOpen(buttonIndex);
    }

    void SetLightIncorrect(int buttonIndex) {
        buttons[buttonIndex].renderer.material.color = Color.red;
    }

    void SetLightCorrect(int buttonIndex) {
        buttons[buttonIndex].renderer.material.color = Color.green;
    }

    void SetLightSelected(int buttonIndex) {
        buttons[buttonIndex].renderer.material.color = Color.blue;
    }

    bool CanPressButton(ButtonHelper buttonHandler) {
        // Only correctly placed buttons can be pressed, so a red or unplaced button never becomes
        // active.
        return buttonStates[buttonHandler.helperId] == ButtonState.PlacedCorrectly;
    }

    void InventoryItemStateChange(InventoryItem inventoryItem) {
        int helperId = inventoryItem.helperIndex;
        if (inventoryItem.state == InventoryItem.State.Dropped) {
            // The holder's helper ID is looked up through the drop index. If it equals the
            // button's own index, the drop is correct.
            int destinationHelperId = inventoryItem.potentialDestinationHelperIds[inventoryItem.destinationIndex];
            buttonStates[helperId] = (helperId == destinationHelperId ? ButtonState.PlacedCorrectly : ButtonState.PlacedIncorrectly);
            buttons[helperId].transform.parent = buttonOriginalParents[helperId].transform;
            if (helperId == 0) {
                buttons[helperId].transform.localScale = inventoryItem.potentialDestinations[inventoryItem.destinationIndex].transform.localScale;
            }
        } else if (inventoryItem.state == InventoryItem.State.Placed) {
            if (buttonStates[helperId] == ButtonState.PlacedCorrectly) {
                SetLightCorrect(helperId);
                dialDoorAnimations[helperId].Start();
            } else {
                SetLightIncorrect(helperId);
                // A wrong drop stays red and is set Outside, and CanPickUpButton then lets it be
                // picked up again.
                inventoryItem.SetState(InventoryItem.State.Outside);
            }
        }
    }

    bool CanPickUpButton(InventoryItem inventoryItem) {
        bool prerequisitesMet = false;
        // Each button has its own prerequisite from a different chapter puzzle. Any other helper
        // index leaves it false.
        if (inventoryItem.helperIndex == 0) {
            prerequisitesMet = ((Chapter_2)chapter).obeliskRoverKeyPuzzle.KeyDoorsOpen();
        } else if (inventoryItem.helperIndex == 1) {
            prerequisitesMet = ((Chapter_2)chapter).obeliskRuzzleHackPuzzle.GetKeyDoorOpen();
        } else if (inventoryItem.helperIndex == 2) {
            prerequisitesMet = ((Chapter_2)chapter).obeliskEightButtonPuzzle.Done();
        }
        // True for every state except PlacedCorrectly, Unplaced included, so a button locks in
        // once it is placed right.
        bool incorrectlyPlaced = (buttonStates[inventoryItem.helperIndex] != ButtonState.PlacedCorrectly);
        return prerequisitesMet && incorrectlyPlaced;
    }

    bool CanDropButton(InventoryItem inventoryItem) {
        // No button can be dropped until the person-key puzzle is done.
        if (!((Chapter_2)chapter).obeliskPersonKeyPuzzle.Done()) {
            return false;
        }

        // Example: if button 2 sits in the holder with helper ID 0, button 1 cannot be dropped
        // there.
        int inventoryDesiredHelperId = inventoryItem.potentialDestinationHelperIds[inventoryItem.potentialDestinationIndex];

        // Need separate loop since we shouldnt allow item to be put somewhere
        // where a previous item was already inserted.
        for (int i = 0; i < numButtons; i++) {
            if (i == inventoryItem.helperIndex) {
                continue;
            }

            if (inventoryItems[i].InPlace) {
                int currPlacedIndex = inventoryItems[i].potentialDestinationHelperIds[inventoryItems[i].destinationIndex];
                if (inventoryDesiredHelperId == currPlacedIndex) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Runs whenever any dial stops turning, but checks all three. The local flag goes false at the
    /// first dial more than 10 degrees off, and only a full pass solves the puzzle.
    /// </summary>
    void DialDropped(Rotate dialRotator) {
        bool solved = true;
        for (int i = 0; i < numButtons; i++) {
            float angle = Quaternion.Angle(dialRotators[i].gameObject.transform.localRotation, solutionRotations[i]);
            if (angle > maxAchievalDelta) {
                solved = false;
                break;
            }
        }

        if (solved) {
            this.solved = true;
            Controller.UnZoomCamera();
            for (int i = 0; i < numButtons; i++) {
                // Rotators are disabled so the dials can't be moved once solved, and the
                // correction animation turns each dial to its exact solution rotation.
                dialRotators[i].SetEnabled(false);
                dialCorrectionAnimations[i].Start();
                openSideDoorsAnimation.Start();
                this.solved = true;
            }
        }
    }

    void CreateDialCorrectionAnimations() {
        for (int i = 0; i < numButtons; i++) {
            dialCorrectionAnimations[i] = new Animate(dials[i]);
            // Turns toward the exact solution rotation, passing 5f as the velocity argument,
            // instead of taking a fixed time.
            dialCorrectionAnimations[i].RotateAtVelocity(solutionRotations[i], 5f);
        }
    }

    /// <summary>
    /// A parent animation with no object of its own, which runs both door animations as children.
    /// </summary>
    void CreateOpenSideDoorsAnimation() {
        openSideDoorsAnimation = new Animate();

        Animate leftAnimation = new Animate(leftDoor, 3f);
            leftAnimation.Rotate(leftDoorOpenRotation);
        openSideDoorsAnimation.AddChild(leftAnimation);

        Animate rightAnimation = new Animate(rightDoor, 3f);
            rightAnimation.Rotate(rightDoorOpenRotation);
        openSideDoorsAnimation.AddChild(rightAnimation);
    }

    /// <summary>
    /// The instant form of the door animation, used when a solved game loads.
    /// </summary>
    void SetSideDoorsOpen() {
        leftDoor.transform.Rotate(leftDoorOpenRotation);
        rightDoor.transform.Rotate(rightDoorOpenRotation);
    }

    bool CanGrabDialRotator(Rotate rotator, GameObject handle) {
        // A dial can only be grabbed once its button sits in the correct holder.
        return buttonStates[rotator.helperId] == ButtonState.PlacedCorrectly;
    }

    void CreateDialDoorAnimations() {
        for (int i = 0; i < numButtons; i++) {
            // Each dial's sequence slides its door down 0.12. The dial's forward move is a child
            // of the door animation, not of the parent.
            dialDoorAnimations[i] = new Animate();
            
            Animate doorAnimation = new Animate(dialDoors[i], 1f);
                doorAnimation.Translate(dialDoorTranslation);
            dialDoorAnimations[i].AddChild(doorAnimation);

            Animate dialAnimation = new Animate(dials[i], 1f);
                dialAnimation.Translate(dialTranslations[i]);
            doorAnimation.AddChild(dialAnimation);
        }
    }

    /// <summary>
    /// The instant form of the dial door animation, used on load for correctly placed or active
    /// buttons.
    /// </summary>
    void SetDialDoorOpen(int dialIndex) {
        dialDoors[dialIndex].transform.Translate(dialDoorTranslation);
        dials[dialIndex].transform.Translate(dialTranslations[dialIndex]);
    }

    public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);
        // When this puzzle is the debug target and not solved, all three buttons are put in the
        // inventory and the big window is set to this panel.
        if (!solved && chapter.debugPuzzle == this) {
            for (int i = 0; i < numButtons; i++) {
                InventoryManager.instance.DebugAdd(inventoryItems[i]);
            }
            obeliskManager.SetWindowPanel(ObeliskManager.Panel.RoverCamPanel);
        }
    }

    /// <summary>
    /// No view is reachable until the combination puzzle is done. Views other than the default also
    /// need the big window to show this panel.
    /// </summary>
    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        if (!((Chapter_2)chapter).obeliskCombinationPuzzle.Done()) {
            return false;
        } else if (cameraView != defaultCameraView) {
            return (obeliskManager.GetBigWindowPanel() == ObeliskManager.Panel.RoverCamPanel);
        } else {
            return true;
        }
    }

    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView) {
            // Window turning is locked while in the default view and unlocked on leaving to its
            // parent view.
            obeliskManager.AllowWindowTurning(false);
        }
    }

    public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView.parent) {
            obeliskManager.AllowWindowTurning(true);
        }
    }

    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle) {
        Journal.SetPageAllowed(Journal.JournalPage.RoverCam);
    }
}
