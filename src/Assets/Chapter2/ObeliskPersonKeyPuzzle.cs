/*
 * Runs the obelisk's person-key panel, where a gem key is set into the panel and three sliders
 * then solve the puzzle. Dropping the gem lowers a set of bars. Two sliders move the upper-left
 * bar sets, and a third pushes a small frame forward. When that frame nears the end of its travel,
 * the main frame is pushed out and the frame colours and a scene light turn from red to green.
 * DoStart must run before LoadPuzzle, because loading uses the objects, sliders and start
 * positions found there. The gem's placement and each slider's state are kept through SavedGame.
 */
using UnityEngine;

public class ObeliskPersonKeyPuzzle : Puzzle {

    /// <summary>
    /// Doubles the gem item's default drop distance threshold, so the gem can be dropped from
    /// further away than the inventory default.
    /// </summary>
    private const float gemKeyDropDistanceThresholdMultiplier = 2.0f;

    /// <summary>
    /// The distances below are applied with Transform.Translate, which by default moves along the
    /// object's own local axes.
    /// </summary>
    private const float upperLeftHorizBarsRange = 0.24f;
    private const float upperLeftVertBarsRange = 0.28f;
    private const float upperRightSliderRange = 0.19f;
    private const float bottomLeftSliderRange = 0.22f;
    private const float upperLeftSliderRange = 0.095f;
    private const float miniFrameEjectRange = 0.01f;
    private const float mainFrameEjectDistance = 0.03f;

    private ObeliskManager obeliskManager;

    private GameObject gemKey;
    private GameObject gemKeyPuzzleLocation;
    private GameObject gemKeyOriginalParent;
    private InventoryItem gemKeyInventoryItem;
    private bool gemKeyInserted;

    private GameObject verticalBars1;

    private Animate verticalBars1Animation;

    private GameObject upperLeftHorizBars;
    private Vector3 upperLeftHorizBarsStart;
    private GameObject upperLeftVertBars;
    private Vector3 upperLeftVertBarsStart;

    private GameObject upperRightSliderHandle;
    private Slider upperRightSlider;
    private GameObject bottomLeftSliderHandle;
    private Slider bottomLeftSlider;
    private GameObject upperLeftSliderHandle;
    private Slider upperLeftSlider;

    private GameObject miniFrame;
    private Vector3 miniFrameStartPosition;
    private GameObject miniFrameLight;
    private GameObject mainFrame;

    /// <summary>
    /// Distance in front of the camera used when staging the gem inventory item.
    /// </summary>
    private Vector3 farStagingDistance = Vector3.forward * 0.1f;

    /// <summary>
    /// Total drop of the first vertical bars once the gem is in, shared by the animation and the
    /// instant restore on load.
    /// </summary>
    private Vector3 verticalBars1Translation = Vector3.down * 0.326f;

    public ObeliskPersonKeyPuzzle() {
    }

    public override void DoStart() {

        // The chapter is cast to Chapter_2, so this puzzle only works inside that chapter.
        obeliskManager = ((Chapter_2)chapter).obeliskManager;

        GameObject puzzlePanel = Utilities.LoadGameObject("PersonKeyPuzzle");
        obeliskManager.RegisterCubby(ObeliskManager.CubbyPuzzles.PersonKeyCubby, this, puzzlePanel);
        obeliskManager.RegisterPuzzle(ObeliskManager.Panel.PersonKeyPanel, this, puzzlePanel);

        // The gem's starting parent is stored so it can be restored on load and when the gem is
        // dropped.
        gemKey = Utilities.LoadGameObject("Panel5Key");
        Utilities.AddBoxCollider(gemKey);
        gemKeyPuzzleLocation = Utilities.LoadGameObject("Panel5Key_Hidden");
        gemKeyOriginalParent = gemKey.transform.parent.gameObject;
        // The camera view taken from the rover key puzzle and this puzzle's own default view are
        // passed to the inventory item, and InventoryItemStateChange receives its state changes.
        gemKeyInventoryItem = new InventoryItem(InventoryItemId.ObeliskPersonKeyGem, gemKey, Resources.Load<Texture2D>("InventoryIcons/Gem_BluePink"), farStagingDistance, ((Chapter_2)chapter).obeliskRoverKeyPuzzle.defaultCameraView, defaultCameraView, InventoryItemStateChange);
        gemKeyInventoryItem.dropNormal = Vector3.forward;
        gemKeyInventoryItem.CanPickUpCustom = CanPickUpKey;
        gemKeyInventoryItem.dropDistanceThreshold *= gemKeyDropDistanceThresholdMultiplier;
        InventoryManager.instance.Register(gemKeyInventoryItem);

        verticalBars1 = Utilities.LoadGameObject("VerticalBars_001");
        Utilities.AddBoxCollider(verticalBars1);

        // Must come after verticalBars1 is loaded, since the animation is built on that object.
        CreateAnimations();

        upperRightSliderHandle = Utilities.LoadGameObject("Slider_Horizontal");
        upperLeftHorizBars = Utilities.LoadGameObject("Horizontal_Bars");
        upperLeftHorizBarsStart = upperLeftHorizBars.transform.localPosition;
        Utilities.AddBoxCollider(upperLeftHorizBars);
        // Each slider's end point is its handle's scene position plus the range along one axis, so
        // fractionComplete 0 is the scene layout.
        Vector3 upperRightSliderHandleStart = upperRightSliderHandle.transform.localPosition;
        Vector3 upperRightSliderHandleEnd = upperRightSliderHandleStart + Vector3.right * upperRightSliderRange;
        upperRightSlider = new Slider(this, upperRightSliderHandle, Vector3.forward, upperRightSliderHandleStart, upperRightSliderHandleEnd);
        upperRightSlider.UpdateInform = SliderUpdated;

        bottomLeftSliderHandle = Utilities.LoadGameObject("Slider_Vert");
        upperLeftVertBars = Utilities.LoadGameObject("Vertical_Bars");
        upperLeftVertBarsStart = upperLeftVertBars.transform.localPosition;
        Utilities.AddBoxCollider(upperLeftVertBars);
        Vector3 bottomLeftSliderStart = bottomLeftSliderHandle.transform.localPosition;
        Vector3 bottomLeftSliderEnd = bottomLeftSliderStart + Vector3.down * bottomLeftSliderRange;
        bottomLeftSlider = new Slider(this, bottomLeftSliderHandle, Vector3.forward, bottomLeftSliderStart, bottomLeftSliderEnd);
        bottomLeftSlider.UpdateInform = SliderUpdated;

        // The upper-left handle's x is forced to -0.095 and its end is +0.095, so it travels 0.19
        // centred on x = 0, whatever its scene x was.
        upperLeftSliderHandle = Utilities.LoadGameObject("Slider_Frame");
        Vector3 upperLeftStart = upperLeftSliderHandle.transform.localPosition;
        upperLeftStart.x = -upperLeftSliderRange;
        upperLeftSliderHandle.transform.localPosition = upperLeftStart;
        Vector3 upperLeftEnd = upperLeftStart + Vector3.right * upperLeftSliderRange * 2f;
        upperLeftSlider = new Slider(this, upperLeftSliderHandle, Vector3.forward, upperLeftStart, upperLeftEnd);
        upperLeftSlider.UpdateInform = SliderUpdated;

        miniFrame = Utilities.LoadGameObject("MiniRoverCamFrame");
        miniFrameStartPosition = miniFrame.transform.localPosition;
        mainFrame = Utilities.LoadGameObject("RoverCamFrame");
        miniFrameLight = Utilities.LoadGameObject("LastSlider_Light");
    }

    public override void LoadPuzzle() {
        // The gem is put back under its original parent before the branches below decide where it
        // belongs.
        gemKey.transform.parent = gemKeyOriginalParent.transform;
        gemKeyInserted = SavedGame.Get(this, "gemKeyInserted", false);
        if (gemKeyInserted) {
            SetGemInserted();
        } else if (gemKeyInventoryItem.state != InventoryItem.State.Inventory) {
            gemKey.transform.parent = gemKeyPuzzleLocation.transform.parent;
            Utilities.CopyPositionRotation(gemKeyPuzzleLocation, gemKey);
        }

        // The hidden-location marker is only needed for its transform, so it is turned off.
        gemKeyPuzzleLocation.SetActive(false);

        upperRightSlider.Load();
        bottomLeftSlider.Load();
        upperLeftSlider.Load();

        // Runs after the sliders load so that the bars follow the restored slider fractions.
        SetUpperLeftBars();

        // A solved puzzle shows the frame pushed out in green; otherwise the red colours are set.
        if (solved) {
            EjectMainFrame();
        } else {
            SetLightRed();
        }
    }

    public override void SavePuzzle() {
        SavedGame.Set(this, "gemKeyInserted", gemKeyInserted);
        upperRightSlider.Save();
        bottomLeftSlider.Save();
        upperLeftSlider.Save();
    }

    public override void ResetPuzzle() {
        // Only the gem flag is cleared here. The solved state is not touched in this method.
        SavedGame.DeleteKey(this, "gemKeyInserted");
        upperRightSlider.Reset();
        bottomLeftSlider.Reset();
        upperLeftSlider.Reset();
    }

    /// <summary>
    /// Sliders are only polled for drags while this puzzle is active, but the bar animation
    /// advances every frame.
    /// </summary>
    public override void DoActiveUpdate() {
        upperRightSlider.ActiveUpdate();
        bottomLeftSlider.ActiveUpdate();
        upperLeftSlider.ActiveUpdate();
    }

    public override void DoUpdate() {
        verticalBars1Animation.Update();
    }

    void InventoryItemStateChange(InventoryItem inventoryItem) {
        // Dropped marks the gem as inserted and reparents it. The bar animation waits for the
        // Placed state that follows.
        if (inventoryItem.state == InventoryItem.State.Dropped) {
            gemKeyInserted = true;
            gemKey.transform.parent = gemKeyOriginalParent.transform;
        } else if (inventoryItem.state == InventoryItem.State.Placed) {
            verticalBars1Animation.Start();
        }
    }

    bool CanPickUpKey(InventoryItem inventoryItem) {
        // The gem can only be picked up once the rover key puzzle reports its rotating gem door
        // open.
        return ((Chapter_2)chapter).obeliskRoverKeyPuzzle.GetRotatingGemDoorOpen();
    }

    void CreateAnimations() {
        verticalBars1Animation = new Animate(verticalBars1, 2f);
            verticalBars1Animation.Translate(verticalBars1Translation);
    }

    /// <summary>
    /// The instant version of the bar animation, used on load so a saved insertion shows without
    /// replaying the motion.
    /// </summary>
    void SetGemInserted() {
        verticalBars1.transform.Translate(verticalBars1Translation);
    }

    /// <summary>
    /// Only drag updates move anything. Each branch first resets its object to the stored start,
    /// then offsets it by range times fraction, so the move does not build up over frames. For
    /// example, upperRightSlider at fraction 0.5 puts the horizontal bars 0.12 right of start.
    /// </summary>
    void SliderUpdated(Slider slider, Slider.State newState) {
        if (newState == Slider.State.Dragging) {
            if (slider == upperRightSlider) {
                upperLeftHorizBars.transform.localPosition = upperLeftHorizBarsStart;
                upperLeftHorizBars.transform.Translate(Vector3.right * upperLeftHorizBarsRange * slider.fractionComplete);
            } else if (slider == bottomLeftSlider) {
                upperLeftVertBars.transform.localPosition = upperLeftVertBarsStart;
                upperLeftVertBars.transform.Translate(Vector3.down * upperLeftVertBarsRange * slider.fractionComplete);
            } else if (slider == upperLeftSlider) {
                miniFrame.transform.localPosition = miniFrameStartPosition;
                miniFrame.transform.Translate(Vector3.forward * miniFrameEjectRange * slider.fractionComplete);
                // Passing 95% of the upper-left travel solves the puzzle once; the !solved check
                // stops the main frame being pushed out again on later drags.
                if (!solved && slider.fractionComplete > 0.95f) {
                    EjectMainFrame();
                    solved = true;
                }
            }
        }
    }

    void SetUpperLeftBars() {
        // These translate from the bars' current position without resetting to the start, so the
        // offset is added to wherever the bars are at load.
        upperLeftHorizBars.transform.Translate(Vector3.right * upperLeftHorizBarsRange * upperRightSlider.fractionComplete);
        upperLeftVertBars.transform.Translate(Vector3.down * upperLeftVertBarsRange * bottomLeftSlider.fractionComplete);
    }

    void EjectMainFrame() {
        // Moves the main frame 0.03 forward and switches everything to green, both when the puzzle
        // is solved live and when a solved save loads.
        mainFrame.transform.Translate(Vector3.forward * mainFrameEjectDistance);
        SetLightGreen();
    }

    void SetLightRed() {
        miniFrameLight.renderer.material.color = Color.red;
        miniFrame.renderer.material.color = Color.red;
        mainFrame.renderer.material.color = new Color(0.5f, 0.25f, 0.25f);
    }

    void SetLightGreen() {
        miniFrameLight.renderer.material.color = Color.green;
        miniFrame.renderer.material.color = Color.green;
        mainFrame.renderer.material.color = new Color(0.25f, 0.5f, 0.25f);

        // Also switches the chapter's last-slider scene light to green.
        aldaNor_LightingInterface_Ch2.ToggleLight_LastSlider(aldaNor_LightingInterface_Ch2.Chapter2LightState.GreenOn);
    }

    /// <summary>
    /// When this puzzle is the chapter's debug target and not solved, the gem is put in the
    /// inventory and the window shows this panel, so it can be played at once.
    /// </summary>
    public override void DebugSetSolved(bool _solved) {
        base.DebugSetSolved(_solved);
        if (!solved && chapter.debugPuzzle == this) {
            InventoryManager.instance.DebugAdd(gemKeyInventoryItem);
            obeliskManager.SetWindowPanel(ObeliskManager.Panel.PersonKeyPanel);
        }
    }


    public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) {
        // No view of this puzzle is reachable until the combination puzzle is done. Views other
        // than the default need the slider window to be on this panel.
        if (!((Chapter_2)chapter).obeliskCombinationPuzzle.Done()) {
            return false;
        } else if (cameraView != defaultCameraView) {
            return (obeliskManager.GetSliderWindowPanel() == ObeliskManager.Panel.PersonKeyPanel);
        } else {
            return true;
        }
    }

    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView) {
            // Window turning is locked while inside the puzzle and unlocked again in StartLeaving.
            obeliskManager.AllowWindowTurning(false);
        }
    }

    public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (newCameraView == defaultCameraView.parent) {
            obeliskManager.AllowWindowTurning(true);
            // Leaving to the parent view also sends the manager back to this puzzle's cubby.
            obeliskManager.MoveToCubby(ObeliskManager.CubbyPuzzles.PersonKeyCubby, 1, 1, null);
        }
    }
}
