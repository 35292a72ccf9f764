/*
 * Opens the submarine lid on a first double-click and solves the puzzle on a second one. lidRaised
 * is saved so that a reload shows the lid open. DoStart widens the lid's collider and sets up the
 * opening animation, which DoUpdate advances.
 */
using UnityEngine;

public class TopOfSubPuzzle : Puzzle {
	const float transitionTime = 5;
	const float lidOpenX = -50;
	bool lidRaised = false;

	public GameObject subLid;
	Animate lidAnimate;

	public override void DoStart() {
		Utilities.AddBoxCollider(subLid);
		// Growing size by 1 and moving center back by 0.5 extends the box 1 unit on the local -z
		// side only, and the +z face stays put.
		subLid.GetComponent<BoxCollider>().size += Vector3.forward * 1;
		subLid.GetComponent<BoxCollider>().center -= Vector3.forward * 1 / 2;
		lidAnimate = new Animate(subLid, 8);
		lidAnimate.SetRotationOffset (Vector3.right * lidOpenX);
	}

	public override void LoadPuzzle() {
		lidRaised = solved || SavedGame.Get(this, "lidRaised", false);

		if (!lidRaised) {
			subLid.transform.localEulerAngles = Vector3.zero;
		}
		else {
			subLid.transform.localEulerAngles = Vector3.right * lidOpenX;
		}
	}

	public override void ResetPuzzle() {
		SavedGame.DeleteKey(this, "lidRaised");
	}

	public override void SavePuzzle() {
		SavedGame.Set(this, "lidRaised", lidRaised);
	}

	public override void DoActiveUpdate() {
		if (!lidRaised && !IM.InputConsumed && IM.doubleClick && IM.ClickedObject == subLid) {
			lidRaised = true;
			IM.InputConsumed = true;
			lidAnimate.Start();
		}
		else if (!IM.InputConsumed && IM.doubleClick && IM.ClickedObject == subLid) {
			solved = true;
			IM.InputConsumed = true;
		}
	}

	public override void DoUpdate() {
		lidAnimate.Update();
	}
}
