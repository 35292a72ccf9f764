/*
 * Runs a crank puzzle in which the crank is an inventory item that, once placed, is turned up to
 * 1080 degrees through a Rotate helper, each turn updating a light percentage and playing click
 * sounds. At 99% of that range the puzzle solves, locks input and zooms out. EndLeaving then
 * starts both engine emitters and the engine sound, which RevEngineSfx shapes over emittingPeriod.
 * DoUpdate ends that phase once the period has passed and hands control to the controller puzzle
 * through StartPuzzle.
 */
using UnityEngine;

public class EngineAccessPuzzle : Puzzle
{
	/// <summary>
	/// Three full turns; SetLimits keeps the crank between 0 and this value.
	/// </summary>
	const float desiredCrankDegrees = 1080;
	
	/// <summary>
	/// True from the solve until DoUpdate ends the emission period.
	/// </summary>
	bool transitioningOut;
	
	GameObject crank;
	public GameObject crankPuzzleLocation;
	Rotate crankRotator;
	bool crankPlaced;
	InventoryItem inventoryItem;
	/// <summary>
	/// The z angle at which the last click played; Rotated compares the current angle against it.
	/// </summary>
	float previousCrankDegreesSfx;
	
	public ParticleEmitter engine1Emitter;
	public ParticleEmitter engine2Emitter;
	float startEmittingTimestamp;
	/// <summary>
	/// About 6.28 time units of engine run; also the divisor that turns elapsed time into a 0..1
	/// fraction in RevEngineSfx.
	/// </summary>
	const float emittingPeriod = Mathf.PI * 2;
	
	// initialization
	public override void DoStart()
	{
		crank = Utilities.LoadGameObject("EngineCrank");
		Utilities.AddBoxCollider(crank);
		
		crankRotator = new Rotate(this, crank, Vector3.back);
		crankRotator.RotatedCallback = Rotated;
		crankRotator.StoppedRotatingCallback = StoppedRotating;
		crankRotator.SetLimits(0, desiredCrankDegrees);
		
		inventoryItem = new InventoryItem(
			InventoryItemId.EngineCrank,
			crank,
			Resources.Load("InventoryIcons/EngineCrank") as Texture2D,
			Vector3.back * 0.01F,
			(chapter as Chapter_1).fanPanelLeftAccessPuzzle.defaultCameraView,
			defaultCameraView,
			InventoryItemStateChange
		);
		inventoryItem.dropNormal = Vector3.back;
		inventoryItem.CanPickUpCustom = CanPickUpCrank;
		
		InventoryManager.instance.Register(inventoryItem);
		
		AudioManager.instance.LoadSequenceFromResources(
			crank,
			"Engine Crank/3DP_SFX_Crank_",
			5,
			0.25F
			);
	}
	
	// called when game is loaded
	public override void LoadPuzzle()
	{
		// A solved puzzle implies the crank was placed, so the saved flag is ignored.
		if ( solved )
		{
			crankPlaced = true;
		}
		else
		{
			crankPlaced = SavedGame.Get(this, "crankPlaced", false);
		}
		
		// check to see if the crank has been placed already or if it is still laying around
		if ( !crankPlaced )
		{
			Utilities.CopyPositionRotation(crankPuzzleLocation, crank);
		}
		
		crankRotator.Load();
		
		// Restores the light from the loaded rotation, so a fraction of 0.5 gives 50.
		aldaNor_LightingInterface.SetEngineCrankLightPercentage(crankRotator.fractionComplete * 100);
	}
	
	public override void SavePuzzle()
	{
		SavedGame.Set(this, "crankPlaced", crankPlaced);
		crankRotator.Save();
	}
	
	public override void ResetPuzzle()
	{
		SavedGame.Set(this, "crankPlaced", false);
		crankRotator.Reset();
	}
	
	public override void DoActiveUpdate()
	{
		crankRotator.ActiveUpdate();
	}
	
	// frame update
	public override void DoUpdate()
	{
		crankRotator.Update();
		
		if ( transitioningOut )
		{
			// emit only becomes true in EndLeaving, so the timer check waits until the zoom-out
			// has finished.
			if ( engine1Emitter.emit )
			{
				if ( TimeHelper.time > startEmittingTimestamp + emittingPeriod )
				{
					engine1Emitter.emit = false;
					engine2Emitter.emit = false;
					AudioManager.instance.Stop(DroneBehavior.instance.gameObject, "Drone Engine");
					// Clearing the flag before StartPuzzle makes this hand-off run only once.
					transitioningOut = false;
					(chapter as Chapter_1).controllerPuzzle.StartPuzzle();
				}
			}
		}
	}
	
	void Rotated(Rotate rotator, float degrees)
	{
		// set the crank light based on percentage
		aldaNor_LightingInterface.SetEngineCrankLightPercentage(rotator.fractionComplete * 100);
	
		// crank clicking sounds
		if ( Mathf.Abs(crank.transform.localEulerAngles.z - previousCrankDegreesSfx) > 10 )
		{
			// The check compares raw 0..360 angles, so a click plays about every 10 degrees;
			// crossing zero, for example from 355 to 3, gives a difference of 352 and also clicks.
			AudioManager.instance.PlaySequence(crank);
			previousCrankDegreesSfx = crank.transform.localEulerAngles.z;
		}
	}
	
	void StoppedRotating(Rotate rotator)
	{
		// With the 1080 limit, 0.99 means about 1069 degrees.
		if ( rotator.fractionComplete >= 0.99F )
		{
			solved = true;
			crankRotator.Stop();
			// Disabling the rotator keeps the crank from being turned back.
			crankRotator.enabled = false;
			transitioningOut = true;
			
			// don't allow player to hijack
			IM.AllowInput = false;
		
			// zoom out
			CameraViewManager.instance.ZoomOut(35, 30);
		}
	}
	
	public override void EndLeaving(
		CameraView oldCameraView,
		CameraView newCameraView,
		ZoomType zoomType
		)
	{
		// Reached after the ZoomOut started in StoppedRotating.
		if ( solved &&
			 transitioningOut )
		{
			engine1Emitter.emit = true;
			engine2Emitter.emit = true;
			
			// The timestamp is read by DoUpdate to end the run and by RevEngineSfx, which the Play
			// call below receives as its callback.
			startEmittingTimestamp = TimeHelper.time;
			
			// prepare engine sfx
			AudioManager.instance.Play(
				DroneBehavior.instance.gameObject, "Drone Engine",
				RevEngineSfx,
				true,
				0, 0
				);
		}
	}
	
	void InventoryItemStateChange(InventoryItem inventoryItem)
	{
		if ( inventoryItem.state == InventoryItem.State.Dropped )
		{
			// Any drop counts as placing the crank, and LoadPuzzle later reads this back.
			crankPlaced = true;
		}
	}
	
	public override void DebugSetSolved(bool _solved)
	{
		base.DebugSetSolved(_solved);
		
		// if puzzle was set to unsolved and this chapter was set to debug...
		if ( !solved &&
			 (chapter.debugPuzzle == this) )
		{
			// give the player the engine crank
			InventoryManager.instance.DebugAdd(inventoryItem);
		}
	}
	
	bool CanPickUpCrank(InventoryItem inventoryItem)
	{
		return earlierPuzzles[0].Done();
	}
	
	void RevEngineSfx(AudioSource audioSource)
	{
		float timeDiff = TimeHelper.time - startEmittingTimestamp;
		
		// 0 - 1
		float percent = timeDiff / emittingPeriod;
		
		float normalPercent = 0;
		
		// graded sine
		float padding = 0.25F;
		// if within the sine range...
		if ( percent > padding &&
			 percent < 1 - padding )
		{
			// Percent 0 gives 0, and 0.25 gives 1 in both branches, so the two curves join; 0.375
			// gives 0.6 and 0.5 gives 0.2. The middle section swings between 1 and 0.2, while the
			// edges ramp up from 0 and back down to 0.
			normalPercent = 0.4F * Mathf.Sin(Mathf.PI * 4 * percent - Mathf.PI / 2) + 0.6F;
		}
		// if too close to end/beginning
		else
		{
			normalPercent = 0.5F * Mathf.Sin(Mathf.PI * 4 * percent - Mathf.PI / 2) + 0.5F;
		}
		
		// Volume peaks at 0.5.
		AudioManager.instance.SetSfxVolume(audioSource, normalPercent * 0.5F);
		
		// Both emitters share one rate, so a normalPercent of 0.6 gives 30 for both min and max.
		engine1Emitter.maxEmission =
			engine2Emitter.maxEmission =
			engine1Emitter.minEmission =
			engine2Emitter.minEmission =
			50 * normalPercent;
		
		Vector3 localVelocity = engine1Emitter.localVelocity;
		localVelocity.z = 1 * normalPercent;
		engine1Emitter.localVelocity =
			engine2Emitter.localVelocity =
			localVelocity;
	}
}
