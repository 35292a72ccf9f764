/*
 * Ties a marble's scene object to the slot it occupies and animates moves between slots. MoveTo
 * finds the target among the current MarbleLocation's siblings by index, moves slot ownership at
 * once, picks a straight or circular path from the stored direction, records the start transform
 * and starts a 0.5 s Animate. Each Update advances that animation, and every step rebuilds the
 * pose from the recorded start. When the animation finishes, the marble snaps to the target slot's
 * stored position.
 */
using UnityEngine;

[System.Serializable]
public class Marble
{
	/// <summary>
	/// Full length of one straight move, multiplied by the animation progress in
	/// MarbleCartesianMovement.
	/// </summary>
	public const float slotDistance = 0.08640671f;

	public MarbleLocation marbleLocation;
	
	public GameObject gameObject;
	public int id;
	
	public Animate movementAnimation;

	MarbleLocation.Direction currentDirection;
	Vector3 startingPosition;
	Vector3 startingRotation;
	GameObject marbleHolder;
	private Vector3 planeNormal;
	private Vector3 axisOfRotation;

	public Marble (GameObject _gameObject, int _id, GameObject _marbleHolder)
	{
		gameObject = _gameObject;
		id = _id;
		marbleHolder = _marbleHolder;
		// Captured once at construction, so it reflects the marble's orientation at that moment;
		// circular moves turn the marble about it.
		planeNormal = gameObject.transform.InverseTransformDirection (marbleHolder.transform.forward);

		movementAnimation = new Animate (gameObject, 0.5f);
		movementAnimation.AnimationDone = MovementAnimationDone;
	}

	public void MoveTo (int newMarbleLocationSiblingIndex)
	{
		// siblings and directionsToSiblings are parallel lists, so one index gives both the target
		// slot and the direction to it. marbleLocation must already be set, e.g. by
		// MarbleLocation.SetMarble, and an index out of range throws before any state changes.
		MarbleLocation newMarbleLocation = marbleLocation.siblings [newMarbleLocationSiblingIndex];
		currentDirection = marbleLocation.directionsToSiblings [newMarbleLocationSiblingIndex];
		// This must run before marbleLocation is reassigned, because for ring moves the axis
		// depends on the slot the marble starts from.
		SetAxisOfRotation ();
		marbleLocation.marble = null;
		newMarbleLocation.marble = this;
		marbleLocation = newMarbleLocation;
		if (currentDirection == MarbleLocation.Direction.CW || currentDirection == MarbleLocation.Direction.CCW) {
			movementAnimation.AnimationUpdate = MarblePolarMovement;
		} else {
			movementAnimation.AnimationUpdate = MarbleCartesianMovement;
		}
		// The start pose is recorded before Start, so each step can restore it and apply the
		// progress-based offset from scratch instead of adding to the previous frame's result.
		startingPosition = gameObject.transform.localPosition;
		startingRotation = gameObject.transform.localEulerAngles;
		movementAnimation.Start ();
	}
	
	void MarbleCartesianMovement (Animate animation)
	{
		gameObject.transform.localPosition = startingPosition;
		gameObject.transform.localEulerAngles = startingRotation;
		// Direction's order indexes the vector table. Converting from holder space to world space
		// and then into the marble's own space lets Translate, which works in local space by
		// default, move along the holder's axis however the marble has rolled.
		Vector3 direction = MarbleLocation.directionToVectorMapping [(int)currentDirection];
		direction = marbleHolder.transform.TransformDirection (direction);
		direction = gameObject.transform.InverseTransformDirection (direction);
		gameObject.transform.Translate (direction * slotDistance * animation.scale);
		// The marble rolls one full turn over a move; e.g. at scale 0.5 it is halfway along and
		// turned 180 degrees.
		gameObject.transform.Rotate (axisOfRotation * 360 * animation.scale);
	}	

	void MarblePolarMovement (Animate animation)
	{
		gameObject.transform.localPosition = startingPosition;
		gameObject.transform.localEulerAngles = startingRotation;
		if (currentDirection == MarbleLocation.Direction.CW) {
			// Ring moves orbit the marble about the holder's centre by up to 90 degrees around the
			// holder's forward axis, +90 for CW and -90 for CCW; e.g. scale 0.5 gives 45 degrees.
			gameObject.transform.position = Utilities.RotatePointAroundPivot (gameObject.transform.position, 
			                                                                  marbleHolder.transform.position, 
			                                                                  marbleHolder.transform.forward * 90 * animation.scale);
			// The marble turns with its orbit about planeNormal and also rolls a full turn about
			// axisOfRotation, with the roll opposite in sign to the orbit.
			gameObject.transform.localRotation *= Quaternion.AngleAxis (90 * animation.scale, planeNormal) 
				* Quaternion.AngleAxis (-360 * animation.scale, axisOfRotation);
		} else {
			gameObject.transform.position = Utilities.RotatePointAroundPivot (gameObject.transform.position, 
			                                                                  marbleHolder.transform.position, 
			                                                                  marbleHolder.transform.forward * -90 * animation.scale);
			gameObject.transform.localRotation *= Quaternion.AngleAxis (-90 * animation.scale, planeNormal) 
				* Quaternion.AngleAxis (360 * animation.scale, axisOfRotation);
		}
	}

	void SetAxisOfRotation ()
	{
		if (currentDirection == MarbleLocation.Direction.CW || currentDirection == MarbleLocation.Direction.CCW) {
			// For ring moves the roll axis depends on which side of the ring the marble starts
			// from: top and bottom slots use the holder's up or down, left slots use its right,
			// and any other slot uses its left.
			if (marbleLocation.id == MarbleLocation.MarbleLocationId.Ring0Top ||
			    marbleLocation.id == MarbleLocation.MarbleLocationId.Ring2Top) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (marbleHolder.transform.up);
			} else if (marbleLocation.id == MarbleLocation.MarbleLocationId.Ring0Left ||
			           marbleLocation.id == MarbleLocation.MarbleLocationId.Ring2Left) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (marbleHolder.transform.right);
			} else if (marbleLocation.id == MarbleLocation.MarbleLocationId.Ring0Bottom ||
			           marbleLocation.id == MarbleLocation.MarbleLocationId.Ring2Bottom) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (-marbleHolder.transform.up);
			} else {
				axisOfRotation = gameObject.transform.InverseTransformDirection (-marbleHolder.transform.right);
			}
		} else {
			// Straight moves roll about the axis across the direction of travel: vertical moves
			// use the holder's right axis and horizontal moves its up axis, with the sign set by
			// direction.
			if (currentDirection == MarbleLocation.Direction.Down) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (marbleHolder.transform.right);
			} else if (currentDirection == MarbleLocation.Direction.Up) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (-marbleHolder.transform.right);
			} else if (currentDirection == MarbleLocation.Direction.Left) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (marbleHolder.transform.up);
			} else if (currentDirection == MarbleLocation.Direction.Right) {
				axisOfRotation = gameObject.transform.InverseTransformDirection (-marbleHolder.transform.up);
			}
		}
	}

	void MovementAnimationDone (Animate animation)
	{
		// Snapping to the stored slot position removes any small drift left by the path
		// calculations. The rotation is left as the animation ended it.
		gameObject.transform.localPosition = marbleLocation.position;
	}
	
	public bool NotMoving ()
	{
		return movementAnimation.Done;
	}
	
	public void Update ()
	{
		movementAnimation.Update ();
	}

	public void DebugJumpTo (MarbleLocation correctLocation)
	{
		// Swaps this marble with whatever is in correctLocation, which may be nothing. Each
		// SetMarble call updates the marble's back-reference and places it at once, without
		// animation.
		Marble temp = correctLocation.marble;
		MarbleLocation tempLocation = marbleLocation;
		correctLocation.SetMarble (this);
		tempLocation.SetMarble (temp);
	}
}
