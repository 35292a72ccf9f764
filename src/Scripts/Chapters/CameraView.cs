/*
 * Maintains one node in a tree of camera views linked through parent and children, and hands each
 * frame's update, fixed update and GUI calls to the puzzles attached to that node. The puzzles
 * also decide whether a child view may be selected and whether the view may be left, and they are
 * told when a zoom passes into or out of the view. DoStart must run before the clip-plane
 * properties are read, because it records the main camera's starting near and far planes. Child
 * views are chosen by clicking their colliders, which start disabled and are switched on only
 * around a click test.
 */
using UnityEngine;

public class CameraView : MonoBehaviour {
	public CameraViewId cameraViewId;
	public GameObject cameraViewGameObject
	{
		get;
		set;
	}
	public CameraView parent;
	public CameraView[] children;
	public Puzzle[] puzzles;
	public float maxAngle;
	public float nearClipPlane;
	private float originalNearClipPlane;
	public float farClipPlane;
	private float originalFarClipPlane;
	/// <summary>
	/// Reads as the camera's near plane saved in DoStart whenever the field is zero. DoStart also
	/// copies that value into the field, so the fallback matters only if the field is zeroed later.
	/// </summary>
	public float NearClipPlane
	{
		get
		{
			return nearClipPlane == 0 ? originalNearClipPlane : nearClipPlane;
		}
	}
	
	/// <summary>
	/// A zero farClipPlane falls back to the far plane saved in DoStart. Unlike the near plane,
	/// DoStart never writes it back into the field.
	/// </summary>
	public float FarClipPlane
	{
		get
		{
			return farClipPlane == 0 ? originalFarClipPlane : farClipPlane;
		}
	}
	
	public bool roverOrbit;
	public bool roverOrbitParent;
	public float roverOrbitDistance;
	public GameObject roverPosition;

	/// <summary>
	/// Views with allowed false are skipped both when child colliders are toggled and when a
	/// clicked child is looked up, so they cannot be zoomed into.
	/// </summary>
	public bool allowed = true;
	
	public CameraMovementTypes enterViaZoomInTransition = CameraMovementTypes.TransitionToDefault;
	public CameraMovementTypes enterViaZoomOutTransition = CameraMovementTypes.TransitionToDefault;
	
	public void DoStart()
	{
		originalNearClipPlane = Camera.main.nearClipPlane;
		originalFarClipPlane = Camera.main.farClipPlane;
		if(cameraViewGameObject == null)
		{
			cameraViewGameObject = gameObject;
		}
		if(nearClipPlane == 0)
		{
			nearClipPlane = Camera.main.nearClipPlane;
		}
		// The view's own collider stays off so it can only be hit while its parent turns it on for
		// a click test.
		if(cameraViewGameObject.collider != null)
		{
			cameraViewGameObject.collider.enabled = false;
		}
	}
	
	public void SetChildrenCollidersEnabled(bool enabled)
	{
		foreach(CameraView currentCameraView in children)
		{
			if(!currentCameraView.allowed)
			{
				continue;
			}
			Collider[] colliders = currentCameraView.cameraViewGameObject.GetComponents<Collider>();
			foreach(Collider currentCollider in colliders)
			{
				currentCollider.enabled = enabled;
			}
		}
	}
	
	/// <summary>
	/// Skips puzzles that are Solved, while DoFixedUpdate and DoOnGUI skip puzzles that are Done. A
	/// puzzle that is solved but not yet done therefore still gets fixed updates and GUI calls.
	/// </summary>
	public void DoUpdate()
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			if(!currentPuzzle.Solved())
			{
				currentPuzzle.DoActiveUpdate();
			}
		}
	}
	
	public void DoFixedUpdate()
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			if(!currentPuzzle.Done())
			{
				currentPuzzle.DoActiveFixedUpdate();
			}
		}
	}
	
	public void DoOnGUI()
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			if(!currentPuzzle.Done())
			{
				currentPuzzle.DoActiveOnGUI();
			}
		}
	}
	
	/// <summary>
	/// The puzzle loop stops at the first puzzle that either rejects the preconditions or reports a
	/// trigger, so later puzzles are not consulted. With no puzzles, preconditions count as met and
	/// nothing triggers. The view is selected when the preconditions hold, the click hit this
	/// view's object or a puzzle triggered, and the camera is within maxAngle. A maxAngle of zero
	/// turns the angle test off.
	/// </summary>
	public bool WasSelected(GameObject selectedObject)
	{
		bool preconditionsMet = true;
		bool triggered = false;
		foreach(Puzzle currentPuzzle in puzzles)
		{
			if(!currentPuzzle.GetCameraViewPreconditionsMet(this, selectedObject))
			{
				preconditionsMet = false;
			
				break;
			}
			if(currentPuzzle.GetCameraViewTriggered(this, selectedObject))
			{
				triggered = true;
			
				break;
			}
		}
		
		bool additionalCondition = true;
		if(maxAngle != 0)
		{
			// Measures the angle between the view-to-camera vector and the view's backward axis.
			// With maxAngle 30, a camera directly along -forward gives 0 and passes, and a camera
			// 45 degrees off that axis fails.
			float angle = Vector3.Angle(Camera.main.transform.position - cameraViewGameObject.transform.position, -cameraViewGameObject.transform.forward);
			
			additionalCondition = angle < maxAngle;
		}
		return preconditionsMet && (selectedObject == cameraViewGameObject || triggered) && additionalCondition;
	}
	
	/// <summary>
	/// Returns the first allowed child, in array order, that accepts the clicked object, or null
	/// when nothing was hit.
	/// </summary>
	public CameraView GetSelectedCameraView(GameObject selectedObject)
	{
		if(selectedObject == null)
		{
			return null;
		}
		foreach(CameraView currentCameraView in children)
		{
			if(!currentCameraView.allowed)
			{
				continue;
			}
			if(currentCameraView.WasSelected(selectedObject))
			{
				return currentCameraView;
			}
		}
		return null;
	}
	
	public bool CameraViewChangeAllowed()
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			if(!currentPuzzle.CameraViewChangeAllowed())
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// The Leaving and Entering handlers all pass the view being left first and the view being
	/// entered second, plus the zoom direction and phase.
	/// </summary>
	public void LeavingViaZoomIn(CameraView child, ZoomPhase zoomPhase)
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			currentPuzzle.Leaving(this, child, ZoomType.ZoomIn, zoomPhase);
		}
	}
	
	public void EnteringViaZoomIn(ZoomPhase zoomPhase)
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			currentPuzzle.Entering(parent, this, ZoomType.ZoomIn, zoomPhase);
		}
	}
	
	public void LeavingViaZoomOut(ZoomPhase zoomPhase)
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			currentPuzzle.Leaving(this, parent, ZoomType.ZoomOut, zoomPhase);
		}
	}
	
	public void EnteringViaZoomOut(CameraView child, ZoomPhase zoomPhase)
	{
		foreach(Puzzle currentPuzzle in puzzles)
		{
			currentPuzzle.Entering(child, this, ZoomType.ZoomOut, zoomPhase);
		}
	}
	
	public CameraController_FrameData GetFrameData()
	{
		return gameObject.GetComponent<CameraController_FrameData>();
	}
	
	public void UseClipPlanes()
	{
		Camera.main.nearClipPlane = NearClipPlane;
		Camera.main.farClipPlane = FarClipPlane;
	}

	/// <summary>
	/// Widens the planes so both views fit during the move. For example, near planes 0.3 and 1 with
	/// far planes 100 and 500 give near 0.3 and far 500.
	/// </summary>
	public void UseGenerousClipPlanes(CameraView destinationCameraView)
	{
		Camera.main.nearClipPlane = Mathf.Min(NearClipPlane, destinationCameraView.NearClipPlane);
		Camera.main.farClipPlane = Mathf.Max(FarClipPlane, destinationCameraView.FarClipPlane);
	}
	
	public void AllowViewAndDescendents(bool allow)
	{
		AllowViewAndDescendents(this, allow, 0);
	}
	
	/// <summary>
	/// Sets the flag depth-first on this view and on every view reachable through the children
	/// arrays.
	/// </summary>
	private void AllowViewAndDescendents(CameraView descendent, bool allow, int depth)
	{
		descendent.allowed = allow;
		for(int i = 0; i < descendent.children.Length; i++)
		{
			AllowViewAndDescendents(descendent.children[i], allow, depth + 1);
		}
	}
}

/// <summary>
/// Views left as NotApplicable are not entered in CameraViewManager's lookup by id.
/// </summary>
public enum CameraViewId
{
	NotApplicable,
	EightButtonOrbit,
	FourKeyOrbit,
	GateMoonOrbit,
	GateStarKeyOrbit,
	GateStarKeyholeOrbit,
	GateSunOrbit,
	LeftPillarOrbit,
	LevCubesKeyholeOrbit,
	ObeliskBoxOrbit,
	ObeliskDistantOrbit,
	ObeliskSlatsSliderOrbit,
	PersonKeyOrbit,
	RightPillarOrbit,
	RoverCamOrbit,
	RoverKeyOrbit,
	RoverKeyPuzzleDoorsOrbit,
	RoverKeyPuzzleScrewOrbit,
	Ruzzle2BoardOrbit,
	Ruzzle2KeyOrbit,
	Ruzzle2Orbit,
	TopGyroscopeOrbit,
	TopIrisOrbit,
	TopSlatsOrbit
}
