using System.Linq;
using UnityEngine;
using Xunit;

// The planets' field: the sliders set the bodies' masses and the bullets' launch interval and speed; the bullets fly from the
// launch pad under the bodies' gravity, to the landing pad (across the sun, above the launch pad's level) or out of the field.
public class PlanetsTests
{
	static GameObject[] Bullets()
	{
		// Launched bullets are clones of the bullet object and are found by their clone name.
		return StandIn.objects.Where(go => go.name == "Bullet(Clone)").ToArray();
	}

	[Fact]
	public void TheSlidersSetTheSunsMassTheSpeedAndTheIntervalAtWhichBulletsLaunch()
	{
		using (Play play = new Play("Planets"))
		{
			play.Do("wait 1");
			float sun = GameObject.Find("Sun").transform.localScale.x;
			Vector3 launchPad = GameObject.Find("Launch Pad").transform.position;
			// one bullet a second, at the least speed, the sun at its least mass: they gather at the launch pad
			play.Do("drag 130,1491 134.1,1491", "drag 130,1511 125,1511", "drag 130,15 75,15", "wait 2", "show");
			// Each slider label is matched by its text and the start of its rect: 0.1 and 0.1 at
			// the top and bottom, and 1 above.
			Assert.True(play.Printed("label \"0.1\" [200,5") && play.Printed("label \"0.1\" [250,1501") && play.Printed("label \"1\" [250,1481"));
			Assert.True(GameObject.Find("Sun").transform.localScale.x < sun);
			int gathered = Bullets().Count(b => Vector3.Distance(b.transform.position, launchPad) < 2);
			play.Do("wait 4");
			// At one bullet a second, four more gather at the launch pad in four seconds.
			Assert.Equal(gathered + 4, Bullets().Count(b => Vector3.Distance(b.transform.position, launchPad) < 2));
		}
	}

	[Fact]
	public void ABulletPastTheLandingPadIsDestroyedOffTheFieldOneTheSunBendsUpReachesIt()
	{
		using (Play play = new Play("Planets"))
		{
			// the sun at its least mass, the bullets at full speed: straight on, below the landing pad and out of the field
			play.Do("drag 130,15 75,15", "drag 130,1511 224,1511", "wait 1.2");
			// The bullet with the greatest x is followed until it leaves the field.
			GameObject bullet = Bullets().OrderBy(b => b.transform.position.x).Last();
			play.Do("wait 3");
			Assert.True(bullet.transform.position.x < -18f);
			play.Do("wait 0.5", "show");
			// Unity's == makes a destroyed object equal null.
			Assert.True(bullet == null);
			// The landing pad is red while missed and turns green once a bullet reaches it.
			Assert.True(play.Printed("colour of Landing Pad: RGBA(1.000, 0.000, 0.000, 1.000)"));
			// the sun a hundred times heavier, the bullets at half speed: the sun bends them up to the landing pad
			play.Do("drag 75,15 108.1,15", "drag 224,1511 174.5,1511", "wait 10", "show");
			Assert.True(play.Printed("colour of Landing Pad: RGBA(0.000, 1.000, 0.000, 1.000)"));
		}
	}
}
