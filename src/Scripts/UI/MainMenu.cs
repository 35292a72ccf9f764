/*
 * Shows the title screen: a background scaled to fit the screen, with image buttons placed on it.
 * Taps become screen changes or level loads. Start maps each button's rectangle from
 * background-image space to screen space and picks the buttons to show based on whether a saved
 * level exists. Choosing a game records a scene and requests a fade back to this same screen.
 * During that fade, FadeOutUpdate lowers the soundtrack, and FadeOutDone then loads the scene.
 */
using UnityEngine;

public class MainMenu : GUIScreen {

    Texture background;
    float scale;
    Vector2 buttonOffset;
    Scenes sceneToLoad = Scenes.None;

    public enum MenuSelection
    {
        Back,
        Credits,
        NewGame,
        RestartGame,
        ResumeGame,
        Settings
    }
    Rect screen;
    Texture[] buttons = new Texture[6];
    /// <summary>
    /// Positions are in background-image pixels and are indexed by MenuSelection value. NewGame and
    /// ResumeGame share one spot because only one of them is ever listed. Start fills in the sizes
    /// from the textures.
    /// </summary>
    Rect[] buttonRects = { new Rect(200, 825, 0, 0), new Rect(200, 1150, 0, 0), new Rect(200, 847, 0, 0), new Rect(200, 1306, 0, 0), new Rect(200, 847, 0, 0), new Rect(200, 997, 0, 0) };
    System.Collections.Generic.List<MenuSelection> displayedButtons = new System.Collections.Generic.List<MenuSelection>();

    public void Start()
    {
        screen = new Rect(0,0, Screen.width, Screen.height);
        background = Resources.Load<Texture>("UI/Templates/Title_NoMenu");
        scale = Utilities.GetAspectRatio(background.width, background.height, Screen.width, Screen.height);
        // Centers the scaled background. A 1536x2048 image at scale 0.5 on a 1080x1920 screen
        // gives an offset of (540-384, 960-512) = (156, 448).
        buttonOffset = new Vector2(Screen.width / 2 - (background.width * scale / 2f), Screen.height / 2 - (background.height * scale / 2f));

        for (int i = 0; i < 6; i++)
        {
            // The file name comes from the enum member's name, such as MenuItem_NewGame, so
            // renaming a member needs a matching asset.
            Texture loadedButton = Resources.Load<Texture>("UI/Menu Buttons/MenuItem_" + (MenuSelection)i);
            buttons[i] = loadedButton;
            buttonRects[i].size = new Vector2(loadedButton.width, loadedButton.height);
            // With the numbers above, NewGame's (200, 847) becomes (100, 423.5) + (156, 448) =
            // (256, 871.5).
            buttonRects[i].position *= scale;
            buttonRects[i].position += buttonOffset;
            buttonRects[i].size *= scale;
        }

        if (SavedGame.HasKey("LastLoadedLevel"))
        {
            displayedButtons.Add(MenuSelection.ResumeGame);
            displayedButtons.Add(MenuSelection.Settings);
            displayedButtons.Add(MenuSelection.Credits);
            displayedButtons.Add(MenuSelection.RestartGame);
        }
        else
        {
            displayedButtons.Add(MenuSelection.NewGame);
            displayedButtons.Add(MenuSelection.Settings);
            displayedButtons.Add(MenuSelection.Credits);
        }
    }
    public override void DoUpdate()
    {
        AudioManager.instance.DoUpdate();
        if(IM.InputConsumed == false && IM.downThisFrame)
        {
            for(int i = 0; i< displayedButtons.Count; i++)//Account for pressed buttons not being shown 
            if (buttonRects[(int)displayedButtons[i]].Contains(IM.guiPosition) )
                {
                    // Only listed buttons are tested, and the break stops at the first hit.
                    if (displayedButtons[i] == MenuSelection.NewGame ||
                        displayedButtons[i] == MenuSelection.RestartGame)
                    {
                        sceneToLoad = Scenes.Chapter1;
                        SavedGame.Set("ResetChapter", true);
                        GUIManager.SetScreen(GUIScreens.MainMenu);
                    }
                    else if (displayedButtons[i] == MenuSelection.ResumeGame)
                    {
                        // The saved value is cast straight to Scenes, with 0 passed as the
                        // fallback.
                        sceneToLoad = (Scenes)SavedGame.Get("LastLoadedLevel", 0);
                        GUIManager.SetScreen(GUIScreens.MainMenu);
                    }
                    else if (displayedButtons[i] == MenuSelection.Settings)
                        GUIManager.SetScreen(GUIScreens.Settings);
                    else if(displayedButtons[i] == MenuSelection.Credits)
                        GUIManager.SetScreen(GUIScreens.Credits);
                    break;
                }
        }
    }

    public override void DoOnGUI()
    {
        GUI.DrawTexture(screen, background, ScaleMode.ScaleToFit);
        for(int i =0;i < displayedButtons.Count; i++)
        {
            GUI.DrawTexture(buttonRects[(int)displayedButtons[i]], buttons[(int)displayedButtons[i]], ScaleMode.ScaleToFit);   
        }
    }

    public override void FadeOutDone(Fade fade)
    {
        if (sceneToLoad != Scenes.None)
        {
            Application.LoadLevel(Constants.SceneNames[(int)sceneToLoad]);
            sceneToLoad = Scenes.None;
        }
    }

    public override void FadeOutUpdate(Fade fade)
    {
        // Fade out the audio manager.
        if (sceneToLoad != Scenes.None)
        {
            // Scales the stored soundtrack volume by the part of the fade that remains, so at
            // fadeFractionDone 0.25 it plays at 75%.
            AudioManager.instance.SetTempVolume(AudioManager.instance.soundtrackVolume * (1 - fade.fadeFractionDone));
        }

    }
}
