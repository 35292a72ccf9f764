/*
 * Runs a two-key obelisk puzzle. Each key is an inventory item the player drops into a slot and
 * then turns with a Rotate; the puzzle is solved when both keys count as turned at the moment a
 * rotation stops. DoStart wires up the items, rotators, spring-back animations and a chained
 * rising animation. InventoryItemStateChange reacts to drops and placements, KeyRotated keeps the
 * turned flags and lights in step, and KeyStoppedRotating either solves the puzzle or springs a
 * key back. The inserted and rotated flags are shared by all these paths and persisted through
 * SavedGame; LoadPuzzle depends on the objects DoStart has loaded.
 */
using UnityEngine;

public class ObeliskNuclearPuzzle : Puzzle {
	/// <summary>
	/// Both multipliers scale the item's own dropDistanceThreshold in DoStart, doubling how far
	/// from its slot a key may be released and still count as a drop.
	/// </summary>
	const float roverKeyDropDistanceThresholdMultiplier = 2;
	const float personKeyDropDistanceThresholdMultiplier = 2;
	/// <summary>
	/// Orbit angle in degrees the drone is sent to so it can view the rover key; DoUpdate treats
	/// anything within 5 degrees of it as arrived.
	/// </summary>
	const float desiredOrbitAngle = 240;
	
	const int numDoors = 4;
	
	/// <summary>
	/// Both keys are built with the far staging offset; the rover key switches to the close one
	/// only when it is dropped while the closeup view is current.
	/// </summary>
	Vector3 farStagingDistance = Vector3.forward * 0.1f;
	Vector3 closeStagingDistance = Vector3.forward * 0.02f;
	/// <summary>
	/// Minimum seconds after the rover key is placed before DoUpdate hands the camera back, even if
	/// the drone already sits at the desired angle.
	/// </summary>
	float roverMovingToViewKeyPeriod = 5.0f;
	
	/// <summary>
	/// The two translations and doorRotation are shared by SetObeliskTopUp and the rising
	/// animation, so loading a solved save lands in the same pose the animation ends in.
	/// </summary>
	Vector3 obeliskTopTranslation = Vector3.up * 4.97f;
	Vector3 obeliskBaseTranslation = Vector3.down * 1.65f;

	ObeliskManager obeliskManager;
	
	CameraView personKeyCameraView;
	CameraView roverKeyCameraView;
	CameraView roverKeyCloseupCameraView;
	
	GameObject roverKey;
	GameObject roverKeyPuzzleLocation;
	GameObject roverKeyOriginalParent;
	InventoryItem roverKeyInventoryItem;
	/// <summary>
	/// Inserted means the key has been dropped into its slot; rotated means its rotator is at or
	/// past 95 percent.
	/// </summary>
	bool roverKeyInserted = false;
	Rotate roverKeyRotator;
	GameObject roverKeyLight;
	Animate roverKeyReturnAnimation;
	bool roverKeyRotated = false;
	
	GameObject personKey;
	GameObject personKeyPuzzleLocation;
	GameObject personKeyOriginalParent;
	InventoryItem personKeyInventoryItem;
	bool personKeyInserted = false;
	Rotate personKeyRotator;
	GameObject personKeyLight;
	Animate personKeyReturnAnimation;
	bool personKeyRotated = false;
	
	/// <summary>
	/// Time of the rover key's placement, read against roverMovingToViewKeyPeriod in DoUpdate.
	/// </summary>
	float roverMovingToViewKeyTimestamp;
	bool roverMovingToViewKey = false;
	
	GameObject obeliskTop, obeliskTipTop, obeliskBase;
	Animate obeliskRisingAnimation;
	
	/// <summary>
	/// Filled from the first four children of Door_Frame, so that object needs at least numDoors
	/// children.
	/// </summary>
	GameObject[] doors = new GameObject[numDoors];
	Vector3 doorRotation = Vector3.right * 90;
	
	GameObject obeliskBaseLowerHalf, obeliskWindow, obeliskFilter;
	GameObject obeliskInsideWalls;
	
	
	public override void DoStart() {
		// The cast assumes this puzzle always belongs to a Chapter_2.
		obeliskManager = ((Chapter_2)chapter).obeliskManager;
		GameObject personKeyPrefab = Utilities.LoadGameObject("PersonKeyPuzzle");
		GameObject roverKeyPrefab = Utilities.LoadGameObject("RoverKeyPuzzle");
		// Both key panels point at this same puzzle, each with its own prefab.
		obeliskManager.RegisterPuzzle(ObeliskManager.Panel.PersonKeyPanel, this, personKeyPrefab);
		obeliskManager.RegisterPuzzle(ObeliskManager.Panel.RoverKeyPanel, this, roverKeyPrefab);

		personKeyCameraView = CameraViewManager.instance.GetCameraView(CameraViewId.PersonKeyOrbit);
		roverKeyCameraView = CameraViewManager.instance.GetCameraView(CameraViewId.RoverKeyOrbit);
		roverKeyCloseupCameraView = CameraViewManager.instance.GetCameraView(CameraViewId.RoverKeyPuzzleScrewOrbit);

		roverKey = Utilities.LoadGameObject("RoverKey");
		Utilities.AddBoxCollider(roverKey);
		roverKeyPuzzleLocation = Utilities.LoadGameObject("RoverKey_Hidden_new");
		// Dropping a key reparents it back to this remembered parent and resets its scale to one.
		roverKeyOriginalParent = roverKey.transform.parent.gameObject;
		
		personKey = Utilities.LoadGameObject("PersonKey");
		Utilities.AddBoxCollider(personKey);
		personKeyPuzzleLocation = Utilities.LoadGameObject("PersonKey_Hidden_new");
		personKeyOriginalParent = personKey.transform.parent.gameObject;
		
		roverKeyInventoryItem = new InventoryItem(
			InventoryItemId.NuclearRoverKey,
			roverKey,
			Resources.Load<Texture2D>("InventoryIcons/RoverKey"),
			farStagingDistance,
			((Chapter_2)chapter).obeliskRoverCamPuzzle.defaultCameraView,
			roverKeyCameraView,
			InventoryItemStateChange
		);
		roverKeyInventoryItem.dropNormal = Vector3.forward;
		roverKeyInventoryItem.CanPickUpCustom = CanPickUpKey;
		roverKeyInventoryItem.dropDistanceThreshold *= roverKeyDropDistanceThresholdMultiplier;
		// Only the rover key gets the screw closeup as an extra drop view;
		// InventoryItemStateChange checks for it to pick the staging offset.
		roverKeyInventoryItem.AddDropCameraView(roverKeyCloseupCameraView);
		InventoryManager.instance.Register(roverKeyInventoryItem);

		personKeyInventoryItem = new InventoryItem(
			InventoryItemId.NuclearPersonKey,
			personKey,
			Resources.Load<Texture2D>("InventoryIcons/PersonKey"),
			farStagingDistance,
			((Chapter_2)chapter).obeliskRoverCamPuzzle.defaultCameraView,
			personKeyCameraView,
			InventoryItemStateChange
		);
		personKeyInventoryItem.dropNormal = Vector3.forward;
		personKeyInventoryItem.CanPickUpCustom = CanPickUpKey;
		personKeyInventoryItem.dropDistanceThreshold *= personKeyDropDistanceThresholdMultiplier;
		InventoryManager.instance.Register(personKeyInventoryItem);
		
		// Both rotators turn their key about local forward within 0 to 90 degrees; KeyRotated
		// reads their fractionComplete.
		roverKeyRotator = new Rotate(this, roverKey, Vector3.forward);
		roverKeyRotator.SetLimits(0, 90);
		roverKeyRotator.RotatedCallback = KeyRotated;
		roverKeyRotator.StoppedRotatingCallback = KeyStoppedRotating;
		roverKeyLight = Utilities.LoadGameObject("RoverKeyLight");
		roverKeyReturnAnimation = new Animate(roverKey);
		// The target is the key's local rotation as loaded here, so the spring-back always returns
		// the key to its starting angle, at velocity 180.
		roverKeyReturnAnimation.RotateAtVelocity(roverKey.transform.localRotation, 180);
		roverKeyReturnAnimation.AnimationStart = ReturnAnimationStart;
		roverKeyReturnAnimation.AnimationDone = ReturnAnimationDone;

		personKeyRotator = new Rotate(this, personKey, Vector3.forward);
		personKeyRotator.SetLimits(0, 90);
		personKeyRotator.RotatedCallback = KeyRotated;
		personKeyRotator.StoppedRotatingCallback = KeyStoppedRotating;
		personKeyLight = Utilities.LoadGameObject("PersonKeyLight");
		personKeyReturnAnimation = new Animate(personKey);
		personKeyReturnAnimation.RotateAtVelocity(personKey.transform.localRotation, 180);
		personKeyReturnAnimation.AnimationStart = ReturnAnimationStart;
		personKeyReturnAnimation.AnimationDone = ReturnAnimationDone;
		
		obeliskTop = Utilities.LoadGameObject("Obelisk Base/Obelisk");
		obeliskTipTop = Utilities.LoadGameObject("CircleShapesPuzzle");
		obeliskBase = Utilities.LoadGameObject("Obelisk Base");

		GameObject doorFrame = Utilities.LoadGameObject("Door_Frame");
		
		for (int i=0; i < numDoors; i++) {
			doors[i] = doorFrame.transform.GetChild(i).gameObject;
		}
		
		// Must follow the loading of the doors and obelisk objects, because the animation captures
		// them when it is built.
		CreateObeliskRisingAnimation();
		
		obeliskBaseLowerHalf = Utilities.LoadGameObject("Base_Bottom");
		obeliskWindow = Utilities.LoadGameObject("Window");
		obeliskFilter = Utilities.LoadGameObject("Filter");
		obeliskInsideWalls = Utilities.LoadGameObject("Inside_Walls");
	}
	
	public override void LoadPuzzle() {
		roverKeyInserted = SavedGame.Get(this, "roverKeyInserted", false);
		// A key that is neither inserted nor carried is moved to its hidden placeholder, taking
		// its parent, pose and scale; the placeholder is then hidden either way.
		if (!roverKeyInserted && roverKeyInventoryItem.state != InventoryItem.State.Inventory) {
			roverKey.transform.parent = roverKeyPuzzleLocation.transform.parent;
			Utilities.CopyPositionRotation(roverKeyPuzzleLocation, roverKey);
			roverKey.transform.localScale = roverKeyPuzzleLocation.transform.localScale;
		}
		roverKeyPuzzleLocation.SetActive(false);
		personKeyInserted = SavedGame.Get(this, "personKeyInserted", false);
		if (!personKeyInserted && personKeyInventoryItem.state != InventoryItem.State.Inventory) {
			personKey.transform.parent = personKeyPuzzleLocation.transform.parent;
			Utilities.CopyPositionRotation(personKeyPuzzleLocation, personKey);
			personKey.transform.localScale = personKeyPuzzleLocation.transform.localScale;
		}
		personKeyPuzzleLocation.SetActive(false);
		roverKeyRotated = SavedGame.Get(this, "roverKeyRotated", false);
		// The setters restore the flags and also refresh the key lights, which depend on the
		// inserted flags read above.
		SetRoverKeyRotated(roverKeyRotated);
		personKeyRotated = SavedGame.Get(this, "personKeyRotated", false);
		SetPersonKeyRotated(personKeyRotated);
		roverKeyRotator.Load();
		personKeyRotator.Load();
		
		// Does nothing unless a key is inserted and the current view is one of the key orbits.
		MoveRoverToViewKey(true);
		
		// A solved puzzle jumps straight to the end pose and clears the base puzzles; an unsolved
		// one keeps the top hidden until the rising animation starts.
		if (solved) {
			SetObeliskTopUp();
			DisableAllBasePuzzles(null);
		} else {
			SetObeliskTopActive(false);
		}
		// The top camera views are reopened only while the top gyroscope puzzle is still
		// unfinished.
		if (solved && ((Chapter_2)chapter).topGyroscopePuzzle.Done() == false) {
			AllowObeliskTopCameraViews(true);
		}
	}
	
	public override void SavePuzzle() {
		SavedGame.Set(this, "roverKeyInserted", roverKeyInserted);
		SavedGame.Set(this, "personKeyInserted", personKeyInserted);
		SavedGame.Set(this, "roverKeyRotated", roverKeyRotated);
		SavedGame.Set(this, "personKeyRotated", personKeyRotated);
		// Rotator angles are saved beside the flags, so a half-turned key is restored where it was
		// left.
		roverKeyRotator.Save();
		personKeyRotator.Save();
	}
	
	public override void ResetPuzzle() {
		SavedGame.DeleteKey(this, "roverKeyInserted");
		SavedGame.DeleteKey(this, "personKeyInserted");
		SavedGame.DeleteKey(this, "roverKeyRotated");
		SavedGame.DeleteKey(this, "personKeyRotated");
		roverKeyRotator.Reset();
		personKeyRotator.Reset();
	}

	public override void DoActiveUpdate() {
		roverKeyRotator.ActiveUpdate();
		personKeyRotator.ActiveUpdate();
	}
	
	public override void DoUpdate() {
		roverKeyRotator.Update();
		personKeyRotator.Update();
		roverKeyReturnAnimation.Update();
		personKeyReturnAnimation.Update();
		obeliskRisingAnimation.Update();
		// Both conditions must hold. For example, placed at time 10, control returns no sooner
		// than just after 15, and only once DeltaAngle puts the drone within 5 degrees either side
		// of 240, wrapping around 0. Until then the camera keeps turning toward the drone.
		if (roverMovingToViewKey) {
			if (TimeHelper.time > roverMovingToViewKeyTimestamp + roverMovingToViewKeyPeriod &&
				Mathf.Abs(Mathf.DeltaAngle(desiredOrbitAngle, DroneBehavior.instance.GetCurrentAngleAroundOrbit()))<5) {
				chapter.cameraController.enabled = true;
				chapter.cameraController.TransitionToClosestPoint(CameraViewManager.instance.currentCameraView.cameraViewGameObject);
				roverMovingToViewKey = false;
				// Re-enables the input that was blocked when the rover key was dropped.
				IM.AllowInput = true;
			} else {
				TrackDrone();
			}
		}
	}
	
	/// <summary>
	/// Dropped marks the key inserted and reparents it; for the rover key it also blocks input.
	/// Placed lights the key and, for the rover key, starts the drone-viewing sequence that
	/// DoUpdate finishes.
	/// </summary>
	void InventoryItemStateChange(InventoryItem inventoryItem) {
		if (inventoryItem.state == InventoryItem.State.Dropped) {
			if (inventoryItem == roverKeyInventoryItem) {
				IM.AllowInput = false;
				roverKeyInserted = true;
				roverKey.transform.parent = roverKeyOriginalParent.transform;
				roverKey.transform.localScale = Vector3.one;
				obeliskManager.SetCubby(ObeliskManager.CubbyPuzzles.PersonKeyCubby, 1, 1);
				if (CameraViewManager.instance.currentCameraView == roverKeyCloseupCameraView) {
					// Keeps the key close in front of the camera when it is dropped from the screw
					// closeup rather than from the wider orbit view.
					inventoryItem.localStagingOffset = closeStagingDistance;
				}
			} else if (inventoryItem == personKeyInventoryItem) {
				personKeyInserted = true;
				personKey.transform.parent = personKeyOriginalParent.transform;
				personKey.transform.localScale = Vector3.one;
				// Window sliders are locked once the person key is in.
				obeliskManager.AllowWindowSliders(false);
			}
		} else if (inventoryItem.state == InventoryItem.State.Placed) {
			if (inventoryItem == roverKeyInventoryItem) {
				UpdateRoverKeyLight();
				roverMovingToViewKey = true;
				roverMovingToViewKeyTimestamp = TimeHelper.time;
				// The camera controller stays off until DoUpdate sees the drone arrive; meanwhile
				// TrackDrone steers the camera directly.
				chapter.cameraController.enabled = false;
				DroneBehavior.instance.SetDesiredAngleAroundOrbit(desiredOrbitAngle);
				Controller.ZoomCamera(roverKey, true);
			} else if (inventoryItem == personKeyInventoryItem) {
				UpdatePersonKeyLight();
			}
		}
	}
	
	/// <summary>
	/// Neither key can be picked up until the rover cam puzzle is Done.
	/// </summary>
	bool CanPickUpKey(InventoryItem inventoryItem) {
		return ((Chapter_2)chapter).obeliskRoverCamPuzzle.Done();
	}
	
	void TrackDrone() {
		//smoothly track drone
		Quaternion cameraLookAtWantedRotation = Quaternion.LookRotation(DroneBehavior.instance.gameObject.transform.position - Camera.main.transform.position);
		cameraLookAtWantedRotation.x = 0;
		cameraLookAtWantedRotation.z = 0;
		// The slerp factor deltaTime times 2 moves the camera a fraction of the way each frame,
		// about 3 percent at 60 fps, so it eases toward the drone.
		Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, cameraLookAtWantedRotation, Time.deltaTime * 2f);
	}
	
	public override void DebugSetSolved(bool _solved) {
		base.DebugSetSolved(_solved);
		// Only when this is the chapter's debug puzzle and it is being unsolved: both keys are put
		// in the inventory and the rover key panel is opened.
		if (!solved && chapter.debugPuzzle == this) {
			InventoryManager.instance.DebugAdd(roverKeyInventoryItem);
			InventoryManager.instance.DebugAdd(personKeyInventoryItem);
			obeliskManager.SetWindowPanel(ObeliskManager.Panel.RoverKeyPanel);
		}
	}

	/// <summary>
	/// The same 0.95 threshold sets and clears each flag, so a key wobbling around it toggles its
	/// light. Assuming fractionComplete spans the 0 to 90 limits, the threshold is 85.5 degrees.
	/// </summary>
	void KeyRotated(Rotate rotator, float degrees) {
		if (rotator == roverKeyRotator) {
			if (!roverKeyRotated && rotator.fractionComplete >= 0.95f) {
				SetRoverKeyRotated(true);
			} else if (roverKeyRotated && rotator.fractionComplete < 0.95f) {
				SetRoverKeyRotated(false);
			}
		} else if (rotator == personKeyRotator) {
			if (!personKeyRotated && rotator.fractionComplete >= 0.95f) {
				SetPersonKeyRotated(true);
			} else if (personKeyRotated && rotator.fractionComplete < 0.95f) {
				SetPersonKeyRotated(false);
			}
		}
	}
	
	/// <summary>
	/// Solving is checked only when a rotation ends. Otherwise a released rover key always springs
	/// back, while a released person key stays turned once past the threshold. So the person key
	/// must be turned first and left, and then the rover key turned.
	/// </summary>
	void KeyStoppedRotating(Rotate rotator) {
		if (personKeyRotated && roverKeyRotated) {
			solved = true;
			Controller.HideController();
			SetObeliskTopActive(true);
			obeliskRisingAnimation.Start();
			((Chapter_2)chapter).obeliskCombinationPuzzle.AllowObeliskBaseCameraViews(false);
			AllowObeliskTopCameraViews(true);
		} else if (rotator == roverKeyRotator) {
			SetRoverKeyRotated(false);
			roverKeyReturnAnimation.Start();
		} else if (rotator == personKeyRotator) {
			if (!personKeyRotated) {
				personKeyReturnAnimation.Start();
			}
		}
	}
	
	void SetRoverKeyRotated(bool _roverKeyRotated) {
		roverKeyRotated = _roverKeyRotated;
		UpdateRoverKeyLight();
	}
	
	/// <summary>
	/// Green when turned, red when inserted but not turned, clear otherwise; both the material and
	/// the chapter lighting interface are updated.
	/// </summary>
	void UpdateRoverKeyLight() {
		if (roverKeyRotated) {
			roverKeyLight.renderer.material.color = Color.green;
			aldaNor_LightingInterface_Ch2.ToggleLight_RoverKey(aldaNor_LightingInterface_Ch2.Chapter2LightState.GreenOn);
		} else if (roverKeyInserted) {
			roverKeyLight.renderer.material.color = Color.red;
			aldaNor_LightingInterface_Ch2.ToggleLight_RoverKey(aldaNor_LightingInterface_Ch2.Chapter2LightState.RedOn);
		} else {
			roverKeyLight.renderer.material.color = Color.clear;
			aldaNor_LightingInterface_Ch2.ToggleLight_RoverKey(aldaNor_LightingInterface_Ch2.Chapter2LightState.Off);
		}
	}
	
	void SetPersonKeyRotated(bool _personKeyRotated) {
		personKeyRotated = _personKeyRotated;
		UpdatePersonKeyLight();
	}
	
	void UpdatePersonKeyLight() {
		if (personKeyRotated) {
			personKeyLight.renderer.material.color = Color.green;
			aldaNor_LightingInterface_Ch2.ToggleLight_PersonKey(aldaNor_LightingInterface_Ch2.Chapter2LightState.GreenOn);
		} else if (personKeyInserted) {
			personKeyLight.renderer.material.color = Color.red;
			aldaNor_LightingInterface_Ch2.ToggleLight_PersonKey(aldaNor_LightingInterface_Ch2.Chapter2LightState.RedOn);
		} else {
			personKeyLight.renderer.material.color = Color.clear;
			aldaNor_LightingInterface_Ch2.ToggleLight_PersonKey(aldaNor_LightingInterface_Ch2.Chapter2LightState.Off);
		}
	}
	
	/// <summary>
	/// Blocks input for the spring-back so the key cannot be grabbed mid-animation.
	/// </summary>
	void ReturnAnimationStart(Animate animation) {
		IM.AllowInput = false;
	}
	
	/// <summary>
	/// Both key animations share this callback, so both rotators resync their degrees from the
	/// keys' actual rotations before input returns.
	/// </summary>
	void ReturnAnimationDone(Animate animation) {
		roverKeyRotator.SetCurrentDegreesFromObjectRotation();
		personKeyRotator.SetCurrentDegreesFromObjectRotation();
		IM.AllowInput = true;
	}
	
	public override void EndEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
		MoveRoverToViewKey(true);
	}

	public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
		// Leaving to the parent of the person key view while unsolved un-turns the person key and
		// springs it back, so it cannot stay turned from a distance.
		if (personKeyInserted && newCameraView == personKeyCameraView.parent && !solved) {
			SetPersonKeyRotated(false);
			personKeyReturnAnimation.Start();
		}
	}
	
	public override void EndLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
		// Leaving hands the drone back to realtime orbit updates and undoes the camera zoom.
		MoveRoverToViewKey(false);
	}
	
	void MoveRoverToViewKey(bool turnOn) {
		// With no key inserted, neither entering nor leaving touches the drone or the camera zoom.
		if (personKeyInserted || roverKeyInserted) {
			if (turnOn) {
				if (CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(roverKeyCameraView) ||
					CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(personKeyCameraView)) {
					DroneBehavior.instance.SetDesiredAngleAroundOrbit(desiredOrbitAngle);
					Controller.ZoomCamera(roverKey, true);
				}
			} else {
				DroneBehavior.instance.SetUpdateRoverOrbitInRealtime();
				Controller.UnZoomCamera();
			}
		}
	}
	
	public override bool GetCameraViewTriggered(CameraView newCameraView, GameObject selectedGameObject) {
		// A view change is triggered only by selecting the rover key after it has been inserted.
		return roverKeyInserted && selectedGameObject == roverKey;
	}
	
	/// <summary>
	/// The instant form of the rising animation. Translate and Rotate are relative, so this assumes
	/// the objects start in their lowered pose.
	/// </summary>
	void SetObeliskTopUp() {
		obeliskTop.transform.Translate(obeliskTopTranslation);
		obeliskBase.transform.Translate(obeliskBaseTranslation);
		for (int i=0; i<numDoors; i++) {
			doors[i].transform.Rotate(doorRotation);
		}
	}
	
	void SetObeliskTopActive(bool active) {
		obeliskTop.SetActive(active);
		obeliskInsideWalls.SetActive(active);
	}
	
	void StartObeliskAnimation(Animate animation) {
		// Zooms out when the rise begins so the whole obelisk is in view.
		CameraViewManager.instance.ZoomOut(CameraMovementTypes.TransitionToClosestPoint);
	}
	
	void UpdateManualCameraFollow(Animate animation) {
		Quaternion cameraLookAtWantedRotation = Quaternion.LookRotation(obeliskTipTop.transform.position - Camera.main.transform.position);
		// Clamps the pitch so the camera never aims below 10 degrees upward. For example, a wanted
		// pitch of 20 (looking down) becomes 350 (10 up), while 300 (60 up) is kept.
		if (cameraLookAtWantedRotation.eulerAngles.x < 180 || cameraLookAtWantedRotation.eulerAngles.x > 350) {
			cameraLookAtWantedRotation = Quaternion.Euler(350, 
				cameraLookAtWantedRotation.eulerAngles.y, cameraLookAtWantedRotation.eulerAngles.z);
		}
		Camera.main.transform.rotation = Quaternion.Slerp(
			Camera.main.transform.rotation, cameraLookAtWantedRotation, Time.deltaTime * 2);
	}
	
	void EndObeliskAnimation(Animate animation) {
		chapter.cameraController.TransitionToClosestPoint(CameraViewManager.instance.currentCameraView.cameraViewGameObject);
	}
	
	void CreateObeliskRisingAnimation() {
		//Populates the obeliskRisingAnimation member variable, which contains a hierarchy of animations so that
		//the two halves of the obelisk and its doors animate in the correct order
		obeliskRisingAnimation = new Animate(null, 0f, 1f);
		obeliskRisingAnimation.AnimationStart = Animate.DisallowInput;
		obeliskRisingAnimation.AnimationStart += StartObeliskAnimation;
		obeliskRisingAnimation.AnimationChildrenDone = Animate.AllowInput;
		obeliskRisingAnimation.AnimationChildrenDone += EndObeliskAnimation;
		
		Animate obeliskBaseAnimation = new Animate(obeliskBase, 3f);
		// The base puzzles and lower-half objects are switched off when the 3 second base move
		// completes.
		obeliskBaseAnimation.AnimationDone = DisableAllBasePuzzles;
		obeliskBaseAnimation.Translate(obeliskBaseTranslation);
		obeliskRisingAnimation.AddChild(obeliskBaseAnimation);
		
		Animate doorAnimation = null;
		// Every door animation is a child of the base animation. doorAnimation ends up holding
		// only the last door, which the top animation hangs from; numDoors must be at least 1 or
		// AddChild below has no target.
		for (int i=0; i<numDoors; i++) {
			Animate currentDoorAnimation = new Animate(doors[i], 2f);
			currentDoorAnimation.Rotate(doorRotation);
			obeliskBaseAnimation.AddChild(currentDoorAnimation);
			doorAnimation = currentDoorAnimation;
		}
		
		Animate obeliskTopAnimation = new Animate(obeliskTop, 5f);
		// For the 5 seconds of the top's rise, the camera controller is off and
		// UpdateManualCameraFollow aims the camera at the obelisk tip.
		obeliskTopAnimation.AnimationStart = StartManualCameraFollow;
		obeliskTopAnimation.AnimationUpdate = UpdateManualCameraFollow;
		obeliskTopAnimation.AnimationDone = EndManualCameraFollow;
		
		obeliskTopAnimation.Translate(obeliskTopTranslation);
		doorAnimation.AddChild(obeliskTopAnimation);
	}
	
	/// <summary>
	/// Runs as the base animation's Done callback, and directly with null from LoadPuzzle when the
	/// puzzle is already solved.
	/// </summary>
	void DisableAllBasePuzzles(Animate animation) {
		obeliskManager.DisableAllBasePuzzles();
		obeliskBaseLowerHalf.SetActive(false);
		obeliskWindow.SetActive(false);
		obeliskFilter.SetActive(false);
		for (int i=6; i<12; i++) {	//glyphs 6-11 are part of the Obelisk Nuclear puzzle
			obeliskManager.glyphs[i].SetActive(false);
		}
	}
	
	void StartManualCameraFollow(Animate animation) {
		// Turned back on in EndManualCameraFollow when the top animation is done.
		chapter.cameraController.enabled = false;
		
	}
	void EndManualCameraFollow(Animate animation) {
		chapter.cameraController.enabled = true;
	}
	
	/// <summary>
	/// Opens or closes the slats, iris and gyroscope views on the obelisk top, together with their
	/// descendant views.
	/// </summary>
	public void AllowObeliskTopCameraViews(bool allow) {
		CameraViewManager.instance.GetCameraView(CameraViewId.TopSlatsOrbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.TopIrisOrbit).AllowViewAndDescendents(allow);
		CameraViewManager.instance.GetCameraView(CameraViewId.TopGyroscopeOrbit).AllowViewAndDescendents(allow);
	}
}
