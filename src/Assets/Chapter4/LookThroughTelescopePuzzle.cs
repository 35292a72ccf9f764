/*
 * Marks itself solved on its first active update, with no input required.
 */
using UnityEngine;

public class LookThroughTelescopePuzzle : Puzzle
{
	// objects
	public GameObject telescope;

    public override void DoActiveUpdate()
       
	{
		solved = true;
	}

    public override void LoadPuzzle()
       
	{
	}
}
