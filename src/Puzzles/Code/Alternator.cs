using UnityEngine;

// Switches on and off every period, telling the callback each time it switches
public class Alternator
{
	public delegate void AlternatorDelegate(Alternator alternator, bool on);

	public GameObject gameObject;
	public bool on = false;

	float period;
	float lastSwitchTime = -1f;
	AlternatorDelegate callback;

	public Alternator(GameObject _gameObject, float _period, AlternatorDelegate _callback)
	{
		gameObject = _gameObject;
		period = _period;
		callback = _callback;
	}

	public void Update()
	{
		if (lastSwitchTime >= 0 && Time.time - lastSwitchTime < period)
		{
			return;
		}

		lastSwitchTime = Time.time;
		on = !on;
		if (callback != null)
		{
			callback(this, on);
		}
	}
}
