/*
 * Describes one slot a marble can sit in: its id, stored local position, current occupant, and
 * links to neighbouring slots with the direction of each link. AddSibling builds the links, and
 * SetMarble places a marble in the slot and moves it there.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarbleLocation
{
	public enum MarbleLocationId
	{
		Ring0Top,
		Ring0Left,
		Ring0Right,
		Ring0Bottom,
		Ring0Center,
		Ring2Top,
		Ring2Left,
		Ring2Right,
		Ring2Bottom
	}
	
	public enum Direction
	{
		CW,
		CCW,
		Left,
		Right,
		Up,
		Down
	}
	
	public MarbleLocationId id;
	public Vector3 position;
	public Marble marble;
	public List<MarbleLocation> siblings = new List<MarbleLocation> ();
	public List<Direction> directionsToSiblings = new List<Direction> ();

	/// <summary>
	/// Indexed in Direction's order. CW and CCW map to zero because ring moves follow an arc rather
	/// than a straight vector.
	/// </summary>
	public static Vector3[] directionToVectorMapping = new Vector3[]{Vector3.zero, Vector3.zero, Vector3.right, 
		Vector3.left, Vector3.up, Vector3.down};

	public MarbleLocation (MarbleLocationId _id)
	{
		id = _id;
	}

	public void SetInitialPosition (Marble _marble, float marbleLevHeight)
	{
		if (_marble == null) {
			position = Vector3.zero;
		} else {
			position = _marble.gameObject.transform.localPosition;
		}
		// The slot takes x and y from the marble's current local position and uses the given
		// height for z, while an empty slot sits at the origin in x and y.
		position.z = marbleLevHeight;
	}

	public bool LocationEmpty ()
	{
		return marble == null;
	}

	public void SetMarble (Marble _marble)
	{
		marble = _marble;
		if (marble != null) {
			marble.marbleLocation = this;
			marble.gameObject.transform.localPosition = position;
		}
	}

	public void AddSibling (MarbleLocation sibling, Direction directionToSibling)
	{
		// Adding to both lists in the same call keeps them index-aligned, as Marble.MoveTo
		// expects.
		siblings.Add (sibling);
		directionsToSiblings.Add (directionToSibling);
	}
}
