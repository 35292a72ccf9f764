/*
 * Raises the submarine when the button is clicked, then solves the puzzle on a double-click aimed
 * within a band of angles off world forward. DoStart records the button's raised z and the
 * submarine's lowered position and builds both animations. LoadPuzzle snaps the objects to match
 * buttonDone, which SavePuzzle stores. DoActiveUpdate starts the animations, and DoUpdate advances
 * them.
 */
using UnityEngine;

public class SubmarineRisingPuzzle : Puzzle {
	const float buttonDownZ = 0;
	const float submarineUpY = -26.21766f;
	public GameObject button;
	float buttonUpZ;
	Animate buttonAnimation;
	bool buttonDone = false;
	public GameObject submarine;
	Vector3 submarineDown;
	Animate submarineAnimation;

	public override void DoStart() {
		buttonUpZ = button.transform.localPosition.z;
		
		Utilities.AddBoxCollider(button);

		buttonAnimation = new Animate(button, 1);
		buttonAnimation.SetPosition(buttonDownZ, Vector3.forward);

		submarineDown = submarine.transform.localPosition;
		submarineAnimation = new Animate(submarine, 5);
		submarineAnimation.SetPosition(submarineUpY, Vector3.up);
	}

	public override void LoadPuzzle() {
		buttonDone = solved || SavedGame.Get(this, "buttonDone", false);

		if (!buttonDone) {
			Utilities.SetLocalPositionZ (button, buttonUpZ);
			submarine.transform.localPosition = submarineDown;
		} else {
			Utilities.SetLocalPositionZ (button, buttonDownZ);
			// The recorded lowered position is restored first, so only y is replaced and x and z
			// keep their start values.
			submarine.transform.localPosition = submarineDown;
			Utilities.SetLocalPositionY (submarine, submarineUpY);
		}
	}

	public override void ResetPuzzle() {
		SavedGame.DeleteKey(this, "buttonDone");
	}

	public override void SavePuzzle() {
		SavedGame.Set(this, "buttonDone", buttonDone);
	}

	public override void DoActiveUpdate() {
		if (!IM.InputConsumed && IM.ClickedObject == button) {
			IM.InputConsumed = true;
			buttonDone = true;
			buttonAnimation.Start();
			submarineAnimation.Start();
		}
		else if (buttonDone && !IM.InputConsumed && IM.doubleClick) {
			Ray ray = Camera.main.ScreenPointToRay (IM.position);
			// Vector3.Angle is unsigned, so a ray 60° off forward in any direction passes, while
			// one straight ahead (0°) or at 90° does not.
			float angle = Vector3.Angle (ray.direction, Vector3.forward);
			if (angle > 50 && angle < 75) {
				IM.InputConsumed = true;
				solved = true;
			}
		}
	}

	public override void DoUpdate() {
		buttonAnimation.Update();
		submarineAnimation.Update();
	}
}
