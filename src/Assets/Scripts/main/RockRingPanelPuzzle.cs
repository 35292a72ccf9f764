/*
 * A puzzle in which a button, shown once an earlier puzzle is done, opens a panel of petals and
 * doors, after which the player turns a ring back to zero and slides a piece down it. DoStart
 * loads the scene objects, builds the opening and ending animations and wires the Slider, Rotate
 * and ButtonHelper callbacks to the private methods here. LoadPuzzle snaps everything to its saved
 * end state instead of replaying animations. Input only reaches the slider and ring once the
 * button is pressed and the opening has finished. The lower petal animations share
 * worldTranslationDirection, and every frame the dynamic or static panel is shown depending on the
 * camera.
 */
using UnityEngine;

public class RockRingPanelPuzzle : Puzzle
{
    /// <summary>
    /// A half turn about x applied to the button's parent to expose it; the ending animation
    /// applies the negated value to hide it again.
    /// </summary>
    private Vector3 buttonRotateValue = Vector3.right * 180;

    private const int numUpperPetals = 4;
    GameObject[] upperPetals = new GameObject[numUpperPetals];
    Vector3 openingRotation = Vector3.right * 90;
    Vector3 upperPetalOpeningTranslation = Vector3.down * .2f;

    private const int numLowerPetals = 2;
    GameObject[] lowerPetals = new GameObject[numLowerPetals];
    Vector3 lowerPetalOpeningRotation = Vector3.forward * 36;
    /// <summary>
    /// World-space direction the lower petals slide along, taken as the petal's negated up after
    /// its 90 degree rotation. Written by LowerPetalRotateDone and SetPanelOpen, read by both
    /// custom translation callbacks, so the second petal's value is the one both use.
    /// </summary>
    Vector3 worldTranslationDirection;
    float worldTranslationOffset = .32f;

    private const int numDoors = 2;
    Vector3 doorOpeningRotation = Vector3.up * 90;
    GameObject[] doors = new GameObject[numDoors];

    /// <summary>
    /// Degrees about z given to the ring at start; because CanGrabSlider needs the ring within
    /// allowableTranslateDelta of 0, the player must rotate it back before sliding.
    /// </summary>
    private float initialRotation = 165f;
    /// <summary>
    /// Local y of the movable piece below which CanGrabRotator refuses, so the ring locks once the
    /// piece has slid past this point.
    /// </summary>
    private float maxPieceSlideBeforeRotateDisabled = -.07f;
    /// <summary>
    /// Shared by the ending animation and SetRockOpen so the animated and restored rock end up at
    /// the same angle.
    /// </summary>
    private float maxHingeAngle = 150.0f;

    private float allowableTranslateDelta = 15f;

    /// <summary>
    /// Highest slider fraction seen in the current drag, and the ring rotation captured on grab,
    /// used by SliderUpdateInform to drive the ring.
    /// </summary>
    private float sliderFractionComplete;
    private Quaternion ringRotationWhenMovablePieceGrabbed;

    private GameObject button;
    private Animate exposeButtonAnimation;
    private bool buttonAvailable;
    private ButtonHelper buttonHandler;
    
    private GameObject upperPetalParent;
    private Animate openingAnimation;
    
    private GameObject ring;
    private Rotate ringRotator;

    private GameObject movablePiece;
    private Slider movablePieceSlider;
    
    private GameObject rock;
    private GameObject hinge;
    private Animate endingAnimation;
    /// <summary>
    /// Starts true so the first UpdatePanelVersion that wants the static panel actually performs
    /// the swap.
    /// </summary>
    private bool showingDynamicPanel = true;
    private bool allowDynamicPanel = true;

    private GameObject miniRing;
    private GameObject miniRingChild;
    private Alternator miniRingAlternator;

    public GameObject dynamicPanel;
    public GameObject staticPanel;

    private bool closedUp = false;

    public override void DoStart()
    {
        // Must run before CreateEndingAnimation, which animates the button's parent.
        SetUpButton();

        upperPetalParent = Utilities.LoadGameObject("5-RockRingDoor_Parent");

        // Petals come from the first four children in hierarchy order, so the pitch and timing
        // order in CreateOpeningAnimation follows child order.
        for (int i = 0; i < numUpperPetals; ++i)
        {
            upperPetals[i] = upperPetalParent.transform.GetChild(i).gameObject;
        }

        lowerPetals[0] = Utilities.LoadGameObject("OuterDoor2_000");
        lowerPetals[1] = Utilities.LoadGameObject("OuterDoor2_001");

        doors[0] = Utilities.LoadGameObject("OuterDoor3_000");
        doors[1] = Utilities.LoadGameObject("OuterDoor3_001");

        // Needs the petal and door arrays filled above.
        CreateOpeningAnimation();


        movablePiece = Utilities.LoadGameObject("Moveable_Piece");
        movablePiece.transform.Translate(Vector3.forward * .001f); //the geometry would clip without this
        movablePieceSlider = new Slider(this, movablePiece, Vector3.forward, Vector3.zero, Vector3.down * .78f);
        movablePieceSlider.CanGrab = CanGrabSlider;
        movablePieceSlider.ReachedEndCallback = MovablePieceDone;
        movablePieceSlider.UpdateInform = SliderUpdateInform;

        // The ring is the movable piece's parent, so sliding the piece happens in the ring's
        // rotated frame.
        ring = movablePiece.transform.parent.gameObject;
        Utilities.AddBoxCollider(ring);
        ring.transform.Rotate(Vector3.forward * initialRotation);

        ringRotator = new Rotate(this, ring, Vector3.forward );
        ringRotator.CanGrabCallback = CanGrabRotator;
        // The movable piece is both the slider object and a ring handle; CanGrabSlider and
        // CanGrabRotator decide which one a grab is allowed to drive.
        ringRotator.AddRotateHandle(movablePiece);

        rock = Utilities.LoadGameObject("RockDoor_000");
        hinge = Utilities.LoadGameObject("GroundHinge_000");

        // Needs the hinge, rock, doors, button and petals all loaded.
        CreateEndingAnimation();

        miniRingChild = Utilities.LoadGameObject("MiniPieceMoveable");
        miniRing = miniRingChild.transform.parent.gameObject;
        // The alternator flips the mini ring light through AlternateMiniRingLight and is only
        // updated while solved.
        miniRingAlternator = new Alternator(miniRingChild, 3f, AlternateMiniRingLight);
    }

    public override void LoadPuzzle()
    {
        // A solved puzzle counts as closed up even if the closedUp key was never saved.
        closedUp = solved || SavedGame.Get(this, "closedUp", false );
        allowDynamicPanel = !closedUp;
        UpdatePanelVersion();

        // Without a saved value, availability falls back to whether the first earlier puzzle is
        // done.
        buttonAvailable = SavedGame.Get(this, "buttonAvailable", earlierPuzzles[0].Done());
        if (buttonAvailable)
        {
            // Rotates the button into place instantly rather than through exposeButtonAnimation.
            SetButtonExposed();
        }
        
        buttonHandler.Load();
        if (buttonHandler.state == ButtonHelper.State.Pressed)
        {
            // A pressed button means the opening already happened, so its end state is applied
            // directly.
            SetPanelOpen();
        }

        ringRotator.Load();

        movablePieceSlider.Load();

        if(solved)
        {
            SetRockOpen();
            SetIconSolved(true);
        }
        else
        {
            SetIconSolved(false);
        }

        // The combination camera view is only opened while the obelisk combination puzzle is still
        // unfinished.
        if (solved && ((Chapter_2)chapter).obeliskCombinationPuzzle.Done() == false)
        {
            AllowCombinationCameraView(true);
        }
    }
    public override void SavePuzzle()
    {
        SavedGame.Set(this, "buttonAvailable", buttonAvailable);
        SavedGame.Set(this, "closedUp", closedUp);

        buttonHandler.Save();

        ringRotator.Save();

        movablePieceSlider.Save();
    }
    public override void ResetPuzzle()
    {
        SavedGame.DeleteKey(this, "buttonAvailable");
        SavedGame.DeleteKey(this, "ringRotation");
        SavedGame.DeleteKey(this, "closedUp");

        buttonHandler.Reset();
        ringRotator.Reset();
        movablePieceSlider.Reset();
   }

    public override void DoActiveUpdate()
    {  
        buttonHandler.ActiveUpdate();

        // Slider and ring input stay inert until the button is pressed and the whole opening
        // sequence is done.
        if (buttonHandler.state == ButtonHelper.State.Pressed && openingAnimation.Done)
        {
            movablePieceSlider.ActiveUpdate();
            ringRotator.ActiveUpdate();
        }
    }

    public override void DoUpdate()
    {
        // Animations advance every frame, not only while the puzzle is active, so they can finish
        // while the player looks elsewhere.
        exposeButtonAnimation.Update();
        buttonHandler.Update();
        openingAnimation.Update();
        endingAnimation.Update();
        ringRotator.Update();

        UpdatePanelVersion();

        if (solved)
        {
            miniRingAlternator.Update();
        }
    }

    private void SetUpButton()
    {
        Utilities.LoadGameObject(ref button, "PowerButton");

        exposeButtonAnimation = new Animate(button.transform.parent.gameObject, 2);
        exposeButtonAnimation.Rotate(buttonRotateValue);

        buttonHandler = new ButtonHelper(this, "PowerButton", Vector3.forward, -.008472417f, .0115f, ButtonStateChange);
        // Pressing is refused until buttonAvailable is set by EarlierPuzzleSolved or LoadPuzzle.
        buttonHandler.CanActivateCallback = CanPressButton;
    }
    private void SetButtonExposed()
    {
        button.transform.parent.Rotate(buttonRotateValue);
    }
    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle)
    {
        // Animates the exposure, unlike the instant SetButtonExposed used when loading.
        exposeButtonAnimation.Start();
        buttonAvailable = true;
    }
    private void ButtonStateChange(ButtonHelper _buttonHandler, ButtonHelper.State newState)
    {
        // Only the transition to Pressed starts the opening; other states are ignored.
        if (newState == ButtonHelper.State.Pressed)
        {
            openingAnimation.Start();
        }
    }
    private void CreateOpeningAnimation()
    {
        openingAnimation = new Animate();

        // Upper petals start at 0, 0.5, 1.0 and 1.5 seconds; after the loop startTime is 2.0, so
        // both lower petals start together at 2.0.
        float timeSeparation = .5f;
        float startTime = 0f;

        float[] pitches = { 1f, 1.3f, 1.1f, 1.2f };

        for (int i = 0; i < numUpperPetals; ++i)
        {
            Animate timedAnimation = new Animate(upperPetals[i], 3.0f, startTime);
            timedAnimation.Rotate(openingRotation);
            Animate.FractionatedSfx fractionatedSfx = timedAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
            fractionatedSfx.sfx.pitch = pitches[i];
            openingAnimation.AddChild(timedAnimation);

            startTime += timeSeparation;
        }

        Animate lastAnimation = null;
        for (int i = 0; i < numLowerPetals; ++i)
        {
            Animate timedAnimation = new Animate(lowerPetals[i], 3.0f, startTime);
            timedAnimation.Rotate(openingRotation);
            // When each lower petal's rotation ends, LowerPetalRotateDone records the direction
            // the later custom translation needs.
            timedAnimation.AnimationDone = LowerPetalRotateDone;

            openingAnimation.AddChild(timedAnimation);
            // The second lower petal's animation becomes the parent of the lattice, lower petal
            // slide and tilt animations below.
            lastAnimation = timedAnimation;
        }

        Animate.FractionatedSfx firstFractionatedSfx = lastAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
        firstFractionatedSfx.sfx.pitch = pitches[0];
        
        //Open Lattice
        for (int i = 0; i < numUpperPetals; ++i)
        {
            Animate timedAnimation = new Animate(upperPetals[i], 2f);
            timedAnimation.Translate(upperPetalOpeningTranslation);
            if (i == 0)
            {
                Animate.FractionatedSfx fractionatedSfx = timedAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
                fractionatedSfx.sfx.pitch = pitches[i];
            }
            lastAnimation.AddChild(timedAnimation);
        }

        // A custom update is used instead of Translate because the slide follows the world
        // direction, converted into each petal's local space every frame.
        Animate lowerPetalOpenPetal = new Animate(lowerPetals[0], 2f);
        lowerPetalOpenPetal.AnimationUpdate = LowerPetalCustomTranslation;
        lastAnimation.AddChild(lowerPetalOpenPetal);
        lowerPetalOpenPetal = new Animate(lowerPetals[1], 2f);
        lowerPetalOpenPetal.AnimationUpdate = LowerPetalCustomTranslation;
        lastAnimation.AddChild(lowerPetalOpenPetal);

        Animate lastOpenAnimation = null;
        for (int i = 0; i < numLowerPetals; ++i)
        {
            Animate timedAnimation = new Animate(lowerPetals[i], 1.0f);
            // Mirrored tilt: petal 0 turns -36 degrees about z and petal 1 +36.
            timedAnimation.Rotate(lowerPetalOpeningRotation * ((i == 0) ? -1 : +1));
            lastAnimation.AddChild(timedAnimation);
            lastOpenAnimation = timedAnimation;
        }

        for (int i = 0; i < numDoors; ++i)
        {
            Animate timedAnimation = new Animate(doors[i], 2f);
            // Mirrored swing: door 0 turns +90 degrees about y and door 1 -90; only door 0 plays
            // the hum.
            timedAnimation.Rotate(doorOpeningRotation * ((i == 0) ? +1 : -1));
            if (i == 0)
            {
                timedAnimation.PlayFractionatedSfxAtStart("Electro Hum", 0.25f);
            }
            lastOpenAnimation.AddChild(timedAnimation);
        }
    }

    private void LowerPetalRotateDone(Animate animation)
    {
        //this is the final up direction in world space
        //we need to convert it to local space of each petal
        worldTranslationDirection = -animation.gameObject.transform.up;
    }

    private void LowerPetalCustomTranslation(Animate animation)
    {
        //first we need to know the up direction
        Vector3 localTranslate = animation.gameObject.transform.InverseTransformDirection(worldTranslationDirection);        
        
        //move to the start position basically
        animation.gameObject.transform.localPosition = animation.startPosition;

        //then translate along that direction
        animation.gameObject.transform.Translate(localTranslate * worldTranslationOffset * animation.scale);
    }
    private void LowerPetalCustomTranslationReverse(Animate animation)
    {
        //first we need to know the up direction
        Vector3 localTranslate = -animation.gameObject.transform.InverseTransformDirection(worldTranslationDirection);

        //move to the start position basically
        animation.gameObject.transform.localPosition = animation.startPosition;

        //then translate along that direction
        animation.gameObject.transform.Translate(localTranslate * worldTranslationOffset * animation.scale);
    }

    /// <summary>
    /// Applies the opening animation's end state instantly, for loading a game where the button was
    /// already pressed.
    /// </summary>
    private void SetPanelOpen()
    {
        for (int i = 0; i < numUpperPetals; ++i)
        {
            upperPetals[i].transform.Rotate(openingRotation);
            upperPetals[i].transform.Translate(upperPetalOpeningTranslation);
        }

        for (int i = 0; i < numLowerPetals; ++i)
        {
            lowerPetals[i].transform.Rotate(openingRotation);
            // Also records the slide direction, so the ending animation's reverse translation has
            // one after a load; local down equals this world direction.
            worldTranslationDirection = -lowerPetals[i].transform.up;
            lowerPetals[i].transform.Translate(Vector3.down * worldTranslationOffset);

            lowerPetals[i].transform.Rotate(lowerPetalOpeningRotation * ((i == 0) ? -1 : +1));
        }

        for (int i = 0; i < numDoors; ++i)
        {
            doors[i].transform.Rotate(doorOpeningRotation * ((i == 0) ? +1 : -1));
        }
    }

    private void MovablePieceDone(Slider slider)
    {
        // Reaching the slider end solves the puzzle; closedUp then stops the dynamic panel from
        // being shown again once ShowDynamicPanel next hides it.
        solved = true;
        AllowCombinationCameraView(true);

        endingAnimation.Start();

        closedUp = true;
        SetIconSolved(true);
    }

    private void SliderUpdateInform(Slider slider, Slider.State state)
    {
        if (state == Slider.State.Grabbed)
        {
            // On grab, snapshot the ring rotation and current fraction so dragging interpolates
            // from here.
            ringRotationWhenMovablePieceGrabbed = ring.transform.localRotation;
            sliderFractionComplete = slider.fractionComplete;
        }
        else if (state == Slider.State.Dragging)
        {
            // The fraction never drops during a drag, and the ring reaches identity by half the
            // slide: 0.25 turns it halfway, 0.5 or more fully.
            sliderFractionComplete = Mathf.Max(sliderFractionComplete, slider.fractionComplete);
            float fractionUntilFullRotation = Mathf.Clamp01(sliderFractionComplete * 2);

            ring.transform.localRotation = Quaternion.Lerp(ringRotationWhenMovablePieceGrabbed, Quaternion.identity, fractionUntilFullRotation);
        }
    }

    private bool CanGrabSlider(Slider slider)
    {
        // DeltaAngle gives the shortest signed difference, e.g. z 350 gives -10, within 15, so
        // grabbing is allowed; the initial 165 is not.
        float rotationDelta = Mathf.Abs(Mathf.DeltaAngle(ring.transform.localEulerAngles.z, 0));
        return rotationDelta < allowableTranslateDelta;
    }
    private bool CanGrabRotator(Rotate rotator, GameObject handle)
    {
        float pieceValue = movablePiece.transform.localPosition.y;
        return pieceValue > maxPieceSlideBeforeRotateDisabled;
    }
    private void CreateEndingAnimation()
    {
        endingAnimation = new Animate();
        endingAnimation.AnimationStart = StartEndingAnimation;

        // Hinge and rock turn 150 degrees in opposite directions about x over ten seconds.
        Animate hingeOpen = new Animate(hinge, 10.0f);
        hingeOpen.Rotate(Vector3.right * maxHingeAngle);
        endingAnimation.AddChild(hingeOpen);

        Animate rockOpen = new Animate(rock, 10.0f);
        rockOpen.Rotate(Vector3.left * maxHingeAngle);
        // Linear rolloff is set on the rumble's audio source.
        rockOpen.PlaySfxAtStart("Rumble").sfx.rolloffMode = AudioRolloffMode.Linear;
        endingAnimation.AddChild(rockOpen);

        for (int i = 0; i < numDoors; ++i)
        {
            // Each door reverses its opening swing, and the button's parent turns back to hide the
            // button.
            Animate doorClose = new Animate(doors[i], 2f);
            doorClose.Rotate(-doorOpeningRotation * ((i == 0) ? +1 : -1));
            endingAnimation.AddChild(doorClose);
        }

        Animate buttonClose = new Animate(button.transform.parent.gameObject, 2f);
        buttonClose.Rotate(-buttonRotateValue);
        endingAnimation.AddChild(buttonClose);

        for (int i = 0; i < numUpperPetals; ++i)
        {
            Animate translateUpPetal = new Animate(upperPetals[i], 2f);
            translateUpPetal.Translate(-upperPetalOpeningTranslation);
            endingAnimation.AddChild(translateUpPetal);
        }

        Animate lowerPetalTranslatePetal = new Animate(lowerPetals[0], 2f);
        lowerPetalTranslatePetal.AnimationUpdate = LowerPetalCustomTranslationReverse;
        endingAnimation.AddChild(lowerPetalTranslatePetal);
        lowerPetalTranslatePetal = new Animate(lowerPetals[1], 2f);
        lowerPetalTranslatePetal.AnimationUpdate = LowerPetalCustomTranslationReverse;
        endingAnimation.AddChild(lowerPetalTranslatePetal);

        for (int i = 0; i < numLowerPetals; ++i)
        {
            // Lower petals untilt after a 1 second delay, then both petal sets fold back at 2
            // seconds, reversing the opening in roughly the opposite order.
            Animate timedAnimation = new Animate(lowerPetals[i], 1.0f, 1.0f);
            timedAnimation.Rotate(-lowerPetalOpeningRotation * ((i == 0) ? -1 : +1));
            endingAnimation.AddChild(timedAnimation);
        }

        for (int i = 0; i < numUpperPetals; ++i)
        {
            Animate timedAnimation = new Animate(upperPetals[i], 2.0f, 2.0f);
            timedAnimation.Rotate(-openingRotation);
            endingAnimation.AddChild(timedAnimation);
        }

        for (int i = 0; i < numLowerPetals; ++i)
        {
            Animate timedAnimation = new Animate(lowerPetals[i], 2.0f, 2.0f);
            timedAnimation.Rotate(-openingRotation);
            endingAnimation.AddChild(timedAnimation);
        }
    }

    private void StartEndingAnimation(Animate animation)
    {
        // The button is ejected as the ending animation begins.
        buttonHandler.EjectButton();
    }

    private void SetRockOpen()
    {
        // Same end state as the hinge and rock parts of the ending animation, applied instantly
        // when loading a solved puzzle.
        Vector3 rotation = Vector3.right * maxHingeAngle;
        hinge.transform.Rotate(rotation);
        rock.transform.Rotate(-rotation);
    }

    private void AllowCombinationCameraView(bool allow)
    {
        ((Chapter_2)chapter).obeliskCombinationPuzzle.defaultCameraView.AllowViewAndDescendents(allow);
    }

    private bool CanPressButton(ButtonHelper tempButtonHandler)
    {
        return buttonAvailable;
    }

    private void SetIconSolved(bool iconSolved)
    {
        // The solved branch sets colours, both green lights and the child position; the unsolved
        // branch only resets colours to white.
        if (iconSolved == true)
        {
            miniRing.renderer.material.color = Color.red;
            aldaNor_LightingInterface_Ch2.ToggleLight_5RockMovingPiece(aldaNor_LightingInterface_Ch2.Chapter2LightState.GreenOn);
            aldaNor_LightingInterface_Ch2.ToggleLight_5RockMiniMovingPiece(aldaNor_LightingInterface_Ch2.Chapter2LightState.GreenOn);
            miniRingChild.renderer.material.color = Color.green;
            miniRingChild.transform.localPosition = Vector3.up * -0.4f;
        }
        else
        {
            miniRing.renderer.material.color = Color.white;
            miniRingChild.renderer.material.color = Color.white;
        }
    }

    private void AlternateMiniRingLight(Alternator alternator, bool on)
    {
        // Only runs while solved, since DoUpdate updates the alternator only then.
        if (on == true)
        {
            aldaNor_LightingInterface_Ch2.ToggleLight_5RockMiniMovingPiece(aldaNor_LightingInterface_Ch2.Chapter2LightState.GreenOn);
        }
        else
        {
            aldaNor_LightingInterface_Ch2.ToggleLight_5RockMiniMovingPiece(aldaNor_LightingInterface_Ch2.Chapter2LightState.Off);
        }
    }

    private void UpdatePanelVersion()
    {
        if (allowDynamicPanel == true)
        {
            // The dynamic panel is shown when the camera is on the parent view with theta above
            // -25, is leaving the parent view, or is anywhere inside this puzzle's view subtree.
            if ((CameraViewManager.instance.currentCameraView == defaultCameraView.parent && chapter.cameraController.theta > -25f)
                || CameraViewManager.instance.cameraViewBeingLeft == defaultCameraView.parent
                || CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(defaultCameraView))
            {
                ShowDynamicPanel(true);
                return;
            }
        }

        ShowDynamicPanel(false);
    }

    /// <summary>
    /// Acts only on a change of state, so repeated calls each frame do nothing.
    /// </summary>
    private void ShowDynamicPanel(bool showDynamicPanel)
    {
        if (showDynamicPanel == true && showingDynamicPanel == false)
        {
            showingDynamicPanel = true;
            staticPanel.SetActive(false);
            dynamicPanel.SetActive(true);
        }
        else if (showDynamicPanel == false && showingDynamicPanel == true)
        {
            // Hiding re-reads closedUp, so after solving the dynamic panel stays up until the
            // player looks away, and after that only the static panel is shown.
            allowDynamicPanel = (closedUp == false);
            showingDynamicPanel = false;
            dynamicPanel.SetActive(false); 
            staticPanel.SetActive(true);
        }
    }
}
