/*
 * Runs a staged puzzle on the top of the obelisk. First, the crank handle, which doubles as the
 * key, is dropped onto the gear. Turning the gear pulls the nested rings back to their rest
 * positions and slides two main doors apart, and finishing the crank plays an alignment animation.
 * The player then clicks marbles to move each one into an empty neighbouring slot. When the four
 * inner marbles reach one target layout, the rings flip and the inner slots are swapped; when all
 * eight reach a second layout, the marbles shift outward and the inner doors swing open. Four
 * progress flags and each slot's marble id are saved, and LoadPuzzle rebuilds the same poses
 * instantly, so DoStart must run first to build every object, animation and slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class TopGyroscopePuzzle : Puzzle {

    Vector3 farStagingDistance = Vector3.forward * 0.1f;
    
    const int keyIndex = 1;
    /// <summary>
    /// Upper limit passed to SetLimits, so the gear's allowed range of 0 to 1800 degrees is five
    /// full turns.
    /// </summary>
    const float gearRotatorMax = 1800f;

    const int numDoors = 4;
    const int numInnerMarbles = 4;
    const int numMarbles = 8;
    const int numRings = 4;
    /// <summary>
    /// Five slots on ring 0 (top, bottom, left, right and centre) plus four on ring 2. Slot ids are
    /// produced by casting 0 to 8 to MarbleLocationId.
    /// </summary>
    const int numMarbleLocations = 9;
    /// <summary>
    /// Base distance for the ending marble shift. Inner entries move 0.0864 × 0.6 ≈ 0.052 and outer
    /// entries move 0.0864 × 0.1 ≈ 0.0086.
    /// </summary>
    const float slotDistance = 0.08640671f;
    /// <summary>
    /// The same two fractions also scale the ending spin: 360 × 0.6 = 216 degrees for inner entries
    /// and 360 × 0.1 = 36 degrees for outer ones.
    /// </summary>
    const float endingInnerMarbleTranslationFraction = 0.6f;
    const float endingOuterMarbleTranslationFraction = 0.1f;
    const float mainDoorTranslation = 0.25f;
    /// <summary>
    /// Heights passed to SetInitialPosition for the inner and outer slots. After the flip, every
    /// slot's position.z is overwritten with reversedMarbleLevHeight.
    /// </summary>
    const float innerMarbleLevHeight = 0.011f;
    const float outerMarbleLevHeight = -0.027f;
    const float reversedMarbleLevHeight = 0.03109396f;

    ObeliskManager obeliskManager;

    /// <summary>
    /// crankHandle is the key's own game object. keyOriginalParent records its parent at start, so
    /// LoadPuzzle and a drop can put it back there.
    /// </summary>
    GameObject crankHandle, keyPuzzleLocation, keyOriginalParent;
    InventoryItem keyInventoryItem;
    bool keyInserted = false;

    GameObject gear;
    Rotate gearRotator;
    bool crankDone;

    /// <summary>
    /// Children of the door holder, each rotated by endingDoorRotation when the marbles are solved.
    /// </summary>
    GameObject[] doors = new GameObject[numDoors];

    bool innerRingSolved = false;

    GameObject marbleHolder;
    bool marblesSolved;
    Marble[] innerMarbles = new Marble[numInnerMarbles];
    Marble[] marbles = new Marble[numMarbles];

    /// <summary>
    /// rings[0] is the compartment and each later entry is the parent of the one before it, so
    /// rotating or moving a ring also carries every ring inside it.
    /// </summary>
    GameObject[] rings = new GameObject[numRings];

    Vector3[] initialRingPositions = new Vector3[numRings];

    /// <summary>
    /// Offset of each ring from its rest position, scaled by (1 - fractionComplete). At fraction
    /// 0.25, rings 1 to 3 sit 0.075 back and ring 0 sits 0.075 up.
    /// </summary>
    Vector3[] ringDepths = {
        Vector3.up * 0.1f,
        Vector3.back * 0.1f,
        Vector3.back * 0.1f,
        Vector3.back * 0.1f
    };

    Dictionary<MarbleLocation.MarbleLocationId, MarbleLocation> marbleLocations =
        new Dictionary<MarbleLocation.MarbleLocationId, MarbleLocation>();

    /// <summary>
    /// Target slot for each inner marble, indexed by marble id. This is the start layout with
    /// top/bottom and left/right exchanged: marble 0 starts at Ring0Top and must reach Ring0Bottom.
    /// </summary>
    MarbleLocation.MarbleLocationId[] solvedMarbleLocationsInner = {
        MarbleLocation.MarbleLocationId.Ring0Bottom,
        MarbleLocation.MarbleLocationId.Ring0Top,
        MarbleLocation.MarbleLocationId.Ring0Left,
        MarbleLocation.MarbleLocationId.Ring0Right
    };

    /// <summary>
    /// Second target, indexed by marble id over all eight marbles, and checked only after the flip.
    /// For example, marble 1 must end at Ring2Right and marble 3 at Ring0Top.
    /// </summary>
    MarbleLocation.MarbleLocationId[] solvedMarbleLocationsAll = {
        MarbleLocation.MarbleLocationId.Ring0Left,
        MarbleLocation.MarbleLocationId.Ring2Right,
        MarbleLocation.MarbleLocationId.Ring2Bottom,
        MarbleLocation.MarbleLocationId.Ring0Top,
        MarbleLocation.MarbleLocationId.Ring2Top,
        MarbleLocation.MarbleLocationId.Ring0Bottom,
        MarbleLocation.MarbleLocationId.Ring0Right,
        MarbleLocation.MarbleLocationId.Ring2Left
    };

    /// <summary>
    /// Per-ring rotation used both by the flip animation and by the instant flip on load, so the
    /// two must stay identical.
    /// </summary>
    Vector3[] flipRotations = {
        Vector3.right * 180f,
        Vector3.up * 360f,
        Vector3.right * 360f,
        Vector3.up * 180f
    };

    Animate alignGyroscopeAnimation;
    Animate flipAnimation;
    Animate openDoorsAnimation;

    /// <summary>
    /// Order of marbles in the ending animation, and not marble ids. In the second target, ids 3,
    /// 5, 0 and 6 occupy the Ring0 top, bottom, left and right slots, and ids 4, 2, 7 and 1 occupy
    /// the matching Ring2 slots. Because the distance and degree arrays are indexed by this
    /// position, the first four entries get the inner amounts.
    /// </summary>
    int[] endingMarbleIds = { 3, 5, 0, 6, 4, 2, 7, 1 };

    Vector3[] endingMarbleTranslations = {
        Vector3.up,
        Vector3.down,
        Vector3.right,
        Vector3.left,
        Vector3.up,
        Vector3.down,
        Vector3.right,
        Vector3.left
    };
    /// <summary>
    /// Spin axes expressed in marbleHolder space. They are converted into each marble's local space
    /// before rotating.
    /// </summary>
    Vector3[] endingMarbleRotations = {
        Vector3.left,
        Vector3.right,
        Vector3.up,
        Vector3.down,
        Vector3.left,
        Vector3.right,
        Vector3.up,
        Vector3.down
    };
    float[] endingMarbleTranslationDistance = new float[numMarbles];
    float[] endingMarbleRotationDegrees = new float[numMarbles];
    Vector3 endingDoorRotation = Vector3.back * 90f;

    GameObject topDoor, bottomDoor;
    Vector3 topDoorStartingPosition, bottomDoorStartingPosition;

    /// <summary>
    /// Gear angle at which the crank sound last played. GearRotated compares the current angle
    /// against it.
    /// </summary>
    float previousSfxDegree;
    
    /// <summary>
    /// Both objects are registered twice with the obelisk manager, each time with a different pair
    /// of floats.
    /// </summary>
    GameObject gyroPuzzle;
    GameObject unusedPuzzle;

    /// <summary>
    /// Marble i is tinted colors[i]. colorNames is kept parallel to it only for the mismatch
    /// message in CheckSolution.
    /// </summary>
    Color[] colors = {
        Color.red,
        Color.green,
        new Color(1f, 0.5f, 0f),
        Color.yellow,
        Color.cyan,
        Color.white,
        Color.magenta,
        Color.gray
    };
    string[] colorNames = { "Red", "Green", "Orange", "Yellow", "Cyan", "White", "Magenta", "Gray" };

    #region Initial Setup
    /// <summary>
    /// Order matters here. Rings, their initial positions and the door start positions must exist
    /// before CreateAlignGyroscopeAnimation reads them. Marbles must exist before slots are filled,
    /// and the slots must exist before siblings, positions and the flip animation use them.
    /// </summary>
    public override void DoStart() {

        obeliskManager = ((Chapter_2)chapter).obeliskManager;
        gyroPuzzle = Utilities.LoadGameObject("GyroscopePuzzle");
        obeliskManager.AddTopPuzzle(gyroPuzzle, -180f, 0f);
        obeliskManager.AddTopPuzzle(gyroPuzzle, 170f, 180f);

        unusedPuzzle = Utilities.LoadGameObject("CircleShapesPuzzle");
        obeliskManager.AddTopPuzzle(unusedPuzzle, -180f, -75f);
        obeliskManager.AddTopPuzzle(unusedPuzzle, 75f, 180f);

        // key and crank
        crankHandle = Utilities.LoadGameObject("GyroscopePuzzle/Gear/GearCrank");
        keyPuzzleLocation = Utilities.LoadGameObject("GearCrank_Bottom");
        // Captured before any reparenting, so later code can always return the handle to this same
        // parent.
        keyOriginalParent = crankHandle.transform.parent.gameObject;

        keyInventoryItem = new InventoryItem(
            InventoryItemId.TopGyroscopeKey,
            crankHandle,
            Resources.Load<Texture2D>("InventoryIcons/GearCrank"),
            farStagingDistance,
            ((Chapter_2)chapter).topIrisPuzzle.defaultCameraView,
            defaultCameraView,
            InventoryItemStateChange
        );
        keyInventoryItem.dropNormal = Vector3.forward;
        keyInventoryItem.CanPickUpCustom = CanPickUpKey;
        // Doubles the inherited threshold for how close a drop must be, making the key easier to
        // place.
        keyInventoryItem.dropDistanceThreshold *= 2f;
        InventoryManager.instance.Register(keyInventoryItem);

        gear = Utilities.LoadGameObject("Gear");
        Utilities.AddBoxCollider(gear);

        gearRotator = new Rotate(this, gear, Vector3.forward);
        gearRotator.AddRotateHandle(crankHandle);
        gearRotator.RotatedCallback = GearRotated;
        gearRotator.StoppedRotatingCallback = GearDone;
        gearRotator.SetLimits(0f, gearRotatorMax);
        // Stays off until InventoryItemStateChange sees the key dropped.
        gearRotator.enabled = false;

        #region Inner Mechanism

        GameObject doorHolder = Utilities.LoadGameObject("Ring_001_DoorHolder");
        for (int i = 0; i < numDoors; i++) {
            doors[i] = doorHolder.transform.GetChild(i).gameObject;
        }

        topDoor = Utilities.LoadGameObject("MainDoor_000");
        bottomDoor = Utilities.LoadGameObject("MainDoor_001");

        topDoorStartingPosition = topDoor.transform.localPosition;
        bottomDoorStartingPosition = bottomDoor.transform.localPosition;

        rings[0] = Utilities.LoadGameObject("Ring_002/Compartment");
        rings[1] = rings[0].transform.parent.gameObject;
        rings[2] = rings[1].transform.parent.gameObject;
        rings[3] = rings[2].transform.parent.gameObject;

        for (int i = 0; i < numRings; i++) {
            initialRingPositions[i] = rings[i].transform.localPosition;
        }

        marbleHolder = Utilities.LoadGameObject("MarbleHolder");
        for (int i = 0; i < numMarbles; i++) {
            // Game object names are built as "Marble_00" + i, which matches Marble_000 to
            // Marble_007 for the current eight marbles.
            marbles[i] = new Marble(Utilities.LoadGameObject("Marble_00" + i), i, marbleHolder);
            Utilities.AddSphereCollider(marbles[i].gameObject, 2f);
            if (i < numInnerMarbles) {
                innerMarbles[i] = marbles[i];
            }
            marbles[i].gameObject.renderer.material.color = colors[i];
            // Both the distance and degree arrays are indexed by ending-animation position and not
            // by marble id (see endingMarbleIds).
            endingMarbleTranslationDistance[i] =
                slotDistance * (i < numInnerMarbles ?
                    endingInnerMarbleTranslationFraction : endingOuterMarbleTranslationFraction);

            endingMarbleRotationDegrees[i] =
                360f * (i < numInnerMarbles ?
                    endingInnerMarbleTranslationFraction : endingOuterMarbleTranslationFraction);
        }

        CreateAlignGyroscopeAnimation();

        #region solution things

        // Creates one slot for each id value 0 to 8. The sibling graph, positions and initial
        // marbles are then set up in that order.
        for (int i = 0; i < numMarbleLocations; i++) {
            marbleLocations[(MarbleLocation.MarbleLocationId)i] = new MarbleLocation((MarbleLocation.MarbleLocationId)i);
        }

        SetMarbleLocationSiblings();
        SetInnerMarbleLocationPositions();
        SetOuterMarbleLocationPositions();
            
        SetInitialMarbleLocations();

        CreateFlipAnimation();

        CreateOpenDoorsAnimation();

        #endregion

        #endregion

        GameObject keyHidden = Utilities.LoadGameObject("ObeliskBoxKey_Hidden");
        // Parenting the hidden key to the innermost ring makes it move and flip with that ring.
        keyHidden.transform.parent = rings[0].transform;

        // Loads a five-clip crank sound sequence on the gear. GearRotated plays it step by step.
        AudioManager.instance.LoadSequenceFromResources(gear, "Engine Crank/3DP_SFX_Crank_", 5, 0.5f);
    }

    public override void LoadPuzzle() {

        // First returns the handle to its original parent. If the key is neither inserted nor in
        // the inventory, it is posed at the puzzle's key spot. If it is inserted, it becomes a
        // child of the gear so it turns with it. If it is in the inventory, it keeps the original
        // parent.
        crankHandle.transform.parent = keyOriginalParent.transform;
        keyInserted = SavedGame.Get(this, "keyInserted", false);
        if (!keyInserted && keyInventoryItem.state != InventoryItem.State.Inventory) {
            Utilities.CopyPositionRotation(keyPuzzleLocation, crankHandle);
            crankHandle.transform.parent = keyPuzzleLocation.transform.parent;
        } else if (keyInserted) {
            crankHandle.transform.parent = gear.transform;
        }
        // The key spot object only supplies a pose, so it is hidden.
        keyPuzzleLocation.SetActive(false);

        // Restores the gear angle first so that fractionComplete is current for UpdateRingDepths
        // and UpdateMainDoorPositions below.
        gearRotator.Load();

        // A solved puzzle counts as cranked even without a saved flag.
        crankDone = solved || SavedGame.Get(this, "crankDone", false);
        if (!crankDone) {
            // Marbles are parented to their rings before the rings are offset, so they sit with
            // the rings. AlignGyroscopeDone unparents them after cranking completes.
            SetTemporaryParents();
            UpdateRingDepths();
            UpdateMainDoorPositions();
        } else {
            SetMainDoorsOpen();
        }


        innerRingSolved = solved || SavedGame.Get(this, "innerRingSolved", false);
        if (innerRingSolved) {
            // Repeats the end state of the flip instantly. Marbles ride the ring rotation, are
            // released back to the holder, then outer slot positions and all nine slot heights are
            // reset as in FlipAnimationDone.
            SetTemporaryParents();
            SetInnerRingSolved();
            UnsetTemporaryParents();
            SetOuterMarbleLocationPositions();

            for (int i = 0; i < numMarbleLocations; i++) {
                marbleLocations[(MarbleLocation.MarbleLocationId)i].position.z = reversedMarbleLevHeight;
            }
        }

        // Slot contents are restored only after cranking, because marbles cannot move before then.
        // Otherwise the layout from SetInitialMarbleLocations stays; a saved -1 means the slot is
        // empty.
        if (crankDone) {
            for (int i = 0; i < numMarbleLocations; i++) {
                int marbleId = SavedGame.Get(this, "marbleId" + i, -1);
                if (marbleId != -1) {
                    marbleLocations[(MarbleLocation.MarbleLocationId)i].SetMarble(marbles[marbleId]);
                } else {
                    marbleLocations[(MarbleLocation.MarbleLocationId)i].SetMarble(null);
                }
            }
        }

        marblesSolved = SavedGame.Get(this, "marblesSolved", marblesSolved);
        if (marblesSolved) {
            // Applies the final marble and door poses instantly, with no animation.
            SetInnerDoorsOpen();
        }
    }

    /// <summary>
    /// Stores nine slot entries, "marbleId0" to "marbleId8", each holding a marble id or -1 for
    /// empty.
    /// </summary>
    public override void SavePuzzle() {
        SavedGame.Set(this, "keyInserted", keyInserted);
        gearRotator.Save();
        SavedGame.Set(this, "crankDone", crankDone);
        SavedGame.Set(this, "innerRingSolved", innerRingSolved);
        SavedGame.Set(this, "marblesSolved", marblesSolved);
        for (int i = 0; i < numMarbleLocations; i++) {
            MarbleLocation marbleLocation = marbleLocations[(MarbleLocation.MarbleLocationId)i];
            SavedGame.Set(this, "marbleId" + i, marbleLocation.marble == null ? -1 : marbleLocation.marble.id);
        }
    }

    /// <summary>
    /// Deletes the same keys that SavePuzzle writes and resets the gear rotator's saved state.
    /// </summary>
    public override void ResetPuzzle() {
        SavedGame.DeleteKey(this, "keyInserted");
        gearRotator.Reset();
        SavedGame.DeleteKey(this, "crankDone");
        SavedGame.DeleteKey(this, "innerRingSolved");
        SavedGame.DeleteKey(this, "marblesSolved");
        for (int i = 0; i < numMarbleLocations; i++) {
            SavedGame.DeleteKey(this, "marbleId" + i);
        }
    }

    #endregion

    #region Update
    /// <summary>
    /// Marble clicks are handled only between cranking and final solution. Until the inner stage is
    /// solved, only marbles 0 to 3 respond; after it, all eight do.
    /// </summary>
    public override void DoActiveUpdate() {

        gearRotator.ActiveUpdate();

        for (int marbleId = 0; !marblesSolved && crankDone && marbleId < (innerRingSolved ? numMarbles : numInnerMarbles); marbleId++) {

            if (Utilities.ConsumeIfClicked(marbles[marbleId].gameObject)) {

                // Shift-click sends the marble straight to its target slot for the current stage
                // and rechecks the solution.
                if (Input.GetKey(KeyCode.LeftShift)) {
                    marbles[marbleId].DebugJumpTo(marbleLocations[(innerRingSolved ? solvedMarbleLocationsAll : solvedMarbleLocationsInner)[marbleId]]);
                    CheckSolution();
                    break;
                }

                // Eight marbles in nine slots leave exactly one slot empty, so the search finds at
                // most one empty sibling. The marble moves there by sibling index, and only if it
                // is not already moving. At start Ring0Center is empty, so clicking any inner
                // marble moves it to the centre.
                for (int i = 0; i < marbles[marbleId].marbleLocation.siblings.Count; i++) {
                    bool locationEmpty = marbles[marbleId].marbleLocation.siblings[i].LocationEmpty();

                    if (locationEmpty) {
                        if (marbles[marbleId].NotMoving()) {
                            marbles[marbleId].MoveTo(i);
                            CheckSolution();
                        }
                        break;
                    }
                }
            }

        }
    }

    /// <summary>
    /// Ticks the rotator, all three animations and every marble each frame, whether or not the
    /// puzzle is active.
    /// </summary>
    public override void DoUpdate() {
        gearRotator.Update();
        alignGyroscopeAnimation.Update();
        flipAnimation.Update();
        openDoorsAnimation.Update();
        for (int i = 0; i < numMarbles; i++) {
            marbles[i].Update();
        }
    }

    #endregion

    #region Key and Crank
    /// <summary>
    /// While this puzzle is being debugged as unsolved, the key is put into the inventory so the
    /// crank stage can be played.
    /// </summary>
    public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);
        if (!solved && chapter.debugPuzzle == this) {
            InventoryManager.instance.DebugAdd(keyInventoryItem);
        }
    }

    /// <summary>
    /// Every camera view of the puzzle is gated only on the obelisk combination puzzle being done;
    /// both arguments are ignored.
    /// </summary>
    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        return ((Chapter_2)chapter).obeliskCombinationPuzzle.Done();
    }

    /// <summary>
    /// A drop counts as insertion: the gear is enabled and the handle goes back under its original
    /// parent.
    /// </summary>
    void InventoryItemStateChange(InventoryItem inventoryItem) {
        if (inventoryItem.state == InventoryItem.State.Dropped) {
            keyInserted = true;
            gearRotator.enabled = true;
            crankHandle.transform.parent = keyOriginalParent.transform;
        }
    }

    /// <summary>
    /// The key can be taken only after the top iris puzzle is done, and never once it has been
    /// inserted.
    /// </summary>
    private bool CanPickUpKey(InventoryItem inventoryItem) {
        return ((Chapter_2)chapter).topIrisPuzzle.Done() && !keyInserted;
    }

    /// <summary>
    /// Each step recomputes rings and doors from the current fraction. The sound plays when the
    /// local z angle differs by more than 30 degrees from the last sound; because the angle wraps
    /// at 360, a step from 350 to 5 also counts.
    /// </summary>
    void GearRotated(Rotate rotator, float degrees) {
        UpdateRingDepths();
        UpdateMainDoorPositions();
        if (Mathf.Abs(gear.transform.localEulerAngles.z - previousSfxDegree) > 30f) {
            previousSfxDegree = gear.transform.localEulerAngles.z;
            AudioManager.instance.PlaySequence(gear);
        }
    }

    /// <summary>
    /// Stopping before 90 percent leaves the crank unfinished and turnable. Past that point, the
    /// alignment animation takes rings and doors the rest of the way and the rotator is switched
    /// off for good.
    /// </summary>
    void GearDone(Rotate rotator) {
        if (!crankDone && rotator.fractionComplete > 0.9f) {
            crankDone = true;
            alignGyroscopeAnimation.Start();
            rotator.SetEnabled(false);
        }
    }

    /// <summary>
    /// Resets to the stored position before translating, so repeated calls never add up. The offset
    /// shrinks linearly and reaches zero at fraction 1.
    /// </summary>
    void UpdateRingDepths() {
        for (int i = 0; i < numRings; i++) {
            rings[i].transform.localPosition = initialRingPositions[i];
            rings[i].transform.Translate(ringDepths[i] * (1f - gearRotator.fractionComplete));
        }
    }
    /// <summary>
    /// The doors open linearly: at fraction 0.5, each has moved 0.125 from its start.
    /// </summary>
    void UpdateMainDoorPositions() {
        topDoor.transform.localPosition = topDoorStartingPosition;
        bottomDoor.transform.localPosition = bottomDoorStartingPosition;
        
        topDoor.transform.Translate(Vector3.up * mainDoorTranslation * gearRotator.fractionComplete);
        bottomDoor.transform.Translate(Vector3.down * mainDoorTranslation * gearRotator.fractionComplete);
    }

    /// <summary>
    /// Inner marbles ride ring 0 and outer marbles ride ring 2, so they follow those rings while
    /// the rings move or rotate.
    /// </summary>
    void SetTemporaryParents() {
        for (int i = 0; i < numMarbles; i++) {
            if (i < numInnerMarbles) {
                marbles[i].gameObject.transform.parent = rings[0].transform;
            } else {
                marbles[i].gameObject.transform.parent = rings[2].transform;
            }
        }
    }
    void UnsetTemporaryParents() {
        for (int i = 0; i < numMarbles; i++) {
            marbles[i].gameObject.transform.parent = marbleHolder.transform;
        }
    }

    /// <summary>
    /// Each ring eases to its rest position and each door to its fully open position over one
    /// second. This covers whatever part of the crank was left when it stopped past 90 percent.
    /// </summary>
    void CreateAlignGyroscopeAnimation() {
        alignGyroscopeAnimation = new Animate();
        alignGyroscopeAnimation.AnimationChildrenDone = AlignGyroscopeDone;

        for (int i = 0; i < numRings; i++) {
            Animate ringAnimation = new Animate(rings[i], 1f);
            ringAnimation.SetPosition(initialRingPositions[i]);
            alignGyroscopeAnimation.AddChild(ringAnimation);
        }

        Animate topDoorAnimation = new Animate(topDoor, 1f);
        topDoorAnimation.SetPosition(topDoorStartingPosition + Vector3.up * mainDoorTranslation);
        alignGyroscopeAnimation.AddChild(topDoorAnimation); 
        
        Animate bottomDoorAnimation = new Animate(bottomDoor, 1f);
        bottomDoorAnimation.SetPosition(bottomDoorStartingPosition + Vector3.down * mainDoorTranslation);
        alignGyroscopeAnimation.AddChild(bottomDoorAnimation); 
        
    }
    /// <summary>
    /// Once the rings are at rest, the marbles return to the holder so their later moves are
    /// independent of the rings.
    /// </summary>
    void AlignGyroscopeDone(Animate animation) {
        UnsetTemporaryParents();
    }

    /// <summary>
    /// Ring 0 edge slots link to their neighbours, to the centre and to the matching Ring 2 slot.
    /// The centre links to the four Ring 0 edge slots, and Ring 2 slots link around their ring and
    /// inward. The call order fixes each sibling's index, which DoActiveUpdate searches and passes
    /// to MoveTo.
    /// </summary>
    void SetMarbleLocationSiblings() {

        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center], MarbleLocation.Direction.Down);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top], MarbleLocation.Direction.Up);

        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center], MarbleLocation.Direction.Right);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left], MarbleLocation.Direction.Left);

        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center], MarbleLocation.Direction.Left);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right], MarbleLocation.Direction.Right);

        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center], MarbleLocation.Direction.Up);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom], MarbleLocation.Direction.Down);


        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left], MarbleLocation.Direction.Left);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right], MarbleLocation.Direction.Right);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top], MarbleLocation.Direction.Up);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom], MarbleLocation.Direction.Down);


        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top], MarbleLocation.Direction.Down);

        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom], MarbleLocation.Direction.Up);

        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left], MarbleLocation.Direction.Right);

        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top], MarbleLocation.Direction.CCW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom], MarbleLocation.Direction.CW);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right]
            .AddSibling(marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right], MarbleLocation.Direction.Left);

    }

    /// <summary>
    /// Marbles 0 to 3 start on ring 0 and 4 to 7 on ring 2, leaving Ring0Center as the single empty
    /// slot.
    /// </summary>
    void SetInitialMarbleLocations() {
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top].SetMarble(marbles[0]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom].SetMarble(marbles[1]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right].SetMarble(marbles[2]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left].SetMarble(marbles[3]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom].SetMarble(marbles[4]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top].SetMarble(marbles[5]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left].SetMarble(marbles[6]);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right].SetMarble(marbles[7]);
    }

    void SetInnerMarbleLocationPositions() {
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Top].SetInitialPosition(marbles[0], innerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Bottom].SetInitialPosition(marbles[1], innerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Right].SetInitialPosition(marbles[2], innerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Left].SetInitialPosition(marbles[3], innerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring0Center].SetInitialPosition(null, innerMarbleLevHeight);
    }
    /// <summary>
    /// Called from DoStart, after the flip animation and on load once the rings have their flipped
    /// orientation.
    /// </summary>
    void SetOuterMarbleLocationPositions() {
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Bottom].SetInitialPosition(marbles[4], outerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Top].SetInitialPosition(marbles[5], outerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Left].SetInitialPosition(marbles[6], outerMarbleLevHeight);
        marbleLocations[MarbleLocation.MarbleLocationId.Ring2Right].SetInitialPosition(marbles[7], outerMarbleLevHeight);
    }

    /// <summary>
    /// Compares each marble's current slot with its target for the stage and stops at the first
    /// mismatch, logging it. The first full match marks the inner stage solved and starts the flip;
    /// a match after that starts the door animation and marks the marbles solved.
    /// </summary>
    void CheckSolution() {

        bool allInPlace = true;
        for (int i = 0; i < (innerRingSolved ? numMarbles : numInnerMarbles); i++) {
            if (marbles[i].marbleLocation.id != (innerRingSolved ? solvedMarbleLocationsAll : solvedMarbleLocationsInner)[i]) {
                Debug.Log(colorNames[i] + " marble should be at " + (innerRingSolved ? solvedMarbleLocationsAll : solvedMarbleLocationsInner)[i]);
                allInPlace = false;
                break;
            }
        }

        if (allInPlace) {
            if (!innerRingSolved) {
                innerRingSolved = true;
                flipAnimation.Start();
            } else {
                openDoorsAnimation.Start();
                marblesSolved = true;
            }
        }
    }

    /// <summary>
    /// Public hook that marks the whole puzzle solved.
    /// </summary>
    public void IndicateKeyGrabbed() {
        this.solved = true;
    }

    /// <summary>
    /// Swaps the marbles held by two slots and points each marble back at its new slot. Both slots
    /// must hold a marble, since both backlinks are written. During the flip this holds because
    /// marbles 0 to 3 fill all four Ring0 edge slots.
    /// </summary>
    void SwapMarbles(MarbleLocation.MarbleLocationId location1, MarbleLocation.MarbleLocationId location2) {
        Marble temp = marbleLocations[location1].marble;
        marbleLocations[location1].marble = marbleLocations[location2].marble;
        marbleLocations[location2].marble = temp;

        marbleLocations[location1].marble.marbleLocation = marbleLocations[location1];
        marbleLocations[location2].marble.marbleLocation = marbleLocations[location2];
    }

    void CreateFlipAnimation() {

        // Input is blocked when the flip starts. Assigning AllowInput and then adding
        // FlipAnimationDone makes both run when the children finish.
        flipAnimation = new Animate(null, 0f, 1f);
        flipAnimation.AnimationStart = Animate.DisallowInput;
        flipAnimation.AnimationChildrenDone = Animate.AllowInput;

        flipAnimation.AnimationChildrenDone += FlipAnimationDone;

        Animate postFlip = new Animate();
        // The marble swap and reparenting happen as this child starts, which is before the ring
        // rotations run.
        postFlip.AnimationStart += FlipAnimationStart;

        flipAnimation.AddChild(postFlip);

        for (int i = 0; i < numRings; i++) {
            Animate ringFlipAnimation = new Animate(rings[i], 5f);
            ringFlipAnimation.Rotate(flipRotations[i]);
            postFlip.AddChild(ringFlipAnimation);
            if (i == 0) {
                // Only the first ring's animation plays the hum, so the sound is not repeated four
                // times.
                ringFlipAnimation.PlaySfxAtStart("Mechanical Hum2", 0.5f, mainDoorTranslation, 0f, mainDoorTranslation);
            }
        }
    }

    /// <summary>
    /// Swaps slot records so the marble data matches the half turn of the rings, then parents
    /// marbles to their rings so they turn with them.
    /// </summary>
    void FlipAnimationStart(Animate animation) {
        SwapMarbles(MarbleLocation.MarbleLocationId.Ring0Top, MarbleLocation.MarbleLocationId.Ring0Bottom);
        SwapMarbles(MarbleLocation.MarbleLocationId.Ring0Left, MarbleLocation.MarbleLocationId.Ring0Right);
        SetTemporaryParents();
    }
    /// <summary>
    /// Releases the marbles, recomputes outer slot positions, and moves all nine slots to the
    /// reversed height used for the second stage.
    /// </summary>
    void FlipAnimationDone(Animate animation) {
        UnsetTemporaryParents();
        SetOuterMarbleLocationPositions();

        for (int i = 0; i < numMarbleLocations; i++) {
            marbleLocations[(MarbleLocation.MarbleLocationId)i].position.z = reversedMarbleLevHeight;
        }
    }

    /// <summary>
    /// Instant version of the flip rotations, used when loading a game that is past the first
    /// stage.
    /// </summary>
    void SetInnerRingSolved() {
        for (int i = 0; i < numRings; i++) {
            rings[i].transform.Rotate(flipRotations[i]);
        }
    }

    void CreateOpenDoorsAnimation() {

        // The eight marble animations last two seconds each. The four doors rotate by
        // endingDoorRotation, and only the first door plays the hum.
        openDoorsAnimation = new Animate(null, 0f, 1f);

        for (int i = 0; i < numMarbles; i++) {

            GameObject marbleGameObject = marbles[endingMarbleIds[i]].gameObject;
            Animate marbleAnimation = new Animate(marbleGameObject, 2f);
            marbleAnimation.AnimationStart = SetEndingMarbleTransform;
            marbleAnimation.helperId = i;
            openDoorsAnimation.AddChild(marbleAnimation);
        }

        for (int i = 0; i < numDoors; i++) {
            Animate doorAnimation = new Animate(doors[i], 1f, 2f);
            doorAnimation.Rotate(endingDoorRotation);
            openDoorsAnimation.AddChild(doorAnimation);
            if (i == 0) {
                doorAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
            }
        }
    }

    /// <summary>
    /// Runs when each marble's animation starts, so the spin axis is worked out from the marble's
    /// orientation at that moment. helperId is the position in endingMarbleIds and picks the
    /// direction, distance and degrees.
    /// </summary>
    void SetEndingMarbleTransform(Animate animation) {
        
        GameObject marbleGameObject = marbles[endingMarbleIds[animation.helperId]].gameObject;
        
        Vector3 translateDirection = marbleHolder.transform.TransformDirection(endingMarbleTranslations[animation.helperId]);
        Vector3 rotateDirection = marbleHolder.transform.TransformDirection(endingMarbleRotations[animation.helperId]);

        // Moves the holder-space axis into the marble's local space; the translation below is
        // applied in world space instead.
        rotateDirection = marbleGameObject.transform.InverseTransformDirection(rotateDirection);

        animation.Translate(translateDirection * endingMarbleTranslationDistance[animation.helperId], Space.World);
        animation.Rotate(rotateDirection * endingMarbleRotationDegrees[animation.helperId]);
    }

    /// <summary>
    /// Same transforms as SetEndingMarbleTransform and the door animations, applied at once for
    /// loading a solved game.
    /// </summary>
    void SetInnerDoorsOpen() {
        for (int i = 0; i < numMarbles; i++) {

            GameObject marbleGameObject = marbles[endingMarbleIds[i]].gameObject;

            Vector3 translateDirection = marbleHolder.transform.TransformDirection(endingMarbleTranslations[i]);
            Vector3 rotateDirection = marbleHolder.transform.TransformDirection(endingMarbleRotations[i]);

            rotateDirection = marbleGameObject.transform.InverseTransformDirection(rotateDirection);

            marbleGameObject.transform.Translate(translateDirection * endingMarbleTranslationDistance[i], Space.World);
            marbleGameObject.transform.Rotate(rotateDirection * endingMarbleRotationDegrees[i]);
        }
        for (int i = 0; i < numDoors; i++) {
            doors[i].transform.Rotate(endingDoorRotation);
        }
    }

    /// <summary>
    /// Moves the doors by the full translation in one step. This is the same offset that
    /// UpdateMainDoorPositions reaches at fraction 1 and that the alignment animation targets.
    /// </summary>
    void SetMainDoorsOpen() {
        topDoor.transform.Translate(Vector3.up * mainDoorTranslation);
        bottomDoor.transform.Translate(Vector3.down * mainDoorTranslation);
    }

    public bool GetMarblesSolved() {
        return marblesSolved;
    }
    #endregion
}
