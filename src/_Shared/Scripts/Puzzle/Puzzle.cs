/*
 * Abstract base for puzzle components: it stores a solved flag in SavedGame under a key prefix,
 * offers empty virtual hooks for per-frame, GUI, camera and save/load behaviour, and links puzzles
 * into earlier and later chains. The prefixed Base*Puzzle methods record the prefix that the
 * parameterless overloads and DebugSetSolved reuse, so one of them must run first. When a puzzle
 * is done, InformLaterPuzzlesOfSolving saves the chapter and tells each later puzzle once. Debug
 * jumps walk the chains to force states.
 */
using UnityEngine;

// Classes deriving from puzzle must should not also be loaded with the Load script - they will
// both run (in a weird order) and break things.

public abstract class Puzzle : MonoBehaviour {
	public CameraView defaultCameraView;
	public Puzzle[] earlierPuzzles;
	public Puzzle[] laterPuzzles;
	/// <summary>
	/// Protected so subclasses set it when solved; persisted by BaseSavePuzzle under prefix +
	/// "solved".
	/// </summary>
	protected bool solved = false;
	private string saveAndLoadPrefix = string.Empty;

    /// <summary>
    /// Gates InformLaterPuzzlesOfSolving so later puzzles are told at most once per arming; only
    /// BaseLoadPuzzle finding the puzzle unsolved rearms it.
    /// </summary>
    private bool informLaterPuzzlesOfSolving = true;

    public string label {get; set; }
	public Chapter chapter {get; set; }

	public string SaveAndLoadPrefix {
		get { return saveAndLoadPrefix; }
	}

	public virtual void LoadPuzzle() { }
	public void BaseLoadPuzzle() { BaseLoadPuzzle(saveAndLoadPrefix); }
	/// <summary>
	/// Reads the saved flag, defaulting to false when no key exists, and remembers the prefix for
	/// later calls.
	/// </summary>
	public void BaseLoadPuzzle(string _saveAndLoadPrefix) {
		saveAndLoadPrefix = _saveAndLoadPrefix;
		solved = SavedGame.Get(saveAndLoadPrefix + "solved", false);

        // if a puzzle is already solved, don't tell later ones it was solved.
        informLaterPuzzlesOfSolving = !solved;
	}
	public virtual void ResetPuzzle() { }
	public void BaseResetPuzzle() { BaseResetPuzzle(saveAndLoadPrefix); }
	public void BaseResetPuzzle(string _saveAndLoadPrefix) {
		saveAndLoadPrefix = _saveAndLoadPrefix;
		// Writes false to storage but leaves informLaterPuzzlesOfSolving as it was.
		SavedGame.Set(saveAndLoadPrefix + "solved", false);
		solved = false;

	}
	public virtual void SavePuzzle() { }
	public void BaseSavePuzzle() { BaseSavePuzzle(saveAndLoadPrefix); }
	public void BaseSavePuzzle(string _saveAndLoadPrefix) {
		saveAndLoadPrefix = _saveAndLoadPrefix;
		SavedGame.Set(saveAndLoadPrefix + "solved", solved);
	}

	public bool Solved() {
		return solved;
	}
	// Lets debug commands set solved, allowing puzzles to then do other behaviours to the right state
    public virtual void DebugSetSolved(bool _solved) {
		solved = _solved;
		// Saves the new flag under the stored prefix; for true nothing else runs, so subclass
		// state is not rebuilt.
		BaseSavePuzzle();
		if (!solved) {
			// Unsolving clears storage and lets the subclass reset its own state. It then reloads,
			// so solved is read back as false and notification is rearmed.
			BaseResetPuzzle();
			ResetPuzzle();
			BaseLoadPuzzle();
			LoadPuzzle();
		}
    }

	/// <summary>
	/// Subclasses can override this to add conditions; InformLaterPuzzlesOfSolving checks this
	/// rather than solved.
	/// </summary>
	public virtual bool Done() { return solved; }
	public virtual void DoStart() { }
	public virtual void DoActiveUpdate() { }
	public virtual void DoUpdate() { }
	public virtual void DoActiveFixedUpdate() { }
	public virtual void DoActiveOnGUI() { }
	public virtual void DoOnGUI() { }

	public void MakeObjectGlow(GameObject gameObject) {
		
	}

	public void Entering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType, ZoomPhase zoomPhase) {
		// The Start phase goes to the Start hook; any other phase goes to the End hook.
		if (zoomPhase == ZoomPhase.Start) StartEntering(oldCameraView, newCameraView, zoomType);
		else EndEntering(oldCameraView, newCameraView, zoomType);
	}
	public void Leaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType, ZoomPhase zoomPhase) {
		if (zoomPhase == ZoomPhase.Start) StartLeaving(oldCameraView, newCameraView, zoomType);
		else EndLeaving(oldCameraView, newCameraView, zoomType);
	}
	public virtual void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) { }
	public virtual void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) { }
	public virtual void EndLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) { }
	public virtual void EndEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) { }

    public void JumpTo(bool _solved) {
        Debug.Log("Jumping to mark puzzle " + this + " as solved=" + _solved + ". Default camera view: " + defaultCameraView);
        // Order: move the camera, force earlier puzzles solved and later ones unsolved, then set
        // this one.
        CameraViewManager.instance.SetCurrentCameraView(defaultCameraView);
        SetEarlierPuzzlesSolved();
        SetLaterPuzzlesUnsolved();
        DebugSetSolved(_solved);
    }

    public void SetEarlierPuzzlesSolved() {
    	// Stops this puzzle from notifying later puzzles; each earlier puzzle is solved and then
    	// recurses into its own earlier list, so the whole chain back is marked.
    	informLaterPuzzlesOfSolving = false;
        for (int i = 0; i < earlierPuzzles.Length; i++) {
            Debug.Log("Setting earlier puzzle of " + this + ", " + earlierPuzzles[i] + ", to solved");
            earlierPuzzles[i].DebugSetSolved(true);
            earlierPuzzles[i].SetEarlierPuzzlesSolved();
        }
    }
    public void SetLaterPuzzlesUnsolved() {
        for (int i = 0; i < laterPuzzles.Length; i++) {
            Debug.Log("Setting later puzzle of " + this + ", " + laterPuzzles[i] + ", to unsolved");
            // Recurses forward so every puzzle reachable through laterPuzzles is reset.
            laterPuzzles[i].DebugSetSolved(false);
            laterPuzzles[i].SetLaterPuzzlesUnsolved();
        }
    }


    public virtual bool CameraViewChangeAllowed() { return true; }
	public virtual bool GetCameraViewTriggered(CameraView newCameraView, GameObject selectedGameObject) { return false; }
	public virtual bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject) { return true; }

    // exists to make debugging easier with sendmessage
	public void NoOp() { }

    protected virtual void EarlierPuzzleSolved(Puzzle earlierPuzzle) { }

	public void InformLaterPuzzlesOfSolving() {
        if (informLaterPuzzlesOfSolving && Done()) {
            // Saves the chapter before notifying; the flag is cleared before the loop, so calls
            // made from EarlierPuzzleSolved cannot notify twice.
            chapter.SaveGameState();
            informLaterPuzzlesOfSolving = false;
            for (int i = 0; i < laterPuzzles.Length; i++) {
                if (Constants.isDebugBuild) Debug.Log("Informing later puzzle " + laterPuzzles[i] + " that " + this + " was solved");
                laterPuzzles[i].EarlierPuzzleSolved(this);
            }
        }
	}

	public virtual void Pause(bool pause) { }
}
