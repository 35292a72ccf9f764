/*
 * Turns a GameObject into a handle that the player drags between two positions in its parent's
 * local space, and tracks how far along that path it is. ActiveUpdate must be called once per
 * frame. While the handle is idle, it grabs on an unconsumed press on the object from IM.inputs.
 * While the handle is held, it projects the touch onto a plane through the object, moves the
 * object along the slide axes and updates fractionComplete. When the touch lifts, it drops the
 * handle. UpdateInform reports Grabbed, Dragging and Dropped, and Save, Load and Reset keep
 * enabled and the local position under a key prefix built from the object's transform path.
 */
using UnityEngine;

public class Slider
{
	public bool debug;

	public bool enabled = true;
	public bool oneTimeUse = true;
	
	public float fractionComplete { get; private set; }
	public float fractionIncrement { get; private set; }
	/// <summary>
	/// Any fractionComplete at or above this value counts as reaching the end.
	/// </summary>
	public float achievalPercentage = 0.99f;
	
	public Plane plane;
	public Vector3 startPosition;
	public Vector3 endPosition;
	
	public GameObject gameObject;
	
	public delegate void UpdateInformDelegate(Slider slider, State state);
	public UpdateInformDelegate UpdateInform;
	
	public delegate bool CanDragDelegate(Slider slider);
	public delegate bool CanGrabDelegate(Slider slider);
	public CanGrabDelegate CanGrab;
	public CanDragDelegate CanDrag;
	
	public int helperId;
	
	/// <summary>
	/// Each component is 1 where start and end differ by more than float.Epsilon and 0 otherwise.
	/// For example, start (0,0,0) and end (2,0,0) give (1,0,0), so only x is moved and measured.
	/// </summary>
	public Vector3 slideAxes;
	
	public bool allowMultitouch;
	
	public delegate void ReachedEndDelegate(Slider slider);
	public ReachedEndDelegate ReachedEndCallback = null;
	/// <summary>
	/// This is cleared when the fraction falls back below achievalPercentage, so ReachedEndCallback
	/// fires again on the next crossing.
	/// </summary>
	bool calledReachedEndCallback = false;
	public bool reachedEnd { get { return fractionComplete >= achievalPercentage; } }
	
	
	public Puzzle puzzle;
	

	public int touchId { get; private set; }
	
	
	string savedGamePrefix;
	
	Vector3 normal;
	
	/// <summary>
	/// The touch point on the plane at grab time, in parent-local space; drag displacement is
	/// measured from it.
	/// </summary>
	Vector3 planeTouchPosition;
	Vector3 grabbedPosition;
	
	bool dragging = false;
	
	/// <summary>
	/// The world position used when the plane was last built; UpdateIfObjectMoved compares against
	/// it.
	/// </summary>
	Vector3 originalPosition;
	
	float totalDistanceFromStartToEnd;

	
	public enum State
	{
		Grabbed,
		Dragging,
		Dropped
	}
	

	public Slider( Puzzle _puzzle, GameObject _gameObject, Vector3 _normal, Vector3 _startPosition, Vector3 _endPosition )
	{
		CanDrag = CanDragDefault;
		CanGrab = CanGrabDefault;
		
		puzzle = _puzzle;
		
		gameObject = _gameObject;
		normal = _normal;
		SetPlane();
		
		startPosition = _startPosition;
		endPosition = _endPosition;
		for(int i = 0; i < 3; i++)
		{
			if( Mathf.Abs( endPosition[i] - startPosition[i]) > float.Epsilon )
			{
				slideAxes[i] = 1;
			}
		}

		totalDistanceFromStartToEnd = Utilities.Distance( startPosition, endPosition, slideAxes );
		
		dragging = false;
		
		// The value -1 means no touch is held until GrabObject succeeds.
		touchId = -1;
		
		originalPosition = gameObject.transform.position;
		
		savedGamePrefix = Utilities.GetPath( gameObject.transform ) + " Slider";
		
		Utilities.AddBoxCollider( gameObject );
		
		// fractionComplete starts at 0, so the first fractionIncrement equals the initial
		// fraction.
		SetFractionComplete();
	}


	void Start()
	{

	}
	

	public void ActiveUpdate()
	{
		if(!enabled)
		{
			return;
		}
		
		
		if(!dragging)
		{
			foreach ( var i in IM.inputs )
			{
				// Without multitouch, only the input whose fingerId matches IM.input is
				// considered.
				if( !allowMultitouch && i.Value.fingerId != IM.input.fingerId )
				{
					continue;
				}
				
				if( !i.Value.inputConsumed && i.Value.downThisFrame &&
					i.Value.clickedObject == gameObject && CanGrab(this) )
				{
					// The press is marked consumed before grabbing, so later code that checks
					// inputConsumed ignores it, even if GrabObject then misses the plane.
					i.Value.inputConsumed = true;
					GrabObject( i.Key );
				}
			}
		}
		else if( dragging && !IM.inputs[ touchId ].upThisFrame && CanDrag(this) )
		{
			// This branch runs while the held touch is not lifting and CanDrag allows it.
			IM.inputs[ touchId ].inputConsumed = true;
			
			Vector3 currentPlaneIntersectionPoint;
			if( Utilities.InputPlaneIntersectionPoint( IM.inputs[ touchId ].position, plane, out currentPlaneIntersectionPoint ) )
			{
				// The hit point is converted into the same parent-local space as grabbedPosition,
				// startPosition and endPosition. The object must have a parent, or
				// transform.parent is null here.
				currentPlaneIntersectionPoint = gameObject.transform.parent.transform.InverseTransformPoint( currentPlaneIntersectionPoint );
				
				Vector3 distance = currentPlaneIntersectionPoint - planeTouchPosition;
				Vector3 newPosition = Utilities.ClampCasual( grabbedPosition + distance, startPosition, endPosition, slideAxes );
				// Only the slide-axis components are written back through Utilities.Set, using
				// slideAxes.
				gameObject.transform.localPosition = Utilities.Set( gameObject.transform.localPosition, newPosition, slideAxes );
				
				if(debug)
				{
					Debug.Log( "Given grabbed position "+grabbedPosition.ToString("G4")
						      +", distance "+distance.ToString("G4")
						      +", start position "+startPosition.ToString("G4")
						      +", end position "+endPosition.ToString("G4")
						      +", and slide axes "+slideAxes+", clamping new position to "+newPosition.ToString("G4")
						      );
				}
				
				SetFractionComplete();
				
				if(ReachedEndCallback != null)
				{
					// The callback fires once per crossing. A one-time slider then disables
					// itself, so later ActiveUpdate calls return at once.
					if(!calledReachedEndCallback && fractionComplete >= achievalPercentage)
					{
						ReachedEndCallback(this);
						calledReachedEndCallback = true;
						
						enabled = !oneTimeUse;
					}
					else if(calledReachedEndCallback && fractionComplete < achievalPercentage)
					{
						calledReachedEndCallback = false;
					}
				}
			}
			
			// Dragging is reported every held frame, even when the touch misses the plane.
			if(UpdateInform != null)
			{
				UpdateInform(this, State.Dragging);
			}
		}
		else if( dragging && IM.inputs[ touchId ].upThisFrame )
		{
			// fractionComplete is not recomputed on release; it keeps the value from the last drag
			// frame.
			dragging = false;
			
			if( UpdateInform != null )
			{
				UpdateInform( this, State.Dropped );
			}
		}
	}


	public void SetPlane()
	{
		// normal is a local direction turned into world space, and the plane passes through the
		// object's current world position.
		plane = new Plane( gameObject.transform.TransformDirection(normal), gameObject.transform.position );
	}
	
	
	void UpdateIfObjectMoved()
	{
		float moveDelta = Utilities.GetVectorValue(gameObject.transform.position, normal) - Utilities.GetVectorValue(originalPosition, normal);
		// The plane is rebuilt only when GetVectorValue along normal differs by more than
		// float.Epsilon, so a grab uses a plane through the object's current position.
		if(Mathf.Abs(moveDelta) > float.Epsilon)
		{
			originalPosition = gameObject.transform.position;
			SetPlane();
		}
	}


	bool CanDragDefault(Slider slider)
	{
		return true;
	}



	public void GrabObject(int _touchId)
	{
		UpdateIfObjectMoved();
		
		// If the touch misses the plane, dragging stays false and touchId is unchanged.
		if(Utilities.InputPlaneIntersectionPoint( IM.inputs[ _touchId ].position, plane, out planeTouchPosition ) )
		{
			dragging = true;
			touchId = _touchId;
			
			planeTouchPosition = gameObject.transform.parent.transform.InverseTransformPoint( planeTouchPosition );
			
			grabbedPosition = gameObject.transform.localPosition;

			SetFractionComplete();
			
			if( UpdateInform != null )
			{
				UpdateInform( this, State.Grabbed );
			}
		}
	}
	

	public void Load()
	{
		// The current values are passed as the fallback arguments.
		enabled = SavedGame.Get( puzzle, savedGamePrefix + "enabled", enabled );
		gameObject.transform.localPosition = SavedGame.Get( puzzle, savedGamePrefix + "localPosition", 
			gameObject.transform.localPosition );
		
		SetFractionComplete();
	}
	
	
	public void Save()
	{
		SavedGame.Set( puzzle, savedGamePrefix + "enabled", enabled );
		SavedGame.Set( puzzle, savedGamePrefix + "localPosition", gameObject.transform.localPosition );
	}
	
	
	public void Reset()
	{
		// Only the saved keys are removed; the object's position and enabled are left as they are.
		SavedGame.DeleteKey( puzzle, savedGamePrefix + "enabled" );
		SavedGame.DeleteKey( puzzle, savedGamePrefix + "localPosition" );
	}
	
	
	bool CanGrabDefault(Slider slider)
	{
		return true;
	}
	
	
	public void SetFractionComplete()
	{
		float oldFractionComplete = fractionComplete;
		
		float currentDistanceFromStartToEnd = Utilities.Distance( startPosition, gameObject.transform.localPosition, slideAxes );
		// The result is not clamped. If Distance gives 1.5 out of a total of 2, the fraction is
		// 0.75.
		fractionComplete = currentDistanceFromStartToEnd / totalDistanceFromStartToEnd;
		
		fractionIncrement = fractionComplete - oldFractionComplete;
	}

	
	public void SetFractionComplete(float _fractionComplete)
	{
		float oldFractionComplete = fractionComplete;
		
		// With start (0,0,0) and end (2,0,0), an input of 0.25 places x at 0.5, and an input of
		// 1.2 clamps to 1, which is the end. Neither callback is invoked.
		fractionComplete = Mathf.Clamp01( _fractionComplete );		
		gameObject.transform.localPosition = Utilities.Set( gameObject.transform.localPosition,
			startPosition + (endPosition-startPosition)*fractionComplete, slideAxes );
		
		fractionIncrement = fractionComplete - oldFractionComplete;
	}
	
	
	public Vector3 GetPositionAtFraction(float fraction)
	{
		// Components off the slide axes keep the current values. fraction is not clamped, so
		// values outside 0–1 extrapolate past start or end.
		Vector3 position = gameObject.transform.localPosition;
		for(int i = 0; i < 3; i++)
		{
			if( slideAxes[i] != 0 )
			{
				position[i] = startPosition[i] + (endPosition[i]-startPosition[i])*fraction;
			}
		}
		
		return position;
	}
	
	
}
