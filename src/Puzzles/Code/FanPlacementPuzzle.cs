/*
 * Runs a puzzle in which two fan pieces are picked up as inventory items and dropped into their
 * slots, after which all four fans and the drone play a solved animation. DoStart records every
 * fan's starting local transform, registers the first two fans as inventory items that report back
 * through InventoryItemStateChange, and builds the animation tree once. LoadPuzzle restores
 * per-piece flags from SavedGame and sets zoom regions and shadows to match. A Dropped state marks
 * and saves a piece; a Placed state checks whether all pieces are done and starts the animation.
 * DoUpdate ticks the callout, the animation and the shadows every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class FanPlacementPuzzle : Puzzle {
    enum Fans {
        FRONT_DRIVER,
        FRONT_PASS,
        BACK_DRIVER,
        BACK_PASS
    }

    /// <summary>
    /// Values index fanPuzzleZoomRegions, so SmallFan (1) selects the second piece's zoom view in
    /// StartEntering.
    /// </summary>
    enum FansZoomRegions {
        LargeFan,
        SmallFan
    }

    /// <summary>
    /// Only the first numPieces entries of fans are puzzle pieces, but all totalNumFans are
    /// animated, so fans needs four entries and the per-piece arrays need two.
    /// </summary>
    private const int numPieces = 2;
    private const int totalNumFans = 4;
    private bool DEBUG_RESET = false;

    public GameObject[] fans;
    public GameObject[] fanPuzzleLocations;
    public CameraView[] fanPuzzleZoomRegions;
    public CameraView[] slotZoomRegions;
    public GameObject brokenFan;
    public Puzzle fanAssemblyPuzzle;
    public GameObject drone;
    public GameObject[] itemsToDetach;

    /// <summary>
    /// Keyed by fan object so CustomRotation can find the base angles from the Animate's gameObject
    /// alone.
    /// </summary>
    private Dictionary<GameObject, Vector3> initialFanRotations = new Dictionary<GameObject, Vector3>();
    private List<Vector3> initialFanPositions = new List<Vector3>();

    /// <summary>
    /// A flag becomes true once its piece is dropped and is persisted under "pieceSolved0" and
    /// "pieceSolved1".
    /// </summary>
    private bool[] pieceSolved = new bool[numPieces];
    private InventoryItem[] inventoryItems = new InventoryItem[numPieces];

    private Animate solvedAnimation;

    private Callout singletapCallout;

    public override void DoStart() {
        for (int i = 0; i < totalNumFans; i++) {
            initialFanPositions.Add(fans[i].transform.localPosition);
            initialFanRotations[fans[i]] = fans[i].transform.localEulerAngles;
        }

        Texture2D[] icons = {
                    Resources.Load<Texture2D>("InventoryIcons/Fan_Big"),
                    Resources.Load<Texture2D>("InventoryIcons/Fan_Small"),
                };

        for (int i = 0; i < numPieces; i++) {
            Utilities.AddBoxCollider(fans[i]);

            // Ids are consecutive from BigFan, so fan 0 gets BigFan and fan 1 the next id,
            // matching the Fan_Big then Fan_Small icon order.
            InventoryItemId inventoryItemId = (InventoryItemId)((int)InventoryItemId.BigFan + i);
            inventoryItems[i] = new InventoryItem(inventoryItemId,
                fans[i], icons[i], Vector3.up * 0.03f,
                fanPuzzleZoomRegions[i], null, InventoryItemStateChange);
            inventoryItems[i].dropNormal = Vector3.up;
            // helperIndex carries the piece index back into InventoryItemStateChange, which uses
            // it to index pieceSolved, the zoom regions and fans.
            inventoryItems[i].helperIndex = i;
            inventoryItems[i].CanPickUpCustom = CanPickUpCustom;

            // The broken fan also gets the parent of its zoom region as a pick-up camera view.
            if (fans[i] == brokenFan)
                inventoryItems[i].AddPickUpCameraView(fanPuzzleZoomRegions[i].parent);

            InventoryManager.instance.Register(inventoryItems[i]);
        }

        CreateSolvedAnimation();

        singletapCallout = new Callout("taponce");
    }

    public override void LoadPuzzle() {
        if (DEBUG_RESET) {
            solved = false;
            ResetPuzzle();
        }

        for (int i = 0; i < numPieces; i++) {
            // A solved puzzle overrides the saved keys, so both pieces count as solved whatever
            // was stored.
            pieceSolved[i] = (solved || SavedGame.Get(this, "pieceSolved" + i, false));

            if (pieceSolved[i])
                inventoryItems[i].enabled = false;

            // Only show the shadow of a fan if it's not solved and not dislodged
            ShowItemShadow(fans[i], !pieceSolved[i]);
            // Don't zoom in on part of the puzzle if it's solved
            slotZoomRegions[i].allowed = !pieceSolved[i];
            // Don't zoom in on each fan if we're solved
            fanPuzzleZoomRegions[i].allowed = !pieceSolved[i] && !solved;
        }
    }

    /// <summary>
    /// Only the two pieces are reset, and only in saved data and transforms; the in-memory flags
    /// keep their values until LoadPuzzle rereads the keys.
    /// </summary>
    public override void ResetPuzzle() {
        for (int i = 0; i < numPieces; i++) {
            SavedGame.Set(this, "pieceSolved" + i, false);
            fans[i].transform.localPosition = initialFanPositions[i];
            fans[i].transform.localEulerAngles = initialFanRotations[fans[i]];
        }
    }

    public override void SavePuzzle() {
    }

    /// <summary>
    /// Copies world position and rotation from the tabletop markers, unlike the local values stored
    /// in DoStart.
    /// </summary>
    public void SetUpTabletop() {
        // Only move fans that haven't been picked up yet
        for (int i = 0; i < numPieces; i++) {
            if (!pieceSolved[i]) {
                fans[i].transform.position = fanPuzzleLocations[i].transform.position;
                fans[i].transform.rotation = fanPuzzleLocations[i].transform.rotation;
            }
        }
    }

    void InventoryItemStateChange(InventoryItem inventoryItem) {
        // A drop closes that slot's zoom view and saves the piece at once, so it stays solved
        // across loads.
        if (inventoryItem.state == InventoryItem.State.Dropped) {
            pieceSolved[inventoryItem.helperIndex] = true;
            slotZoomRegions[inventoryItem.helperIndex].allowed = false;
            SavedGame.Set(this, "pieceSolved" + inventoryItem.helperIndex, true);
        }
        else if (inventoryItem.state == InventoryItem.State.Placed) {
            // pieceSolved is only set on Dropped or on load, so this check passes only after every
            // piece has been dropped.
            bool allSolved = true;
            for (int i = 0; i < numPieces; i++) {
                if (!pieceSolved[i]) {
                    allSolved = false;
                    break;
                }
            }
            if (allSolved) {
                solved = true;
                CameraViewManager.instance.ZoomOut();
                StartSolvedAnimation();
            }
        }
        else if (inventoryItem.state == InventoryItem.State.Adding) {
            ShowItemShadow(fans[inventoryItem.helperIndex], false);
        }
        else if (inventoryItem.state == InventoryItem.State.Inventory) {
            ShowItemShadow(fans[inventoryItem.helperIndex], false);
        }

        // Every state change, including going back to the inventory, closes that fan's zoom view
        // until LoadPuzzle sets it again.
        fanPuzzleZoomRegions[inventoryItem.helperIndex].allowed = false;
    }

    /// <summary>
    /// The broken fan can be picked up only after fanAssemblyPuzzle reports Done; the other fan
    /// always can.
    /// </summary>
    bool CanPickUpCustom(InventoryItem inventoryItem) {
        if (inventoryItem.gameObject == brokenFan) {
            return fanAssemblyPuzzle.Done();
        }
        else {
            return true;
        }
    }

    public override void DoActiveUpdate() {
    }

    /// <summary>
    /// Runs whether or not the puzzle is the active one, so the animation keeps playing after
    /// ZoomOut.
    /// </summary>
    public override void DoUpdate() {
        singletapCallout.Update();

        solvedAnimation.Update();

        // Update shadows
        for (int i = 0; i < numPieces; i++) {
            AttenuateItemShadow(i);
        }
    }

    public override void DoActiveOnGUI() {
    }

    public override void DoOnGUI() {
        singletapCallout.OnGUI();
    }

    /// <summary>
    /// Each fan gets its own chain of steps: x tilts of +45, −90, +45 degrees, then z tilts of the
    /// same sizes, then a 4-second custom wobble. Each axis's offsets add up to zero, which returns
    /// the fan to its start angle.
    /// </summary>
    void CreateSolvedAnimation() {
        solvedAnimation = new Animate();

        Animate lastSmallAnimation = null;
        for (int i = 0; i < totalNumFans; i++) {
            Animate smallFanAnimation0 = new Animate(fans[i], 0.5f);
            smallFanAnimation0.SetRotationOffset(Vector3.right * 45.0f);
            solvedAnimation.AddChild(smallFanAnimation0);

            Animate smallFanAnimation1 = new Animate(fans[i], 1.0f);
            smallFanAnimation1.SetRotationOffset(Vector3.left * 90.0f);
            smallFanAnimation0.AddChild(smallFanAnimation1);

            Animate smallFanAnimation2 = new Animate(fans[i], 0.5f);
            smallFanAnimation2.SetRotationOffset(Vector3.right * 45.0f);
            smallFanAnimation1.AddChild(smallFanAnimation2);

            Animate smallFanAnimation3 = new Animate(fans[i], 0.5f);
            // Even fans (0, 2) tilt forward first and odd fans (1, 3) back, so neighbours mirror
            // each other; the next two steps flip the sign to match.
            smallFanAnimation3.SetRotationOffset(((i % 2) == 0 ? Vector3.forward : Vector3.back) * 45.0f);
            smallFanAnimation2.AddChild(smallFanAnimation3);

            Animate smallFanAnimation4 = new Animate(fans[i], 1.0f);
            smallFanAnimation4.SetRotationOffset(((i % 2) != 0 ? Vector3.forward : Vector3.back) * 90.0f);
            smallFanAnimation3.AddChild(smallFanAnimation4);

            Animate smallFanAnimation5 = new Animate(fans[i], 0.5f);
            smallFanAnimation5.SetRotationOffset(((i % 2) == 0 ? Vector3.forward : Vector3.back) * 45.0f);
            smallFanAnimation4.AddChild(smallFanAnimation5);

            lastSmallAnimation = new Animate(fans[i], 4.0f);
            lastSmallAnimation.AnimationUpdate = CustomRotation;
            smallFanAnimation5.AddChild(lastSmallAnimation);

            // Only fan 0's final step tells the drone to start its fans.
            if (i == 0)
                lastSmallAnimation.AnimationDone = StartFans;
        }

        // After the loop lastSmallAnimation is fan 3's wobble, so the drone animation hangs off
        // that chain and its completion ends the sequence.
        Animate droneAnimation = new Animate(drone, 8.0f, 3.0f);
        droneAnimation.AnimationUpdate = CustomDroneAnimation;
        droneAnimation.AnimationDone = EndSolvedAnimation;
        lastSmallAnimation.AddChild(droneAnimation);
    }

    /// <summary>
    /// Fans 0 and 2 circle with z reversed relative to fans 1 and 3.
    /// </summary>
    void CustomRotation(Animate animation) {
        int direction = 1;
        if ((animation.gameObject == fans[0]) || (animation.gameObject == fans[2]))
            direction = -1;

        Vector3 euler = animation.gameObject.transform.localEulerAngles;
        // Over scale 0 to 1 the angle traces two circles, with a 45° radius scaled by an envelope
        // rising to 1 at 0.5 and back to 0. At scale 0.25 the envelope is 0.5 and cos(π) = −1, so
        // x is base − 22.5 and z is base.
        euler.x = initialFanRotations[animation.gameObject].x + Mathf.Cos(animation.scale * Mathf.PI * 2.0f * 2.0f) * 45.0f *
            (animation.scale < 0.5 ? animation.scale * 2.0f : 2.0f - animation.scale * 2.0f);
        euler.z = initialFanRotations[animation.gameObject].z + Mathf.Sin(animation.scale * Mathf.PI * 2.0f * 2.0f) * 45.0f *
            (animation.scale < 0.5 ? animation.scale * 2.0f : 2.0f - animation.scale * 2.0f) * direction;
        animation.gameObject.transform.localEulerAngles = euler;
    }

    void CustomDroneAnimation(Animate animation) {
        // Do not start the animation yet
        if (animation.time < 0.0f)
            return;

        Vector3 pos = animation.gameObject.transform.localPosition;
        pos.y = animation.StartPosition.y;
        float amplitude = 1.0f;
        float additionalOffset = 1.0f;
        float denominator = 8;
        if (animation.scale > 0.25 && animation.scale < 0.75) {
            additionalOffset = 5.0f;
            denominator = 24;
        }
        // Outside 0.25 to 0.75 the lift is (1 − cos)/8, inside it is (5 − cos)/24. Both give 0.25
        // at scale 0.25 and 0.75, so the height stays continuous; it sags to 4/24 at 0.5 and
        // returns to 0 at scale 1.
        pos.y += (-Mathf.Cos(Mathf.PI * 2.0f * animation.scale * 2.0f) + additionalOffset) / denominator * amplitude;
        // The drone drifts 0.05 along local x over the whole run.
        pos.x = animation.StartPosition.x + animation.scale * 0.05f;
        animation.gameObject.transform.localPosition = pos;

        Vector3 euler = animation.StartRotation;
        float amplitude2 = 0.0f;
        // Pitch stays 0 outside 0.1 to 0.9. The outer bands ease from 0 at 0.1 to 1 at 0.3, the
        // middle swings 1, −1, 1 by 0.7, and the curve returns to 0 at 0.9, scaled by 10 degrees.
        if (animation.scale > 0.1 && animation.scale < 0.9) {
            if (animation.scale < 0.3 || animation.scale > 0.7) {
                amplitude2 = -Mathf.Sin(Mathf.PI * animation.scale * 5.0f) / 2.0f + 0.5f;
            }
            else {
                amplitude2 = -Mathf.Sin(Mathf.PI * animation.scale * 5.0f);
            }
        }
        // With u = 8·scale − 3 the roll is u/(u⁸ + 0.65): zero at scale 0.375 and a short swing
        // around it. At scale 0, u = −3 gives about −0.0005, so it is nearly flat elsewhere.
        float localEulerZ = (animation.scale * 8.0f - 3.0f) / (Mathf.Pow(animation.scale * 8.0f - 3.0f, 8.0f) + 0.65f);

        float localEulerY = animation.scale;

        euler.x += amplitude2 * 10.0f;
        // Yaw turns linearly to −90 degrees by the end.
        euler.y += (localEulerY) * -90.0f;
        euler.z += localEulerZ * 5.0f;

        animation.gameObject.transform.localEulerAngles = euler;

        aldaNor_LightingInterface.AttenuateItemShadow(aldaNor_LightingInterface.PorchTableItem.Drone, animation.gameObject.transform);
    }

    void StartFans(Animate animation) {
        drone.GetComponent<DroneBehavior>().StartFans();
    }

    void StartSolvedAnimation() {
        // Input and the camera controller stop before playback, and EndSolvedAnimation restores
        // input.
        IM.AllowInput = false;
        chapter.cameraController.Stop();

        // The listed items are unparented so the drone's motion leaves them behind; AttachItems
        // puts them back under the drone when the animation ends.
        DetachItems();

        solvedAnimation.Start();
    }

    void EndSolvedAnimation(Animate animation) {
        AttachItems();

        IM.AllowInput = true;

        drone.GetComponent<DroneBehavior>().StopFans();
    }

    public void DetachItems() {
        foreach (GameObject item in itemsToDetach) {
            item.transform.parent = null;
        }
    }

    public void AttachItems() {
        foreach (GameObject item in itemsToDetach) {
            item.transform.parent = drone.transform;
        }
    }

    /// <summary>
    /// The puzzle is not Done until the solved animation has finished, even after solved is set.
    /// </summary>
    public override bool Done() {
        return base.Done() && solvedAnimation.Done;
    }

    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        // The tap callout appears only when no piece is solved and none is in the inventory.
        if (newCameraView == fanPuzzleZoomRegions[(int)FansZoomRegions.SmallFan]) {
            // This is the first time the user sees the zoomed-in fan puzzle
            bool showCallout = true;
            for (int i = 0; i < numPieces; i++) {
                if (pieceSolved[i] || inventoryItems[i].state == InventoryItem.State.Inventory) {
                    showCallout = false;
                    break;
                }
            }
            if (showCallout)
                singletapCallout.Show();
        }
    }

    /// <summary>
    /// The broken fan maps to the FanRing shadow and every other fan to SmallFan;
    /// AttenuateItemShadow below uses the same mapping.
    /// </summary>
    void ShowItemShadow(GameObject fan, bool showShadow) {
        if (fan == brokenFan) {
            aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.FanRing, showShadow);
        }
        else {
            aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.SmallFan, showShadow);
        }
    }

    void AttenuateItemShadow(int index) {
        if (fans[index] == brokenFan) {
            aldaNor_LightingInterface.AttenuateItemShadow(aldaNor_LightingInterface.PorchTableItem.FanRing, fans[index].transform);
        }
        else {
            aldaNor_LightingInterface.AttenuateItemShadow(aldaNor_LightingInterface.PorchTableItem.SmallFan, fans[index].transform);
        }
    }
}
