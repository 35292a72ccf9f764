/*
 * Static input manager: Update runs once per frame to read the mouse or the touches into InputData
 * objects keyed by finger id, and picks one of them as the primary input that the static
 * properties below read from. On the mouse path that object is registered once under id 0. On the
 * touch path the primary stays on the same finger while that finger is down. Update also saves the
 * game once input has been idle long enough, sets clicked objects on down frames, and detects a
 * two-finger pinch. SetModal and the owner list decide which callers GetInputConsumed reports as
 * blocked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//input management (as if it weren't obvious)
public class IM
{
	/// <summary>
	/// Used as 0.2 × 4, so a pinch needs the fingers closer than 0.8 of their starting distance.
	/// </summary>
	const float fractionOfInitialDistanceForPinch = 0.2f;
	/// <summary>
	/// Degrees between the two fingers' total movement vectors; above this they are moving in
	/// roughly opposite directions.
	/// </summary>
	const float minAngleForPinch = 135;
	
	/// <summary>
	/// Seconds with no input before SavedGame.Save runs; it runs once per idle period.
	/// </summary>
	const float saveGameAfterNoInput = 3;

	public IM ()
	{
	}
	
	public enum Phase
	{
		None,
		DownThisFrame,
		Dragging,
		UpThisFrame,
	}

	//accessible interface
	public static bool multiTouchEnabled = Input.multiTouchEnabled;
	/// <summary>
	/// Primary input; on the touch path it is reassigned every frame.
	/// </summary>
	public static InputData input = new InputData ();
	public static Dictionary<int ,InputData> inputs = new Dictionary<int, InputData> ();
	/// <summary>
	/// Finger id of last frame's primary input; noFingerId also means the mouse entry has not been
	/// added yet.
	/// </summary>
	public static int previousFingerId = InputData.noFingerId;
	static float inputTimestamp = 0;
	static bool savedGame = false;
	
	//program interface
	static bool allowInput = true;

	public static bool pinching = false;
	public static bool pinchThisFrame = false;
	
	//other control
	protected static bool debug = false;

	//input methods
	public static bool isTouch = SystemInfo.deviceType == DeviceType.Handheld;

	//modal operation things
	static bool isModal = false;
	/// <summary>
	/// Index 0 is the owner that started the modal state and the only one that can end it.
	/// </summary>
	static List<object> modalOwners = new List<object> ();

	/// <summary>
	/// Empty InputData that becomes the primary input on frames with no touches.
	/// </summary>
	static InputData noTouchInputData = new InputData ();
	
	public static void Update ()
	{
		if (!allowInput) {
			return;
		}

		if (Input.mousePresent && !isTouch) {
			input.SetViaMouse ();

			if (previousFingerId == InputData.noFingerId) {
				previousFingerId = 0;
				inputs.Add (previousFingerId, input);
			}

			if (input.phase != IM.Phase.None) {
				savedGame = false;
				inputTimestamp = Time.time;
			}
		} else {
			// Starts from the empty object, so with no touches the primary input has no data.
			input = noTouchInputData;

			//get all finger ids that are currently down, and then find the previous input, but add and update all of them to the inputs list
			bool foundPreviousInput = false;

			foreach (Touch currentTouch in Input.touches) {
				//current input that we're setting
				int fingerId = currentTouch.fingerId;
				InputData currentInputData = null;

				if (inputs.ContainsKey (fingerId)) {
					//set it
					currentInputData = inputs [fingerId];
					currentInputData.Set (currentTouch);
				} else {
					//add it
					currentInputData = new InputData (currentTouch);
					inputs [fingerId] = currentInputData;
				}

				// If the primary touch lifts this frame and a new touch lands within 65 baseline
				// pixels, the new touch is copied into the primary, so the tap is not lost.
				if (input.upThisFrame && (currentInputData.downThisFrame && Vector2.Distance (input.guiPosition, currentInputData.guiPosition) < Utilities.AdjustForScreenRes (65, new Vector2(Constants.AndroidBaselineWidth, Constants.AndroidBaselineHeight)))) {
					//set the up to the down as to not lose the press, because the input system chooses the last touch (and so it looks like there was no
					//click).  this assumes the user has their finger relatively still at the end of the click, to catch close clicks.
					input.Set (currentTouch);
				}
				
				// Input follows each touch until it reaches last frame's finger, then stops.
				// Example: touches 3, 5, 7 with previous 5 gives 5; with previous 9 gives 7.
				if (!foundPreviousInput) {

					input = inputs [fingerId];

					if (fingerId == previousFingerId) {
						foundPreviousInput = true;
					} 
				}
			}
			
			// With no touches this takes the empty object's finger id.
			previousFingerId = input.fingerId;

			if (Input.touchCount > 0) {
				savedGame = false;
				inputTimestamp = Time.time;
			}
		}

		// savedGame is cleared whenever there is input, so the save repeats once per idle period.
		if (!savedGame && Time.time > inputTimestamp + saveGameAfterNoInput) {
			SavedGame.Save ();
			savedGame = true;
		}

		//assigning the clicked objects for all the inputs
		Camera currentCamera = Controller.GetPrimaryCamera ();
		// clickedObject is only set on the down frame, and only inside the image rect while
		// Controller.Open is true; on all other frames it is null.
		foreach (int i in inputs.Keys) {
			//if the input is up and within the game area, assign the clicked object
			bool inside = !Controller.Open || Controller.effectiveImageRect.Contains (inputs [i].guiPosition);
			if (inputs [i].downThisFrame && inside) {
				inputs [i].clickedObject = Utilities.GetClickedGameObject (inputs [i].position, currentCamera);
			} else {
				inputs [i].clickedObject = null;
			}
		}

		//and pinching
		pinchThisFrame = false;
		// The pinch ends when the primary input lifts.
		if (pinching && upThisFrame) {
			pinching = false;
		} else if (!pinching && Input.touchCount == 2) {
			// Example: fingers that start 500 apart and move apart at more than 135° trigger a
			// pinch once they are under 400 apart.
			InputData first = IM.inputs [Input.touches [0].fingerId];
			InputData second = IM.inputs [Input.touches [1].fingerId];
			if (Vector3.Angle (first.deltaPositionTotal, second.deltaPositionTotal) > minAngleForPinch) {
				float dist = Vector2.Distance (first.downPosition, second.downPosition);
				float curDist = Vector2.Distance (first.position, second.position);
				if (curDist < dist * fractionOfInitialDistanceForPinch * 4) {
					pinching = true;
					pinchThisFrame = true;
				}
			}
		}
	}

	public static void Reset ()
	{
		allowInput = true;
		isModal = false;
	}

	/// <summary>
	/// Starting a modal state replaces the owner list. A second start while modal is ignored, and
	/// an end request from any owner but the first is ignored.
	/// </summary>
	public static void SetModal (bool modal, object owner)
	{
		if (modal && !isModal) {
			isModal = true;
			modalOwners.Clear ();
			modalOwners.Add (owner);
		} else if (!modal && isModal && modalOwners [0] == owner) {
			isModal = false;
		}
	}

	/// <summary>
	/// Lets an existing owner bring in sub-owners, which can then add their own.
	/// </summary>
	public static void AddModalOwner (object owner, object subOwner)
	{
		if (modalOwners.Contains (owner)) {
			modalOwners.Add (subOwner);
		}
	}

	public static bool GetInputConsumed (object modalOwner)
	{
		// Owners in the list are not blocked by the modal state, but a consumed flag on the input
		// still applies to them.
		return (isModal && !modalOwners.Contains (modalOwner)) || input.inputConsumed;
	}

	public static bool InputConsumed {
		get {
			// Ignores owners, so any modal state reports the input as consumed.
			return isModal || input.inputConsumed;
		}
		set {
			input.inputConsumed = value;
		}
	}

	public static bool AllowInput {
		get {
			return allowInput;
		}
		set {
			allowInput = value;
		}
	}

	public static GameObject ClickedObject {

		get {
			return input != null ? input.clickedObject : null;
		}
	}

	public static Vector3 position {
		get {
			return input.position;
		}
	}
	public static Vector2 guiPosition {
		get {
			return input.guiPosition;
		}
	}
	
	public static IM.Phase phase {
		get {
			return input.phase;
		}
	}
	
	public static Vector3 deltaPosition {
		get {
			return input.deltaPosition;
		}
	}
	public static Vector2 deltaGuiPosition {
		get {
			// Negates y to match the axis direction of guiPosition, as the other Gui deltas below
			// do.
			return new Vector2 (input.deltaPosition.x, -input.deltaPosition.y);
		}
	}
	public static Vector3 deltaPositionScaled {
		get {
			return input.DeltaPositionScaled;
		}
	}
	public static Vector2 deltaGuiPositionScaled {
		get {
			return new Vector2 (input.DeltaPositionScaled.x, -input.DeltaPositionScaled.y);
		}
	}
	
	public static bool doubleClick {
		get {
			return input.doubleClick;
		}
	}
	
	public static Vector3 downPosition {
		get {
			return input.downPosition;
		}
	}
	
	public static Vector3 deltaPositionTotal {
		get {
			return input.deltaPositionTotal;
		}
	}
	public static Vector2 deltaGuiPositionTotal {
		get {
			return new Vector2 (input.deltaPositionTotal.x, -input.deltaPositionTotal.y);
		}
	}
	public static Vector3 deltaPositionTotalScaled {
		get {
			return input.DeltaPositionTotalScaled;
		}
	}
	public static Vector2 deltaGuiPositionTotalScaled {
		get {
			return new Vector2 (input.DeltaPositionTotalScaled.x, -input.DeltaPositionTotalScaled.y);
		}
	}
	
	public static float downTime {
		get {
			return input.downTime;
		}
	}
	
	public static float deltaTimeTotal {
		get {
			return input.deltaTimeTotal;
		}
	}

	public static bool downThisFrame {
		get {
			return input.downThisFrame;
		}
	}

	public static bool dragging {
		get {
			return input.dragging;
		}
	}

	public static bool upThisFrame {
		get {
			return input.upThisFrame;
		}
	}
}
