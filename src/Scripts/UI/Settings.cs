/*
 * Settings screen that passes both per-frame update and GUI drawing to the shared AudioManager,
 * then adds a Back button.
 */
using UnityEngine;

public class Settings : GUIScreen {

    public override void DoOnGUI()
    {

        AudioManager.instance.DoOnGUI();
        if (GUI.Button(new Rect(Screen.width - 100, Screen.height - 100, 75, 75), "Back"))
        {
            GUIManager.SetScreen(GUIScreens.MainMenu);
        }
    }

    public override void DoUpdate()
    {
        AudioManager.instance.DoUpdate();
    }
}
