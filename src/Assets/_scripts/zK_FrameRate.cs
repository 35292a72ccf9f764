/*
 * In debug builds, asks for 60 frames per second; every GUI pass draws the smoothed frame rate as
 * red text.
 */
using UnityEngine;

public class zK_FrameRate : MonoBehaviour {
	public static float fps;
	
	public void Awake ()
	{
		if (!Constants.isDebugBuild)
		{
			return;
		}
		Application.targetFrameRate = 60;
	}
	public void OnGUI () 
	{
		// fps is static, so other code can read the latest value.
		fps = 1.0f / Time.smoothDeltaTime;
		DM.DrawText_Outlined(TM.font_DejaVu_Sans, 20, "FPS: " + fps.ToString("F0"), 5, (float)Screen.height - 10, DM.FontAlignment.RIGHT_OF_ANCHOR, Color.red, 0f);
	}
}
