/*
 * Drives a three-stage puzzle on the obelisk top. Dragging the opening slider to its end opens a
 * door over a button. Pressing the button is allowed only after that, and it ejects a sliding
 * panel and then unlocks the locks, with input disabled while this runs. Once the button is
 * pressed, the twelve slats take input, and each drop in SliderUpdate shifts slats in board, the
 * [row, side] map that must mirror where every slat sits. When every slat reports solved, the slat
 * doors swing open. The Set* methods replay each stage instantly when LoadPuzzle restores saved
 * progress.
 */
using UnityEngine;

public class TopSlatsPuzzle : Puzzle
{
	/// <summary>
	/// Scrambled start cell for each slat: entries 0-5 belong to the left slats and 6-11 to the
	/// right, and each value splits into value / 6 and value % 6. Each of the values 0-11 appears
	/// once, so no two slats share a cell; for example 4 gives (0, 4) and 6 gives (1, 0).
	/// </summary>
	int[] scrambledLocations =
		{
		4, 8,
		2, 9,
		3, 5,
		7, 11,
		6, 10,
		1, 0
		};


	// Positions
	const float buttonPressedDistance = 0.03f;
	Vector3 sliderColliderMutliplier = new Vector3(3.0f, 20.0f, 3.0f);

	// Rotations
	Vector3 buttonDoorRotation = Vector3.left * 110.0f;
	Vector3 slidingPanelTranslation = Vector3.forward * 0.063f;
	Vector3 openingSliderDoorRotation = Vector3.right * 180.0f;
	Vector3 lockBottomRotation = Vector3.right * 90.0f;
	Vector3 leftLockRotation = Vector3.up * 90.0f;
	Vector3 rightLockRotation = Vector3.down * 90.0f;
	Vector3 leftLockBaseTranslation = Vector3.right * 0.15f;
	Vector3 rightLockBaseTranslation = Vector3.left * 0.15f;
	
	// Misc.
	const int numSlatsPerSide = 6;
	const int numSlats = numSlatsPerSide * 2;
	Vector3 slatDoorRotation = Vector3.up * 90.0f;

	// Objects
	ObeliskManager obeliskManager;
	GameObject startButtonSliderObject;
	Slider startButtonSlider;
	GameObject buttonDoor;
	Animate openButtonDoorAnimation;
	GameObject button;
	ButtonHelper buttonHandler;
	GameObject slidingPanel;
	GameObject openingSliderDoor;
	Animate ejectSlidingPanelAnimation;
	Animate unlockAnimation;
	GameObject lockBottom;
	GameObject leftLock;
	GameObject leftLockBase;
	GameObject rightLock;
	GameObject rightLockBase;
	Animate solvedAnimation;
	/// <summary>
	/// Indexed [row, side], with side 0 left and 1 right. DoStart fills it in scene order,
	/// LoadPuzzle rebuilds it from each slat's saved position, and every drop reshuffles it.
	/// </summary>
	Slat[,] board = new Slat[numSlatsPerSide, 2];
	/// <summary>
	/// Indexed 0-5 for the left slats and 6-11 for the right; SliderUpdate and
	/// CorrectingAnimationUpdate look slats up here by helperId, so that id must equal the index.
	/// </summary>
	Slat[] slats = new Slat[numSlats];
	GameObject slatsPuzzle;

    public override void DoStart()
        
	{
		// obelisk
		obeliskManager = ((Chapter_2)chapter).obeliskManager;
		slatsPuzzle = Utilities.LoadGameObject("SlatsPuzzle");
		obeliskManager.AddTopPuzzle(slatsPuzzle, -85.0f, 85.0f);

		// slider
		startButtonSliderObject = Utilities.LoadGameObject("OpeningSlider");
		Utilities.AddBoxCollider(startButtonSliderObject, sliderColliderMutliplier);
		CreateStartButtonSlider();

		// door
		buttonDoor = Utilities.LoadGameObject("OpeningButton_Door");
		CreateOpenButtonDoorAnimation();

		// button
		button = Utilities.LoadGameObject("SlatsPuzzle_OpenButton");
		Utilities.AddBoxCollider(button);
		CreateButtonHandler();

		// sliding panel
		slidingPanel = Utilities.LoadGameObject("SlidingPanel");
		openingSliderDoor = Utilities.LoadGameObject("OpeningSlider_Door");
		CreateEjectSlidingPanelAnimation();

		// locks
		lockBottom = Utilities.LoadGameObject("Lock_Bottom");
		leftLock = Utilities.LoadGameObject("Lock_L");
		leftLockBase = Utilities.LoadGameObject("LockBase_L");
		rightLock = Utilities.LoadGameObject("Lock_R");
		rightLockBase = Utilities.LoadGameObject("LockBase_R");
		CreateUnlockAnimation();

		// slats puzzle
        int i;
		// Builds one left and one right slat per row i; scene objects are found by the name suffix
		// i, and each scrambled cell comes from entries i and i + 6.
		for (i = 0; i < numSlatsPerSide; ++i)
		{
			int leftScrambledBoardX = scrambledLocations[i] / numSlatsPerSide;
			int leftScrambledBoardY = scrambledLocations[i] % numSlatsPerSide;
			int rightScrambledBoardX = scrambledLocations[i + numSlatsPerSide] / numSlatsPerSide;
			int rightScrambledBoardY = scrambledLocations[i + numSlatsPerSide] % numSlatsPerSide;
			
			Slat leftSlat = new Slat(this, Utilities.LoadGameObject("Slats_L_00" + i), i, 0, i, leftScrambledBoardX, leftScrambledBoardY);
			Slat rightSlat = new Slat(this, Utilities.LoadGameObject("Slats_R_00" + i), i + numSlatsPerSide, 1, i, rightScrambledBoardX, rightScrambledBoardY);
			slats[i] = leftSlat;
			slats[i + numSlatsPerSide] = rightSlat;
			// board starts in scene order, not scrambled order; CreateSolvedAnimation, called
			// next, captures the slats at rows 1-4 of this ordering.
			board[i, 0] = leftSlat;
			board[i, 1] = rightSlat;
		}

		// solved
		CreateSolvedAnimation();
	}

    public override void LoadPuzzle()
      
	{
		// EarlierPuzzleSolved also grants this page; checking here allows it on reload when the
		// earlier puzzle was already done.
		if (earlierPuzzles[0].Done())
		{
			Journal.SetPageAllowed(Journal.JournalPage.ObeliskSlats);
		}

		startButtonSlider.Load();
		// SetButtonDoorOpen rotates relative to the current pose.
		if (startButtonSlider.reachedEnd)
			SetButtonDoorOpen();
		buttonHandler.Load();
		// A press needs the slider at its end (CanPressButton), so the door was opened just above,
		// and SetSlidingPanelEjected's reverse rotation closes it again.
		if (buttonHandler.Pressed)
		{
			SetSlidingPanelEjected();
			SetPuzzleUnlocked();
		}
		if (solved)
		{
			// In this branch the slats are neither loaded nor given callbacks, and board keeps its
			// DoStart order.
			SetSlatDoorsOpen();
		}
		else
		{
			int i;
			for (i = 0; i < numSlats; ++i)
			{
				slats[i].Load();
				slats[i].slider.UpdateInform = SliderUpdate;
				slats[i].correctingAnimation.AnimationUpdate = CorrectingAnimationUpdate;
				// Rebuilds board from each slat's loaded row (boardY) and side (boardX), so it
				// matches saved progress.
				board[slats[i].boardY, slats[i].boardX] = slats[i];
			}
		}
	}

    public override void SavePuzzle()
     
	{
		startButtonSlider.Save();
		buttonHandler.Save();
		int i;
		for (i = 0; i < numSlats; ++i)
			slats[i].Save(); 
	}

    public override void ResetPuzzle()
        
	{
		startButtonSlider.Reset();
		buttonHandler.Reset();
		int i;
		for (i = 0; i < numSlats; ++i)
			slats[i].Reset();
	}

    public override void DoActiveUpdate()
        
	{
		startButtonSlider.ActiveUpdate();
		buttonHandler.ActiveUpdate();
		// Slats get input only after the button is pressed; the slider and the button always get
		// it.
		if (buttonHandler.Pressed)
		{
			int i;
			for (i = 0; i < numSlats; ++i)
				slats[i].ActiveUpdate();
		}
	}

    public override void DoUpdate()
		
	{
		openButtonDoorAnimation.Update();
		buttonHandler.Update();
		ejectSlidingPanelAnimation.Update();
		unlockAnimation.Update();
		solvedAnimation.Update();
		int i;
		for (i = 0; i < numSlats; ++i)
		{
			slats[i].Update();
		}
	}

	void CreateStartButtonSlider()
		
	{
		// The end point mirrors the start through the parent's origin: a start of (0, 0.02, 0)
		// gives an end of (0, -0.02, 0).
		Vector3 start = startButtonSliderObject.transform.localPosition;
		Vector3 end = -start;
		startButtonSlider = new Slider(this, startButtonSliderObject, Vector3.up, start, end);
		startButtonSlider.ReachedEndCallback = StartButtonSliderDone;
	}

	void StartButtonSliderDone(Slider slider)
		
	{
		openButtonDoorAnimation.Start();
	}

	void CreateOpenButtonDoorAnimation()
		
	{
		openButtonDoorAnimation = new Animate(buttonDoor, 1.0f);
		openButtonDoorAnimation.Rotate(buttonDoorRotation);
		openButtonDoorAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
	}

	void SetButtonDoorOpen()
		
	{
		buttonDoor.transform.Rotate(buttonDoorRotation);
	}

	void CreateButtonHandler()
		
	{
		float localZ = button.transform.localPosition.z;

		// The button moves along local forward from its loaded Z to 0.03 less, and its state
		// changes go to ButtonStateChange.
		buttonHandler = new ButtonHelper(this, button, Vector3.forward, localZ, localZ - buttonPressedDistance, ButtonStateChange);	
		buttonHandler.CanActivateCallback = CanPressButton;
	}

	bool CanPressButton(ButtonHelper handler)
		
	{
		// The button stays unpressable until the start slider has reached its end.
		return startButtonSlider.reachedEnd;
	}

	void ButtonStateChange(ButtonHelper handler, ButtonHelper.State newState)
		
	{
		if (newState == ButtonHelper.State.Pressing)
		{			
			// Stops the door-opening animation in case it is still running when the press begins.
			openButtonDoorAnimation.Stop();

			// if zoomed in, then zoom out
			if (CameraViewManager.instance.currentCameraView.cameraViewId == CameraViewId.ObeliskSlatsSliderOrbit)
				CameraViewManager.instance.ZoomOut();

			TurnOnButtonLight();
		}
		else if (newState == ButtonHelper.State.Pressed)
		{			
			// Once fully pressed, the eject chain starts, and it starts the unlock chain when its
			// children finish.
			ejectSlidingPanelAnimation.Start();
		}
	}

	void TurnOnButtonLight()
		
	{
		button.renderer.material.color = Color.green;
	}

	void CreateEjectSlidingPanelAnimation()
		
	{
		// Root with no object: it disables input when it starts and calls EjectSlidingPanelDone
		// once its children are done.
		ejectSlidingPanelAnimation = new Animate();
		ejectSlidingPanelAnimation.AnimationStart = Animate.DisallowInput;
		ejectSlidingPanelAnimation.AnimationChildrenDone = EjectSlidingPanelDone;

		Animate buttonCoverAnimation = new Animate(buttonDoor, 1.0f);
		// Returns the button door to identity rotation, closing it.
		buttonCoverAnimation.SetRotation(Quaternion.identity);
		buttonCoverAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
		ejectSlidingPanelAnimation.AddChild(buttonCoverAnimation);

		Animate sliderColliderAnimation = new Animate(openingSliderDoor, 1.0f);
		sliderColliderAnimation.Rotate(openingSliderDoorRotation);
		ejectSlidingPanelAnimation.AddChild(sliderColliderAnimation);

		Animate panelAnimation = new Animate(slidingPanel, 1.0f);
		panelAnimation.Translate(slidingPanelTranslation);
		// The panel slide is nested under the slider-door rotation, not under the root.
		sliderColliderAnimation.AddChild(panelAnimation);
	}

	void SetSlidingPanelEjected()
		
	{
		// Undoes the rotation SetButtonDoorOpen applied just before in LoadPuzzle.
		buttonDoor.transform.Rotate(-buttonDoorRotation);
		openingSliderDoor.transform.Rotate(openingSliderDoorRotation);
		slidingPanel.transform.Translate(slidingPanelTranslation);
	}

	void EjectSlidingPanelDone(Animate animation)
		
	{
		unlockAnimation.Start();
	}

	void CreateUnlockAnimation()
		
	{
		unlockAnimation = new Animate();
		// Input, turned off by the eject animation, comes back only when this chain's children
		// finish.
		unlockAnimation.AnimationChildrenDone = Animate.AllowInput;

		Animate leftLockAnimation = new Animate(leftLock, 1.0f);
		leftLockAnimation.Rotate(leftLockRotation);
		leftLockAnimation.PlayFractionatedSfxAtStart("Electro Hum", 0.3f);
		unlockAnimation.AddChild(leftLockAnimation);

		Animate rightLockAnimation = new Animate(rightLock, 1.0f);
		rightLockAnimation.Rotate(rightLockRotation);
		unlockAnimation.AddChild(rightLockAnimation);

		Animate leftLockBaseAnimation = new Animate(leftLockBase, 3.0f);
		leftLockBaseAnimation.Translate(leftLockBaseTranslation);
		leftLockBaseAnimation.PlayFractionatedSfxAtStart("Mechanical Hum2", 0.25f);
		// Each lock base slides nested under its lock's rotation, and the lock-bottom turn hangs
		// under the right base, making it the deepest step.
		leftLockAnimation.AddChild(leftLockBaseAnimation);

		Animate rightLockBaseAnimation = new Animate(rightLockBase, 3.0f);
		rightLockBaseAnimation.Translate(rightLockBaseTranslation);
		rightLockAnimation.AddChild(rightLockBaseAnimation);

		Animate lockBottomAnimation = new Animate(lockBottom, 1.0f);
		lockBottomAnimation.Rotate(lockBottomRotation);
		lockBottomAnimation.PlayFractionatedSfxAtStart("Electro Hum", 0.3f);
		rightLockBaseAnimation.AddChild(lockBottomAnimation);
	}

	void SetPuzzleUnlocked()
		
	{
		leftLock.transform.Rotate(leftLockRotation);
		rightLock.transform.Rotate(rightLockRotation);
		leftLockBase.transform.Translate(leftLockBaseTranslation);
		rightLockBase.transform.Translate(rightLockBaseTranslation);
		lockBottom.transform.Rotate(lockBottomRotation);
	}

	void CorrectingAnimationUpdate(Animate animation)
		
	{
		// helperId indexes slats, so it must equal the slat's position set in DoStart.
		Slat slat = slats[animation.helperId];
		slat.slider.SetFractionComplete();
	}

	void SliderUpdate(Slider slider, Slider.State sliderState)
		
	{
		Slat slat = slats[slider.helperId];
		
		// The slat in the same row on the opposite side: (boardX + 1) % 2 maps 0 to 1 and 1 to 0.
		Slat otherSlat = board[slat.boardY, (slat.boardX + 1) % 2];
		if (sliderState == Slider.State.Grabbed)
		{
			// Grabbing cancels any snap-back still running on this slat.
			slat.StopCorrecting();
		}
		else if (sliderState == Slider.State.Dragging)
		{
			// -affects the other tile so that the choice is made smoothly
			if ((slat.side == Slat.Side.Left && slider.fractionComplete < 0.5f) ||
				(slat.side == Slat.Side.Right && slider.fractionComplete > 0.5f))
			{
				// Reached when a left slat is below 0.5 or a right slat is above it; the partner
				// stops correcting and takes the same fraction, so a left slat at 0.3 sets its
				// partner to 0.3.
				float fractionComplete = slider.fractionComplete;
				otherSlat.StopCorrecting();
				if (otherSlat.side == Slat.Side.Left)
				{
					otherSlat.slider.SetFractionComplete(fractionComplete);
				}
				else
				{
					otherSlat.slider.SetFractionComplete(fractionComplete);
				}
			}
			else
			{
				// Otherwise the partner is parked at the midpoint: a left slat dragged to 0.6 sets
				// it to 0.5.
				otherSlat.slider.SetFractionComplete(0.5f);
			}
		}
		else if (sliderState == Slider.State.Dropped)
		{
			// cheating here because we want to snap to the correct value
			if ((slider.fractionComplete >= 0.75f && slat.side == Slat.Side.Left) ||
				(slider.fractionComplete <= 0.25f && slat.side == Slat.Side.Right))
			{
				// Reached when a left slat drops at 0.75 or more, or a right one at 0.25 or less.
				// The slat stays on its side and goes to row 0, and each slat in a lower-numbered
				// row shifts down one. For example, from row 3, rows 2, 1 and 0 move to 3, 2 and 1
				// with Drop(0), Drop(1) and Drop(2).
				int otherBoardY = 0;
				int i;
				for (i = slat.boardY - 1; i >= 0; --i)
				{
					board[i, slat.boardX].Drop(otherBoardY++);
					board[i + 1, slat.boardX] = board[i, slat.boardX];
				}
				slat.MoveToTop();
				board[0, slat.boardX] = slat;
			}
			else if (slider.fractionComplete > 0.25f && slider.fractionComplete < 0.75f)
			{
				// Strictly between 0.25 and 0.75, both slats snap back.
				slat.Correct();
				otherSlat.Correct();
			}
			else
			{
				// Remaining case (a left slat at 0.25 or less, a right one at 0.75 or more). The
				// column shifts as above, then the slat crosses to the other side and the partner
				// moves to the top of the opposite side. Both are stored at the row and side they
				// report afterwards.
				int otherBoardY = 0;
				int i;
				for (i = slat.boardY - 1; i >= 0; --i)
				{
					board[i, slat.boardX].Drop(otherBoardY++);
					board[i + 1, slat.boardX] = board[i, slat.boardX];
				}
				slat.MoveAcrossAisle();
				board[slat.boardY, slat.boardX] = slat;
				otherSlat.MoveToTopOpposite();
				board[otherSlat.boardY, otherSlat.boardX] = otherSlat;
			}

			// Checked after every drop, including a snap-back, and stops at the first slat that is
			// not in place.
			solved = true;
			int j;
			for (j = 0; j < numSlats; ++j)
			{
				if (!slats[j].CheckSolved())
				{
					solved = false;
					break;
				}
			}

			if (solved)
			{
				Journal.SetPageAllowed(Journal.JournalPage.JournalKey);

				solvedAnimation.Start();
				int k;
				for (k = 0; k < numSlats; ++k)
				{
					// Turning off every slat collider stops solved slats from being clicked.
					slats[k].gameObject.collider.enabled = false;
				}
			}
		}
	}

	void CreateSolvedAnimation()
		
	{
		// Root with no object; each row's door animations start 0.2 s after the previous row's.
		solvedAnimation = new Animate(null, 0.0f, 1.5f);
		float time = 0.0f;
		int boardY;
		// Only rows 1-4 of each side open, starting at 0, 0.2, 0.4 and 0.6 s. Each slat's first
		// child turns +90° on the left and -90° on the right.
		for (boardY = 1; boardY < 5; ++boardY)
		{
			int boardX;
			for (boardX = 0; boardX < 2; ++boardX)
			{
				Animate slatDoorAnimation = new Animate(board[boardY, boardX].gameObject.transform.GetChild(0).gameObject, 1.0f, time);
				slatDoorAnimation.Rotate(slatDoorRotation * (boardX == 0 ? 1.0f : -1.0f));
				solvedAnimation.AddChild(slatDoorAnimation);
			}
			time += 0.2f;
		}
	}

	void SetSlatDoorsOpen()
		
	{
		// Same rows and angles as the solved animation, applied instantly, with colliders also
		// turned off.
		int boardY;
		for (boardY = 1; boardY < 5; ++boardY)
		{
			int boardX;
			for (boardX = 0; boardX < 2; ++boardX)
			{
				board[boardY, boardX].gameObject.transform.GetChild(0).Rotate(slatDoorRotation * (boardX == 0 ? 1.0f : -1.0f));
				board[boardY, boardX].gameObject.collider.enabled = false;
			}
		}
	}

	public override bool Done()
		
	{
		// Done also waits for the door animation, not just for solved.
		return base.Done() && solvedAnimation.Done;
	}

	public override bool GetCameraViewPreconditionsMet(CameraView cameraView, GameObject selectedGameObject)
		
	{
		// Camera views open only after the obelisk combination puzzle is done, whatever view or
		// object is passed.
		return ((Chapter_2)chapter).obeliskCombinationPuzzle.Done();
	}

	protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle)
		
	{
		Journal.SetPageAllowed(Journal.JournalPage.ObeliskSlats);
	}
}
