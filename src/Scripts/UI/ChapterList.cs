/*
 * Draws a scrollable list of chapter cards, each with a thumbnail, heading, Play button and
 * description, plus a Back button. Start sizes the scroll box and the content height once from the
 * screen size and the public layout fields, and DoOnGUI stacks the cards inside it. Play records
 * the card's scene and asks GUIManager to switch screens. GUIManager fades out and then calls
 * FadeOutDone here, which loads the recorded scene.
 */
using UnityEngine;

public class ChapterList : GUIScreen {

    Vector2 scrollPosition = Vector2.zero;
    //Dimensions of scrollbox (on actual phone screen)
    private Vector2 scrollDimensions;
    private Rect scrollViewPosition;
    private Rect viewWindow;

    private int chapterHeight;

    /// <summary>
    /// Play sets this and FadeOutDone reads it; Scenes.None means the fade-out only changes
    /// screens.
    /// </summary>
    Scenes sceneToLoad = Scenes.None;

    public int startY;

    public int margin;
    public int padding;
    public int boxSpacing;
    public int scrollBarWidth;


    public Texture[] textures;
    public string[] descriptions;

    public Vector2 textureDimensions;
    public GUIStyle chapterHeadingStyle;
    public GUIStyle chapterDescriptionStyle;

    private void Start()
    {
        scrollDimensions = new Vector2(Screen.width - margin * 2, Screen.height - startY - margin);
        scrollViewPosition = new Rect(margin, startY, scrollDimensions.x, scrollDimensions.y);

        chapterHeight = (int)textureDimensions.y + padding * 2;
        // The content fits n cards and n-1 gaps. With 3 descriptions, 116-pixel cards (a 100-pixel
        // texture plus 8 padding on each side) and a spacing of 10, the height is 3*116 + 2*10 =
        // 368.
        viewWindow = new Rect(0, 0, scrollDimensions.x - scrollBarWidth, descriptions.Length * chapterHeight + (descriptions.Length - 1) * boxSpacing);

    }
    public override void DoOnGUI ()
    {
        scrollPosition = GUI.BeginScrollView(scrollViewPosition, scrollPosition, viewWindow);//Outside window (window always starts at 0,0), viewable Window, dimensions of content
        bool firstScene = true;
        // Card i starts at i*(chapterHeight+boxSpacing), which gives 0, 126 and 252 for the
        // numbers above, so the last card ends exactly at the content height.
        for (int i = 0, yValue = 0; i < textures.Length; i++)
        {
            if (i != 0)
                yValue += boxSpacing;//if we weren't the first iteration, add the space in between boxes.

            // The group makes the rects that follow relative to the card's top-left corner.
            GUI.BeginGroup(new Rect(0, yValue, viewWindow.width, chapterHeight));
            GUI.Box(new Rect(0, 0, viewWindow.width, chapterHeight), string.Empty);
            if (firstScene)
            {
                GUI.DrawTexture(new Rect(padding, padding, textureDimensions.x, textureDimensions.y), textures[i]);//image
                GUI.Label(new Rect(textureDimensions.x + padding * 2, padding, viewWindow.width - textureDimensions.x - padding * 2, textureDimensions.y), "Chapter " + (i + 1), chapterHeadingStyle);//label
                if (GUI.Button(new Rect(viewWindow.width - padding - 50, padding, 50, 20), "Play"))
                {
                    // The card index is cast straight to Scenes, so the enum order must follow the
                    // chapter order.
                    sceneToLoad = (Scenes)i;
                    Debug.Log("Clicked play for scene " + sceneToLoad);
                    GUIManager.SetScreen(GUIScreens.MainMenu);//Update to load level
                }
                GUI.Label(new Rect(textureDimensions.x + padding * 2, padding + 30, viewWindow.width - textureDimensions.x - padding * 3, textureDimensions.y), descriptions[i], chapterDescriptionStyle);//label
            }
            GUI.EndGroup();
            yValue += chapterHeight;
        }
        GUI.EndScrollView();

        //Draw back button
        if (GUI.Button(new Rect(Screen.width - 100, 25, 75, 25), "Back"))
        {
            // Back leaves sceneToLoad untouched, so the fade-out that follows only changes
            // screens.
            GUIManager.SetScreen(GUIScreens.MainMenu);
        }

    }

    public override void FadeOutDone(Fade fade)
    {
        if (sceneToLoad != Scenes.None)
            Application.LoadLevel(Constants.SceneNames[(int)sceneToLoad]);
        // This is cleared in every case, so a later screen change does not reload the same scene.
        sceneToLoad = Scenes.None;
    }
}
