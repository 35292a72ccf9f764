/*
 * Holds the static chapter list, which the static constructor fills once with a single Chapter_1
 * instance.
 */
using UnityEngine;

public static class GameController
{
	public static Chapter[] chapters;

	static GameController ()
	{
		chapters = new Chapter[]{new Chapter_1 ()};
	}

	public static void ResumeChapter (string chapterName)
	{
	}
	
	public static void ReplayChapter (string chapterName)
	{
	}
	
	public static void ResetChapter (string chapterName)
	{
	}
}
