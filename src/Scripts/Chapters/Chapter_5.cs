using UnityEngine;

public class Chapter_5 : Chapter 
{
    public PirateShip pirateShip;

    // First room
    SubmarineRisingPuzzle submarineRisingPuzzle;

    // Second room
    EndOfDockPuzzle endOfDockPuzzle;

    // Third room
    TopOfSubPuzzle topOfSubPuzzle;

    // Fourth room
    BottomOfLadderPuzzle bottomOfLadderPuzzle;

    // Fifth room
    ViewingChamberPuzzle viewingChamberPuzzle;

    public override void Start () 
    {
        // Runs before base.Start and before loading. pirateShip must be assigned in the scene, or
        // this throws.
        pirateShip.StartSearchPattern();
        base.Start();

        // First hallway
        AddPuzzle(submarineRisingPuzzle = GetComponent<SubmarineRisingPuzzle>());

        // Second hallway
        AddPuzzle(endOfDockPuzzle = GetComponent<EndOfDockPuzzle>());

        // Third hallway
        AddPuzzle(topOfSubPuzzle = GetComponent<TopOfSubPuzzle>());

        // Fourth hallway
        AddPuzzle(bottomOfLadderPuzzle = GetComponent<BottomOfLadderPuzzle>());

        // Fifth hallway
        AddPuzzle(viewingChamberPuzzle = GetComponent<ViewingChamberPuzzle>());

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

    /// <summary>
    /// There is no per-chapter work between Update and PostUpdate, so there is no pause check here.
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
