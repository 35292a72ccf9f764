/*
 * Tracks one collectable object and its inventory icon through a small state machine: picked up
 * from the world, flown into an inventory slot, dragged back out, and inserted at a destination in
 * the scene. SetState records a timestamp and notifies StateChange, and Update measures each
 * animation against that timestamp. CanPickUp and CanDrop decide transitions from the enabled
 * flag, the allowed camera views, distance and angle to a destination, and optional custom
 * delegates. Init must run before anything else, and SetGuiRect must set the home slot before any
 * icon flight, because the flights move toward homeGuiRect.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryItem {
	public bool debug = false;
	const float flightTime = 0.5f;
	const float insertionPeriod = 1.0f;
	const float addingPausePeriod = 2.0f;
	const float fadePeriod = 0.25f;
	/// <summary>
	/// Used in Init as both fadeOut.fadeEndFraction and fadeIn.fadeStartFraction, so the fade-in
	/// begins at the point where the fade-out ends.
	/// </summary>
	const float fadePercentage = 0.5f;

	public InventoryItemId inventoryItemId;
	public GameObject gameObject;
	public bool enabled = true;
	public Texture2D icon;
	public Texture2D iconSmall;
	public List<CameraView> pickUpCameraViews = new List<CameraView>();
	public List<CameraView> dropCameraViews = new List<CameraView>();
	public bool includeChildPickUpCameraViews = true;
	public bool includeChildDropCameraViews = true;
	/// <summary>
	/// Rescaled by Utilities.AdjustForScreenRes in Init, and then used as the size of the large
	/// centered icon shown while the item is being added.
	/// </summary>
	Vector2 iconMaxSize = new Vector2(512, 512);
	public GameObject colliderGameObject;
	public GameObject rendererGameObject;
	public Vector3 dropNormal = Vector3.forward;
	public float dropAngleThreshold = 90.0f;

	public Vector3 localStagingOffset = Vector3.zero;
	/// <summary>
	/// Index 0 is always the item's own "Correct Location" marker made in Init.
	/// AddAdditionalPotentialDestination appends further entries, and potentialDestinationHelperIds
	/// is kept parallel to this list.
	/// </summary>
	public List<GameObject> potentialDestinations = new List<GameObject>();
	public List<int> potentialDestinationHelperIds = new List<int>();
	/// <summary>
	/// -1 until CheckNearTarget finds a destination; destinationIndex copies it only when a drop
	/// succeeds, and PositionAtStage and Update index potentialDestinations with it.
	/// </summary>
	public int potentialDestinationIndex = -1;
	public int destinationIndex = -1;

	
	public enum State {
		Outside,
		Adding,
		Inventory,
		Returning,
		Dropped,
		Inserting,
		Placed,
		Loaded
	}
	public delegate void StateChangeDelegate(InventoryItem inventoryItem);
	public State state;
	public StateChangeDelegate StateChange;
	/// <summary>
	/// TimeHelper.time at the last SetState, the zero point for every animation in Update.
	/// </summary>
	public float stateChangeTimestamp;

	/// <summary>
	/// Recomputed by SetState; InventoryManager also toggles it directly while the controller or
	/// journal is open.
	/// </summary>
	public bool drawIcon;
	public Rect currentGuiRect;
	public Rect homeGuiRect {get; private set;}
	Vector2 returnFlightStartPosition;
	public float dropDistanceThreshold;

	/// <summary>
	/// Top-left corner of the centered large icon; only its x and y are used, to build
	/// iconLargeRect.
	/// </summary>
	Vector3 addingStartPosition;
	public Rect iconLargeRect;

	public int helperIndex;
		
	// used to make special overall decisions about picking up and dropping; return true to allow
	public delegate bool CanPickUpDelegate(InventoryItem inventoryItem);
	public delegate bool CanDropDelegate(InventoryItem inventoryItem);
	public CanPickUpDelegate CanPickUpCustom;
	public CanDropDelegate CanDropCustom;

	Fade fadeIn;
	Fade fadeOut;

	/// <summary>
	/// True from the moment a drop is accepted until the item has finished inserting.
	/// </summary>
	public bool InPlace {
		get {
			return (state == State.Dropped || state == State.Inserting || state == State.Placed);
		}
	}

	// constructors
	public InventoryItem(InventoryItemId _inventoryItemId, GameObject _gameObject, Texture2D _icon) {
		// StateChange has no initializer, so this passes null, and localStagingOffset is still
		// Vector3.zero at this point.
		Init(_inventoryItemId, _gameObject, _icon, localStagingOffset, null, null, StateChange);
	}
	public InventoryItem(InventoryItemId _inventoryItemId, GameObject _gameObject, Texture2D _icon, Vector3 _localStagingOffset, CameraView _pickUpCameraView, CameraView _dropCameraView, StateChangeDelegate _StateChange) {
		Init(_inventoryItemId, _gameObject, _icon, _localStagingOffset, _pickUpCameraView, _dropCameraView, _StateChange);
	}
	
	public void Init(InventoryItemId _inventoryItemId, GameObject _gameObject, Texture2D _icon, Vector3 _localStagingOffset, CameraView pickUpCameraView, CameraView dropCameraView, StateChangeDelegate _StateChange) {
		inventoryItemId = _inventoryItemId;
		gameObject = _gameObject;
		icon = _icon;
		localStagingOffset = _localStagingOffset;
		// start the large icon in the center of the screen; flying into the inventory will handle placing it
		iconMaxSize = Utilities.AdjustForScreenRes(iconMaxSize);
		// For example, if the adjusted size stayed 512x512 on a 1920x1080 screen, the icon's
		// top-left corner would be (704, 284).
		addingStartPosition = new Vector2(Screen.width / 2, Screen.height / 2) - iconMaxSize / 2;		
		iconLargeRect = new Rect(addingStartPosition.x, addingStartPosition.y, iconMaxSize.x, iconMaxSize.y);
		if(pickUpCameraView != null) {
			pickUpCameraViews.Add(pickUpCameraView);
		}
		if(dropCameraView != null) {
			dropCameraViews.Add(dropCameraView);
		}
		StateChange = _StateChange;
		// FadeDone chains the two fades: when fadeOut finishes, FadeOutDone starts fadeIn.
		fadeOut = new Fade(Color.black, fadePeriod, 1.5f, FadeType.FadeOut);
		fadeOut.fadeEndFraction = fadePercentage;
		fadeOut.FadeDone = FadeOutDone;
		fadeIn = new Fade(Color.black, fadePeriod, 0, FadeType.FadeIn);
		fadeIn.fadeStartFraction = fadePercentage;
		
		// if there is no game object (e.g. the journal) then there is nothing more to initialize, just return
		if(gameObject == null)
			return;

		// Either of these can be null if no object in the hierarchy has that component; CanPickUp
		// compares the clicked object against colliderGameObject.
		colliderGameObject = FindCollider(gameObject);
		rendererGameObject = FindRenderer(gameObject);
			
		// create a GameObject at the intended destination of the object so we can bring it to either a final resting place (instant inserting) or
		// a staging location (slowly inserting)
		GameObject correctDestinationGameObject = new GameObject(gameObject.name + " Correct Location");
		// Copying the parent, position and rotation pins the marker to the item's starting pose in
		// the same local space, so the item can later be returned exactly there.
		correctDestinationGameObject.transform.parent = gameObject.transform.parent;
		correctDestinationGameObject.transform.position = gameObject.transform.position;
		correctDestinationGameObject.transform.rotation = gameObject.transform.rotation;
		potentialDestinations.Add(correctDestinationGameObject);
		// -1 marks the primary destination as having no helper until
		// AddAdditionalPotentialDestination fills it in.
		potentialDestinationHelperIds.Add(-1);
		
		// Half the length of the bounds extents vector; for extents (0.3, 0.4, 0) the magnitude is
		// 0.5, so the threshold is 0.25. Without a renderer it stays at its default of 0.
		if(rendererGameObject != null)
			dropDistanceThreshold = rendererGameObject.renderer.bounds.extents.magnitude/2;
	}
	
	/// <summary>
	/// Borrows the other item's primary marker and helperIndex as an extra drop target, and tags
	/// slot 0 with this item's own helperIndex. The other item must have been initialized with a
	/// game object, otherwise its list is empty.
	/// </summary>
	public void AddAdditionalPotentialDestination(InventoryItem additionalPotentialDestination) {
		// add the helper index for our primary item
		potentialDestinationHelperIds[0] = helperIndex;
		
		potentialDestinations.Add(additionalPotentialDestination.potentialDestinations[0]);
		potentialDestinationHelperIds.Add(additionalPotentialDestination.helperIndex);		
	}

	// inventory slots have a size that is screen resolution dependent
	public void SetGuiRect(Rect _homeGuiRect) {
		homeGuiRect = _homeGuiRect;
		currentGuiRect = _homeGuiRect;
	}

	// reset the state so it can be started over; some recipes re-use inventory items
	public void Reset() {
		state = State.Outside;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// On success the state passes through Dropped to Inserting in one call, firing StateChange
	/// twice, with the object moved to its staging point in between. On failure the icon starts
	/// flying back to its slot.
	/// </summary>
	public bool CanDrop() {
		bool canDrop = false;
		bool nearTarget = CheckNearTarget();
		bool isAllowableDropCameraView = IsAllowableDropCameraView();
		
		if(enabled && isAllowableDropCameraView && nearTarget && (CanDropCustom == null || CanDropCustom(this))) {
			canDrop = true;
			// potentialDestinationIndex was set just above by CheckNearTarget.
			destinationIndex = potentialDestinationIndex;
			SetState(State.Dropped);
			PositionAtStage();
			SetState(State.Inserting);
		}
		else {
			FlyHome();
		}
		
		return canDrop;
	}
	
	/// <summary>
	/// The first destination inside both the distance and angle thresholds wins, so the primary
	/// marker at index 0 is tested first. An empty list returns false and leaves
	/// potentialDestinationIndex unchanged.
	/// </summary>
	public bool CheckNearTarget() {
		bool nearTarget = false;
		
		for(int i = 0; i < potentialDestinations.Count; ++i) {
			float distance = float.MaxValue;
			float angle = 0;
			Utilities.TargetProximity(IM.position, potentialDestinations[i].transform.position, Utilities.GlobalFromLocalVector(potentialDestinations[i], dropNormal), ref distance, ref angle);
			nearTarget = (distance < dropDistanceThreshold) && (angle < dropAngleThreshold);

			if(nearTarget) {
				potentialDestinationIndex = i;
				break;
			}
		}
		
		return nearTarget;
	}

	// check the conditions for being able to pick the item up into the inventory
	public bool CanPickUp() {
		if(!enabled)
			return false;
			
		bool isAllowablePickUpCameraView = IsAllowablePickUpCameraView();
				
		// The click must hit the object that FindCollider found, which may be a child of
		// gameObject rather than gameObject itself.
		return (state == State.Outside && IM.ClickedObject == colliderGameObject && isAllowablePickUpCameraView && CanPickUpCustomCall());
	}

	// is our current camera view one in which we're allowed to pick up the item?
	bool IsAllowablePickUpCameraView() {		
		if(debug) {
			for(int i = 0; i < pickUpCameraViews.Count; ++i)
				Debug.Log("Allowable camera view " + i + " for " + gameObject.name + ": " + pickUpCameraViews[i].cameraViewGameObject.name);
		}

		// An empty list places no restriction on camera views.
		if(pickUpCameraViews.Count == 0 || pickUpCameraViews.Contains(CameraViewManager.instance.currentCameraView)) {
			if(debug) {
				Debug.Log("Pick up view count: " + pickUpCameraViews.Count + " != 0 or pickUpCameraViews contains " + CameraViewManager.instance.currentCameraView);
			}
			
			return true;
		} 
		else if(includeChildPickUpCameraViews) {
			if(debug) {
				Debug.Log("Children pick-up views allowed");
			}

			for(int i = 0; i < pickUpCameraViews.Count; ++i) {
				if(debug) {
					Debug.Log("Checking if " + CameraViewManager.instance.currentCameraView + " is or is a child of " + pickUpCameraViews[i].cameraViewGameObject.name);
				}
				
				if(CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(pickUpCameraViews[i])) {
					if(debug) {
						Debug.Log("Yes!");
					}
					return true;
				}
			}
		}
		
		return false;
	}

	// is our current camera view one in which we're allowed to drop the item? 
	bool IsAllowableDropCameraView() {
		
		if(debug) {
		
			Debug.Log("Current view: " + CameraViewManager.instance.currentCameraView.cameraViewGameObject.name);
			for(int i = 0; i < dropCameraViews.Count; ++i)
				Debug.Log("Allowable view " + i + ": " + dropCameraViews[i].cameraViewGameObject.name);
		}

		// Same rules as for pick-up: an empty list or an exact match allows the drop, and so does
		// a child view when includeChildDropCameraViews is set.
		if(dropCameraViews.Count == 0 || dropCameraViews.Contains(CameraViewManager.instance.currentCameraView))
			return true;
		else if(includeChildDropCameraViews) {
			for(int i = 0; i < dropCameraViews.Count; ++i) {
				if(CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(dropCameraViews[i]))
					return true;
			}
		}
		
		return false;
	}
	
	bool CanPickUpCustomCall() {
		return (CanPickUpCustom == null || CanPickUpCustom(this));
	}

	// move the object to its staging location so it can be inserted from there
	public void PositionAtStage() {
		// The staging point is localStagingOffset in the destination's local space. With a zero
		// offset it is the destination itself, so inserting shows no movement.
		gameObject.transform.position = potentialDestinations[destinationIndex].transform.TransformPoint(localStagingOffset);
		gameObject.transform.rotation = potentialDestinations[destinationIndex].transform.rotation;
		gameObject.SetActive(true);		
	}

	/// <summary>
	/// Restores the item straight into the inventory with no flight. It passes through Loaded to
	/// Inventory so that listeners see both states, and hides the world object when one exists.
	/// </summary>
	public void LoadIntoInventory() {
		if(debug) {
			Debug.Log("Loading " + gameObject + " into inventory");
		}
		SetState(State.Loaded);
		SetState(State.Inventory);
		if(gameObject != null)
			gameObject.SetActive(false);
	}
	
	public void FlyHome() {
		// fly the image back to its correct inventory position
		returnFlightStartPosition = currentGuiRect.position;
		SetState(State.Returning);
	}
	
	public void FlyIn() {
		// Input stays blocked until the Adding animation in Update completes and turns it back on.
		IM.AllowInput = false;
		SetState(State.Adding);
		gameObject.SetActive(false);
		fadeOut.Start();
	}

	public void Update() {
		// animate the icon while it runs back to its inventory position
		if(state == State.Returning) {
			// For example, 0.25 s after Returning starts, fractionDone is 0.5 before easing. The
			// icon lands in its slot at 0.5 s.
			float fractionDone = (TimeHelper.time - stateChangeTimestamp) / flightTime;
			currentGuiRect.position = Vector2.Lerp(returnFlightStartPosition, homeGuiRect.position, Functions.EaseInOut(Mathf.Clamp01(fractionDone)));
		
			if(fractionDone >= 1.0f)
				SetState(State.Inventory);
		}
		else if(state == State.Adding) {
			// The icon waits at its large centered rect for addingPausePeriod; during that time
			// the fraction is negative and clamps to 0. It then moves and shrinks over flightTime:
			// at 2.25 s the fraction is 0.5, and at 2.5 s it ends.
			float fractionDone = (TimeHelper.time - stateChangeTimestamp - addingPausePeriod) / flightTime;
			float easedFractionDone = Functions.EaseInOut(Mathf.Clamp01(fractionDone));
			currentGuiRect.position = Vector3.Lerp(iconLargeRect.position, homeGuiRect.position, easedFractionDone);
			currentGuiRect.size = Vector2.Lerp(iconLargeRect.size, homeGuiRect.size, easedFractionDone);
			if(fractionDone >= 1.0f) {
				// Snaps to the exact slot rect so that easing leaves no drift.
				currentGuiRect = homeGuiRect;
				SetState(State.Inventory);
				IM.AllowInput = true;
			}
		}
		else if(state == State.Inserting) {
			// The start point is recomputed every frame from the destination, over
			// insertionPeriod, which is 1 s.
			float fractionDone = (TimeHelper.time - stateChangeTimestamp) / insertionPeriod;
			Vector3 startPosition = potentialDestinations[destinationIndex].transform.TransformPoint(localStagingOffset);
			gameObject.transform.position = Vector3.Lerp(startPosition, potentialDestinations[destinationIndex].transform.position, Functions.EaseInOut(Mathf.Clamp01(fractionDone)));
			if(fractionDone >= 1.0f)
				SetState(State.Placed);
		}
	}
	
	/// <summary>
	/// StateChange is invoked before drawIcon is recomputed, so a listener still sees the previous
	/// drawIcon value.
	/// </summary>
	public void SetState(State _state) {
		state = _state;
		stateChangeTimestamp = TimeHelper.time;
		if(StateChange != null)
			StateChange(this);
			
		drawIcon = (state == State.Adding || state == State.Inventory || state == State.Loaded || state == State.Returning);
	}
	
	/// <summary>
	/// Moves the primary marker to the object's current pose, so that pose becomes the correct drop
	/// location.
	/// </summary>
	public void ResetDestination() {
		potentialDestinations[0].transform.position = gameObject.transform.position;
		potentialDestinations[0].transform.rotation = gameObject.transform.rotation;
	}
	
	// find a collider in the GameObject hierarchy starting with the input GameObject
	public GameObject FindCollider(GameObject parent) {
		if(parent.collider != null)
			return parent;
	
		for(int i = 0; i < parent.transform.childCount; ++i) {
			GameObject test = FindCollider(parent.transform.GetChild(i).gameObject);
			if(test != null)
				return test;
		}
		
		return null;
	}
	
	// find a renderer in the GameObject hierarchy starting with the input GameObject
	public GameObject FindRenderer(GameObject parent) {
		if(parent.renderer != null)
			return parent;
	
		for(int i = 0; i < parent.transform.childCount; ++i) {
			GameObject test = FindRenderer(parent.transform.GetChild(i).gameObject);
			if(test != null)
				return test;
		}
		
		return null;
	}
	
	public void AddDropCameraView(CameraView dropCameraView) {
		if(dropCameraView == null) {	
			Debug.Log("Trying to add null drop camera view!");
			return;
		}
		
		dropCameraViews.Add(dropCameraView);
	}
	
	public void AddPickUpCameraView(CameraView pickUpCameraView) {
		if(pickUpCameraView == null) {	
			Debug.Log("Trying to add null pick-up camera view!");
			return;
		}
		
		pickUpCameraViews.Add(pickUpCameraView);
	}
	
	/// <summary>
	/// The small icon is used only in Inventory or Returning, and only when it is set. Otherwise
	/// the large icon is drawn with its alpha following fadeOut's progress until that fade is done,
	/// and the GUI color is restored afterwards.
	/// </summary>
	public void OnGUI() {
		fadeOut.OnGUI();
		fadeIn.OnGUI();
		if(drawIcon) {
			if(iconSmall != null && (state == State.Inventory || state == State.Returning)) {
				GUI.DrawTexture(currentGuiRect, iconSmall, ScaleMode.ScaleToFit, true);
			}
			else {
				Color guiColor = GUI.color;
				if(!fadeOut.done)
					GUI.color = new Color(1f, 1f, 1f, fadeOut.fadeFractionDone);
				GUI.DrawTexture(currentGuiRect, icon, ScaleMode.ScaleToFit, true);
				GUI.color = guiColor;
			}
		}
	}
	
	void FadeOutDone(Fade fade) {
		fadeIn.Start();
		fadeOut.Stop();
	}
}

/// <summary>
/// InventoryManager saves items by the name of this id, so renaming a member changes saved keys.
/// Items with None are saved by transform path instead.
/// </summary>
public enum InventoryItemId {
	None,
	Journal,
	Controller,
	EngineCrank,
	DroneEye1,
	BigFan,
	SmallFan,
	ObeliskBoxKey,
	ObeliskEightButtonKey,
	ObeliskPanel6DoorKey,
	ObeliskPersonKeyGem,
	NuclearPersonKey,
	NuclearRoverKey,
	PneumaticGem,
	RightPillarGem,
	LeftPillarCrankHandle,
	LevitatingCubesKey,
	RoverCamButton0,
	RoverCamButton1,
	RoverCamButton2,
	FourKey1,
	FourKey2,
	FourKey3,
	FourKey4,
	GateMoonKey,
	GateStarKey,
	GateSunKey,
	RuzzleHackKey,
	TopGyroscopeKey,
	TopIrisKey
}
