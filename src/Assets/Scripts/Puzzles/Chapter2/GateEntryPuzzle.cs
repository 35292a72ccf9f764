/*
 * Runs a three-stage gate lock in which a sun, a moon and a star key are each picked up, dropped
 * into a keyhole and turned, and each turn opens the next stage. DoStart loads the scene objects,
 * registers every key as an inventory item and gives it a rotator. Inventory callbacks set
 * keysInserted, and rotator callbacks set keysTurned and start the matching open animation.
 * LoadPuzzle restores both flag arrays and snaps stages that are already open into their end
 * poses. After the star key turns, double-clicking toward the default view makes the house appear,
 * and the puzzle solves itself a few seconds later.
 */
using UnityEngine;
using LightingInterface_Ch2 = aldaNor_LightingInterface_Ch2;

public class GateEntryPuzzle : Puzzle {
	private const int numKeys = 3;
	/// <summary>
	/// Range of the sun key's aura strength, from resting value to strongest glow.
	/// </summary>
	private const float gemAuraMin = .2f;
	private const float gemAuraMax = 1f;
	/// <summary>
	/// Seconds DoUpdate waits after the house finishes appearing before setting solved on its own.
	/// </summary>
	private const float houseVisibleTimeout = 5f;

	private GameObject moonDoor;
	private GameObject moonKeyholeDoor;
	private GameObject moonKeyDoor;
	private Animate openMoonDoorAnimation;

	private GameObject topStarDoor;
	private GameObject bottomStarDoor;
	private GameObject lock0;
	private GameObject lock1;
	private Animate openStarDoorsAnimation;
	private Animate starKeyTurningAnimation;

	private GameObject leftGate;
	private GameObject rightGate;
	private Animate openGatesAnimation;

	/// <summary>
	/// All per-key arrays are indexed by the Key enum value (Sun 0, Moon 1, Star 2), so their entry
	/// order must match that enum.
	/// </summary>
	private GameObject[] keys = new GameObject[numKeys];
	private GameObject[] keyPuzzleLocations = new GameObject[numKeys];
	private GameObject[] keyOriginalParents = new GameObject[numKeys];
	private InventoryItem[] keyInventoryItems = new InventoryItem[numKeys];
	/// <summary>
	/// Each key first stages at the far offset; after a drop made outside the default view it
	/// switches to the close offset.
	/// </summary>
	private Vector3 farStagingDistance = 0.1f * Vector3.forward;
	private Vector3 closeStagingDistance = 0.025f * Vector3.forward;
	private bool[] keysInserted = new bool[numKeys];
	private bool[] keysTurned = new bool[numKeys];
	private InventoryItemId[] inventoryItemIds = new InventoryItemId[numKeys] { InventoryItemId.GateSunKey, InventoryItemId.GateMoonKey, InventoryItemId.GateStarKey };
	private CameraViewId[] pickupCameraViewIds = new CameraViewId[numKeys] { CameraViewId.ObeliskBoxOrbit, CameraViewId.GateMoonOrbit, CameraViewId.GateStarKeyOrbit };
	private CameraViewId[] dropCameraViewIds = new CameraViewId[numKeys] { CameraViewId.GateSunOrbit, CameraViewId.GateMoonOrbit, CameraViewId.GateStarKeyholeOrbit };
	private string[] iconNames = new string[numKeys] { "GateKey", "MoonKey", "StarKey" };
	private Rotate[] keyRotators = new Rotate[numKeys];
	/// <summary>
	/// Turn range per key, in degrees, from zero: the sun key needs a full 360, the moon key 180
	/// and the star key 90 before fractionComplete nears 1.
	/// </summary>
	private float[] rotatorMaxLimits = new float[numKeys] { 360f, 180f, 90f };

	private Vector3 moonDoorRotation = -45f * Vector3.forward;
	private Vector3 moonKeyholeDoorRotation = 160f * Vector3.up;
	private Vector3 moonKeyDoorRotation = -90f * Vector3.up;

	private Vector3 starDoorRotation = 115f * Vector3.forward;
	private Vector3 starKeyRotation = 90f * Vector3.forward;
	private Vector3 lock0Translation = 0.1f * Vector3.right;
	private Vector3 lock1Translation = 0.058f * Vector3.left;

	private Vector3 gateOpenRotation = 90f * Vector3.up;

	private float gemAuraValue;
	/// <summary>
	/// The house moves from appearing to fully visible when the lighting interface reports it is no
	/// longer appearing; the timestamp starts the auto-solve timeout.
	/// </summary>
	private bool houseAppearing;
	private bool houseFullyVisible;
	private float houseFullyVisibleTimestamp;

	public override void DoStart() {
		keys[(int)Key.Sun] = Utilities.LoadGameObject("GateKeyHole/GateKey");
		keys[(int)Key.Moon] = Utilities.LoadGameObject("Moon_Key_Final");
		keys[(int)Key.Star] = Utilities.LoadGameObject("StarKey_Final");
		keyPuzzleLocations[(int)Key.Sun] = Utilities.LoadGameObject("GateKey_Hidden");
		keyPuzzleLocations[(int)Key.Moon] = Utilities.LoadGameObject("Moon_Key_Hidden");
		keyPuzzleLocations[(int)Key.Star] = Utilities.LoadGameObject("StarKey_Hidden");
		for (int i = 0; i < numKeys; i++) {
			// Stored so LoadPuzzle and drops can move a key back under its keyhole after it was
			// moved to its hidden spot or into the inventory.
			keyOriginalParents[i] = keys[i].transform.parent.gameObject;
			Utilities.AddBoxCollider(keys[i]);
			Utilities.AddMeshCollider(keys[i].transform.parent.gameObject);

			keyInventoryItems[i] = new InventoryItem(
				inventoryItemIds[i],
				keys[i],
				Resources.Load<Texture2D>("InventoryIcons/" + iconNames[i]),
				farStagingDistance,
				CameraViewManager.instance.GetCameraView(pickupCameraViewIds[i]),
				CameraViewManager.instance.GetCameraView(dropCameraViewIds[i]),
				InventoryItemStateChange
			);
			keyInventoryItems[i].dropNormal = Vector3.forward;
			keyInventoryItems[i].CanPickUpCustom = CanPickUpKey;
			// Widens the drop threshold by index: the sun key keeps the base value, moon doubles
			// it and star triples it.
			keyInventoryItems[i].dropDistanceThreshold *= i + 1;
			keyInventoryItems[i].helperIndex = i;
			// The sun key is picked up only from its own orbit view, not its children, and can
			// also be dropped from the default view.
			if (i == (int)Key.Sun) {
				keyInventoryItems[i].includeChildPickUpCameraViews = false;
				keyInventoryItems[i].AddDropCameraView(defaultCameraView);
				keyInventoryItems[i].includeChildDropCameraViews = false;
			}
			InventoryManager.instance.Register(keyInventoryItems[i]);
			keysInserted[i] = false;
			keysTurned[i] = false;

			// The rotator turns the key's parent about its forward axis, with the key itself as
			// the grab handle.
			keyRotators[i] = new Rotate(this, keys[i].transform.parent.gameObject, Vector3.forward);
			keyRotators[i].AddRotateHandle(keys[i]);
			keyRotators[i].SetLimits(0, rotatorMaxLimits[i]);
			keyRotators[i].CanGrabCallback = CanGrabRotator;
			keyRotators[i].RotatedCallback = KeyRotated;
			keyRotators[i].helperId = i;
		}
		// The star key is not turned by hand: placing it triggers starKeyTurningAnimation instead.
		keyRotators[(int)Key.Star].enabled = false;

		moonDoor = Utilities.LoadGameObject("Gate_Puzzle_Door_R");
		moonKeyholeDoor = Utilities.LoadGameObject("Moon_KeyHole_Door");
		moonKeyDoor = Utilities.LoadGameObject("MoonKey_Door");
		CreateOpenMoonDoorAnimation();

		topStarDoor = Utilities.LoadGameObject("StarDoor");
		bottomStarDoor = Utilities.LoadGameObject("StarKeyHoleDoor_001");
		lock0 = Utilities.LoadGameObject("Lock_000");
		lock1 = Utilities.LoadGameObject("Lock_001");
		CreateOpenStarDoorsAnimation();

		leftGate = Utilities.LoadGameObject("Gate_L");
		rightGate = Utilities.LoadGameObject("Gate_R");
		CreateOpenGatesAnimation();
	}

	/// <summary>
	/// Reparents every key to its keyhole first so each load starts from the same layout, then
	/// restores the saved flags. A key that is neither inserted nor in the inventory is moved to
	/// its hidden pick-up spot.
	/// </summary>
	public override void LoadPuzzle() {
		for (int i = 0; i < numKeys; i++) {
			keys[i].transform.parent = keyOriginalParents[i].transform;
			keysInserted[i] = SavedGame.Get(this, "keysInserted" + i, false);
			keysTurned[i] = SavedGame.Get(this, "keysTurned" + i, false);
			if (!keysInserted[i] && keyInventoryItems[i].state != InventoryItem.State.Inventory) {
				Utilities.CopyPositionRotation(keyPuzzleLocations[i], keys[i]);
				keys[i].transform.parent = keyPuzzleLocations[i].transform.parent;
				if (i == (int)Key.Sun) {
					((Chapter_2)chapter).obeliskBoxPuzzle.GateKeyOnPedestal(true);
				}
			}
			// Opens this key's stage instantly, without animation, so a reload matches the saved
			// progress.
			if (keysTurned[i]) {
				SetKeyTurned(i);
			}
			keyPuzzleLocations[i].SetActive(false);
		}
		// Runs after all flags are restored. Rotator state is loaded before the aura is computed,
		// since UpdateGemAuraValue reads its fractionComplete.
		for (int i = 0; i < numKeys; i++) {
			keyRotators[i].Load();
			if (i == (int)Key.Sun) {
				UpdateGemAuraValue(keyRotators[i]);
			}
		}
	}

	/// <summary>
	/// Writes keys keysInserted0 to keysInserted2 and keysTurned0 to keysTurned2, then each
	/// rotator's own state.
	/// </summary>
	public override void SavePuzzle() {
		for (int i = 0; i < numKeys; i++) {
			SavedGame.Set(this, "keysInserted" + i, keysInserted[i]);
			SavedGame.Set(this, "keysTurned" + i, keysTurned[i]);
		}
		for (int i = 0; i < numKeys; i++) {
			keyRotators[i].Save();
		}
	}

	/// <summary>
	/// Only deletes saved entries, so the next LoadPuzzle reads the defaults of false.
	/// </summary>
	public override void ResetPuzzle() {
		for (int i = 0; i < numKeys; i++) {
			SavedGame.DeleteKey(this, "keysInserted" + i);
			SavedGame.DeleteKey(this, "keysTurned" + i);
		}
		for (int i = 0; i < numKeys; i++) {
			keyRotators[i].Reset();
		}
	}

	/// <summary>
	/// Rotator input handling runs only while this puzzle is active; their plain Update runs every
	/// frame in DoUpdate.
	/// </summary>
	public override void DoActiveUpdate() {
		for (int i = 0; i < numKeys; i++) {
			keyRotators[i].ActiveUpdate();
		}
	}

	/// <summary>
	/// Advances every animation each frame, whichever one has been started.
	/// </summary>
	public override void DoUpdate() {
		openMoonDoorAnimation.Update();
		openStarDoorsAnimation.Update();
		starKeyTurningAnimation.Update();
		openGatesAnimation.Update();
		for (int i = 0; i < numKeys; i++) {
			keyRotators[i].Update();
		}
		// House sequence: if the house finishes appearing at time 20, the puzzle becomes solved on
		// the first frame after time 25.
		if (houseAppearing && !LightingInterface_Ch2.HouseAppearing()) {
			houseAppearing = false;
			houseFullyVisible = true;
			houseFullyVisibleTimestamp = TimeHelper.time;
		} else if (houseFullyVisible && TimeHelper.time > houseFullyVisibleTimestamp + houseVisibleTimeout) {
			solved = true;
		}

		// The aura is drawn at the sun key's position only after that key is inserted.
		if (keysInserted[(int)Key.Sun]) {
			LightingInterface_Ch2.ShowGateKeyAura(keys[(int)Key.Sun].transform.position, gemAuraValue);
		}
	}

	public override bool CameraViewChangeAllowed() {
		// If already solved, don't change camera views
		if (solved) {
			return false;
		}

		// If click on house, go to house
		if (keysTurned[(int)Key.Star] && !IM.InputConsumed && IM.doubleClick) {
			Ray ray = Camera.main.ScreenPointToRay(IM.position);
			float angle = Vector3.Angle(ray.direction, defaultCameraView.transform.forward);
			if (angle < 45f) {
				IM.InputConsumed = true;
				if (houseFullyVisible) {
					solved = true;
				} else if (!houseAppearing) {
					houseAppearing = true;
					LightingInterface_Ch2.StartHouseAppearing();
				}
				return false;
			}
		}

		// Else, allow camera view change
		return true;
	}

	/// <summary>
	/// When debugging this puzzle as unsolved, the house is made invisible again and the sun key is
	/// handed straight to the inventory.
	/// </summary>
	public override void DebugSetSolved(bool _solved) {
		base.DebugSetSolved(_solved);
		if (!solved) {
			LightingInterface_Ch2.ResetHouseToInvisible();
		}
		if (!solved && chapter.debugPuzzle == this) {
			InventoryManager.instance.DebugAdd(keyInventoryItems[(int)Key.Sun]);
		}
	}

	/// <summary>
	/// Adding the sun key tells the obelisk box puzzle it left the pedestal. Dropped marks a key
	/// inserted and reparents it to its keyhole. Placed only matters for the star key, which counts
	/// as turned at once and starts its turning animation.
	/// </summary>
	private void InventoryItemStateChange(InventoryItem inventoryItem) {
		if (inventoryItem.state == InventoryItem.State.Adding) {
			if (inventoryItem.helperIndex == (int)Key.Sun) {
				((Chapter_2)chapter).obeliskBoxPuzzle.GateKeyOnPedestal(false);
			}
		} else if (inventoryItem.state == InventoryItem.State.Dropped) {
			keysInserted[inventoryItem.helperIndex] = true;
			keys[inventoryItem.helperIndex].transform.parent = keyOriginalParents[inventoryItem.helperIndex].transform;
			if (CameraViewManager.instance.currentCameraView != defaultCameraView) {
				inventoryItem.localStagingOffset = closeStagingDistance;
			}
		} else if (inventoryItem.state == InventoryItem.State.Placed && inventoryItem.helperIndex == (int)Key.Star) {
			keysTurned[inventoryItem.helperIndex] = true;
			GrowGateCameraViewCollider();
			starKeyTurningAnimation.Start();
		}
	}

	/// <summary>
	/// Keys unlock in order. The sun key depends on the first earlier puzzle being done, and any
	/// other key needs the previous key turned: for the moon key, index 1 reads keysTurned[0].
	/// </summary>
	private bool CanPickUpKey(InventoryItem inventoryItem) {
		if (inventoryItem.helperIndex == (int)Key.Sun) {
			return earlierPuzzles[inventoryItem.helperIndex].Done();
		} else {
			return keysTurned[inventoryItem.helperIndex - 1];
		}
	}

	/// <summary>
	/// Maps each key to the instant open-state setter for the stage it unlocks.
	/// </summary>
	private void SetKeyTurned(int keyIndex) {
		if (keyIndex == (int)Key.Sun) {
			SetMoonDoorOpen();
		} else if (keyIndex == (int)Key.Moon) {
			SetStarDoorOpen();
		} else if (keyIndex == (int)Key.Star) {
			SetGateOpened();
		}
	}

	/// <summary>
	/// A key can be turned only after it is inserted and while the current view is the default view
	/// or one of its children.
	/// </summary>
	private bool CanGrabRotator(Rotate rotator, GameObject handle) {
		return keysInserted[rotator.helperId] && CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(defaultCameraView);
	}

	/// <summary>
	/// Past 0.99 the turn counts as finished. The camera zooms out if needed, the key is marked
	/// turned and its rotator locked, and the next stage's animation starts: sun opens the moon
	/// door, moon opens the star doors.
	/// </summary>
	private void KeyRotated(Rotate rotator, float degrees) {
		if (rotator.helperId == (int)Key.Sun) {
			UpdateGemAuraValue(rotator);
		}
		if (rotator.fractionComplete > 0.99f) {
			if (CameraViewManager.instance.currentCameraView != defaultCameraView) {
				CameraViewManager.instance.ZoomOut();
			}
			keysTurned[rotator.helperId] = true;
			rotator.SetEnabled(false);
			if (rotator.helperId == (int)Key.Sun) {
				openMoonDoorAnimation.Start();
			} else if (rotator.helperId == (int)Key.Moon) {
				openStarDoorsAnimation.Start();
			} else if (rotator.helperId == (int)Key.Star) {
				openGatesAnimation.Start();
			}
		}
	}

	/// <summary>
	/// Once the sun key has turned, the aura stays at its minimum. Before that it follows the turn:
	/// half a turn gives 0.6.
	/// </summary>
	private void UpdateGemAuraValue(Rotate rotator) {
		if (keysTurned[(int)Key.Sun]) {
			gemAuraValue = gemAuraMin;
		} else {
			gemAuraValue = Mathf.Lerp(gemAuraMin, gemAuraMax, rotator.fractionComplete);
		}
	}

	/// <summary>
	/// Builds an animation tree: an empty root holds the moon door animation, which in turn holds
	/// the keyhole-door and key-door animations.
	/// </summary>
	private void CreateOpenMoonDoorAnimation() {
		openMoonDoorAnimation = new Animate();
		Animate animate = new Animate(moonDoor, 3f, 1f);
		animate.AnimationUpdate = UpdateMoonDoorRotation;
		animate.Rotate(moonDoorRotation);
		animate.PlayFractionatedSfxAtStart("Mechanical Hum2", 0.5f);
		openMoonDoorAnimation.AddChild(animate);
		Animate childAnimate = new Animate(moonKeyholeDoor, 2f);
		childAnimate.Rotate(moonKeyholeDoorRotation);
		childAnimate.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
		animate.AddChild(childAnimate);
		childAnimate = new Animate(moonKeyDoor, 2f);
		childAnimate.Rotate(moonKeyDoorRotation);
		animate.AddChild(childAnimate);
	}

	/// <summary>
	/// Fades the aura from maximum back to minimum as the moon door animation's scale rises.
	/// </summary>
	private void UpdateMoonDoorRotation(Animate animation) {
		gemAuraValue = Mathf.Lerp(gemAuraMax, gemAuraMin, animation.scale);
	}

	/// <summary>
	/// Applies the same rotations as the moon door animation, at once, for loading.
	/// </summary>
	private void SetMoonDoorOpen() {
		moonDoor.transform.Rotate(moonDoorRotation);
		moonKeyholeDoor.transform.Rotate(moonKeyholeDoorRotation);
		moonKeyDoor.transform.Rotate(moonKeyDoorRotation);
	}

	/// <summary>
	/// The star doors tree slides lock0, then rotates the two doors in opposite directions. The
	/// star key's own turn animation is built here too, and it opens the gates when done.
	/// </summary>
	private void CreateOpenStarDoorsAnimation() {
		openStarDoorsAnimation = new Animate();
		Animate lock0Animate = new Animate(lock0, 2f);
		lock0Animate.Translate(lock0Translation);
		lock0Animate.PlayFractionatedSfxAtStart("Metal Screech", .2f);
		openStarDoorsAnimation.AddChild(lock0Animate);
		Animate topAnimate = new Animate(topStarDoor, 2f, 1f);
		topAnimate.Rotate(starDoorRotation);
		topAnimate.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
		lock0Animate.AddChild(topAnimate);
		Animate bottomAnimate = new Animate(bottomStarDoor, 2f, 1f);
		bottomAnimate.Rotate(-starDoorRotation);
		lock0Animate.AddChild(bottomAnimate);

		starKeyTurningAnimation = new Animate(keys[(int)Key.Star], 1f);
		starKeyTurningAnimation.Rotate(starKeyRotation);
		starKeyTurningAnimation.AnimationChildrenDone = StarKeyTurningDone;
	}

	/// <summary>
	/// Instant counterpart of openStarDoorsAnimation, used on load.
	/// </summary>
	private void SetStarDoorOpen() {
		lock0.transform.Translate(lock0Translation);
		topStarDoor.transform.Rotate(starDoorRotation);
		bottomStarDoor.transform.Rotate(-starDoorRotation);
	}

	/// <summary>
	/// Instant end state of the star key turn and of openGatesAnimation. Each call grows the camera
	/// collider again, by four times in x and y.
	/// </summary>
	private void SetGateOpened() {
		keys[(int)Key.Star].transform.Rotate(starKeyRotation);
		leftGate.transform.Rotate(-gateOpenRotation);
		rightGate.transform.Rotate(gateOpenRotation);
		lock1.transform.Translate(lock1Translation);
		GrowGateCameraViewCollider();
	}

	/// <summary>
	/// Chains the gate opening to the end of the star key turn and returns the camera to the
	/// default view.
	/// </summary>
	private void StarKeyTurningDone(Animate animation) {
		openGatesAnimation.Start();
		if (CameraViewManager.instance.currentCameraView != defaultCameraView) {
			CameraViewManager.instance.ZoomOut();
		}
	}

	/// <summary>
	/// lock1 slides open, then the left gate swings over 12 seconds and the right gate over 10
	/// seconds, with the gate sound starting with the right gate.
	/// </summary>
	private void CreateOpenGatesAnimation() {
		openGatesAnimation = new Animate();
		Animate lock1Animate = new Animate(lock1, 2f);
		lock1Animate.Translate(lock1Translation);
		lock1Animate.PlayFractionatedSfxAtStart("Metal Screech", .2f);
		openGatesAnimation.AddChild(lock1Animate);
		Animate leftAnimate = new Animate(leftGate, 12f);
		leftAnimate.Rotate(-gateOpenRotation);
		lock1Animate.AddChild(leftAnimate);
		Animate rightAnimate = new Animate(rightGate, 10f);
		rightAnimate.AnimationStart = PlayGateSound;
		rightAnimate.Rotate(gateOpenRotation);
		lock1Animate.AddChild(rightAnimate);
	}

	private void PlayGateSound(Animate animation) {
		AudioManager.instance.Play(rightGate);
	}

	// Expand camera view to cover more of gate
	private void GrowGateCameraViewCollider() {
		((BoxCollider)defaultCameraView.collider).size = Utilities.Multiply(((BoxCollider)defaultCameraView.collider).size, new Vector3(4f, 4f, 1f));
	}

	/// <summary>
	/// Triggers the sun orbit view only when the inserted sun key itself is selected.
	/// </summary>
	public override bool GetCameraViewTriggered(CameraView newCameraView, GameObject selectedGameObject) {
		return newCameraView.cameraViewId == CameraViewId.GateSunOrbit && selectedGameObject == keys[(int)Key.Sun] && keysInserted[(int)Key.Sun];
	}

	/// <summary>
	/// Values double as array indexes, so their order must match the per-key array initializers
	/// above.
	/// </summary>
	private enum Key {
		Sun,
		Moon,
		Star
	}
}
