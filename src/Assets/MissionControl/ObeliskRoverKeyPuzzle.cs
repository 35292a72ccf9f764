/*
 * Runs the obelisk's rover-key panel, where a door key brought from the inventory opens a pair of
 * swinging doors, after which a screw drives a rotating door. DoStart loads the models, registers
 * the key as an inventory item and builds the screw rotator and the door animation, and LoadPuzzle
 * then restores either the opened or the closed state from the save. Dropping the key sets
 * doorKeyInserted, and that flag alone lets CanGrabScrew allow the screw to be grabbed. Placing
 * the key starts the door animation. Every screw turn sets both the screw's slide and the rotating
 * door's angle from the rotator's single completed fraction.
 */
using UnityEngine;

public class ObeliskRoverKeyPuzzle : Puzzle {
    /// <summary>
    /// Multiplies the key item's default drop distance threshold, so a value of 3 triples how far
    /// from its target a drop still counts.
    /// </summary>
    private const float doorKeyDropDistanceThresholdMultiplier = 3;
    /// <summary>
    /// Rotation range passed to SetLimits. The completed fraction of this range also sets the
    /// rotating door angle and the screw slide.
    /// </summary>
    private const float maxScrewDegrees = 2160;
    private const float maxRotatingDoorDegrees = 180;
    private CameraView doorCameraView;
    private GameObject doorKey;
    private GameObject leftDoorKey;
    private GameObject rightDoorKey;
    private GameObject doorKeyPuzzleLocation;
    private GameObject doorKeyOriginalParent;
    private InventoryItem doorKeyInventoryItem;
    private bool doorKeyInserted;
    /// <summary>
    /// Staging offset used when the key is registered. InventoryItemStateChange replaces it with
    /// closeStagingDistance when the key is dropped while the door view is current.
    /// </summary>
    private Vector3 farStagingDistance = Vector3.forward * 0.1f;
    private Vector3 closeStagingDistance = Vector3.forward * 0.02f;
    private Animate swingingDoorAnimation;
    private Vector3 swingingDoorRotation = Vector3.right * 120;
    private GameObject leftDoor;
    private GameObject rightDoor;
    private GameObject boltAndScrewDoor;
    private Vector3 boltAndScrewDoorTranslation = Vector3.up * 0.071759f;
    private GameObject rotatingDoor;
    private GameObject screw;
    private Rotate screwRotator;
    private Vector3 screwStartingPosition;
    /// <summary>
    /// Screw slide at fraction 1, applied from screwStartingPosition. For example, fraction 0.5
    /// moves the screw 0.084 units left.
    /// </summary>
    private Vector3 maxScrewTranslation = Vector3.left * 0.168f;
    private Vector3 rotatingDoorStartingRotation;
    private Vector3 rotatingDoorMaxRotation = Vector3.up * maxRotatingDoorDegrees;
    private ObeliskManager obeliskManager;
    private InventoryItem personKeyGemInventoryItem;


    public override void DoStart() {
        // The cast requires this puzzle's chapter to be a Chapter_2, or it throws.
        obeliskManager = ((Chapter_2)chapter).obeliskManager;

        // Load the panel
        GameObject puzzlePanel = Utilities.LoadGameObject("RoverKeyPuzzle");
        obeliskManager.RegisterPuzzle(ObeliskManager.Panel.RoverKeyPanel, this, puzzlePanel);

        // Setup camera views
        doorCameraView = CameraViewManager.instance.GetCameraView(CameraViewId.RoverKeyPuzzleDoorsOrbit);

        // Setup the door key
        doorKey = Utilities.LoadGameObject("Spare_Key_for_hidden_place");
        // The collider goes on child index 1 of the key rather than on its root, so the key model
        // needs at least two children.
        Utilities.AddBoxCollider(doorKey.transform.GetChild(1).gameObject, Vector3.right * 0.5f, new Vector3(4, 2, 2));
        leftDoorKey = Utilities.LoadGameObject("RoverKeyPuzzle/Door_L/Key_Door_L/Key_L");
        rightDoorKey = Utilities.LoadGameObject("RoverKeyPuzzle/Door_R/Key_Door_R/Key_R");

        // Load doors
        leftDoor = Utilities.LoadGameObject("RoverKeyPuzzle/Door_L");
        rightDoor = Utilities.LoadGameObject("RoverKeyPuzzle/Door_R");
        boltAndScrewDoor = Utilities.LoadGameObject("Bolt_and_Screw_Door");
        rotatingDoor = Utilities.LoadGameObject("RoverKeyPuzzle/RotatingDoor");

        // Set up the screw
        screw = Utilities.LoadGameObject("Nut");
        Utilities.AddBoxCollider(screw);

        // Set up the rotating door
        Utilities.AddMeshCollider(rotatingDoor);

        // Save some initial orientations
        rotatingDoorStartingRotation = rotatingDoor.transform.localEulerAngles;
        // The poses are saved before anything moves, so UpdateScrewAndRotatingDoor can rebuild
        // absolute poses from them.
        screwStartingPosition = screw.transform.localPosition;

        // Get the door key drop puzzle location
        doorKeyPuzzleLocation = Utilities.LoadGameObject("Panel6Key_Hidden");
        // The key returns to this parent when it is dropped or loaded. The puzzle location's
        // parent holds it only while it lies loose.
        doorKeyOriginalParent = doorKey.transform.parent.gameObject;

        doorKeyInventoryItem = new InventoryItem(InventoryItemId.ObeliskPanel6DoorKey, doorKey,
            (Texture2D)Resources.Load("InventoryIcons/RoverKeyPuzzleDoorKey"), farStagingDistance, 
            ((Chapter_2)chapter).obeliskEightButtonPuzzle.defaultCameraView, defaultCameraView, InventoryItemStateChange);
        doorKeyInventoryItem.dropNormal = Vector3.forward;
        doorKeyInventoryItem.CanPickUpCustom = CanPickUpKey;
        doorKeyInventoryItem.dropDistanceThreshold *= doorKeyDropDistanceThresholdMultiplier;
        doorKeyInventoryItem.AddDropCameraView(doorCameraView);
        // InventoryItemStateChange is this item's state callback, and LoadPuzzle also attaches it
        // to the person key gem item.
        InventoryManager.instance.Register(doorKeyInventoryItem);

        // Rotate the screw
        screwRotator = new Rotate(this, screw, Vector3.right, Vector3.down);
        screwRotator.CanGrabCallback = CanGrabScrew;
        screwRotator.RotatedCallback = ScrewRotated;
        screwRotator.SetLimits(0, maxScrewDegrees);
        // The screw turns five times faster per input than the rotator's default rate.
        screwRotator.rotationalVelocityMultiplier *= 5;

        CreateSwingingDoorAnimation();
    }


    public override void LoadPuzzle() {
        // A solved puzzle always loads with the key inserted and the doors open, even when the
        // saved flag is missing.
        doorKeyInserted = solved || SavedGame.Get(this, "doorKeyInserted", false);
        SetDoorKeyInserted(doorKeyInserted);
        // The parent is reset first, and only a key that is neither inserted nor in the inventory
        // is then moved to lie loose at the puzzle location.
        doorKey.transform.parent = doorKeyOriginalParent.transform;
        if (doorKeyInserted) {
            SetDoorsOpen();
        } else if (doorKeyInventoryItem.state != InventoryItem.State.Inventory) {
            // Drop it in the puzzle location
            doorKey.transform.parent = doorKeyPuzzleLocation.transform.parent;
            Utilities.CopyPositionRotation(doorKeyPuzzleLocation, doorKey);
        }
        // The marker object is hidden in every branch, after its pose has been copied where
        // needed.
        doorKeyPuzzleLocation.SetActive(false);

        screwRotator.Load();
        // Applies the restored screw fraction to both the screw and the rotating door.
        UpdateScrewAndRotatingDoor();

        personKeyGemInventoryItem = InventoryManager.instance.GetInventoryItem(
            InventoryItemId.ObeliskPersonKeyGem);
        personKeyGemInventoryItem.StateChange += InventoryItemStateChange;
    }


    public override void SavePuzzle() {
        SavedGame.Set(this, "doorKeyInserted", doorKeyInserted);
        screwRotator.Save();
    }


    public override void ResetPuzzle() {
        SavedGame.DeleteKey(this, "doorKeyInserted");
        screwRotator.Reset();
    }


    public override void DoActiveUpdate() {
        screwRotator.ActiveUpdate();
    }


    public override void DoUpdate() {
        swingingDoorAnimation.Update();
        screwRotator.Update();
    }


    public bool KeyDoorsOpen() {
        return doorKeyInserted;
    }


    private void InventoryItemStateChange(InventoryItem inventoryItem) {
        // The gem entering the Adding state is what marks this puzzle solved.
        if (inventoryItem == personKeyGemInventoryItem && inventoryItem.state == InventoryItem.State.Adding) {
            solved = true;
        } else if (inventoryItem.state == InventoryItem.State.Dropped) {
            // Dropping the key counts as inserting it. The key goes back under its original parent
            // and gets the closer staging offset if the door view is active.
            if (inventoryItem.gameObject == doorKey) {
                doorKeyInserted = true;
                doorKey.transform.parent = doorKeyOriginalParent.transform;
                if (CameraViewManager.instance.currentCameraView == doorCameraView) {
                    inventoryItem.localStagingOffset = closeStagingDistance;
                }
            }
        } else if (inventoryItem.state == InventoryItem.State.Placed) {
            if (inventoryItem.gameObject == doorKey) {
                // Placing the key swaps the loose key for the two halves in the doors and starts
                // all three door motions together.
                swingingDoorAnimation.Start();
                doorKey.SetActive(false);
                leftDoorKey.SetActive(true);
                rightDoorKey.SetActive(true);
            }
        }
    }


    private bool CanPickUpKey(InventoryItem inventoryItem) {
        // Pickup is allowed only while the obelisk shows this panel and both cubby coordinates are
        // 1.
        return inventoryItem.gameObject == doorKey && obeliskManager.GetPanel() == ObeliskManager.Panel.RoverKeyPanel &&
            obeliskManager.CubbyX == 1 &&
            obeliskManager.CubbyY == 1;
    }


    /// <summary>
    /// Hides whichever key models must not show: the loose key once it is inserted, or the two
    /// in-door halves until then. The other set keeps its scene state.
    /// </summary>
    private void SetDoorKeyInserted(bool inserted) {
        if (inserted) {
            doorKey.SetActive(false);
        } else {
            leftDoorKey.SetActive(false);
            rightDoorKey.SetActive(false);
        }
    }


    /// <summary>
    /// Builds a root Animate with no target of its own that holds three 2-second children. Both
    /// doors rotate by swingingDoorRotation and the bolt-and-screw door slides up. DoUpdate drives
    /// all of them through the root.
    /// </summary>
    private void CreateSwingingDoorAnimation() {
        swingingDoorAnimation = new Animate();
        Animate doorAnimation = new Animate(leftDoor, 2);
        doorAnimation.Rotate(swingingDoorRotation);
        swingingDoorAnimation.AddChild(doorAnimation);
        doorAnimation = new Animate(rightDoor, 2);
        doorAnimation.Rotate(swingingDoorRotation);
        swingingDoorAnimation.AddChild(doorAnimation);
        doorAnimation = new Animate(boltAndScrewDoor, 2);
        doorAnimation.Translate(boltAndScrewDoorTranslation);
        swingingDoorAnimation.AddChild(doorAnimation);
    }


    /// <summary>
    /// Instant version of the swinging animation, used on load. The offsets are relative to the
    /// current transform, so this expects the doors in their closed pose.
    /// </summary>
    private void SetDoorsOpen() {
        leftDoor.transform.Rotate(swingingDoorRotation);
        rightDoor.transform.Rotate(swingingDoorRotation);
        boltAndScrewDoor.transform.Translate(boltAndScrewDoorTranslation);
    }


    private void ScrewRotated(Rotate rotator, float degrees) {
        UpdateScrewAndRotatingDoor();
    }


    private void UpdateScrewAndRotatingDoor() {
        // For example, fraction 0.25 gives the door 45 degrees about its y axis and moves the
        // screw 0.042 units left.
        float fraction = screwRotator.fractionComplete;

        // Rotate the door
        rotatingDoor.transform.localEulerAngles = rotatingDoorStartingRotation;
        rotatingDoor.transform.Rotate(rotatingDoorMaxRotation * fraction);

        // Translate the screw
        screw.transform.localPosition = screwStartingPosition;
        screw.transform.Translate(maxScrewTranslation * fraction);
    }


    public bool GetRotatingGemDoorOpen() {
        // Counts as open when the door's local y angle is more than 75 degrees from 0 in either
        // direction. DeltaAngle handles wraparound, so 300 is 60 away and counts as closed, while
        // fraction 0.5 gives 90 and counts as open.
        return Mathf.Abs(Mathf.DeltaAngle(rotatingDoor.transform.localEulerAngles.y, 0)) < 75;
    }


    public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);

        // Only acts when the puzzle is left unsolved and it is the chapter's debug puzzle.
        if (!solved && chapter.debugPuzzle == this) {
            // Give the player the key and set the window panel
            InventoryManager.instance.DebugAdd(doorKeyInventoryItem);
            obeliskManager.SetWindowPanel(ObeliskManager.Panel.RoverKeyPanel);
        }
    }


    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        // No view of this puzzle is allowed until the combination puzzle is done. Views other than
        // the default also need the big window to show this panel.
        if (!((Chapter_2)chapter).obeliskCombinationPuzzle.Done()) {
            return false;
        }

        if (cameraView != defaultCameraView) {
            return obeliskManager.GetBigWindowPanel() == ObeliskManager.Panel.RoverKeyPanel;
        }

        return true;
    }


    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        // Window turning is locked while the default view is in use and is released only when
        // leaving to that view's parent.
        if (newCameraView == defaultCameraView) {
            obeliskManager.AllowWindowTurning(false);
        }
    }


    public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView.parent) {
            obeliskManager.AllowWindowTurning(true);
        }
    }


    private bool CanGrabScrew(Rotate rotator, GameObject handle) {
        // The screw can be grabbed only once the key is inserted.
        return doorKeyInserted;
    }
}
