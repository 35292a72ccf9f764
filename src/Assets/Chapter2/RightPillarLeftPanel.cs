/*
 * Runs a panel puzzle in which one slider is pulled out along Z and then raised along Y to open a
 * door and reach a gem, which is then placed in a pillar. Two Slider helpers drive the same slider
 * object and lock each other out through CanDragZ and CanDragY. Their shared callback updates the
 * door flags and drives a looping scrape sound. Placing the gem marks the puzzle solved and starts
 * a nested animation that cycles the doors, returns the slider and raises the gem on the pillar
 * pedestal. Each frame a dynamic or a static panel model is shown, chosen from the door, animation
 * and camera state.
 */
using UnityEngine;

public class RightPillarLeftPanel : Puzzle {

	private			GameObject			slider;
	private			float				sliderZDelta = 0.025f;
	private			float				sliderYDelta = 0.112f;
	private			float				sliderZPosition;
	private			float				sliderYPosition;
	private			Slider				sliderZ;
	private			Slider				sliderY;
	private			Vector3				sliderZMin;
	private			Vector3				sliderZMax;
	private			Vector3				sliderYMin;
	private			Vector3				sliderYMax;

	private			Animate				openDoorAnimation;
	private			bool 				doorCracked;
	private			bool 				doorOpen;
	
	private			GameObject			gem;
	private			InventoryItem		gemInventoryItem;
	private			GameObject			gemPuzzleLocation;
	private			GameObject			gemOriginalParent;

	private			Animate				solvedAnimation;
	private			GameObject			gemPillarLocation;
	private			bool				showGemAura;
	private			float				gemAuraValue;
	
	public 			CameraView			gemCameraView;

	
	private 		GameObject 			leftDoor;
	private 		GameObject 			rightDoor;
	private 		GameObject 			gemHolder;

	private 		GameObject 			petalBase;	
	private 		GameObject 			gemPedestal;
	private 		GameObject[] 		petals = new GameObject[4];
	private 		GameObject 			gemLift;
	public			GameObject			dynamicPanel;
	public			GameObject			staticPanel;
	
	private 		const 	float 		stagingDistance = 0.1f;
	private 		const 	int			numPetals = 4;
	private			const 	float		noMovementBeforePausePeriod = 0.2f;	
	
	private			bool				showingDynamicPanel = true;
	private			bool				allowDynamicPanel = true;
	private			bool				closedUp;
	
	private			AudioSource			scrapingSfx;
	private			float				previousSfxMovementTimestamp;
	private			float				previousSfxFractionComplete;

	public override void DoStart() {

		Utilities.LoadGameObject( ref slider, "RSP - Left Panel/Slider" );
		Utilities.LoadGameObject( ref gem, "Gem" );
		Utilities.LoadGameObject( ref gemPuzzleLocation, "Gem Puzzle Location" ); 
		Utilities.LoadGameObject( ref gemPillarLocation, "Gem Pillar Location" ); 
		Utilities.LoadGameObject( ref leftDoor, "Door2_L" ); 
		Utilities.LoadGameObject( ref rightDoor, "Door2_R" ); 
		Utilities.LoadGameObject( ref gemHolder, "RSP - Left Panel/Gem_Holder" ); 

		// Looped so it lasts a whole drag; SliderUpdateInform plays, pauses and stops it.
		scrapingSfx = AudioManager.instance.AddSfxToGameObject( slider, "Scraping_04_No_Hit", 0.25f );
		scrapingSfx.loop = true;
		
		// Z runs from 0.025 behind the rest position up to the rest position, and Y starts where Z
		// ends and rises 0.112, so the two legs form an L.
		sliderZMin = slider.transform.localPosition + Vector3.back * sliderZDelta;
		sliderZMax = slider.transform.localPosition;
		sliderZ = new Slider( this, slider, Vector3.left, sliderZMin, sliderZMax );
		sliderZ.UpdateInform = SliderUpdateInform;
		sliderZ.CanDrag = CanDragZ;
		sliderZ.oneTimeUse = false;
		
		sliderYMin = sliderZMin;
		sliderYMax = sliderZMin + Vector3.up * sliderYDelta;
		sliderY = new Slider( this, slider, Vector3.left, sliderYMin, sliderYMax );
		sliderY.UpdateInform = SliderUpdateInform;
		sliderY.CanDrag = CanDragY;
		
		Utilities.AddBoxCollider( gem );
		Texture2D 	purpleGemTexture =  Resources.Load<Texture2D>( "InventoryIcons/Gem_Purple" ); 
		gemOriginalParent = gem.transform.parent.gameObject;
		// Staged 0.1 above and dropped along up; pick-up waits for the first earlier puzzle to be
		// done, drop waits for the open door, and the gem's camera view starts disallowed.
		gemInventoryItem = new InventoryItem( InventoryItemId.RightPillarGem, gem, purpleGemTexture, stagingDistance * Vector3.up, gemCameraView, defaultCameraView, InventoryItemStateChange );
		gemInventoryItem.dropNormal = Vector3.up;
		gemInventoryItem.CanPickUpCustom = CanPickUpGem;
		gemInventoryItem.CanDropCustom = CanDropGem;
		gemInventoryItem.AddPickUpCameraView( gemCameraView.parent );
		InventoryManager.instance.Register( gemInventoryItem );
		gemCameraView.allowed = false;
		
		Utilities.LoadGameObject( ref petalBase, @"StonePillar_R/Ball on Pillars/PillarBall_Base" );
		for ( int i = 0; i < numPetals; ++i ) {
			petals[i] = petalBase.transform.GetChild(i).gameObject;
		}
		
		Utilities.LoadGameObject( ref gemPedestal, @"StonePillar_R/Ball on Pillars/PillarBall_Lift" );
		Utilities.LoadGameObject( ref gemLift, "PillarBall_Lift" );
		
		CreateOpenDoorAnimation();
		CreateSolvedAnimation();
	}

	
	public override void LoadPuzzle() {
		
		
		// Sliders load first because the door flags below are derived from their restored
		// fractions.
		sliderZ.Load();
		sliderY.Load();
		
		gem.transform.parent = gemOriginalParent.transform;
		if ( solved ) {
			showGemAura = true;	
			gemAuraValue = 1f;
			// A solved panel has already given up its gem, so the holder is hidden and the aura is
			// at full strength.
			gemHolder.SetActive( false );
		}
		else if ( gemInventoryItem.state != InventoryItem.State.Inventory ) {  
			Utilities.CopyPositionRotation( gemPuzzleLocation, gem );
			gem.transform.parent = gemPuzzleLocation.transform.parent;
		}


		doorCracked = CheckDoorCracked();
		doorOpen = CheckDoorOpen();
		
		if ( solved ) {
			SetSolvedState();
		}
		
		// A solved load counts as closed up, which keeps the dynamic panel off.
		closedUp = solved;
		allowDynamicPanel = !closedUp;
		UpdatePanelVersion();
	}


	public override void SavePuzzle() {
		
		sliderZ.Save();
		sliderY.Save();
	}
	
	
	public override void ResetPuzzle() {
		
		sliderZ.Reset();
		sliderY.Reset();
	}


	public override void DoActiveUpdate() {

		sliderZ.ActiveUpdate();
		sliderY.ActiveUpdate();
	}

	
	public override void DoUpdate() {
		openDoorAnimation.Update();
		
		solvedAnimation.Update();
		UpdatePanelVersion();
		
		if ( showGemAura ) {
			aldaNor_LightingInterface_Ch2.ShowRightPillarGemAura( gem.transform.position, gemAuraValue );
		}
	}

	
	private void SliderUpdateInform( Slider _slider, Slider.State sliderState ) {
		
		if (_slider == sliderZ ) { 
			if ( sliderState == Slider.State.Grabbed ) {
				// Grabbing Z cancels any running open animation and passes the same touch to Y, so
				// one drag can move along either leg as CanDragZ and CanDragY allow.
				openDoorAnimation.Stop();
				sliderY.GrabObject( sliderZ.touchId );
			}
			doorCracked = CheckDoorCracked();
		}
		else if ( _slider == sliderY ){ 
			// Releasing Y past 0.7 of its travel opens the door for good: both sliders are
			// disabled and the animation moves the slider to Y's end position.
			if ( sliderState == Slider.State.Dropped && CheckDoorOpen() ) {
				sliderZ.enabled = false;
				sliderY.enabled = false;
				doorOpen = true;
				openDoorAnimation.Start();
			}
		}
		if ( sliderState == Slider.State.Dragging ) {
			// The scrape plays while the fraction changes and pauses once it has been still for
			// over 0.2 seconds; example: last change at 3.0 s, still at 3.25 s, so it pauses.
			// Pause keeps the clip position, while Stop on release rewinds it.
			if ( _slider.fractionComplete != previousSfxFractionComplete ) {
				previousSfxFractionComplete = _slider.fractionComplete;
				previousSfxMovementTimestamp = TimeHelper.time;
				if ( !scrapingSfx.isPlaying ) {
					scrapingSfx.Play();
				}
			}
			else if ( scrapingSfx.isPlaying && TimeHelper.time > previousSfxMovementTimestamp + noMovementBeforePausePeriod ) {
				scrapingSfx.Pause();
			}
		} 
		else if ( sliderState == Slider.State.Dropped ) {
			scrapingSfx.Stop();	
		}
	}
	
	
	private bool CanDragZ( Slider _sliderZ ) {
		// Z moves only while Y is within 1% of fraction 0, and Y only while Z is; so with Y at
		// 0.02, Z is locked.
		return sliderY.fractionComplete < 0.01f;
	}
	
	
	private bool CanDragY( Slider _sliderY ) {
		return sliderZ.fractionComplete < 0.01f;
	}

	private bool CanPickUpGem( InventoryItem inventoryItem ) {
		return earlierPuzzles[0].Done();	
	}

	private bool CanDropGem( InventoryItem inventoryItem ) {
		return doorOpen; 
	}

	private void InventoryItemStateChange( InventoryItem inventoryItem ) {
		// Taking the gem closes up the left pillar's left panel, dropping it returns the camera to
		// the default view, and placing it solves the puzzle and starts the solved animation.
		if ( inventoryItem.state == InventoryItem.State.Adding ) {
			gem.transform.parent = gemOriginalParent.transform;
			((Chapter_2) chapter).leftPillarLeftPanel.CloseUpPuzzle();
		}
		else if ( inventoryItem.state == InventoryItem.State.Dropped ) {
			chapter.cameraController.TransitionToDefault( defaultCameraView.gameObject );
		}
		else if ( inventoryItem.state == InventoryItem.State.Placed ) {
			solved = true;
			solvedAnimation.Start();
		}
	}

	
	private void CreateOpenDoorAnimation() {
		
		// Put the sliders in their open positions
		openDoorAnimation = new Animate( slider, 1.0f );
		openDoorAnimation.AnimationDone = OpenDoorAnimationDone;
		openDoorAnimation.SetPosition( sliderY.endPosition );
	}
	
	
	private void OpenDoorAnimationDone( Animate animation ) {
		// Syncs the slider fractions with where the animation left the object: Z at 0, Y at 1.
		sliderZ.SetFractionComplete( 0f );
		sliderY.SetFractionComplete( 1f );
	}
	
	
	private bool CheckDoorOpen() {
		// Open past 70% of Y; cracked as soon as Z's fraction drops below 0.99.
		return sliderY.fractionComplete > 0.7f;
	}
	
	
	private bool CheckDoorCracked() {
		return sliderZ.fractionComplete < 0.99f;
	}
	
	
	public override bool GetCameraViewTriggered( CameraView newCameraView, GameObject selectedGameObject ) {
		
		return ( selectedGameObject == gem );
	}
	
	
	private void CreateSolvedAnimation() {
		
		solvedAnimation = new Animate();
		solvedAnimation.AnimationStart = Animate.DisallowInput;
		solvedAnimation.AnimationChildrenDone = Animate.AllowInput;
		
		// gemHolder rotating
		Animate animation0 = new Animate( gemHolder, 2f );
		animation0.SetRotation( Vector3.zero );
		animation0.PlayFractionatedSfxAtStart( @"Mechanical Hum2", 0.2f );
		solvedAnimation.AddChild( animation0 );

		// Doors spreading
		Animate animation1 = new Animate( leftDoor, 2f, 0.5f );
		// The left door moves 0.07 toward +X and the right 0.07 toward -X; animation4 and
		// animation5 undo exactly these offsets.
		animation1.SetPositionOffset( -0.07f * Vector3.left );
		solvedAnimation.AddChild( animation1 );

		Animate animation2 = new Animate( rightDoor, 2f, 0.5f );
		animation2.SetPositionOffset( -0.07f * Vector3.right );
		solvedAnimation.AddChild( animation2 );
		
		// gemHolder descending
		Animate animation3 = new Animate( gemHolder, 3f );
		animation3.SetPositionOffset( Vector3.back * 0.2f );
		animation2.AddChild( animation3 );
		
		// Doors squeezing back together
		Animate animation4 = new Animate( leftDoor, 2f, 1f );
		animation4.SetPositionOffset( -0.07f * Vector3.right );
		animation2.AddChild( animation4 );
		
		Animate animation5 = new Animate( rightDoor, 2f, 1f );
		animation5.SetPositionOffset( -0.07f * Vector3.left );
		animation2.AddChild( animation5 );
		
		// Release Slider
		Animate animation6 = new Animate( slider, 3f, 1.5f );
		// Moves the slider down by the Y travel, then animation7 moves it forward by the Z travel,
		// bringing it back to its starting rest position.
		animation6.SetPositionOffset( sliderYDelta * Vector3.down );
		animation6.PlayFractionatedSfxAtStart( "Scraping_04_No_Hit", 0.2f  );
		animation2.AddChild( animation6 );

		Animate animation7 = new Animate( slider, 1f );
		animation7.AnimationDone = GemInsertionAnimationDone;
		animation7.SetPositionOffset( sliderZDelta * Vector3.forward );
		animation7.PlayFractionatedSfxAtStart( "Scraping_04_No_Hit", 0.2f );
		animation6.AddChild( animation7 );
		
		// Open the petals
		for ( int i = 0; i < numPetals; ++i ) {
			Animate petalAnimation = new Animate( petals[i], 5f, 1f ); 
			petalAnimation.Rotate( Vector3.right * 150f );
			animation6.AddChild( petalAnimation );
		}
		
		// Raise the pedestal with the gem on it
		Animate gemRaiseAnimation = new Animate( gemPedestal, 3f, 3f );
		// The pedestal's start enables the aura and its updates copy the animation scale into the
		// aura strength.
		gemRaiseAnimation.AnimationStart = PetalsOpening;
		gemRaiseAnimation.AnimationUpdate = PetalsOpeningUpdate;
		gemRaiseAnimation.Translate( Vector3.forward * 0.68f );
		animation6.AddChild( gemRaiseAnimation );
	}


	private void PetalsOpening( Animate animation ) {
		showGemAura = true;	
	}

	
	private void PetalsOpeningUpdate( Animate animation ) {
		gemAuraValue = animation.scale;	
	}


	private void GemInsertionAnimationDone( Animate animation ) {
		// Moves the camera to the default view's grandparent with a zoom out, then seats the gem
		// in the pose SetSolvedState uses; localScale is tripled from its current value.
		CameraViewManager.instance.Transition( defaultCameraView.parent.parent, CameraMovementTypes.TransitionToExplicit, ZoomType.ZoomOut, - 150f, 0f );
		gem.transform.parent = gemPedestal.transform;
		gem.transform.localEulerAngles = new Vector3( 0f, -90f, -90f );
		gem.transform.localPosition = Vector3.forward * 0.98f;
		gem.transform.localScale *= 3f;
	}

	private void SetSolvedState() {
		// Applies the end of the solved animation at once: gem on the pedestal, petals turned 150
		// degrees, pedestal moved 0.68 forward.
		gem.transform.parent = gemPedestal.transform;
		gem.transform.localEulerAngles = new Vector3( 0f, -90f, -90f );
		gem.transform.localPosition = Vector3.forward * 0.98f;
		gem.transform.localScale *= 3f;
		for ( int i = 0; i < numPetals; ++i ) {
			petals[i].transform.Rotate( Vector3.right * 150f );
		}
		gemPedestal.transform.Translate( Vector3.forward * 0.68f );
	}
	
	
	public override void DebugSetSolved( bool _solved ) {
		
		base.DebugSetSolved( _solved );
		
		// Debug solving closes up the left pillar's left panel; an unsolved debug target also gets
		// the gem added to the inventory.
		if ( solved ) {
			((Chapter_2) chapter).leftPillarLeftPanel.DebugSetClosedUp();
		}
		else if ( !solved && chapter.debugPuzzle == this ) {
			InventoryManager.instance.DebugAdd( gemInventoryItem );
			((Chapter_2) chapter).leftPillarLeftPanel.DebugSetClosedUp();
		}
	}
	
	
	public override bool Done() {
		// Not done until the solved animation has also finished.
		return ( base.Done() && solvedAnimation.Done );
	}
	
	private void UpdatePanelVersion() {
		// Shows the dynamic panel while the door is cracked and not closed up, while the solved
		// animation is unfinished, or while the camera is near: on the parent view with theta
		// under 25, leaving that view, or at or under the default view.
		if ( allowDynamicPanel ) {
			if ( ( doorCracked && !closedUp ) || 
				 ( !solvedAnimation.Done || 
				 	(
				 		( CameraViewManager.instance.currentCameraView == defaultCameraView.parent && chapter.cameraController.theta < 25f ) ||
		 		  	 	CameraViewManager.instance.cameraViewBeingLeft == defaultCameraView.parent ||
						CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf( defaultCameraView )
					) 
				 )
			){
				ShowDynamicPanel( true );
			}
			else {
				ShowDynamicPanel( false );
			}
		}
		else {
			ShowDynamicPanel( false );
		}
	}
	
	
	private void ShowDynamicPanel( bool showDynamicPanel ) {
		
		// Switches models only when the requested state differs from the shown one; hiding also
		// recomputes allowDynamicPanel from closedUp.
		if ( showDynamicPanel && !showingDynamicPanel ) {
			showingDynamicPanel = true;
			staticPanel.SetActive( false );
			dynamicPanel.SetActive( true );			
		}
		else if ( !showDynamicPanel && showingDynamicPanel ) {
			allowDynamicPanel = !closedUp;
			showingDynamicPanel = false;
			dynamicPanel.SetActive( false );
			staticPanel.SetActive( true );
		}
	}
}
