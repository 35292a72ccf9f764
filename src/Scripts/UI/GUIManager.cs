/*
 * Holds the menu screens, forwards Update and OnGUI to the current one, and switches screens
 * through a fade-out followed by a fade-in. SetScreen only records the target and starts fadeOut,
 * and the swap happens in FadeOutDone once the fade ends. Start must therefore run before any
 * SetScreen call.
 */
using UnityEngine;

public class GUIManager : MonoBehaviour
{
    private static GUIScreen[] screens = null;

    static int screen;
    static int desiredScreen;

    public static Fade fadeIn;
    public static Fade fadeOut;

    private DebugButtons debugButtons;

    public GUIScreen mainMenu;
    public GUIScreen settings;
    public GUIScreen chapters;
    public GUIScreen credits;

    public void Start()
    {
        // GUIScreens values cast to int index this array, so both must list the screens in the
        // same order.
        screens = new GUIScreen[]{mainMenu, credits, chapters, settings};
        screens[screen].Enter();
        if (Constants.showDebugButtons)
        {
            debugButtons = new DebugButtons();
        }
        fadeOut = new Fade(Color.black, Constants.FadeDuration, Constants.FadeWait, FadeType.FadeOut);
        fadeOut.FadeDone = new Fade.FadeDoneDelegate(FadeOutDone);

        fadeIn = new Fade(Color.black, Constants.FadeDuration, Constants.FadeWait, FadeType.FadeIn);
        fadeIn.Start();
        AudioManager.instance.PlaySoundtrack(true, 0.5f, 0);
    }

    public static void SetScreen(GUIScreens _desiredScreen)
    {
        desiredScreen = (int)_desiredScreen;

        // When fadeOut ends, it calls this manager's FadeOutDone first and the old screen's
        // handler second, after the swap.
        fadeOut.FadeDone += new Fade.FadeDoneDelegate(screens[screen].FadeOutDone);
        fadeOut.FadeUpdate = new Fade.FadeUpdateDelegate(screens[screen].FadeOutUpdate);
        fadeOut.Start();
    }

    public void Update()
    {
        IM.Update();
        screens[screen].DoUpdate();
    }

    public void OnGUI()
    {
        screens[screen].DoOnGUI();
        fadeIn.OnGUI();
        fadeOut.OnGUI();

        if (Constants.showDebugButtons)
            debugButtons.OnGUI();
    }

    public void OnApplicationQuit()
    {
        if (Constants.showDebugButtons)
            debugButtons.Destroy();
    }

    private void FadeOutDone(Fade fade)
    {
        // Reassigning drops the screen handler added in SetScreen, so handlers do not pile up
        // across switches.
        fadeOut.FadeDone = new Fade.FadeDoneDelegate(FadeOutDone);

        screens[screen].Exit();
        screens[desiredScreen].Enter();

        screen = desiredScreen;

        fadeIn.Start();
        // fadeOut never stops by itself, so it keeps the screen covered until this call.
        fadeOut.Stop();
    }
}
