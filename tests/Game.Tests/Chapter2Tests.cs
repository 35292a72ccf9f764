using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 2, the obelisk's base: its puzzles, each played in its view from the obelisk's distant orbit.
public class Chapter2Tests
{
	static readonly string[] toObelisk = { "wait 2", "doubletap \"Obelisk Distant Orbit\"", "wait 3" };

	static T Puzzle<T>() where T : Puzzle
	{
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void TheIntercomsCellsTracedInTheCodesOrderSolveTheRuzzleAWrongTraceDoesNot()
	{
		using (Play play = new Play("Chapter 2"))
		{
			play.Do(toObelisk).Do("doubletap \"RuzzlePuzzle View\"", "wait 3", "tap Intercom/IntercomButton", "wait 5",
				"drag 1071,327 1040,327 1040,358 1008,358", "wait 2");
			Assert.False(Puzzle<RuzzlePuzzle>().Solved());
			play.Do("drag 1071,327 1040,327 1008,327 1008,358 977,358 977,389 977,421 1008,421 1040,421 1040,389", "wait 8");
			Assert.True(Puzzle<RuzzlePuzzle>().Done());
		}
	}

	[Fact]
	public void EachOfThePyramidsSixButtonsTappedOnceSolvesIt()
	{
		using (Play play = new Play("Chapter 2"))
		{
			play.Do(toObelisk).Do("doubletap \"ButtonPyramidPuzzle View\"", "wait 3");
			string[] buttons = { "Pyramid_Puzzle_Door/Button_000", "Pyramid_Puzzle_Door/Button_001", "Pyramid_Puzzle_Door/Button_002",
				"RotoscopePuzzle1/Button_003", "RotoscopePuzzle1/Button_004", "RotoscopePuzzle1/Button_005" };
			play.Do(buttons.Take(5).SelectMany(button => new[] { "tap " + button, "wait 1" }).ToArray());
			Assert.False(Puzzle<ButtonPyramidPuzzle>().Solved());
			play.Do("tap " + buttons[5], "wait 3");
			Assert.True(Puzzle<ButtonPyramidPuzzle>().Solved());
		}
	}
}
