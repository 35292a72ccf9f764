/*
 * A lever-and-gates puzzle: swiping the toggle downward rotates it and swings two gates open.
 * DoStart records the gates' rest rotations and builds a swipe detector plus three rotation
 * animations. DoActiveUpdate marks the puzzle solved and starts all three animations when the
 * swipe reports true. DoUpdate advances the animations, and LoadPuzzle snaps every object to its
 * solved or unsolved pose. Each non-empty override returns early unless all three objects are
 * assigned.
 */
using UnityEngine;

public class ToggleSwitchPuzzle : Puzzle
{
	/// <summary>
	/// Passed as the gate animations' period, twelve times the toggle's 1.0, so the gates open
	/// slowly.
	/// </summary>
	const float gateOpenPeriod = 12.0f;

	public GameObject toggle;
	public GameObject leftGate;
	public GameObject rightGate;
	Swipe toggleSwipe;
	Animate toggleAnimation;
	Animate openLeftGateAnimation;
	Animate openRightGateAnimation;

	/// <summary>
	/// Captured in DoStart before anything moves, so LoadPuzzle can restore unsolved gates.
	/// </summary>
	Vector3 leftGateStartingRotation;
	Vector3 rightGateStartingRotation;
	Vector3 leftGateOpenRotation = new Vector3(90.0f, 0.0f, 90.0f);
	Vector3 rightGateOpenRotation = new Vector3(270.0f, 0.0f, 90.0f);

	public override void DoStart()
	{
		if (toggle == null || leftGate == null || rightGate == null) return;

		leftGateStartingRotation = leftGate.transform.localEulerAngles;
		rightGateStartingRotation = rightGate.transform.localEulerAngles;

		Utilities.AddBoxCollider(toggle);
		toggleSwipe = new Swipe(toggle, Vector3.down);
		toggleAnimation = new Animate(toggle, 1.0f);
		toggleAnimation.SetRotation(Vector3.right * 45.0f);

		openLeftGateAnimation = new Animate(leftGate, gateOpenPeriod);
		openLeftGateAnimation.SetRotation(leftGateOpenRotation);
		openRightGateAnimation = new Animate(rightGate, gateOpenPeriod);
		openRightGateAnimation.SetRotation(rightGateOpenRotation);
	}
	public override void LoadPuzzle()
	{
		if (toggle == null || leftGate == null || rightGate == null) return;

		// Stops any opening still in progress before the gates are snapped to fixed poses below.
		openLeftGateAnimation.Stop();
		openRightGateAnimation.Stop();
		if (solved)
		{
			// A solved toggle rests at +45 degrees, the same angle toggleAnimation targets; an
			// unsolved one rests at -45.
			toggle.transform.localEulerAngles = Vector3.right * 45.0f;
			leftGate.transform.localEulerAngles = leftGateOpenRotation;
			rightGate.transform.localEulerAngles = rightGateOpenRotation;
		}
		else
		{
			toggle.transform.localEulerAngles = Vector3.right * -45.0f;
			leftGate.transform.localEulerAngles = leftGateStartingRotation;
			rightGate.transform.localEulerAngles = rightGateStartingRotation;
		}
	}
	public override void ResetPuzzle()
	{ }
	public override void SavePuzzle()
	{ }

	public override void DoActiveUpdate()
	{
		if (toggle == null || leftGate == null || rightGate == null) return;

		if (toggleSwipe.ActiveUpdate())
		{
			solved = true;
			toggleAnimation.Start();
			openLeftGateAnimation.Start();
			openRightGateAnimation.Start();
			AudioManager.instance.Play(rightGate.audio);
		}
	}

	public override void DoUpdate()
	{
		if (toggle == null || leftGate == null || rightGate == null) return;

		toggleAnimation.Update();

		openLeftGateAnimation.Update();
		openRightGateAnimation.Update();
	}
}
