/*
 * Runs the in-chapter menu screens (pause, credits, to-be-continued and the two rating prompts) as
 * a small state machine advanced by per-frame Update and OnGUI calls. TransitionTo records the
 * target. Leaving the chapter pauses it and fades to black, whose callback fades the screen's
 * textures in. Leaving a screen fades its textures out in OnGUI, which then, by nextScreen, fades
 * the chapter back in, loads a scene, or fades the next screen in. Textures are loaded per screen
 * from textureNames and unloaded on fade-out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChapterGuiScreens
{
	// These must correspond to textureNames[i]
	private enum PauseTextures { Background = 0 };
	/// <summary>
	/// Each of these enums indexes currentTextures for its screen, which holds one background at
	/// index 0.
	/// </summary>
	private enum CreditTextures { Background = 0 };
	private enum ToBeContinuedTextures { Background = 0 };
	private enum LovedTheGameTextures { Background = 0 };
	private enum RateTheGameTextures { Background = 0 };
	
	/// <summary>
	/// Values index textureNames row by row. Restart and Stop are only transition targets and are
	/// never drawn, and NumScreens equals the row count, 8.
	/// </summary>
	public enum ScreenId { Pause=0, Credits, ToBeContinued, Chapter,
	                            Restart, Stop,
	                            LovedTheGame, RateTheGame, NumScreens };

	                            
	/// <summary>
	/// UpdateScreen shifts next into current and current into previous. CreditsGoForward reads
	/// previousScreen to choose the arrow.
	/// </summary>
	private ScreenId previousScreen = ScreenId.Chapter;
	private ScreenId currentScreen = ScreenId.Chapter;
	private ScreenId nextScreen = ScreenId.Chapter;
	
	List<Texture2D> currentTextures = new List<Texture2D>();
	/// <summary>
	/// Row order must match ScreenId. For example, LovedTheGame = 6 selects row 6, and the empty
	/// rows load nothing.
	/// </summary>
	string[][] textureNames = {
                	new string[] {"From Evralia/Screens/Pause/PauseScreenIndieRes"},
                	new string[] {"From Evralia/Screens/Credits/Credits"},
                	new string[] {"To Be Continued/EndScreen"},
                	new string[] {},
                	new string[] {},
                	new string[] {},
                	new string[] {"LovedTheGame"},
                	new string[] {"RateTheGame"}
              };

	// NOTE: ScreenId must correspond to textureNames...
	private string menuIconPath = "From Evralia/Icons/pause/pause, red";
	private string backIconPath = "UI/Icons/backward_arrow";
	private string forwardIconPath = "UI/Icons/forward_arrow";
	
	private Fade fadeChapterOut = null;
	private Fade fadeChapterIn = null;
	/// <summary>
	/// Becomes true only when a texture fade-in finishes, which gates all button clicks on screens.
	/// </summary>
	private bool screenAvailable = false;
	
	private Texture2D menuIconTexture = null;
	private Texture2D backIconTexture = null;
	private Texture2D forwardIconTexture = null;
	private Rect backIconRect = new Rect(100, 75, 200, 127);
	private Rect forwardIconRect = new Rect();
	private Icon menuIcon;
	
	private Rect pauseResumeRect = new Rect(864, 590, 829, 211);
	private Rect pauseRestartRect = new Rect(1091, 1013, 376, 84);
	private Rect pauseCreditsRect = new Rect(1091, 1148, 376, 84);
	private Rect pauseQuitRect = new Rect(1162, 1279, 235, 84);
	private Rect lovedTheGameYesRect = new Rect(1008, 1182, 248, 119);
	private Rect lovedTheGameNoRect = new Rect(1364, 1182, 189, 119);
	private Rect rateTheGameYesRect = new Rect(473, 1022, 807, 119);
	private Rect rateTheGameNoRect = new Rect(1436, 1022, 582, 119);
	private Rect stretchedScreen;

	Chapter chapter;
	bool fadingTextureIn = false;
	bool fadingTextureOut = false;
	private float fadeStartTime;
	private Color fadeTextureColor = new Color(1f, 1f, 1f);
	private float fractionComplete;
	
	
	/// <summary>
	/// Set by TransitionTo and cleared only in FadeChapterInDone. While it is true, the pause icon
	/// is hidden and chapter input is consumed.
	/// </summary>
	private bool guiScreenOrTransition;

	public ChapterGuiScreens(Chapter _chapter)
	{
		// Main gui screen stuff
		chapter = _chapter;
		
		// Chapter fade out/in
		fadeChapterOut = new Fade(Color.black, Constants.FadeDuration, 0.0f, FadeType.FadeOut);
		fadeChapterOut.FadeDone = FadeChapterOutDone;
		fadeChapterIn = new Fade(Color.black, Constants.FadeDuration, 0.0f, FadeType.FadeIn);
		fadeChapterIn.FadeDone = FadeChapterInDone;	
		
		// Pause icon
		float menuIconSize = Utilities.AdjustForScreenRes(100);
		float menuIconEdgeOffset = Utilities.AdjustForScreenRes(10);
		menuIconTexture = (Texture2D) Resources.Load(menuIconPath);
		menuIcon = new Icon(menuIconTexture, menuIconSize, menuIconSize, 
		                    Screen.width-menuIconSize-menuIconEdgeOffset, menuIconEdgeOffset);
		
		// Back icon
		backIconTexture = (Texture2D) Resources.Load (backIconPath);
		backIconRect.size = Utilities.AdjustForScreenRes(backIconRect.size);
		// The back icon is placed half its own size in from the top-left. At unchanged scale,
		// 200x127 lands at (100, 63.5).
		backIconRect.position = backIconRect.size/2;
		
		// Forward icon
		forwardIconTexture = (Texture2D) Resources.Load (forwardIconPath);
		forwardIconRect.size = backIconRect.size;
		// Mirrors the back icon across the screen's vertical centre. On a 2048-wide screen, back x
		// 100 with width 200 gives forward x 1748.
		forwardIconRect.position = new Vector2(Screen.width-backIconRect.position.x-backIconRect.size.x, backIconRect.position.y);
		
		// Resize all of the rects
		pauseResumeRect = Utilities.AdjustForScreenResCrop(pauseResumeRect);
		pauseRestartRect = Utilities.AdjustForScreenResCrop(pauseRestartRect);
		pauseCreditsRect = Utilities.AdjustForScreenResCrop(pauseCreditsRect);
		pauseQuitRect = Utilities.AdjustForScreenResCrop(pauseQuitRect);
		lovedTheGameYesRect = Utilities.AdjustForScreenResCrop(lovedTheGameYesRect);
		lovedTheGameNoRect = Utilities.AdjustForScreenResCrop(lovedTheGameNoRect);
		rateTheGameYesRect = Utilities.AdjustForScreenResCrop(rateTheGameYesRect);
		rateTheGameNoRect = Utilities.AdjustForScreenResCrop(rateTheGameNoRect);
		
		stretchedScreen = Utilities.AdjustForScreenResCrop(Constants.defaultAndroidScreenRect);
		
	}
	
	public void Update()
	{
		// If the gui screen or transition is up, block all of the input from the chapter
		if (guiScreenOrTransition)
		{
			IM.InputConsumed = true;
		}
		// Otherwise, if the pause icon is pressed, transition to the pause screen
		else if (IM.downThisFrame && menuIcon.screenRect.Contains(IM.guiPosition))
		{
			// State is saved before leaving the chapter. The return skips the screen-button checks
			// for this press.
			chapter.SaveGameState();
			TransitionTo(ScreenId.Pause);
			return;
		}
		
		// Process input events, in the appropriate order
		if (screenAvailable && IM.downThisFrame)
		{
			if (currentScreen == ScreenId.Pause)
			{
				if (pauseResumeRect.Contains(IM.guiPosition))
					TransitionTo(ScreenId.Chapter);
				else if (pauseRestartRect.Contains(IM.guiPosition))
					TransitionTo(ScreenId.Restart);
				else if (pauseCreditsRect.Contains(IM.guiPosition))
					TransitionTo (ScreenId.Credits);
				else if (pauseQuitRect.Contains(IM.guiPosition))
				{
					chapter.SaveGameState();
					Application.Quit();
				}
			}
			else if (currentScreen == ScreenId.Credits)
			{
				// Arrived from Pause, only the back arrow acts, returning there. Arrived from
				// LovedTheGame or RateTheGame, only the forward arrow acts, stopping the game.
				if (backIconRect.Contains(IM.guiPosition) && !CreditsGoForward())
					TransitionTo (previousScreen);
				else if (forwardIconRect.Contains(IM.guiPosition) && CreditsGoForward())
					TransitionTo(ScreenId.Stop);
			}
			else if (currentScreen == ScreenId.ToBeContinued)
			{
				if (forwardIconRect.Contains(IM.guiPosition))
					TransitionTo(ScreenId.LovedTheGame);
			}
			else if (currentScreen == ScreenId.LovedTheGame)
			{
				if (lovedTheGameYesRect.Contains(IM.guiPosition))
					TransitionTo(ScreenId.RateTheGame);
				else if (lovedTheGameNoRect.Contains(IM.guiPosition))
					TransitionTo(ScreenId.Credits);
			}
			else if (currentScreen == ScreenId.RateTheGame)
			{
				if (rateTheGameYesRect.Contains(IM.guiPosition))
				{
					// Opens the external page, then continues to the credits either way.
					Application.OpenURL("market://details?id=com.MiteRex.PuzzleHouse");
					TransitionTo(ScreenId.Credits);
				}
				else if (rateTheGameNoRect.Contains(IM.guiPosition))
					TransitionTo(ScreenId.Credits);
			}
		}
	}
	
	public void OnGUI()
	{
		if (fadeChapterOut != null) fadeChapterOut.OnGUI();
		if (fadeChapterIn != null) fadeChapterIn.OnGUI();
		
		// Draw the pause button
		if (!guiScreenOrTransition)
		{
			menuIcon.OnGUI();
		}
		
		// Fade the texture in and out if neccessary
		if (fadingTextureIn || fadingTextureOut)
		{
			float elapsedTime = Time.time - fadeStartTime;
			// Texture fades last a fixed 0.5 seconds. An elapsed 0.2 gives 0.4, which is alpha 0.4
			// fading in or 0.6 fading out.
			fractionComplete = Mathf.Clamp01(elapsedTime/0.5f);
			if (fadingTextureIn)
			{
				fadeTextureColor.a = fractionComplete;
			}
			else if (fadingTextureOut)
			{
				fadeTextureColor.a = 1.0f - fractionComplete;
			}
		}
		
		// If the current screen is the chapter, then don't draw anything
		if (currentScreen != ScreenId.Chapter)
		{
			// Screens are drawn through GUI.color with the fade alpha, restored afterwards so
			// later GUI calls are not tinted.
			Color savedColor = GUI.color;
			GUI.color = fadeTextureColor;
			
			if (currentScreen == ScreenId.Pause)
				DrawPauseScreen();
			else if (currentScreen == ScreenId.Credits)
				DrawCreditsScreen();
			else if (currentScreen == ScreenId.ToBeContinued)
				DrawToBeContinuedScreen();
			else if (currentScreen == ScreenId.LovedTheGame)
				DrawLovedTheGameScreen();
			else if (currentScreen == ScreenId.RateTheGame)
				DrawRateTheGameScreen();
				
			GUI.color = savedColor;
		}
		
		// If the screen is fully faded, then unload textures
		if (fractionComplete >= 1.0f)
		{
			if (fadingTextureOut)
			{
				fadingTextureOut = false;
				UnloadTextures();
				
				// Decide what should be done from here
				if (nextScreen == ScreenId.Chapter)
					StartChapterFadeIn();
				else if (nextScreen == ScreenId.Restart)
					RestartGame();
				else if (nextScreen == ScreenId.Stop)
					StopGame();
				else
					StartTextureFadeIn();
					
				// Cleared after every dispatch. The next texture fade-in sets it again on
				// completion, so clicks are ignored mid-fade.
				screenAvailable = false;
			}
			else if (fadingTextureIn)
			{
				fadingTextureIn = false;
				screenAvailable = true;
			}
		}
	}
	
	private void FadeChapterOutDone(Fade fade)
	{
		// Only after the screen is fully black does the first screen fade in.
		StartTextureFadeIn();
	}
	private void FadeChapterInDone(Fade fade)
	{
		guiScreenOrTransition = false;
		chapter.SetPaused(false);
	}

	public void TransitionTo(ScreenId _nextScreen)
	{
		nextScreen = _nextScreen;
		guiScreenOrTransition = true;
		
		// From the chapter, the black fade runs first. Between screens, the current textures fade
		// out and OnGUI picks the next step.
		if (currentScreen == ScreenId.Chapter)
			StartChapterFadeOut();
		else
			StartTextureFadeOut();
	}
	
	private void StartChapterFadeOut()
	{
		chapter.SetPaused(true);
		fadeChapterOut.Start();
	}
	
	private void StartChapterFadeIn()
	{
		fadeChapterIn.Start();
		fadeChapterOut.Stop();
		// Makes Chapter current, so OnGUI stops drawing screens while the chapter fades back in.
		UpdateScreen();
	}
	
	private void StartTextureFadeOut()
	{
		fadingTextureOut = true;
		fadeStartTime = Time.time;
	}
	
	private void StartTextureFadeIn()
	{
		fadingTextureIn = true;
		fadeStartTime = Time.time;
		fadeTextureColor.a = 0.0f; 
		// This must come before LoadTextures, which reads currentScreen to pick the textureNames
		// row.
		UpdateScreen();
		LoadTextures();
	}
	
	private void UpdateScreen()
	{
		previousScreen = currentScreen;
		currentScreen = nextScreen;
	}
	
	private void DrawPauseScreen()
	{
		GUI.DrawTexture(stretchedScreen, currentTextures[(int) PauseTextures.Background], ScaleMode.StretchToFill, true, 0);
	}
	
	// Credits reached from the end screens show the forward arrow, from the pause screen the back arrow
	private bool CreditsGoForward()
	{
		return previousScreen == ScreenId.LovedTheGame || previousScreen == ScreenId.RateTheGame;
	}
	
	private void DrawCreditsScreen()
	{
		GUI.DrawTexture(stretchedScreen, currentTextures[(int) CreditTextures.Background], ScaleMode.StretchToFill, true, 0);
		
		if (CreditsGoForward())
			GUI.DrawTexture(forwardIconRect, forwardIconTexture, ScaleMode.ScaleToFit, true, 0);
		else
			GUI.DrawTexture(backIconRect, backIconTexture, ScaleMode.ScaleToFit, true, 0);
	}
	
	private void DrawToBeContinuedScreen()
	{
		GUI.DrawTexture(stretchedScreen, currentTextures[(int) ToBeContinuedTextures.Background], ScaleMode.StretchToFill, true, 0);
		GUI.DrawTexture(forwardIconRect, forwardIconTexture, ScaleMode.ScaleToFit, true, 0);
	}
	
	private void DrawLovedTheGameScreen()
	{
		GUI.DrawTexture(stretchedScreen, currentTextures[(int) LovedTheGameTextures.Background], ScaleMode.StretchToFill, true, 0);
	}
	
	private void DrawRateTheGameScreen()
	{
		GUI.DrawTexture(stretchedScreen, currentTextures[(int) RateTheGameTextures.Background], ScaleMode.StretchToFill, true, 0);
	}
	
	private void LoadTextures()
	{
		for (int i = 0; i < textureNames[(int) currentScreen].Length ; i++)
		{
			currentTextures.Add((Texture2D) Resources.Load (textureNames[(int) currentScreen][i]));
		}
	}
	
	private void UnloadTextures()
	{
		for (int i = 0; i < currentTextures.Count; i++)
		{
			Resources.UnloadAsset(currentTextures[i]);
			currentTextures[i] = null;
		}
		// Clear empties the list, so the next LoadTextures fills it from index 0 again.
		currentTextures.Clear();
	}
	
	private void RestartGame()
	{
		// Level 0 is saved with the reset flag, so the transition scene then loads SceneNames[0].
		UpdateScreen();
		SavedGame.Set("ResetChapter", true);
		SavedGame.Set("LastLoadedLevel", 0);
		Application.LoadLevel("Chapter Transition");		
	}
	
	private void StopGame()
	{
		UpdateScreen();
		SavedGame.Set("ResetChapter", true);
		SavedGame.Set("LastLoadedLevel", 0);
		// Does the same reset as RestartGame but loads the menu scene directly.
		Application.LoadLevel("zB_Menu");
	}
}
