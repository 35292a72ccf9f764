/*
 * An abstract base for a scene's chapter that runs the frame loop for the shared managers and for
 * the puzzles registered through AddPuzzle, and saves, loads and resets their state through
 * SavedGame. Awake creates the inventory, controller, journal and GUI screens. Start connects the
 * camera view manager, records the scene index and starts the fade and soundtrack. LoadChapter,
 * which Restart also uses, resets on a fresh save and then restores everything. Puzzle save keys
 * come, by reflection, from the name of the subclass field that holds each puzzle. Once every
 * puzzle is Done, the chapter fades out and either loads the next scene or shows the end screen.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class Chapter : MonoBehaviour {
	
	private int sceneIndex;
	private bool chapterLoaded;
	
	public CameraController4 cameraController = new CameraController4();
	
	protected List<Puzzle> puzzles = new List<Puzzle>();
	
	private ChapterGuiScreens chapterGuiScreens;
	public Puzzle debugPuzzle;
	
	protected bool paused;
	
	protected string saveAndLoadPrefix = string.Empty;
	
	public bool autostartSoundtrack = true;
	
	/// <summary>
	/// State for a custom spline camera track, set in FollowCustomCameraTrack and read each frame
	/// by CustomCameraTrackUpdate.
	/// </summary>
	private float customCameraStartTime;
	private float customCameraPeriod;
	private int customCameraTrackIndex;
	private zB_ChapterCameraTransitions cameraSplines;
	private GameObject destinationCameraTarget;
	
	public delegate void SplineMovementDoneDelegate();
	private SplineMovementDoneDelegate SplineMovementDone;

    private DebugButtons debugButtons;

    protected QualityHelper qualityHelper = new QualityHelper();

    public Fade fadeIn;
    public Fade fadeOut;
		
	private void Awake()
	{
		InventoryManager.instance = new InventoryManager(this);
		InventoryManager.instance.Awake();
		Controller.Awake();
		Journal.Awake();
		if(!Constants.enableScreenCaptureScript)
		{
			ScreenCapture screenCaptureScript = Camera.main.GetComponent<ScreenCapture>();
			if(screenCaptureScript != null)
			{
				screenCaptureScript.enabled = false;
			}
		}
		if(!Constants.showFramesPerSecond)
		{
			zK_FrameRate frameRateScript = Camera.main.GetComponent<zK_FrameRate>();
			if(frameRateScript != null)
			{
				frameRateScript.enabled = false;
			}
		}
		chapterGuiScreens = new ChapterGuiScreens(this);
	}
	
	public virtual void Start()
	{
		SetPaused(false);
		
		// Input is reset before the camera view manager starts, so no stale click or pinch reaches
		// it.
		IM.Reset();
		CameraViewManager.instance.DoStart(cameraController, this);
		cameraSplines = GetComponent<zB_ChapterCameraTransitions>();
        if (Constants.showDebugButtons)
        {
            debugButtons = new DebugButtons();
        }

		// Must run before any GetSaveAndLoadPrefix call, which reads objectInfo.
		LoadObjectInfo();
		
		// find scene index
		for(int i = 0; i < Constants.SceneNames.Length; i++)
		{
			if(Constants.SceneNames[i] == Application.loadedLevelName)
			{
				sceneIndex = i;
				break;
			}
		}
		SavedGame.Set("LastLoadedLevel", sceneIndex);
		
		fadeIn  = new Fade(Color.black, Constants.FadeDuration, Constants.FadeWait, FadeType.FadeIn);
		fadeOut = new Fade(Color.black, Constants.FadeDuration, Constants.FadeWait, FadeType.FadeOut);
		
		// transition
		if(!SavedGame.Get("DisableFade", false))
		{
			fadeIn.Start();
		}
		else
		{
			fadeIn.fadeFractionDone = 1;
			SavedGame.Set("DisableFade", false);
		}
		
        if (autostartSoundtrack)
        {
            AudioManager.instance.PlaySoundtrack(true, 0.5f, 0f);
        }
	}
	
	/// <summary>
	/// Registration order sets a puzzle's index, and that index forms the save prefix when no field
	/// holds the puzzle.
	/// </summary>
	protected void AddPuzzle(Puzzle puzzle)
	{
		puzzles.Add(puzzle);
		puzzle.chapter = this;
		puzzle.DoStart();
	}
	
	public void OnApplicationPause()
	{
		// Nothing is saved before LoadChapter has run, so a pause cannot overwrite stored progress
		// with state that was never loaded.
		if(chapterLoaded)
		{
			SaveChapter();
		}
	}
	
	public void OnApplicationQuit()
	{
        if (Constants.showDebugButtons && debugButtons != null)
        {
            debugButtons.Destroy();
        }
		SaveChapter();
	}
	
	public void Restart()
	{
		debugPuzzle = null;
		LoadChapter();
	}
	
	protected virtual void LoadChapter()
	{
		chapterLoaded = true;
		// The flag defaults to true, so a save without it is reset once and then marked as
		// started.
		if(SavedGame.Get("ResetChapter", true))
		{
			ResetChapter();
			SavedGame.Set("ResetChapter", false);
		}
		
		CameraViewManager.instance.Load();
		InventoryManager.instance.Load();
		Journal.Load();
		DroneBehavior.instance.Load();
		
		// Every puzzle's base state is loaded before the debug puzzle jumps ahead, and the other
		// puzzles load their own state after that jump.
		for(int i = 0; i < puzzles.Count; i++)
		{
			puzzles[i].BaseLoadPuzzle(GetSaveAndLoadPrefix(i));
		}
		// check whether debug puzzle was set before restart
		if(SavedGame.HasKey("DebugPuzzle"))
		{
			string puzzleName = SavedGame.Get("DebugPuzzle", string.Empty);
			debugPuzzle = GetPuzzleByName(puzzleName);
			SavedGame.DeleteKey("DebugPuzzle");
			
			if(debugPuzzle == null)
			{
				Debug.Log("ERROR: couldn't find debug puzzle '" + puzzleName + "'");
			}
		}
        if (debugPuzzle != null)
        {
            debugPuzzle.JumpTo(false);
        }
		for(int i = 0; i < puzzles.Count; i++)
		{
			if(puzzles[i] != debugPuzzle)
			{
				puzzles[i].LoadPuzzle();
			}
		}
		qualityHelper.Load(GetType().ToString());
	}
	
	protected virtual void ResetChapter()
	{
		CameraViewManager.instance.Reset();
		Journal.Reset();
		for(int i = 0; i < puzzles.Count; i++)
		{
			puzzles[i].BaseResetPuzzle(GetSaveAndLoadPrefix(i));
			puzzles[i].ResetPuzzle();
		}
		InventoryManager.instance.Reset();
		
		Controller.Reset();
		Journal.Reset();
		
		DroneBehavior.instance.Reset();
		qualityHelper.Reset(GetType().ToString());
	}
		
	/// <summary>
	/// SaveChapter only sets values, and this method also writes them out with SavedGame.Save.
	/// </summary>
	public void SaveGameState()
	{
		SaveChapter();
		SavedGame.Save();
	}
	
	protected virtual void SaveChapter()
	{
		CameraViewManager.instance.Save();
		Journal.Save();
		DroneBehavior.instance.Save();
		InventoryManager.instance.Save();
		qualityHelper.Save(GetType().ToString());
		for(int i = 0; i < puzzles.Count; i++)
		{
			puzzles[i].BaseSavePuzzle(GetSaveAndLoadPrefix(i));
			puzzles[i].SavePuzzle();
		}
	}

	public virtual void Update()
	{
		TimeHelper.Update();
		IM.Update();
		chapterGuiScreens.Update();
		AudioManager.instance.DoUpdate();
		// Time, input, GUI screens and audio keep running while paused, and the rest of the frame
		// is skipped.
		if(paused)
		{
			return;
		}
		
		qualityHelper.Update();
		InventoryManager.instance.Update();
		Controller.Update();
		Journal.Update();
		
		CameraViewManager.instance.DoUpdate();
		if(DroneBehavior.instance != null)
		{
			DroneBehavior.instance.DoUpdate();
		}
		
		// check whether all puzzles are done
		bool allPuzzlesDone = puzzles.Count > 0;
		for(int i = 0; i < puzzles.Count; i++)
		{
			if(!puzzles[i].Done())
			{
				allPuzzlesDone = false;
				break;
			}
		}
		if(allPuzzlesDone)
		{
			// This is called every frame once all puzzles are done, but GoToNextChapter starts the
			// fade only when fadeOut reports done.
			GoToNextChapter();
		}
	}
	
	public virtual void PostUpdate()
	{
		if(paused)
		{
			return;
		}
		
		foreach(Puzzle currentPuzzle in puzzles)
		{
			// Each puzzle updates and tells later puzzles it was solved before the camera
			// controller runs its update.
			currentPuzzle.DoUpdate();
			currentPuzzle.InformLaterPuzzlesOfSolving();
		}
		
		cameraController.Update();
	}
	
	public virtual void FixedUpdate()
	{
		if(paused)
		{
			return;
		}
		
		CameraViewManager.instance.DoFixedUpdate();
	}
	
	public virtual void OnGUI()
	{
		InventoryManager.instance.OnGUI_Border();
		Controller.OnGUI();
		InventoryManager.instance.OnGUI_Items();
		Journal.OnGUI();

		CameraViewManager.instance.DoOnGUI();
		if(DroneBehavior.instance != null)
		{
			DroneBehavior.instance.DoOnGUI();
		}

		fadeIn.OnGUI();
		fadeOut.OnGUI();
		
		if(Constants.showDebugButtons)
		{
			debugButtons.OnGUI();
		}
		
		chapterGuiScreens.OnGUI();

        if (fadeIn.done && fadeOut.done)
        {
        }
        else if (!fadeOut.done)
        {
            // Lowers the soundtrack as the fade-out goes on. With volume 0.8 and a quarter of the
            // fade done, it becomes 0.6.
            AudioManager.instance.SetTempVolume(AudioManager.instance.soundtrackVolume * (1 - fadeOut.fadeFractionDone));
        }
		
		foreach(Puzzle currentPuzzle in puzzles)
		{
			currentPuzzle.DoOnGUI();
		}
		
		GUIDebug.DoFrame_OnGUI();
	}
	
	private FieldInfo[] objectInfo;
	protected void LoadObjectInfo()
	{
		// Public and non-public instance fields of the runtime chapter type are read once and used
		// to name puzzles.
		objectInfo = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
	}
	
	/// <summary>
	/// Finds the field that holds the same puzzle object, stores its name as the puzzle's label and
	/// builds the prefix from it. For example, a field gatePuzzle on a chapter class Chapter1 gives
	/// "Chapter1_gatePuzzle_". If no field matches, the list index is used instead, so changing the
	/// AddPuzzle order changes the keys.
	/// </summary>
	protected string GetSaveAndLoadPrefix(int objectIndex)
	{
		for(int j = 0; j < objectInfo.Length; j++)
		{
			if(puzzles[objectIndex] == objectInfo[j].GetValue(this))
			{
				puzzles[objectIndex].label = objectInfo[j].Name;
				return GetType() + "_" + objectInfo[j].Name + "_";
			}
		}
		Debug.Log("ERROR: couldn't find puzzle name");
		return GetType() + "_" + objectIndex  + "_";
	}
	
	/// <summary>
	/// Labels are set only by GetSaveAndLoadPrefix, so this finds a puzzle only after its prefix
	/// has been computed.
	/// </summary>
	private Puzzle GetPuzzleByName(string name)
	{
		for(int i = 0; i < puzzles.Count; i++)
		{
			if(puzzles[i].label == name)
			{
				return puzzles[i];
			}
		}
		return null;
	}
	
	private void GoToMenu(Fade fade)
	{
		Application.LoadLevel("zB_Menu");
	}
	
	public void GoToNextChapter()
	{
		if(fadeOut.done)
		{
        	fadeOut.FadeDone = new Fade.FadeDoneDelegate(GoToNextChapter);
			fadeOut.Start();
		}
	}
	
	private void GoToNextChapter(Fade fade)
	{
		// chapter
		if(sceneIndex < 1)
		{
			SavedGame.Set("ResetChapter", true);
			SavedGame.Set("LastLoadedLevel", sceneIndex + 1);
			Application.LoadLevel("Chapter Transition");
		}
		// end-game
		else
		{
			SavedGame.DeleteKey("LastLoadedLevel");
			chapterGuiScreens.TransitionTo(ChapterGuiScreens.ScreenId.ToBeContinued);
		}
	}
	
	public void FollowCustomCameraTrack(
		int _customCameraTrackIndex,
		float _customCameraPeriod,
		GameObject _destinationCameraTarget)
	{
		FollowCustomCameraTrack(_customCameraTrackIndex, _customCameraPeriod, _destinationCameraTarget, null);
	}
	
	public void FollowCustomCameraTrack(
		int _customCameraTrackIndex,
		float _customCameraPeriod,
		GameObject _destinationCameraTarget,
		SplineMovementDoneDelegate _SplineMovementDone)
	{
		
		if(cameraSplines == null)
		{
			Debug.Log("ERROR: no camera transitions added to this chapter");
			return;
		}
		
		// Input stays off until the track reaches its end.
		IM.AllowInput = false;
		
		customCameraTrackIndex = _customCameraTrackIndex;
		customCameraPeriod = _customCameraPeriod;
		customCameraStartTime = TimeHelper.time;
		destinationCameraTarget = _destinationCameraTarget;
		SplineMovementDone = _SplineMovementDone;
		
		// The destination's default framing supplies the end position and rotation of the spline.
		cameraController.InitToDefault(destinationCameraTarget);
		cameraController.CustomPath(new CameraMotionCustomUpdateDelegate(CustomCameraTrackUpdate));
		cameraSplines.SetActiveSpline(customCameraTrackIndex, cameraController.DesiredPosition, cameraController.DesiredRotation);
	}
	
	private void CustomCameraTrackUpdate()
	{
		// With a period of 2 and 1 second elapsed, the fraction is 0.5 and is eased before
		// sampling. Clamping holds the spline sample within 0 to 1 when the frame overshoots.
		float fractionDone = (TimeHelper.time - customCameraStartTime) / customCameraPeriod;
		cameraSplines.GetCameraTransform(Functions.EaseInOut(Mathf.Clamp01(fractionDone)));
		
		if(fractionDone >= 1)
		{
			IM.AllowInput = true;
			cameraController.SnapTo(destinationCameraTarget);
			
			if(SplineMovementDone != null)
			{
				SplineMovementDone();
			}
				
		}
	}
	
	/// <summary>
	/// The base class allows every zoom and leaves the ref values unchanged, and subclasses
	/// override it to veto or adjust a zoom.
	/// </summary>
	public virtual bool CheckZoomInAllowed(CameraView oldCameraView, CameraView newCameraView, ref CameraMovementTypes cameraMovementType, ref float theta, ref float phi, ref bool usingCustomClipPlanes)
	{
		return true;
	}
	
	public virtual bool CheckZoomOutAllowed(CameraView oldCameraView)
	{
		return true;
	}
	
	/// <summary>
	/// Pausing also pauses time, audio and every registered puzzle, and Update, PostUpdate and
	/// FixedUpdate then skip their paused parts.
	/// </summary>
	public void SetPaused(bool pause)
	{
		paused = pause;
		TimeHelper.Pause(pause);
		AudioManager.instance.Pause(pause);
		foreach(Puzzle currentPuzzle in puzzles)
		{
			currentPuzzle.Pause(pause);
		}
	}
}
