/*
 * Keeps one theta/phi camera motion built from a reference-frame object and passes each frame's
 * drag deltas to it. TransitionToNewFrame drops the current motion and builds the orbit or
 * pan-tilt variant, as chosen by the frame's CameraController_FrameData. When that component is
 * absent, the motion stays null and DoFrame_Update does nothing.
 */
using UnityEngine;

public class CameraController3
{
	public CameraMotionBase cameraMotionBase;
	
	public CameraController3()
	{
	}
	
	public CameraController3(GameObject crf)
	{
		// Both flags are true and both angles are zero, so the new motion starts at theta 0 and
		// phi 0 instead of at angles read from the main camera.
		TransitionToNewFrame(crf, true, true, 0,0);
	}

	public void TransitionToNewFrame(GameObject crf)
	{
		TransitionToNewFrame(crf, false, false, 0.0f, 0.0f);
	}
	
	public void TransitionToNewFrame(GameObject crf, bool useInitialTheta, bool useInitialPhi, float thetaInitial, float phiInitial)
	{
		// Cleared first so that a frame with no data component, or a motion type that matches
		// neither branch, leaves no motion from the previous frame behind.
		cameraMotionBase = null;

		CameraController_FrameData cfd = crf.GetComponent<CameraController_FrameData>();
		if(cfd != null)
		{
			if(cfd.motionType == CameraController_FrameData.MotionType.Orbit)
			{
				cameraMotionBase = new CameraMotion_ThetaPhi_Orbit(crf, useInitialTheta, useInitialPhi, thetaInitial, phiInitial);
			}
			
			if(cfd.motionType == CameraController_FrameData.MotionType.PanTilt)
			{
				cameraMotionBase = new CameraMotion_ThetaPhi_PanTilt(crf, useInitialTheta, useInitialPhi, thetaInitial, phiInitial);
			}
		}
	}

	public void ModifyRefPosition(Vector3 newRefPosition)
	{
		cameraMotionBase.refPosition = newRefPosition;
	}
	
	public void ModifyRefRotation(Quaternion newRefRotation)
	{
		cameraMotionBase.refRotation = newRefRotation;
	}

	public void DoFrame_Update(float dx, float dy)
	{
		if(cameraMotionBase != null)
		{
			cameraMotionBase.DoFrame_Update(dx, dy);
		}
	}
}
