/*
 * Shows the title image with a fade-in and the soundtrack; a press inside the play button rect
 * starts a fade-out that lowers the music, and the fade's completion callback loads the chapter
 * transition scene.
 */
using UnityEngine;

public class TitleScreen : MonoBehaviour
{
	Texture2D background;
	
	FadeTexture fadeTexture;
	
	string textureString = "From Evralia/PH_Title 1";
	
	Rect playButtonRect = new Rect( 1159, 1174, 244, 244 );
	
	
	void Start()
	{
		TimeHelper.Pause(false);
		AudioManager.instance.Pause(false);
		
		// The rect is given in fixed coordinates and adjusted to the screen before use.
		playButtonRect = Utilities.AdjustForScreenResCrop( playButtonRect );
		
		background = Resources.Load<Texture2D>( textureString );
		fadeTexture = new FadeTexture( background, 0.5f, Constants.screenRect, ScaleMode.ScaleAndCrop );
		fadeTexture.FadeOutDone = FadeOutDone;
		
		fadeTexture.Start( FadeType.FadeIn );
		
		AudioManager.instance.PlaySoundtrack( true, 0.5f, 0f );
	}
	
	
	void OnGUI()
	{
		fadeTexture.OnGUI();
	}
	
	
	void Update()
	{
		IM.Update();
		
		AudioManager.instance.DoUpdate();
		
		if(fadeTexture.available && IM.downThisFrame )
		{
			if( playButtonRect.Contains( IM.guiPosition ) )
			{
				fadeTexture.Start( FadeType.FadeOut );
			}
		}
		
		if( fadeTexture.fadingOut )
		{
			// Volume falls with progress: at 40% complete the soundtrack plays at 60% of
			// soundtrackVolume.
			AudioManager.instance.SetTempVolume( AudioManager.instance.soundtrackVolume*( 1 - fadeTexture.fractionComplete ) );
		}
		
		
	}
	
	
	void FadeOutDone(FadeTexture fadeTexture)
	{
		Application.LoadLevel( "Chapter Transition" );
	}
}
