/*
 * On Android, makes sure the main expansion (OBB) file is present before going to the "zB_Menu"
 * scene. Other platforms go there at once. If the file is missing, a download is started and the
 * resource "InventoryPanel" is polled every half second until it loads. If external storage is
 * unavailable, the code only logs and stays in this scene.
 */
using UnityEngine;
using System.Collections;

public class DownloadObbExample : MonoBehaviour 
{
	void Start () {
		if (!GooglePlayDownloader.RunningOnAndroid()) {
            Application.LoadLevel("zB_Menu");
			return;
		}
		
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		if (expPath == null) {
            Debug.Log("OBB: External storage is not available!");
		} else {
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			if (mainPath == null) {
				GooglePlayDownloader.FetchOBB();
				StartCoroutine(CheckForObbLoaded());
			} else {
                Application.LoadLevel("zB_Menu");
			}
		}
	}
	
	private IEnumerator CheckForObbLoaded()
	{
		while(Resources.Load<Texture2D>("InventoryPanel") == null)
		{
			yield return new WaitForSeconds(0.5f);
		}
        Application.LoadLevel("zB_Menu");
		yield return null;
	}
}
