/*
 * Holds a detached copy of a transform's world and local position, rotation and scale. The Set
 * overloads taking a GameObject, Transform or TransformOnly read into this copy, while Set(ref
 * GameObject) writes it back.
 */
using UnityEngine;

public class TransformOnly
{
	public Vector3 position = Vector3.zero;
	public Quaternion rotation = Quaternion.identity;
	
	public Vector3 localPosition = Vector3.zero;
	public Quaternion localRotation = Quaternion.identity;
	
	public Vector3 localScale = Vector3.zero;
	
	
	
	public TransformOnly()
	{
		
	}
	
	
	public TransformOnly(GameObject gameObject)
	{
		Set(gameObject);
	}
	
	
	public void Set(GameObject gameObject)
	{
		Set(gameObject.transform);
	}
	
	
	public void Set(ref GameObject gameObject)
	{
		// Writes back only world position, world rotation and localScale; the stored local
		// position and rotation are not applied.
		gameObject.transform.position = position;
		gameObject.transform.rotation = rotation;
		gameObject.transform.localScale = localScale;
	}
	
	
	public void Set(Transform transform)
	{
		position = transform.position;
		rotation = transform.rotation;
		
		localPosition = transform.localPosition;
		localRotation = transform.localRotation;
		
		localScale = transform.localScale;
	}
	
	
	public void Set(TransformOnly transform)
	{
		position = transform.position;
		rotation = transform.rotation;
		
		localPosition = transform.localPosition;
		localRotation = transform.localRotation;
		
		localScale = transform.localScale;
	}
}
