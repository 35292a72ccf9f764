/*
 * Runs a four-step dial combination lock that opens the obelisk. The Rotate helper turns the dial,
 * DialRotated maps each angle to one of twelve symbols and records which way the last symbol
 * change went, and on release CheckSolution compares that symbol and direction with the next
 * solution step. A correct step turns its progress light green; a wrong one turns every light red
 * and restarts at step one. After the fourth step the ending animation opens the ground doors and
 * iris, raises the obelisk base and unlocks the obelisk camera views. LoadPuzzle rebuilds the same
 * state from saved per-step flags.
 */
using UnityEngine;

// Four sets of twelve symbols in a cycle. For each set, turn the combination lock to cycle the symbols. 
public class ObeliskCombinationPuzzle : Puzzle {
	const int numSymbols = 12;	// Symbols per key
	const int numKeys = 4;	// Number of keys
	const int numDoors = 4;
	const int numIrisDoors = 12;

	GameObject dial;
	Rotate dialRotator;

	GameObject progressLightsHolder;
	/// <summary>
	/// One light per step, taken in order from the first four children of the holder.
	/// </summary>
	GameObject[] progressLights = new GameObject[numKeys];

	GameObject[] doors = new GameObject[numDoors];
	GameObject[] hinges = new GameObject[numDoors];
	/// <summary>
	/// The ending animation and SetSolvedState both use these offsets, so the animated end pose and
	/// the loaded end pose match.
	/// </summary>
	Vector3 doorEndingRotation = Vector3.left * 170f;
	Vector3 hingeEndingRotation = Vector3.right * 170f;

	GameObject[] irisDoors = new GameObject[numIrisDoors];
	Vector3 irisTranslateDistance = Vector3.right * 1.15f;

	GameObject obeliskBase;
	Vector3 obeliskTranslation = Vector3.up * 2.45f;

	/// <summary>
	/// Number of steps passed so far, and the index into both solution arrays. It is not saved;
	/// LoadPuzzle rebuilds it by counting the true saved flags.
	/// </summary>
	int currentSolutionIndex = 0;
	/// <summary>
	/// Step k passes when the dial is released on solutionSymbols[k] and the last symbol change
	/// went in solutionDirections[k]: symbol 1 clockwise, then 4 counterclockwise, then 7
	/// clockwise, then 10 counterclockwise.
	/// </summary>
	int[] solutionSymbols = new int[numKeys] { 1, 4, 7, 10 };
	Direction[] solutionDirections = new Direction[numKeys] { Direction.CW, Direction.CCW, Direction.CW, Direction.CCW };
	bool[] symbolSolved = new bool[numKeys];

	Animate endingAnimation;

	int currentSymbol = 0;
	int previousSymbol = -1;
	/// <summary>
	/// Holds the direction of the latest symbol change only, not of the whole turn, and
	/// CheckSolution reads it on release.
	/// </summary>
	Direction currentDirection = Direction.CW;

	public override void DoStart () {
		dial = Utilities.LoadGameObject("ComboLock_Dial");
		Utilities.AddMeshCollider(dial);
		
		progressLightsHolder = Utilities.LoadGameObject("Progress_Light_Holder");
		for (int i = 0; i < numKeys; i++) {
			progressLights[i] = progressLightsHolder.transform.GetChild(i).gameObject;
		}

		// The dial turns about its local up axis. Movement is reported to DialRotated and release
		// to DialReleased, where the answer is checked.
		dialRotator = new Rotate(this, dial, Vector3.up);
		dialRotator.RotatedCallback = DialRotated;
		dialRotator.StoppedRotatingCallback = DialReleased;

		AudioManager.instance.LoadSequenceFromResources( dial, "Eye Crank/Gears", 10, 0.5f );

		for (int i = 0; i < numDoors; i++) {
			hinges[i] = Utilities.LoadGameObject("Obelisk_RockDoorHolder/GroundHinge_00" + (i + 1));
			doors[i] = Utilities.LoadGameObject("GroundHinge_00" + (i + 1) + "/RockDoor_00" + (i + 1));
		}

		var irisDoorHolder = Utilities.LoadGameObject("IrisDoorHolder");
		for (int i = 0; i < numIrisDoors; i++) {
			irisDoors[i] = irisDoorHolder.transform.GetChild(i).gameObject;
		}

		obeliskBase = Utilities.LoadGameObject("Obelisk Base");

		irisDoorHolder.transform.Rotate(Vector3.up * 15f);

		// This call must come after the doors, hinges, iris doors and obelisk base are loaded,
		// because the animations are built on those objects.
		CreateEndingAnimation();
	}

	public override void LoadPuzzle () {
		// If the earlier puzzle is not done yet, EarlierPuzzleSolved opens the journal page later
		// instead.
		if (earlierPuzzles[0].Done()) {
			Journal.SetPageAllowed(Journal.JournalPage.CombinationLock);
		}

		// A solved save skips the ending animation and snaps every piece to its final pose.
		if (solved) {
			SetSolvedState();
			SetObeliskOrbitEntryType(CameraMovementTypes.TransitionToClosestPoint);
		}
		else {
			SetObeliskOrbitEntryType(CameraMovementTypes.TransitionToDefault);
		}
		SetObeliskEnabled(solved);
		if (solved && !((Chapter_2)chapter).obeliskNuclearPuzzle.Done()) {
			AllowObeliskBaseCameraViews(true);
		}

		// The dial angle must be restored before GetSymbol runs, so that currentSymbol matches
		// where the dial actually sits.
		dialRotator.Load();
		currentSymbol = GetSymbol();

		// Each saved true flag lights its lamp and advances currentSolutionIndex, so two saved
		// flags put the next check at step 2.
		for (int i = 0; i < numKeys; i++) {
			symbolSolved[i] = SavedGame.Get(this, "symbol" + i, false);
			if (symbolSolved[i]) {
				SetLightGreen(i);
				currentSolutionIndex++;
			}
			else {
				SetLightRed(i);
			}
		}
	}
	
	public override void SavePuzzle () {
		dialRotator.Save();

		for (int i = 0; i < numKeys; i++) {
			SavedGame.Set(this, "symbol" + i, symbolSolved[i]);
		}
	}
	
	public override void ResetPuzzle () {
		dialRotator.Reset();

		for (int i = 0; i < numKeys; i++) {
			SavedGame.DeleteKey(this, "symbol" + i);
		}
	}

	public override void DoActiveUpdate () {
		dialRotator.ActiveUpdate();
	}

	public override void DoUpdate () {
		dialRotator.Update();
		endingAnimation.Update();
	}

	int GetSymbol () {
		const float anglePerSymbol = 360f / numSymbols;
		const float halfAnglePerSymbol = anglePerSymbol / 2f;
		// Each symbol owns a 30 degree sector centred on its angle, and adding 15 shifts the
		// boundaries. Example: y = 350 gives (365 % 360) / 30 = 0, y = 44 gives 59 / 30 = 1 and y
		// = 15 gives 30 / 30 = 1, so symbol 0 covers 345 up to 15.
		return (int) ((dial.transform.localEulerAngles.y + halfAnglePerSymbol) % 360f / anglePerSymbol);
	}

	Direction GetDirection () {
		// Clockwise means the symbol went up by one, including the wrap from 11 to 0. Any other
		// change, such as 5 to 4 or 0 to 11, counts as counterclockwise.
		if (currentSymbol == previousSymbol + 1 || (currentSymbol == 0 && previousSymbol == numSymbols - 1)) {
			return Direction.CW;
		}
		else {
			return Direction.CCW;
		}
	}

	float previousSfxDegree = 0; 
	void DialRotated (Rotate rotator, float degrees) {
		// Plays a gear sound each time the dial has moved more than half a symbol (15 degrees)
		// from where the last sound played.
		if (Mathf.Abs(dial.transform.localEulerAngles.y - previousSfxDegree) > (360f / numSymbols / 2f)) 
		{
			previousSfxDegree = dial.transform.localEulerAngles.y;
			AudioManager.instance.PlaySequence( dial );
		}
		int symbol = GetSymbol();
		// Direction updates only when the symbol actually changes, so small turns inside one
		// sector keep the earlier direction.
		if (symbol != currentSymbol) {
			previousSymbol = currentSymbol;
			currentSymbol = symbol;
			currentDirection = GetDirection();
		}
	}

	void DialReleased (Rotate rotator) {
		CheckSolution();
	}

	void CheckSolution () {
		// Only the symbol and the direction of the last change at release are compared. Any
		// mismatch undoes every step passed so far.
		if (currentDirection != solutionDirections[currentSolutionIndex] ||
			currentSymbol != solutionSymbols[currentSolutionIndex]) {
			ResetSolution();
		}
		else {
			SetLightGreen(currentSolutionIndex);
			symbolSolved[currentSolutionIndex] = true;
			currentSolutionIndex++;

			// After the fourth step the dial locks, and the zoom, the ending animation and the
			// obelisk views all start together.
			if (currentSolutionIndex == numKeys) {
				solved = true;

				dialRotator.SetEnabled(false);

				CameraViewManager.instance.ZoomOut(150f, 20f);
				endingAnimation.Start();
				AllowObeliskBaseCameraViews(true);
				SetObeliskEnabled(true);
				SetObeliskOrbitEntryType(CameraMovementTypes.TransitionToClosestPoint);
				defaultCameraView.allowed = false;
			}
		}
	}
	void SetLightRed (int i) {
		progressLights[i].GetComponent<Renderer>().material.color = Color.red;
	}
	void SetLightGreen (int i) {
		progressLights[i].GetComponent<Renderer>().material.color = Color.green;
	}

	void ResetSolution () {
		currentSolutionIndex = 0;

		for (int i = 0; i < numKeys; i++) {
			SetLightRed(i);
			symbolSolved[i] = false;
		}
	}

	void CreateEndingAnimation () {
		// This is the parent of every ending animation. Its start callback blocks input, and the
		// AnimationChildrenDone callback gives input back.
		endingAnimation = new Animate(null, 0f, 2f);
		endingAnimation.AnimationStart = EndingAnimationStart;
		endingAnimation.AnimationChildrenDone = EndingAnimationDone;

		for (int i = 0; i < numDoors; i++) {
			var door = new Animate(doors[i], 10f);
			door.Rotate(doorEndingRotation);
			endingAnimation.AddChild(door);

			// Only the first door carries the rumble, so it plays once for all four doors.
			if (i == 0) {
				door.PlaySfxAtStart("Rumble");
			}

			var hinge = new Animate(hinges[i], 10f);
			hinge.Rotate(hingeEndingRotation);
			endingAnimation.AddChild(hinge);
		}

		// After the loop this holds the last iris door animation, which carries the hum and gets
		// the obelisk rise as its child.
		Animate finalIrisAnimation = null;
		for (int i = 0; i < numIrisDoors; i++) {
			var irisDoor = new Animate(irisDoors[i], 5f, 5f);
			irisDoor.Translate(irisTranslateDistance);
			endingAnimation.AddChild(irisDoor);

			finalIrisAnimation = irisDoor;
		}

		finalIrisAnimation.PlaySfxAtStart("Mechanical Hum2", 0.75f, 0.25f, 0f, 0.75f);

		var obeliskBaseRising = new Animate(obeliskBase, 11f);
		obeliskBaseRising.Translate(obeliskTranslation);
		var sfx = obeliskBaseRising.PlaySfxAtStart("Obelisk Rising");
		sfx.UpdateCallback = ChangeObeliskRisingPitch;

		finalIrisAnimation.AddChild(obeliskBaseRising);
	}

	void ChangeObeliskRisingPitch (Animate animation, AudioSource sfx) {
		float pitch = 1f;


		// Below scale 0.8 the pitch climbs along a sine, starting at 1.0 at scale 0 because
		// sin(-π/2) = -1. From 0.8 on it swings between 1.5 and 2.0 every 0.2 of scale: 1.5 at
		// 0.8, 2.0 at 0.9 and 1.5 at 1.0.
		if (animation.scale < 0.8f) {
			pitch = Mathf.Sin((Mathf.PI + 0.35f) * (animation.scale) - Mathf.PI / 2) / 2f + 1.5f;
		}
		else {
			float amplitude = 0.5f;
			float bottom = 1f + amplitude;
			float period = 0.1f;
			pitch = -amplitude / 2f * (Mathf.Sin(Mathf.PI * (1f / period * (animation.scale - 1) + 0.5f)) - 1) + bottom;
		}

		sfx.pitch = pitch;
	}

	void EndingAnimationStart (Animate animation) {
		IM.AllowInput = false;
	}

	void EndingAnimationDone (Animate animation) {
		IM.AllowInput = true;
	}

	public override bool Done () {
		// Done also waits for the ending animation, so the eight button puzzle's views, which
		// check this Done, stay closed until the obelisk has finished rising.
		return base.Done() && endingAnimation.Done;
	}

	void SetSolvedState () {
		// Applies the same offsets as the ending animation, but instantly. Transform Rotate and
		// Translate are relative, so this must run only once, from the initial pose.
		defaultCameraView.allowed = false;

		for (int i = 0; i < numDoors; i++) {
			doors[i].transform.Rotate(doorEndingRotation);
			hinges[i].transform.Rotate(hingeEndingRotation);
		}

		for (int i = 0; i < numIrisDoors; i++) {
			irisDoors[i].transform.Translate(irisTranslateDistance);
		}

		obeliskBase.transform.Translate(obeliskTranslation);

	}

	public void AllowObeliskBaseCameraViews (bool allow) {
		CameraViewManager.instance.GetCameraView(CameraViewId.RoverKeyOrbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.PersonKeyOrbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.FourKeyOrbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.EightButtonOrbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.Ruzzle2Orbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.RoverCamOrbit).AllowViewAndDescendents(allow);
	}

	void SetObeliskOrbitEntryType (CameraMovementTypes cameraMovementType) {
		CameraViewManager.instance.GetCameraView(CameraViewId.ObeliskDistantOrbit).enterViaZoomOutTransition = cameraMovementType;
	}
	
	void SetObeliskEnabled (bool enabled) {
		obeliskBase.SetActive(enabled);
	}

	protected override void EarlierPuzzleSolved (Puzzle earlierPuzzle) {
		Journal.SetPageAllowed(Journal.JournalPage.CombinationLock);
	}
}

public enum Direction { CW, CCW }
