/*
 * Runs a three-cube puzzle. Turning the inserted key reveals three sliders, each slider opens a
 * door in front of a floating cube, and the player drags the exposed cubes until each has the
 * required face turned the right way; that opens the gem door and moves the drone off. DoStart
 * records each cube's forward direction as its goal before applying the scramble rotations. A drag
 * in DoActiveUpdate spins a cube, release calls FinishCubeRotation, and the snap animation it
 * starts calls CheckSolution when it ends. Slider, door and cube arrays share one index, carried
 * by each slider's helperId. DoUpdate advances every animation each frame, bobs the cubes and
 * swaps between the static and dynamic panel models.
 */
using UnityEngine;

public class LevitatingCubesPuzzle : Puzzle 
{
    // constants

    const int numCubes = 3;

    const int doorOpenDegrees = 160;        // the degree to which a door opens after a slider has been completed
    const float screenFraction = 0.2f;      // the fraction of the screen width/height that we want to drag across in order to fully spin a cube
    /// <summary>
    /// Not a time rate in practice: DoActiveUpdate turns a cube this many degrees per
    /// screenFraction of drag, and FinishCubeRotation uses it as the snap speed in degrees per
    /// second.
    /// </summary>
    const float degreesPerSecond = 90f;     // while holding a mouse button down over a cube, it spins at a rate of seconds per degree
    const float farStagingDistance = 0.1f;  // the distance we want staging to be from the camera, if the camera is far from doing a close-up
    /// <summary>
    /// DoActiveUpdate also uses this as the minimum total drag needed before a spin axis is chosen.
    /// </summary>
    const float nearStagingDistance = 0.01f; // the distance we want staging to be from the camera, if the camera is in close-up mode
    /// <summary>
    /// Serves as the key rotator's upper limit and as the gem door's opening angle.
    /// </summary>
    const float keyTurnDegrees = 120f;      // the number of degrees that the key rotates during its turn sequence

    // slide panes
    Animate showSlidersAnimation;
    GameObject[] sliderDoors = new GameObject[numCubes];    // the panes that slide into place
    GameObject[] sliderLatches = new GameObject[numCubes];  // the handle that we drag to open these

    // sliders that slide the panes
    Slider[] sliders = new Slider[numCubes];

    // doors
    enum Doors { Top, Left, Right };

    GameObject[] doors = new GameObject[numCubes];          // the doors that open
    Animate[] doorAnimations = new Animate[numCubes];                               // animates how the doors open
    /// <summary>
    /// Besides door state, this gates whether a cube can be clicked and whether the hum audio
    /// plays.
    /// </summary>
    bool[] doorsOpen = new bool[numCubes];                                          // track whether we have opened the doors yet (but just for the sake of updating door state)

    // cubes

    GameObject[] cubes = new GameObject[numCubes];
    bool bob = true;                                                                // whether to make the cubes bob up and down
    Vector3[] cubeStartPositions = new Vector3[numCubes];   // the starting positions of the cubes, used for the bobbing
    bool spinning;                                                                  // whether the player is dragging a cube
    GameObject spinningGameObject;                                      // which cube we are dragging
    /// <summary>
    /// Only the cube at this index is rotated during a drag, even though the input loop runs once
    /// per cube.
    /// </summary>
    int spinningIndex;
    Vector3 axisOfSpin = Vector3.zero;                      // about what axis to rotate the cube when being dragged
    Animate[] correctionAnimations = new Animate[numCubes];                         // regularize the cube face at the end

    /// <summary>
    /// Per-cube face passed to SetFaceTowardsDoor at start; index 0 turns 180 degrees about local
    /// right, 1 turns -90 about right, 2 turns -90 about up.
    /// </summary>
    Vector3[] scramble = { Vector3.back, Vector3.down, Vector3.right };
    /// <summary>
    /// The local direction of each cube that must end up along its entry in globalSolution.
    /// </summary>
    Vector3[] localSolution = { Vector3.forward, Vector3.back, Vector3.down };
    Vector3[] globalSolution = new Vector3[numCubes];   // has to be set at runtime, once we are done scrambling

    // gem door

    GameObject gemDoor;
    /// <summary>
    /// Applied both by the gem door animation and instantly by SetGemDoorOpen, so the two end
    /// states match.
    /// </summary>
    Vector3 gemDoorRotation = Vector3.right * keyTurnDegrees;
    Animate gemDoorAnimation;
    bool gemDoorOpen;

    // key

    GameObject key;
    GameObject keyPuzzleLocation;
    GameObject keyOriginalParent;
    public InventoryItem keyInventoryItem;
    bool keyInserted;
    Rotate keyRotator;
    bool keyTurned;

    // rover over

    GameObject keyDoor;
    Vector3 keyDoorRotation = Vector3.right * 180f;
    Animate roverOverAnimation;

    // panel

    public GameObject dynamicPanel, staticPanel;
    /// <summary>
    /// Starts true so that the first UpdatePanelVersion call that wants the static panel actually
    /// switches models.
    /// </summary>
    bool showingDynamicPanel = true;
    /// <summary>
    /// Cleared once the puzzle is closed up and the panel falls back to static, after which the
    /// dynamic panel stays hidden.
    /// </summary>
    bool allowDynamicPanel = true;
    bool closedUp;

    // close up

    Animate closeUpAnimation;

    // methods

    public LevitatingCubesPuzzle() {}

    public override void DoStart()
    {
        // sliders

        for (int i = 0; i < numCubes; i++)
        {
            // Slider doors must be loaded before CreateShowSlidersAnimation, which builds an
            // animation per door.
            Utilities.LoadGameObject(ref sliderDoors[i], "LevCube_Slider_Door_00" + i);
        }

        CreateShowSlidersAnimation();

        for (int i = 0; i < numCubes; i++)
        {
            Utilities.LoadGameObject(ref sliderLatches[i], "LevCube_Slider_00" + i);
            // Latches need colliders so the sliders can be grabbed; the zero z size gives a flat
            // box.
            Utilities.AddBoxCollider(sliderLatches[i], new Vector3(3f, 3f, 0f));
        }

        // Sliders are built from the latches' current local positions, so the latches must be
        // loaded first.
        CreateSliders();

        // doors

        Utilities.LoadGameObject(ref doors[0], "LevCubes_Door_Top");
        Utilities.LoadGameObject(ref doors[1], "LevCubes_Door_L");
        Utilities.LoadGameObject(ref doors[2], "LevCubes_Door_R");

        for (int i = 0; i < numCubes; i++)
        {
            Utilities.AddBoxCollider(doors[i]);
        }

        CreateDoorAnimations();

        // cubes

        Utilities.LoadGameObject(ref cubes[0], "LevCube_000");
        Utilities.LoadGameObject(ref cubes[1], "LevCube_001");
        Utilities.LoadGameObject(ref cubes[2], "LevCube_002");

        for (int i = 0; i < numCubes; i++)
        {
            Utilities.AddBoxCollider(cubes[i]);
            // Bobbing in DoUpdate offsets from these saved positions, so the cubes never drift.
            cubeStartPositions[i] = cubes[i].transform.position;
        }

        CreateCorrectionAnimations();

        // audio

        float cameraViewSeparation = Vector3.Distance(defaultCameraView.cameraViewGameObject.transform.position,
                                                         defaultCameraView.parent.cameraViewGameObject.transform.position);

        // The orbit distances of this view and its parent set the audio falloff range below.
        float upperDistance = defaultCameraView.GetFrameData().orbitOnly_Distance;
        float lowerDistance = defaultCameraView.parent.GetFrameData().orbitOnly_Distance;

        defaultCameraView.cameraViewGameObject.audio.minDistance = upperDistance;
        // Example: upper distance 1, lower 5 and separation 2 give minDistance 1 and maxDistance
        // 2.
        defaultCameraView.cameraViewGameObject.audio.maxDistance = lowerDistance - upperDistance - cameraViewSeparation;

        // panel

        GameObject panel = Utilities.LoadGameObject("LevCubes_Panel");
        Utilities.AddMeshCollider(panel);

        // solution vector

        SetSolutionRotations();

        // rotations

        for (int i = 0; i < numCubes; i++)
        {
            // SetSolutionRotations has already stored the unscrambled forward vectors, so these
            // rotations move the cubes away from their goals; swapping the two steps would make
            // the scrambled pose the goal.
            SetFaceTowardsDoor(i, scramble[i]);
        }

        // gem door

        Utilities.LoadGameObject(ref gemDoor, "LevCube_SecretDoor");
        CreateGemDoorAnimation();

        // key

        Utilities.LoadGameObject(ref key, "LevCubes_Key");
        Utilities.LoadGameObject(ref keyPuzzleLocation, "Lev Cube Key Location");
        Utilities.AddBoxCollider(key);

        // Kept so the key can be put back under the object the rotator turns, after loading or
        // placement has detached it.
        keyOriginalParent = key.transform.parent.gameObject;

        // The key starts staged at the far distance; InventoryItemStateChange shortens this when
        // dropped from the keyhole view.
        keyInventoryItem = new InventoryItem(InventoryItemId.LevitatingCubesKey, key,
            Resources.Load<Texture2D>("InventoryIcons/LevCubesKey"), Vector3.back * farStagingDistance,
            earlierPuzzles[0].defaultCameraView, defaultCameraView, InventoryItemStateChange);
        keyInventoryItem.dropNormal = Vector3.back;
        keyInventoryItem.CanPickUpCustom = CanPickUpKey;
        keyInventoryItem.includeChildDropCameraViews = true;
        keyInventoryItem.dropDistanceThreshold *= 2f;
        InventoryManager.instance.Register(keyInventoryItem);

        // rover over

        CreateRoverOverAnimation();

        // rover key door

        keyDoor = Utilities.LoadGameObject("LevCubes_KeyDoor");

        // close up animation

        CreateCloseUpAnimation();

        // key rotator

        keyRotator = new Rotate(this, key.transform.parent.gameObject, Vector3.forward);
        // The rotator turns the key's parent about its forward axis, limited to 0 to
        // keyTurnDegrees, and stays disabled until the key is dropped.
        keyRotator.AddRotateHandle(key);
        keyRotator.SetLimits(0f, keyTurnDegrees);
        keyRotator.RotatedCallback = KeyRotated;
        keyRotator.enabled = false;
    }

    public override void LoadPuzzle()
    {
        // Closed-up state also decides whether the dynamic panel may be shown at all.
        closedUp = SavedGame.Get(this, "closedUp", false);
        allowDynamicPanel = !closedUp;

        UpdatePanelVersion();

        if(solved) DeactivateCubes();
        // Reattach first so that an inserted or carried key sits under its rotating parent.
        key.transform.parent = keyOriginalParent.transform;

        keyInserted = solved || SavedGame.Get(this, "keyInserted", false);
        if(keyInserted)
        {
        }
        else if(keyInventoryItem.state != InventoryItem.State.Inventory)
        {
            // A key that is neither inserted nor in the inventory returns to its resting spot,
            // detached from the rotating parent.
            Utilities.CopyPositionRotation(keyPuzzleLocation, key);
            key.transform.parent = null;
        }

        keyTurned = solved || SavedGame.Get(this, "keyTurned", false);
        // Slider doors are rotated instantly to the pose showSlidersAnimation would reach.
        if(keyTurned) SetSlidersRotated();

        for (int i = 0; i < numCubes; i++)
        {
            doorsOpen[i] = solved || SavedGame.Get(this, "doorsOpen" + i, false);
            // SetDoorOpen rotates relative to the current pose, so it assumes the door is still at
            // its closed rotation.
            if(doorsOpen[i]) SetDoorOpen(i);

            sliders[i].Load();
        }

        for (int i = 0; i < numCubes; i++)
        {
            if(solved && !SavedGame.HasKey(this, "rotation" + i))
            {
                // position it in its starting orientation to make the puzzle solved

                cubes[i].transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                // restore its orientation

                cubes[i].transform.eulerAngles = SavedGame.Get(this, "rotation" + i, cubes[i].transform.eulerAngles);
            }
        }

        gemDoorOpen = solved || SavedGame.Get(this, "gemDoorOpen", false);
        if(gemDoorOpen) SetGemDoorOpen();

        // Same condition as StartEntering, so the hum resumes after a load only while the player
        // is in this view with a door open.
        if(!closedUp && CameraViewManager.instance.currentCameraView == defaultCameraView && AtLeastOneDoorOpen())
        {
            AudioManager.instance.Play(defaultCameraView.cameraViewGameObject);
        }

        keyRotator.Load();
    }

    public override void SavePuzzle()
    {
        SavedGame.Set(this, "keyInserted", keyInserted);
        SavedGame.Set(this, "keyTurned", keyTurned);
        SavedGame.Set(this, "gemDoorOpen", gemDoorOpen);
        SavedGame.Set(this, "closedUp", closedUp);

        for (int i = 0; i < numCubes; i++)
        {
            SavedGame.Set(this, "doorsOpen" + i, doorsOpen[i]);
            SavedGame.Set(this, "rotation" + i, cubes[i].transform.eulerAngles);

            sliders[i].Save();
        }

        keyRotator.Save();
    }

    public override void ResetPuzzle()
    {
        SavedGame.DeleteKey(this, "keyInserted");
        SavedGame.DeleteKey(this, "keyTurned");
        SavedGame.DeleteKey(this, "gemDoorOpen");
        SavedGame.DeleteKey(this, "closedUp");

        for (int i = 0; i < numCubes; i++)
        {
            SavedGame.DeleteKey(this, "doorsOpen" + i);
            SavedGame.DeleteKey(this, "rotation" + i);

            sliders[i].Reset();
        }

        keyRotator.Reset();
    }

    public override void DoActiveUpdate()
    {
        keyRotator.ActiveUpdate();

        for (int i = 0; i < numCubes; i++)
        {
            sliders[i].ActiveUpdate();

            // A cube responds only after its door has opened.
            if (IM.ClickedObject == cubes[i] && doorsOpen[i])
            {
                IM.InputConsumed = true;
                spinning = true;
                spinningGameObject = cubes[i];
                spinningIndex = i;

                correctionAnimations[i].Stop();
                axisOfSpin = Vector3.zero;  // don't know which direction the player will drag, so we initialize it to meaningless
            }
            else if(spinning && !IM.upThisFrame)
            {
                IM.InputConsumed = true;

                // The axis is chosen once per drag: the first time total drag exceeds 0.01, mostly
                // horizontal movement spins about world up, otherwise about world forward.
                if(axisOfSpin == Vector3.zero)
                {
                    if (IM.deltaGuiPositionTotalScaled.magnitude > nearStagingDistance)
                    {
                        if (Mathf.Abs(IM.deltaGuiPositionTotalScaled.x) > Mathf.Abs(IM.deltaGuiPositionTotalScaled.y))
                        {
                            axisOfSpin = Vector3.up;
                        }
                        else
                        {
                            axisOfSpin = Vector3.forward;
                        }
                    }
                }

                // The check on spinningIndex stops the loop from applying the same frame's drag
                // once for each cube.
                if(axisOfSpin != Vector3.zero && i == spinningIndex)
                {
                    float screenFractionOfRotation = 0f;
                    if(axisOfSpin == Vector3.up)
                    {
                        // Example: a horizontal drag of 0.05 gives -0.25, so the cube turns -22.5
                        // degrees about world up; vertical drag uses y without the sign flip.
                        screenFractionOfRotation = -IM.deltaGuiPositionScaled.x / screenFraction;
                    }
                    else
                    {
                        screenFractionOfRotation = IM.deltaGuiPositionScaled.y / screenFraction;
                    }
                    spinningGameObject.transform.Rotate(axisOfSpin * degreesPerSecond * screenFractionOfRotation, Space.World);
                }
            }
            else if(spinning && IM.upThisFrame)
            {
                // Clearing the flag here means the branch runs only once per release, even though
                // the loop visits every cube.
                spinning = false;
                IM.InputConsumed = true;
                FinishCubeRotation(spinningIndex);
            }
        }
    }

    public override void DoUpdate()
    {
        showSlidersAnimation.Update();
        gemDoorAnimation.Update();
        roverOverAnimation.Update();
        closeUpAnimation.Update();

        UpdatePanelVersion();

        keyRotator.Update();

        for (int i = 0; i < numCubes; i++)
        {
            doorAnimations[i].Update();
            correctionAnimations[i].Update();

            if (bob)
            {
                // Each cube bobs 0.005 units with phase offset i, so the three move out of step.
                cubes[i].transform.position = cubeStartPositions[i] + Vector3.up * 0.005f * Mathf.Sin(TimeHelper.time * 5f + i);
            }
        }
    }

    void CreateShowSlidersAnimation()
    {
        showSlidersAnimation = new Animate();

        for (int i = 0; i < numCubes; i++)
        {
            Animate rotateAnimation = new Animate(sliderDoors[i], 1.0f);
            // The 180-degree turn here matches SetSlidersRotated, used when loading a turned key.
            rotateAnimation.SetRotationOffset(Vector3.right * 180f);

            showSlidersAnimation.AddChild(rotateAnimation);
        }
    }

    void CreateDoorAnimations()
    {
        doorAnimations[0] = new Animate(doors[0], 3f);
        // Each door's offset matches the instant rotation SetDoorOpen applies for the same index.
        doorAnimations[0].SetRotationOffset(Vector3.left * doorOpenDegrees);

        doorAnimations[1] = new Animate(doors[1], 3f);
        doorAnimations[1].SetRotationOffset(Vector3.up * doorOpenDegrees);

        doorAnimations[2] = new Animate(doors[2], 3f);
        doorAnimations[2].SetRotationOffset(Vector3.down * doorOpenDegrees);

        for (int i = 0; i < numCubes; i++)
        {
            doorAnimations[i].PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
        }
    }

    void SliderReachedEnd(Slider slider)
    {
        // Checked before doorsOpen is set below, so the hum starts only with the first door.
        if (!AtLeastOneDoorOpen())
        {
            AudioManager.instance.Play(defaultCameraView.cameraViewGameObject);
        }

        slider.enabled = false;
        // helperId, set in CreateSliders, maps the slider to its door and cube.
        doorAnimations[slider.helperId].Start();
        doorsOpen[slider.helperId] = true;
    }

    void CreateSliders()
    {
        Vector3 startLocation = sliderLatches[0].transform.localPosition;
        // Each latch travels 0.15 local units from where it was authored: slider 0 down, 1 right,
        // 2 left.
        Vector3 endLocation = startLocation + Vector3.down * 0.15f;
        sliders[0] = new Slider(this, sliderLatches[0], Vector3.forward, startLocation, endLocation);

        startLocation = sliderLatches[1].transform.localPosition;
        endLocation = startLocation + Vector3.right * 0.15f;
        sliders[1] = new Slider(this, sliderLatches[1], Vector3.forward, startLocation, endLocation);

        startLocation = sliderLatches[2].transform.localPosition;
        endLocation = startLocation + Vector3.left * 0.15f;
        sliders[2] = new Slider(this, sliderLatches[2], Vector3.forward, startLocation, endLocation);

        for (int i = 0; i < numCubes; i++)
        {
            sliders[i].ReachedEndCallback = SliderReachedEnd;
            sliders[i].helperId = i;
            // Sliders stay disabled until KeyRotated enables them after the key is turned.
            sliders[i].enabled = false;
        }
    }

    void FinishCubeRotation(int cubeIndex)
    {
        // The correction animation targets the cube itself, so this reads the cube's world angles.
        Vector3 eulerAngles = correctionAnimations[cubeIndex].gameObject.transform.eulerAngles;
        Vector3 goalAngles = eulerAngles;

        float largestRotation = 0f;
        for (int i = 0; i < numCubes; i++)
        {
            // The loop runs over the x, y and z components, snapping each to a 90-degree step and
            // wrapping a result of 360 to 0.
            goalAngles[i] = Utilities.RoundToNearest(goalAngles[i], 90);
            if (goalAngles[i] >= 360f) goalAngles[i] -= 360f;
            // DeltaAngle gives the shortest signed difference, so 350 against 0 counts as 10
            // degrees, not 350.
            largestRotation = Mathf.Max(largestRotation, Mathf.Abs(Mathf.DeltaAngle(goalAngles[i], eulerAngles[i])));
        }

        // The snapped pose is applied briefly only so its local rotation can be read as the
        // animation target.
        correctionAnimations[cubeIndex].gameObject.transform.eulerAngles = goalAngles;
        correctionAnimations[cubeIndex].SetRotation(correctionAnimations[cubeIndex].gameObject.transform.localRotation);

        // Restoring the angles lets the animation move the cube smoothly from where the player
        // released it.
        correctionAnimations[cubeIndex].gameObject.transform.eulerAngles = eulerAngles;
        // Example: a worst axis 20 degrees from its snapped angle gives a period of 20/90, about
        // 0.22 seconds.
        correctionAnimations[cubeIndex].period = largestRotation / degreesPerSecond;
        correctionAnimations[cubeIndex].Start();
    }

    void CreateCorrectionAnimations()
    {
        for (int i = 0; i < numCubes; i++)
        {
            correctionAnimations[i] = new Animate(cubes[i]);
            // The solution is checked only after a snap animation finishes, when the cube sits on
            // a 90-degree step.
            correctionAnimations[i].AnimationDone = CheckSolution;
        }
    }

    void CheckSolution(Animate animate)
    {
        bool succeed = true;

        for (int i = 0; i < numCubes; i++)
        {
            // Converts the cube's required local face into a world direction and compares it with
            // the direction stored before scrambling.
            float angle = Vector3.Angle(cubes[i].transform.TransformDirection(localSolution[i]), globalSolution[i]);

            // 45 degrees is halfway to the next 90-degree face, so a snapped cube either clearly
            // passes or clearly fails.
            if (angle < 45f)
            {
                continue;
            }
            else
            {
                succeed = false;
                break;
            }
        }

        if(succeed)
        {
            solved = true;
            roverOverAnimation.Start();
            gemDoorAnimation.Start();
            gemDoorOpen = true;
            DeactivateCubes();

            AudioManager.instance.Stop(defaultCameraView.cameraViewGameObject);
        }
    }

    void SetFaceTowardsDoor(int cubeIndex, Vector3 face)
    {
        // Rotations are about the cube's own axes; Vector3.forward, or any value not listed,
        // leaves the cube unchanged.
        if(face == Vector3.right)
        {
            cubes[cubeIndex].transform.Rotate(Vector3.up * -90f);
        }
        else if(face == Vector3.left)
        {
            cubes[cubeIndex].transform.Rotate(Vector3.up * 90f);
        }
        else if(face == Vector3.down)
        {
            cubes[cubeIndex].transform.Rotate(Vector3.right * -90f);
        }
        else if(face == Vector3.up)
        {
            cubes[cubeIndex].transform.Rotate(Vector3.right * 90f);
        }
        else if(face == Vector3.back)
        {
            cubes[cubeIndex].transform.Rotate(Vector3.right * 180f);
        }
    }

    void SetSolutionRotations()
    {
        for (int i = 0; i < numCubes; i++)
        {
            // Must run before any scrambling, so that each cube's authored forward direction
            // becomes its goal.
            globalSolution[i] = cubes[i].transform.forward;
        }
    }

    void CreateGemDoorAnimation()
    {
        gemDoorAnimation = new Animate(gemDoor, 2f);
        gemDoorAnimation.SetRotationOffset(gemDoorRotation);
    }

    void SetSlidersRotated()
    {
        for (int i = 0; i < numCubes; i++)
        {
            // Relative rotation, so calling this twice would turn the doors back.
            sliderDoors[i].transform.Rotate(Vector3.right * 180f);
        }
    }

    void SetDoorOpen(int doorIndex)
    {
        if (doorIndex == (int)Doors.Top)
        {
            doors[doorIndex].transform.Rotate(Vector3.left * doorOpenDegrees);
        }
        else if (doorIndex == (int)Doors.Left)
        {
            doors[doorIndex].transform.Rotate(Vector3.up * doorOpenDegrees);
        }
        else
        {
            doors[doorIndex].transform.Rotate(Vector3.down * doorOpenDegrees);
        }

        // Puts the latch at its end stop so a loaded game matches a slider that was dragged to
        // completion.
        sliders[doorIndex].gameObject.transform.localPosition = sliders[doorIndex].endPosition;
        sliders[doorIndex].enabled = false;
    }

    void SetGemDoorOpen()
    {
        gemDoor.transform.Rotate(gemDoorRotation);
    }

    bool CanPickUpKey(InventoryItem inventoryItem)
    {
        // The key can be picked up only after the first earlier puzzle is done.
        return earlierPuzzles[0].Done();
    }

    void InventoryItemStateChange(InventoryItem inventoryItem)
    {
        if(inventoryItem.state == InventoryItem.State.Adding)
        {
            // draw rotoscope puzzle

            ((Chapter_2)chapter).rotoscopePuzzle.CloseUpPuzzle();
        }
        else if(inventoryItem.state == InventoryItem.State.Dropped)
        {
            // Dropping the key counts as inserting it and lets the player turn it.
            keyInserted = true;

            keyRotator.enabled = true;

            if(CameraViewManager.instance.currentCameraView.cameraViewId == CameraViewId.LevCubesKeyholeOrbit)
            {
                // From the keyhole orbit the staging point moves from 0.1 to 0.01 units in front
                // of the camera.
                inventoryItem.localStagingOffset = Vector3.back * nearStagingDistance;
            }
        }
        else if(inventoryItem.state == InventoryItem.State.Placed)
        {
            // Once placed, the key goes back under the parent the rotator turns.
            key.transform.parent = keyOriginalParent.transform;
        }
    }

    public override void DebugSetSolved(bool _solved)
    {
        base.DebugSetSolved(_solved);

        // In either debug case the rotoscope puzzle is marked closed up, so its state matches this
        // one's.
        if(solved) ((Chapter_2)chapter).rotoscopePuzzle.DebugSetClosedUp();
        if(!solved)
        {
            if(chapter.debugPuzzle == this)
            {
                // When this puzzle is being debugged while unsolved, the player is given the key
                // so play can continue.
                InventoryManager.instance.DebugAdd(keyInventoryItem);
                ((Chapter_2)chapter).rotoscopePuzzle.DebugSetClosedUp();
            }
        }
    }

    void DeactivateCubes()
    {
        bob = false;
        for (int i = 0; i < numCubes; i++)
        {
            // Without colliders the cubes can no longer be clicked, which stops any further
            // spinning.
            cubes[i].collider.enabled = false;
        }
    }

    void CreateRoverOverAnimation()
    {
        roverOverAnimation = new Animate(DroneBehavior.instance.gameObject, 3f);
        roverOverAnimation.AnimationDone = RoverOverDone;
        // Moves the drone 1.5 units along x and 3.5 units up over 3 seconds.
        roverOverAnimation.Translate(new Vector3(1.5f, 3.5f, 0f));
    }

    void RoverOverDone(Animate animation)
    {
        // After the move the drone is sent to the distant obelisk orbit and its automatic
        // behaviors and orbit changes are turned back on.
        DroneBehavior.instance.GoToOrbit(CameraViewManager.instance.GetCameraView(CameraViewId.ObeliskDistantOrbit));
        DroneBehavior.instance.AllowAutoBehaviors(true);
        CameraViewManager.instance.allowRoverOrbitChanges = true;

        // origins puzzle

        ((Chapter_2)chapter).backPanelPuzzle.EnableBackPanelPuzzle(false);
    }

    //*** audio

    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
    {
        // The hum plays only while the puzzle is not closed up and at least one door is open.
        if(!closedUp && newCameraView == defaultCameraView && AtLeastOneDoorOpen()) AudioManager.instance.Play(defaultCameraView.cameraViewGameObject);
    }

    public override void EndLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
    {
        if(oldCameraView == defaultCameraView)
        {
            // Leaving this view always stops the hum, whatever the doors' state.
            AudioManager.instance.Stop(defaultCameraView.cameraViewGameObject);
        }
    }

    bool AtLeastOneDoorOpen()
    {
        for (int i = 0; i < numCubes; i++)
        {
            if(doorsOpen[i]) return true;
        }

        return false;
    }

    //*** panel

    void UpdatePanelVersion()
    {
        bool showDynamicPanel = false;

        if(allowDynamicPanel)
        {
            // Once the button pyramid puzzle is done, the dynamic panel shows from any view until
            // the puzzle is closed up.
            bool cameraIsZoomedOut = ((Chapter_2)chapter).buttonPyramidPuzzle.Done();

            // From the parent view the dynamic panel shows only while the camera's theta stays
            // above -25 degrees.
            bool cameraIsZoomedInEnoughToSeeBackground = CameraViewManager.instance.currentCameraView == defaultCameraView.parent && chapter.cameraController.theta > -25f;
            // The view being left is also checked, so the panel doesn't switch to static partway
            // through leaving the parent view.
            bool cameraIsWholeWayZoomedIn = CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(defaultCameraView) || CameraViewManager.instance.cameraViewBeingLeft == defaultCameraView.parent;

            if((cameraIsZoomedOut && !closedUp)
               || cameraIsZoomedInEnoughToSeeBackground || cameraIsWholeWayZoomedIn)
            {
                showDynamicPanel = true;
            }
        }

        // ShowDynamicPanel acts only when the wanted model differs from the one shown.
        ShowDynamicPanel(showDynamicPanel);
    }

    void ShowDynamicPanel(bool showDynamicPanel)
    {
        if(showDynamicPanel && !showingDynamicPanel)
        {
            showingDynamicPanel = true;
            staticPanel.SetActive(false);
            dynamicPanel.SetActive(true);
        }
        else if(!showDynamicPanel && showingDynamicPanel)
        {
            // After a close-up, the first switch back to static also clears allowDynamicPanel, so
            // the dynamic panel stays hidden from then on.
            allowDynamicPanel = !closedUp;
            showingDynamicPanel = false;
            dynamicPanel.SetActive(false);
            staticPanel.SetActive(true);
        }
    }

    void CreateCloseUpAnimation()
    {
        closeUpAnimation = new Animate();

        // The close-up turns the key door 180 degrees about its right axis and returns the gem
        // door, the three doors and the slider doors to the identity rotation.
        Animate keyDoorAnimation = new Animate(keyDoor, 1f);
        keyDoorAnimation.Rotate(keyDoorRotation);
        closeUpAnimation.AddChild(keyDoorAnimation);

        Animate closeGemDoorAnimation = new Animate(gemDoor, 1f);
        closeGemDoorAnimation.SetRotation(Quaternion.identity);
        closeUpAnimation.AddChild(closeGemDoorAnimation);

        for (int i = 0; i < numCubes; i++)
        {
            Animate doorAnimation = new Animate(doors[i], 2f);
            doorAnimation.SetRotation(Quaternion.identity);

            if(i == 0)
            {
                // Only the first door plays the hum, so the sound is heard once, not once for each
                // door.
                doorAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
            }

            closeUpAnimation.AddChild(doorAnimation);
        }

        for (int i = 0; i < numCubes; i++)
        {
            Animate sliderAnimation = new Animate(sliderDoors[i], 1f);
            sliderAnimation.SetRotation(Quaternion.identity);

            closeUpAnimation.AddChild(sliderAnimation);
        }
    }

    public void CloseUpPuzzle()
    {
        closedUp = true;
        // Only the flag and the animation change here; SavePuzzle stores the flag later.
        closeUpAnimation.Start();
    }

    public void DebugSetClosedUp()
    {
        closedUp = true;
        // Sets the closed-up state for debugging and saves it without playing the animation.
        SavePuzzle();
    }

    void KeyRotated(Rotate rotator, float degrees)
    {
        // Fires once the key reaches 99 percent of its range, about 118.8 of 120 degrees; the
        // rotator is then disabled so the key stays turned.
        if(rotator.fractionComplete > 0.99f)
        {
            rotator.SetEnabled(false);
            keyTurned = true;

            showSlidersAnimation.Start();

            for (int i = 0; i < numCubes; i++)
            {
                sliders[i].enabled = true;
            }
        }
    }
}
