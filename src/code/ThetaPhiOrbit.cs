/*
 * Orbit mapping for ThetaPhiBase. It yaws by -theta and pitches by phi about axes passed through
 * Utilities.NegateIfOrtho with the frame's custom axis, then adds a half turn about that axis. The
 * camera is placed orbitDistance back along the resulting forward, so it faces the frame's
 * position. Each computed pose is also copied onto the shared desired-transform object.
 */
using UnityEngine;

public class ThetaPhiOrbit : ThetaPhiBase
{
	public ThetaPhiOrbit(GameObject targetObject) : base(targetObject)
	{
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
		// With Axis.None the custom axis is zero, so the Euler term is identity. Axis.Y gives
		// Euler(0, 180, 0), a half turn about up.
		_targetRotation = targetObject.transform.rotation * Quaternion.AngleAxis(-inTheta, Utilities.NegateIfOrtho(targetData.CustomAxisRotation, Vector3.up)) * Quaternion.AngleAxis(inPhi, Utilities.NegateIfOrtho(targetData.CustomAxisRotation, Vector3.right)) * Quaternion.Euler(targetData.CustomAxisRotation * 180.0f);
		_targetPosition = targetObject.transform.position - (_targetRotation * Utilities.NegateIfOrtho(targetData.CustomAxisRotation, Vector3.forward)) * inOrbitDistance;

		desiredTransform.transform.position = _targetPosition;
		desiredTransform.transform.rotation = _targetRotation;
	}
	
	/// <summary>
	/// Uses the stored theta and phi with the plain up, right and forward axes, so the custom axis
	/// has no effect on this overload.
	/// </summary>
	protected override void ComputeCameraTransformFromInternalParameters(out Vector3 _targetPosition, out Quaternion _targetRotation)
	{
		_targetRotation = targetObject.transform.rotation * Quaternion.AngleAxis(-theta, Vector3.up) * Quaternion.AngleAxis(phi, Vector3.right);
		_targetPosition = targetObject.transform.position - (_targetRotation * Vector3.forward) * targetData.orbitOnly_Distance;
	}
}
