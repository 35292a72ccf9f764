/*
 * Static helpers for Unity scenes, grouped by the headings below. They find objects by hierarchy
 * path, and add or reuse colliders sized from GetLocalBounds, which falls back to a unit cube when
 * it finds no mesh. They also copy and edit transforms, do per-axis vector and angle arithmetic,
 * and scale GUI values to the screen. The picking helpers turn a screen position into a ray from
 * the given camera or Camera.main, and return false or null when neither exists. ConsumeIfClicked
 * reads and sets the input flags on IM, which are shared with other code, so whichever caller
 * checks first in a frame claims the press.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class Utilities
{
	// Scene

	public static GameObject LoadGameObject(string path)
	{
		GameObject gameObject = GameObject.Find(path);
		// GameObject.Find returns null for a missing object; the miss is only logged, so callers
		// get null and must check it themselves.
		if (gameObject == null)
		{
			Debug.Log("Couldn't find game object " + path);
		}
		return gameObject;
	}

	public static void LoadGameObject(ref GameObject gameObject, string path)
	{
		// Only an unset reference is looked up, so a value assigned earlier is kept; after a
		// failed lookup every call searches and logs again.
		if (gameObject == null)
		{
			gameObject = LoadGameObject(path);
		}
	}

	public static string GetPath(Transform transform)
	{
		// Names are prefixed up to the root, e.g. "Lid" under "Box" under "Room" gives
		// "Room/Box/Lid", the form GameObject.Find accepts.
		string path = transform.name;
		while (transform.parent != null)
		{
			transform = transform.parent;
			path = transform.name + "/" + path;
		}
		return path;
	}


	// Colliders

	public static BoxCollider AddBoxCollider(GameObject gameObject)
	{
		return AddBoxCollider(gameObject, Vector3.one);
	}

	public static BoxCollider AddBoxCollider(GameObject gameObject, Vector3 sizeMultiplier)
	{
		Bounds bounds = GetLocalBounds(gameObject);
		// Each axis of the bounds size is scaled while the centre is kept, e.g. size (2,1,4) with
		// multiplier (0.5,1,1) gives (1,1,4) around the mesh centre.
		return AddBoxCollider(gameObject, bounds.center, Vector3.Scale(bounds.size, sizeMultiplier));
	}

	public static BoxCollider AddBoxCollider(GameObject gameObject, Vector3 center, Vector3 size)
	{
		// An existing BoxCollider is reused rather than a second one added, so repeated calls only
		// resize it; centre and size are in the object's local space.
		BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			boxCollider = gameObject.AddComponent<BoxCollider>();
		}
		boxCollider.center = center;
		boxCollider.size = size;
		return boxCollider;
	}

	public static void RemoveBoxCollider(GameObject gameObject)
	{
		BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
		if (boxCollider != null)
		{
			// Destroy takes effect at the end of the frame, so until then GetComponent still finds
			// this collider, and an AddBoxCollider call in the same frame would reuse it.
			UnityEngine.Object.Destroy(boxCollider);
		}
	}

	public static void AddMeshCollider(GameObject gameObject)
	{
		AddMeshCollider(gameObject, false);
	}

	public static void AddMeshCollider(GameObject gameObject, bool convex)
	{
		MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
		if (meshCollider == null)
		{
			meshCollider = gameObject.AddComponent<MeshCollider>();
		}
		// Without a MeshFilter the collider keeps whatever mesh it already had.
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		if (meshFilter != null)
		{
			meshCollider.sharedMesh = meshFilter.sharedMesh;
		}
		meshCollider.convex = convex;
	}

	public static void RemoveMeshCollider(GameObject gameObject)
	{
		MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
		if (meshCollider != null)
		{
			UnityEngine.Object.Destroy(meshCollider);
		}
	}

	// the sphere around the object's mesh, its radius times radiusMultiplier
	public static void AddSphereCollider(GameObject gameObject, float radiusMultiplier)
	{
		Bounds bounds = GetLocalBounds(gameObject);
		SphereCollider sphereCollider = gameObject.GetComponent<SphereCollider>();
		if (sphereCollider == null)
		{
			sphereCollider = gameObject.AddComponent<SphereCollider>();
		}
		sphereCollider.center = bounds.center;
		// The radius is the largest half-extent, so the sphere reaches the box faces but not its
		// corners; e.g. extents (1,2,0.5) with multiplier 1.5 give 3.
		sphereCollider.radius = Mathf.Max(bounds.extents.x, Mathf.Max(bounds.extents.y, bounds.extents.z)) * radiusMultiplier;
	}

	// The object's mesh bounds in its own space; for an object without a mesh, the meshes below it
	public static Bounds GetLocalBounds(GameObject gameObject)
	{
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh != null)
		{
			return meshFilter.sharedMesh.bounds;
		}
		// An object with a renderer but no usable mesh gets a unit cube at its origin, and its
		// children are not searched.
		if (gameObject.GetComponent<Renderer>() != null)
		{
			return new Bounds(Vector3.zero, Vector3.one);
		}

		bool found = false;
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		// GetComponentsInChildren without includeInactive skips inactive children, so their meshes
		// are left out of the bounds.
		foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
		{
			MeshFilter filter = renderer.GetComponent<MeshFilter>();
			Bounds meshBounds = (filter != null && filter.sharedMesh != null) ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
			// Bits 0, 1 and 2 of i pick min or max on x, y and z, e.g. i = 5 gives (max x, min y,
			// max z). Each corner goes from the child's space through world space into this
			// object's space. Rotated or scaled children therefore still yield an axis-aligned box
			// in this object's space.
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? meshBounds.min.x : meshBounds.max.x,
				                             (i & 2) == 0 ? meshBounds.min.y : meshBounds.max.y,
				                             (i & 4) == 0 ? meshBounds.min.z : meshBounds.max.z);
				Vector3 point = gameObject.transform.InverseTransformPoint(renderer.transform.TransformPoint(corner));
				// The first corner seeds the bounds; encapsulating into the initial zero-size
				// bounds would also include the origin.
				if (!found)
				{
					bounds = new Bounds(point, Vector3.zero);
					found = true;
				}
				else
				{
					bounds.Encapsulate(point);
				}
			}
		}
		// With no renderers anywhere below, a unit cube is returned, as for the other fallbacks.
		return found ? bounds : new Bounds(Vector3.zero, Vector3.one);
	}


	// Transforms

	public static void CopyPositionRotation(GameObject source, GameObject destination)
	{
		destination.transform.position = source.transform.position;
		destination.transform.rotation = source.transform.rotation;
	}

	public static void CopyPositionRotation(TransformOnly source, GameObject destination)
	{
		destination.transform.position = source.position;
		destination.transform.rotation = source.rotation;
	}

	public static void CopyTransform(GameObject source, GameObject destination)
	{
		destination.transform.position = source.transform.position;
		destination.transform.rotation = source.transform.rotation;
		// World position and rotation are copied but localScale is local, so a destination under a
		// differently scaled parent ends up a different world size.
		destination.transform.localScale = source.transform.localScale;
	}

	public static void SetLocalPositionY(GameObject gameObject, float y)
	{
		// Vector3 is a struct, so localPosition is copied, edited and written back; assigning
		// transform.localPosition.y directly does not compile.
		Vector3 position = gameObject.transform.localPosition;
		position.y = y;
		gameObject.transform.localPosition = position;
	}

	public static void SetLocalPositionZ(GameObject gameObject, float z)
	{
		Vector3 position = gameObject.transform.localPosition;
		position.z = z;
		gameObject.transform.localPosition = position;
	}

	public static void SetLocalEulerAngles(GameObject gameObject, Vector3 eulerAngles)
	{
		gameObject.transform.localEulerAngles = eulerAngles;
	}

	public static Vector3 GlobalFromLocalVector(GameObject gameObject, Vector3 localVector)
	{
		// TransformDirection applies only rotation, ignoring scale and position, e.g. (0,0,1) on
		// an object turned 90° about y gives (1,0,0).
		return gameObject.transform.TransformDirection(localVector);
	}

	public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 eulerAngles)
	{
		// The offset from the pivot is rotated and the pivot added back, e.g. point (1,0,0), pivot
		// zero and angles (0,90,0) give (0,0,-1).
		return Quaternion.Euler(eulerAngles) * (point - pivot) + pivot;
	}


	// Vectors

	// sets the components of original that are not zero in value
	public static Vector3 Set(Vector3 original, Vector3 value)
	{
		// Because value is its own mask, zero components can't be written, e.g. Set((5,5,5),
		// (0,2,0)) gives (5,2,5).
		return Set(original, value, value);
	}

	// sets the components of original that are not zero in axes
	public static Vector3 Set(Vector3 original, Vector3 value, Vector3 axes)
	{
		if (axes.x != 0) original.x = value.x;
		if (axes.y != 0) original.y = value.y;
		if (axes.z != 0) original.z = value.z;
		return original;
	}

	// the signed length of vector along axis
	public static float GetVectorValue(Vector3 vector, Vector3 axis)
	{
		// This is the signed length only for a unit-length axis; otherwise the result is scaled by
		// the axis length.
		return Vector3.Dot(vector, axis);
	}

	public static Vector3 Abs(Vector3 vector)
	{
		return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
	}

	public static Vector3 Multiply(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	// the distance counting only the components that are not zero in axes
	public static float Distance(Vector3 a, Vector3 b, Vector3 axes)
	{
		// E.g. a (1,2,3), b (4,6,0) and axes (1,1,0) give difference (-3,-4,0) and distance 5.
		Vector3 difference = a - b;
		if (axes.x == 0) difference.x = 0;
		if (axes.y == 0) difference.y = 0;
		if (axes.z == 0) difference.z = 0;
		return difference.magnitude;
	}

	// clamps between min and max whichever of them is the larger
	public static float ClampCasual(float value, float min, float max)
	{
		// Reversed bounds are sorted first, e.g. value 12 with min 10 and max 5 gives 10, while 7
		// stays 7.
		return Mathf.Clamp(value, Mathf.Min(min, max), Mathf.Max(min, max));
	}

	public static Vector3 ClampCasual(Vector3 value, Vector3 min, Vector3 max, Vector3 axes)
	{
		// Components whose axis is zero are left unclamped.
		if (axes.x != 0) value.x = ClampCasual(value.x, min.x, max.x);
		if (axes.y != 0) value.y = ClampCasual(value.y, min.y, max.y);
		if (axes.z != 0) value.z = ClampCasual(value.z, min.z, max.z);
		return value;
	}

	// clamps each component to [-|limit|, |limit|]
	public static Vector3 Clamp(Vector3 value, Vector3 limit)
	{
		// Abs makes a negative limit give the same range, e.g. value (3,-4,0) with limit (-2,2,1)
		// gives (2,-2,0).
		limit = Abs(limit);
		return new Vector3(Mathf.Clamp(value.x, -limit.x, limit.x),
		                   Mathf.Clamp(value.y, -limit.y, limit.y),
		                   Mathf.Clamp(value.z, -limit.z, limit.z));
	}

	// the axis, negated when a custom axis is set and the axis is at right angles to it
	public static Vector3 NegateIfOrtho(Vector3 customAxisRotation, Vector3 axis)
	{
		// The dot product is compared exactly with zero, so only exactly perpendicular vectors
		// count; a zero customAxisRotation turns the negation off.
		if (customAxisRotation != Vector3.zero && Vector3.Dot(customAxisRotation, axis) == 0)
		{
			return -axis;
		}
		return axis;
	}

	// the angle in degrees (-180..180] that turns v1 to v2 about normal
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 normal)
	{
		// Atan2 takes the normal's share of v1 × v2 against v1 · v2, e.g. v1 right, v2 forward and
		// normal up give -90. The result is an exact angle only when the normal is unit length and
		// perpendicular to both.
		return Mathf.Atan2(Vector3.Dot(normal, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	// wraps an angle into (-180, 180]
	public static float CorrectAngle(float angle)
	{
		// C# % keeps the dividend's sign, e.g. -450 gives -90, and -540 gives -180, which the
		// branch below turns into 180.
		angle = angle % 360f;
		if (angle > 180f)
		{
			angle -= 360f;
		}
		else if (angle <= -180f)
		{
			angle += 360f;
		}
		return angle;
	}

	public static Vector3 CorrectAngle(Vector3 angles)
	{
		return new Vector3(CorrectAngle(angles.x), CorrectAngle(angles.y), CorrectAngle(angles.z));
	}

	public static float RoundToNearest(float value, float nearest)
	{
		// E.g. 7.3 to the nearest 0.5 gives Round(14.6) × 0.5 = 7.5; Mathf.Round takes halves to
		// the even integer, so 0.25 gives 0.
		return Mathf.Round(value / nearest) * nearest;
	}


	// Screen resolution (the game's art is laid out on Constants.PixelBaselineWidth x PixelBaselineHeight)

	public static float AdjustForScreenRes(float value)
	{
		return value * Constants.aspectRatio;
	}

	public static float AdjustForScreenRes(float value, Vector2 referenceResolution)
	{
		// E.g. a 1024x768 reference on a 2048x1152 screen gives min(2, 1.5) = 1.5, so 20 becomes
		// 30 and the whole layout stays on screen.
		return value * GetAspectRatio(referenceResolution.x, referenceResolution.y, Screen.width, Screen.height);
	}

	public static Vector2 AdjustForScreenRes(Vector2 value)
	{
		return value * Constants.aspectRatio;
	}

	public static Rect AdjustForScreenRes(Rect rect)
	{
		// Position and size share one factor, so the rect scales about the screen's top-left
		// corner with no centring, unlike AdjustForScreenResCrop.
		return new Rect(rect.x * Constants.aspectRatio, rect.y * Constants.aspectRatio,
		                rect.width * Constants.aspectRatio, rect.height * Constants.aspectRatio);
	}

	// For the full-screen images drawn scaled to cover the screen (ScaleMode.ScaleAndCrop) from the
	// AndroidBaselineWidth x AndroidBaselineHeight art
	public static float AdjustForScreenResCrop(float value)
	{
		return value * Constants.scaleToCoverAspectRatio;
	}

	// a rect on the art, to where it is on the screen: scaled to cover, centred, the overflow cropped
	public static Rect AdjustForScreenResCrop(Rect rect)
	{
		float scale = Constants.scaleToCoverAspectRatio;
		// The offsets are half the leftover screen space; they go negative when the scaled art
		// overflows, shifting rects by the cropped amount.
		float xOffset = (Screen.width - Constants.AndroidBaselineWidth * scale) / 2f;
		float yOffset = (Screen.height - Constants.AndroidBaselineHeight * scale) / 2f;
		return new Rect(rect.x * scale + xOffset, rect.y * scale + yOffset, rect.width * scale, rect.height * scale);
	}

	// the scale that fits width x height inside maxWidth x maxHeight
	public static float GetAspectRatio(float width, float height, float maxWidth, float maxHeight)
	{
		// E.g. 800x600 into 1920x1080 gives min(2.4, 1.8) = 1.8.
		return Mathf.Min(maxWidth / width, maxHeight / height);
	}

	// a font size scaled for the screen, no smaller than minSize
	public static int FontSize(int size, int minSize)
	{
		// E.g. size 12 at a factor of 0.5 rounds to 6, which minSize 10 raises to 10.
		return Mathf.Max(minSize, Mathf.RoundToInt(AdjustForScreenRes((float)size)));
	}


	// Picking

	public static bool InputPlaneIntersectionPoint(Vector3 screenPosition, Plane plane, out Vector3 point)
	{
		return InputPlaneIntersectionPoint(screenPosition, plane, Camera.main, out point);
	}

	public static bool InputPlaneIntersectionPoint(Vector3 screenPosition, Plane plane, Camera camera, out Vector3 point)
	{
		// point is zeroed first because an out parameter must be set on every return path.
		point = Vector3.zero;
		if (camera == null)
		{
			camera = Camera.main;
			if (camera == null)
			{
				return false;
			}
		}
		Ray ray = camera.ScreenPointToRay(screenPosition);
		float distance;
		// Plane.Raycast is false when the ray is parallel to the plane or the plane is behind the
		// ray, and point then stays zero.
		if (plane.Raycast(ray, out distance))
		{
			point = ray.GetPoint(distance);
			return true;
		}
		return false;
	}

	public static GameObject GetClickedGameObject(Vector3 screenPosition)
	{
		RaycastHit hit;
		return GetClickedGameObject(screenPosition, Camera.main, out hit);
	}

	public static GameObject GetClickedGameObject(Vector3 screenPosition, Camera camera)
	{
		RaycastHit hit;
		return GetClickedGameObject(screenPosition, camera, out hit);
	}

	public static GameObject GetClickedGameObject(Vector3 screenPosition, out RaycastHit hit)
	{
		return GetClickedGameObject(screenPosition, Camera.main, out hit);
	}

	static GameObject GetClickedGameObject(Vector3 screenPosition, Camera camera, out RaycastHit hit)
	{
		hit = new RaycastHit();
		if (camera == null)
		{
			camera = Camera.main;
			if (camera == null)
			{
				return null;
			}
		}
		// This is a default Physics.Raycast, so the nearest hit is on the default raycast layers,
		// and the collider's own GameObject is returned, which may be a child.
		if (Physics.Raycast(camera.ScreenPointToRay(screenPosition), out hit))
		{
			return hit.collider.gameObject;
		}
		return null;
	}

	// true, and the input consumed, when the input went down on gameObject this frame
	public static bool ConsumeIfClicked(GameObject gameObject)
	{
		// Only a press that IM reports on gameObject this frame counts, and only while nothing has
		// consumed it; setting InputConsumed makes later checks return false.
		if (!IM.InputConsumed && IM.downThisFrame && gameObject != null && IM.ClickedObject == gameObject)
		{
			IM.InputConsumed = true;
			return true;
		}
		return false;
	}

	public static bool ColliderClicked(Collider collider, Vector3 screenPosition)
	{
		Camera camera = Camera.main;
		if (collider == null || !collider.enabled || camera == null)
		{
			return false;
		}
		RaycastHit hit;
		// Only this collider is tested, so the result is true even when another object is in front
		// of it.
		return collider.Raycast(camera.ScreenPointToRay(screenPosition), out hit, float.PositiveInfinity);
	}

	// whether the point is on one of the colliders; nearestOnly: only if nothing else is in front of it
	public static bool ColliderClicked(ref List<Collider> colliders, Vector3 screenPosition, bool nearestOnly)
	{
		// Destroyed colliders compare equal to null in Unity and are removed from the caller's
		// list itself.
		colliders.RemoveAll(collider => collider == null);
		Camera camera = Camera.main;
		if (camera == null)
		{
			return false;
		}
		if (nearestOnly)
		{
			RaycastHit hit;
			// Only the nearest hit counts, so a listed collider covered by another collider gives
			// false.
			return Physics.Raycast(camera.ScreenPointToRay(screenPosition), out hit) && colliders.Contains(hit.collider);
		}
		for (int i = 0; i < colliders.Count; i++)
		{
			if (ColliderClicked(colliders[i], screenPosition))
			{
				return true;
			}
		}
		return false;
	}

	// distance: from the target to the ray through the screen point, in world units;
	// angle: between the target's normal and the direction back to the camera
	public static void TargetProximity(Vector3 screenPosition, Vector3 targetPosition, Vector3 targetNormal, ref float distance, ref float angle)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}
		Ray ray = camera.ScreenPointToRay(screenPosition);
		// The cross product with the unit ray direction gives the target's perpendicular distance
		// from the ray's line, which extends behind the camera too.
		distance = Vector3.Cross(targetPosition - ray.origin, ray.direction.normalized).magnitude;
		// The angle is 0 when the normal faces the camera head on and 90 edge-on, measured against
		// the camera's forward, not the ray.
		angle = Vector3.Angle(-camera.transform.forward, targetNormal);
	}

	// as TargetProximity, for an object at a world position (the ray goes from the camera through it)
	public static void TargetProximityToObject(Vector3 position, Vector3 targetPosition, Vector3 targetNormal, ref float distance, ref float angle)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}
		Vector3 direction = (position - camera.transform.position).normalized;
		// Here the line runs from the camera through position, and distance is the target's
		// perpendicular distance from it.
		distance = Vector3.Cross(targetPosition - position, direction).magnitude;
		angle = Vector3.Angle(-camera.transform.forward, targetNormal);
	}


	public static IEnumerable<T> GetValues<T>()
	{
		// Enum.GetValues returns the values of T as an Array that is cast to T[], and it throws
		// ArgumentException when T is not an enum.
		return (T[])Enum.GetValues(typeof(T));
	}
}
