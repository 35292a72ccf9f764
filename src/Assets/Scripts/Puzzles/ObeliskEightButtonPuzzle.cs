/*
 * Runs an eight-button sequence on the obelisk. The first button is also the octagon key, an
 * inventory item that can be picked up once the ruzzle hack puzzle's key drawer is open, and the
 * sequence cannot start until the key is dropped back in. Before each press, ButtonHelper asks
 * CanPressButton, which allows only the button whose index equals currentButton; a press out of
 * order ejects every button and starts over. A pressed button turns green, marks every later
 * button red and spins its holder. Once all eight are down the cubby moves into place and the
 * doors open.
 */
using UnityEngine;

// Insert the key, then press 8 buttons in order
public class ObeliskEightButtonPuzzle : Puzzle {
	// These need to be in order with the index in buttons
	enum Buttons {
		Octagon,
		Circle,
		Hexagon,
		Triangle,
		Star5,
		Square,
		Pentagon,
		Star8,
	};
	const int numButtons = 8;
	const float buttonPressedDistance = -0.05f;
	const float cubbyCenteringDelay = 1f;
	const float doorOpeningPeriod = 3f;

	ObeliskManager obeliskManager;
	CameraView ruzzleHackBoardCameraView;

	GameObject[] buttons = new GameObject[numButtons];
	ButtonHelper[] buttonHandlers = new ButtonHelper[numButtons];
	Vector3 stagingDistance = Vector3.forward * 0.1f;

	GameObject leftDoor, rightDoor;
	Animate doorAnimation;

	Animate[] buttonRotationAnimations = new Animate[numButtons];
	Animate[] buttonReverseRotationAnimations = new Animate[numButtons];
	/// <summary>
	/// Each turn is 360 divided by the shape's sides or points (octagon 45, hexagon 60, triangle
	/// 120, pentagon and five-point star 72, square 90, eight-point star 45), and the circle also
	/// uses 45. The turn is applied to the button's parent holder.
	/// </summary>
	Vector3[] buttonRotations = new Vector3[numButtons] {
		Vector3.forward * 45f,	// Octagon
		Vector3.forward * 45f,	// Circle
		Vector3.forward * 60f,	// Hexagon
		Vector3.forward * 120f,	// Triangle
		Vector3.forward * 72f,	// Star5
		Vector3.forward * 90f,	// Square
		Vector3.forward * 72f,	// Pentagon
		Vector3.forward * 45f,	// Star8
	};

	/// <summary>
	/// Index of the button that must be pressed next, which is also the count pressed so far. It
	/// reaches 8 when the sequence is complete.
	/// </summary>
	int currentButton = 0;
	InventoryItem keyInventoryItem;
	GameObject key;
	GameObject keyPuzzleLocation;
	GameObject keyOriginalParent;
	/// <summary>
	/// Set when the key is dropped into place. Until then button 0, and so the whole sequence,
	/// cannot be pressed.
	/// </summary>
	bool keyInserted = false;

	GameObject finalKey, finalKeyPuzzleLocation;

	public override void DoStart () {
		obeliskManager = ((Chapter_2)chapter).obeliskManager;

		var eightButtonPuzzleGameObject = Utilities.LoadGameObject("9-Button Puzzle");
		obeliskManager.RegisterCubby(ObeliskManager.CubbyPuzzles.EightButtonCubby, this, eightButtonPuzzleGameObject);
		obeliskManager.RegisterPuzzle(ObeliskManager.Panel.EightButtonPanel, this, eightButtonPuzzleGameObject);

		ruzzleHackBoardCameraView = CameraViewManager.instance.GetCameraView(CameraViewId.Ruzzle2BoardOrbit);


		for (int i = 0; i < numButtons; i++) {
			var buttonNumberString = (i + 1).ToString();
			buttons[i] = Utilities.LoadGameObject("9-Button Puzzle/ButtonHolder_00" + buttonNumberString + "/Button_00" + buttonNumberString);

			// The first button, which is also the key, gets a mesh collider; the others get box
			// colliders.
			if (i == 0) {
				Utilities.AddMeshCollider(buttons[i]);
			}
			else {
				Utilities.AddBoxCollider(buttons[i]);
			}

			buttonHandlers[i] = new ButtonHelper(this, buttons[i], Vector3.forward, 0f, buttonPressedDistance, ButtonStateChange);
			// helperId links each handler to its index, which the callbacks use for colors,
			// rotations and the order check.
			buttonHandlers[i].helperId = i;
			buttonHandlers[i].CanActivateCallback = CanPressButton;
		}

		leftDoor = Utilities.LoadGameObject("9-Button Puzzle/Door_L");
		rightDoor = Utilities.LoadGameObject("9-Button Puzzle/Door_R");
		CreateDoorAnimation();
		
		// The key is the same object as button 0, so putting it back restores the first button.
		key = Utilities.LoadGameObject("9-Button Puzzle/ButtonHolder_001/Button_001");
		keyPuzzleLocation = Utilities.LoadGameObject("Octagon Button Location");
		// The holder is remembered so that dropping the key can reparent it back under that
		// holder.
		keyOriginalParent = key.transform.parent.gameObject;
		keyInventoryItem = new InventoryItem( InventoryItemId.ObeliskEightButtonKey,
											 key,
											 Resources.Load<Texture2D>("InventoryIcons/OctagonButton"),
											 stagingDistance,
											 ((Chapter_2)chapter).obeliskRuzzleHackPuzzle.defaultCameraView,
											 defaultCameraView,
											 InventoryItemStateChange);
		keyInventoryItem.dropNormal = Vector3.forward;
		keyInventoryItem.CanPickUpCustom = CanPickUpKey;
		keyInventoryItem.AddPickUpCameraView(ruzzleHackBoardCameraView);
		keyInventoryItem.dropDistanceThreshold *= 2f;
		InventoryManager.instance.Register(keyInventoryItem);


		finalKey = Utilities.LoadGameObject("9-Button_FinalKey");
		finalKey.SetActive(false);
		finalKeyPuzzleLocation = Utilities.LoadGameObject("9-Button_FinalKey_Hidden");
		finalKeyPuzzleLocation.SetActive(false);

		CreateButtonRotationAnimations();
	}

	public override void LoadPuzzle () {
		if (earlierPuzzles[0].Done()) {
			Journal.SetPageAllowed(Journal.JournalPage.EightButton);
		}

		if (solved) {
			SetSolvedState();
		}

		bool resettingBackToStartOfPuzzle = false;

		// Each saved pressed button advances currentButton and snaps to green and rotated without
		// animation. Once any button is pressed, later unpressed ones show red as the path still
		// to go; before that they stay gray. Button 0 keeps its color when unpressed.
		for (int i = 0; i < numButtons; i++) {
			buttonHandlers[i].Load();

			if (buttonHandlers[i].Pressed) {
				resettingBackToStartOfPuzzle = true;

				currentButton++;
				SetButtonGreen(i);
				SetButtonRotated(i);
			}
			else if (i != 0) {
				if (resettingBackToStartOfPuzzle) {
					SetButtonRed(i);
				}
				else {
					SetButtonOff(i);
				}
			}
		}

		keyInserted = SavedGame.Get(this, "keyInserted", false);
		// A key that is neither inserted nor carried is placed back at its pick-up marker and
		// parented alongside it.
		if (!keyInserted) {
			if (keyInventoryItem.state != InventoryItem.State.Inventory) {
				Utilities.CopyPositionRotation(keyPuzzleLocation, key);
				key.transform.parent = keyPuzzleLocation.transform.parent;
			}
		}
	}
	
	public override void SavePuzzle () {
		for (int i = 0; i < numButtons; i++) {
			buttonHandlers[i].Save();
		}

		SavedGame.Set(this, "keyInserted", keyInserted);
	}
	
	public override void ResetPuzzle () {
		currentButton = 0;
		for (int i = 0; i < numButtons; i++) {
			buttonHandlers[i].Reset();
			SetButtonOff(i);
		}
		// Leaves button 0 red and the rest gray, the same look ResetButtons gives after a wrong
		// press.
		SetButtonRed(0);

		SavedGame.DeleteKey(this, "keyInserted");
	}
	
	public override void DoActiveUpdate () {
		for (int i = 0; i < numButtons; i++) {
			buttonHandlers[i].ActiveUpdate();
		}
	}

	public override void DoUpdate () {
		doorAnimation.Update();

		for (int i = 0; i < numButtons; i++) {
			buttonHandlers[i].Update();
			buttonRotationAnimations[i].Update();
			buttonReverseRotationAnimations[i].Update();
		}
	}

	void ButtonStateChange (ButtonHelper buttonHandler, ButtonHelper.State newState) {
		// Pressing counts the button, lights it green, marks every higher button red and starts
		// its spin. Pressed with all eight counted ends the puzzle. Ejecting spins the holder back
		// by the reverse angle.
		if (newState == ButtonHelper.State.Pressing) {
			currentButton++;

			SetButtonGreen(buttonHandler.helperId);
			for (int i = buttonHandler.helperId + 1; i < numButtons; i++) {
				SetButtonRed(i);
			}

			buttonRotationAnimations[buttonHandler.helperId].Start();
		}
		else if (newState == ButtonHelper.State.Pressed && currentButton == numButtons) {
			// End of puzzle
			solved = true;
			// Input stays off while the cubby moves; FinalCubbyMoveDone turns it back on and opens
			// the doors.
			IM.AllowInput = false;
			obeliskManager.MoveToCubby(ObeliskManager.CubbyPuzzles.EightButtonCubby, 1, 1, FinalCubbyMoveDone);
		}
		else if (newState == ButtonHelper.State.Ejecting) {
			// done being released
			buttonReverseRotationAnimations[buttonHandler.helperId].Start();
		}
	}

	void FinalCubbyMoveDone (Animate animation) {
		IM.AllowInput = true;
		doorAnimation.Start();
	}

	bool CanPressButton (ButtonHelper buttonHandler) {
		// Button 0 is refused while the key is out. A press out of order, such as button 3 when
		// currentButton is 1, resets everything and is refused. Only the matching index is
		// allowed.
		if (currentButton == 0 && keyInserted == false) {
			return false;
		}
		else if (buttonHandler.helperId == currentButton) {
			return true;
		}
		else {
			ResetButtons();
			return false;
		}
	}

	void ResetButtons () {
		currentButton = 0;
		for (int i = 0; i < numButtons; i++) {
			SetButtonOff(i);
			buttonHandlers[i].EjectButton();
		}
		// Red on button 0 marks the start of the sequence again.
		SetButtonRed(0);
	}

	void SetButtonOff(int buttonIndex) {
		buttonHandlers[buttonIndex].gameObject.GetComponent<Renderer>().material.color = Color.gray;
	}

	void SetButtonRed(int buttonIndex) {
		buttonHandlers[buttonIndex].gameObject.GetComponent<Renderer>().material.color = Color.red;
	}

	void SetButtonGreen(int buttonIndex) {
		buttonHandlers[buttonIndex].gameObject.GetComponent<Renderer>().material.color = Color.green;
	}

	void CreateDoorAnimation () {
		doorAnimation = new Animate();

		// Each door turns 90 degrees outward while its child and grandchild turn by 180 in
		// opposite ways. SetSolvedState applies the same angles, so the two must stay in step.
		var leftDoorRotate = new Animate(leftDoor, doorOpeningPeriod, 1f);
		leftDoorRotate.Rotate(Vector3.up * -90f);
		doorAnimation.AddChild(leftDoorRotate);
		var leftDoorSubRotate1 = new Animate(leftDoor.transform.GetChild(0).gameObject, doorOpeningPeriod, 1f);
		leftDoorSubRotate1.Rotate(Vector3.up * 180f);
		doorAnimation.AddChild(leftDoorSubRotate1);
		var leftDoorSubRotate2 = new Animate(leftDoor.transform.GetChild(0).GetChild(0).gameObject, doorOpeningPeriod, 1f);
		leftDoorSubRotate2.Rotate(Vector3.up * -180f);
		doorAnimation.AddChild(leftDoorSubRotate2);

		var rightDoorRotate = new Animate(rightDoor, doorOpeningPeriod, 1f);
		rightDoorRotate.Rotate(Vector3.up * 90f);
		doorAnimation.AddChild(rightDoorRotate);
		var rightDoorSubRotate1 = new Animate(rightDoor.transform.GetChild(0).gameObject, doorOpeningPeriod, 1f);
		rightDoorSubRotate1.Rotate(Vector3.up * -180f);
		doorAnimation.AddChild(rightDoorSubRotate1);
		var rightDoorSubRotate2 = new Animate(rightDoor.transform.GetChild(0).GetChild(0).gameObject, doorOpeningPeriod, 1f);
		rightDoorSubRotate2.Rotate(Vector3.up * 180f);
		doorAnimation.AddChild(rightDoorSubRotate2);
	}

	void SetSolvedState () {
		// Same rotations as CreateDoorAnimation, applied instantly and relative to the current
		// pose, so this expects the doors to be in their initial pose.
		leftDoor.transform.Rotate(Vector3.up * -90f);
		leftDoor.transform.GetChild(0).transform.Rotate(Vector3.up * 180f);
		leftDoor.transform.GetChild(0).GetChild(0).transform.Rotate(Vector3.up * -180f);

		rightDoor.transform.Rotate(Vector3.up * 90f);
		rightDoor.transform.GetChild(0).transform.Rotate(Vector3.up * -180f);
		rightDoor.transform.GetChild(0).GetChild(0).transform.Rotate(Vector3.up * 180f);
	}

	void InventoryItemStateChange (InventoryItem inventoryItem) {
		if (inventoryItem.state == InventoryItem.State.Dropped) {
			// Dropping the key counts as inserting it and moves it back under its button holder.
			keyInserted = true;
			key.transform.parent = keyOriginalParent.transform;
		}
	}

	bool CanPickUpKey (InventoryItem inventoryItem) {
		// The key can be picked up only once the ruzzle hack puzzle's key drawer is open.
		return ((Chapter_2)chapter).obeliskRuzzleHackPuzzle.GetKeyDrawerOpen();
	}

	public override void DebugSetSolved (bool _solved) {
		base.DebugSetSolved(_solved);

		// When this is the chapter's debug puzzle and it is set unsolved, the key goes straight
		// into the inventory and the window shows this panel.
		if (!solved) {
			if (chapter.debugPuzzle == this) {
				InventoryManager.instance.DebugAdd(keyInventoryItem);
				obeliskManager.SetWindowPanel(ObeliskManager.Panel.EightButtonPanel);
			}
		}
	}
	
	public override bool GetCameraViewPreconditionsMet (CameraView cameraView, GameObject selectedGameObject) {
		// No view opens until the combination puzzle is Done, which includes its ending animation.
		// Views other than the default one also need the slider window on this panel.
		if (!((Chapter_2)chapter).obeliskCombinationPuzzle.Done()) {
			return false;
		}

		if (cameraView != defaultCameraView) {
			return obeliskManager.GetSliderWindowPanel() == ObeliskManager.Panel.EightButtonPanel;
		}
		else {
			return true;
		}
	}

	void CreateButtonRotationAnimations () {
		for (int i = 0; i < numButtons; i++) {
			buttonRotationAnimations[i] = new Animate(buttonHandlers[i].gameObject.transform.parent.gameObject, 0.5f);
			buttonRotationAnimations[i].Rotate(buttonRotations[i]);

			buttonReverseRotationAnimations[i] = new Animate(buttonHandlers[i].gameObject.transform.parent.gameObject, 0.5f);
			buttonReverseRotationAnimations[i].Rotate(-buttonRotations[i]);
		}
	}

	void SetButtonRotated (int buttonIndex) {
		buttonHandlers[buttonIndex].gameObject.transform.parent.Rotate(buttonRotations[buttonIndex]);
	}

	public override void StartEntering (CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
		// Window turning is off while in this puzzle's main view and comes back on when leaving to
		// that view's parent.
		if (newCameraView == defaultCameraView) {
			obeliskManager.AllowWindowTurning(false);
		}
	}

	public override void StartLeaving (CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
		if (newCameraView == defaultCameraView.parent) {
			obeliskManager.AllowWindowTurning(true);
		}
	}

	protected override void EarlierPuzzleSolved (Puzzle earlierPuzzle) {
		Journal.SetPageAllowed(Journal.JournalPage.EightButton);
	}
}
