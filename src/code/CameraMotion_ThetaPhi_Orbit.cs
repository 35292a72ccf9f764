/*
 * Orbit mapping: the frame rotation is yawed by -theta about up and pitched by phi about right.
 * The camera sits orbitDistance behind the reference point along that rotation's forward, so it
 * always faces the point.
 */
using UnityEngine;

public class CameraMotion_ThetaPhi_Orbit : CameraMotion_ThetaPhi_Base
{
	public CameraMotion_ThetaPhi_Orbit(GameObject crf, bool useInitialTheta, bool useInitialPhi, float thetaInitial, float phiInitial) : base(crf, useInitialTheta, useInitialPhi, thetaInitial, phiInitial)
	{
	}
	
	protected override void ComputeCameraTransformFromInternalParameters(float inTheta, float inPhi, float inOrbitDistance, out Vector3 newPosition, out Quaternion newRotation)
	{
		newRotation = refRotation * Quaternion.AngleAxis(-inTheta, Vector3.up) * Quaternion.AngleAxis(inPhi, Vector3.right);
		newPosition = refPosition - (newRotation * Vector3.forward) * inOrbitDistance;
	}
}
