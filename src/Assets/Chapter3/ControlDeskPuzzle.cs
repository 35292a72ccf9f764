/*
 * Runs a control desk of three levers and a button. Lever 3 must be swiped first; after that,
 * lever 1 raises and spins the radar, lever 2 raises the dock with fading water audio, and a
 * button click sets the drones orbiting the default camera view. Each step sets a flag that is
 * saved under its own key. The puzzle is solved when all four flags are true, and a solved puzzle
 * loads with all of them forced true. DoStart places the drones around the camera once, and
 * DoUpdate drives all animations and continuous motion.
 */
using UnityEngine;

public class ControlDeskPuzzle : Puzzle
{
	// constants
	float radarRaisedPosition = -19.7f, radarLoweredPosition = -27.0f, radarRaisedAnimationPeriod = 10.0f;
	/// <summary>
	/// Dock heights on local Y, each with an extra -7: raised -30.38435, lowered -36.43388.
	/// </summary>
	float dockRaisedPosition = -23.38435f+-7, dockLoweredPosition = -29.43388f+-7, dockAnimationPeriod = 10.0f;
	Vector3 leverEndRotation = Vector3.down * 90.0f;
	Vector3 buttonEndPositionOffset = Vector3.forward * -0.03f;
	/// <summary>
	/// Per-drone settings indexed by child of drones, so drones may have at most five children.
	/// </summary>
	float[] droneDistances = { 6.0f, 7.0f, 10.0f, 12.0f, 15.0f };
	float[] droneHeights = { 0.0f, 1.0f, 2.0f, 3.0f, 4.0f };
	bool[] droneDirection = { true, false, true, false, true };
	float[] droneAngles = { 90.0f, 90.0f, 135.0f, 135.0f, 180.0f };
	Vector3 lever3StartRotation = Vector3.up * 45.0f;
	Vector3 lever3EndRotation = Vector3.up * -45.0f;
	/// <summary>
	/// Seconds over which the dock audio fades in and out; its midpoint also starts the second
	/// clip.
	/// </summary>
	float dockClip1Period = 7.0f;

	// objects
	public GameObject lever1;
	public GameObject lever2;
	public GameObject radar;
	public GameObject dock;
	public GameObject button;
	public GameObject drones;
	public GameObject lever3;

	// variables
	Vector3 lever1StartRotation;
	Vector3 lever2StartRotation;
	bool lever1Done, lever2Done;
	Swipe lever1Swipe, lever2Swipe;
	Animate lever1Animation, lever2Animation;
	Animate radarAnimation;
	Animate dockAnimation;
	Vector3 dockStartPosition;
	bool buttonDone;
	Vector3 buttonStartPosition;
	Animate buttonAnimation;
	bool lever3Done;
	Swipe lever3Swipe;
	Animate lever3Animation;
	bool startedClip2;

    void AudioUpdate(AudioSource audioSource)
        
	{
		// Runs for the waterfall clip started by lever 2. Volume follows Sine010 over the first 7
		// s; at 3.5 s the fraction is 0.5, and past that point OceanWave starts once, guarded by
		// startedClip2.
		float fractionComplete = Mathf.Clamp01(audioSource.time / dockClip1Period);
		audioSource.volume = Functions.Sine010(fractionComplete) * AudioManager.instance.GetOriginalVolume(audioSource);

		if (!startedClip2 && fractionComplete > 0.5f)
		{
			startedClip2 = true;
			AudioManager.instance.Play(dock, "OceanWave");
		}
	}

    public override void DoStart()
        
	{
		// Start poses are captured here because LoadPuzzle builds both the lever and the button
		// poses from them.
		lever1StartRotation = lever1.transform.localEulerAngles;
		lever2StartRotation = lever2.transform.localEulerAngles;
		buttonStartPosition = button.transform.localPosition;
		
		Utilities.AddBoxCollider(lever1);
		Utilities.AddBoxCollider(lever2);
		Utilities.AddBoxCollider(button);
		Utilities.AddBoxCollider(lever3);
		// Lever 3's collider is stretched by 20, 30 and 3 on each axis to enlarge its swipe area.
		lever3.GetComponent<BoxCollider>().size = Utilities.Multiply(lever3.GetComponent<BoxCollider>().size, new Vector3(20.0f, 30.0f, 3.0f));
		
		// swipes
		lever1Swipe = new Swipe(lever1, Vector3.up);
		lever2Swipe = new Swipe(lever2, Vector3.up);
		lever3Swipe = new Swipe(lever3, Vector3.up);

		// animations
		lever1Animation = new Animate(lever1, 1.0f);
		// Levers 1 and 2 turn by an offset from their pose; lever 3 turns to a fixed rotation.
		lever1Animation.SetRotationOffset(leverEndRotation);
		lever2Animation = new Animate(lever2, 1.0f);
		lever2Animation.SetRotationOffset(leverEndRotation);
		lever3Animation = new Animate(lever3, 1.0f);
		lever3Animation.SetRotation(lever3EndRotation);
		radarAnimation = new Animate(radar, radarRaisedAnimationPeriod);
		radarAnimation.SetPosition(radarRaisedPosition, Vector3.up);
		dockAnimation = new Animate(dock, dockAnimationPeriod);
		dockAnimation.SetPosition(dockRaisedPosition, Vector3.up);
		buttonAnimation = new Animate(button, 1.0f);
		buttonAnimation.SetPositionOffset(buttonEndPositionOffset);

		// drones
		int i;
		// Each drone starts at the default camera view's pose, moves right by its distance and up
		// by its height, and turns 180° when its direction flag is false. It then swings around
		// the camera by its angle, so drone 2 ends 10 right, 2 up, swung 135°.
		for (i = 0; i < drones.transform.childCount; ++i)
		{
			Transform drone = drones.transform.GetChild(i);
			Utilities.CopyPositionRotation(defaultCameraView.cameraViewGameObject, drone.gameObject);
			drone.localPosition = drone.localPosition + drone.right * droneDistances[i] + drone.up * droneHeights[i];
			drone.localEulerAngles = drone.localEulerAngles + Vector3.up * (droneDirection[i] ? 0.0f : 180.0f);
			drone.RotateAround(defaultCameraView.transform.position, Vector3.up, droneAngles[i]);
		}
	}

    public override void LoadPuzzle()
        
	{
		// Every flag is forced true once solved, so a solved desk loads fully finished.
		lever1Done = solved || SavedGame.Get(this, "lever1Done", false);
		lever2Done = solved || SavedGame.Get(this, "lever2Done", false);
		buttonDone = solved || SavedGame.Get(this, "buttonDone", false);
		lever3Done = solved || SavedGame.Get(this, "lever3Done", false);
		
		// Both branches set poses outright, so a reload overrides whatever state the objects are
		// in.
		if (lever1Done)
		{
			Utilities.SetLocalPositionY(radar, radarRaisedPosition);
			lever1.transform.localEulerAngles = lever1StartRotation + leverEndRotation;
		}
		else
		{
			Utilities.SetLocalPositionY(radar, radarLoweredPosition);
			lever1.transform.localEulerAngles = lever1StartRotation;
		}
			
		if (lever2Done)
		{
			Utilities.SetLocalPositionY(dock, dockRaisedPosition);
			lever2.transform.localEulerAngles = lever2StartRotation + leverEndRotation;
		}
		else
		{
			Utilities.SetLocalPositionY(dock, dockLoweredPosition);
			lever2.transform.localEulerAngles = lever2StartRotation;
		}

		if (buttonDone)
			button.transform.localPosition = buttonStartPosition + buttonEndPositionOffset;
		else
			button.transform.localPosition = buttonStartPosition;

		if (lever3Done)
			lever3.transform.localEulerAngles = lever3EndRotation;
		else
			lever3.transform.localEulerAngles = lever3StartRotation;
	}

    public override void ResetPuzzle()
        
	{
		SavedGame.DeleteKey(this, "lever1Done");
		SavedGame.DeleteKey(this, "lever2Done");
		SavedGame.DeleteKey(this, "buttonDone");
		SavedGame.DeleteKey(this, "lever3Done");
	}

    public override void SavePuzzle()
        
	{
		SavedGame.Set(this, "lever1Done", lever1Done);
		SavedGame.Set(this, "lever2Done", lever2Done);
		SavedGame.Set(this, "buttonDone", buttonDone);
		SavedGame.Set(this, "lever3Done", lever3Done);
	}

    public override void DoActiveUpdate()
        
	{
		// lever 1
		if (lever1Swipe.ActiveUpdate())
		{
			// A lever 1 swipe ends this else-if chain for the call even before lever 3 is done,
			// and then it has no effect. At most one control acts per call.
			if (lever3Done && !lever1Done)
			{
				lever1Done = true;
				lever1Animation.Start();
				radarAnimation.Start();
			}
		// lever 2
		}
		else if (lever2Swipe.ActiveUpdate())
		{
			if (lever3Done && !lever2Done)
			{
				lever2Done = true;
				lever2Animation.Start();
				dockAnimation.Start();
				// AudioUpdate receives this source to fade it and start the second clip.
				AudioManager.instance.Play(dock, "Waterfall", AudioUpdate);
			}
		// button
		}
		else if (lever3Done && !IM.InputConsumed && IM.ClickedObject == button)
		{
			// The click is consumed so no other handler acts on it.
			IM.InputConsumed = true;
			buttonDone = true;
			buttonAnimation.Start();
		}
		else if (lever3Swipe.ActiveUpdate() && !lever3Done)
		{
			lever3Done = true;
			lever3Animation.Start();
		}
		// Recomputed every call from all four flags.
		solved = lever1Done && lever2Done && lever3Done && buttonDone;
	}

    public override void DoUpdate()
       
	{
		lever1Animation.Update();
		lever2Animation.Update();
		radarAnimation.Update();
		dockAnimation.Update();
		buttonAnimation.Update();
		lever3Animation.Update();
			
		// rotate radar when it's raised and the lever has been flipped
		if (lever1Done && radarAnimation.Done)
		{
			// Spins the radar at 45° per second once lever 1 is done and its rise has finished.
			radar.transform.Rotate(Vector3.up * Time.deltaTime * 45.0f);
		}
		
		if (buttonDone)
		{
			// rotate drones when the red button is pushed
			int i;
			for (i = 0; i < drones.transform.childCount; ++i)
			{
				// Speed in degrees per second rises by 10 per drone index and swings by ±20 with
				// time, so drone 0 ranges from 10 to 50.
				float speed = 30.0f + i * 10.0f + Mathf.Sin(Time.time) * 20.0f;
				// A true direction flag orbits with a negative angle and false with a positive
				// one, around the default camera.
				drones.transform.GetChild(i).RotateAround(defaultCameraView.transform.position, Vector3.up, Time.deltaTime * (droneDirection[i] ? -speed : speed));
			}
		}
	}
}
