using UnityEngine;
using Xunit;

// The hinge simulation: five wires hanging from their base, their plugs dragged between the targets.
public class HingeSimulationTests
{
	[Fact]
	public void APlugDroppedNearAFreeTargetSnapsToItItsWireFollowingOneDroppedFarOffGoesToTheNearestFreeTarget()
	{
		using (Play play = new Play("zK_HingeSimulation"))
		{
			play.Do("wait 2");
			Rigidbody[] plugs = Object.FindObjectsOfType<Rigidbody>();
			// The wire is the plug's parent. The child before the wire's last one is compared
			// before and after the drop.
			Transform wire = plugs[4].transform.parent, last = wire.GetChild(wire.childCount - 2);
			Vector3 lastBefore = last.position;
			Assert.True(Vector3.Distance(new Vector3(4.95f, 0.5f, 0.4f), plugs[4].position) < 0.001f);
			// the lowest plug, dropped a little off the target 1.0 below its own
			play.Do("drag 1464,678 1421,923", "wait 1");
			Assert.True(Vector3.Distance(new Vector3(4.95f, -1f, 0.4f), plugs[4].position) < 0.001f);
			Assert.True(lastBefore.y - last.position.y > 1f);
			// The wire followed the plug to within 0.75.
			Assert.True(Vector3.Distance(plugs[4].position, last.position) < 0.75f);
			// the top plug, dropped in the bottom left corner of the screen, far from any target
			play.Do("drag 1489,293 800,1500", "wait 1");
			// This is plugs[0], the top plug, now at the nearest target still free.
			Assert.True(Vector3.Distance(new Vector3(4.95f, -2f, 0), plugs[0].position) < 0.001f);
		}
	}
}
