/*
 * Models one slat of a two-column puzzle board: it keeps its current cell (boardX column, boardY
 * row) and its solved cell, persists the current cell through SavedGame, and moves its GameObject
 * with Animate chains. Load must run before Correct, MoveAcrossAisle or ActiveUpdate because it
 * creates the slider. Each board move changes boardX/boardY at once and then starts an animation
 * that Update advances every frame, so CheckSolved depends only on the coordinates.
 */
using UnityEngine;

public class Slat
{
	public Puzzle puzzle;
	
	public enum Side
	{
		Left = 0,
		Right
	};
	/// <summary>
	/// Set from boardX by Load, MoveAcrossAisle and MoveToTopOpposite; it stays Left until Load
	/// runs.
	/// </summary>
	public Side side;
	
	public GameObject gameObject;
	public Slider slider;
	
	/// <summary>
	/// Also keys this slat's saved values and picks its drop sound, so two slats of one puzzle with
	/// the same id would share saved cells.
	/// </summary>
	public int helperId;
	
	public int boardX, boardY;
	
	public int solvedX, solvedY;
	
	public Animate correctingAnimation;
	

	

	Animate moveToTopAnimation;
	Animate slideOutAnimation;
	Animate moveUpAnimation;
	Animate slideInAnimation;
	
	Animate moveToTopOppositeAnimation;
	Animate slideOutOppositeAnimation;
	Animate moveUpAndAcrossAnimation;
	Animate slideInOppositeAnimation;
	
	Animate dropDownAnimation;
	const float dropDownPeriod = 0.25f;
	const float dropDownDelay = 0.05f;
	
	const float topY = 2.5f;
	const float yInc = -1f;
	
	float horizTranslateDistance;
	
	float leftTrackX, rightTrackX;
	
	Vector3 originalPosition;
	float leftX, rightX;


	public Slat(Puzzle _puzzle,
		GameObject      _gameObject,
		int             _helperId,
		int             _solvedX,
		int             _solvedY,
		int             _boardX,
		int             _boardY)
	{
		puzzle          = _puzzle;
		gameObject      = _gameObject;
		helperId        = _helperId;
		solvedX         = _solvedX;
		solvedY         = _solvedY;
		boardX          = _boardX;
		boardY          = _boardY;
		
		originalPosition = gameObject.transform.localPosition;
		// The lanes mirror each other around x = 0 and each track lies one lane gap further out.
		// Example: original x = -1.5 gives leftX 1.5, rightX -1.5, horizTranslateDistance 3,
		// leftTrackX 4.5 and rightTrackX -4.5.
		leftX = Mathf.Abs( originalPosition.x );
		rightX = -leftX;
		horizTranslateDistance = 2f*leftX;
		leftTrackX = leftX + horizTranslateDistance;
		rightTrackX = rightX - horizTranslateDistance;		
		
		BoxCollider collider = Utilities.AddBoxCollider( gameObject );
		collider.size = new Vector3(2f, 1f, 0.5f);
		collider.center = Vector3.zero;
		
		correctingAnimation = new Animate( gameObject );

		correctingAnimation.helperId = helperId;
		

		CreateMoveToTopAnimation();
		CreateMoveToTopOppositeAnimation();

		
		dropDownAnimation = new Animate( gameObject, dropDownPeriod );


		// helperId % 6 picks one of six slap clips; id 7 gives the suffix 01.
		dropDownAnimation.PlaySfxAtStart( "Wood Blocks/WoodBlock Slap_0"+(helperId%6),
						dropDownPeriod, 0f, dropDownPeriod, 0f);
		dropDownAnimation.AnimationUpdate = AcceleratedDrop;
		

	}
	


	public void Load()
	{
		boardX = SavedGame.Get( puzzle, "boardX"+helperId, boardX );
		boardY = SavedGame.Get( puzzle, "boardY"+helperId, boardY );

		// boardX 0 maps to Left and 1 to Right, so the saved column also chooses the lane x; row 2
		// lands at y = 2.5 - 2 = 0.5.
		side = (Side)boardX;
		float x = (side == Side.Left) ? leftX : rightX;
		float y = topY + boardY*yInc;
		float z = originalPosition.z;
		gameObject.transform.localPosition = new Vector3( x, y, z );
		
		Vector3 distance = Vector3.right*horizTranslateDistance;
		Vector3 minPosition = gameObject.transform.localPosition - distance;
		Vector3 maxPosition = gameObject.transform.localPosition + distance;
		slider = new Slider( puzzle, gameObject, Vector3.forward, minPosition, maxPosition );

		slider.helperId = helperId;
	}
	


	public void Save()
	{
		SavedGame.Set( puzzle, "boardX"+helperId, boardX );
		SavedGame.Set( puzzle, "boardY"+helperId, boardY );
	}



	public void Reset()
	{
		SavedGame.DeleteKey( puzzle, "boardX"+helperId );
		SavedGame.DeleteKey( puzzle, "boardY"+helperId );
	}


	/// <summary>
	/// Moves at speed 5 to the slider's position at fraction 0.5; MoveAcrossAisle relies on this
	/// after shifting the slider's range.
	/// </summary>
	public void Correct()
	{
		correctingAnimation.TranslateAtVelocity( slider.GetPositionAtFraction(0.5f), 5f );
		correctingAnimation.Start();
	}
	
	public void StopCorrecting()
	{
		correctingAnimation.Stop();
	}
	
	
	public void MoveToTop()
	{
		boardY = 0;
		// Left slides out to leftTrackX and Right to rightTrackX, then climbs to topY, and the
		// slide-in offset points back toward the lane by horizTranslateDistance.
		if(side == Side.Left)
		{
			slideOutAnimation.SetPosition( leftTrackX, Vector3.right );
			slideInAnimation.SetPositionOffset( Vector3.left*horizTranslateDistance );
		}
		else if(side == Side.Right)
		{
			slideOutAnimation.SetPosition( rightTrackX, Vector3.right );
			slideInAnimation.SetPositionOffset( Vector3.right*horizTranslateDistance );
		}
		moveToTopAnimation.Start();
	}
	
	
	public void Drop(int delayMultiplier)
	{
		// Drops exactly one row; the delay staggers slats, e.g. a multiplier of 3 gives 0.15 s.
		boardY++;
		dropDownAnimation.delay = dropDownDelay * delayMultiplier;
		dropDownAnimation.Start();
	}
	
	
	public void MoveAcrossAisle()
	{
		// Toggles between 0 and 1. SwapSliderSide must run before side is updated because it reads
		// the old side to pick the shift direction.
		boardX = (boardX + 1) % 2;
		SwapSliderSide();
		side = (Side)boardX;
		Correct();
	}
	
	
	public void MoveToTopOpposite()
	{


		// Targets are computed from the old side, before the flip below; the slat travels at z +
		// 0.1 while sliding out and crossing, then returns to the original z at topY in the far
		// lane.
		if(side == Side.Left)
		{
			slideOutOppositeAnimation.SetPosition( new Vector3( leftTrackX 	, gameObject.transform.localPosition.y, originalPosition.z + 0.1f ) );
			moveUpAndAcrossAnimation.SetPosition ( new Vector3( rightX 		, topY                        	, originalPosition.z + 0.1f ) );
			slideInOppositeAnimation.SetPosition ( new Vector3( rightX 		, topY                        	, originalPosition.z ) );
		}
		else if(side == Side.Right)
		{
			slideOutOppositeAnimation.SetPosition( new Vector3( rightTrackX	, gameObject.transform.localPosition.y, originalPosition.z + 0.1f ) );
			moveUpAndAcrossAnimation.SetPosition ( new Vector3( leftX		, topY                        	, originalPosition.z + 0.1f ) );
			slideInOppositeAnimation.SetPosition ( new Vector3( leftX		, topY                        	, originalPosition.z  ) );
		}
		
		boardX = (boardX + 1) % 2;
		boardY = 0;

		SwapSliderSide();

		side = (Side)boardX;
	

		moveToTopOppositeAnimation.Start();
	}
	
	
	/// <summary>
	/// Builds a three-step chain (slide out, rise to topY, slide in), each step lasting
	/// dropDownPeriod, with input disallowed at the start and allowed again through
	/// AnimationChildrenDone.
	/// </summary>
	void CreateMoveToTopAnimation()
	{
		moveToTopAnimation = new Animate();
		
		moveToTopAnimation.AnimationStart = Animate.DisallowInput;
		moveToTopAnimation.AnimationChildrenDone = Animate.AllowInput;
		
		slideOutAnimation = new Animate( gameObject, dropDownPeriod );
		moveToTopAnimation.AddChild( slideOutAnimation );
		
		moveUpAnimation = new Animate( gameObject, dropDownPeriod );
		moveUpAnimation.SetPosition( topY, Vector3.up );
		slideOutAnimation.AddChild( moveUpAnimation );
		
		slideInAnimation = new Animate( gameObject, dropDownPeriod );
		moveUpAnimation.AddChild( slideInAnimation );
	}
	
	
	/// <summary>
	/// Same chain shape, but every target is filled in by MoveToTopOpposite on each use.
	/// </summary>
	void CreateMoveToTopOppositeAnimation()
	{
		moveToTopOppositeAnimation = new Animate();
		
		moveToTopOppositeAnimation.AnimationStart = Animate.DisallowInput;
		moveToTopOppositeAnimation.AnimationChildrenDone = Animate.AllowInput;
		
		slideOutOppositeAnimation = new Animate( gameObject, dropDownPeriod );
		moveToTopOppositeAnimation.AddChild( slideOutOppositeAnimation );
		
		moveUpAndAcrossAnimation = new Animate( gameObject, dropDownPeriod );
		slideOutOppositeAnimation.AddChild( moveUpAndAcrossAnimation );
		
		slideInOppositeAnimation = new Animate( gameObject, dropDownPeriod );
		moveUpAndAcrossAnimation.AddChild( slideInOppositeAnimation );
	}
	
	
	void SwapSliderSide()
	{
		// Shifts the range toward the other lane. Example with leftX 1.5: the Left range -1.5..4.5
		// becomes -4.5..1.5, centred on rightX.
		if(side == Side.Left)
		{
			slider.startPosition -= Vector3.right*horizTranslateDistance;
			slider.endPosition -= Vector3.right*horizTranslateDistance;
		}
		else
		{
			slider.startPosition += Vector3.right*horizTranslateDistance;
			slider.endPosition += Vector3.right*horizTranslateDistance;
		}
	}
	
	
	public void ActiveUpdate()
	{
		slider.ActiveUpdate();
	}
	
	
	public void Update()
	{
		correctingAnimation.Update();
		moveToTopAnimation.Update();
		moveToTopOppositeAnimation.Update();
		dropDownAnimation.Update();

	}
	
	
	public bool CheckSolved()
	{
		return boardX == solvedX && boardY == solvedY;
	}
	


	void AcceleratedDrop(Animate animation)
	{
		// Negative time leaves the position untouched.
		if(animation.time < 0)
		{
			return;
		}
		
		// With a = -2/period², dy = -(t/period)², reaching exactly yInc (-1) at t = period; at t =
		// 0.125 with period 0.25, dy = -0.25.
		float a = -2 / (animation.period*animation.period);
		
		float dy = a*animation.time*animation.time / 2;

		Vector3 position = gameObject.transform.localPosition;
		
		position.y = animation.startPosition.y + dy;
		
		gameObject.transform.localPosition = position;
	}
	
}
