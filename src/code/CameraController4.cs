/*
 * Drives the main camera through a ThetaPhiBase motion. Each SnapTo, InitTo, TransitionTo or
 * TransitionToClosestPoint call throws the current motion away and builds a ThetaPhiOrbit or
 * ThetaPhiPanTilt from the target frame's CameraController_FrameData, then seeds it with target
 * angles. Update is meant to run every frame. It either calls a delegate installed through
 * CustomPath or turns IM's press, drag and release flags into angle deltas for the motion. The
 * done callback lives on the motion object, so each rebuild replaces it.
 */
using UnityEngine;

public delegate void CameraMotionCustomUpdateDelegate();
public delegate void CameraMotionDoneDelegate();

/*
 Camera controller example:
 
 transition that ignores direction, takes into account start and end positions
 controller.TransitionTo(Reference Frame Object, new theta, new phi...)
 controller.TransitionToClosestPoint(Reference Frame Object)
 controller.TransitionToDefault(Reference Frame Object)
 
 instantaneous set to a specific position
 controller.SnapTo(Reference Frame Object, new theta, new phi)
 controller.SnapTo(Reference Frame Object)

 */
public class CameraController4
{
	public bool enabled = true;

	/// <summary>
	/// True from a press that IM had not yet consumed until the matching release. While it is true,
	/// IM's scaled delta feeds the motion every frame.
	/// </summary>
	private bool dragging;
	public ThetaPhiBase cameraMotionBase;
	

	/// <summary>
	/// When this is non-null, Update calls only this delegate and skips input and easing entirely.
	/// The SnapTo, TransitionTo and TransitionToClosestPoint paths clear it, but InitTo and
	/// InitToDefault leave it in place.
	/// </summary>
	private CameraMotionCustomUpdateDelegate CameraMotionCustomUpdate;
	
	public CameraController4()
	{
	}

	/// <summary>
	/// Forwards to the current motion's callback. With no motion, get returns null and set is
	/// dropped, so a callback assigned before a motion exists is lost.
	/// </summary>
	public CameraMotionDoneDelegate CameraMotionDone
	{
		get
		{
			if(cameraMotionBase != null)
			{
				return cameraMotionBase.CameraMotionDone;
			}
			return null;
		}
		set
		{
			if(cameraMotionBase != null)
			{
				cameraMotionBase.CameraMotionDone = value;
			}
		}
	}

	/// <summary>
	/// These views fall back to zero, identity or false while no motion exists, so callers can poll
	/// them before the first SnapTo or TransitionTo.
	/// </summary>
	public Vector3 DesiredPosition { get { return cameraMotionBase == null ? Vector3.zero : cameraMotionBase.desiredPosition;} }
	public Quaternion DesiredRotation { get { return cameraMotionBase == null ? Quaternion.identity : cameraMotionBase.desiredRotation;} }
	public bool Transitioning { get { return cameraMotionBase == null ? false : cameraMotionBase.transitioning;} }
	public float theta { get { return cameraMotionBase == null ? 0 : cameraMotionBase.theta; } }
	public float phi { get { return cameraMotionBase == null ? 0 : cameraMotionBase.phi; } }

	/// <summary>
	/// Moves the target frame GameObject itself, not a stored copy. The next Update recomputes the
	/// desired camera pose around its new position.
	/// </summary>
	public void ModifyRefPosition(Vector3 newtargetPosition)
	{
		cameraMotionBase.targetObject.transform.position = newtargetPosition;
	}
	
	public void ModifyRefRotation(Quaternion newtargetRotation)
	{
		cameraMotionBase.targetObject.transform.rotation = newtargetRotation;
	}

	public void Update()
	{
		// While disabled the camera is not touched at all, so easing, friction and the done
		// callback all pause.
		if(!enabled) { return; } 
		if(CameraMotionCustomUpdate != null)
		{
			CameraMotionCustomUpdate();
		}
		else if(cameraMotionBase != null && (Controller.controllerState!=Controller.ControllerState.Open))
		{
			// The press frame and the release frame only flip dragging and consume input. Neither
			// calls the motion's Update, so the camera holds still on those two frames.
			if(!IM.InputConsumed && IM.downThisFrame)
			{
				IM.InputConsumed = true;
				dragging = true;
			}
			else if(dragging && IM.upThisFrame)
			{
				IM.InputConsumed = true;
				dragging = false;
			}
			else if(dragging)
			{
				// Input is marked as consumed on every frame of the drag, not just on the press.
				IM.InputConsumed = true;
				cameraMotionBase.Update(IM.deltaPositionScaled.x, IM.deltaPositionScaled.y);
			}
			else
			{
				// With no drag, zero deltas still let velocity decay, limits spring back and the
				// easing advance.
				cameraMotionBase.Update(0.0f, 0.0f);
			}
		}
		else if(cameraMotionBase != null)
		{
			cameraMotionBase.Update(0.0f, 0.0f);
		}
	}
	
	/// <summary>
	/// Snaps to the frame's default angles. Without a data component on the frame, the motion is
	/// left null.
	/// </summary>
	public void SnapTo(GameObject targetRefFrame)
	{
		cameraMotionBase = null;

		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			SnapTo(targetRefFrame, cfd.defaultTheta, cfd.defaultPhi);
		}
	}
	
	public void SnapTo(GameObject targetRefFrame, float targetTheta, float targetPhi)
	{
		// Clearing the custom path here hands control of the camera back to the motion.
		CameraMotionCustomUpdate = null;
		cameraMotionBase = null;
		
		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			if(cfd.motionType == CameraController_FrameData.MotionType.Orbit)
			{
				cameraMotionBase = new ThetaPhiOrbit(targetRefFrame);
			}
			else if(cfd.motionType == CameraController_FrameData.MotionType.PanTilt)
			{
				cameraMotionBase = new ThetaPhiPanTilt(targetRefFrame);
			}
		}
		
		// SnapTo places the pose without easing from the current camera. Calling Update straight
		// after applies it in this call rather than next frame, subject to the usual enabled and
		// input rules.
		cameraMotionBase.SnapTo(targetTheta, targetPhi);
		Update();
	}

	public void TransitionToClosestPoint (GameObject targetRefFrame)
	{
		TransitionToClosestPoint(targetRefFrame, null);
	}
	
	/// <summary>
	/// Keeps the camera's current viewing direction relative to the new frame, clamped strictly
	/// inside that frame's limits, and eases there.
	/// </summary>
	public void TransitionToClosestPoint (GameObject targetRefFrame, CameraMotionDoneDelegate CameraMotionDone)
	{
		CameraMotionCustomUpdate = null;
		cameraMotionBase = null;
		
		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			if(cfd.motionType == CameraController_FrameData.MotionType.Orbit)
			{
				cameraMotionBase = new ThetaPhiOrbit(targetRefFrame);
			}
			else if(cfd.motionType == CameraController_FrameData.MotionType.PanTilt)
			{
				cameraMotionBase = new ThetaPhiPanTilt(targetRefFrame);
			}
		}
		
		// Ends any drag so that deltas from a press made under the old frame do not push the new
		// motion.
		dragging = false;
		// Must come after the rebuild, because building a new motion discards the previous one
		// together with its callback.
		cameraMotionBase.CameraMotionDone = CameraMotionDone;
		cameraMotionBase.TransitionToClosestPoint();
		Update();
	}

	public void TransitionToDefault(GameObject targetRefFrame)
	{
		TransitionToDefault(targetRefFrame, null);
	}
	
	public void TransitionToDefault(GameObject targetRefFrame, CameraMotionDoneDelegate CameraMotionDone)
	{
		// A null frame logs and returns. A frame without a data component also returns, and unlike
		// the other entry points it leaves the current motion untouched.
		if(targetRefFrame == null)
		{
			Debug.Log ("ERROR: should never get here!");
			return;
		}
		
		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		
		if(cfd != null)
		{
			TransitionTo(targetRefFrame, cfd.defaultTheta, cfd.defaultPhi, CameraMotionDone);
		}
	}
	
	public void TransitionTo(GameObject targetRefFrame, float targetTheta, float targetPhi)
	{
		TransitionTo(targetRefFrame, targetTheta, targetPhi, null);
	}
	
	/// <summary>
	/// Unlike TransitionToClosestPoint, the target angles are clamped with the soft buffer. A
	/// target can therefore sit up to 5 degrees past a limit, and Update's spring then pulls it
	/// back.
	/// </summary>
	public void TransitionTo(GameObject targetRefFrame, float targetTheta, float targetPhi, CameraMotionDoneDelegate CameraMotionDone)
	{
		CameraMotionCustomUpdate = null;
		cameraMotionBase = null;
		
		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			if(cfd.motionType == CameraController_FrameData.MotionType.Orbit)
			{
				cameraMotionBase = new ThetaPhiOrbit(targetRefFrame);
			}
			else if(cfd.motionType == CameraController_FrameData.MotionType.PanTilt)
			{
				cameraMotionBase = new ThetaPhiPanTilt(targetRefFrame);
			}
			else
			{
				Debug.Log("Should never get here!");
			}
		}
		else
		{
			Debug.Log("Should never get here!");
		}
		
		dragging = false;
		cameraMotionBase.CameraMotionDone = CameraMotionDone;
		cameraMotionBase.TransitionTo(targetTheta, targetPhi);
		Update();
	}
	
	/// <summary>
	/// Does not clear the motion. The delegate runs in place of it on every Update until the next
	/// SnapTo or TransitionTo call.
	/// </summary>
	public void CustomPath(CameraMotionCustomUpdateDelegate _CameraMotionCustomUpdate)
	{
		CameraMotionCustomUpdate = _CameraMotionCustomUpdate;
	}

	public void InitToDefault(GameObject targetRefFrame)
	{
		cameraMotionBase = null;

		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			InitTo(targetRefFrame, cfd.defaultTheta, cfd.defaultPhi);
		}
	}
	
	/// <summary>
	/// Only sets the angles and the desired pose. It neither starts easing nor calls Update, so the
	/// camera does not move until a later Update or transition.
	/// </summary>
	public void InitTo(GameObject targetRefFrame, float targetTheta, float targetPhi)
	{
		cameraMotionBase = null;
		
		CameraController_FrameData cfd = targetRefFrame.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			if(cfd.motionType == CameraController_FrameData.MotionType.Orbit)
			{
				cameraMotionBase = new ThetaPhiOrbit(targetRefFrame);
			}
			else if(cfd.motionType == CameraController_FrameData.MotionType.PanTilt)
			{
				cameraMotionBase = new ThetaPhiPanTilt(targetRefFrame);
			}
		}
		
		cameraMotionBase.InitTo(targetTheta, targetPhi);
	}

	/// <summary>
	/// Applies one zero-delta step and ends any drag. Velocity is not zeroed, so it keeps decaying
	/// over later Updates.
	/// </summary>
	public void Stop()
	{
		cameraMotionBase.Update(0.0f, 0.0f);
		dragging = false;
	}
}
