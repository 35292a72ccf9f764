/*
 * Turns a GameObject about a local axis under pointer control, easing its angular speed toward a
 * target and optionally keeping its angle between limits. While the prop is interactive, the owner
 * calls ActiveUpdate, which reads IM's click, drag and release fields to grab, set
 * desiredRotationalVelocity and drop. Update must run every frame to move
 * currentRotationalVelocity toward that target and apply the turn. Linear mode maps drag along
 * dragAxis to speed, while Rotational mode tracks the pointer's angle on a plane through the
 * object. Save, Load and Reset keep the rotation, angle and enabled flag under a per-object key
 * prefix, and they need a puzzle.
 */
using UnityEngine;
using System.Collections.Generic;

public class Rotate
{
    public bool debug = false;
    public Puzzle puzzle;
    public bool enabled = true;
    string savedGamePrefix;
    public GameObject gameObject;
    List<GameObject> rotateHandles = new List<GameObject>();
    /// <summary>
    /// Set by the constructor: overloads taking a drag axis use Linear, and the others use
    /// Rotational.
    /// </summary>
    Method method;
    public RotatedDelegate RotatedCallback;
    public StoppedRotatingDelegate StoppedRotatingCallback;
    public StartedRotatingDelegate StartedRotatingCallback;
    /// <summary>
    /// Defaults to CanGrabDefault, which accepts every grab; a replacement that returns false for a
    /// handle keeps that click from starting a drag.
    /// </summary>
    public CanGrabDelegate CanGrabCallback;
    bool dragging = false;
    public State state = State.Stopped;
    float currentRotationalVelocity;
    public float desiredRotationalVelocity;
    /// <summary>
    /// Speeds are in degrees per second, because Update multiplies them by Time.deltaTime and
    /// passes the result to Transform.Rotate.
    /// </summary>
    public float maxRotationalVelocity = 36000f;
    /// <summary>
    /// With this default, each accelerating frame reaches the desired speed at once, because
    /// Mathf.Min or Mathf.Max caps the step at the target.
    /// </summary>
    public float maxAcceleration = float.MaxValue;
    public float maxDeceleration = -1f;
    /// <summary>
    /// Scales the Linear drag value into degrees per second: a drag value of 0.002 gives 200.
    /// </summary>
    public float rotationalVelocityMultiplier = 100000f;
    /// <summary>
    /// Stays at None, leaving rotation unbounded, until SetLimits switches it to Limit.
    /// </summary>
    LimitType limitType;
    float minLimit, maxLimit;
    /// <summary>
    /// Is 0 at minLimit and 1 at maxLimit, and is only computed while limits are set.
    /// </summary>
    public float fractionComplete;
    Camera activeCamera;
    /// <summary>
    /// Accumulates every applied increment without wrapping, so without limits it can pass 360 or
    /// drop below 0.
    /// </summary>
    public float currentDegrees;
    Vector3 axisOfRotation;
    Vector3 dragAxis;
    Vector3 worldAxisOfRotation;
    /// <summary>
    /// Holds the pointer's angle from the last Rotational frame; each drag frame measures its
    /// change against this value and then replaces it.
    /// </summary>
    float startingOffset;
    /// <summary>
    /// Built once per grab through the object's position, perpendicular to the world axis, and
    /// reused for the whole drag.
    /// </summary>
    Plane rotationalPlane;

    public int helperId;

    public Rotate (GameObject _gameObject, Vector3 _axisOfRotation, Vector3 _dragAxis)
    {
        this.Init(null, _gameObject, _axisOfRotation);
        this.dragAxis = _dragAxis;
        this.method = Method.Linear;
    }

    public Rotate (Puzzle _puzzle, GameObject _gameObject, Vector3 _axisOfRotation, Vector3 _dragAxis)
    {
        this.Init(_puzzle, _gameObject, _axisOfRotation);
        this.dragAxis = _dragAxis;
        this.method = Method.Linear;
    }

    public Rotate (GameObject _gameObject, Vector3 _axisOfRotation)
    {
        this.Init(null, _gameObject, _axisOfRotation);
        this.method = Method.Rotational;
    }

    public Rotate (Puzzle _puzzle, GameObject _gameObject, Vector3 _axisOfRotation)
    {
        this.Init(_puzzle, _gameObject, _axisOfRotation);
        this.method = Method.Rotational;
    }

    /// <summary>
    /// gameObject and axisOfRotation must be assigned before SetCurrentDegreesFromObjectRotation,
    /// which reads both. limitType is still None at this point, so fractionComplete is left alone,
    /// and the object itself becomes the first grab handle.
    /// </summary>
    void Init (Puzzle _puzzle, GameObject _gameObject, Vector3 _axisOfRotation)
    {
        this.puzzle = _puzzle;
        this.gameObject = _gameObject;
        this.axisOfRotation = _axisOfRotation;
        this.SetCurrentDegreesFromObjectRotation();
        this.rotateHandles.Add(this.gameObject);
        this.savedGamePrefix = Utilities.GetPath(this.gameObject.transform);
        this.CanGrabCallback = new CanGrabDelegate(CanGrabDefault);
    }

    /// <summary>
    /// Set up limits on rotation.
    /// </summary>
    /// <param name="_minLimit">Minimum limit.</param>
    /// <param name="_maxLimit">Maximum limit.</param>
    public void SetLimits (float _minLimit, float _maxLimit)
    {
        // Neither currentDegrees nor fractionComplete is clamped or recomputed here; the limits
        // take effect from the next rotating frame of Update.
        this.minLimit = _minLimit;
        this.maxLimit = _maxLimit;
        this.limitType = LimitType.Limit;
        if(this.debug) Debug.Log("Setting limits: "+this.minLimit+" to "+this.maxLimit);
    }

    /// <summary>
    /// Update detection of grabbing and dragging.  Call this in an Update() method that is only running while the prop can be interacted with.
    /// </summary>
    public void ActiveUpdate()
    {
        // A disabled Rotate ignores input, but Update still applies any remaining velocity.
        if(!this.enabled) return;

        // The three branches are exclusive within a frame: a click grabs, a held drag steers and a
        // release drops. Each needs IM.InputConsumed to be false, so an earlier consumer blocks
        // them.
        if(!IM.InputConsumed && IM.ClickedObject != null)
        {
            if(debug)
            {
                Debug.Log("In Rotate::ActiveUpdate(), clicked object is "+IM.ClickedObject);
                for(int i = 0; i < rotateHandles.Count; i++) Debug.Log("Checking if rotate handle "+rotateHandles[i].name + " == "+IM.ClickedObject);
            }
            if(rotateHandles.Contains(IM.ClickedObject) && CanGrabCallback(this, IM.ClickedObject))
            {
                if(debug) Debug.Log("Was a rotate handle, and can grab, so grabbed.");
                // Fires before the plane test, so in Rotational mode a click whose ray misses the
                // plane reports a start immediately followed by a stop.
                if(StartedRotatingCallback != null) StartedRotatingCallback(this);

                if(this.method == Method.Linear)
                {
                    IM.InputConsumed = true;
                    this.dragging = true;
                }
                if(this.method == Method.Rotational)
                {
                    // The local axis becomes a world direction once per grab, and it is reused on
                    // every drag frame.
                    this.worldAxisOfRotation = this.gameObject.transform.TransformDirection(axisOfRotation);
                    rotationalPlane = new Plane(this.worldAxisOfRotation, this.gameObject.transform.position);
                    // Active camera should be that camera rendering the prop
                    activeCamera = Controller.GetPrimaryCamera();

                    Vector3 point;
                    bool hitPlane = Utilities.InputPlaneIntersectionPoint(IM.position, rotationalPlane, activeCamera, out point);
                    if(hitPlane)
                    {
                        IM.InputConsumed = true;
                        this.dragging = true;
                        // Reference angle: Utilities.AngleSigned of the vector from the object to
                        // the hit point against the vector from the object to the world origin,
                        // measured about the world axis.
                        this.startingOffset = Utilities.AngleSigned(point - this.gameObject.transform.position, - this.gameObject.transform.position, worldAxisOfRotation);
                    }
                    else if(StoppedRotatingCallback != null) StoppedRotatingCallback(this);
                }
            }
        }
        else if(!IM.InputConsumed && IM.dragging && this.dragging)
        {
            if(this.method == Method.Linear)
            {
                // Computed from this frame's IM.deltaPositionScaled alone, so each drag frame
                // replaces the previous target speed rather than adding to it.
                this.desiredRotationalVelocity = Utilities.GetVectorValue(IM.deltaPositionScaled, dragAxis) * this.rotationalVelocityMultiplier;
                IM.InputConsumed = true;
            }
            else
            {
                // There is no good way to get the angle of the point of intersection from the rotation axis origin to the ray cast from the camera.
                // The only real way to do it is to get the angle between the point and some other object that is along the round axis.
                // The initial angle is measured when the player initially clicks and the point has been projected onto the rotational plane of the puzzle.
                // Thereafter, the angle is once again projected onto the plane and the angle between the axis of rotation and the point is measured.
                // The difference is radians is divided by Time.deltaTime to give rotational velocity.

                Vector3 point;
                bool hitPlane = Utilities.InputPlaneIntersectionPoint(IM.position, rotationalPlane, activeCamera, out point);

                if(hitPlane)
                {
                    IM.InputConsumed = true;
                    float newOffset = Utilities.AngleSigned(point - this.gameObject.transform.position, - this.gameObject.transform.position, worldAxisOfRotation);
                    // Utilities.CorrectAngle is applied to the old angle minus the new one, and
                    // dividing by Time.deltaTime turns the per-frame change into a speed. Storing
                    // newOffset makes the next frame measure only its own change.
                    float offsetDiff = Utilities.CorrectAngle(this.startingOffset - newOffset);
                    this.desiredRotationalVelocity = offsetDiff / Time.deltaTime;
                    this.startingOffset = newOffset;
                }
                else
                {
                    // When the ray misses the plane, the prop coasts to a stop, but dragging stays
                    // true, so a later hit resumes control.
                    this.desiredRotationalVelocity = 0f;
                }
            }
        }
        else if(!IM.InputConsumed && IM.upThisFrame && this.dragging)
        {
            IM.InputConsumed = true;
            Drop();
        }
    }

    /// <summary>
    /// Update the specified prop's rotation.  Call this constantly in an Update() method.
    /// </summary>
    public void Update()
    {
        // Constantly pursue the desired rotational velocity.

        //Simulate physics by accelerating/decelerating to desired rotational velocity.
        bool decelerating = this.desiredRotationalVelocity < 0f && this.currentRotationalVelocity > 0f || this.desiredRotationalVelocity > 0f && this.currentRotationalVelocity < 0f || Mathf.Abs(this.currentRotationalVelocity) > Mathf.Abs(this.desiredRotationalVelocity);
        // Decelerating covers a target of the opposite sign or a smaller magnitude, and
        // accelerating covers any other difference. For example, current 50 with desired -30
        // decelerates down through zero; once current lies between 0 and -30, the accelerating
        // branch takes over.
        bool accelerating = !decelerating && ! (this.desiredRotationalVelocity == this.currentRotationalVelocity);
        if(accelerating)
        {
            this.state = State.Accelerating;
            if(Mathf.Sign(this.desiredRotationalVelocity) > 0f)
            {
                this.currentRotationalVelocity = Mathf.Min(this.desiredRotationalVelocity, this.currentRotationalVelocity + this.maxAcceleration * Time.deltaTime);
            }
            else
            {
                this.currentRotationalVelocity = Mathf.Max(this.desiredRotationalVelocity, this.currentRotationalVelocity - this.maxAcceleration * Time.deltaTime);
            }
        }
        else if(decelerating)
        {
            this.state = State.Decelerating;
            float maxDeceleration = this.maxDeceleration >= 0f ? this.maxDeceleration : this.maxAcceleration;
            if(Mathf.Sign(this.currentRotationalVelocity) > 0f)
            {
                this.currentRotationalVelocity = Mathf.Max(this.desiredRotationalVelocity, this.currentRotationalVelocity - maxDeceleration * Time.deltaTime);
            }
            else
            {
                this.currentRotationalVelocity = Mathf.Min(this.desiredRotationalVelocity, this.currentRotationalVelocity + maxDeceleration * Time.deltaTime);
            }
        }
        else
        {
            // Stopped means current equals desired, which includes a steady spin at a nonzero
            // speed.
            this.state = State.Stopped;
        }

        // Clamp rotational velocity to maximum
        this.currentRotationalVelocity = Mathf.Clamp(this.currentRotationalVelocity, -this.maxRotationalVelocity, this.maxRotationalVelocity);

        //Update rotation
        if(this.currentRotationalVelocity != 0f)
        {
            float degreeInc = this.currentRotationalVelocity * Time.deltaTime;
            if(this.debug) Debug.Log("Current degrees: "+this.currentDegrees+", degree inc: "+degreeInc+", limit: "+this.minLimit+" to "+this.maxLimit);
            // The increment is trimmed to land exactly on a limit: at currentDegrees 85 with
            // maxLimit 90, an increment of 10 becomes 5. Speed is not reset there, so later frames
            // apply 0-degree turns and still call RotatedCallback with 0.
            if(this.limitType == LimitType.Limit)
            {
                // Set rotation increment so we don't overturn the limit
                if(this.currentDegrees + degreeInc > this.maxLimit)
                    degreeInc = this.maxLimit - this.currentDegrees;
                else if(this.currentDegrees + degreeInc < this.minLimit)
                    degreeInc = this.minLimit - this.currentDegrees;
            }
            // Transform.Rotate without a Space argument turns about the local axis.
            this.gameObject.transform.Rotate(this.axisOfRotation, degreeInc);
            this.currentDegrees += degreeInc;
            UpdateFractionComplete();
            if(this.RotatedCallback != null) this.RotatedCallback(this, degreeInc);
        }
    }

    /// <summary>
    /// Forcibly release grip on the prop.
    /// </summary>
    public void Drop()
    {
        // Setting the target to zero lets Update slow the prop at the deceleration rate instead of
        // stopping it at once. Calling Drop when not dragging does nothing.
        if(this.dragging)
        {
            this.dragging = false;
            this.desiredRotationalVelocity = 0f;
            if(StoppedRotatingCallback != null) StoppedRotatingCallback(this);
        }
    }

    public void AddRotateHandles (GameObject[] _rotateHandles)
    {
        // Handles may repeat, and RemoveRotateHandle removes one occurrence per call.
        this.rotateHandles.AddRange(_rotateHandles);
    }

    public void AddRotateHandle (GameObject rotateHandle)
    {
        this.rotateHandles.Add(rotateHandle);
    }

    public void RemoveRotateHandle (GameObject rotateHandle)
    {
        this.rotateHandles.Remove(rotateHandle);
    }

    public float CurrentRotationalVelocity
    {
        get
        {
            return this.currentRotationalVelocity;
        }
    }

    /// <summary>
    /// Let the object decelerate to a stop.
    /// </summary>
    public void Stop ()
    {
        // Unlike Drop, this keeps dragging set and fires no callback, so the next drag frame sets
        // a new target again.
        this.desiredRotationalVelocity = 0.0f;
    }

    /// <summary>
    /// The keys go through SavedGame, which only marks data dirty; they reach disk when
    /// SavedGame.Save runs.
    /// </summary>
    public void Save ()
    {
        if(puzzle == null)
        {
            Debug.Log("Can't save Rotate class for game object "+this.gameObject.name+". Puzzle parameter not set.");
            return;
        }
        if(debug) Debug.Log("Saving "+this.gameObject.name+" rotation of "+this.gameObject.transform.localEulerAngles+", or quaternion "+this.gameObject.transform.localRotation.ToString("G4")+" and current degrees of " + this.currentDegrees);
        SavedGame.Set(puzzle, savedGamePrefix + "rotation", this.gameObject.transform.localRotation);
        SavedGame.Set(puzzle, savedGamePrefix + "currentDegrees", this.currentDegrees);
        SavedGame.Set(puzzle, savedGamePrefix + "enabled", this.enabled);
    }
    
    public void Load ()
    {
        if(puzzle == null)
        {
            Debug.Log("Can't load Rotate class for game object "+this.gameObject.name+". Puzzle parameter not set.");
            return;
        }

        if(debug) Debug.Log("Before loading rotation, rotation of "+this.gameObject.name+" is "+this.gameObject.transform.localEulerAngles);
        // Each value falls back to its current one when no key was saved, so loading an unsaved
        // prop leaves it as it is.
        this.gameObject.transform.localRotation = SavedGame.Get(puzzle, savedGamePrefix + "rotation", this.gameObject.transform.localRotation);
        if(debug) Debug.Log("After loading rotation, rotation of "+this.gameObject.name+" is "+this.gameObject.transform.localEulerAngles+" ("+this.gameObject.transform.localRotation.ToString("G4")+")");
        this.currentDegrees = SavedGame.Get(puzzle, savedGamePrefix + "currentDegrees", this.currentDegrees);
        if(this.limitType == LimitType.Limit)
            this.fractionComplete = (this.currentDegrees - minLimit) / (maxLimit - minLimit);
        if(this.debug) Debug.Log("Loading current degrees of "+currentDegrees);
        this.enabled = SavedGame.Get(puzzle, savedGamePrefix + "enabled", this.enabled);
    }
    
    /// <summary>
    /// Resets the saved game.
    /// </summary>
    public void Reset ()
    {
        if(puzzle == null)
        {
            Debug.Log("Can't reset Rotate class for game object "+this.gameObject.name+". Puzzle parameter not set.");
            return;
        }
        SavedGame.DeleteKey(puzzle, savedGamePrefix + "currentDegrees");
        SavedGame.DeleteKey(puzzle, savedGamePrefix + "rotation");
        SavedGame.DeleteKey(puzzle, savedGamePrefix + "enabled");
    }

    bool CanGrabDefault (Rotate rotate, GameObject handle)
    {
        return true;
    }

    /// <summary>
    /// Enable or disable the Rotate
    /// </summary>
    /// <param name="_enabled">If set to <c>true</c> the Rotate will be enabled.</param>
    public void SetEnabled (bool _enabled)
    {
        // Drop runs whether enabling or disabling, so any drag in progress ends either way.
        this.enabled = _enabled;
        this.Drop();
    }

    /// <summary>
    /// Sets the current degrees from the object's rotation about the axis of rotation.
    /// </summary>
    public void SetCurrentDegreesFromObjectRotation()
    {
        // Reads the local Euler component picked out by the absolute axis, so a negative axis
        // reads the same component. Unity reports these angles in 0 to 360, so a turn of -30 reads
        // as 330.
        this.currentDegrees = Utilities.GetVectorValue(this.gameObject.transform.localEulerAngles, Utilities.Abs(this.axisOfRotation));
        UpdateFractionComplete();
        if(this.debug) Debug.Log("Setting current degrees to " + this.currentDegrees + " from object rotation");
    }

    void UpdateFractionComplete()
    {
        // For limits 0 to 90 and currentDegrees 45, this gives 0.5; the value is left unchanged
        // when no limits are set.
        if(this.limitType == LimitType.Limit)
            this.fractionComplete = (this.currentDegrees - minLimit) / (maxLimit - minLimit);
    }

    public delegate bool CanGrabDelegate (Rotate rotate, GameObject handle);

    enum LimitType
    {
        None,
        Limit,
        AntiLimit
    }

    public enum Method
    {
        Linear,        // Drag the prop linearly to rotate it
        Rotational     // Rotate the mouse or joystick to rotate the prop
    }

	public delegate void RotatedDelegate (Rotate rotate, float degrees);

    public delegate void StartedRotatingDelegate (Rotate rotate);

	public enum State
	{
		Accelerating,
		Decelerating,
		Stopped
	}

    public delegate void StoppedRotatingDelegate (Rotate rotate);
}
