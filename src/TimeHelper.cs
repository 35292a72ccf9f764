/*
 * Gives a game clock that stops while paused. time is Unity's Time.time minus the total time spent
 * paused, and it is frozen at the pause start while paused.
 */
using UnityEngine;

public static class TimeHelper
{
	static bool paused = false;
	
	static float pausedTime = 0f;
	
	static float pausedStartTime;
	
	static float _time = 0;
	public static float time
	{
		get
		{
			return ( -pausedTime + ( paused ? pausedStartTime : UnityEngine.Time.time ) );
		}
	}
	
	
	public static void Update()
	{
		if(!paused)
		{
			_time += UnityEngine.Time.deltaTime;
		}
	}
	
	
	public static void Pause(bool pause)
	{
		// Repeated calls with the same state are ignored, so a pause interval is never counted
		// twice.
		if(paused == pause)
		{
			return;
		}
		paused = pause;
		
		if(paused)
		{
			pausedStartTime = UnityEngine.Time.time;
		}
		else
		{
			pausedTime += UnityEngine.Time.time - pausedStartTime;
		}
	}
}
