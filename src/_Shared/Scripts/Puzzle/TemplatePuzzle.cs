/*
 * Empty Puzzle subclass whose overrides show the hooks a new puzzle fills in.
 */
using UnityEngine;

public class TemplatePuzzle : Puzzle {
	public override void DoStart() {
	}

	public override void LoadPuzzle() {
	}

	public override void SavePuzzle() {
	}

	public override void ResetPuzzle() {
	}

	public override void DoActiveUpdate() {
	}
	
	public override void DoUpdate() {
	}
}
