/*
 * A 4x4 touch-panel puzzle. Pressing a button plays an animation that slides a rail out and
 * rotates a panel into reach. The player then drags across the grid. DoActiveUpdate turns input
 * into cell indices through GetButton, and AddButton checks each cell against solvedPattern and
 * colors the matching panel material green or red. A complete correct trace marks the puzzle
 * solved and starts the close animation, whose end swings the intercom open. UpdatePanelVersion
 * runs on each DoUpdate and swaps between the dynamic and static panel objects based on puzzle and
 * camera state.
 */
using UnityEngine;

public class RuzzlePuzzle : Puzzle
{
	const int numButtons = 16;
	const float borderHeight = 0.003f;
	const float borderWidth = 0.003f;
	GameObject button;
	ButtonHelper buttonHelper;
	GameObject panel;
	GameObject rail;
	/// <summary>
	/// The open animation moves the rail out by this offset and then back by half of it, so an open
	/// panel rests with the rail at half this offset, as LoadPuzzle restores it.
	/// </summary>
	Vector3 railEjectPosition = Vector3.forward * 0.05f;
	Vector3 panelRotation = Vector3.right * -200.0f;

	bool panelOpen;
	Animate openAnimation;
	Animate closeAnimation;
	bool dragging;
	Plane panelPlane;
	Bounds panelBounds;
	/// <summary>
	/// Cells are numbered row by row, index = row * 4 + column, so this path runs 0, 1, 2 along the
	/// first row and then turns down the grid.
	/// </summary>
	int[] solvedPattern = new int[] { 0, 1, 2, 6, 7, 11, 15, 14, 13, 9 };
	System.Collections.Generic.List<int> userPattern = new System.Collections.Generic.List<int>();
	GameObject intercom;
	Animate intercomAnimation;
	Color startingColor;
	bool pathCurrentlyGood;
	/// <summary>
	/// Maps a grid index to a material slot on the panel renderer; for example, cell 5 (row 1,
	/// column 1) colors material 17.
	/// </summary>
	int[] puzzleToModelMapping = new int[]
	{
		12, 11, 3, 4,
		18, 17, 9, 10,
		13, 14, 6, 5,
		15, 16, 8, 7
	};
	public GameObject dynamicPanel;
	public GameObject staticPanel;
	/// <summary>
	/// Starts true so that the first ShowDynamicPanel(false) actually swaps in the static panel.
	/// </summary>
	bool showingDynamicPanel = true;
	bool allowDynamicPanel = true;
	bool closedUp;
	Animate closeUpAnimation;

	public override void DoStart()
	{
		Utilities.LoadGameObject(ref button, "IntercomButton");
		Utilities.LoadGameObject(ref panel, "IntercomPanel");
		Utilities.LoadGameObject(ref rail, "IntercomRails");
		Utilities.LoadGameObject(ref intercom, "Speaker_Door");

		Utilities.AddBoxCollider(button, new Vector3(2.0f, 2.0f, 1.0f));
		Utilities.AddBoxCollider(panel);

		buttonHelper = new ButtonHelper(this,
										button, Vector3.forward, -0.008824676f, -0.0134f,
										new ButtonHelper.StateChangeDelegate(ButtonStateChanged));
		// The open and close animations supply their own hum.
		buttonHelper.playSfx = false;

		CreateOpenAnimation();
		CreateCloseAnimation();
		CreateIntercomAnimation();

		panelBounds = Utilities.GetLocalBounds(panel);
		// Shrinking the extents by the border makes touches on the frame count as off-panel, so
		// GetButton returns -1 there.
		panelBounds.extents -= new Vector3(borderWidth, borderHeight, 0.0f);

		// TurnOffAllButtons restores this color, taken from cell 0's material.
		startingColor = panel.renderer.materials[puzzleToModelMapping[0]].color;

		CreateCloseUpAnimation();
	}

	public override void LoadPuzzle()
	{
        Journal.SetPageAllowed(Journal.JournalPage.RuzzlePuzzle);

		buttonHelper.Load();
		// Restores the open pose directly: rail at half the eject offset and the panel rotated,
		// with the drag plane rebuilt as OpenAnimationDone would.
		if (panelOpen = SavedGame.Get(this, "panelOpen", false))
		{
			rail.transform.localPosition = railEjectPosition / 2.0f;
			panel.transform.localEulerAngles = panelRotation;
			panelPlane = new Plane(-panel.transform.forward, panel.transform.position);
		}
		
		closedUp = SavedGame.Get(this, "closedUp", false);
		allowDynamicPanel = !closedUp;
		UpdatePanelVersion();

		// A solved puzzle that is not closed up snaps the intercom to its open angle without
		// animating.
		if (solved && !closedUp)
			SetIntercomOpen();
	}

	public override void SavePuzzle()
	{
		SavedGame.Set(this, "panelOpen", panelOpen);
		SavedGame.Set(this, "closedUp", closedUp);
		buttonHelper.Save();
	}
	public override void ResetPuzzle()
	{
		SavedGame.DeleteKey(this, "panelOpen");
		SavedGame.DeleteKey(this, "closedUp");
		buttonHelper.Reset();
	}

	public override void DoActiveUpdate()
	{
		buttonHelper.ActiveUpdate();

		if (panelOpen && !dragging && Utilities.ConsumeIfClicked(panel))
		{
			int firstButton = GetButton();
			TurnOffAllButtons();
			// A click that lands on the border still clears the colors but starts no trace.
			if (firstButton != -1)
			{
				dragging = true;
				pathCurrentlyGood = true;
				userPattern.Clear();
				AddButton(firstButton);
			}
		}
		else if (panelOpen && dragging && IM.dragging)
		{
			IM.InputConsumed = true;
			int button = GetButton();
			if (button == -1)
			{
				dragging = false;
				// Dragging off the panel ends the trace and paints every visited cell red.
				PathWentBad();
			}
			else
			{
				// A move back to an earlier cell is still appended; 0, 1, 0 puts 0 at position 2
				// where 2 is expected, so the path goes bad.
				if (button != userPattern[userPattern.Count - 1])
					// Don't add buttons while swiping within one (it looks weird) 
					AddButton(button);
			}
		}
		else if (panelOpen && dragging && IM.upThisFrame)
		{
			IM.InputConsumed = true;
			dragging = false;
			// Releasing clears all colors, so a partly correct trace must be started again from
			// the first cell.
			TurnOffAllButtons();
		}
	}

	void ButtonStateChanged(ButtonHelper handler, ButtonHelper.State newState)
	{
		if (newState == ButtonHelper.State.Pressing)
		{
			panelOpen = true;
			openAnimation.Start();
		}
	}

	public override void DoUpdate()
	{
		openAnimation.Update();
		closeAnimation.Update();
		intercomAnimation.Update();
		buttonHelper.Update();
		closeUpAnimation.Update();
		UpdatePanelVersion();
	}


	void CreateOpenAnimation()
	{
		// All these children will play at the same time
		openAnimation = new Animate();

		// Emit sound that the rail is starting to slide out
		Animate ejectRail_Start = new Animate(rail, 3.0f);
		ejectRail_Start.PlaySfxAtStart("Mechanical Hum3", 0.5f, 0.5f, 0.0f, 0.25f);
		openAnimation.AddChild(ejectRail_Start);

		// So the rail seems to pop out of the puzzle
		Animate ejectRail = new Animate(rail, 2.0f);
		ejectRail.SetPositionOffset(railEjectPosition);
		openAnimation.AddChild(ejectRail);

		// So the panel seems to rotate as it slides out
		Animate extendPanel = new Animate(panel, 3.0f);
		extendPanel.SetRotationOffset(panelRotation);
		openAnimation.AddChild(extendPanel);

		// So the rail seems to slide into the panel at the end of the animation
		Animate spliceIntoPanel = new Animate(rail, 1.0f);
		spliceIntoPanel.SetPositionOffset(-railEjectPosition / 2.0f);
		spliceIntoPanel.AnimationDone = OpenAnimationDone;

		ejectRail.AddChild(spliceIntoPanel);
	}

	void OpenAnimationDone(Animate _openAnimation)
	{
		// Make it easier to drag on the panel now that it ejected
		panelPlane = new Plane(-panel.transform.forward, panel.transform.position);
	}

	void CreateCloseAnimation()
	{
		closeAnimation = new Animate();

		Animate ejectRail_Start = new Animate(rail, 3.0f);
		ejectRail_Start.PlaySfxAtStart("Mechanical Hum3", 0.5f, 0.5f, 0.0f, 0.25f);
		closeAnimation.AddChild(ejectRail_Start);

		Animate pullRail = new Animate(rail, 1.0f);
		pullRail.SetPosition(railEjectPosition);
		closeAnimation.AddChild(pullRail);

		Animate retractPanel = new Animate(panel, 3.0f);
		retractPanel.SetRotationOffset(panelRotation);
		closeAnimation.AddChild(retractPanel);

		Animate returnRail = new Animate(rail, 2.0f);
		returnRail.SetPosition(Vector3.zero);
		
		returnRail.AnimationDone = CloseAnimationDone;

		// Chained under pullRail; its end starts the intercom animation, so the intercom swings
		// only after the panel is put away.
		pullRail.AddChild(returnRail);
	}

	void CloseAnimationDone(Animate _closeAnimation)
	{
		intercomAnimation.Start();
	}

	public override bool Done()
	{
		// Waits for both the close and the intercom animations, not just the solved flag.
		return base.Done() && closeAnimation.Done && intercomAnimation.Done;
	}

	int GetButton()
	{
		Vector3 rayHit;
		if (Utilities.InputPlaneIntersectionPoint(IM.position, panelPlane, out rayHit))
		{
			rayHit = panel.transform.InverseTransformPoint(rayHit);
			if (Mathf.Abs(rayHit.x) > panelBounds.extents.x || Mathf.Abs(rayHit.y) > panelBounds.extents.y)
			{
				// Out o' bounds
				return -1;
			}
			
			// The column and row of the grid cell that was hit
			int xPos = (int)((rayHit.x + panelBounds.extents.x) / (panelBounds.size.x / 4));
			int yPos = (int)((rayHit.y + panelBounds.extents.y) / (panelBounds.size.y / 4));
			xPos = Mathf.Clamp(xPos, 0, 3);
			yPos = Mathf.Clamp(yPos, 0, 3);

			// For instance...
			// (0, 0) = 0
			// (1, 0) = 1
			// (1, 1) = 5
			int buttonIndex = yPos * 4 + xPos;
			
			return buttonIndex;
		}
		return -1;
	}

	void PrintUserPattern()
	{
		string debug = string.Empty;
		for (int i = 0; i < userPattern.Count; i++)
			debug += userPattern[i] + ", ";
		Debug.Log(debug);
	}

	void AddButton(int button)
	{
		userPattern.Add(button);
		if (pathCurrentlyGood)
		{
			int index = userPattern.Count - 1;
			// The length is checked first, so the solvedPattern index stays in range for traces
			// longer than the solution.
			bool good = userPattern.Count <= solvedPattern.Length;
			if (good)
				good = userPattern[index] == solvedPattern[index];
			
			if (good)
			{
				TurnButtonGreen(button);
				if (userPattern.Count == solvedPattern.Length)
				{
					solved = true;
					// Clearing panelOpen stops further drag input while the panel retracts.
					panelOpen = false;
					closeAnimation.Start();
				}
			}
			else
			{
				pathCurrentlyGood = false;
				PathWentBad();
			}
		}
		else
		{
			// Path already went bad, no more paths for us!
			TurnButtonRed(button);
		}
	}

	void CreateIntercomAnimation()
	{
		intercomAnimation = new Animate(intercom, 2.0f);
		intercomAnimation.SetRotationOffset(Vector3.up * 120.0f);
		intercomAnimation.PlaySfxAtStart("Mechanical Hum2", 0.5f, 0.25f, 0.0f, 0.25f).stopAtEndOfAnimation = true;
	}

	void SetIntercomOpen()
	{
		// Applies at once the same 120 degree turn that intercomAnimation plays.
		intercom.transform.Rotate(Vector3.up * 120.0f);
	}

	void TurnOffAllButtons()
	{
		for (int i = 0; i < numButtons; i++)
			panel.renderer.materials[puzzleToModelMapping[i]].color = startingColor;
	}

	void TurnButtonGreen(int buttonIndex)
	{
		panel.renderer.materials[puzzleToModelMapping[buttonIndex]].color = Color.green;
	}

	void TurnButtonRed(int buttonIndex)
	{
		panel.renderer.materials[puzzleToModelMapping[buttonIndex]].color = Color.red;
	}

	void PathWentBad()
	{
		for (int i = 0; i < userPattern.Count; i++)
			TurnButtonRed(userPattern[i]);
	}

	void UpdatePanelVersion()
	{
		// The dynamic panel shows when allowed and one of these holds: the panel is open or solved
		// and not closed up, the close-up animation is still running, or the camera is at, leaving
		// or inside this puzzle's view.
		if (allowDynamicPanel && ((panelOpen || solved) && !closedUp || !closeUpAnimation.Done || CameraViewManager.instance.currentCameraView == defaultCameraView.parent || CameraViewManager.instance.cameraViewBeingLeft == defaultCameraView.parent || CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(defaultCameraView)))
			ShowDynamicPanel(true);
		else
			ShowDynamicPanel(false);
	}

	void ShowDynamicPanel(bool showDynamicPanel)
	{
		if (showDynamicPanel && !showingDynamicPanel)
		{
			showingDynamicPanel = true;
			staticPanel.SetActive(false);
			dynamicPanel.SetActive(true);
		}
		else if (!showDynamicPanel && showingDynamicPanel)
		{
			// allowDynamicPanel is recomputed only on hiding, so after CloseUpPuzzle the dynamic
			// panel stays up while closeUpAnimation runs and is disallowed once the static panel
			// takes over.
			allowDynamicPanel = !closedUp;
			showingDynamicPanel = false;
			dynamicPanel.SetActive(false);
			staticPanel.SetActive(true);
		}
	}

	public void CloseUpPuzzle()
	{
		closedUp = true;
		closeUpAnimation.Start();
	}

	public void DebugSetClosedUp()
	{
		// Saves at once without playing closeUpAnimation, so the intercom keeps its current
		// rotation until the next load.
		closedUp = true;
		SavePuzzle();
	}

	void CreateCloseUpAnimation()
	{
		closeUpAnimation = new Animate(intercom, 1.0f);
		// Turns the intercom back to zero rotation, reversing the 120 degree open turn.
		closeUpAnimation.SetRotation(Vector3.zero);
		closeUpAnimation.PlaySfxAtStart("Mechanical Hum2", 0.5f, 0.25f, 0.0f, 0.25f).stopAtEndOfAnimation = true;
	}
}
