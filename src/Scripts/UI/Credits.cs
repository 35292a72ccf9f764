/*
 * Screen that shows the credits object only while active, with a Back button returning to the main
 * menu.
 */
using UnityEngine;

public class Credits : GUIScreen
{
    public GameObject credits;

    public override void DoOnGUI()
    {
        // The button is 75 pixels square and sits 25 pixels in from the right and bottom edges.
        if (GUI.Button(new Rect(Screen.width - 100, Screen.height - 100, 75, 75), "Back"))
        {
            GUIManager.SetScreen(GUIScreens.MainMenu);
        }
    }

    public override void Enter()
    {
        credits.SetActive(true);
    }

    public override void Exit()
    {
        credits.SetActive(false);
    }
}
