using UnityEngine;

public class Chapter_3 : Chapter 
{
    public GameObject drone;
    DroneBehavior droneBehavior;

    // First room
    ControlDeskPuzzle controlDeskPuzzle;

    // Second room
    ControlRoomDoorPuzzle controlRoomDoorPuzzle;

    // Chapter-end puzzle
    DoorEntryPuzzle doorEntryPuzzle;

    public override void Start() 
    {
        // Fetched before base.Start and LoadChapter, because the LoadChapter override below calls
        // StartFans on it.
        droneBehavior = drone.GetComponent<DroneBehavior>();
        base.Start();

        // First room
        AddPuzzle(controlDeskPuzzle = GetComponent<ControlDeskPuzzle>());

        // Second room
        AddPuzzle(controlRoomDoorPuzzle = GetComponent<ControlRoomDoorPuzzle>());

        // Chapter-end puzzle
        AddPuzzle(doorEntryPuzzle = GetComponent<DoorEntryPuzzle>());

        // Runs only after all three puzzles have been added.
        LoadChapter();
    }

    // Load the chapter
    // If first time, do basic
    // Otherwise, load number of times triggered and set drone position
    protected override void LoadChapter() 
    {
        // Load stuff
        base.LoadChapter();

        droneBehavior.StartFans();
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

    public override void Update() 
    {
        base.Update();

        // Update
        if (!paused) 
        {
            // Only the drone stops while paused. DoUpdate ignores a second call in the same frame.
            droneBehavior.DoUpdate();
        }

        // Do post-update stuff (i.e. check for status)
        // NB: Check status even if the game is paused
        base.PostUpdate();
    }
}
