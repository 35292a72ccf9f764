/*
 * Shows a fading loading screen while the saved chapter loads. Start maps the saved level index to
 * a scene name and fades the loading image in. Only when that fade completes does FadeInDone start
 * the dot cycler and the asynchronous scene load. OnGUI draws up to three dots from the cycler's
 * count.
 */
using UnityEngine;
using System.Collections;

public class ChapterTransition : MonoBehaviour 
{
	private const float timeBetweenDots = 0.5f;
	private string sceneToLoad;
	private Texture2D loadingTexture;
	private Texture2D loadingDotTexture;
	private FadeTexture fadeTexture;
	private Rect loadingDotRect = new Rect(1747, 835, 41, 41);
	private float loadingDotSeparationDistance = 69;
	private Periodical dotCycler;

	void Start () 
	{
		int level = SavedGame.Get ("LastLoadedLevel", 0);
		// A saved index of 0, the default, gives "Chapter 1". The index must lie within
		// SceneNames.
		sceneToLoad = Constants.SceneNames[level];
		
		loadingTexture = (Texture2D) Resources.Load ("From Evralia/Screens/Loading/Loading");
		loadingDotTexture = (Texture2D) Resources.Load ("From Evralia/Screens/Loading/Loading dot");
		fadeTexture = new FadeTexture(loadingTexture, 0.5f, Constants.screenRect, ScaleMode.ScaleAndCrop);
		fadeTexture.FadeInDone = FadeInDone;
		if (Constants.isDebugBuild) Debug.Log ("Transition scene is taking you to " + sceneToLoad);
		fadeTexture.Start(FadeType.FadeIn);
		
		// The dot positions displayed on an ipad
		loadingDotRect = Utilities.AdjustForScreenResCrop(loadingDotRect);
		loadingDotSeparationDistance = Utilities.AdjustForScreenResCrop(loadingDotSeparationDistance);
		
		dotCycler = new Periodical(2*timeBetweenDots);
	}

	void OnGUI()
	{
		fadeTexture.OnGUI();
		// The dot count cycles with the counter. For example, a counter of 6 gives 6%4 = 2 dots,
		// one at the base rect and one a separation distance to its right.
		for (int i = 0; i < dotCycler.counter%4; i++)
		{
			Rect dotRect = loadingDotRect;
			Vector2 pos = dotRect.position;
			pos.x += i*loadingDotSeparationDistance;
			dotRect.position = pos;
			GUI.DrawTexture(dotRect, loadingDotTexture);
		}
	}

	void Update () 
	{
		dotCycler.Update();
	}
	
	IEnumerator AsyncLoadLevel()
	{
		yield return Application.LoadLevelAsync(sceneToLoad);
	}
	
	private void FadeInDone(FadeTexture fadeTexture)
	{
		dotCycler.Start();
		StartCoroutine("AsyncLoadLevel");
	}
}
