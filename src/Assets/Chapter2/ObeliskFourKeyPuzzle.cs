/*
 * Runs a four-door puzzle inside an obelisk cubby, where each door is opened by finding its key,
 * picking it up, dropping it into the door's keyhole and turning it. DoStart finds each door's
 * keyhole and key by name and hierarchy, then gives every key an inventory item, a rotator and a
 * door-opening animation. CanPickUpKey ties pickup to the obelisk's current cubby coordinates and
 * to the previous door being open, so doors open in order 0 to 3. Dropping a key locks the window
 * sliders until KeyRotated sees that key fully turned, starts its door animation and unlocks them.
 * Load, save and reset handle the per-door key and door flags together with each rotator's own
 * state.
 */
using UnityEngine;

public class ObeliskFourKeyPuzzle : Puzzle
{
    /// <summary>
    /// Sizes every per-door array, and door indexes 0 to 3 also build the object names Door_001 to
    /// Door_004 and Key_001 to Key_004.
    /// </summary>
    const int numDoors = 4;

    ObeliskManager obeliskManager;		// Managed by Chapter 2

    GameObject[] doors = new GameObject[numDoors];
    GameObject[] keyHoles = new GameObject[numDoors];
    GameObject[] keys = new GameObject[numDoors];
    GameObject[] keyPuzzleLocations = new GameObject[numDoors];
    InventoryItem[] keyInventoryItems = new InventoryItem[numDoors];
    bool[] keysSolved = new bool[numDoors];
    bool[] doorsOpened = new bool[numDoors];
    Animate[] doorOpeningAnimations = new Animate[numDoors];
    /// <summary>
    /// Euler rotation for each door, by door index, used both by the opening animation and by
    /// SetDoorOpened when an opened door is restored on load.
    /// </summary>
    Vector3[] doorRotations = new Vector3[] {
        Vector3.left * 90,
        Vector3.down * 90,
        Vector3.right * 90,
        Vector3.up * 90
    };

    Rotate[] keyRotators = new Rotate[numDoors];

    /// <summary>
    /// Indexed as [CubbyY, CubbyX] to give the key that can be taken from that cubby, or -1 where
    /// none can; for example Y=1, X=0 gives key 2 and Y=0, X=2 gives key 3.
    /// </summary>
    int[,] cubbyKeys = new int[3, 3] {
        { 0, -1, 3 },
        { 2, -1, -1 },
        { -1, 1, -1 }
    };

    /// <summary>
    /// Icon texture names, in door index order.
    /// </summary>
    string[] iconNames = new string[] {
        "FourKey_Hourglass",
        "FourKey_Circle",
        "FourKey_Figure8",
        "FourKey_Triangles"
    };

    public ObeliskFourKeyPuzzle()
    {
    }

    public override void DoStart()
    {
        // Assumes the owning chapter is a Chapter_2; the cast throws otherwise.
        obeliskManager = ((Chapter_2)chapter).obeliskManager;

        // Register 4-key puzzle with an obelisk panel and a cubby
        GameObject puzzleParent = Utilities.LoadGameObject("4-Key Puzzle");
        obeliskManager.RegisterPuzzle(ObeliskManager.Panel.FourKeyPanel, this, puzzleParent);
        obeliskManager.RegisterCubby(ObeliskManager.CubbyPuzzles.FourKeyCubby, this, puzzleParent);

        for (int door = 0; door < numDoors; door++)
        {
            doors[door] = Utilities.LoadGameObject("4-Key Puzzle/Door_00" + (door + 1));
            // Depends on the hierarchy: the keyhole must be the door's first child, and the key
            // must be the keyhole's first child.
            keyHoles[door] = doors[door].transform.GetChild(0).gameObject;
            keys[door] = keyHoles[door].transform.GetChild(0).gameObject;
            keyPuzzleLocations[door] = Utilities.LoadGameObject("4-Key Puzzle/Key_00" + (door + 1) + "_HiddenPlace");

            // Set key to be pickup-able
            Utilities.AddBoxCollider(keys[door]);
            // Assumes FourKey1 to FourKey4 are consecutive enum values, so door 2 gets FourKey1 +
            // 2.
            InventoryItemId inventoryId = (InventoryItemId)((int)InventoryItemId.FourKey1 + door);
            keyInventoryItems[door] = new InventoryItem(
                inventoryId,
                keys[door],
                Resources.Load<Texture2D>("InventoryIcons/" + iconNames[door]),
                Vector3.forward * 0.1f,
                defaultCameraView,
                defaultCameraView,
                InventoryItemStateChange
            );
            // Carries the door index into CanPickUpKey and InventoryItemStateChange, which only
            // receive the item.
            keyInventoryItems[door].helperIndex = door;
            keyInventoryItems[door].CanPickUpCustom = CanPickUpKey;
            InventoryManager.instance.Register(keyInventoryItems[door]);

            keyRotators[door] = new Rotate(this, keys[door], Vector3.forward);
            keyRotators[door].StoppedRotatingCallback = KeyRotated;
            keyRotators[door].helperId = door;
            // Turning is limited to 0 to 90 degrees, and KeyRotated counts anything past 0.98 of
            // that range as fully turned.
            keyRotators[door].SetLimits(0, 90);

            CreateDoorOpeningAnimation(door);
        }
    }

    public override void LoadPuzzle()
    {
        // Covers a load where the earlier puzzle is already done; otherwise EarlierPuzzleSolved
        // unlocks the page when that puzzle finishes.
        if (earlierPuzzles[0].Done())
        {
            Journal.SetPageAllowed(Journal.JournalPage.FourKey);
        }

        for (int door = 0; door < numDoors; door++)
        {
            keysSolved[door] = SavedGame.Get(this, "keySolved" + door, false);
            if (keysSolved[door])
            {
                SetKeySolved(door);
            }
            else
            {
                // An unsolved key is put back at its hiding place.
                Utilities.CopyPositionRotation(keyPuzzleLocations[door], keys[door]);
            }
            doorsOpened[door] = SavedGame.Get(this, "doorsOpened" + door, false);
            if (doorsOpened[door])
            {
                // A door that is already open is snapped straight to its open rotation instead of
                // playing the animation.
                SetDoorOpened(door);
            }

            keyRotators[door].Load();
        }
    }

    public override void SavePuzzle()
    {
        for (int door = 0; door < numDoors; door++)
        {
            SavedGame.Set(this, "keySolved" + door, keysSolved[door]);
            keyRotators[door].Save();
            SavedGame.Set(this, "doorsOpened" + door, doorsOpened[door]);
        }
    }

    public override void ResetPuzzle()
    {
        for (int door = 0; door < numDoors; door++)
        {
            SavedGame.DeleteKey(this, "keySolved" + door);
            keyRotators[door].Reset();
            SavedGame.DeleteKey(this, "doorsOpened" + door);
        }
    }

    public override void DoActiveUpdate()
    {
        // If player is rotating a key, make key keep up with their mouse movement
        for (int door = 0; door < numDoors; door++)
        {
            keyRotators[door].ActiveUpdate();
        }
    }

    public override void DoUpdate()
    {
        for (int door = 0; door < numDoors; door++)
        {
            keyRotators[door].Update();
            // Each door's animation is advanced every frame and only moves after KeyRotated starts
            // it.
            doorOpeningAnimations[door].Update();
        }
    }

    void InventoryItemStateChange(InventoryItem inventoryItem)
    {
        if (inventoryItem.state == InventoryItem.State.Dropped)
        {
            // A dropped key counts as placed, and the sliders stay locked until KeyRotated turns
            // that key fully and unlocks them.
            keysSolved[inventoryItem.helperIndex] = true;
            obeliskManager.AllowWindowSliders(false);
        }
    }

    void SetKeySolved(int keyIndex)
    {
    }

    void SetDoorOpened(int doorIndex)
    {
        doors[doorIndex].transform.Rotate(doorRotations[doorIndex]);
    }

    bool CanPickUpKey(InventoryItem inventoryItem)
    {
        // A coordinate of -1 is rejected here before it can index cubbyKeys, where it would be out
        // of range.
        if (obeliskManager.CubbyY == -1 || obeliskManager.CubbyX == -1 || CameraViewManager.instance.currentCameraView != defaultCameraView)
        {
            return false;
        }
        int keyIndex = inventoryItem.helperIndex;
        // For example, key 2 can be picked up only if door 1 is open and the cubby is at Y=1, X=0.
        bool previousDoorOpened = keyIndex == 0 || doorsOpened[keyIndex - 1];
        bool currentCubbyIsKey = cubbyKeys[obeliskManager.CubbyY, obeliskManager.CubbyX] == keyIndex;
        return previousDoorOpened && currentCubbyIsKey;
    }

    void CreateDoorOpeningAnimation(int keyIndex)
    {
        doorOpeningAnimations[keyIndex] = new Animate(doors[keyIndex], 2);
        doorOpeningAnimations[keyIndex].Rotate(doorRotations[keyIndex]);
        doorOpeningAnimations[keyIndex].PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
    }

    public override void DebugSetSolved(bool _solved)
    {
        base.DebugSetSolved(_solved);
        // When debugging this puzzle back to unsolved, the window is moved to this puzzle's panel.
        if (!solved && chapter.debugPuzzle == this)
        {
            obeliskManager.SetWindowPanel(ObeliskManager.Panel.FourKeyPanel);
        }
    }

    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject)
    {
        // Don't let puzzle be opened until previous puzzle is solved
        if (!((Chapter_2)chapter).obeliskCombinationPuzzle.Done())
        {
            return false;
        }
        else if (cameraView != defaultCameraView)
        {
            // Views other than the puzzle's own view are allowed only while the slider window
            // shows the four-key panel.
            return obeliskManager.GetSliderWindowPanel() == ObeliskManager.Panel.FourKeyPanel;
        }
        else
        {
            return true;
        }
    }

    void KeyRotated(Rotate rotator)
    {
        if (rotator.fractionComplete > 0.98f)
        {
            // Turning the rotator off keeps an opened door's key from being turned again.
            doorsOpened[rotator.helperId] = true;
            rotator.SetEnabled(false);
            doorOpeningAnimations[rotator.helperId].Start();
            obeliskManager.AllowWindowSliders(true);

            // puzzle solved when all doors are opened
            if (rotator.helperId == numDoors - 1)
            {
                // Only the last door sets solved, because its key can only be picked up after door
                // 2 opens, and likewise down the chain.
                solved = true;
            }
        }
    }

    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
    {
        // Window can not turn while in the puzzle
        if (newCameraView == defaultCameraView)
        {
            obeliskManager.AllowWindowTurning(false);
        }
    }

    public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
    {
        // A key that has been dropped but not yet turned keeps window turning locked after the
        // player leaves.
        bool anyKeysDropped = false;
        for (int door = 0; door < numDoors; door++)
        {
            if (keysSolved[door] && !doorsOpened[door])
            {
                anyKeysDropped = true;
                break;
            }
        }

        // Window turning comes back only when the player steps out to the parent view.
        if (newCameraView == defaultCameraView.parent && !anyKeysDropped)
        {
            obeliskManager.AllowWindowTurning(true);
        }
    }

    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle)
    {
        Journal.SetPageAllowed(Journal.JournalPage.FourKey);
    }

    public override bool GetCameraViewTriggered(CameraView newCameraView, GameObject selectedGameObject)
    {
        for (int door = 0; door < numDoors; door++)
        {
            // Clicking any of the four keys opens the puzzle view.
            if (selectedGameObject == keys[door])
            {
                return true;
            }
        }
        return false;
    }
}
