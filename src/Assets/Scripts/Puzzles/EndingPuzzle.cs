using UnityEngine;

public class EndingPuzzle : Puzzle
{
	Callout journalCallout;
	bool reachedLastPage;
	
	Animate solvedAnimation;
	float droneVelocity;

	public override void DoStart()
	{
		journalCallout = new Callout("Journal");
		Journal.StateChange += JournalStateChange;
		Journal.PageChange += JournalPageChange;

		CreateSolvedAnimation();
	}

	public override void LoadPuzzle()
	{
		// Defaults to false with no save, which hides the close icon until the last page is
		// reached.
		reachedLastPage = SavedGame.Get(this, "reachedLastPage", false);
		
		if ( !reachedLastPage )
		{
			// don't give player a way to close journal if he has not finished it
			Journal.showCloseIcon = false;
		}
	}
	
	public override void SavePuzzle()
	{
		SavedGame.Set(this, "reachedLastPage", reachedLastPage);
	}

	public override void ResetPuzzle()
	{
		SavedGame.DeleteKey(this, "reachedLastPage");
	}

	protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle)
	{
		// pick up journal callout trigger
	
		// when the journal is solved, the last earlierPuzzle solved will be this one since they
		// are in order, so we can detect a solve here
	
		if ( Journal.journalState == Journal.JournalState.Closed )
		{
			journalCallout.Show();
		}
	}

	public override void DoUpdate()
	{
		journalCallout.Update();
		
		solvedAnimation.Update();
	}
	
	public override void DoOnGUI()
	{
		journalCallout.OnGUI();
	}

	void JournalStateChange(Journal.JournalState journalState)
	{
		// when the journal is closed...
		if ( journalState == Journal.JournalState.Closed )
		{
			solved = true;

			// zoom out to the wider view
			// this works as a nice transition between the original view and the new view
			CameraViewManager.instance.Transition(
				defaultCameraView,
				CameraMovementTypes.TransitionToExplicit,
				ZoomType.ZoomOut,
				220, 20);
			
			StartSolvedAnimation();
		}
	}

	void JournalPageChange(int oldPage, int newPage)
	{
		// if the player reaches the last page...
		if ( newPage == Journal.GetLastAllowedPage() )
		{
			// remember that he reached the last page for saved games
			reachedLastPage = true;
		
			// allow the player to close the journal
			Journal.showCloseIcon = true;
		}
	}
	
	public override void DebugSetSolved(bool _solved)
	{
		base.DebugSetSolved(_solved);
		
		// if puzzle was set to unsolved and this chapter was set to debug...
		if ( !solved &&
			 (chapter.debugPuzzle == this) )
		{
			// give the player the journal
			InventoryManager.instance.DebugAdd(InventoryManager.instance.journalInventoryItem);
		}
	}
	
	void StartSolvedAnimation()
	{
		// Input is turned off before the fly-away so the player cannot interrupt it.
		IM.AllowInput = false;
	
		chapter.cameraController.Stop();
	
		DroneBehavior.instance.StartFans();
		DroneBehavior.instance.CloseBayDoors();
	
		solvedAnimation.Start();
	}
	
	void CreateSolvedAnimation()
	{
		solvedAnimation = new Animate();
		
		// Both children move the drone. Their update callbacks return early while animation.time
		// is negative.
		Animate animation0 = new Animate(DroneBehavior.instance.gameObject, 8, 3);
		animation0.AnimationUpdate = CustomDroneAnimation;
		solvedAnimation.AddChild(animation0);
		
		Animate animation1 = new Animate(DroneBehavior.instance.gameObject, 5, 7);
		animation1.AnimationStartAfterDelay = StartDroneJetting;
		animation1.AnimationUpdate = CustomDroneFlyingAnimation;
		solvedAnimation.AddChild(animation1);
	}
	
	void CustomDroneAnimation(Animate animation)
	{
		if ( animation.time < 0 )
		{
			return;
		}
	
		// Glow ramps over the first 2 seconds of the animation, e.g. time 1 gives 0.5, and holds
		// at 1 after that.
		aldaNor_LightingInterface.SetEngineGlow(Mathf.Clamp01(animation.time / 2));
		
		// custom bounce
		Vector3 pos = animation.gameObject.transform.localPosition;
		// y is reset to the start height every frame, so the bounce offset never accumulates.
		pos.y = animation.StartPosition.y;
		float elevationScale = 1;
		float heightOffset = 1;
		float heightDivider = 8;
		// give the animation more impact in the center
		if ( animation.scale > 0.25F &&
			 animation.scale < 0.75F )
		{
			heightOffset = 5;
			heightDivider = 24;
		}
		// Height is 0 at scale 0, 0.25 at scale 0.25, dips to 1/6 at 0.5 and is back to 0.25 at
		// 0.75. Min holds it at 0.25 after that. The offset and divider switch at 0.25 and 0.75
		// without a jump, e.g. (1+5)/24 equals (1+1)/8.
		pos.y += ((-Mathf.Cos(Mathf.PI * 2.0F * Mathf.Min(0.75F, animation.scale) * 2.0F) + heightOffset) / heightDivider) * elevationScale;
		
		animation.gameObject.transform.localPosition = pos;
		
		Vector3 ang = animation.StartRotation;
		
		// custom pitch
		float pitch = 0;
		// ramp up/down beginning and end of wave
		if ( animation.scale > 0.1F &&
			 animation.scale < 0.9F )
		{
			if ( animation.scale < 0.3F ||
				 animation.scale > 0.7F )
			{
				// Pitch runs from 0 at scale 0.1 up to 1 at 0.3, with the same value at 0.7, and
				// back to 0 at 0.9, so the branches join smoothly.
				pitch = -Mathf.Sin(Mathf.PI * animation.scale * 5) / 2.0F + 0.5F;
			}
			else
			{
				pitch = -Mathf.Sin(Mathf.PI * animation.scale * 5);
			}
		}
		
		// custom roll
		float roll = (animation.scale * 8 - 3) / (Mathf.Pow(animation.scale * 8 - 3, 8) + 0.65F);
		
		// Pitch reaches at most 10 degrees. The eighth power keeps roll near zero except around
		// scale 0.375, where it changes sign, e.g. scale 0 gives about -0.0005.
		float pitchInfluence = 10.0F;
		ang.x += pitch * pitchInfluence;
		
		float rollInfluence = 5.0F;
		ang.z += roll * rollInfluence;
		
		animation.gameObject.transform.localEulerAngles = ang;
		
		aldaNor_LightingInterface.AttenuateItemShadow(aldaNor_LightingInterface.PorchTableItem.Drone, animation.gameObject.transform);
	}
	
	void CustomDroneFlyingAnimation(Animate animation)
	{
		if ( animation.time < 0 )
		{
			return;
		}
	
		// Velocity grows by 1 per second. Over animation1's 5 seconds it reaches 5, covering about
		// 12.5 units.
		droneVelocity += 1.0F * Time.deltaTime;
		
		animation.gameObject.transform.Translate(Vector3.forward * droneVelocity * Time.deltaTime);

		aldaNor_LightingInterface.AttenuateItemShadow(aldaNor_LightingInterface.PorchTableItem.Drone, animation.gameObject.transform);
	}
	
	void StartDroneJetting(Animate animation)
	{
		AudioSource audioSource = AudioManager.instance.GetAudioSource(
			DroneBehavior.instance.gameObject, "Drone Engine");
		
		audioSource.rolloffMode = AudioRolloffMode.Custom;
		audioSource.maxDistance = 5;
		
		AudioManager.instance.Play(audioSource, null, true, 0.05F, 1);
	}
	
	public override bool Done()
	{
		// The puzzle counts as done only after the fly-away animation finishes.
		return base.Done() && solvedAnimation.Done;
	}
}
