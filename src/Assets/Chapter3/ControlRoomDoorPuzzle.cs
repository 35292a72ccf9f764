/*
 * Clicking the button pushes it, slides the door by -1.2 on X over 2 s, plays the door's audio and
 * marks the puzzle solved. LoadPuzzle snaps both objects to their closed or open poses from solved
 * alone, so nothing else is saved or reset.
 */
using UnityEngine;

public class ControlRoomDoorPuzzle : Puzzle
{
	// constants
	const float doorOpenPeriod = 2.0f;
	Vector3 buttonEndPosition = Vector3.up * 0.06f;
	Vector3 doorStartPosition =  Vector3.zero;
	Vector3 doorEndPosition = Vector3.right * -1.2f;

	// objects
	public GameObject button;
	Vector3 buttonStartPosition;
	Animate buttonAnimation;
	public GameObject door;
	Animate doorAnimation;

    public override void DoStart()
        
	{
		Utilities.AddBoxCollider(button);
		
		// Keeps only the button's local Y, zeroing X and Z, since LoadPuzzle writes this value
		// back.
		buttonStartPosition = Vector3.up * button.transform.localPosition.y;
		buttonAnimation = new Animate(button, 1.0f);
		buttonAnimation.SetPosition(buttonEndPosition);

		doorAnimation = new Animate(door, doorOpenPeriod);
		doorAnimation.SetPosition(doorEndPosition);
	}

    public override void LoadPuzzle()
        
	{
		if (!solved)
		{
			door.transform.localPosition = doorStartPosition;
			button.transform.localPosition = buttonStartPosition;
		}
		else
		{
			door.transform.localPosition = doorEndPosition;
			button.transform.localPosition = buttonEndPosition;
		}
	}

    public override void ResetPuzzle()
        
	{
	}

    public override void SavePuzzle()
        
	{
	}

    public override void DoActiveUpdate()
        
	{
		if (!IM.InputConsumed && IM.ClickedObject == button)
		{
			IM.InputConsumed = true;
			buttonAnimation.Start();
			doorAnimation.Start();
			AudioManager.instance.Play(door.audio);
			solved = true;
		}
	}

    public override void DoUpdate()
        
	{
		buttonAnimation.Update();
		doorAnimation.Update();
	}
}
