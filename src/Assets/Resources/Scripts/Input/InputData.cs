/*
 * Holds one pointer's state for a frame, filled from either a Unity Touch or the left mouse
 * button, both mapped onto the same phase values. SetSharedInfo then derives the per-frame flags
 * and the values that span a press: down position and time, total drag offset and time, and a
 * double-click flag raised when a press comes within 0.3 seconds of the previous one.
 * Set(InputData) copies all of this state from another instance, and the scaled properties give
 * movement as fractions of the screen size.
 */
using UnityEngine;

public class InputData
{
	/// <summary>
	/// Starting fingerId of a new instance, kept distinct from noFingerId.
	/// </summary>
	public static int placeholderFingerId = -2;
	public static int noFingerId = -1;
	const float doubleClickDuration = 0.3f;

	enum Type
	{
		Unknown,
		Mouse,
		Touchscreen
	}

	Type type;

	public int fingerId = placeholderFingerId;
	public Vector3 position = Vector3.zero;
	public IM.Phase phase;
	public Vector3 deltaPosition = Vector3.zero;
	public bool doubleClick;
	public bool inputConsumed;
	public Vector3 downPosition = Vector3.zero;
	public Vector3 deltaPositionTotal = Vector3.zero;
	public float downTime;
	public float deltaTimeTotal;
	public bool downThisFrame;
	public bool dragging;
	public bool upThisFrame;
	public GameObject clickedObject;

	public Vector2 guiPosition {
		get {
			// Unity screen input has its origin at the bottom left and GUI coordinates start at
			// the top left, so y is flipped; e.g. y 100 on a 1080-high screen gives 980.
			return new Vector2 (position.x, Screen.height - position.y);
		}
	}

	public InputData ()
	{
	}

	public InputData (Touch touch)
	{
		fingerId = touch.fingerId;
		Set (touch);
	}

	public InputData (InputData touch)
	{
		fingerId = 0;
		Set (touch);
	}
	
	public void Reset ()
	{
		phase = IM.Phase.None;
		doubleClick = false;
		// Reset marks the input as consumed, while SetSharedInfo clears that flag, so a reset
		// instance reads as already handled until the next Set.
		inputConsumed = true;
		downThisFrame = false;
		dragging = false;
		upThisFrame = false;
	}
	
	public void Set (InputData touch)
	{
		fingerId = touch.fingerId;
		type = touch.type;
		position = touch.position;
		phase = touch.phase;
		deltaPosition = touch.deltaPosition;
		doubleClick = touch.doubleClick;
		inputConsumed = touch.inputConsumed;
		downPosition = touch.downPosition;
		deltaPositionTotal = touch.deltaPositionTotal;
		downTime = touch.downTime;
		deltaTimeTotal = touch.deltaTimeTotal;
		downThisFrame = touch.downThisFrame;
		dragging = touch.dragging;
		upThisFrame = touch.upThisFrame;
	}

	public void Set (Touch touch)
	{
		type = Type.Touchscreen;
		
		// The delta is taken against the stored position before it is overwritten, so the first
		// touch after construction is measured from Vector3.zero.
		deltaPosition = (Vector3)touch.position - position;//could also use touch.deltaPosition
		position = touch.position;
		if (touch.phase == TouchPhase.Began) {
			phase = IM.Phase.DownThisFrame;
		} else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
			phase = IM.Phase.Dragging;
		} else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
			phase = IM.Phase.UpThisFrame;
		} else {
			phase = IM.Phase.None;
		}
		SetSharedInfo ();
	}
	
	public void SetViaMouse ()
	{
		type = Type.Mouse;
		
		Vector3 previousPosition = position;
		
		position = Input.mousePosition;
		// GetMouseButtonDown is checked before GetMouseButton because the button also counts as
		// held on the frame it goes down.
		if (Input.GetMouseButtonDown (0)) {
			phase = IM.Phase.DownThisFrame;
		} else if (Input.GetMouseButton (0)) {
			phase = IM.Phase.Dragging;
		} else if (Input.GetMouseButtonUp (0)) {
			phase = IM.Phase.UpThisFrame;
		} else {
			phase = IM.Phase.None;
		}
		
		// Movement is reported only while held or on release, so the jump from the mouse's
		// previous position to the press point isn't counted as movement.
		if (phase == IM.Phase.Dragging || phase == IM.Phase.UpThisFrame) {
			deltaPosition = Input.mousePosition - previousPosition;
		} else {
			deltaPosition = Vector3.zero;
		}
		
		SetSharedInfo ();
	}
	
	void SetSharedInfo ()
	{
		doubleClick = false;
		inputConsumed = false;
		downThisFrame = phase == IM.Phase.DownThisFrame;
		dragging = phase == IM.Phase.Dragging;
		upThisFrame = phase == IM.Phase.UpThisFrame;
		
		//set intermediate variables
		if (phase == IM.Phase.DownThisFrame) {
			float time = Time.time;
			float deltaDownTime = time - downTime;//we use this before setting downTime, so it measures how long between downs and ups
			// Example: the last press at 10.0 s and a new press at 10.25 s give 0.25 <= 0.3, so
			// doubleClick is set, but a press at 10.4 s doesn't set it. Because downTime starts at
			// 0, a press within 0.3 s of the game's start also counts.
			if (deltaDownTime <= doubleClickDuration) {
				doubleClick = true;
			}
			downPosition = position;
			downTime = time;
			deltaPositionTotal = Vector3.zero;
			deltaTimeTotal = 0;
		} else if (phase == IM.Phase.Dragging) {
			// Totals are measured from the press rather than from the previous frame, and on the
			// up frame they keep their last drag values.
			deltaPositionTotal = position - downPosition;//via input's down position
			deltaTimeTotal = Time.time - downTime;
		} else if (phase == IM.Phase.UpThisFrame) {
		}
	}

	public Vector3 DeltaPositionScaled {
		get {
			Vector3 deltaPositionScaled = deltaPosition;
			// Dividing by the screen size gives resolution-independent fractions; e.g. 192 px on a
			// 1920-wide screen gives 0.1.
			deltaPositionScaled.x = deltaPositionScaled.x / (float)Screen.width;
			deltaPositionScaled.y = deltaPositionScaled.y / (float)Screen.height;
			return deltaPositionScaled;
		}
	}

	public Vector3 DeltaPositionTotalScaled {
		get {
			Vector3 deltaPositionTotalScaled = deltaPositionTotal;
			deltaPositionTotalScaled.x = deltaPositionTotalScaled.x / (float)Screen.width;
			deltaPositionTotalScaled.y = deltaPositionTotalScaled.y / (float)Screen.height;
			return deltaPositionTotalScaled;
		}
	}
}
