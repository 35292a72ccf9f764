/*
 * Positions a drone that chapters drive by calling DoUpdate each frame, with Load, Save and Reset
 * keeping only its position and rotation. A flight, run by an Animate, moves it from the pose it
 * had at the flight's start either to a target object or onto an orbit circle around a CameraView.
 * With no flight running, an orbit set and auto behaviors allowed, it circles the orbit's centre
 * and faces it, easing its angle towards a desired angle that follows the main camera in realtime
 * mode or is set by the caller. Bay doors are animated by an open amount from 0 to 1, and fans
 * spin while on.
 */
using UnityEngine;

public class DroneBehavior : MonoBehaviour
{
	public static DroneBehavior instance;

	// Set by the scene; each may be missing
	public GameObject bayDoorLeft;
	public GameObject bayDoorRight;
	public GameObject[] fans = new GameObject[4];

	const float flightPeriod = 3;
	const float orbitFlightPeriod = 3;
	const float orbitAngleEasing = 1.5f;
	// in realtime the drone keeps to one side of the camera so it does not block the view
	const float realtimeOrbitAngleOffset = 45;
	const float bayDoorAngle = 90;
	const float bayDoorPeriod = 2;
	const float fanDegreesPerSecond = 720;

	const string positionKey = "DronePosition";
	const string rotationKey = "DroneRotation";

	/// <summary>
	/// Captured in Awake and restored by Reset.
	/// </summary>
	Vector3 scenePosition;
	Quaternion sceneRotation;

	bool autoBehaviors = true;
	/// <summary>
	/// Makes a second DoUpdate in the same frame do nothing, so animations and easing advance once
	/// per frame.
	/// </summary>
	int lastUpdateFrame = -1;

	// current flight
	Animate flightAnimation;
	GameObject flightTarget;
	Vector3 flightStartPosition;
	Quaternion flightStartRotation;

	// orbit
	CameraView orbitCameraView;
	float currentOrbitAngle;
	float desiredOrbitAngle;
	bool orbitInRealtime = true;

	// bay doors
	Animate bayDoorsAnimation;
	/// <summary>
	/// 0 is closed and 1 is fully open; kept so a new door move starts from wherever the doors are.
	/// </summary>
	float bayDoorsOpenAmount = 0;
	float bayDoorsStartAmount;
	float bayDoorsEndAmount;
	/// <summary>
	/// Closed Euler angles captured in Awake; SetBayDoors turns each door from these about its
	/// local z axis.
	/// </summary>
	Vector3 bayDoorLeftClosed;
	Vector3 bayDoorRightClosed;

	bool fansOn = false;

	void Awake()
	{
		instance = this;

		scenePosition = transform.position;
		sceneRotation = transform.rotation;

		if(bayDoorLeft != null)
		{
			bayDoorLeftClosed = bayDoorLeft.transform.localEulerAngles;
		}
		if(bayDoorRight != null)
		{
			bayDoorRightClosed = bayDoorRight.transform.localEulerAngles;
		}
	}

	public void Load()
	{
		StopFlight();
		// The current pose is the default, so without saved keys the drone stays where it is.
		transform.position = SavedGame.Get(positionKey, transform.position);
		transform.rotation = SavedGame.Get(rotationKey, transform.rotation);
		if(orbitCameraView != null)
		{
			// The orbit angle is taken from the loaded position so orbiting resumes from there
			// instead of jumping.
			currentOrbitAngle = GetAngleAroundOrbit(transform.position);
		}
	}

	public void Save()
	{
		SavedGame.Set(positionKey, transform.position);
		SavedGame.Set(rotationKey, transform.rotation);
	}

	public void Reset()
	{
		SavedGame.DeleteKey(positionKey);
		SavedGame.DeleteKey(rotationKey);

		StopFlight();
		transform.position = scenePosition;
		transform.rotation = sceneRotation;
		if(orbitCameraView != null)
		{
			currentOrbitAngle = GetAngleAroundOrbit(transform.position);
		}
		autoBehaviors = true;

		// The door animation is dropped first so its next update cannot overwrite the closed
		// doors.
		bayDoorsAnimation = null;
		SetBayDoors(0);
		fansOn = false;
	}

	public void DoUpdate()
	{
		// some chapters call this twice a frame
		if(lastUpdateFrame == Time.frameCount)
		{
			return;
		}
		lastUpdateFrame = Time.frameCount;

		if(flightAnimation != null)
		{
			if(orbitCameraView != null)
			{
				// The angle keeps easing during a flight, so a flight to the orbit heads for a
				// point that moves with the camera.
				UpdateOrbitAngle();
			}
			flightAnimation.Update();
		}
		else if(orbitCameraView != null && autoBehaviors)
		{
			UpdateOrbitAngle();
			transform.position = GetOrbitPosition(currentOrbitAngle);
			transform.rotation = GetOrbitRotation(transform.position, transform.rotation);
		}

		if(bayDoorsAnimation != null)
		{
			bayDoorsAnimation.Update();
		}

		if(fansOn)
		{
			foreach(GameObject fan in fans)
			{
				if(fan != null)
				{
					// Scaled by frame time, so at 720 degrees per second each fan makes two turns
					// a second.
					fan.transform.Rotate(Vector3.up, fanDegreesPerSecond * Time.deltaTime);
				}
			}
		}
	}

	public void DoOnGUI()
	{
	}

	public void AllowAutoBehaviors(bool allow)
	{
		autoBehaviors = allow;
	}

	#region flights

	public void PositionDrone(GameObject position)
	{
		SnapToTransform(position);
	}

	public void GoTo(GameObject target)
	{
		GoTo(target, null, null, null);
	}

	public void GoTo(GameObject target, Animate.AnimationStartDelegate start, Animate.AnimationDoneDelegate done, Animate.AnimationUpdateDelegate update)
	{
		// Clearing the orbit means the drone stays at the target after landing instead of
		// returning to orbit.
		orbitCameraView = null;
		flightTarget = target;
		StartFlight(flightPeriod, FlightUpdate, start, done, update);
	}

	public void GoToOrbit(CameraView roverCameraView)
	{
		if(roverCameraView == null)
		{
			return;
		}
		SetOrbit(roverCameraView);
		// The flight aims at the orbit point at the drone's own angle, which then eases towards
		// the desired angle.
		currentOrbitAngle = GetAngleAroundOrbit(transform.position);
		flightTarget = null;
		StartFlight(orbitFlightPeriod, FlightToOrbitUpdate, null, null, null);
	}

	public void SnapToOrbit(CameraView roverCameraView)
	{
		if(roverCameraView == null)
		{
			return;
		}
		StopFlight();
		SetOrbit(roverCameraView);
		if(orbitInRealtime)
		{
			desiredOrbitAngle = GetRealtimeOrbitAngle();
		}
		// A snap skips the easing and lands straight on the desired angle.
		currentOrbitAngle = desiredOrbitAngle;
		transform.position = GetOrbitPosition(currentOrbitAngle);
		transform.rotation = GetOrbitRotation(transform.position, transform.rotation);
	}

	public void SnapToTransform(GameObject target)
	{
		StopFlight();
		orbitCameraView = null;
		transform.position = target.transform.position;
		transform.rotation = target.transform.rotation;
	}

	void StartFlight(float period, Animate.AnimationUpdateDelegate flightUpdate, Animate.AnimationStartDelegate start, Animate.AnimationDoneDelegate done, Animate.AnimationUpdateDelegate update)
	{
		flightStartPosition = transform.position;
		flightStartRotation = transform.rotation;

		flightAnimation = new Animate(gameObject, period);
		flightAnimation.AnimationStart = start;
		flightAnimation.AnimationUpdate = flightUpdate;
		// The flight's own update runs before the caller's, so the caller sees this frame's pose;
		// the same order puts FlightDone before the caller's done.
		flightAnimation.AnimationUpdate += update;
		flightAnimation.AnimationDone = FlightDone;
		flightAnimation.AnimationDone += done;
		flightAnimation.Start();
	}

	void StopFlight()
	{
		flightAnimation = null;
		flightTarget = null;
	}

	void FlightUpdate(Animate animation)
	{
		if(flightTarget == null)
		{
			return;
		}
		float fraction = Functions.EaseInOut(animation.scale);
		// The target's pose is read each frame, so a moving target is followed until the fraction
		// reaches 1.
		transform.position = Vector3.Lerp(flightStartPosition, flightTarget.transform.position, fraction);
		transform.rotation = Quaternion.Slerp(flightStartRotation, flightTarget.transform.rotation, fraction);
	}

	void FlightToOrbitUpdate(Animate animation)
	{
		float fraction = Functions.EaseInOut(animation.scale);
		Vector3 orbitPosition = GetOrbitPosition(currentOrbitAngle);
		transform.position = Vector3.Lerp(flightStartPosition, orbitPosition, fraction);
		// The start rotation is the fallback when the orbit point lies straight above or below the
		// centre.
		transform.rotation = Quaternion.Slerp(flightStartRotation, GetOrbitRotation(orbitPosition, flightStartRotation), fraction);
	}

	void FlightDone(Animate animation)
	{
		// a done callback may already have started the next flight
		if(flightAnimation == animation)
		{
			flightAnimation = null;
			flightTarget = null;
		}
	}

	#endregion
	#region orbit

	public float GetCurrentAngleAroundOrbit()
	{
		return currentOrbitAngle;
	}

	public void SetDesiredAngleAroundOrbit(float angle)
	{
		orbitInRealtime = false;
		desiredOrbitAngle = angle;
	}

	// the desired angle follows the camera around the orbit
	public void SetUpdateRoverOrbitInRealtime()
	{
		orbitInRealtime = true;
	}

	void SetOrbit(CameraView roverCameraView)
	{
		if(roverCameraView != orbitCameraView)
		{
			orbitInRealtime = true;
		}
		orbitCameraView = roverCameraView;
	}

	void UpdateOrbitAngle()
	{
		if(orbitInRealtime)
		{
			desiredOrbitAngle = GetRealtimeOrbitAngle();
		}
		// Each frame covers a share of the shortest way round; from 350 to 10 the difference is
		// 20, and at 0.02 s a frame the share is 0.03, giving a step of 0.6 and a new angle of
		// 350.6. Frames of 0.67 s or longer close the whole gap at once.
		float step = Mathf.DeltaAngle(currentOrbitAngle, desiredOrbitAngle) * Mathf.Clamp01(orbitAngleEasing * Time.deltaTime);
		currentOrbitAngle = Mathf.Repeat(currentOrbitAngle + step, 360);
	}

	float GetRealtimeOrbitAngle()
	{
		if(Camera.main == null)
		{
			return currentOrbitAngle;
		}
		// The 45 degree offset keeps the drone to one side of the camera rather than in line with
		// it.
		return Mathf.Repeat(GetAngleAroundOrbit(Camera.main.transform.position) + realtimeOrbitAngleOffset, 360);
	}

	Vector3 GetOrbitCenter()
	{
		return orbitCameraView.cameraViewGameObject.transform.position;
	}

	// angle around the orbit's vertical axis, 0 along +z, growing clockwise seen from above
	float GetAngleAroundOrbit(Vector3 position)
	{
		Vector3 offset = position - GetOrbitCenter();
		// Straight above or below the centre the angle is undefined, so the current one is kept.
		if(offset.x == 0 && offset.z == 0)
		{
			return currentOrbitAngle;
		}
		return Mathf.Repeat(Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg, 360);
	}

	Vector3 GetOrbitPosition(float angle)
	{
		// Angle 0 puts the drone along +z from the centre and 90 along +x, at the view's orbit
		// distance.
		return GetOrbitCenter() + Quaternion.Euler(0, angle, 0) * Vector3.forward * orbitCameraView.roverOrbitDistance;
	}

	// facing the centre of the orbit
	Quaternion GetOrbitRotation(Vector3 position, Quaternion current)
	{
		Vector3 toCenter = GetOrbitCenter() - position;
		toCenter.y = 0;
		// Height is ignored, and when the drone is over the centre no direction exists, so the
		// given rotation is kept.
		if(toCenter.sqrMagnitude < 0.000001f)
		{
			return current;
		}
		return Quaternion.LookRotation(toCenter);
	}

	#endregion
	#region bay doors and fans

	public void OpenBayDoors(Animate.AnimationDoneDelegate done)
	{
		MoveBayDoors(1, done);
	}

	public void SnapOpenBayDoors()
	{
		bayDoorsAnimation = null;
		SetBayDoors(1);
	}

	public void CloseBayDoors()
	{
		MoveBayDoors(0, null);
	}

	void MoveBayDoors(float openAmount, Animate.AnimationDoneDelegate done)
	{
		// Starting from the present amount lets a close interrupt an opening smoothly.
		bayDoorsStartAmount = bayDoorsOpenAmount;
		bayDoorsEndAmount = openAmount;

		bayDoorsAnimation = new Animate(gameObject, bayDoorPeriod);
		bayDoorsAnimation.AnimationUpdate = BayDoorsUpdate;
		bayDoorsAnimation.AnimationDone = BayDoorsDone;
		// The caller's done runs after BayDoorsDone, so the doors are already at their end amount.
		bayDoorsAnimation.AnimationDone += done;
		bayDoorsAnimation.Start();
	}

	void BayDoorsUpdate(Animate animation)
	{
		SetBayDoors(Mathf.Lerp(bayDoorsStartAmount, bayDoorsEndAmount, Functions.EaseInOut(animation.scale)));
	}

	void BayDoorsDone(Animate animation)
	{
		// Sets the exact end amount even if the last update stopped short of it.
		SetBayDoors(bayDoorsEndAmount);
		// A newer door move may have replaced this animation; only the current one is cleared.
		if(bayDoorsAnimation == animation)
		{
			bayDoorsAnimation = null;
		}
	}

	void SetBayDoors(float openAmount)
	{
		bayDoorsOpenAmount = openAmount;
		if(bayDoorLeft != null)
		{
			bayDoorLeft.transform.localEulerAngles = bayDoorLeftClosed + Vector3.forward * bayDoorAngle * openAmount;
		}
		if(bayDoorRight != null)
		{
			// The doors turn in opposite directions; at an open amount of 0.5 the left turns +45
			// degrees and the right -45 degrees about z.
			bayDoorRight.transform.localEulerAngles = bayDoorRightClosed - Vector3.forward * bayDoorAngle * openAmount;
		}
	}

	public void StartFans()
	{
		fansOn = true;
	}

	public void StopFans()
	{
		fansOn = false;
	}

	#endregion
}
