/*
 * Theta/phi camera motion used by CameraController3. Construction copies the limits from the
 * frame's data, reads the main camera's pose into angles, clamps them and starts easing from the
 * camera's pose to the pose those angles produce. The caller's initial angles then overwrite theta
 * and phi, but not the easing already started. Each DoFrame_Update turns drag deltas into angular
 * velocity with friction and springs the angles back inside their limits. It then writes the
 * resulting pose as the easing end values that move Camera.main. Subclasses supply both mappings
 * between angles and poses.
 */
using UnityEngine;

public class CameraMotion_ThetaPhi_Base : CameraMotionBase
{
	public float theta;
	public float phi;
	public float thetaMin;
	public float thetaMax;
	public float phiMin;
	public float phiMax;
	public bool thetaIs360;
	public float orbitDistance;

	/// <summary>
	/// Velocity keeps the factor 1 - deltaTime*8 each frame. At deltaTime 0.02 that keeps 84% of
	/// it.
	/// </summary>
	protected float velocityFrictionFactor;
	/// <summary>
	/// Soft margin in degrees: the hard clamp allows angles up to this far past the limits, while
	/// the spring in DoFrame_Update pulls them back inside.
	/// </summary>
	protected float angleClampBuffer;
	
	protected float mouseMotionFactor;
	protected float thetaVelocity; 
	protected float phiVelocity;

	public CameraMotion_ThetaPhi_Base(GameObject crf, bool useInitialTheta, bool useInitialPhi, float thetaInitial, float phiInitial) : base(crf, useInitialTheta, useInitialPhi, thetaInitial, phiInitial)
	{
		mouseMotionFactor = 4.0f;
		velocityFrictionFactor = 8.0f;
		angleClampBuffer = 5.0f;
		
		// Calls virtual methods, so a subclass's mapping runs even though this is still the base
		// constructor.
		InitializeWithReferenceFrame(crf);

		// Applied after easing has begun, so the easing still targets the camera-derived angles
		// until the first DoFrame_Update overwrites the end values.
		if(useInitialTheta)
		{
			theta = thetaInitial;
		}

		if(useInitialPhi)
		{
			phi = phiInitial;
		}
	}

	private void InitializeWithReferenceFrame(GameObject crf)
	{
		CameraController_FrameData cfd = crf.GetComponent<CameraController_FrameData>();
		
		if(cfd != null)
		{
			thetaMin = cfd.thetaMin;
			thetaMax = cfd.thetaMax;
			phiMin = cfd.phiMin;
			phiMax = cfd.phiMax;
			thetaIs360 = cfd.thetaIs360;
			orbitDistance = cfd.orbitOnly_Distance;
		}
		
		refPosition = crf.transform.position;
		refRotation = crf.transform.rotation;
		
		thetaVelocity = 0;
		phiVelocity = 0;
		
		float initTheta, initPhi;
		ComputeInternalParametersFromCameraTransform(Camera.main.transform.position, Camera.main.transform.rotation, out initTheta, out initPhi);
		
		float correctedTheta = initTheta;
		if(!thetaIs360)
		{
			correctedTheta = ClampTheta(initTheta);
		}
		float correctedPhi = ClampPhi(initPhi);
		if(true)
		{
			theta = correctedTheta;
			phi = correctedPhi;
			
			Vector3 newPosition = Vector3.zero;
			Quaternion newRotation = Quaternion.identity;
			ComputeCameraTransformFromInternalParameters(theta, phi, orbitDistance, out newPosition, out newRotation);

			easeInOut_Position.BeginEasing(Camera.main.transform.position, newPosition);
			easeInOut_Rotation.BeginEasing(Camera.main.transform.rotation, newRotation);
		}
	}
	
	public override void DoFrame_Update(float dx, float dy)
	{
		// For example, dx 0.5 from rest gives velocity -2. At deltaTime 0.02, friction leaves
		// -1.68, and theta moves by -0.0336.
		thetaVelocity -= dx * mouseMotionFactor;
		phiVelocity -= dy * mouseMotionFactor;
		
		thetaVelocity *= 1f - Time.deltaTime * velocityFrictionFactor;
		phiVelocity *= 1f - Time.deltaTime * velocityFrictionFactor;
		
		theta += thetaVelocity * Time.deltaTime;
		phi += phiVelocity * Time.deltaTime;
		
		// Past a limit, each frame moves theta 30*deltaTime of the way back, which is 60% at
		// deltaTime 0.02. Velocity is not zeroed, so continued dragging fights the spring.
		if(!thetaIs360)
		{
			if(theta < thetaMin) { theta = Mathf.Lerp(theta, thetaMin, Time.deltaTime * 30f); }
			if(theta > thetaMax) { theta = Mathf.Lerp(theta, thetaMax, Time.deltaTime * 30f); }
		}
		
		if(phi < phiMin) { phi = Mathf.Lerp(phi, phiMin, Time.deltaTime * 30f); }
		if(phi > phiMax) { phi = Mathf.Lerp(phi, phiMax, Time.deltaTime * 30f); }
		
		// Hard clamp at limit plus or minus the buffer. With limits -30..30 that is -35..35.
		theta = ClampTheta(theta);
		phi = ClampPhi(phi);
		
		// Writing straight into the easing end values retargets any ease in progress on every
		// frame.
		ComputeCameraTransformFromInternalParameters(theta, phi, orbitDistance, out easeInOut_Position.endValue_Vector3, out easeInOut_Rotation.endValue_Quaternion);
		
		Camera.main.transform.position = easeInOut_Position.EvaluateVector3();
		Camera.main.transform.rotation = easeInOut_Rotation.EvaluateQuaternion();
	}

	protected virtual void ComputeInternalParametersFromCameraTransform(Vector3 inPosition, Quaternion inRotation, out float thetaNew, out float phiNew)
	{
		// Direction from the camera to the reference point, expressed in the frame's local space.
		// Theta is its signed angle from forward about up after flattening. Phi is its angle off
		// the horizontal, negated when the reference point is above the camera.
		Vector3 relative = Quaternion.Inverse(refRotation) * (refPosition - inPosition).normalized;
		
		Vector3 flatRelative = relative;
		flatRelative.y = 0;
		flatRelative.Normalize();
		thetaNew = Utilities.AngleSigned(flatRelative, Vector3.forward, Vector3.up);
		phiNew = Vector3.Angle(relative, flatRelative);
		if(relative.y>0) { phiNew = -phiNew; }
	}
	
	/// <summary>
	/// The base mapping yields the origin and identity; each subclass overrides it.
	/// </summary>
	protected virtual void ComputeCameraTransformFromInternalParameters(float inTheta, float inPhi, float inOrbitDistance, out Vector3 newPosition, out Quaternion newRotation)
	{
		newPosition = Vector3.zero;
		newRotation = Quaternion.identity;
	}

	protected float ClampTheta(float inTheta)
	{
		// With thetaIs360 set, theta is returned as is, with no clamping and no wrapping.
		if(thetaIs360) { return inTheta; }
		return Mathf.Clamp(inTheta, thetaMin - angleClampBuffer, thetaMax + angleClampBuffer);
	}
	
	protected float ClampPhi(float inPhi)
	{
		return Mathf.Clamp(inPhi, phiMin - angleClampBuffer, phiMax + angleClampBuffer);
	}
}
