/*
 * Runs a puzzle in which a turnable door guards a gem that the player picks up and drops at a
 * pillar. DoStart finds the scene objects, wraps the door in a Rotate helper, registers the gem as
 * an inventory item whose state callback drives the puzzle, and builds one nested ending
 * animation. A drop is accepted only while the door's angle is inside a set window. The drop marks
 * the puzzle solved and starts the animation, which opens the door, raises the lift, opens the
 * petals and lifts the pedestal. LoadPuzzle rebuilds that end pose directly for a solved save.
 */
using UnityEngine;

public class PneumaticPuzzle : Puzzle {

	private 		GameObject 			gemDoor;
	private 		Rotate 				gemDoorRotator;
	private 		GameObject 			gem;
	private			GameObject			gemPuzzleLocation;
	private			GameObject			gemOriginalParent;
	private			GameObject			gemFinalLocation;
	private			InventoryItem		gemInventoryItem;
	private			GameObject 			petalBase;	
	private 		GameObject 			gemPedestal;
	private 		GameObject[] 		petals = new GameObject[4];
	private 		GameObject 			gemLift;
	private			bool				showGemAura;
	private			float				gemAuraValue;
	
	private			bool				rotateGem = true;
	
	private			Animate				endingAnimation;
	
	/// <summary>
	/// Exclusive window for the door's local Y Euler angle; Unity reports these as 0 to 360, so a
	/// door turned to -10 reads 350 and is outside it.
	/// </summary>
	private const	float				minDropAngle = 45f;		// In euler angles
	private	const	float				maxDropAngle = 150f;	// In euler angles
	
	private 	const 	float 				stagingDistance = 0.1f;
	private 	const 	int 				numPetals = 4;

	
	public override void DoStart() {
		
		Utilities.LoadGameObject( ref gemDoor, "Gem_Door" );
		Utilities.AddBoxCollider( gemDoor );
		gemDoorRotator = new Rotate( gemDoor, Vector3.up, Vector3.left );
		// Multiplies whatever speed multiplier Rotate starts with by 0.4.
		gemDoorRotator.rotationalVelocityMultiplier *= 0.4f;
		
		Utilities.LoadGameObject( ref gem, @"GemLift/Gem_Holder/Gem" );
		Utilities.LoadGameObject( ref gemPuzzleLocation, "VacummTubeGem_Hidden" );
		Utilities.LoadGameObject( ref gemFinalLocation, @"StonePillar_L/Ball on Pillars/Destination_for_Gem" );

		Utilities.AddBoxCollider( gem );
		// Kept so the gem can be put back under its lift holder on load and when it enters the
		// inventory.
		gemOriginalParent = gem.transform.parent.gameObject;
		Texture2D 	lightBlueGemtexture =  Resources.Load<Texture2D>( "InventoryIcons/Gem_Blue" ); 
		gemInventoryItem = new InventoryItem( InventoryItemId.PneumaticGem, gem, lightBlueGemtexture, stagingDistance * Vector3.forward, earlierPuzzles[0].defaultCameraView, defaultCameraView, InventoryItemStateChange );
		gemInventoryItem.CanDropCustom = CanDropGem;
		InventoryManager.instance.Register( gemInventoryItem );
	
		Utilities.LoadGameObject( ref petalBase, @"StonePillar_L/Ball on Pillars/PillarBall_Base" );
		// Needs petalBase to have at least four children; the first four are the petals opened by
		// the ending animation and by SetSolvedState.
		for ( int i = 0; i < numPetals; ++i ) {
			petals[i] = petalBase.transform.GetChild(i).gameObject;
		}
		
		Utilities.LoadGameObject( ref gemPedestal, @"StonePillar_L/Ball on Pillars/PillarBall_Lift" );
		Utilities.LoadGameObject( ref gemLift, "GemLift" );
		
		CreateEndingAnimation();
	}

	public override void LoadPuzzle() {
		
		if ( earlierPuzzles[0].Done() ) {
			Journal.SetPageAllowed( Journal.JournalPage.PneumaticGem );	
		}
		
		// The parent is reset first so a gem held in the inventory sits under its holder; an
		// unsolved gem outside the inventory then takes the hidden marker's pose and parent.
		gem.transform.parent = gemOriginalParent.transform;
		if ( !solved && gemInventoryItem.state != InventoryItem.State.Inventory ) {
			Utilities.CopyPositionRotation( gemPuzzleLocation, gem );
			gem.transform.parent = gemPuzzleLocation.transform.parent;
		}
		// The marker only supplies a pose, so it is hidden once used.
		gemPuzzleLocation.SetActive( false );
		
		if ( solved ) {
			SetSolvedState();
		}
	}

	public override void DoActiveUpdate() {
		gemDoorRotator.ActiveUpdate();
	}

	public override void DoUpdate() {
		gemDoorRotator.Update();
		endingAnimation.Update();
		
		// Spins the gem at 45 degrees per second about world up.
		if ( rotateGem ) {
			gem.transform.Rotate( Vector3.up * 45f * Time.deltaTime, Space.World ); 
		}
		
		if ( showGemAura ) {
			aldaNor_LightingInterface_Ch2.ShowLeftPillarGemAura( gem.transform.position, gemAuraValue );
		}
	}


	private void InventoryItemStateChange( InventoryItem inventoryItem ) {
		// Picking the gem up restores its original parent and closes up the levitating cubes
		// puzzle.
		if ( inventoryItem.state == InventoryItem.State.Adding ) {
			gem.transform.parent = gemOriginalParent.transform;
			((Chapter_2) chapter).levitatingCubesPuzzle.CloseUpPuzzle();
		}
		else if ( inventoryItem.state == InventoryItem.State.Dropped ) {
			// A drop is final: spinning stops, the puzzle is marked solved, the door can no longer
			// be turned and the ending animation takes over.
			rotateGem = false;
			solved = true;
			gemDoorRotator.enabled = false;
			endingAnimation.Start();
		}
		else if ( inventoryItem.state == InventoryItem.State.Placed ) {
		}
	}

	private bool CanDropGem( InventoryItem inventoryItem ) {	
		// Example: a door at 90 degrees allows the drop; at 30 or 170 it does not.
		return ( gemDoor.transform.localEulerAngles.y > minDropAngle && 
				 gemDoor.transform.localEulerAngles.y < maxDropAngle );
	}
	

	public override void DebugSetSolved( bool _solved ) {
		base.DebugSetSolved( _solved );
		
		// Debug solving closes up the levitating cubes puzzle; an unsolved debug target also gets
		// the gem put straight into the inventory.
		if ( solved ) {
			((Chapter_2) chapter).levitatingCubesPuzzle.DebugSetClosedUp();
		}
		else if ( !solved && chapter.debugPuzzle == this ) {
			InventoryManager.instance.DebugAdd( gemInventoryItem );
			((Chapter_2) chapter).levitatingCubesPuzzle.DebugSetClosedUp();
		}
	}

	private void CreateEndingAnimation() {
		endingAnimation = new Animate();
		// Input stays blocked from the start of the ending until all its nested children report
		// done.
		endingAnimation.AnimationStart = Animate.DisallowInput;
		endingAnimation.AnimationChildrenDone = Animate.AllowInput;
		
		// Open the door
		Animate animation0 = new Animate( gemDoor, 1f, 1f ); 
		// Round(270/90) is 3, so the door is turned to a Y angle of 270 degrees.
		animation0.SetRotation( new Vector3( 0f, 90f * Mathf.Round( 270f/90 ), 0f ) );
		animation0.AnimationDone = DoorCloseAnimationDone;
		endingAnimation.AddChild( animation0 );
		
		// Raise the gem holder partway		
		Animate animation1 = new Animate( gemLift, 1.5f, 2f ); 
		animation1.SetPositionOffset( new Vector3( 0f, 1.16f, 0f ) );
		animation0.AddChild( animation1 );
			AnimateSfx animateSfx = animation1.PlaySfxAtStart( "Pneumatic Hiss", 0.5f, 0.05f, 0f, 0f );
			animateSfx.playAtStartOfDelay = true;
		animation1.PlaySfxAtStart( "Pneumatic Scrape" );
		
		// Raise the rest of the way and introduce the gem
		Animate animation2 = new Animate( gemLift, 2f, 1f ); 
		animation2.SetPositionOffset( new Vector3( -stagingDistance , 0f, 0f ) );
		animation2.AnimationDone = GemInsertionAnimationDone;
		animation1.AddChild( animation2 );
		
		// Open the petals
		for ( int i = 0; i < numPetals; ++i ) {
			Animate petalAnimation = new Animate( petals[i], 5f ); 
			petalAnimation.Rotate( Vector3.right * 150f );
			animation2.AddChild( petalAnimation );
		}
		
		// Raise the pedestal with the gem on it
		Animate gemRaiseAnimation = new Animate( gemPedestal, 3f, 2f );
		// The pedestal's start turns the aura on and each update copies the animation scale into
		// the aura strength.
		gemRaiseAnimation.AnimationStart = PetalsOpening;
		gemRaiseAnimation.AnimationUpdate = PetalsOpeningUpdate;
		gemRaiseAnimation.Translate( Vector3.forward * 0.68f );
		animation2.AddChild( gemRaiseAnimation );
	}
	

	private void PetalsOpening( Animate animation ) {
		showGemAura = true;	
	}
	

	private void PetalsOpeningUpdate( Animate animation ) {
		gemAuraValue = animation.scale;
	}

	
	private void DoorCloseAnimationDone( Animate animation ) {
		CameraViewManager.instance.ZoomOut();
	}

	private void GemInsertionAnimationDone( Animate animation ) {
		CameraViewManager.instance.ZoomOut( -130f, 0f );
		// Seats the gem on the pedestal in the same local pose SetSolvedState uses; localScale is
		// multiplied, so the gem ends at three times its current scale.
		gem.transform.parent = gemPedestal.transform;
		gem.transform.localEulerAngles = new Vector3( 0f, -90f, -90f );
		gem.transform.localPosition = Vector3.forward * 0.98f;
		gem.transform.localScale *= 3f;
		rotateGem = true;
	}

	private void SetSolvedState() {
		// Applies the end state of the ending animation at once: full aura, gem on the pedestal,
		// petals turned 150 degrees and pedestal moved 0.68 forward.
		showGemAura = true;
		gemAuraValue = 1f;
		gem.transform.parent = gemPedestal.transform;
		gem.transform.localEulerAngles = new Vector3( 0f, -90f, -90f );
		gem.transform.localPosition = Vector3.forward * 0.98f;
		gem.transform.localScale *= 3f;
		for ( int i = 0; i < numPetals; ++i ) {
			petals[i].transform.Rotate( Vector3.right * 150f );
		}
		gemPedestal.transform.Translate( Vector3.forward * 0.68f );
	}

	public override bool Done() {
		// Not done until the ending animation has also finished.
		return ( base.Done() && endingAnimation.Done );	
	}
	
	
	protected override void EarlierPuzzleSolved( Puzzle earlierPuzzle ) {
		Journal.SetPageAllowed( Journal.JournalPage.PneumaticGem );	
	}

	public override void StartLeaving( CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType ) {
		// Stops any door rotation in progress when the camera leaves.
		gemDoorRotator.Stop();
	}
}
