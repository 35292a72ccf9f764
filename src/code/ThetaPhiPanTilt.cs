/*
 * Pan-tilt mapping for ThetaPhiBase: the camera stays at the frame's position and only rotates,
 * yawing by +theta about up and pitching by -phi about right. Each computed pose is also copied
 * onto the shared desired-transform object.
 */
using UnityEngine;

public class ThetaPhiPanTilt : ThetaPhiBase
{
	public ThetaPhiPanTilt(GameObject targetObject) : base(targetObject)
	{
	}
	
	protected override void ComputeInternalParametersFromCameraTransform(Vector3 inPosition, Quaternion inRotation, out float thetaNew, out float phiNew)
	{
		// Ignores inPosition and inRotation and compares Camera.main's forward with the frame's
		// forward directly. Utilities.AngleSigned is used about up for theta, whose result is
		// negated, and about right for phi.
		thetaNew = -Utilities.AngleSigned(Camera.main.transform.forward, targetObject.transform.forward, Vector3.up);
		phiNew = Utilities.AngleSigned(Camera.main.transform.forward, targetObject.transform.forward, Vector3.right);
	}

	protected override void ComputeCameraTransformFromInternalParameters(float inTheta, float inPhi, float inOrbitDistance, out Vector3 _targetPosition, out Quaternion _targetRotation)
	{
		if(Constants.isDebugBuild)
		{
			if(printThetaPhi || DebugButtonComboPressed())
			{
				Debug.Log("Theta: " + inTheta + ", phi: " + inPhi);
			}
		}
		_targetRotation = targetObject.transform.rotation * Quaternion.AngleAxis(inTheta, Vector3.up) * Quaternion.AngleAxis(-inPhi, Vector3.right);
		_targetPosition = targetObject.transform.position;
		
		desiredTransform.transform.position = _targetPosition;
		desiredTransform.transform.rotation = _targetRotation;
	}

}
