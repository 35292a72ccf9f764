/*
 * A six-button toggle puzzle: when a button change has its handler's
 * stateChangeInternallyTriggered flag set, each listed neighbor of that button is toggled between
 * pressed and ejected, and the puzzle is solved once all six are pressed. Each ButtonHelper
 * carries a helperId that indexes both the buttons array and the neighbor table, and reports every
 * state change to ButtonStateChange. Solving flips the key door at once and starts an animation
 * that turns three indicator cubes and the pyramid door; LoadPuzzle reapplies those same end
 * rotations directly when the puzzle is already solved. A separate reset button ejects all six.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonPyramidPuzzle : Puzzle {
    #region variables

    //constants
    private const int numButtons = 6;
    private const int numLevCubes = 3;

    //inspector objects
    private GameObject[] buttons;
    private ButtonHelper[] buttonHandlers;

    /// <summary>
    /// Maps each button index to the indices toggled along with it, e.g. button 1 toggles 0, 2, 3
    /// and 4; indices 0 to 2 sit on the pyramid door and 3 to 5 on the rotoscope puzzle.
    /// </summary>
    private Dictionary<int, int[]> neighbors;
    private ButtonHelper resetButtonHandler;

    private GameObject[] levCubes;
    private Animate endingAnimation;
    private GameObject pyramidDoor;
    private Vector3 pyramidDoorRotation;
    private GameObject levitatingCubesKeyDoor;

    #endregion

    #region events
	
	/// <summary>
	/// The arrays are sized here so that DoStart's ref loads have slots to fill.
	/// </summary>
	public ButtonPyramidPuzzle() {
        buttons = new GameObject[numButtons];
        buttonHandlers = new ButtonHelper[numButtons];

        neighbors = new Dictionary<int, int[]>();
        neighbors.Add(0, new int[] { 1, 2 });
        neighbors.Add(1, new int[] { 0, 2, 3, 4 });
        neighbors.Add(2, new int[] { 0, 1, 4, 5 });
        neighbors.Add(3, new int[] { 1, 4 });
        neighbors.Add(4, new int[] { 1, 2, 3, 5 });
        neighbors.Add(5, new int[] { 2, 4 });

        levCubes = new GameObject[numLevCubes];
        pyramidDoorRotation = Vector3.up * 160;
    }

    public override void DoStart() {
        // The bound 3 is half of numButtons: slot i gets Button_00i from the door and slot i + 3
        // gets Button_00(i + 3) from the rotoscope puzzle.
        for (int i = 0; i < 3; ++i) {
            Utilities.LoadGameObject(ref buttons[i], "Pyramid_Puzzle_Door/Button_00" + i);
            Utilities.LoadGameObject(ref buttons[i + 3], "RotoscopePuzzle1/Button_00" + (i + 3));
        }

        for (int i = 0; i < numButtons; ++i) {
            Utilities.AddBoxCollider(buttons[i]);
            // Each of the two groups of three gets its own pair of position values.
            if (i < 3) {
                buttonHandlers[i] = new ButtonHelper(this, buttons[i], Vector3.forward, -0.001575314f, -0.0246f, ButtonStateChange);
            } else {
                buttonHandlers[i] = new ButtonHelper(this, buttons[i], Vector3.forward, 0.565846f, 0.5445f, ButtonStateChange);
            }
            // ButtonStateChange reads helperId to find this button's color and neighbors, and
            // allowEjecting lets FlipButtonColor and the reset pop a pressed button back out.
            buttonHandlers[i].helperId = i;
            buttonHandlers[i].allowEjecting = true;
        }

        resetButtonHandler = new ButtonHelper(this, "ResetButton", Vector3.forward, 0.5658458f, 0.5458458f, ResetButtonStateChange);

        Utilities.LoadGameObject(ref levCubes[0], "LevPuzzleIndicator");
        Utilities.LoadGameObject(ref levCubes[1], "LevPuzzleIndicator_001");
        Utilities.LoadGameObject(ref levCubes[2], "LevPuzzleIndicator_002");
        Utilities.LoadGameObject(ref pyramidDoor, "Pyramid_Puzzle_Door");
        Utilities.LoadGameObject(ref levitatingCubesKeyDoor, "LevCubes_KeyDoor");

        CreateEndingAnimation();
    }

    public override void LoadPuzzle() {
        // Unlocks the journal page on load if the first earlier puzzle is done;
        // EarlierPuzzleSolved does the same when it is solved during play.
        if (earlierPuzzles[0].Done())
        {
            Journal.SetPageAllowed(Journal.JournalPage.ButtonPyramid);
        }
        for (int i = 0; i < numButtons; ++i) {
            buttonHandlers[i].Load();
            // Colors are rebuilt from each button's loaded pressed state.
            if (buttonHandlers[i].Pressed) {
                SetGreen(i);
            } else {
                SetRed(i);
            }
        }
        resetButtonHandler.Load();

        // SetSolvedState jumps straight to the end pose instead of replaying endingAnimation.
        if (solved) {
            SetSolvedState();
        }
    }

    public override void SavePuzzle() {
        for (int i = 0; i < numButtons; ++i) {
            buttonHandlers[i].Save();
        }
        resetButtonHandler.Save();
    }

    public override void ResetPuzzle() {
        for (int i = 0; i < numButtons; ++i) {
            buttonHandlers[i].Reset();
        }
        resetButtonHandler.Reset();
    }

    public override void DoActiveUpdate() {
        resetButtonHandler.ActiveUpdate();
        for (int i = 0; i < numButtons; ++i) {
            buttonHandlers[i].ActiveUpdate();
        }
    }

    public override void DoUpdate() {
        resetButtonHandler.Update();
        for (int i = 0; i < numButtons; ++i) {
            buttonHandlers[i].Update();
        }
        endingAnimation.Update();
    }

    /// <summary>
    /// Example: with 0, 1 and 2 pressed, pressing 3 turns it green and flips 1 and 4, so 1 ejects
    /// and 4 presses.
    /// </summary>
    void ButtonStateChange(ButtonHelper buttonHandler, ButtonHelper.State buttonState) {
        bool flipNeighborButtons = false;
        bool checkSolved = false;
        if (buttonState == ButtonHelper.State.Pressing) {
            SetGreen(buttonHandler.helperId);
            if (buttonHandler.stateChangeInternallyTriggered) {
                flipNeighborButtons = true;
                checkSolved = true;
            }
        } else if (buttonState == ButtonHelper.State.Ejecting) {
            SetRed(buttonHandler.helperId);
            if (buttonHandler.stateChangeInternallyTriggered) {
                flipNeighborButtons = true;
            }
        }
        if (flipNeighborButtons) {
            for (int i = 0; i < neighbors[buttonHandler.helperId].Length; ++i) {
                FlipButtonColor(neighbors[buttonHandler.helperId][i]);
            }
        }
        // Only a press can finish the puzzle, so an ejection never runs the check.
        if (checkSolved) {
            CheckSolved();
        }
    }

    void SetRed(int buttonIndex) {
        buttons[buttonIndex].renderer.material.color = Color.red;
    }

    void SetGreen(int buttonIndex) {
        buttons[buttonIndex].renderer.material.color = Color.green;
    }

    /// <summary>
    /// Toggles through the handler, so the handler's own Pressing or Ejecting callback recolors the
    /// button.
    /// </summary>
    void FlipButtonColor(int buttonIndex) {
        if (buttonHandlers[buttonIndex].Pressed) {
            buttonHandlers[buttonIndex].EjectButton();
        } else {
            buttonHandlers[buttonIndex].PressButton();
        }
    }

    void CheckSolved() {
        bool allButtonsPressed = true;
        for (int i = 0; i < numButtons; ++i) {
            if (!buttonHandlers[i].Pressed) {
                allButtonsPressed = false;
                break;
            }
        }

        if (allButtonsPressed) {
            solved = true;
 
            // The key door turns instantly here, not as part of endingAnimation.
            levitatingCubesKeyDoor.transform.Rotate(Vector3.right * 180);

            endingAnimation.Start();
        }
    }

    /// <summary>
    /// Pressing ejects all six buttons; reaching Pressed ejects the reset button itself so it
    /// springs back out.
    /// </summary>
    void ResetButtonStateChange(ButtonHelper buttonHandler, ButtonHelper.State buttonState) {
        if (buttonState == ButtonHelper.State.Pressing) {
            for (int i = 0; i < numButtons; ++i) {
                buttonHandlers[i].EjectButton();
            }
        } else if (buttonState == ButtonHelper.State.Pressed) {
            buttonHandler.EjectButton();
        }
    }

    void CreateEndingAnimation() {
        endingAnimation = new Animate();

        for (int i = 0; i < numLevCubes; ++i) {
            Animate rotateLevCube = new Animate(levCubes[i], 1);
            // Cubes 0 and 1 turn about x and cube 2 about y; SetSolvedState repeats these offsets,
            // so the two must stay in step.
            if (i == 0 || i == 1) {
                rotateLevCube.SetRotationOffset(Vector3.right * 180);
            } else {
                rotateLevCube.SetRotationOffset(Vector3.up * 180);
            }
            endingAnimation.AddChild(rotateLevCube);
        }

        Animate rotatePyramidDoor = new Animate(pyramidDoor, 2, 1.5f);
        rotatePyramidDoor.SetRotationOffset(pyramidDoorRotation);
        rotatePyramidDoor.PlayFractionatedSfxAtStart("Electro Hum", 0.5f);
        endingAnimation.AddChild(rotatePyramidDoor);
    }

    /// <summary>
    /// Rotate is relative, so this assumes every object still has its unsolved orientation when
    /// called.
    /// </summary>
    void SetSolvedState() {
        for (int i = 0; i < numLevCubes; ++i) {
            if (i == 0 || i == 1) {
                levCubes[i].transform.Rotate(Vector3.right * 180);
            } else {
                levCubes[i].transform.Rotate(Vector3.up * 180);
            }
        }
        pyramidDoor.transform.Rotate(pyramidDoorRotation);

        levitatingCubesKeyDoor.transform.Rotate(Vector3.right * 180);
    }

    protected override void EarlierPuzzleSolved(Puzzle earlierPuzzle) {
        Journal.SetPageAllowed(Journal.JournalPage.ButtonPyramid);
    }
    #endregion
}
