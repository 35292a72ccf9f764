using UnityEngine;

public class BackPanelPuzzle : Puzzle {
    #region variables
    //constants
    const float wingRotation = 90;
    const float droneLevitationHeight = 3.5f;

    //fields for inspector objects
    GameObject button;
    ButtonHelper buttonHelper;
    Animate wingsAnimation;
    GameObject leftWing;
    GameObject rightWing;
    GameObject drone;
    GameObject dronePosition;
    GameObject dronePositionHigh;
    Animate droneLevitateAnimation;
    Animate droneReverseLevitateAnimation;

    bool runningSolveActions = false;
    bool animatingDrone = false;

    GameObject backPanelPuzzle;

    #endregion
    #region events

    //you need to override all of the events below in case any puzzle needs to use them.
    //you shouldn't modify any of the functions in the base class puzzle.


    //this function is called once when the level starts. Use it to do any initialization your puzzle needs.
    public override void DoStart() {
        drone = DroneBehavior.instance.gameObject;
        backPanelPuzzle = Utilities.LoadGameObject("Back of Left Panel");
        Utilities.LoadGameObject(ref button, "Back of Left Panel/Button");
        Utilities.LoadGameObject(ref dronePosition, "Drone Back Panel Position");
        Utilities.LoadGameObject(ref leftWing, "Back of Left Panel/Door_L");
        Utilities.LoadGameObject(ref rightWing, "Back of Left Panel/Door_R");

        //instructions
        //add all fields for your puzzle here and setup their initial state/add all objects to the right layer

        Utilities.AddBoxCollider(button);
        buttonHelper = new ButtonHelper(this,
                button,
                Vector3.forward,
                0.7129182f,
                0.69f,
                ButtonStateChanged);

        CreateWingsAnimation();
        CreateDroneLevitationAnimation();

        // A separate copy of the drone marker, so LevitationDone can move it without moving
        // dronePosition, which the reverse levitation still uses as its target. It must come after
        // dronePosition is loaded.
        dronePositionHigh = (GameObject)Instantiate(dronePosition);
    }

    //this function is called only when the puzzle should be setup for the first time
    public override void LoadPuzzle() {
        //instructions
        //1) Restore your puzzle state from the previous save points
        buttonHelper.Load();

        if (buttonHelper.state == ButtonHelper.State.Pressed) {
            SetWingsOpen();
        }
        // The drone is parked at the back panel and the panel shown only between finishing
        // rightPillarLeftPanel and finishing levitatingCubesPuzzle. Otherwise the panel is hidden.
        if (((Chapter_2)chapter).rightPillarLeftPanel.Done() &&
            !((Chapter_2)chapter).levitatingCubesPuzzle.Done()) {

            CameraViewManager.instance.allowRoverOrbitChanges = false;
            DroneBehavior.instance.PositionDrone(dronePosition);
            DroneBehavior.instance.AllowAutoBehaviors(false);
            EnableBackPanelPuzzle(true);
        } else {
            EnableBackPanelPuzzle(false);
        }
    }

    //called from checkpoints so you can save progress 
    public override void SavePuzzle() {
        buttonHelper.Save();
    }

    //called from checkpoints when restoring progress
    public override void ResetPuzzle() {
        buttonHelper.Reset();
    }

    //called every frame when used in the chapter
    public override void DoActiveUpdate() {
        // The runningSolveActions guard keeps a held LeftShift from restarting the sequence every
        // frame. It is cleared only in ReverseLevitationDone.
        if (Input.GetKey(KeyCode.LeftShift) && !runningSolveActions) {
            StartEnterActions();
        }
    }

    //called every frame
    public override void DoUpdate() {
        buttonHelper.ActiveUpdate();
        buttonHelper.Update();

        wingsAnimation.Update();
        droneLevitateAnimation.Update();
        droneReverseLevitateAnimation.Update();

        if (animatingDrone) {
            TrackDrone();
        }
    }

    void ButtonStateChanged(ButtonHelper handler, ButtonHelper.State newState) {
        // The puzzle counts as solved as soon as pressing starts, before the button is fully down.
        if (newState == ButtonHelper.State.Pressing) {
            solved = true;
            wingsAnimation.Start();
        } else if (newState == ButtonHelper.State.Pressed) {
            button.renderer.material.color = Color.red;
        }
    }

    //creates an animation sequence that sets the wings open
    void CreateWingsAnimation() {
        wingsAnimation = new Animate();

        // The wings turn wingRotation degrees about local forward in opposite directions.
        // SetWingsOpen must give the same end pose when a save is loaded.
        Animate left = new Animate(leftWing, 2);
        left.SetRotationOffset(wingRotation * Vector3.forward);
        wingsAnimation.AddChild(left);

        Animate right = new Animate(rightWing, 2);
        right.SetRotationOffset(-wingRotation * Vector3.forward);
        wingsAnimation.AddChild(right);
    }

    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle) {
        StartEnterActions();
    }

    //start animations and other actions that happen when chapter.cs
    //detects that the puzzle was solved for the first time
    void StartEnterActions() {
        // Sequence: rise, then GoTo at the raised height, then lerp down to dronePosition, then
        // hand the camera back. The camera controller stays off until ReverseLevitationDone, and
        // TrackDrone steers the main camera meanwhile.
        runningSolveActions = true;
        CameraViewManager.instance.allowRoverOrbitChanges = false;
        DroneBehavior.instance.AllowAutoBehaviors(false);
        chapter.cameraController.enabled = false;
        animatingDrone = true;
        droneLevitateAnimation.Start();
    }

    public override void EndLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
    }

    #region drone animations and other actions

    //Create the drone's levitation animation
    void CreateDroneLevitationAnimation() {
        droneLevitateAnimation = new Animate(drone, 5);
        // Input is disallowed when the rise starts and allowed again only when the descent ends.
        // It therefore stays blocked through the GoTo as well.
        droneLevitateAnimation.AnimationStart = Animate.DisallowInput;
        droneLevitateAnimation.AnimationUpdate = CustomLevitation;
        droneLevitateAnimation.AnimationDone = LevitationDone;

        droneReverseLevitateAnimation = new Animate(drone, 5);
        droneReverseLevitateAnimation.AnimationUpdate = CustomReverseLevitation;
        droneReverseLevitateAnimation.AnimationDone = ReverseLevitationDone;
        droneReverseLevitateAnimation.AnimationDone += Animate.AllowInput;
    }

    void CustomLevitation(Animate animation) {
        Vector3 newPosition = animation.gameObject.transform.localPosition;
        // Only y changes: start height plus the eased scale times droneLevitationHeight. If
        // EaseInOut reaches 1, a start y of 2 ends at 5.5.
        newPosition.y = animation.StartPosition.y + Functions.EaseInOut(animation.scale) * droneLevitationHeight;
        animation.gameObject.transform.localPosition = newPosition;
    }

    void CustomReverseLevitation(Animate animation) {
        // Moves on all three axes, from wherever the drone stood when this animation started to
        // the resting marker.
        animation.gameObject.transform.localPosition = Vector3.Lerp(animation.StartPosition, dronePosition.transform.localPosition, Functions.EaseInOut(animation.scale));
    }

    void LevitationDone(Animate animation) {
        Vector3 position = animation.gameObject.transform.localPosition;
        Vector3 highPosition = dronePositionHigh.transform.localPosition;
        // Keeps the high marker's x and z but takes the drone's current height, so GoTo moves the
        // drone level, above the panel.
        highPosition.y = position.y;
        dronePositionHigh.transform.localPosition = highPosition;
        DroneBehavior.instance.GoTo(dronePositionHigh, null, DroneTranslationDone, null);
    }

    void ReverseLevitationDone(Animate animation) {
        runningSolveActions = false;
        animatingDrone = false;
        chapter.cameraController.enabled = true;
        chapter.cameraController.TransitionToClosestPoint(CameraViewManager.instance.currentCameraView.cameraViewGameObject);
    }
    void DroneTranslationDone(Animate animation) {
        // The panel appears only once the drone has arrived above it.
        EnableBackPanelPuzzle(true);
        droneReverseLevitateAnimation.Start();
    }

    //turn the camera to follow the drone
    void TrackDrone() {
        Quaternion rotation = Quaternion.LookRotation(drone.transform.position - Camera.main.transform.position);
        rotation.x = 0;
        rotation.z = 0;
        // With Time.deltaTime as the factor, each frame covers a frame-rate dependent fraction of
        // the remaining turn, so the camera lags behind the drone.
        Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, rotation, Time.deltaTime);
    }

    #endregion
    public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);

        // before the Back Panel drone rises above the panel in the "Levitating Cubes with Missing Key" puzzle,
        // the drone goes too high up when the puzzle is resumed. This bit of code makes the drone stay at the Back Panel.
        if (!solved && chapter.debugPuzzle == this) {
            Utilities.CopyPositionRotation(dronePosition, drone);
            DroneBehavior.instance.AllowAutoBehaviors(false);
        }
	}

    public void EnableBackPanelPuzzle(bool active) {
        // Deactivating the root also hides the button and the wings, which are loaded as its
        // children.
        backPanelPuzzle.SetActive(active);
    }


    void SetWingsOpen() {
        leftWing.transform.localEulerAngles = wingRotation * Vector3.forward;
        rightWing.transform.localEulerAngles = -wingRotation * Vector3.forward;
        button.renderer.material.color = Color.red;
    }
    #endregion
}
