/*
 * Holds game-wide settings as a static partial class: debug switches, scene names and save-key
 * strings, inventory and layer limits, audio names, and screen metrics worked out from the current
 * resolution against a 2048x1536 baseline and a 2560x1600 Android baseline. The Scenes enum names
 * indexes into SceneNames. The transition scene, for example, maps a saved level index to a scene
 * name through SceneNames.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// Constants shared by all games
// For example, constants that tell us where to save the custom cursor images and vice versa
// Do not include constants which depend on GameCode! 
public static partial class Constants
{
    // Android
    public static bool isDebugBuild = false;       // Show in console
 
    // Debugging
    public static bool showDebugButtons = false;
    public static bool showFramesPerSecond = false;
    public static bool showPiecewiseButtons = false;
    public static bool enableScreenCaptureScript = false;

    // App Store specific constants
    public const int AppId = 0;
    public const string FullyQualifiedPackageName = "com.example.PuzzleHouse";

    // Fades
    public const float FadeDuration = 0.5f;
    public const float FadeWait = 0.5f;

    // Scene
    public static string[] SceneNames = { "Chapter 1", "Chapter 2", "Chapter 3", "Chapter 4", "Chapter 5", "zB_Menu" };
    public const string MenuName = "zB_Menu";
    
    public const string ResetChapterKey = "ResetChapter";
    public const string DisableFadeKey = "DisableFade";
    public const string DebugPuzzleKey = "DebugPuzzle";

    public const string TransitionChapterName = "Chapter Transition";

    public const string CurrentCameraTargetKey = "CurrentCameraTarget";
    public const string CurrentCameraTargetThetaKey = "CurrentCameraTargetTheta";
    public const string CurrentCameraTargetPhiKey = "CurrentCameraTargetPhi";
    public const string CameraViewManagerRoverEnabled = "CameraViewManagerRoverEnabled";

    public const string LastLoadedLevelKey = "LastLoadedLevel";

    // Inventory
    public const int MaxNumberInventoryItems = 5;
    public const string InventoryGameObjectKey = "InventoryGameObject";
    public const string ControllerInInventoryKey = "ControllerInInventory";
    public const string JournalInInventoryKey = "JournalInInventory";

    public const int NumChapters = 2;

    public const int DraggedObjectLayer = 28;

    // Math
    public const float e = 2.71828182845904523536f;

    public static string[] axes = { "X", "Y", "Z" };

    // Screen
    public const float PixelBaselineWidth = 2048f;
    public const float PixelBaselineHeight = 1536f;
    /// <summary>
    /// Screen.width and Screen.height are read once, when the class is first initialized. These
    /// values stay fixed for the run even if the resolution changes later, and screenHypot is the
    /// screen's diagonal in pixels.
    /// </summary>
    public static Vector2 screenSize = new Vector2(Screen.width, Screen.height);
    public static Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
    public static float screenHypot = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
    /// <summary>
    /// This is a scale factor, not a width-to-height ratio: the smaller of the two ratios to the
    /// baseline. At 1920x1080 it gives min(0.9375, 0.703) = 0.703, so the whole baseline fits on
    /// screen.
    /// </summary>
    public static float aspectRatio = Mathf.Min(Screen.width / PixelBaselineWidth, Screen.height / PixelBaselineHeight);
    public static Vector2 baselineScreenSize = new Vector2(Constants.PixelBaselineWidth, Constants.PixelBaselineHeight);
    public static Rect baselineScreenRect = new Rect(0, 0, Constants.PixelBaselineWidth, Constants.PixelBaselineHeight);

    // Audio
    public const string AudioLevelName = "Audio";
    public const string Soundtrack = "Soundtrack";
    public const string SoundEffects = "Sound Effects";
    public const string SoundtrackVolume = "Soundtrack Volume";
    public const string SoundEffectsVolume = "Sound Effects Volume";

    public const float MaxRaycastDistance = 20f;

    // Android Scale-to-Cover
    public const float AndroidBaselineWidth = 2560;
    public const float AndroidBaselineHeight = 1600;
    /// <summary>
    /// Takes the larger ratio instead, so the scaled baseline covers the screen. At 1920x1080 it
    /// gives max(0.75, 0.675) = 0.75, and 2560x1600 becomes 1920x1200.
    /// </summary>
    public static float scaleToCoverAspectRatio = Mathf.Max(Screen.width / AndroidBaselineWidth, Screen.height / AndroidBaselineHeight);
    public static Rect defaultAndroidScreenRect = new Rect(0, 0, AndroidBaselineWidth, AndroidBaselineHeight);
}

// Indexes Constants.SceneNames
public enum Scenes
{
    /// <summary>
    /// None is not a valid SceneNames index.
    /// </summary>
    None = -1,
    Chapter1 = 0,
    Chapter2,
    Chapter3,
    Chapter4,
    Chapter5
}
