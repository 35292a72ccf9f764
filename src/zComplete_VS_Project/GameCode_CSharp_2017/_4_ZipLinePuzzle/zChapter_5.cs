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
        pirateShip.StartSearchPattern();
        base.Start();

        // First hallway
        AddPuzzle(GetComponent<SubmarineRisingPuzzle>());

        // Second hallway
        AddPuzzle(GetComponent<EndOfDockPuzzle>());

        // Third hallway
        AddPuzzle(GetComponent<TopOfSubPuzzle>());

        // Fourth hallway
        AddPuzzle(GetComponent<BottomOfLadderPuzzle>());

        // Fifth hallway
        AddPuzzle(GetComponent<ViewingChamberPuzzle>());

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
