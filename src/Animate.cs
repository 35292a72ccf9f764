/*
 * Moves one transform from captured start values to targets worked out once the delay ends. Start
 * resets the timing, clears the sounds and records the current pose. Each Update measures time on
 * TimeHelper's clock and, once the delay is over, calls Begin a single time to recapture the pose
 * and resolve the position and rotation targets from their Motion. Apply then writes the eased
 * fraction to the transform, and Finish fires AnimationDone and starts the children. Position,
 * rotation and scale each keep a single mode, so the last setter called for a channel wins.
 */
using UnityEngine;
using System.Collections.Generic;

// Moves one object's local position, rotation and scale to a target over period seconds, after delay
// seconds, on the game's pausable clock. Start() it, and call Update() every frame. The starting values
// are taken when the delay ends, and relative targets are measured from them. The children start
// together when this animation ends; a child may have its own delay and children.
public class Animate
{
	/// <summary>
	/// The start and done delegate types have the same shape, so one static method such as
	/// DisallowInput can serve as either kind of callback.
	/// </summary>
	public delegate void AnimationStartDelegate(Animate animation);
	public delegate void AnimationDoneDelegate(Animate animation);
	public delegate void AnimationUpdateDelegate(Animate animation);

	// A sound that follows the movement: silent at the ends, loudest in the middle; it stops with the animation
	public class FractionatedSfx : AnimateSfx
	{
		/// <summary>
		/// The sound has no delay or fades, so it starts on the first update after the delay ends.
		/// </summary>
		internal FractionatedSfx(Animate _animation, AudioSource _sfx, float _volume) : base(_animation, _sfx, _volume, 0f, 0f, 0f)
		{
		}

		internal override void AnimationFinished()
		{
			// Unlike the base class, which stops only when stopAtEndOfAnimation is set, this sound
			// always stops when the animation finishes or is stopped.
			Stop();
		}

		protected override float GetVolume()
		{
			// Uses the raw fraction scale rather than the eased movement, so the loudness follows
			// the elapsed time.
			return base.GetVolume() * Functions.Sine010(animation.scale);
		}
	}

	/// <summary>
	/// How a channel's target is found: None leaves the channel alone in Apply, Target is absolute,
	/// Axis replaces one component, Offset adds to the start, Relative works like
	/// Transform.Translate or Rotate, and AtVelocity derives the period from a speed.
	/// </summary>
	enum Motion
	{
		None,
		Target,
		Axis,
		Offset,
		Relative,
		AtVelocity
	}

	public GameObject gameObject;
	public float period = 1f;
	public float delay;
	public float time;		// seconds since the delay ended; negative during the delay
	public float scale;		// fraction of the period done, 0..1 (the movement itself is eased)
	public int helperId;
	public object helper;

	public AnimationStartDelegate AnimationStart;
	/// <summary>
	/// Runs in Begin before the pose is recaptured, so anything this callback moves becomes the
	/// starting point of the motion.
	/// </summary>
	public AnimationStartDelegate AnimationStartAfterDelay;
	public AnimationUpdateDelegate AnimationUpdate;
	public AnimationDoneDelegate AnimationDone;
	/// <summary>
	/// Fires once, when every child reports Done after this animation has finished.
	/// </summary>
	public AnimationDoneDelegate AnimationChildrenDone;

	public Vector3 startPosition;
	/// <summary>
	/// The Slerp and Relative rotation modes start from startRotation, while Offset and Axis work
	/// from startEulerAngles.
	/// </summary>
	Quaternion startRotation = Quaternion.identity;
	Vector3 startEulerAngles;
	Vector3 startScale = Vector3.one;

	Motion positionMotion = Motion.None;
	Vector3 positionValue;
	Vector3 positionAxis;
	float positionAxisValue;
	Space translateSpace = Space.Self;
	float positionVelocity;
	Vector3 targetPosition;

	Motion rotationMotion = Motion.None;
	Vector3 rotationValue;
	Quaternion rotationTarget = Quaternion.identity;
	Vector3 rotationAxis;
	float rotationAxisValue;
	float rotationVelocity;
	Quaternion targetRotation = Quaternion.identity;

	bool scaling = false;
	Vector3 targetScale = Vector3.one;

	List<Animate> children = new List<Animate>();
	List<AnimateSfx> sfxs = new List<AnimateSfx>();

	bool running = false;
	bool begun = false;
	/// <summary>
	/// True from Finish until every child is Done; Update steps the children only while it is set.
	/// </summary>
	bool childrenRunning = false;
	/// <summary>
	/// The TimeHelper.time value at Start; time is this minus the clock, minus the delay.
	/// </summary>
	float startTime;


	public Animate()
	{
		// A period of 0 makes scale 1 on the first update past the delay, so the animation applies
		// its targets and finishes in that frame.
		period = 0f;
	}

	public Animate(GameObject _gameObject)
	{
		gameObject = _gameObject;
	}

	public Animate(GameObject _gameObject, float _period)
	{
		gameObject = _gameObject;
		period = _period;
	}

	public Animate(GameObject _gameObject, float _period, float _delay)
	{
		gameObject = _gameObject;
		period = _period;
		delay = _delay;
	}

	public Animate(GameObject _gameObject, float _period, float _delay, AnimationDoneDelegate animationDone, object _helper)
	{
		gameObject = _gameObject;
		period = _period;
		delay = _delay;
		AnimationDone = animationDone;
		helper = _helper;
	}


	public Vector3 StartPosition
	{
		get { return startPosition; }
	}

	public Vector3 StartRotation
	{
		get { return startEulerAngles; }
	}

	// An animation that is not running (never started, finished or stopped) is done, once its children are
	public bool Done
	{
		get
		{
			if (running || childrenRunning)
			{
				return false;
			}
			// A child that is still running keeps this animation from being Done, even after
			// childrenRunning has cleared.
			for (int i = 0; i < children.Count; i++)
			{
				if (!children[i].Done)
				{
					return false;
				}
			}
			return true;
		}
	}


	/// <summary>
	/// Static so it can be assigned straight to AnimationStart or AnimationDone, for example
	/// AnimationStart = Animate.DisallowInput.
	/// </summary>
	public static void DisallowInput(Animate animation)
	{
		IM.AllowInput = false;
	}

	public static void AllowInput(Animate animation)
	{
		IM.AllowInput = true;
	}


	public void AddChild(Animate child)
	{
		// Children wait here until this animation finishes; Finish starts them.
		children.Add(child);
	}


	public void Start()
	{
		for (int i = 0; i < children.Count; i++)
		{
			// Stops the children first, so a restart does not leave earlier child runs moving.
			children[i].Stop();
		}
		running = true;
		begun = false;
		childrenRunning = false;
		startTime = TimeHelper.time;
		// A negative time counts down the delay; for example, a delay of 0.5 gives time -0.5 at
		// Start.
		time = -delay;
		scale = 0f;
		for (int i = 0; i < sfxs.Count; i++)
		{
			// Lets each sound play again on this run.
			sfxs[i].Reset();
		}

		if (AnimationStart != null)
		{
			// Called before CaptureStart, so the callback can move the object first.
			AnimationStart(this);
		}
		// Captured here so StartPosition holds values during the delay; Begin captures again for
		// the movement itself.
		CaptureStart();
	}

	public void Update()
	{
		if (running)
		{
			UpdateSelf();
		}

		// Finish sets childrenRunning inside UpdateSelf, so new children get their first Update in
		// the same frame they start.
		if (childrenRunning)
		{
			bool childrenDone = true;
			for (int i = 0; i < children.Count; i++)
			{
				children[i].Update();
				if (!children[i].Done)
				{
					childrenDone = false;
				}
			}
			if (childrenDone)
			{
				childrenRunning = false;
				if (AnimationChildrenDone != null)
				{
					AnimationChildrenDone(this);
				}
			}
		}
	}

	// Halts this animation and its children where they are; no callback is called
	public void Stop()
	{
		running = false;
		childrenRunning = false;
		for (int i = 0; i < sfxs.Count; i++)
		{
			// A base sound stops here only if stopAtEndOfAnimation is set.
			sfxs[i].AnimationFinished();
		}
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Stop();
		}
	}


	// Position (local)

	public void Translate(Vector3 translation)
	{
		Translate(translation, Space.Self);
	}

	// as Transform.Translate, from the starting position
	public void Translate(Vector3 translation, Space relativeTo)
	{
		// The direction is resolved in Begin from the object's transform at that moment.
		positionMotion = Motion.Relative;
		positionValue = translation;
		translateSpace = relativeTo;
	}

	// back to where the object is now
	public void SetPosition()
	{
		// Reads the position now, when this is called, not when the delay ends.
		SetPosition(gameObject.transform.localPosition);
	}

	public void SetPosition(Vector3 position)
	{
		positionMotion = Motion.Target;
		positionValue = position;
	}

	// the position along axis becomes value; the rest stays
	public void SetPosition(float value, Vector3 axis)
	{
		positionMotion = Motion.Axis;
		positionAxisValue = value;
		// Example: start (1,2,3), axis up, value 5 gives the target (1,5,3).
		positionAxis = axis.normalized;
	}

	public void SetPositionOffset(Vector3 offset)
	{
		positionMotion = Motion.Offset;
		positionValue = offset;
	}

	public void TranslateAtVelocity(Vector3 target, float unitsPerSecond)
	{
		positionMotion = Motion.AtVelocity;
		positionValue = target;
		// Begin sets the period to the distance divided by the speed; for example, 6 units at 2
		// per second gives 3 s. A speed of zero or less keeps the period.
		positionVelocity = unitsPerSecond;
	}


	// Rotation (local)

	// as Transform.Rotate, from the starting rotation
	public void Rotate(Vector3 eulerAngles)
	{
		rotationMotion = Motion.Relative;
		// Apply multiplies the start rotation by Euler(value × fraction), so the turn is about
		// local axes.
		rotationValue = eulerAngles;
	}

	public void SetRotation(Vector3 eulerAngles)
	{
		SetRotation(Quaternion.Euler(eulerAngles));
	}

	public void SetRotation(Quaternion rotation)
	{
		rotationMotion = Motion.Target;
		rotationTarget = rotation;
	}

	// the euler angle about axis becomes value; the others stay
	public void SetRotation(float value, Vector3 axis)
	{
		rotationMotion = Motion.Axis;
		rotationAxisValue = value;
		// Example: start angles (10,20,30), axis up, value 90 gives (10,90,30), reached by Slerp.
		rotationAxis = axis.normalized;
	}

	// added to the starting euler angles
	public void SetRotationOffset(Vector3 eulerOffset)
	{
		rotationMotion = Motion.Offset;
		// The Euler angles are lerped directly, so an offset of 360 makes a full turn, which Slerp
		// never would.
		rotationValue = eulerOffset;
	}

	public void RotateAtVelocity(Quaternion target, float degreesPerSecond)
	{
		rotationMotion = Motion.AtVelocity;
		rotationTarget = target;
		// The period becomes the angle divided by the speed, for example 90° at 45°/s gives 2 s.
		// Rotation is resolved after position, so its period wins when both channels use
		// AtVelocity.
		rotationVelocity = degreesPerSecond;
	}


	// Scale (local)

	public void SetScale(Vector3 _scale)
	{
		scaling = true;
		targetScale = _scale;
	}


	// Sounds

	public AnimateSfx PlaySfxAtStart(string sfxName, float volume = 1f, float fadeInTime = 0f, float delay = 0f, float fadeOutTime = 0f, float pitch = 1f)
	{
		// AddSfx returns null without an object or an AudioManager, so the pitch is set only when
		// there is a source. The sound's delay counts from the end of the animation's delay unless
		// playAtStartOfDelay is set.
		AnimateSfx animateSfx = new AnimateSfx(this, AddSfx(sfxName, volume), volume, delay, fadeInTime, fadeOutTime);
		if (animateSfx.sfx != null)
		{
			animateSfx.sfx.pitch = pitch;
		}
		sfxs.Add(animateSfx);
		return animateSfx;
	}

	public FractionatedSfx PlayFractionatedSfxAtStart(string sfxName, float volume)
	{
		FractionatedSfx fractionatedSfx = new FractionatedSfx(this, AddSfx(sfxName, volume), volume);
		sfxs.Add(fractionatedSfx);
		return fractionatedSfx;
	}

	AudioSource AddSfx(string sfxName, float volume)
	{
		if (gameObject == null || AudioManager.instance == null)
		{
			return null;
		}
		return AudioManager.instance.AddSfxToGameObject(gameObject, sfxName, volume);
	}


	void UpdateSelf()
	{
		// Recomputed from the clock each frame rather than accumulated, so uneven frames do not
		// drift.
		time = TimeHelper.time - startTime - delay;

		// During the delay nothing is applied, but playAtStartOfDelay sounds and the update
		// callback still run.
		if (time < 0)
		{
			scale = 0f;
			UpdateSfx();
			if (AnimationUpdate != null)
			{
				AnimationUpdate(this);
			}
			return;
		}

		if (!begun)
		{
			Begin();
		}

		if (time >= period)
		{
			time = period;
		}
		// Time is clamped to the period, so scale reaches exactly 1; a zero period jumps straight
		// to 1.
		scale = period > 0 ? Mathf.Clamp01(time / period) : 1f;

		Apply(Functions.EaseInOut(scale));
		UpdateSfx();
		if (AnimationUpdate != null)
		{
			AnimationUpdate(this);
		}

		// Finishes only after the final Apply and the update callback in the same frame.
		if (scale >= 1f)
		{
			Finish();
		}
	}

	// the delay is over: take the starting values and work out the targets
	void Begin()
	{
		begun = true;
		if (AnimationStartAfterDelay != null)
		{
			AnimationStartAfterDelay(this);
		}
		CaptureStart();
		if (gameObject == null)
		{
			return;
		}

		Transform transform = gameObject.transform;
		switch (positionMotion)
		{
		case Motion.Target:
			targetPosition = positionValue;
			break;
		case Motion.Axis:
			// Removes the start's projection on the axis and adds the wanted value along it.
			targetPosition = startPosition + positionAxis * (positionAxisValue - Vector3.Dot(startPosition, positionAxis));
			break;
		case Motion.Offset:
			targetPosition = startPosition + positionValue;
			break;
		case Motion.Relative:
			// Self turns the offset by the transform's rotation; the world target is then brought
			// into the parent's space because Apply writes localPosition.
			Vector3 worldTarget = transform.position + (translateSpace == Space.Self ? transform.TransformDirection(positionValue) : positionValue);
			targetPosition = transform.parent != null ? transform.parent.InverseTransformPoint(worldTarget) : worldTarget;
			break;
		case Motion.AtVelocity:
			targetPosition = positionValue;
			if (positionVelocity > 0)
			{
				period = Vector3.Distance(startPosition, targetPosition) / positionVelocity;
			}
			break;
		}

		// Relative and Offset rotations need no target, since Apply uses rotationValue directly.
		switch (rotationMotion)
		{
		case Motion.Target:
			targetRotation = rotationTarget;
			break;
		case Motion.Axis:
			targetRotation = Quaternion.Euler(startEulerAngles + rotationAxis * (rotationAxisValue - Vector3.Dot(startEulerAngles, rotationAxis)));
			break;
		case Motion.AtVelocity:
			targetRotation = rotationTarget;
			if (rotationVelocity > 0)
			{
				period = Quaternion.Angle(startRotation, targetRotation) / rotationVelocity;
			}
			break;
		}
	}

	void Apply(float fraction)
	{
		if (gameObject == null)
		{
			return;
		}
		Transform transform = gameObject.transform;

		if (positionMotion != Motion.None)
		{
			// Every position mode was resolved into targetPosition in Begin, so one Lerp serves
			// them all.
			transform.localPosition = Vector3.Lerp(startPosition, targetPosition, fraction);
		}

		switch (rotationMotion)
		{
		case Motion.Relative:
			transform.localRotation = startRotation * Quaternion.Euler(rotationValue * fraction);
			break;
		case Motion.Offset:
			transform.localEulerAngles = startEulerAngles + rotationValue * fraction;
			break;
		case Motion.Target:
		case Motion.Axis:
		case Motion.AtVelocity:
			transform.localRotation = Quaternion.Slerp(startRotation, targetRotation, fraction);
			break;
		}

		if (scaling)
		{
			transform.localScale = Vector3.Lerp(startScale, targetScale, fraction);
		}
	}

	void Finish()
	{
		// Cleared before the callback, so a callback that calls Start again is seen below and the
		// children are not started.
		running = false;
		for (int i = 0; i < sfxs.Count; i++)
		{
			sfxs[i].AnimationFinished();
		}

		if (AnimationDone != null)
		{
			AnimationDone(this);
		}

		// unless the done callback started this animation again, the children start now
		if (!running)
		{
			childrenRunning = true;
			for (int i = 0; i < children.Count; i++)
			{
				children[i].Start();
			}
		}
	}

	void CaptureStart()
	{
		if (gameObject == null)
		{
			return;
		}
		// All four values are taken, whichever channels move, so the default unmoved channels keep
		// their pose.
		startPosition = gameObject.transform.localPosition;
		startRotation = gameObject.transform.localRotation;
		startEulerAngles = gameObject.transform.localEulerAngles;
		startScale = gameObject.transform.localScale;
	}

	void UpdateSfx()
	{
		for (int i = 0; i < sfxs.Count; i++)
		{
			// These sounds get the seconds since Start, delay included; the others wait for Begin
			// and get the seconds since the delay ended.
			if (sfxs[i].playAtStartOfDelay)
			{
				sfxs[i].Update(time + delay);
			}
			else if (begun)
			{
				sfxs[i].Update(time);
			}
		}
	}
}
