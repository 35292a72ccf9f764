/*
 * Gives each of five power ring handles a trigger box collider and a Rotate helper around local
 * up, then passes active and regular updates on to every helper.
 */
using UnityEngine;

public class EnginePuzzle : Puzzle
{	
	const int numPowerRingHandles = 5;
	public GameObject powerRing;
	public GameObject[] powerRingHandles = new GameObject[numPowerRingHandles];
	Rotate[] powerRingHandleRotates = new Rotate[numPowerRingHandles];
	
	public override void DoStart()
	{
		for ( int i = 0; i < numPowerRingHandles; i++ )
		{
			// The loop reads five entries, so the assigned array needs at least five handles.
			powerRingHandles[i].AddComponent<BoxCollider>();
			powerRingHandles[i].collider.isTrigger = true;
			powerRingHandleRotates[i] = new Rotate(powerRingHandles[i], Vector3.up);
		}
	}
	
	public override void DoActiveUpdate()
	{
		for ( int i = 0; i < numPowerRingHandles; i++ )
		{
			powerRingHandleRotates[i].ActiveUpdate();
		}
	}
	
	public override void DoUpdate()
	{
		for ( int i = 0; i < numPowerRingHandles; i++ )
		{
			powerRingHandleRotates[i].Update();
		}
	}
}
