// A stand-in for the Google Play OBB downloader plug-in: the expansion files exist only on an Android device,
// and this machine is not one, so it answers as the plug-in does off Android.
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	// No external storage off Android.
	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB()
	{
		Debug.Log("OBB: nothing to fetch off Android");
	}
}
