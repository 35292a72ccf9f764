using System;
using UnityEngine;

/// <summary>
/// Puzzle of four sliding layers. Each layer's lit grid is shifted by its slider, and a shape
/// lights up wherever all four layers are lit at the same cell.
/// </summary>
public class JournalPuzzle : Puzzle {
    public GameObject journal;
    private GameObject journalCollider;
    public GameObject layerParent;  // Parent object of all layers

    private Alternator flashingLights;

    private bool layersSolved;

    private Animate raiseJournalAnimation;

    // These objects slide up and out of the way on solve
    private Animate[] separateHalvesAnimation = new Animate[numLayers];
    private Animate[] joinHalvesAnimation = new Animate[numLayers];

    // Remember half starting positions
    private Vector3[] startingHalvePositions = new Vector3[numLayers];

    private InventoryItem journalInventoryItem;

    enum Shapes {
        Cube, Pyramid, Hexagon
    }

    /// <summary>
    /// The arrays above are sized by this, so every per-layer table must have exactly four entries.
    /// </summary>
    private const int numLayers = 4;
    private const int defaultPosition = 0;

    // Each layer slides left and right (or forward and backward) to create an equilateral hexagon
    private Vector3[] layerAxis = new Vector3[] {
        Vector3.right,
        Vector3.forward,
        Vector3.right,
        Vector3.forward,
    };

    /// <summary>
    /// Target slider positions in hundredths of a unit along each layer's axis. Sliders travel only
    /// ±slotRadius (±0.02), so every entry must stay within -2..2.
    /// </summary>
    private int[] solution = new int[] {
        2,
        -2,
        1,
        1,
    };

    // Default position
    private int[] currentValues = new int[numLayers] { 0, 0, 0, 0 };

    // Sliders let us move the game objects around
    private GameObject[] sliderGameObjects = new GameObject[numLayers];
    private Slider[] sliders = new Slider[numLayers];

    // After we drop a sliders, animations center the items
    private Animate[] centeringAnimations = new Animate[numLayers];

    // Vector to say how to move the journal up, when we start revealing a solution
    private Vector3 raiseJournalTranslation = Vector3.up * 0.05f;

    // Each hexagon layer splits into two halves when solved
    private GameObject[,] sliderHalves = new GameObject[numLayers, 2];

    // Relative position of each half's open position
    private Vector3[] openHalvePosition = new Vector3[] {
        Vector3.forward * 0.001f,
        Vector3.left * 0.001f,
        Vector3.back * 0.001f,
        Vector3.right * 0.001f,
    };

    // The solution is three shapes
    private int[,] shapes = new int[,] {
        { (int) (Shapes.Cube),       (int) (Shapes.Pyramid), (int) (Shapes.Hexagon), (int) (Shapes.Cube) },
        { (int) (Shapes.Pyramid),    (int) (Shapes.Hexagon), (int) (Shapes.Cube),    (int) (Shapes.Pyramid) },
        { (int) (Shapes.Cube),       (int) (Shapes.Pyramid), (int) (Shapes.Hexagon), (int) (Shapes.Cube) },
        { (int) (Shapes.Hexagon),    (int) (Shapes.Cube),    (int) (Shapes.Pyramid), (int) (Shapes.Hexagon) },
    };

    // The journal has a grid of lit and unlit spaces on each layer
    private bool[,] layer0 = new bool[,] {
        { true,  false, false, false, false, true,  true,  true  },
        { false, true,  false, false, true,  true,  false, false },
        { false, false, false, false, false, true,  true,  true  },
        { true,  true,  false, true,  true,  false, true,  true  },
    };
    private bool[,] layer1 = new bool[,] {
        { false, true,  true,  false },
        { false, false, true,  true  },
        { false, true,  false, false },
        { false, true,  false, true  },
        { false, false, false, true  },
        { false, true,  false, true  },
        { true,  true,  false, false },
        { true,  true,  true,  true  },
    };
    private bool[,] layer2 = new bool[,] {
        { true,  false, false, false, true,  false, true,  true  },
        { false, false, false, false, true,  false, true,  true  },
        { true,  true,  true,  true,  true,  false, true,  true  },
        { true,  true,  false, false, false, true,  true,  false },
    };
    private bool[,] layer3 = new bool[,] {
        { true,  false, true,  false },
        { true,  false, false, true  },
        { true,  true,  false, false },
        { false, false, false, false },
        { false, false, true,  false },
        { true,  true,  true,  true  },
        { false, false, false, false },
        { true,  false, false, false },
    };
    /// <summary>
    /// Filled in DoStart. CheckSolved indexes it by layer.
    /// </summary>
    private bool[][,] layers = new bool[numLayers][,];

    private const float slotRadius = 0.02f;  // Rest position of the sliders

    public override void DoStart() {
        // Add a collider to the context-sensitive journal handle.
        // The current one is too big, and doesn't respond to all mouse movements
        journalCollider = journal.transform.GetChild(0).gameObject;
        Utilities.AddBoxCollider(journalCollider, new Vector3(1.0f, 1.5f, 1.0f));

        journalInventoryItem = new InventoryItem(InventoryItemId.Journal, journal, Journal.icon, Vector3.zero, defaultCameraView, null, JournalStateChange);
        journalInventoryItem.CanPickUpCustom = CanPickUpJournal;
        journalInventoryItem.iconSmall = Journal.iconSmall;
        InventoryManager.instance.RegisterJournal(journalInventoryItem);

        for (int i = 0; i < numLayers; i++) {
            sliderGameObjects[i] = layerParent.transform.GetChild(i).gameObject;

            // The slider's ends sit at ±slotRadius along the layer axis. With 0.02 the travel is
            // -0.02..0.02, which keeps currentValues in -2..2; CheckSolved's indexing depends on
            // that range.
            Vector3 fromCenter = Utilities.Set(sliderGameObjects[i].transform.localPosition, layerAxis[i] * -slotRadius);
            Vector3 toCenter = Utilities.Set(sliderGameObjects[i].transform.localPosition, layerAxis[i] * slotRadius);

            sliders[i] = new Slider(this, sliderGameObjects[i], Vector3.up, fromCenter, toCenter);
            sliders[i].helperId = i;
            sliders[i].UpdateInform = SliderUpdateInform;

            centeringAnimations[i] = new Animate(sliderGameObjects[i], 0.5f);
            centeringAnimations[i].AnimationDone = CenteringAnimationDone;
            centeringAnimations[i].helperId = i;

            // Store each half
            sliderHalves[i, 0] = sliderGameObjects[i].transform.GetChild(0).gameObject;
            sliderHalves[i, 1] = sliderGameObjects[i].transform.GetChild(1).gameObject;

            // Only half 0's start is stored. Both halves open to ± an offset from it and join back
            // onto it.
            startingHalvePositions[i] = sliderHalves[i, 0].transform.localPosition;
        }

        // This must run after the loop, because it reads sliderHalves and startingHalvePositions.
        CreateHalveAnimations();

        flashingLights = new Alternator(null, 3.0f, AlternatorCallback);

        // CheckSolved reads these, so they have to be set before it runs.
        layers[0] = layer0;
        layers[1] = layer1;
        layers[2] = layer2;
        layers[3] = layer3;

        CreateRaiseJournalAnimation();
    }

    public override void LoadPuzzle() {
        // If the earlier puzzle is already done on load, the journal and bay doors jump to their
        // final state instead of animating.
        if (earlierPuzzles[0].Done()) {
            // Need to open the OpenBayDoors
            RaiseJournal();

            DroneBehavior.instance.SnapOpenBayDoors();
        }

        for (int i = 0; i < numLayers; i++) {
            currentValues[i] = SavedGame.Get(this, "currentValues" + i, 0);
        }

        // This must come after currentValues is loaded, since positions are rebuilt from it.
        InitSliderPositions();

        layersSolved = SavedGame.Get(this, "layersSolved", false);

        // The journal can only be clicked once the layers are solved.
        SetJournalColliderEnabled(layersSolved);

        if (!solved) {
            CheckSolved();
        }
    }

    public override void SavePuzzle() {
        for (int i = 0; i < numLayers; i++) {
            SavedGame.Set(this, "currentValues" + i, currentValues[i]);
        }
        SavedGame.Set(this, "layersSolved", layersSolved);
    }

    public override void ResetPuzzle() {
        for (int i = 0; i < numLayers; i++) {
            SavedGame.DeleteKey(this, "currentValues" + i);
        }
        SavedGame.DeleteKey(this, "layersSolved");
    }

    // Allow sliders to slide
    // It's VERY VERY IMPORTANT that puzzles that need to stay active but invisible off-screen,
    // only use ActiveUpdate for mouse stuff, and not update (or if they don't have an OnGUI) do stuff
    public override void DoActiveUpdate() {
        // The loop condition stops all slider input once the layers are solved.
        for (int i = 0; !layersSolved && i < numLayers; i++) {
            sliders[i].ActiveUpdate();
        }
    }

    public override void DoUpdate() {
        if (layersSolved) {
            flashingLights.Update();
        }

        raiseJournalAnimation.Update();

        for (int i = 0; i < numLayers; i++) {
            centeringAnimations[i].Update();
            separateHalvesAnimation[i].Update();
            joinHalvesAnimation[i].Update();
        }
    }

    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle) {
        DroneBehavior.instance.OpenBayDoors(BayDoorsDoneOpening);
    }

    void BayDoorsDoneOpening(Animate animation) {
        raiseJournalAnimation.Start();
    }

    // Centers the slider when you let go, and determines if you won the mission.
    void SliderUpdateInform(Slider slider, Slider.State state) {
        if (state == Slider.State.Dropped) {
            float currentValue = Utilities.GetVectorValue(slider.gameObject.transform.localPosition, layerAxis[slider.helperId]);
            // Rounding to two decimals snaps to the nearest 0.01 slot, so 0.0137 becomes 0.01.
            Vector3 target = layerAxis[slider.helperId] * (float)System.Math.Round(currentValue, 2);

            target = Utilities.Set(slider.gameObject.transform.localPosition, target, layerAxis[slider.helperId]);

            // Make it fall into the hole it's supposed to
            centeringAnimations[slider.helperId].SetPosition(target);
            centeringAnimations[slider.helperId].Start();

            // The value is stored in hundredths with the same rounding as the target, so 0.0137
            // becomes 1 and matches the slot the slider settles into.
            currentValues[slider.helperId] = Mathf.RoundToInt(currentValue * 100.0f);

            CheckSolved();
        }
        else if (state == Slider.State.Grabbed) {
            // Stop centering so it doesn't pull against the player's drag.
            centeringAnimations[slider.helperId].Stop();
        }
    }

    void RaiseJournal() {
        // This uses the same translation as the raise animation, so a loaded game ends at the same
        // height (0.05 up).
        journal.transform.Translate(raiseJournalTranslation, Space.World);
    }

    // Don't zoom into journal until earlier puzzle is done
    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        return earlierPuzzles[0].Done();
    }

    public override void EndEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
    }

    public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
    }

    void SetJournalColliderEnabled(bool enabled) {
        journalCollider.collider.enabled = enabled;
    }

    public override bool Done() {
        // Requires that the base puzzle is done, every slider has finished centering, and the
        // journal is already in the inventory.
        return base.Done() && CenteringDone() && (journalInventoryItem.state == InventoryItem.State.Inventory);
    }

    bool CenteringDone() {
        for (int i = 0; i < numLayers; i++) {
            if (!centeringAnimations[i].Done) {
                return false;
            }
        }

        return true;
    }

    // See if our selection was the correct one, and show shape if so.
    // Need to wait until centering done before doing this.
    void CenteringAnimationDone(Animate animation) {
        // Stop both first so only one of the opposing animations moves the halves.
        separateHalvesAnimation[animation.helperId].Stop();
        joinHalvesAnimation[animation.helperId].Stop();

        if (currentValues[animation.helperId] == solution[animation.helperId]) {
            separateHalvesAnimation[animation.helperId].Start();
        }
        else {
            joinHalvesAnimation[animation.helperId].Start();
        }
    }

    bool CanPickUpJournal(InventoryItem inventoryItem) {
        return layersSolved;
    }

    // Check each layer value to see if we did this properly
    void CheckSolved() {
        layersSolved = true;
        for (int i = 0; i < numLayers; i++) {
            if (currentValues[i] != solution[i]) {
                layersSolved = false;
                break;
            }
        }

        SetJournalColliderEnabled(layersSolved);

        // For each shape...
        bool[] shapeFound = new bool[3];
        // Each (i, j) is a cell of a 4x4 window. The shapes table gives the shape that cell
        // belongs to.
        for (int i = 0; i < 4; i++) {
            for (int j = 0; j < 4; j++) {
                bool allSame = true;

                // Check against each layer
                for (int k = 0; k < numLayers; k++) {
                    int moveX = 0;
                    int moveY = 0;

                    // Top and bottom layers are solveable for moving in x
                    if (k == 0 || k == 2) {
                        // The x layers are 4 rows by 8 columns. A value of -2..2 gives moveX 0..4,
                        // so j + moveX stays in 0..7. A value outside that range would index past
                        // the array.
                        moveX = 2 + currentValues[k];
                    }
                    // Middle layers are solveable when moving in y
                    else {
                        // The y layers are 8 rows by 4 columns, and the sign is reversed: a value
                        // of 2 gives moveY 0 and -2 gives 4.
                        moveY = 2 - currentValues[k];
                    }

                    // See if the lit voxels are the same
                    int indexX = j + moveX;
                    int indexY = i + moveY;
                    if (!layers[k][indexY, indexX]) {
                        allSame = false;
                        break;
                    }
                }

                // Write which shapes we made
                if (allSame) {
                    // shapeFound has three entries, one per Shapes value, indexed by the enum's
                    // int.
                    shapeFound[shapes[i, j]] = true;
                }
            }
        }

        // LIGHTS
        if (shapeFound[(int)(Shapes.Cube)]) {
            aldaNor_LightingInterface.SetJournalPuzzleLightState_UpperRight(1.0f);
        }
        else {
            aldaNor_LightingInterface.SetJournalPuzzleLightState_UpperRight(0.0f);
        }
        if (shapeFound[(int)(Shapes.Hexagon)]) {
            aldaNor_LightingInterface.SetJournalPuzzleLightState_UpperLeft(1.0f);
        }
        else {
            aldaNor_LightingInterface.SetJournalPuzzleLightState_UpperLeft(0.0f);
        }
        if (shapeFound[(int)(Shapes.Pyramid)]) {
            aldaNor_LightingInterface.SetJournalPuzzleLightState_LowerRight(1.0f);
        }
        else {
            aldaNor_LightingInterface.SetJournalPuzzleLightState_LowerRight(0.0f);
        }
    }

    // Load the current position from where we left them off
    void InitSliderPositions() {
        for (int i = 0; i < numLayers; i++) {
            float value = (float)currentValues[i] / 100.0f;
            sliderGameObjects[i].transform.localPosition = Utilities.Set(sliderGameObjects[i].transform.localPosition, layerAxis[i] * value, layerAxis[i]);

            // Handle the case where we move only one slider left, and then quit the game.
            // In that case, we want to open both sides of the hexagon
            if (currentValues[i] == solution[i]) {
                // Place the halves in their open position directly, with no animation, when
                // loading.
                sliderHalves[i, 0].transform.localPosition = startingHalvePositions[i] + openHalvePosition[i];
                sliderHalves[i, 1].transform.localPosition = startingHalvePositions[i] - openHalvePosition[i];
            }
        }
    }

    // Switch all the lights on or off together
    void AlternatorCallback(Alternator alternator, bool on) {
        // While the layers are solved, this flashing overrides the per-shape light states set in
        // CheckSolved.
        aldaNor_LightingInterface.SetJournalPuzzleLightState_UpperRight(on ? 1 : 0);
        aldaNor_LightingInterface.SetJournalPuzzleLightState_UpperLeft(on ? 1 : 0);
        aldaNor_LightingInterface.SetJournalPuzzleLightState_LowerRight(on ? 1 : 0);
    }

    void JournalStateChange(InventoryItem inventoryItem) {
        if (inventoryItem.state == InventoryItem.State.Adding) {
            // The puzzle only counts as solved once the journal is being added to the inventory,
            // not when the layers line up.
            solved = true;
        }
    }

    void CreateRaiseJournalAnimation() {
        raiseJournalAnimation = new Animate(journal, 2.0f);
        raiseJournalAnimation.Translate(raiseJournalTranslation, Space.World);
    }

    // Slide hexagon halves off the screen in the right direction
    void CreateHalveAnimations() {
        for (int i = 0; i < numLayers; i++) {
            // The parent animation groups both halves so they start and stop together.
            separateHalvesAnimation[i] = new Animate();

            Animate animation = new Animate(sliderHalves[i, 0], 0.25f);
            // The halves move in opposite directions by the same offset, so with 0.001 they end
            // 0.002 apart.
            animation.SetPosition(startingHalvePositions[i] + openHalvePosition[i]);
            separateHalvesAnimation[i].AddChild(animation);

            animation = new Animate(sliderHalves[i, 1], 0.25f);
            animation.SetPosition(startingHalvePositions[i] - openHalvePosition[i]);
            separateHalvesAnimation[i].AddChild(animation);

            joinHalvesAnimation[i] = new Animate();

            animation = new Animate(sliderHalves[i, 0], 0.25f);
            animation.SetPosition(startingHalvePositions[i]);
            joinHalvesAnimation[i].AddChild(animation);

            animation = new Animate(sliderHalves[i, 1], 0.25f);
            animation.SetPosition(startingHalvePositions[i]);
            joinHalvesAnimation[i].AddChild(animation);
        }
    }
}
