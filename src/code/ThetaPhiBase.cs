/*
 * Theta/phi camera motion used by CameraController4, which reads limits live from the target
 * frame's CameraController_FrameData. InitTo, SnapTo, TransitionTo and TransitionToClosestPoint
 * set the angles and the desired pose, and all but InitTo begin easing. Update is then called each
 * frame with drag deltas. It integrates velocity with friction, springs the angles back inside
 * limits, retargets the easing and moves Camera.main. It also raises CameraMotionDone when the
 * camera reaches the computed pose after having been away from it. Subclasses supply the mappings
 * between angles and poses.
 */
using UnityEngine;

public class ThetaPhiBase
{
	/// <summary>
	/// Deltas are scaled by these before mouseMotionFactor 4. A dx of 0.001 becomes 1, which
	/// subtracts 4 from theta velocity.
	/// </summary>
	private const float speedHorizontal = 1000;
	private const float speedVertical = 250;

	protected bool printThetaPhi = false;
	
	public float theta;
	public float phi;
	public bool transitioning;

	public CameraMotionDoneDelegate CameraMotionDone;
	
	protected float velocityFrictionFactor;
	protected float angleClampBuffer;
	
	protected float mouseMotionFactor;
	protected float thetaVelocity; 
	protected float phiVelocity;
	
	public EaseInOut3 easeInOut_Position = new EaseInOut3();
	public EaseInOut3 easeInOut_Rotation = new EaseInOut3();

	/// <summary>
	/// Static, so every instance shares one object. The first constructor creates it and later
	/// instances reuse it.
	/// </summary>
	protected static GameObject desiredTransform = null;
	
	public GameObject targetObject;
	protected CameraController_FrameData targetData;

	public ThetaPhiBase(GameObject _targetObject)
	{
		targetObject = _targetObject;
		// The target must carry a CameraController_FrameData, since the lines below dereference it
		// at once.
		targetData = targetObject.GetComponent<CameraController_FrameData>();
		
		angleClampBuffer = 5.0f;

		// Writes the strictly clamped defaults back into the component, so later default lookups
		// from any controller see the corrected values.
		targetData.defaultTheta = ClampTheta(targetData.defaultTheta, true);
		targetData.defaultPhi = ClampPhi(targetData.defaultPhi, true);
		
		mouseMotionFactor = 4.0f;
		velocityFrictionFactor = 8.0f;

		thetaVelocity = 0;
		phiVelocity = 0;

		if(desiredTransform==null)
		{
		desiredTransform = new GameObject("Desired Camera Transform");
		}
	}

	public void InitTo(float targetTheta, float targetPhi)
	{
		// Strict clamp, so InitTo and SnapTo always land inside the limits.
		theta = ClampTheta(targetTheta, true);
		phi = ClampPhi(targetPhi, true);
		
		ComputeCameraTransformFromInternalParameters(theta, phi, targetData.orbitOnly_Distance, out desiredPosition, out desiredRotation);
	}

	public void SnapTo(float targetTheta, float targetPhi)
	{
		InitTo(targetTheta, targetPhi);
		
		// The ease begins at the desired pose instead of at the camera's current pose, as the
		// transitions do.
		easeInOut_Position.BeginEasing(desiredPosition, desiredPosition);
		easeInOut_Rotation.BeginEasing(desiredRotation, desiredRotation);
	}

	public void TransitionToClosestPoint()
	{
		transitioning = true;

		float initTheta, initPhi;
		// Keeps the camera's present direction. For example, a camera reading theta 50 under a
		// thetaMax of 40 targets 40.
		ComputeInternalParametersFromCameraTransform(Camera.main.transform.position, Camera.main.transform.rotation, out initTheta, out initPhi);
		theta = ClampTheta(initTheta, true);
		phi = ClampPhi(initPhi, true);
		
		ComputeCameraTransformFromInternalParameters(theta, phi, targetData.orbitOnly_Distance, out desiredPosition, out desiredRotation);

		easeInOut_Position.BeginEasing(Camera.main.transform.position, desiredPosition);
		easeInOut_Rotation.BeginEasing(Camera.main.transform.rotation, desiredRotation);
	}

	public void TransitionTo(float targetTheta, float targetPhi)
	{
		transitioning = true;

		// Soft clamp: the target may sit up to angleClampBuffer past a limit, and Update then
		// springs it back.
		this.theta = ClampTheta(targetTheta, false);
		this.phi = ClampPhi(targetPhi, false);
		
		ComputeCameraTransformFromInternalParameters(theta, phi, targetData.orbitOnly_Distance, out desiredPosition, out desiredRotation);
		
		easeInOut_Position.BeginEasing(Camera.main.transform.position, desiredPosition);
		easeInOut_Rotation.BeginEasing(Camera.main.transform.rotation, desiredRotation);
	}
	
	protected virtual void ComputeCameraTransformFromInternalParameters(out Vector3 _targetPosition, out Quaternion _targetRotation)
	{
		_targetPosition = Vector3.zero;
		_targetRotation = Quaternion.identity;
	}

	/// <summary>
	/// Once an angle passes a limit, drag input that would push it further is zeroed until drag in
	/// the opposite direction arrives. For example, theta above thetaMax clears allowLeft, blocking
	/// negative dx until a positive dx sets it again. Only input is blocked; existing velocity
	/// still carries on.
	/// </summary>
	private bool allowUp=true;
	private bool allowDown=true;
	private bool allowLeft=true;
	private bool allowRight=true;
	public void Update(float dx, float dy)
	{
		dx*=speedHorizontal;
		dy*=speedVertical;
		
		if(dx>0){
			allowLeft=true;
		}
		else if(dx<0){
			allowRight=true;
		}
		if(dy>0)
		{
			allowDown=true;
		}
		else if(dy<0)
		{
			allowUp=true;
		}
		if(!allowLeft && dx<0)
		{
			dx=0;
		}
		else if(!allowRight && dx>0)
		{
			dx=0;
		}

		if(!allowDown && dy<0)
		{
			dy=0;
		}
		else if(!allowUp && dy>0)
		{
			dy=0;
		}

		thetaVelocity -= dx * mouseMotionFactor;
		phiVelocity -= dy * mouseMotionFactor;
		
		// Capping dt at 0.0825 keeps the friction multiplier at 0.34 or more. A 0.2 s hitch would
		// otherwise give 1 - 1.6 = -0.6 and flip the velocity's sign. At the cap, the spring's
		// Lerp factor of 2.475 is clamped to 1 by Mathf.Lerp, so the angle snaps straight to the
		// limit.
		float dt =Mathf.Clamp(Time.deltaTime,0f,0.0825f);
		thetaVelocity *= 1f - dt * velocityFrictionFactor;
		phiVelocity *= 1f - dt * velocityFrictionFactor;
		
		theta += thetaVelocity *dt;
		phi += phiVelocity *dt;

		if(!targetData.thetaIs360)
		{
			if(theta < targetData.thetaMin)
			{
				theta = Mathf.Lerp(theta, targetData.thetaMin, dt * 30f);
				allowRight=false;
			}
			else if(theta > targetData.thetaMax)
			{
				theta = Mathf.Lerp(theta, targetData.thetaMax, dt * 30f);
				allowLeft=false;
			}
		}
		
		if(phi < targetData.phiMin)
		{
			phi = Mathf.Lerp(phi, targetData.phiMin, dt * 30f);
			allowUp=false;
		}
		else if(phi > targetData.phiMax)
		{
			phi = Mathf.Lerp(phi, targetData.phiMax, dt * 30f);
			allowDown=false;
		}

		// Soft clamp after the spring, limiting overshoot to the buffer.
		theta = ClampTheta(theta, false);
		phi = ClampPhi(phi, false);
		
		ComputeCameraTransformFromInternalParameters(theta, phi, targetData.orbitOnly_Distance, out easeInOut_Position.endValue_Vector3, out easeInOut_Rotation.endValue_Quaternion);
		// Unity's == on Vector3 and Quaternion tolerates tiny differences. The camera is compared
		// before it is moved this frame, so this checks last frame's pose against the new target.
		if(Camera.main.transform.position == easeInOut_Position.endValue_Vector3 && Camera.main.transform.rotation == easeInOut_Rotation.endValue_Quaternion)
		{
			if(transitioning)
			{
				transitioning = false;
				// Fires once per arrival, because transitioning is cleared first.
				if(CameraMotionDone != null)
				{
					CameraMotionDone();
				}
			}
		}
		else
		{
			// Any frame where the camera is off target sets this again. A drag that later settles
			// therefore also fires the stored callback.
			transitioning = true;
		}
		
		Camera.main.transform.position = easeInOut_Position.EvaluateVector3();
		Camera.main.transform.rotation = easeInOut_Rotation.EvaluateQuaternion();
	}

	public Vector3 desiredPosition = Vector3.zero;
	public Quaternion desiredRotation = Quaternion.identity;
	
	protected virtual void ComputeInternalParametersFromCameraTransform(Vector3 inPosition, Quaternion inRotation, out float thetaNew, out float phiNew)
	{
		// Same reading as the other theta/phi base, but taken live from the target object's
		// transform.
		Vector3 relative = Quaternion.Inverse(targetObject.transform.rotation) * (targetObject.transform.position - inPosition).normalized;
		
		Vector3 flatRelative = relative;
		flatRelative.y = 0;
		flatRelative.Normalize();
		thetaNew = Utilities.AngleSigned(flatRelative, Vector3.forward, Vector3.up);
		phiNew = Vector3.Angle(relative, flatRelative);
		if(relative.y>0) { phiNew = -phiNew; }
	}
	
	protected virtual void ComputeCameraTransformFromInternalParameters(float inTheta, float inPhi, float inOrbitDistance, out Vector3 _targetPosition, out Quaternion _targetRotation)
	{
		// The log happens only in debug builds, when printThetaPhi is set or both shift keys are
		// held with one pressed this frame.
		if(Constants.isDebugBuild)
		{
			if(printThetaPhi || DebugButtonComboPressed())
			{
				Debug.Log("Theta: " + inTheta + ", phi: " + inPhi);
			}
		}

		_targetPosition = Vector3.zero;
		_targetRotation = Quaternion.identity;
	}
	
	protected float ClampTheta(float inTheta, bool strict)
	{
		// Strict mode drops the buffer, so limits -30..30 clamp to -30..30 strictly and to -35..35
		// otherwise.
		float buffer = (strict)? 0 : this.angleClampBuffer;
		if(targetData.thetaIs360)
		{
			// A full-circle theta is passed through Utilities.CorrectAngle instead of being
			// clamped, whether or not strict is set.
			return Utilities.CorrectAngle(inTheta);
		}
		return Mathf.Clamp(inTheta, targetData.thetaMin - buffer, targetData.thetaMax + buffer);
	}
	
	protected float ClampPhi(float inPhi, bool strict)
	{
		float buffer = (strict)? 0 : this.angleClampBuffer;
		return Mathf.Clamp(inPhi, targetData.phiMin - buffer, targetData.phiMax + buffer);
	}
	
	
	protected bool DebugButtonComboPressed()
	{
		if(!Constants.isDebugBuild) { return false; }
		
		bool lshiftDown = Input.GetKeyDown(KeyCode.LeftShift);
		bool rshiftDown = Input.GetKeyDown(KeyCode.RightShift);
		
		// True only on the frame one shift key goes down while both are held, so holding the keys
		// logs once, not every frame.
		return (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.RightShift) && ((lshiftDown) || (rshiftDown)));
	}
}
