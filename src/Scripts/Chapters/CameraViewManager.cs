/*
 * Keeps track of the current camera view as a singleton assigned in Awake, turns pinch and
 * double-click input into zooms along the view tree, and saves the current view and camera angles
 * through SavedGame. The chapter must call DoStart first: it gathers the scene's CameraViews,
 * indexes them by id and starts each one. A transition sends Start-phase leaving and entering
 * notices, widens the clip planes, starts a camera move with a completion callback, and switches
 * currentCameraView at once. The callback, or the next transition if one starts first, sends the
 * End-phase notices and puts back the destination's own clip planes. The drone is moved to suit
 * each new view unless rover changes are turned off.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraViewManager : MonoBehaviour {
	
	public static CameraViewManager instance;

	public CameraView firstCameraView;
	public CameraView currentCameraView
	{
		get;
		private set;
	}
	/// <summary>
	/// The view left by the most recent transition, which the End-phase notices need once
	/// currentCameraView already points at the destination.
	/// </summary>
	private CameraView previousCameraView;
	private CameraController4 cameraController;
	/// <summary>
	/// None while idle. While the camera moves it holds the zoom direction, so
	/// CheckTransitionEndEarly knows which completion to run.
	/// </summary>
	private ZoomType transitioning;
	
	private List<CameraView> cameraViews = new List<CameraView>();
	
	private Dictionary<CameraViewId, CameraView> idsToCameraViews = new Dictionary<CameraViewId, CameraView>();
	
	/// <summary>
	/// Non-null only between the start of a transition and its completion.
	/// </summary>
	public CameraView cameraViewBeingLeft;
	
	public bool allowRoverOrbitChanges = true;
	
	private Chapter chapter;
	
	private void Awake()
	{
		instance = this;
	}
	
	public void DoStart(CameraController4 _cameraController, Chapter _chapter)
	{
		cameraController = _cameraController;
		chapter = _chapter;
		currentCameraView = firstCameraView;
		
		// Every CameraView that Unity's scene search finds is added here. The tree itself is
		// defined only by the parent and children fields.
		cameraViews.AddRange(FindObjectsOfType<CameraView>());
		foreach(CameraView cameraView in cameraViews)
		{
			AddToLookupDictionary(cameraView);
			
			cameraView.DoStart();
			// A parent link that the parent's children array does not match is only logged. Such a
			// view cannot be reached by zooming in, because selection walks the children arrays,
			// but it can still zoom out through parent. Array.Find returns null when there is no
			// match, and Unity's object-to-bool conversion treats null as false.
			if(cameraView.parent != null &&
				!System.Array.Find(cameraView.parent.children, (element) => { return element == cameraView; }))
			{
				Debug.Log("Parent " + cameraView.parent + " has not had child " + cameraView + " added");
			}
		}
	}
	
	/// <summary>
	/// Restores the view by GameObject name, and the first name match wins. If nothing matches,
	/// currentCameraView keeps its value from DoStart, which is firstCameraView. Saved angles
	/// default to that view's frame data.
	/// </summary>
	public void Load()
	{
		string cameraTargetName = SavedGame.Get("CurrentCameraTarget", string.Empty);
		
		foreach(CameraView cameraView in cameraViews)
		{
			if(cameraView.cameraViewGameObject.name == cameraTargetName)
			{
				currentCameraView = cameraView;
				break;
			}
		}
		float frameTheta = SavedGame.Get("CurrentCameraTargetTheta", currentCameraView.GetFrameData().defaultTheta);
		float framePhi = SavedGame.Get("CurrentCameraTargetPhi", currentCameraView.GetFrameData().defaultPhi);
		allowRoverOrbitChanges = SavedGame.Get("CameraViewManagerRoverEnabled", true);
		
		currentCameraView.UseClipPlanes();
		cameraController.SnapTo(currentCameraView.cameraViewGameObject, frameTheta, framePhi);
	}
	
	public void Save()
	{
		SavedGame.Set("CurrentCameraTarget", currentCameraView.cameraViewGameObject.name);
		SavedGame.Set("CurrentCameraTargetTheta", cameraController.cameraMotionBase.theta);
		SavedGame.Set("CurrentCameraTargetPhi", cameraController.cameraMotionBase.phi);
		SavedGame.Set("CameraViewManagerRoverEnabled", allowRoverOrbitChanges);
	}
	
	/// <summary>
	/// Deletes the saved keys and snaps to the current view at its default framing without changing
	/// which view is current.
	/// </summary>
	public void Reset()
	{
		SavedGame.DeleteKey("CurrentCameraTarget");
		SavedGame.DeleteKey("CurrentCameraTargetTheta");
		SavedGame.DeleteKey("CurrentCameraTargetPhi");
		SavedGame.DeleteKey("CameraViewManagerRoverEnabled");
		cameraController.SnapTo(currentCameraView.cameraViewGameObject);	
	}
	
	/// <summary>
	/// Jumps straight to the view without any Leaving or Entering notices, and snaps the drone
	/// instead of moving it.
	/// </summary>
	public void SetCurrentCameraView(CameraView _currentCameraView)
	{
		currentCameraView = _currentCameraView;
		currentCameraView.UseClipPlanes();
		cameraController.SnapTo(currentCameraView.gameObject);
		RoverCameraViewChanged(true, currentCameraView);
	}
	
	public void UpdateCurrentCameraView()
	{
		cameraController.SnapTo(currentCameraView.gameObject);
	}
	
	public void DoUpdate()
	{
		// A pinch zooms out when the view has a parent and is checked before the double click, so
		// one input never does both.
		if(!IM.InputConsumed && IM.pinchThisFrame && currentCameraView.parent != null && !Controller.Open)
		{
			IM.InputConsumed = true;
			ZoomOut();
		}
		else if(!IM.InputConsumed && IM.downThisFrame && IM.doubleClick && !Controller.Open)
		{
			if(!currentCameraView.CameraViewChangeAllowed())
			{
				// A puzzle veto also skips this view's puzzle update at the end of the method for
				// this frame.
				return;
			}
			// Colliders are on only for the raycast, so only allowed children of the current view
			// can be hit.
			currentCameraView.SetChildrenCollidersEnabled(true);
			GameObject selectedObject = Utilities.GetClickedGameObject(IM.position);
			
			currentCameraView.SetChildrenCollidersEnabled(false);
			
			CameraView selectedCameraView = currentCameraView.GetSelectedCameraView(selectedObject);
			if(selectedCameraView != null)
			{
				// check zoom in allowed
				CameraMovementTypes cameraMovementType = selectedCameraView.enterViaZoomInTransition;
				float theta = 0;
				float phi = 0;
				bool usingCustomClipPlanes = false;
				// The chapter can veto the zoom in, and through the ref parameters it can change
				// the movement type, supply explicit angles (zero by default) or say it has set
				// its own clip planes.
				if(chapter.CheckZoomInAllowed(currentCameraView, selectedCameraView, ref cameraMovementType, ref theta, ref phi, ref usingCustomClipPlanes))
				{
					IM.InputConsumed = true;
					Transition(selectedCameraView, cameraMovementType, ZoomType.ZoomIn, theta, phi, usingCustomClipPlanes);
				}
			}
			else if(!IM.isTouch && currentCameraView.parent != null && chapter.CheckZoomOutAllowed(currentCameraView))
			{
				IM.InputConsumed = true;
				ZoomOut();
			}
		}
		
		currentCameraView.DoUpdate();
	}
	
	public void DoFixedUpdate()
	{
		currentCameraView.DoFixedUpdate();
	}
	
	public void DoOnGUI()
	{
		currentCameraView.DoOnGUI();
	}
	
	public void ZoomOut()
	{
		if(currentCameraView.parent == null)
		{
			return;
		}
		
		// Does nothing at the root. This overload uses the parent's enterViaZoomOutTransition, and
		// the overload below forces explicit angles.
		Transition(currentCameraView.parent, currentCameraView.parent.enterViaZoomOutTransition, ZoomType.ZoomOut, 0, 0);
	}
	
	public void ZoomOut(CameraMovementTypes cameraMovementType)
	{
		if(currentCameraView.parent == null)
		{
			return;
		}
		
		Transition(currentCameraView.parent, cameraMovementType, ZoomType.ZoomOut, 0, 0);
	}
	
	public void ZoomOut(float theta, float phi)
	{
		if(currentCameraView.parent == null)
		{
			return;
		}
		
		Transition(currentCameraView.parent, CameraMovementTypes.TransitionToExplicit, ZoomType.ZoomOut, theta, phi);
	}
	
	public void ZoomIn(CameraView selectedCameraView)
	{
		Transition(selectedCameraView, selectedCameraView.enterViaZoomInTransition, ZoomType.ZoomIn, 0, 0);
	}

	/// <summary>
	/// Moves within the current view without any zoom notices, and resets the camera to the view's
	/// own clip planes first.
	/// </summary>
	public void TransitionTo(float theta, float phi)
	{
		currentCameraView.UseClipPlanes();
		cameraController.TransitionTo(currentCameraView.cameraViewGameObject, theta, phi);
	}
	
	public void SnapTo(float theta, float phi)
	{
		currentCameraView.UseClipPlanes();
		cameraController.SnapTo(currentCameraView.cameraViewGameObject, theta, phi);
	}
	
	public void Transition(CameraViewId newCameraViewId, CameraMovementTypes cameraMovementType, ZoomType zoomType, float theta, float phi)
	{
		Transition(GetCameraView(newCameraViewId), cameraMovementType, zoomType, theta, phi);
	}
	
	public void Transition(CameraView newCameraView, CameraMovementTypes cameraMovementType, ZoomType zoomType, float theta, float phi)
	{
		Transition(newCameraView, cameraMovementType, zoomType, theta, phi, false);
	}
	
	public void Transition(CameraView newCameraView, CameraMovementTypes cameraMovementType, ZoomType zoomType, float theta, float phi, bool usingCustomClipPlanes)
	{
		if(newCameraView == null)
		{
			return;
		}
		
		// Finishes a move still in flight before the fields are overwritten, so its End-phase
		// notices reach the correct pair of views.
		CheckTransitionEndEarly();

		transitioning = zoomType;
		cameraViewBeingLeft = currentCameraView;
		
		if(zoomType == ZoomType.ZoomOut)
		{
			currentCameraView.LeavingViaZoomOut(ZoomPhase.Start);
			newCameraView.EnteringViaZoomOut(currentCameraView, ZoomPhase.Start);
		}
		else
		{
			currentCameraView.LeavingViaZoomIn(newCameraView, ZoomPhase.Start);
			newCameraView.EnteringViaZoomIn(ZoomPhase.Start);
		}
		
		// When the chapter reports custom clip planes, the planes are left as they are for the
		// move.
		if(!usingCustomClipPlanes)
		{
			currentCameraView.UseGenerousClipPlanes(newCameraView);
		}
		
		// The callback fires when the camera controller finishes, and ZoomInDone or ZoomOutDone
		// then sends the End-phase notices.
		CameraMotionDoneDelegate CameraMotionDone = zoomType == ZoomType.ZoomIn ? new CameraMotionDoneDelegate(ZoomInDone) : new CameraMotionDoneDelegate(ZoomOutDone);
		
		if(cameraMovementType == CameraMovementTypes.TransitionToClosestPoint)
		{
			cameraController.TransitionToClosestPoint(
				newCameraView.cameraViewGameObject,
				CameraMotionDone);
		}
		else if(cameraMovementType == CameraMovementTypes.TransitionToDefault)
		{
			cameraController.TransitionToDefault(
				newCameraView.cameraViewGameObject,
				CameraMotionDone);
		}
		else if(cameraMovementType == CameraMovementTypes.TransitionToExplicit)
		{
			cameraController.TransitionTo(
				newCameraView.cameraViewGameObject,
				theta, phi,
				CameraMotionDone);
		}
		else
		{
			Debug.Log("Unsupported transition type");
			cameraController.SnapTo(newCameraView.cameraViewGameObject);
		}
		
		RoverCameraViewChanged(false, newCameraView);
		
		// Current switches as soon as the move starts. During the move, current is the destination
		// and previous is the source, and the Done handlers rely on that.
		previousCameraView = currentCameraView;
		currentCameraView = newCameraView;
	}
	
	private void CheckTransitionEndEarly()
	{
		if(transitioning == ZoomType.ZoomIn)
		{
			ZoomInDone();
		}
		else if(transitioning == ZoomType.ZoomOut)
		{
			ZoomOutDone();
		}
	}
	
	private void ZoomInDone()
	{
		currentCameraView.UseClipPlanes();
		// Clears the controller callback so a completion forced by CheckTransitionEndEarly cannot
		// fire a second time when the camera arrives.
		cameraController.CameraMotionDone = null;
		if(previousCameraView != null)
		{
			previousCameraView.LeavingViaZoomIn(currentCameraView, ZoomPhase.End);
		}
		currentCameraView.EnteringViaZoomIn(ZoomPhase.End);
		transitioning = ZoomType.None;
		cameraViewBeingLeft = null;
	}
	
	private void ZoomOutDone()
	{
		currentCameraView.UseClipPlanes();
		cameraController.CameraMotionDone = null;
		if(previousCameraView != null)
		{
			previousCameraView.LeavingViaZoomOut(ZoomPhase.End);
		}
		currentCameraView.EnteringViaZoomOut(previousCameraView, ZoomPhase.End);
		transitioning = ZoomType.None;
		cameraViewBeingLeft = null;
	}
	
	/// <summary>
	/// Priority order is the view's own orbit, then the nearest ancestor with an orbit when
	/// roverOrbitParent is set, then a fixed roverPosition. With init true the drone snaps,
	/// otherwise it travels.
	/// </summary>
	private void RoverCameraViewChanged(bool init, CameraView roverCameraView)
	{
		if(!allowRoverOrbitChanges)
		{
			return;
		}
		
		if(DroneBehavior.instance != null)
		{
			if(init)
			{
				if(roverCameraView.roverOrbit)
				{
					DroneBehavior.instance.SnapToOrbit(roverCameraView);
				}
				else if(roverCameraView.roverOrbitParent)
				{
					roverCameraView = FindParentWithOrbit(roverCameraView);
					if(roverCameraView != null)
					{
						DroneBehavior.instance.SnapToOrbit(roverCameraView);
					}
				}
				else if(roverCameraView.roverPosition != null)
				{
					DroneBehavior.instance.SnapToTransform(roverCameraView.roverPosition);
				}
			}
			else
			{
				if(roverCameraView.roverOrbit)
				{
					DroneBehavior.instance.GoToOrbit(roverCameraView);
				}
				else if(roverCameraView.roverOrbitParent)
				{
					roverCameraView = FindParentWithOrbit(roverCameraView);
					if(roverCameraView != null)
					{
						DroneBehavior.instance.GoToOrbit(roverCameraView);
					}
				}
				else if(roverCameraView.roverPosition != null)
				{
					DroneBehavior.instance.GoTo(roverCameraView.roverPosition);
				}
			}
		}
	}
	
	private CameraView FindParentWithOrbit(CameraView initialCameraView)
	{
		// The walk stops at the root, or if a parent cycle leads back to the starting view, and
		// returns null when no ancestor has an orbit.
		for(CameraView currentParent = initialCameraView.parent; currentParent != null && currentParent != initialCameraView; currentParent = currentParent.parent)
		{
			if(currentParent.roverOrbit)
			{
				return currentParent;
			}
		}
		return null;
	}
	
	private void AddToLookupDictionary(CameraView cameraView)
	{
		if(cameraView.cameraViewId != CameraViewId.NotApplicable)
		{
			// If two views share an id, the one indexed later replaces the earlier one.
			idsToCameraViews[cameraView.cameraViewId] = cameraView;
		}
	}
	
	public CameraView GetCameraView(CameraViewId cameraViewId)
	{
		if(idsToCameraViews.ContainsKey(cameraViewId))
		{
			return idsToCameraViews[cameraViewId];
		}
		return null;
	}
	
	public bool CurrentCameraViewIsOrIsChildOf(CameraViewId cameraViewId)
	{
		// NotApplicable always returns false, since such views are never put in the dictionary.
		if(cameraViewId == CameraViewId.NotApplicable || GetCameraView(cameraViewId) == null)
		{
			return false;
		}
		return CurrentCameraViewIsOrIsChildOf(GetCameraView(cameraViewId));
	}
	
	public bool CurrentCameraViewIsOrIsChildOf(CameraView cameraView)
	{
		List<CameraView> cameraViewsChecked = new List<CameraView>();
		return CurrentCameraViewIsOrIsChildOf(cameraView, ref cameraViewsChecked);
	}
	
	/// <summary>
	/// Walks depth-first down the children from cameraView and reports whether the current view is
	/// reached. Already-visited views return false, so repeated children or cycles still end.
	/// </summary>
	public bool CurrentCameraViewIsOrIsChildOf(CameraView cameraView, ref List<CameraView> viewsChecked)
	{
		if(viewsChecked.Contains(cameraView))
		{
			return false;
		}
		
		viewsChecked.Add(cameraView);
		
		if(currentCameraView == cameraView)
		{
			return true;
		}
		for(int i = 0; i < cameraView.children.Length; i++)
		{
			if(CurrentCameraViewIsOrIsChildOf(cameraView.children[i], ref viewsChecked))
			{
				return true;
			}
		}
		return false;
	}
}

public enum ZoomType
{
	/// <summary>
	/// None marks that no transition is in progress.
	/// </summary>
	None,
	ZoomIn,
	ZoomOut
}

public enum ZoomPhase
{
	Start,
	End
}

public enum CameraMovementTypes
{
	TransitionToClosestPoint,
	TransitionToDefault,
	TransitionToExplicit
}
