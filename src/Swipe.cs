/*
 * Recognises a press that begins on a given GameObject and, on release, reports whether the drag
 * ran along one axis. ActiveUpdate must run each frame: it claims the input while the press lasts
 * and returns true only on the release frame.
 */
using UnityEngine;

public class Swipe
{
	GameObject gameObject;
	Vector3 axisOfSwipe;
	
	bool swiping = false;
	
	float signedAxis;
	
	float fractionOfScreen = 0.01f;
	
	public float minAspectRatio = 4;


	public Swipe( GameObject _gameObject, Vector3 _axisOfSwipe )
	{
		Init( _gameObject, _axisOfSwipe, fractionOfScreen );
	}
	
	
	public Swipe( GameObject _gameObject, Vector3 _axisOfSwipe, float _fractionOfScreen )
	{
		Init( _gameObject, _axisOfSwipe, _fractionOfScreen );
	}
	

	public void Init( GameObject _gameObject, Vector3 _axisOfSwipe, float _fractionOfScreen )
	{
		gameObject = _gameObject;
		axisOfSwipe = _axisOfSwipe;
		fractionOfScreen = _fractionOfScreen;
		
		signedAxis = Utilities.GetVectorValue( axisOfSwipe, axisOfSwipe );
	}
	


	public bool ActiveUpdate()
	{
		if( !IM.InputConsumed && IM.ClickedObject == gameObject )
		{
			swiping = true;
			IM.InputConsumed = true;
		}
		else if( swiping && IM.upThisFrame )
		{
			swiping = false;
			IM.InputConsumed = true;
			

			float signedDistanceSwiped = Utilities.GetVectorValue( IM.deltaPositionTotalScaled, axisOfSwipe );
			
			// Slope compares along-axis to cross-axis travel, and zero perpendicular travel counts
			// as infinitely steep. Example: 0.2 along and 0.04 across gives 5, which passes the
			// default ratio of 4.
			float signedPerpendicularDistanceSwiped = (axisOfSwipe == Vector3.up || axisOfSwipe == Vector3.down) ?
				Utilities.GetVectorValue( IM.deltaPositionTotalScaled, Vector3.right ) :
				Utilities.GetVectorValue( IM.deltaPositionTotalScaled, Vector3.up );
			
			float slopeOfSwipe = Mathf.Abs( signedPerpendicularDistanceSwiped == 0 ?
				float.MaxValue : signedDistanceSwiped / signedPerpendicularDistanceSwiped );
			
			return signedDistanceSwiped > fractionOfScreen &&
					Mathf.Sign( signedDistanceSwiped ) == Mathf.Sign( signedAxis ) && slopeOfSwipe > minAspectRatio;
		}
		else if( swiping )
		{
			IM.InputConsumed = true;
		}
		
		return false;
	}
	
}
