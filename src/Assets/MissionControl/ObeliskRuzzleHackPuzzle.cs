/*
 * Runs the obelisk's second ruzzle panel in three stages. First, a key dropped into a holder must
 * be turned to about 90 degrees, which opens the outer door. Next, a drag across a 4x4 grid of
 * buttons must trace solvedPattern in order; a correct path slides the panel up, and a wrong step
 * turns the path red. Finally, clicking an inside drawer and an inside door opens each, and the
 * puzzle is solved only when both are open. The drag state lives in userPattern, dragging and
 * pathCurrentlyGood, which DoActiveUpdate and AddButton share. Load restores each stage instantly
 * from saved flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObeliskRuzzleHackPuzzle : Puzzle {
    /// <summary>
    /// Local z angle at which the key holder counts as turned. KeyRotated accepts anything within
    /// keySolvedDeltaDegrees of it, that is, 85 to 95.
    /// </summary>
    private const float keySolvedRotation = 90;
    private const float keySolvedDeltaDegrees = 5;
    private const int numButtons = 16;
    /// <summary>
    /// Required path as button indices 0 to 15, numbered row by row as GetButton returns them. A
    /// drag must match it entry by entry from the start.
    /// </summary>
    private int[] solvedPattern = { 6, 10, 11, 15, 14, 13, 12, 8, 4, 5, 1, 2, 3 };
    /// <summary>
    /// Maps each button index to the index of the panel material that colors that button.
    /// </summary>
    private int[] puzzleToModelMapping = { 15, 14, 12, 11,
                                         3, 13,  2, 10,
                                         6,  5,  9,  8,
                                         0,  4,  1,  7 };
    /// <summary>
    /// Buttons touched in the current drag, in order. Touching the same button as the last entry
    /// again is not recorded.
    /// </summary>
    private List<int> userPattern = new List<int>();

    private ObeliskManager obeliskManager;
    private CameraView keyCameraView;
    private GameObject key;
    private GameObject keyPuzzleLocation;
    private GameObject keyOriginalParent;
    private InventoryItem keyInventoryItem;
    private bool keyInserted;
    private Vector3 farStagingDistance = Vector3.forward * 0.1f;
    private Vector3 closeStagingDistance = Vector3.forward * 0.05f;
    private Rotate keyRotator;
    private GameObject keyHolder;
    private GameObject door;
    private Animate openDoorAnimation;
    private Vector3 translateDoorBack = Vector3.back * 0.02f;
    private Vector3 translateDoorDown = Vector3.down * 0.34f;
    private bool doorOpen;
    private GameObject panel;
    private bool panelOpen;
    /// <summary>
    /// True from a click on a button until the path fails, is released or completes.
    /// </summary>
    private bool dragging;
    private Plane panelPlane;
    private Bounds panelBounds;
    private Animate openPanelAnimation;
    private Vector3 translatePanel1 = Vector3.back * 0.01f;
    private Vector3 translatePanel2 = Vector3.up * 0.2f;
    /// <summary>
    /// Becomes false at the first mismatch, after which every further button turns red.
    /// </summary>
    private bool pathCurrentlyGood;
    private GameObject insideDoor;
    private GameObject insideDrawer;
    private bool insideDoorOpen;
    private bool insideDrawerOpen;
    private Animate insideDoorOpenAnimation;
    private Animate insideDrawerOpenAnimation;
    private Vector3 insideDoorRotation = Vector3.down * 120;
    private Vector3 insideDrawerTranslation = Vector3.forward * 0.13f;
    private Color startingColor;


    public override void DoStart() {
        obeliskManager = ((Chapter_2)chapter).obeliskManager;

        // Load the panel
        GameObject puzzlePanel = Utilities.LoadGameObject("Ruzzle2Puzzle");
        obeliskManager.RegisterPuzzle(ObeliskManager.Panel.Ruzzle2Panel, this, puzzlePanel);

        // Setup the game
        keyCameraView = CameraViewManager.instance.GetCameraView(CameraViewId.Ruzzle2KeyOrbit);
        key = Utilities.LoadGameObject("RuzzlePuzzle2Key");
        Utilities.AddBoxCollider(key);
        keyPuzzleLocation = Utilities.LoadGameObject("Ruzzle-Hack Puzzle Key Location");
        keyOriginalParent = key.transform.parent.gameObject;

        keyInventoryItem = new InventoryItem(InventoryItemId.RuzzleHackKey, key,
            (Texture2D)Resources.Load("InventoryIcons/Ruzzle2Key"), farStagingDistance, 
            ((Chapter_2)chapter).obeliskFourKeyPuzzle.defaultCameraView, defaultCameraView, InventoryItemStateChange);
        keyInventoryItem.dropNormal = Vector3.forward;
        keyInventoryItem.CanPickUpCustom = CanPickUpKey;
        keyInventoryItem.AddDropCameraView(keyCameraView);
        InventoryManager.instance.Register(keyInventoryItem);

        // The holder is the key's original parent, so rotating it turns the inserted key with it.
        keyHolder = key.transform.parent.gameObject;
        Utilities.AddBoxCollider(keyHolder);

        keyRotator = new Rotate(this, keyHolder, Vector3.forward);
        keyRotator.RotatedCallback = KeyRotated;

        door = Utilities.LoadGameObject("Ruzzle2Puzzle/Door");
        CreateOpenDoorAnimation();

        panel = Utilities.LoadGameObject("RuzzlePuzzle2Game");
        Utilities.AddBoxCollider(panel);
        panelBounds = Utilities.GetLocalBounds(panel);
        CreateOpenPanelAnimation();

        insideDoor = Utilities.LoadGameObject("Inside_Door_000");
        insideDrawer = Utilities.LoadGameObject("Inside_Drawer_000");
        Utilities.AddBoxCollider(insideDoor);
        Utilities.AddBoxCollider(insideDrawer);
        CreateInsideDoorAnimation();
        CreateInsideDrawerAnimation();

        // The color of button 0's material is taken as the unlit color that TurnOffAllButtons
        // restores on every button.
        startingColor = panel.renderer.materials[puzzleToModelMapping[0]].color;
    }


    public override void LoadPuzzle() {
        if (earlierPuzzles[0].Done()) {
            Journal.SetPageAllowed(Journal.JournalPage.RuzzleHack);
        }

        // Load the key
        keyInserted = SavedGame.Get(this, "keyInserted", false);
        // The key is placed loose only when it is neither inserted nor in the inventory. Otherwise
        // it becomes a rotate handle.
        if (!keyInserted && keyInventoryItem.state != InventoryItem.State.Inventory) {
            Utilities.CopyPositionRotation(keyPuzzleLocation, key);
            key.transform.parent = keyPuzzleLocation.transform.parent;
        } else {
            keyRotator.AddRotateHandle(key);
        }
        keyRotator.Load();

        // Load the door
        doorOpen = SavedGame.Get(this, "doorOpen", false);
        if (doorOpen) {
            SetDoorOpen();
        }

        // The key can be turned only between insertion and the door opening.
        keyRotator.enabled = keyInserted && !doorOpen;

        // Load the panel
        panelOpen = SavedGame.Get(this, "panelOpen", false);
        if (panelOpen) {
            SetPanelOpen();
        }

        // A solved puzzle always loads with the inside door open.
        insideDoorOpen = solved || SavedGame.Get(this, "insideDoorOpen", false);
        if (insideDoorOpen) {
            SetInsideDoorOpen();
        }

        insideDrawerOpen = SavedGame.Get(this, "insideDrawerOpen", false);
        if (insideDrawerOpen) {
            SetInsideDrawerOpen();
        }

        InventoryItem inventoryItem = InventoryManager.instance.GetInventoryItem(
            InventoryItemId.ObeliskEightButtonKey);
        // When the eight-button key enters the Adding state, ButtonInventoryItemStateChange
        // removes the drawer's mesh collider.
        inventoryItem.StateChange += ButtonInventoryItemStateChange;
    }


    public override void SavePuzzle() {
        SavedGame.Set(this, "keyInserted", keyInserted);
        keyRotator.Save();
        SavedGame.Set(this, "doorOpen", doorOpen);
        SavedGame.Set(this, "panelOpen", panelOpen);
        SavedGame.Set(this, "insideDoorOpen", insideDoorOpen);
        SavedGame.Set(this, "insideDrawerOpen", insideDrawerOpen);
    }


    public override void ResetPuzzle() {
        SavedGame.DeleteKey(this, "keyInserted");
        keyRotator.Reset();
        SavedGame.DeleteKey(this, "doorOpen");
        SavedGame.DeleteKey(this, "panelOpen");
        SavedGame.DeleteKey(this, "insideDoorOpen");
        SavedGame.DeleteKey(this, "insideDrawerOpen");
    }


    public override void DoActiveUpdate() {
        keyRotator.ActiveUpdate();

        // A fresh click on the panel resets all colors and starts a new attempt, but only if the
        // click hits a button.
        if (doorOpen && !panelOpen && !dragging && Utilities.ConsumeIfClicked(panel)) {
            panelPlane = new Plane(panel.transform.forward, panel.transform.position);
            int button = GetButton();
            TurnOffAllButtons();
            if (button != -1) {
                dragging = true;
                userPattern.Clear();
                pathCurrentlyGood = true;
                AddButton(button);
            }
        } else if (doorOpen && dragging && IM.dragging) {
            IM.InputConsumed = true;
            int button = GetButton();
            if (button == -1) {
                dragging = false;
                PathWentBad();
            // Has to be a new button
            } else if (button != userPattern[userPattern.Count - 1]) {
                AddButton(button);
            }
        } else if (doorOpen && dragging && IM.upThisFrame) {
            IM.InputConsumed = true;
            dragging = false;
            PathWentBad();
            TurnButtonGreen(solvedPattern[0]);
        }

        // The inside parts respond only after the panel has finished sliding open.
        if (panelOpen && openPanelAnimation.Done) {
            if (!insideDrawerOpen && Utilities.ConsumeIfClicked(insideDrawer)) {
                insideDrawerOpenAnimation.Start();
                insideDrawerOpen = true;
                Utilities.RemoveBoxCollider(insideDrawer);
                // Once the drawer is open, its box collider is replaced with a mesh collider.
                Utilities.AddMeshCollider(insideDrawer, true);
                CheckSolved ();
            }

            if (!insideDoorOpen && Utilities.ConsumeIfClicked(insideDoor)) {
                insideDoorOpenAnimation.Start();
                insideDoorOpen = true;
                // We don't want to change the opening collider to mesh, but we don't want to see it anymore
                insideDoor.GetComponent<Collider>().enabled = false;
                CheckSolved();
            }
        }
    }


    public override void DoUpdate() {
        keyRotator.Update();
        openDoorAnimation.Update();
        openPanelAnimation.Update();
        insideDrawerOpenAnimation.Update();
        insideDoorOpenAnimation.Update();
    }


    private void InventoryItemStateChange(InventoryItem inventoryItem) {
        if (inventoryItem.state == InventoryItem.State.Dropped) {
            keyInserted = true;
            // Any Dropped state here means the key, since only the key item uses this callback.
            // The key returns under the holder so it turns with it.
            key.transform.parent = keyOriginalParent.transform;
            keyRotator.AddRotateHandle(key);
            keyRotator.enabled = true;
            if (CameraViewManager.instance.currentCameraView == keyCameraView) {
                inventoryItem.localStagingOffset = closeStagingDistance;
            }
        }
    }


    private bool CanPickUpKey(InventoryItem inventoryItem) {
        // Pickup requires the four-key puzzle to be done and the key to be loose.
        return ((Chapter_2)chapter).obeliskFourKeyPuzzle.Done() && !keyInserted;
    }


    private void KeyRotated(Rotate rotator, float degrees) {
        // For example, z of 87 gives a difference of 3, which is under 5, so the door opens. Input
        // stays off until OpenDoorAnimationDone turns it back on.
        if (Mathf.Abs(keyHolder.transform.localEulerAngles.z - keySolvedRotation) < keySolvedDeltaDegrees) {
            IM.AllowInput = false;
            rotator.SetEnabled(false);
            openDoorAnimation.Start();
            doorOpen = true;
        }
    }


    private void CreateOpenDoorAnimation() {
        // The door moves back for 0.5 seconds with a 3-second downward child that plays the hum.
        // OpenDoorAnimationDone, registered as the children-done callback, lights the first button
        // and restores input.
        openDoorAnimation = new Animate(door, 0.5f);
        openDoorAnimation.Translate(translateDoorBack);
        openDoorAnimation.AnimationChildrenDone = OpenDoorAnimationDone;
        Animate animateDown = new Animate(door, 3);
        animateDown.Translate(translateDoorDown);
        animateDown.PlayFractionatedSfxAtStart("Mechanical Hum2", 0.25f);
        openDoorAnimation.AddChild(animateDown);
    }


    private void CreateOpenPanelAnimation() {
        openPanelAnimation = new Animate(panel, 0.5f);
        openPanelAnimation.Translate(translatePanel1);
        Animate animateUp = new Animate(panel, 3);
        animateUp.Translate(translatePanel2);
        openPanelAnimation.AddChild(animateUp);
    }


    private void SetDoorOpen() {
        // Don't forget offsets
        door.transform.Translate(translateDoorBack);
        door.transform.Translate(translateDoorDown);
        // Lights the first pattern button as a hint, as OpenDoorAnimationDone does after the
        // animated opening.
        TurnButtonGreen(solvedPattern[0]);
    }


    private void SetPanelOpen() {
        panel.transform.Translate(translatePanel1);
        panel.transform.Translate(translatePanel2);
        // An open panel implies the path was completed, so every pattern button is shown green.
        SetPatternSolved();
    }


    private int GetButton() {
        Vector3 point;

        // Maps the pointer onto the panel's plane in local space. For example, with x extents of
        // 0.1 each cell is 0.05 wide, and x = 0.03 gives (0.13 / 0.05) = 2.6, which truncates to
        // column 2. The same formula gives the row, and the index is row * 4 + column.
        if (Utilities.InputPlaneIntersectionPoint(IM.position, panelPlane, out point)) {
            point = panel.transform.InverseTransformPoint(point);

            // Points outside the extents return -1, which callers treat as leaving the panel.
            if (Mathf.Abs(point.x) > panelBounds.extents.x || Mathf.Abs(point.y) > panelBounds.extents.x) {
                return -1;
            }

            int x = (int)((point.x + panelBounds.extents.x) / (panelBounds.size.x / 4));
            int y = (int)((point.y + panelBounds.extents.x) / (panelBounds.size.x / 4));

            // Clamping keeps a point exactly on the far edge, which computes to 4, inside the
            // grid.
            x = Mathf.Clamp(x, 0, 3);
            y = Mathf.Clamp(y, 0, 3);

            return y * 4 + x;
        } else {
            return -1;
        }
    }


    private void PrintUserPattern() {
        string msg = string.Empty;

        for (int i=0; i<userPattern.Count; i++) {
            // Builds a comma-separated list of the touched indices for the Unity log.
            msg += userPattern[i] + ", ";
        }

        Debug.Log(msg);
    }


    private void AddButton(int button) {
        userPattern.Add(button);

        if (pathCurrentlyGood) {
            int buttonIndex = userPattern.Count - 1;
            // The length check keeps the index within solvedPattern before the two entries are
            // compared.
            bool good = userPattern.Count <= solvedPattern.Length;

            if (good) {
                // For example, with the pattern 6, 10, 11, the drag 6, 10, 9 turns green twice,
                // then fails at index 2 because 9 is not 11.
                good = userPattern[buttonIndex] == solvedPattern[buttonIndex];
            }

            if (good) {
                TurnButtonGreen(button);

                // Matching the final entry ends the drag and starts the panel slide. panelOpen is
                // set at once, so the drag branches stop.
                if (userPattern.Count == solvedPattern.Length) {
                    dragging = false;
                    panelOpen = true;
                    openPanelAnimation.Start();
                }
            } else {
                pathCurrentlyGood = false;
                PathWentBad();
            }
        } else {
            // After a failure, each further button only turns red and is never compared.
            TurnButtonRed(button);
        }
    }


    private void OpenDoorAnimationDone(Animate animation) {
        TurnButtonGreen(solvedPattern[0]);
        IM.AllowInput = true;
    }


    private void TurnButtonGreen(int buttonIndex) {
        panel.renderer.materials[puzzleToModelMapping[buttonIndex]].color = Color.green;
    }


    private void TurnButtonRed(int buttonIndex) {
        panel.renderer.materials[puzzleToModelMapping[buttonIndex]].color = Color.red;
    }


    private void TurnOffAllButtons() {
        for (int i=0; i<numButtons; i++) {
            panel.renderer.materials[puzzleToModelMapping[i]].color = startingColor;
        }
    }


    private void PathWentBad() {
        for (int i=0; i<userPattern.Count; i++) {
            // Repaints every button touched so far, including earlier green ones, in red.
            TurnButtonRed(userPattern[i]);
        }
    }


    private void CreateInsideDoorAnimation() {
        insideDoorOpenAnimation = new Animate(insideDoor, 1);
        insideDoorOpenAnimation.Rotate(insideDoorRotation);
    }


    private void SetInsideDoorOpen() {
        insideDoor.transform.Rotate(insideDoorRotation);

        // The collider is disabled to match the animated opening, so a loaded open door cannot be
        // clicked again.
        insideDoor.GetComponent<Collider>().enabled = false;
    }


    private void CreateInsideDrawerAnimation() {
        insideDrawerOpenAnimation = new Animate(insideDrawer, 1);
        insideDrawerOpenAnimation.Translate(insideDrawerTranslation);
    }


    private void SetInsideDrawerOpen() {
        insideDrawer.transform.Translate(insideDrawerTranslation);

        // Makes the same box-to-mesh collider swap as the animated opening does.
        Utilities.RemoveBoxCollider(insideDrawer);
        Utilities.AddMeshCollider(insideDrawer, true);
    }


    private void CheckSolved() {
        // The order does not matter, since both the drawer and door clicks call this check.
        if (insideDoorOpen && insideDrawerOpen) {
            solved = true;
        }
    }


    private void SetPatternSolved() {
        for (int i=0; i<solvedPattern.Length; i++) {
            TurnButtonGreen(solvedPattern[i]);
        }
    }


    public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);

        if (!solved && chapter.debugPuzzle == this) {
            // Give the player the key and open the panel
            InventoryManager.instance.DebugAdd(keyInventoryItem);
            obeliskManager.SetWindowPanel(ObeliskManager.Panel.Ruzzle2Panel);
        }
    }


    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        if (!((Chapter_2)chapter).obeliskCombinationPuzzle.Done()) {
            return false;
        }

        if (cameraView != defaultCameraView) {
            bool distantOpen = obeliskManager.GetBigWindowPanel() == ObeliskManager.Panel.Ruzzle2Panel;
            return distantOpen;
        }

        return true;
    }


    public bool GetKeyDoorOpen() {
        // Reports open only after the opening animation has finished, not merely once the flag is
        // set.
        return insideDoorOpen && insideDoorOpenAnimation.Done;
    }


    public bool GetKeyDrawerOpen() {
        return insideDrawerOpen && insideDrawerOpenAnimation.Done;
    }


    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView) {
            obeliskManager.AllowWindowTurning(false);
        }
    }


    public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView.parent) {
            obeliskManager.AllowWindowTurning(true);
        }
    }


    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle) {
        Journal.SetPageAllowed(Journal.JournalPage.RuzzleHack);
    }


    private void ButtonInventoryItemStateChange(InventoryItem inventoryItem) {
        if (inventoryItem.state == InventoryItem.State.Adding) {
            Utilities.RemoveMeshCollider(insideDrawer);
        }
    }
}
