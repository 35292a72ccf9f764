/*
 * Runs a staged puzzle on the obelisk top. Ring 1 is a key item: it is picked up from a hidden
 * spot and dropped back onto ring 0, which lets rings 1–3 turn. When they are released near zero
 * degrees, they snap into alignment and the upper door opens, enabling a crank whose full travel
 * opens the front iris petals and flips the rings for a second round. A second alignment opens the
 * lower door and enables the lower crank, which opens the back iris, moves the final gear and sets
 * solved. DoStart must run before LoadPuzzle, because it builds the rotators and animations that
 * LoadPuzzle, SavePuzzle and DoUpdate use.
 */
using UnityEngine;

public class TopIrisPuzzle: Puzzle {
	ObeliskManager obeliskManager;

	GameObject irisPuzzle;
	/// <summary>
	/// Passed to the key's InventoryItem as its far staging distance.
	/// </summary>
	Vector3 farStagingDistance = Vector3.forward * .1f;

	/// <summary>
	/// Ring 1 doubles as the key; ring 0 never gets a rotator, so every ring loop that touches
	/// ringRotators starts at 1.
	/// </summary>
	const int keyIndex = 1;
	GameObject key;
	GameObject keyPuzzleLocation;
	InventoryItem keyInventoryItem;
	bool keyInserted = false;

	const float keyHolderPosition = .4f;
	GameObject keyHolder;

	const int numRings = 4;
	GameObject[] rings = new GameObject[numRings];
	Rotate[] ringRotators = new Rotate[numRings];
	/// <summary>
	/// Starting z angle of each ring in degrees; index 1 also orients the key's drop destination. A
	/// ring counts as aligned only near 0, so each must be turned back by roughly its offset.
	/// </summary>
	float[] ringOffsetDegrees = {40, 65, 155, 95};

	/// <summary>
	/// Tolerance for alignment: Mathf.DeltaAngle maps 352° to -8, which passes, while 345° gives
	/// -15, which fails.
	/// </summary>
	const float achievalDegrees = 10f;
	bool rotators1Solved = false;
	bool rotators2Solved = false;
	Animate ringAlignmentAnimation;

	GameObject upperOctagonDoor;
	Vector3 upperOctagonRotation = Vector3.down * 90f;
	Animate openUpperOctagonAnimation;

	/// <summary>
	/// A crank range of 1800 degrees is five full turns; the rotator's fractionComplete over this
	/// range drives the petals.
	/// </summary>
	const float upperCrankMax = 1800;
	GameObject upperCrank;
	GameObject upperGearPrimary;
	GameObject upperGearSecondary;
	Rotate upperCrankRotator;

	const float lowerCrankMax = 1800;
	GameObject lowerCrank;
	GameObject lowerGearPrimary;
	GameObject lowerGearSecondary;
	Rotate lowerCrankRotator;

	const int numPetals = 5;
	const float maxFrontIrisRotation = 60f;
	/// <summary>
	/// Back petals open in the opposite direction to the front ones.
	/// </summary>
	const float maxBackIrisRotation = -maxFrontIrisRotation;
	GameObject frontIris;
	GameObject backIris;
	Vector3[] frontPetalStartingRotations = new Vector3[numPetals];
	Vector3[] backPetalStartingRotations = new Vector3[numPetals];

	bool secondRingPuzzleReady = false;
	Animate showSecondRingPuzzleAnimation;

	GameObject lowerOctagonDoor;
	Vector3 lowerOctagonRotation = Vector3.down * 90f;
	Animate openLowerOctagonAnimation;

	GameObject gearContainer;
	Vector3 horizFinalGearTranslation = Vector3.right * .342f;
	Vector3 vertFinalGearTranslation = Vector3.up * .256f;
	Animate moveFinalGearAnimation;

	/// <summary>
	/// One flip per ring, played when the second ring round is shown: ring 0 turns 180° about x,
	/// and rings 1–3 make full turns about other axes.
	/// </summary>
	Vector3[] flipAngles = new Vector3[]{
		(Vector3.right * 180f),
		(Vector3.up * 360f),
		(Vector3.left * 360f),
		(Vector3.down * 360f)
	};
	/// <summary>
	/// Extra z degrees added to each ring's flip, which turns rings 1–3 away from alignment for the
	/// second round; ring 0 gets none.
	/// </summary>
	float[] flipScrambleAngles = {0, 100f, 50f, 150f};

	/// <summary>
	/// Shared by both crank callbacks so the crank sound plays only after more than 15° of gear
	/// travel since the last play.
	/// </summary>
	float previousSfxDegree;

	public override void DoStart() {
		obeliskManager = ((Chapter_2)chapter).obeliskManager;

		irisPuzzle = Utilities.LoadGameObject("IrisPuzzle");
		obeliskManager.AddTopPuzzle(irisPuzzle, 0, 180f);

		for (var i = 0; i < numRings; i++)
			rings[i] = Utilities.LoadGameObject("RingPuzzle_00" + i);

		// Key

		key = rings[keyIndex];
		keyPuzzleLocation = Utilities.LoadGameObject("RingPuzzle_001_Hidden");
		BoxCollider keyCollider = Utilities.AddBoxCollider(key);
		// The key stays unclickable until LoadPuzzle puts it at its hidden spot and enables this
		// collider.
		keyCollider.enabled = false;
		keyInventoryItem = new InventoryItem(
			InventoryItemId.TopIrisKey, key, Resources.Load<Texture2D>("InventoryIcons/IrisRing"),
			farStagingDistance,
			((Chapter_2)chapter).topSlatsPuzzle.defaultCameraView,
			defaultCameraView,
			new InventoryItem.StateChangeDelegate(InventoryItemStateChange)
		);

		keyInventoryItem.dropNormal = Vector3.forward;
		keyInventoryItem.CanPickUpCustom = new InventoryItem.CanPickUpDelegate(CanPickUpKey);
		InventoryManager.instance.Register(keyInventoryItem);
		// Rotates the drop destination to ring 1's starting offset so the inserted key matches its
		// puzzle angle.
		keyInventoryItem.potentialDestinations[0].transform.localEulerAngles = Vector3.forward * ringOffsetDegrees[keyIndex];
		keyHolder = Utilities.LoadGameObject("RingPuzzle_KeyHolder");

		for (var i = 0; i < numRings; i++) {
			rings[i].transform.localEulerAngles = Vector3.forward * ringOffsetDegrees[i];

			// Ring 0 stays fixed and carries the key; only rings 1–3 get colliders and rotators,
			// all disabled until the key is dropped in.
			if (i > 0) {
				Utilities.AddMeshCollider(rings[i], true);
				ringRotators[i] = new Rotate(this, rings[i], Vector3.forward);
				// Each release of any ring runs the alignment check in RingReleased.
				ringRotators[i].StoppedRotatingCallback = new Rotate.StoppedRotatingDelegate(RingReleased);
				ringRotators[i].helperId = i;
				ringRotators[i].enabled = false;
			}
		}
		CreateRingAlignmentAnimation();

		upperOctagonDoor = Utilities.LoadGameObject("GearDoor_Top");
		CreateOpenUpperOctagonAnimation();

		lowerOctagonDoor = Utilities.LoadGameObject("GearDoor_Bottom");
		CreateOpenLowerOctagonAnimation();

		upperCrank = Utilities.LoadGameObject("Gear_Top/GearCrank");		
		upperGearPrimary = Utilities.LoadGameObject("Gear_Top");
		upperGearSecondary = Utilities.LoadGameObject("Gear_Top_001");
		Utilities.AddBoxCollider(upperGearPrimary);
		Utilities.AddBoxCollider(upperCrank);
		upperCrankRotator = new Rotate(this, upperGearPrimary, Vector3.forward);
		upperCrankRotator.AddRotateHandle(upperCrank);
		upperCrankRotator.RotatedCallback = new Rotate.RotatedDelegate(UpperCrankRotated);
		upperCrankRotator.SetLimits(0, upperCrankMax);
		upperCrankRotator.enabled = false;

		frontIris = Utilities.LoadGameObject("FrontIrisDoorHolder");
		for (var i = 0; i < numPetals; i++)
			frontPetalStartingRotations[i] = frontIris.transform.GetChild(i).localEulerAngles;
		CreateSecondRingPuzzleAnimation();

		lowerCrank = Utilities.LoadGameObject("GyroscopePuzzle/Gear/GearCrank");
		lowerGearPrimary = Utilities.LoadGameObject("Gear_Bottom");
		lowerGearSecondary = Utilities.LoadGameObject("Gear_Bottom_001");
		Utilities.AddBoxCollider(lowerGearPrimary);
		Utilities.AddBoxCollider(lowerCrank, new Vector3(2, 2, 1));
		lowerCrankRotator = new Rotate(this, lowerGearPrimary, Vector3.forward);
		lowerCrankRotator.AddRotateHandle(lowerCrank);
		lowerCrankRotator.RotatedCallback = new Rotate.RotatedDelegate(LowerCrankRotated);
		lowerCrankRotator.SetLimits(0, lowerCrankMax);
		lowerCrankRotator.enabled = false;

		backIris = Utilities.LoadGameObject("BackIrisDoorHolder");
		for (var i = 0; i < numPetals; i++)
			backPetalStartingRotations[i] = backIris.transform.GetChild(i).localEulerAngles;

		gearContainer = Utilities.LoadGameObject("Gear_Bottom_Container");
		CreateMoveFinalGearAnimation();

		// The crank sound sequence is attached to upperCrank; both crank callbacks play it from
		// there.
		AudioManager.instance.LoadSequenceFromResources(upperCrank, "Engine Crank/3DP_SFX_Crank_", 5, .5f);
	}

	public override void LoadPuzzle() {
		// Parenting the key to ring 0 by default makes an inserted key move with the ring
		// assembly.
		key.transform.parent = rings[0].transform;
		keyInserted = SavedGame.Get(this, "keyInserted", false);
		// If the key is neither inserted nor held in inventory, it waits at the hidden location,
		// clickable and reparented beside the marker.
		if (!keyInserted && keyInventoryItem.state != InventoryItem.State.Inventory) {
			Utilities.CopyPositionRotation(keyPuzzleLocation, key);
			key.GetComponent<BoxCollider>().enabled = true;
			key.transform.parent = keyPuzzleLocation.transform.parent;
		} else if (keyInserted) {
			// Ring rotators are loaded only in this case, because SavePuzzle writes them only
			// after insertion.
			SetKeyInserted();
			for (var i = 1; i < numRings; i++)
				ringRotators[i].Load();
		}
		// The marker only supplies a position, so it is hidden after use.
		keyPuzzleLocation.SetActive(false);

		rotators1Solved = SavedGame.Get(this, "rotators1Solved", rotators1Solved);
		if (rotators1Solved)
			SetRotators1Solved();
		// The rotator is loaded before the petals update, so the petals follow the restored crank
		// fraction.
		upperCrankRotator.Load();
		UpdateFrontIrisPetals();
		// The secondary gear only accumulates rotation from callbacks, so its z angle is saved and
		// restored directly.
		float upperGearSecondaryRotation = SavedGame.Get(this, "upperGearSecondaryRotation", upperGearSecondary.transform.localEulerAngles.z);			
		upperGearSecondary.transform.localEulerAngles = Utilities.Set(upperGearSecondary.transform.localEulerAngles, Vector3.forward * upperGearSecondaryRotation);
		secondRingPuzzleReady = SavedGame.Get(this, "secondRingPuzzleReady", false);
		
		// Applies the end state of the show animation instantly instead of replaying it.
		if (secondRingPuzzleReady)
			SetSecondRingPuzzleOpen();

		rotators2Solved = SavedGame.Get(this, "rotators2Solved", rotators2Solved);
		if (rotators2Solved)
			SetRotators2Solved();
		lowerCrankRotator.Load();
		UpdateBackIrisPetals();
	}
		
	public override void SavePuzzle() {
		SavedGame.Set(this, "keyInserted", keyInserted);
		SavedGame.Set(this, "rotators1Solved", rotators1Solved);

		// Matches LoadPuzzle, which reads ring rotator state only when the key is inserted.
		if (keyInserted) {		
			for (var i = 1; i < numRings; i++)
				ringRotators[i].Save();
		}
		upperCrankRotator.Save();
		lowerCrankRotator.Save();

		SavedGame.Set(this, "upperGearSecondaryRotation", upperGearSecondary.transform.localEulerAngles.z);
		SavedGame.Set(this, "secondRingPuzzleReady", secondRingPuzzleReady);
		SavedGame.Set(this, "rotators2Solved", rotators2Solved);
	}
		
	/// <summary>
	/// Clears saved keys and resets rotators; object positions are left to the next load.
	/// </summary>
	public override void ResetPuzzle() {
		SavedGame.DeleteKey(this, "keyInserted");
		SavedGame.DeleteKey(this, "rotators1Solved");
		for (var i = 1; i < numRings; i++)
			ringRotators[i].Reset();
		upperCrankRotator.Reset();
		lowerCrankRotator.Reset();

		SavedGame.DeleteKey(this, "upperGearSecondaryRotation");
		SavedGame.DeleteKey(this, "secondRingPuzzleReady");
		SavedGame.DeleteKey(this, "rotators2Solved");
	}

	public override void DoActiveUpdate() {
		for (var i = 1; i < numRings; i++)
			ringRotators[i].ActiveUpdate();
		upperCrankRotator.ActiveUpdate();
		lowerCrankRotator.ActiveUpdate();
	}

	public override void DoUpdate() {
		ringAlignmentAnimation.Update();
		for (var i = 1; i < numRings; i++)
			ringRotators[i].Update();
		upperCrankRotator.Update();
		lowerCrankRotator.Update();
		showSecondRingPuzzleAnimation.Update();
		openLowerOctagonAnimation.Update();
		openUpperOctagonAnimation.Update();
		moveFinalGearAnimation.Update();
	}

	void InventoryItemStateChange(InventoryItem inventoryItem) {
		// Dropped hands the key to the ring assembly and unlocks rings 1–3; Placed only slides the
		// key holder.
		if (inventoryItem.state == InventoryItem.State.Dropped) {
			keyInserted = true;
			key.GetComponent<BoxCollider>().enabled = false;
			key.transform.parent = rings[0].transform;
			for (var i = 1; i < numRings; i++)
				ringRotators[i].enabled = true;
		} else if (inventoryItem.state == InventoryItem.State.Placed) {
			SetKeyInserted();
		}
	}

	/// <summary>
	/// The key can be picked up only after the top slats puzzle is done and while it is not yet
	/// inserted.
	/// </summary>
	bool CanPickUpKey(InventoryItem inventoryItem) {
		bool previousPuzzleDone = ((Chapter_2)chapter).topSlatsPuzzle.Done();
		bool puzzleSpecificCheck = !keyInserted;
		return previousPuzzleDone && puzzleSpecificCheck;
	}

	public override void DebugSetSolved(bool _solved) {
		base.DebugSetSolved(_solved);
		if (!solved && chapter.debugPuzzle == this)
			InventoryManager.instance.DebugAdd(keyInventoryItem);
	}			

	public override bool GetCameraViewPreconditionsMet (CameraView cameraView, GameObject selectedGameObject) {
		// The camera view is allowed only once the obelisk combination puzzle is done; both
		// arguments are ignored.
		return ((Chapter_2)chapter).obeliskCombinationPuzzle.Done();
	}

	void SetKeyInserted() {
		keyHolder.transform.localPosition = Utilities.Set(keyHolder.transform.localPosition, Vector3.forward * keyHolderPosition);
	}

	private void RingReleased(Rotate rotate) {
		// Checks rings 1–3 on every release; a single ring outside the tolerance stops the loop
		// and leaves the rings free.
		bool success = true;
		for (var i = 1; i < numRings; i++) {
			if (Mathf.Abs(Mathf.DeltaAngle(0, rings[i].transform.localEulerAngles.z)) > achievalDegrees) {
				success = false;
				break;
			}
		}

		if (success) {
			// Rings are locked before the alignment animation snaps them to exactly 0°.
			for (var i = 1; i < numRings; i++)
				ringRotators[i].SetEnabled(false);
			
			// The first success opens the upper stage and the second the lower stage; the same
			// alignment animation serves both.
			if (!rotators1Solved) {
				rotators1Solved = true;
				upperCrankRotator.enabled = true;
				ringAlignmentAnimation.Start();
				openUpperOctagonAnimation.Start();
			} else if (!rotators2Solved) {
				rotators2Solved = true;
				lowerCrankRotator.enabled = true;
				ringAlignmentAnimation.Start();
				openLowerOctagonAnimation.Start();
			} else {
				Debug.Log("Shouldn't get here!");
			}
		}
	}

	/// <summary>
	/// Rotates each of rings 1–3 to z = 0 over one second.
	/// </summary>
	void CreateRingAlignmentAnimation() {
		ringAlignmentAnimation = new Animate();
		for (var i = 1; i < numRings; i++) {
			Animate child = new Animate(rings[i], 1f);
			child.SetRotation(0, Vector3.forward);
			ringAlignmentAnimation.AddChild(child);
		}
	}

	void RingAnimationDone(Animate animation) {
	}

	/// <summary>
	/// Instant end state of openUpperOctagonAnimation, using the same rotation.
	/// </summary>
	void SetRotators1Solved() {
		upperOctagonDoor.transform.Rotate(upperOctagonRotation);
	}

	/// <summary>
	/// Instant end state of openLowerOctagonAnimation, using the same rotation.
	/// </summary>
	void SetRotators2Solved() {
		lowerOctagonDoor.transform.Rotate(lowerOctagonRotation);
	}

	void UpperCrankRotated(Rotate rotator, float degrees) {
		// The secondary gear turns by the same degrees in the opposite direction, as a meshed gear
		// would.
		upperGearSecondary.transform.Rotate(Vector3.forward * -degrees);
		UpdateFrontIrisPetals();

		// For example, with the last play at 0°, the sound plays again once the gear passes 15°,
		// and the mark moves to that angle.
		if (Mathf.Abs(upperGearPrimary.transform.localEulerAngles.z - previousSfxDegree) > 15f) {
			previousSfxDegree = upperGearPrimary.transform.localEulerAngles.z;
			AudioManager.instance.PlaySequence(upperCrank);
		}

		// Past 99% of the range (1782 of 1800 degrees), this starts the second round once, guarded
		// by the flag: the crank locks and the rings unlock.
		if (!secondRingPuzzleReady && rotator.fractionComplete > .99f) {
			secondRingPuzzleReady = true;
			showSecondRingPuzzleAnimation.Start();
			rotator.SetEnabled(false);
			for (var i = 1; i < numRings; i++)
				ringRotators[i].SetEnabled(true);
		}
	}

	void LowerCrankRotated(Rotate rotator, float degrees) {
		lowerGearSecondary.transform.Rotate(Vector3.forward * -degrees);
		UpdateBackIrisPetals();

		if (Mathf.Abs(lowerGearPrimary.transform.localEulerAngles.z - previousSfxDegree) > 15f) {
			previousSfxDegree = lowerGearPrimary.transform.localEulerAngles.z;
			AudioManager.instance.PlaySequence(upperCrank);
		}

		// Past 99% of the lower crank's range, the final gear moves and the puzzle is marked
		// solved; disabling the rotator stops further calls.
		if (rotator.fractionComplete > .99f) {
			moveFinalGearAnimation.Start();
			rotator.SetEnabled(false);
			solved = true;
		}
	}

	void UpdateFrontIrisPetals() {
		for (var i = 0; i < numPetals; i++) {
			// Each petal's angle is its starting z plus 60 × fraction; a half-turned crank adds
			// 30°. The x and y angles are set to zero.
			frontIris.transform.GetChild(i).localEulerAngles =
				((maxFrontIrisRotation * upperCrankRotator.fractionComplete) + frontPetalStartingRotations[i].z) * Vector3.forward;
		}
	}

	void UpdateBackIrisPetals() {
		for (var i = 0; i < numPetals; i++) {
			backIris.transform.GetChild(i).localEulerAngles =
				((maxBackIrisRotation * lowerCrankRotator.fractionComplete) + backPetalStartingRotations[i].z) * Vector3.forward;
		}
	}

	/// <summary>
	/// Instant open state: ring 0 flipped and front petals fully open; rings 1–3 keep whatever
	/// their rotators loaded.
	/// </summary>
	void SetSecondRingPuzzleOpen() {
		rings[0].transform.Rotate(flipAngles[0]);
		for (var i = 0; i < numPetals; i++) {
			frontIris.transform.GetChild(i).localEulerAngles = (maxFrontIrisRotation + frontPetalStartingRotations[i].z) * Vector3.forward;
		}
	}

	void CreateSecondRingPuzzleAnimation() {
		showSecondRingPuzzleAnimation = new Animate();
		// Input is blocked while the petals open (1 s) and the rings flip (3 s), then restored
		// when all children finish.
		showSecondRingPuzzleAnimation.AnimationStart = new Animate.AnimationStartDelegate(Animate.DisallowInput);
		showSecondRingPuzzleAnimation.AnimationChildrenDone = new Animate.AnimationDoneDelegate(Animate.AllowInput);

		for (var i = 0; i < numPetals; i++) {
			Animate child = new Animate(frontIris.transform.GetChild(i).gameObject, 1f);
			child.SetRotation((maxFrontIrisRotation + frontPetalStartingRotations[i].z) * Vector3.forward);
			showSecondRingPuzzleAnimation.AddChild(child);
		}

		for (var i = 0; i < numRings; i++) {
			Animate child = new Animate(rings[i], 3f);
			child.Rotate(flipAngles[i] + (Vector3.forward * flipScrambleAngles[i]));
			showSecondRingPuzzleAnimation.AddChild(child);
		}
	}

	void CreateOpenUpperOctagonAnimation () {
		openUpperOctagonAnimation = new Animate(upperOctagonDoor, 2f, 1f);
		openUpperOctagonAnimation.Rotate(upperOctagonRotation);
	}

	void CreateOpenLowerOctagonAnimation () {
		openLowerOctagonAnimation = new Animate(lowerOctagonDoor, 2f, 1f);
		openLowerOctagonAnimation.Rotate(lowerOctagonRotation);
	}

	void CreateMoveFinalGearAnimation() {
		moveFinalGearAnimation = new Animate();
		Animate moveHorizontalAnimation = new Animate(gearContainer, 3f);
		moveHorizontalAnimation.Translate(horizFinalGearTranslation);
		moveHorizontalAnimation.PlaySfxAtStart("Mechanical Hum2", 0.25f, 0.25f, 0, 0.25f);
		moveFinalGearAnimation.AddChild(moveHorizontalAnimation);

		Animate moveVerticalAnimation = new Animate(gearContainer, 3f);
		moveVerticalAnimation.Translate(vertFinalGearTranslation);
		moveVerticalAnimation.PlaySfxAtStart("Mechanical Hum2", 0.25f, 0.25f, 0, 0.25f);
		// The vertical move is attached to the horizontal move, not to the root animation.
		moveHorizontalAnimation.AddChild(moveVerticalAnimation);
	}

	public override bool Done() {
		// Done stays false after solved is set until the final gear animation finishes.
		return base.Done() && moveFinalGearAnimation.Done;
	}
}
