/*
 * A puzzle of pieces mirrored across a divider: the scene places each piece on its solved side,
 * and a new game flips every piece to the other side. A click mirrors one piece, and the puzzle is
 * solved when every piece is back on its solved side, with pieces on the divider counting as
 * right. Once solved, the pieces turn green. CloseUpPuzzle rotates the cover shut over two
 * seconds, and the piece sides and the closed state are saved per index.
 */
using UnityEngine;

public enum RotoscopeSide { Unset, Left, Right, Ambiguous }

public class RotoscopePuzzle : Puzzle
{
	const float dividerHalfWidth = 0.01f;	// a piece whose centre is this close to the divider is on it
	/// <summary>
	/// Added to the cover's open angles to give the closed pose; both the animation and
	/// SetCoverClosed use it, so they end the same.
	/// </summary>
	Vector3 coverClosingRotation = Vector3.right * 180f;

	GameObject divider;
	RotoscopePiece[] pieces;
	/// <summary>
	/// The colours the pieces had at DoStart, restored whenever the puzzle is not solved.
	/// </summary>
	Color[] pieceColors;

	GameObject cover;
	Vector3 coverOpenAngles;
	Animate closeUpAnimation;
	bool closedUp;

	public override void DoStart()
	{
		Utilities.LoadGameObject(ref divider, "RotoscopePuzzle1/Divider");
		Utilities.LoadGameObject(ref cover, "RotoscopePuzzle1/Cover");
		coverOpenAngles = cover.transform.localEulerAngles;

		// the scene has the pieces where they belong
		Transform pieceParent = Utilities.LoadGameObject("RotoscopePuzzle1/Pieces").transform;
		pieces = new RotoscopePiece[pieceParent.childCount];
		pieceColors = new Color[pieces.Length];
		for (int i = 0; i < pieces.Length; i++)
		{
			pieces[i] = new RotoscopePiece(pieceParent.GetChild(i).gameObject);
			// The side is set while the piece still sits in its scene position, before
			// SetSolvedInfo is called.
			pieces[i].SetSide(GetSide(pieces[i]));
			pieces[i].SetSolvedInfo();
			pieceColors[i] = pieces[i].coloredMaterial.color;
		}

		closeUpAnimation = new Animate(cover, 2f);
		closeUpAnimation.SetRotation(coverOpenAngles + coverClosingRotation);
		closeUpAnimation.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
	}

	public override void LoadPuzzle()
	{
		// a new game starts with every piece on the wrong side
		for (int i = 0; i < pieces.Length; i++)
		{
			// With no save, the default is the opposite of the solved side; for example, solved
			// Left gives Right, so the piece is mirrored once. Ambiguous pieces default to staying
			// put.
			RotoscopeSide side = solved ? pieces[i].solvedSide : (RotoscopeSide)SavedGame.Get(this, "side" + i, (int)Across(pieces[i].solvedSide));
			if (pieces[i].side != side) MoveAcross(pieces[i]);
		}
		SetColors();

		closedUp = SavedGame.Get(this, "closedUp", false);
		// The cover snaps to the saved pose without animating.
		SetCoverClosed(closedUp);
	}

	public override void SavePuzzle()
	{
		for (int i = 0; i < pieces.Length; i++)
		{
			SavedGame.Set(this, "side" + i, (int)pieces[i].side);
		}
		SavedGame.Set(this, "closedUp", closedUp);
	}

	public override void ResetPuzzle()
	{
		for (int i = 0; i < pieces.Length; i++)
		{
			SavedGame.DeleteKey(this, "side" + i);
		}
		SavedGame.DeleteKey(this, "closedUp");
	}

	public override void DoActiveUpdate()
	{
		// Clicks are ignored once the puzzle is solved or the cover has started closing.
		if (solved || closedUp) return;

		for (int i = 0; i < pieces.Length; i++)
		{
			if (Utilities.ConsumeIfClicked(pieces[i].gameObject))
			{
				MoveAcross(pieces[i]);
				CheckSolved();
				// Only one clicked piece is handled per frame.
				break;
			}
		}
	}

	public override void DoUpdate()
	{
		closeUpAnimation.Update();
	}

	float DistanceFromDivider(RotoscopePiece piece)
	{
		// The signed distance along the divider's right axis: positive is right, negative is left.
		return Vector3.Dot(piece.gameObject.transform.position - divider.transform.position, divider.transform.right);
	}

	RotoscopeSide GetSide(RotoscopePiece piece)
	{
		float distance = DistanceFromDivider(piece);
		if (distance > dividerHalfWidth) return RotoscopeSide.Right;
		if (distance < -dividerHalfWidth) return RotoscopeSide.Left;
		return RotoscopeSide.Ambiguous;
	}

	RotoscopeSide Across(RotoscopeSide side)
	{
		if (side == RotoscopeSide.Left) return RotoscopeSide.Right;
		if (side == RotoscopeSide.Right) return RotoscopeSide.Left;
		return side;
	}

	// mirror the piece through the divider; a piece on the divider stays
	void MoveAcross(RotoscopePiece piece)
	{
		if (piece.side == RotoscopeSide.Ambiguous) return;

		// Subtracting twice the signed distance mirrors the piece; for example, 0.3 right ends at
		// 0.3 left.
		piece.gameObject.transform.position -= divider.transform.right * (2f * DistanceFromDivider(piece));
		piece.SetSide(GetSide(piece));
	}

	void CheckSolved()
	{
		for (int i = 0; i < pieces.Length; i++)
		{
			// A piece on the divider counts as Right for the check.
			RotoscopeSide side = pieces[i].side == RotoscopeSide.Ambiguous ? RotoscopeSide.Right : pieces[i].side;
			if (side != pieces[i].solvedSide) return;
		}

		solved = true;
		SetColors();
	}

	void SetColors()
	{
		for (int i = 0; i < pieces.Length; i++)
		{
			pieces[i].coloredMaterial.color = solved ? Color.green : pieceColors[i];
		}
	}

	void SetCoverClosed(bool closed)
	{
		cover.transform.localEulerAngles = closed ? coverOpenAngles + coverClosingRotation : coverOpenAngles;
	}

	public void CloseUpPuzzle()
	{
		// closedUp is set at once, which stops input, and a second call does not restart the
		// animation.
		if (closedUp) return;
		closedUp = true;
		closeUpAnimation.Start();
	}

	public void DebugSetClosedUp()
	{
		// Closes the cover instantly and saves the closed state, without the animation or its
		// sound.
		closedUp = true;
		SetCoverClosed(true);
		SavedGame.Set(this, "closedUp", true);
	}
}
