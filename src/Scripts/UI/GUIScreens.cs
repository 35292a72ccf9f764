/*
 * Base class for menu screens: every hook is an empty virtual method, so a subclass overrides only
 * the enter, exit, update, GUI drawing or fade callbacks it needs.
 */
using UnityEngine;

public class GUIScreen : MonoBehaviour {

    public virtual void Enter()
    {
    }

    public virtual void Exit()
    {
    }

    public virtual void DoUpdate()
    {
    }

    public virtual void DoOnGUI()
    {
    }

    public virtual void FadeInStart(Fade fade)
    {
    }
    public virtual void FadeInUpdate(Fade fade)
    {

    }
    public virtual void FadeInDone(Fade fade)
    {

    }

    public virtual void FadeOutDone(Fade fade)
    {
    }

    public virtual void FadeOutUpdate(Fade fade)
    {

    }
}

// Indexes GUIManager's screens
public enum GUIScreens
{
    MainMenu = 0,
    Credits = 1,
    Chapters = 2,
    Settings = 3
}
