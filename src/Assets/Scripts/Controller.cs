using UnityEngine;

// The in-game laptop controller

public static class Controller
{
    // Take the height of the image to be 1536 and the width to be 2048
    static Rect effectiveImageRectUnscaled = new Rect(28, 168, 972, 685);

    // Allot a margin
    static float margin = 0.1f;


    public delegate void StateChangedDelegate(ControllerState newState);
    public enum ControllerState
    {
        Closed = 0,
        Opening = 1,
        Open = 2,
        Closing = 3,
    }

    public static Camera roverCam { get; private set; }
    public static ControllerState controllerState { get; private set; }
    /// <summary>
    /// Also true while Opening or Closing, not only when fully Open.
    /// </summary>
    public static bool Open { get { return controllerState != ControllerState.Closed; } }

    public static StateChangedDelegate StateChangedCallback = null;

    static Texture2D controllerTexture;
    static Rect controllerRegion;

    public static Texture2D icon = null;
    public static Texture2D iconSmall = null;

    public static Rect effectiveImageRect;

    // Camera region rectangle with respect to effective image rectangle
    static Rect camRegionLocal;
    public static Rect effectiveCameraRegion;

    // These are the effective dimensions in Unity
    // We transform from a 2048 x 1536 image to a WxH Unity screen
    static Rect camRegionRaw = new Rect(81, 223, 830, 575);

    /// <summary>
    /// Only the position of this rect is ever set, so its size stays zero. At fraction 0 the
    /// controller shrinks to the centre of the inventory slot.
    /// </summary>
    static Rect inventoryRect;
    static Rect openRect;

    // Helps us show/hide
    static float showHideStartTime = 0.0f;
    const float showHidePeriod = 0.5f;

    // X to close
    static Texture2D closeIconTexture;
    static Icon closeIcon;
    static Rect closeIconRectUnscaled = new Rect(934, 487, 48, 48);
    static Rect closeIconRect;

    // Our zoom target: so we can make it follow target (if required)
    static bool zoomTargetLocked = false;
    static GameObject zoomTarget;

    // Called when the game and all objects are initialized.
    public static void Awake()
    {
        controllerState = ControllerState.Closed;

        // Get camera
        for (int i = 0; i < Camera.allCamerasCount; i++)
        {
            // The first camera with depth 0 is taken as the rover camera, and it copies the main
            // camera's far clip.
            if (Camera.allCameras[i].depth == 0)
            {
                roverCam = Camera.allCameras[i];
                roverCam.farClipPlane = Camera.main.farClipPlane;
                break;
            }
        }

        // Without a depth-0 camera nothing else gets set up; Update and OnGUI then return early.
        if (roverCam == null)
        {
            Debug.Log("ERROR: Didn't find RoverCam!");
            return;
        }

        // Get velverio texture
        controllerTexture = Resources.Load<Texture2D>("From Evralia/VelveRio/VelveRio_wLines");
        icon = Resources.Load<Texture2D>("InventoryIcons/Controller");
        iconSmall = Resources.Load<Texture2D>("InventoryIcons/Controller_small");

        // Figure out the right size
        effectiveImageRect = new Rect(effectiveImageRectUnscaled);
        // Used as one scale factor from image pixels to screen pixels. The area to fit is the
        // screen minus margin on each side; for example, 1920x1080 with margin 0.1 leaves
        // 1536x864.
        float aspectRatio = Utilities.GetAspectRatio(effectiveImageRect.width, effectiveImageRect.height,
            Screen.width - Screen.width * margin * 2, Screen.height - Screen.height * margin * 2);

        effectiveImageRect.position = effectiveImageRect.position * aspectRatio;
        effectiveImageRect.size = effectiveImageRect.size * aspectRatio;

        camRegionLocal.position = camRegionRaw.position * aspectRatio;
        camRegionLocal.size = camRegionRaw.size * aspectRatio;

        // The offset moves the whole texture so that the effective image rect, not the texture,
        // ends up centred. The effective rect's own scaled position inside the texture is
        // subtracted.
        float xOffset = Screen.width / 2.0f - effectiveImageRect.width / 2 - effectiveImageRect.position.x;
        float yOffset = Screen.height / 2.0f - effectiveImageRect.height / 2.0f - effectiveImageRect.position.y;

        // Reset effective rect taking the offset into account
        effectiveImageRect.position = new Vector2(Screen.width / 2.0f - effectiveImageRect.width / 2, Screen.height / 2.0f - effectiveImageRect.height / 2.0f);

        // Compute Open rect
        openRect = new Rect(xOffset, yOffset, controllerTexture.width * aspectRatio, controllerTexture.height * aspectRatio);

        // Inventory slot rect
        inventoryRect.position = InventoryManager.instance.controllerSlot.position + InventoryManager.instance.controllerSlot.size / 2.0f;

        // Close icon handling
        closeIconRect = new Rect(closeIconRectUnscaled);
        closeIconRect.size *= aspectRatio;
        closeIconRect.position *= aspectRatio;

        closeIconTexture = Resources.Load<Texture2D>("From Evralia/Icons/X/x, red");
        closeIcon = new Icon(closeIconTexture, closeIconRect.size.x, closeIconRect.size.y, 0, 0);

        // Initially closed
        SetControllerPosition(0.0f);
    }

    // Show the controller
    public static void ShowController()
    {
        // Showing only starts from Closed, so calls made during an animation are ignored.
        if (controllerState != ControllerState.Closed)
            return;

        SetState(ControllerState.Opening);
        showHideStartTime = TimeHelper.time;
        roverCam.enabled = true;
        InventoryManager.instance.OpenController();
    }

    // Hide the controller
    public static void HideController()
    {
        // Hiding only starts from Open, so a close while still opening is ignored.
        if (controllerState != ControllerState.Open)
            return;

        SetState(ControllerState.Closing);
        showHideStartTime = TimeHelper.time;
    }

    static void UpdateController()
    {
        if (controllerState == ControllerState.Opening)
        {
            // Opening logic
            float fraction = (TimeHelper.time - showHideStartTime) / showHidePeriod;
            SetControllerPosition(Functions.EaseInOut(fraction));

            // Check if opening completed
            if (fraction >= 1.0f)
                SetState(ControllerState.Open);
            else
                return;
        }
        else if (controllerState == ControllerState.Closing)
        {
            // Closing logic
            float fraction = (TimeHelper.time - showHideStartTime) / showHidePeriod;
            // Running 1 - fraction plays the same easing backwards, from open to closed.
            SetControllerPosition(Functions.EaseInOut(1 - fraction));

            // Check if opening closing
            if (fraction >= 1.0f)
            {
                SetState(ControllerState.Closed);
                // The camera is disabled only after closing ends, so it keeps rendering during the
                // animation.
                roverCam.enabled = false;
                InventoryManager.instance.CloseController();
            }
            else
                return;
        }
    }

    // Set controller position
    // Point at which we interpolate between open and closed position
    static void SetControllerPosition(float fraction)
    {
        controllerRegion.position = Vector2.Lerp(inventoryRect.position, openRect.position, fraction);
        controllerRegion.size = Vector2.Lerp(inventoryRect.size, openRect.size, fraction);

        // Set up camera region
        effectiveCameraRegion.position = controllerRegion.position + camRegionLocal.position * fraction;
        effectiveCameraRegion.size = camRegionLocal.size * fraction;

        // Unity's camera pixelRect has its origin at the bottom left, while GUI rects start at the
        // top left. So y is Screen.height minus the region's bottom edge (top + height). The 1.01
        // factor makes the viewport 1% larger than the scaled region.
        roverCam.pixelRect = new Rect(controllerRegion.position.x + camRegionLocal.position.x * fraction,
            Screen.height - (controllerRegion.position.y + (camRegionLocal.position.y + camRegionLocal.size.y) * fraction),
             camRegionLocal.size.x * fraction * 1.01f, camRegionLocal.size.y * fraction * 1.01f);

        closeIcon.SetPosition(controllerRegion.position + closeIconRect.position * fraction);
        closeIcon.SetSizeScalar(fraction);
    }

    public static void Reset()
    {
        SetControllerPosition(0.0f);
        SetState(ControllerState.Closed);
        zoomTargetLocked = false;
    }

    // Called by the update method of the behaviour script each player.
    public static void Update()
    {
        if (roverCam == null)
            return;

        UpdateController();

        // Lock the camera
        if (zoomTargetLocked)
            roverCam.transform.LookAt(zoomTarget.transform.position, roverCam.transform.parent.up);

        // HideController does nothing unless the state is Open.
        if (closeIcon.Update())
            HideController();
    }

    // Called by the OnGUI of the behaviour script on each player
    public static void OnGUI()
    {
        if (roverCam == null)
            return;

        if (controllerState == ControllerState.Closed)
            return;

        GUI.DrawTexture(controllerRegion, controllerTexture, ScaleMode.ScaleToFit);

        closeIcon.OnGUI();
    }

    // Zoom in the camera to the given object
    // Second one is whether to lock the object's position so that the camera is always pointed at it
    public static void ZoomCamera(GameObject _zoomTarget, bool _zoomTargetLocked)
    {
        zoomTargetLocked = _zoomTargetLocked;
        zoomTarget = _zoomTarget;

        roverCam.transform.LookAt(zoomTarget.transform.position);

        roverCam.fieldOfView = 10;
    }

    public static void UnZoomCamera()
    {
        zoomTargetLocked = false;
        // The identity local rotation points the camera the same way as its parent.
        roverCam.transform.localRotation = Quaternion.identity;
        roverCam.fieldOfView = 60;
    }

    public static Camera GetPrimaryCamera()
    {
        // During both animations the rover camera counts as primary, because Open is true then.
        return Open ? roverCam : Camera.main;
    }

    static void SetState(ControllerState newControllerState)
    {
        controllerState = newControllerState;

        // This fires on every state change, including the one made by Reset.
        if (StateChangedCallback != null)
            StateChangedCallback(controllerState);
    }
}
