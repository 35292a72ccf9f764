/*
 * Draws a debug overlay of immediate-mode GUI buttons for jumping straight to a chapter scene, or
 * to a named puzzle within it. The constructor restores the persisted open state, builds one
 * drawing delegate per chapter and sizes the chapter columns from the screen width. OnGUI reveals
 * a centred Open/Close button after a three-finger touch or a Left Control press, and while the
 * panel is open it lays out one column per chapter. Picking a puzzle stores its identifier under
 * "DebugPuzzle". Any pick stores reset and no-fade flags, closes the panel and loads that
 * chapter's scene.
 */
using UnityEngine;

public class DebugButtons
{
	/// <summary>
	/// Sizes are scaled by Utilities.AdjustForScreenRes; the Mathf.Max floors keep buttons at least
	/// 15 high and the Open button at least 50 wide.
	/// </summary>
	private float buttonHeight = Mathf.Max(15.0f, Utilities.AdjustForScreenRes(50.0f));
	private float buttonXGap = Utilities.AdjustForScreenRes(10.0f);
	private float buttonYGap = Utilities.AdjustForScreenRes(10.0f);
	private float openButtonWidth = Mathf.Max(50.0f, Utilities.AdjustForScreenRes(200.0f));
	private float maxButtonWidth = Utilities.AdjustForScreenRes(200.0f);
	private int fontSize = Utilities.FontSize(24, 12);
    private GUIStyle debugButtonStyle;

    private bool debugButtonsOpen;
	/// <summary>
	/// Each row pairs a button label (column 0) with the puzzle identifier saved under
	/// "DebugPuzzle" (column 1).
	/// </summary>
	private string[,] chapter2Puzzles = new string[,]
	{
		{ "Ruzzle Puzzle", "ruzzlePuzzle" },
		{ "Left Pillar Iris", "leftPillarLeftPanel" },
		{ "Right Pillar Gem Holder", "rightPillarLeftPanel" },
		{ "Back Panel Puzzle", "backPanelPuzzle" },
		{ "Rotoscope Puzzle", "rotoscopePuzzle" },
		{ "Button Pyramid", "buttonPyramidPuzzle" },
		{ "Levitating Cubes", "levitatingCubesPuzzle" },
		{ "Pneumatic Gem", "pneumaticPuzzle" },
		{ "Rock Ring Panel", "rockRingPanelPuzzle" },
		{ "Obelisk Combo", "obeliskCombinationPuzzle" },
		{ "Obelisk 4 Key", "obeliskFourKeyPuzzle" },
		{ "Ruzzle Hack", "obeliskRuzzleHackPuzzle" },
		{ "Obelisk 8 Btn", "obeliskEightButtonPuzzle" },
		{ "Rover Key", "obeliskRoverKeyPuzzle" },
		{ "Person Key", "obeliskPersonKeyPuzzle" },
		{ "RoverCam", "obeliskRoverCamPuzzle" },
		{ "Nuclear Keys", "obeliskNuclearPuzzle" },
		{ "Obelisk Slats", "topSlatsPuzzle" },
		{ "Obelisk Iris", "topIrisPuzzle" },
		{ "Gyroscope", "topGyroscopePuzzle" },
		{ "Obelisk Box", "obeliskBoxPuzzle" },
		{ "Gate Entry", "gateEntryPuzzle" },
	};

    /// <summary>
    /// Each handler draws one chapter's puzzle buttons below its Start button and sets
    /// buttonClicked when any of them was pressed.
    /// </summary>
    private delegate void DrawChapterSpecificButtonsDelegate(float x, float y, ref bool buttonClicked);
    /// <summary>
    /// Indexed by chapter index, so entry i must belong to the scene at Constants.SceneNames[i].
    /// </summary>
    private DrawChapterSpecificButtonsDelegate[] drawChapterSpecificButtons;
    private float chapterWidthAllocation, chapterButtonsWidth;
	private bool drawOpenButton;

    public DebugButtons()
    {
        // The open state is read from SavedGame so that a panel left open stays open across the
        // scene loads this class triggers.
        debugButtonsOpen = SavedGame.Get("DebugButtonsOpen", false);

        drawChapterSpecificButtons = new DrawChapterSpecificButtonsDelegate[5];
        drawChapterSpecificButtons[0] = new DrawChapterSpecificButtonsDelegate(DrawChapter1Buttons);
        drawChapterSpecificButtons[1] = new DrawChapterSpecificButtonsDelegate(DrawChapter2Buttons);
        drawChapterSpecificButtons[2] = new DrawChapterSpecificButtonsDelegate(DrawChapter3Buttons);
        drawChapterSpecificButtons[3] = new DrawChapterSpecificButtonsDelegate(DrawChapter4Buttons);
        drawChapterSpecificButtons[4] = new DrawChapterSpecificButtonsDelegate(DrawChapter5Buttons);

        float screenWidth = Screen.width;
        // Splits the screen, less an outer gap on each side, into three equal columns; for example
        // a 1920-wide screen with a 10 gap gives (1920 - 20) / 3 ≈ 633.3 per column. The button
        // width is then capped at maxButtonWidth.
        chapterWidthAllocation = (screenWidth - buttonXGap * 2) / 3f;
        chapterButtonsWidth = Mathf.Min(maxButtonWidth, chapterWidthAllocation - buttonXGap * 2);
    }
	
	public void OnGUI()
	{
		// The style copies GUI.skin.button, and GUI.skin is only usable inside OnGUI, so the style
		// is created lazily on the first call rather than in the constructor.
		if(debugButtonStyle == null)
		{
			debugButtonStyle = new GUIStyle(GUI.skin.button);
			debugButtonStyle.fontSize = fontSize;
		}

		if(!drawOpenButton)
		{
			// && binds tighter than ||, so a three-finger touch counts only when multi-touch is
			// enabled, while a Left Control press counts on its own. The reveal flag is not saved,
			// so the gesture is needed again after a restart.
			if(Input.multiTouchEnabled && Input.touchCount == 3 || Input.GetKeyDown(KeyCode.LeftControl))
			{
				drawOpenButton = true;
			}
		}

		if(drawOpenButton)
		{
			DrawOpenCloseButton();
		}

		if(debugButtonsOpen)
		{
			DrawDebugButtons();
		}
	}

	private void DrawOpenCloseButton()
	{
		// Screen.width is an int, so the halving is integer division; a width of 1921 centres on
		// 960.
		float x = Screen.width / 2 - openButtonWidth /2;
		float y = buttonYGap;
		if(GUI.Button(new Rect(x, y, openButtonWidth, buttonHeight), debugButtonsOpen ? "Close" : "Open", debugButtonStyle))
		{
			debugButtonsOpen = !debugButtonsOpen;
            SavedGame.Set("DebugButtonsOpen", debugButtonsOpen);
            // Closing also hides the Open button again, so reopening needs the reveal gesture once
            // more.
            if(!debugButtonsOpen)
            { 
                drawOpenButton = false;
            }
		}			                                                 
	}

    private void DrawDebugButtons()
    {
        float x, y;

        // Widens the buttons to 1.5 times the widest "Start <scene>" label. The width is then
        // clamped to one column, so a long label can't push a button into its neighbour's column.
        for(int i = 0; i < Constants.NumChapters; i++)
        {
            Vector2 extent = debugButtonStyle.CalcSize(new GUIContent("Start " + Constants.SceneNames[i]));
            chapterButtonsWidth = Mathf.Max(chapterButtonsWidth, extent.x * 1.5f);
        }

        chapterButtonsWidth = Mathf.Min(chapterButtonsWidth, chapterWidthAllocation);

        Color oldColor = GUI.color;
        for(int chapterIndex = 0; chapterIndex < Constants.NumChapters; chapterIndex++)
        {
            // Centres the button in column chapterIndex: the left gap plus the earlier columns
            // plus half a column, minus half the button width.
            x = buttonXGap + (chapterWidthAllocation * chapterIndex) + (chapterWidthAllocation / 2f) - (chapterButtonsWidth / 2f);
            // Puts the Start buttons one row below the Open/Close button.
            y = buttonYGap + buttonHeight + buttonYGap;

            if(Application.loadedLevelName == Constants.SceneNames[chapterIndex])
            {
                // The tint marks the chapter whose scene is currently loaded. It is reset straight
                // after that button, so the puzzle buttons keep the normal colour.
                GUI.color = Color.red;
            }

            if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Start " + Constants.SceneNames[chapterIndex], debugButtonStyle))
            {
                ButtonPressed(Constants.SceneNames[chapterIndex]);
            }
            GUI.color = oldColor;

            bool buttonClicked = false;
            // Handlers only record the chosen puzzle and raise the flag; the scene load is done
            // here, so every chapter follows the same path as its Start button.
            drawChapterSpecificButtons[chapterIndex](x, y, ref buttonClicked);
            if(buttonClicked)
            {
                ButtonPressed(Constants.SceneNames[chapterIndex]);
            }
        }
    }

    private void ButtonPressed(string sceneName)
    {
        // The flags are written before the scene change is requested, so they are already stored
        // when the new scene starts.
        SavedGame.Set("ResetChapter", true);
        SavedGame.Set("DisableFade", true);
        CloseDebugWindow();
        Application.LoadLevel(sceneName);
    }

	private void DrawChapter1Buttons(float x, float y, ref bool buttonClicked)
	{
		// Fan Assembly Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Fan Assembly", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "fanAssemblyPuzzle");
			buttonClicked = true;
        }
		
		// Fan Placement Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Fan Placement", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "fanPlacementPuzzle");
			buttonClicked = true;
        }
		
		// Eye Assembly Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Eye Assembly", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "eyeAssemblyPuzzle");
			buttonClicked = true;
        }
		
		// Eye Placement Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Eye Placement", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "eyePlacementPuzzle");
			buttonClicked = true;
        }
		
		// Fan Panel Access Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Fan Panel", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "fanPanelLeftAccessPuzzle");
			buttonClicked = true;
        }
		
		// Engine Access Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Engine Crank", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "engineAccessPuzzle");
			buttonClicked = true;
        }
		
		// Controller Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Controller", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "controllerPuzzle");
			buttonClicked = true;
        }
		
		// Journal Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Journal", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "journalPuzzle");
			buttonClicked = true;
        }
		
		// Ending Puzzle
		y += buttonYGap + buttonHeight;
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "End Bit", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "endingPuzzle");
			buttonClicked = true;
        }

		y += buttonYGap + buttonHeight;
    }
	
	private void DrawChapter2Buttons(float x, float y, ref bool buttonClicked)
	{
		float startY = y;
		// Buttons stack downward, and when the next one would pass the bottom of the screen the
		// list wraps to a new column. For example, with height 50, gap 10, start y 70 and a
		// 600-high screen, rows land at 130 through 550 (550 + 50 is not over 600). The ninth
		// would be at 610, so it moves back to 130 in the next column. x is never reset, so a long
		// list can wrap several times.
		for(int i = 0; i < chapter2Puzzles.GetLength(0); i++)
		{
            y += buttonYGap + buttonHeight;
            if (y + buttonHeight > Screen.height)
            {
                y = startY + buttonYGap + buttonHeight;
                x += buttonXGap + chapterWidthAllocation;
            }
			if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), chapter2Puzzles[i, 0], debugButtonStyle))
			{
				SavedGame.Set("DebugPuzzle", chapter2Puzzles[i, 1]);
				buttonClicked = true;
            }
		}
	}
	
	private void DrawChapter3Buttons(float x, float y, ref bool buttonClicked)
	{
		// Control Room Door Puzzle
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Door Panel", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "controlRoomDoorPuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;
	}
	
	private void DrawChapter4Buttons(float x, float y, ref bool buttonClicked)
	{
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Kitchen", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "kitchenPuzzle");
			buttonClicked = true;
        }

		y += buttonYGap + buttonHeight;
		
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Laboratory", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "laboratoryPuzzle");
			buttonClicked = true;
        }

		y += buttonYGap + buttonHeight;
		
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Library", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "libraryPuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;
		
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Stairs", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "ascendStairsPuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;
		
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Observatory", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "lookThroughTelescopePuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;
		
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Elevator", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "goToElevatorPuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;
	}
	
	private void DrawChapter5Buttons(float x, float y, ref bool buttonClicked)
	{
		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Dock", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "endOfDockPuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;

		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Atop Sub", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "topOfSubPuzzle");
			buttonClicked = true;
        }

		y += buttonYGap + buttonHeight;

		if(GUI.Button(new Rect(x, y, chapterButtonsWidth, buttonHeight), "Ladder", debugButtonStyle))
		{	
			SavedGame.Set("DebugPuzzle", "bottomOfLadderPuzzle");
			buttonClicked = true;
        }
		
		y += buttonYGap + buttonHeight;
	}

    /// <summary>
    /// Besides hiding the panel, this sets IM.AllowInput back to true and clears the saved open
    /// state, so the loaded scene starts with the panel closed.
    /// </summary>
    private void CloseDebugWindow()
    {
        IM.AllowInput = true;
        debugButtonsOpen = false;
        SavedGame.Set("DebugButtonsOpen", false);
    }

    /// <summary>
    /// Clears the persisted open state so the panel does not reappear the next time the class is
    /// constructed.
    /// </summary>
    public void Destroy()
    {
        SavedGame.Set("DebugButtonsOpen", false);
    }
}
