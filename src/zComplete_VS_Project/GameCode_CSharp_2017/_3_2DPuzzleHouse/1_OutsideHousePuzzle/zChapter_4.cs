using UnityEngine;

public class Chapter_4 : Chapter 
{
    // First room
    LivingRoomPuzzle livingRoomPuzzle;

    // Second room
    KitchenPuzzle kitchenPuzzle;

    // Third room
    LaboratoryPuzzle laboratoryPuzzle;

    // Fourth room
    LibraryPuzzle libraryPuzzle;

    // Ascend stairs
    AscendStairsPuzzle ascendStairsPuzzle;

    // Look through telescope
    LookThroughTelescopePuzzle lookThroughTelescopePuzzle;

    // Chapter-end puzzle
    GoToElevatorPuzzle goToElevatorPuzzle;

    public override void Start() 
    {
        base.Start();
 
        // First room
        AddPuzzle(GetComponent<LivingRoomPuzzle>());

        // Second room
        AddPuzzle(GetComponent<KitchenPuzzle>());

        // Third room
        AddPuzzle(GetComponent<LaboratoryPuzzle>());

        // Fourth room
        AddPuzzle(GetComponent<LibraryPuzzle>());

        // Ascend stairs
        AddPuzzle(GetComponent<AscendStairsPuzzle>());

        // Look through telescope
        AddPuzzle(GetComponent<LookThroughTelescopePuzzle>());

        // Chapter-end puzzle
        AddPuzzle(GetComponent<GoToElevatorPuzzle>());

        LoadChapter();
    }

    // Load the chapter
    // If first time, do basic
    // Otherwise, load number of times triggered and set drone position
    protected override void LoadChapter() 
    {
        // Load stuff
        base.LoadChapter();
    }


    // Reset chapter
    protected override void ResetChapter() 
    {
        Debug.Log("Resetting " + GetType());

        base.ResetChapter();
    }

    // Save chapter
    protected override void SaveChapter() 
    {
        base.SaveChapter();
    }
}
