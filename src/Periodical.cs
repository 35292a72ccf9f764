using UnityEngine;

// Counts how many whole periods have passed since Start
public class Periodical
{
	public int counter;
	
	float period;
	float startTime;
	bool started = false;
	
	public Periodical(float _period)
	{
		period = _period;
	}
	
	public void Start()
	{
		startTime = Time.time;
		counter = 0;
		started = true;
	}
	
	public void Update()
	{
		if(!started || period <= 0)
		{
			return;
		}
		
		counter = Mathf.FloorToInt((Time.time - startTime) / period);
	}
}
