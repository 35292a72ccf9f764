using System.Linq;
using UnityEngine;
using Xunit;

// The scripts that only a scene attaches, each played in the scene named after it.
public class SceneScriptsTests
{
	static string LastTable(Play play)
	{
		// This is the table logged after the most recent turn.
		return play.printed.Last(line => line.StartsWith("static int[][] correctRotations"));
	}

	// Tsuro checks its route at the start with the rotations it logs as tiles turn: one turn breaks the route, six turns
	// bring the tile (and the route) back.
	[Fact]
	public void TsuroTilesTurnSixtyDegreesATapAndSixTurnsBringTheRouteBack()
	{
		using (Play play = new Play("Tsuro"))
		{
			play.Do("wait 1", "tap Tile_2_0", "wait 1");
			Assert.True(play.Printed("Primary route exists!"));
			// One tap turns the tile to 60°, and its logged rotation goes from 0 to 300. After
			// five taps it reads 240: each tap takes 60 off.
			Assert.Equal(60f, GameObject.Find("Tile_2_0").transform.eulerAngles.y, 1);
			Assert.Contains("{300, 0, 300, 120, 300, 180}", LastTable(play));
		}
		using (Play play = new Play("Tsuro"))
		{
			play.Do("wait 1", "tap Tile_2_0", "tap Tile_2_0", "tap Tile_2_0", "tap Tile_2_0", "tap Tile_2_0", "wait 1");
			Assert.True(play.Printed("Primary route does not exist!"));
			Assert.Contains("{240, 0, 300, 120, 300, 180}", LastTable(play));
		}
		using (Play play = new Play("Tsuro"))
		{
			play.Do("wait 1");
			// With no tap, the route is found at the start.
			Assert.True(play.Printed("Primary route exists!"));
		}
	}

	// The ring-1 tile at angle 0 (screen 1224,768; the camera looks down, 133 pixels a unit) dropped on ring 2 where there
	// is no gap goes back; turned round with its ring to the gap at 264° and slid out, it fills it.
	[Fact]
	public void ARingTileSlidIntoTheGapFillsItDroppedElsewhereItGoesBack()
	{
		using (Play play = new Play("TileBoard"))
		{
			// At 133 pixels a unit, this drag moves the tile one unit out to ring 2, where there
			// is no gap, so it goes back to 1.5.
			play.Do("wait 1", "drag 1224,768 1357,768", "wait 1");
			Transform tile = Object.FindObjectsOfType<MorphTile>().Single(t => t.radius == 1 && t.segment == 0).transform;
			Assert.True(Vector3.Distance(new Vector3(1.5f, 0, 0), tile.position) < 0.01f);
			play.Do("drag 1224,768 1165,909 1003,966 989,1099", "wait 1");
			// The gap's spot at radius 2.5 and 264° is (2.5·cos 264°, 0, 2.5·sin 264°), which is
			// about (-0.26, 0, -2.49).
			Assert.True(Vector3.Distance(new Vector3(-0.26f, 0, -2.49f), tile.position) < 0.05f);
			Assert.Equal(2, tile.GetComponent<MorphTile>().radius);
		}
	}

	// The plugs lie stacked on board 1: each drag takes the top one.
	[Fact]
	public void ThePlugsAllOnBoardThreeWinOneLeftElsewhereDoesNot()
	{
		using (Play play = new Play("PlugDragNDrop"))
		{
			// With one plug on another board there is no win, and that plug is reported.
			play.Do("wait 1", "drag plugs2 destinations2", "drag plugs1 destinations1", "drag plugs0 destinations2", "wait 1");
			Assert.True(play.Printed("Plug 1 is not on the right board"));
			Assert.False(play.OnScreen("YouWin"));
			play.Do("drag plugs1 destinations2", "wait 1");
			Assert.True(play.Printed("You win!"));
			Assert.True(play.OnScreen("YouWin"));
		}
	}

	[Fact]
	public void ClicksCycleTheRingsColour()
	{
		using (Play play = new Play("RingCircleClick"))
		{
			play.Do("wait 1", "tap RingCircleClick", "tap RingCircleClick");
			// Two taps leave the ring magenta.
			Assert.Equal(Color.magenta, GameObject.Find("RingCircleClick").renderer.material.color);
		}
	}
}
