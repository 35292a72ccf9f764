/*
 * Pan-tilt mapping: the camera stays at the reference position and only rotates, yawing by +theta
 * and pitching by -phi.
 */
using UnityEngine;

public class CameraMotion_ThetaPhi_PanTilt : CameraMotion_ThetaPhi_Base
{
	public CameraMotion_ThetaPhi_PanTilt(GameObject crf, bool useInitialTheta, bool useInitialPhi, float thetaInitial, float phiInitial) : base(crf, useInitialTheta, useInitialPhi, thetaInitial, phiInitial)
	{
	}
	
	protected override void ComputeInternalParametersFromCameraTransform(Vector3 inPosition, Quaternion inRotation, out float thetaNew, out float phiNew)
	{
		base.ComputeInternalParametersFromCameraTransform(inPosition, inRotation, out thetaNew, out phiNew);

		// Both angles read by the inherited method are negated, because this mapping applies theta
		// and phi with signs opposite to the orbit's.
		thetaNew = -thetaNew;
		phiNew = -phiNew;
	}

	protected override void ComputeCameraTransformFromInternalParameters(float inTheta, float inPhi, float inOrbitDistance, out Vector3 newPosition, out Quaternion newRotation)
	{
		newRotation = refRotation * Quaternion.AngleAxis(inTheta, Vector3.up) * Quaternion.AngleAxis(-inPhi, Vector3.right);
		newPosition = refPosition;
	}
}
