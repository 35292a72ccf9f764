/*
 * Per-reference-frame camera settings read by the motion classes: the motion type, theta and phi
 * limits with their defaults, whether theta wraps all the way round, the orbit distance, and an
 * optional axis for the orbit rotation.
 */
using UnityEngine;

public class CameraController_FrameData : MonoBehaviour
{
	public enum MotionType
	{
		Orbit					= 0,
		PanTilt					= 1,
	}

	public MotionType motionType;
	
	public float thetaMin;
	public float defaultTheta;
	public float thetaMax;
	public float phiMin;
	public float defaultPhi;
	public float phiMax;
	public bool thetaIs360;
	
	public float orbitOnly_Distance;

	public Axis customAxisRotation;
	public enum Axis
	{
		None = 0,
		X = 1,
		Y = 2,
		Z = 3
	}
	/// <summary>
	/// Maps the axis choice to a unit vector. None gives the zero vector, which turns the orbit's
	/// Euler term into identity.
	/// </summary>
	public Vector3 CustomAxisRotation
	{
		get
		{
			if(customAxisRotation == Axis.X) { return Vector3.right; }
			if(customAxisRotation == Axis.Y) { return Vector3.up; }
			if(customAxisRotation == Axis.Z) { return Vector3.forward; }
			return Vector3.zero;
		}
	}
}
