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

    /// <summary>
    /// Puzzles are added after base.Start, in the order listed above, and the chapter loads only
    /// after the last one.
    /// </summary>
    public override void Start() 
    {
        base.Start();
 
        // First room
        AddPuzzle(livingRoomPuzzle = GetComponent<LivingRoomPuzzle>());

        // Second room
        AddPuzzle(kitchenPuzzle = GetComponent<KitchenPuzzle>());

        // Third room
        AddPuzzle(laboratoryPuzzle = GetComponent<LaboratoryPuzzle>());

        // Fourth room
        AddPuzzle(libraryPuzzle = GetComponent<LibraryPuzzle>());

        // Ascend stairs
        AddPuzzle(ascendStairsPuzzle = GetComponent<AscendStairsPuzzle>());

        // Look through telescope
        AddPuzzle(lookThroughTelescopePuzzle = GetComponent<LookThroughTelescopePuzzle>());

        // Chapter-end puzzle
        AddPuzzle(goToElevatorPuzzle = GetComponent<GoToElevatorPuzzle>());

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
        // GetType names the concrete class, so the log reads "Resetting Chapter_4".
        Debug.Log("Resetting " + GetType());

        base.ResetChapter();
    }

    /// <summary>
    /// Nothing chapter-specific runs between base.Update and base.PostUpdate, so this chapter has
    /// no pause check of its own.
    /// </summary>
    public override void Update()
    {
        base.Update();
        base.PostUpdate();
    }

    // Save chapter
    protected override void SaveChapter() 
    {
        base.SaveChapter();
    }
}
