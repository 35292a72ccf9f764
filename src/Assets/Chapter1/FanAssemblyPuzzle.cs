/*
 * Runs a drag-and-drop assembly of six fan pieces onto a broken fan model, which sits on a ring
 * that spins slowly. DoStart wires a DragAndDrop helper with callbacks that enforce the build
 * order: housing, then axle, then fans, then a cap on any end whose fan is in. The same callbacks
 * persist each placed piece under a per-index save key. LoadPuzzle restores those flags and
 * rebuilds the per-side fan state that CanDrop reads. When the last piece finishes its drop
 * animation, both fans spin up and coast down, and the ring stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class FanAssemblyPuzzle : Puzzle
{
    /// <summary>
    /// Values double as indices into fanPieces, fanPiecePuzzleLocations, the DragAndDrop piece and
    /// target arrays, and the "pieceSolved" save keys, so their order must match those arrays.
    /// </summary>
    private enum FanPieces
    {
        MotorHousing, //0
        Axle, //1
        TopFan, //2
        TopCap, //3
        BottomFan, //4
        BottomCap, //5
    }


	
	const int numPieces = 6;

	public GameObject brokenFan;
	public GameObject[] fanPieces = new GameObject[numPieces];
	public GameObject[] fanPiecePuzzleLocations = new GameObject[numPieces];


	DragAndDrop dragAndDrop;
	TransformOnly[] startingLocations = null;
	


	Rotate rotateRing;

    bool DEBUG_RESET = false;

    /// <summary>
    /// Links each piece to the lighting item whose shadow is hidden once that piece is placed, and
    /// whose shadow is attenuated from the piece's transform every frame.
    /// </summary>
    Dictionary<FanPieces, aldaNor_LightingInterface.PorchTableItem> shadowMapping = new Dictionary<FanPieces, aldaNor_LightingInterface.PorchTableItem>() { 
        {FanPieces.MotorHousing, aldaNor_LightingInterface.PorchTableItem.FanHousing},
        {FanPieces.Axle, aldaNor_LightingInterface.PorchTableItem.FanAxle},
        {FanPieces.TopFan, aldaNor_LightingInterface.PorchTableItem.FanBlades_Top},
        {FanPieces.TopCap, aldaNor_LightingInterface.PorchTableItem.FanCap_Top},
        {FanPieces.BottomFan, aldaNor_LightingInterface.PorchTableItem.FanBlades_Bottom},
        {FanPieces.BottomCap, aldaNor_LightingInterface.PorchTableItem.FanCap_Bottom}
    };

    public override void DoStart()
    {
        rotateRing = new Rotate(brokenFan, -Vector3.forward, Vector3.right);
        // Slows the ring's rotation response to 0.2 of its default.
        rotateRing.rotationalVelocityMultiplier *= 0.2f;




        dragAndDrop = new DragAndDrop(this, numPieces, fanPieces, fanPiecePuzzleLocations);
        dragAndDrop.minDropDistanceThreshold = 0.02f;
        dragAndDrop.maxDropDistanceThreshold = 0.025f;
        dragAndDrop.PieceSolved = PieceSolved;
        dragAndDrop.CanDrop = CanDrop;
        dragAndDrop.DroppedObjectAnimationDone = DroppedObjectAnimationDone;
        dragAndDrop.PiecePickedUp = PiecePickedUp;
        dragAndDrop.PieceDropped = PieceDropped;

        dragAndDrop.AddBoxColliders();
        BoxCollider colliderChange = dragAndDrop.pieces[(int)FanPieces.MotorHousing].GetComponent<BoxCollider>();
        colliderChange.isTrigger = true;
        colliderChange.size = new Vector3(colliderChange.size.x / 2.0f, colliderChange.size.y / 2.0f, colliderChange.size.z);
        colliderChange.center = Vector3.zero;

        colliderChange = dragAndDrop.pieces[(int)FanPieces.Axle].GetComponent<BoxCollider>();
        colliderChange.size = new Vector3(colliderChange.size.x * 5.0f, colliderChange.size.y, colliderChange.size.z);
        colliderChange.center = Vector3.zero;







        // Gives each cap the other cap's target as a second drop target, so either cap can go on
        // either end; LoadPuzzle has to reconcile the saved flags because of this.
        dragAndDrop.dropTargets[(int)FanPieces.BottomCap].Add(dragAndDrop.dropTargets[(int)FanPieces.TopCap][0]);
        dragAndDrop.dropTargets[(int)FanPieces.TopCap].Add(dragAndDrop.dropTargets[(int)FanPieces.BottomCap][0]);

        dragAndDrop.dropTargets[(int)FanPieces.MotorHousing][0].dualSided = true;
        dragAndDrop.dropTargets[(int)FanPieces.Axle][0].dualSided = true;

        // Drives the finish spin: CheckSolved raises the desired velocity and DoUpdate drops it
        // back to zero, so the blades accelerate hard (400) and coast down slowly (50).
        finalAnimationTop = new Rotate(fanPieces[(int)FanPieces.TopFan], Vector3.up);
        finalAnimationTop.maxAcceleration = 400.0f;
        finalAnimationTop.maxDeceleration = 50.0f;
        finalAnimationBottom = new Rotate(fanPieces[(int)FanPieces.BottomFan], Vector3.up);
        finalAnimationBottom.maxAcceleration = 400.0f;
        finalAnimationBottom.maxDeceleration = 50.0f;
    }
    /// <summary>
    /// Records whether a fan sits on the top or bottom side; CanDrop lets a cap onto a side only
    /// once that side's fan is in.
    /// </summary>
    bool topFanSolved = false;
    bool bottomFanSolved = false;

	public override void LoadPuzzle()
	{
        if (DEBUG_RESET)
        {
            solved = false;
            ResetPuzzle();
        }

        // A piece counts as placed if its own key is saved or the whole puzzle is solved, while
        // its shadow follows only the per-piece key.
        for (int i = 0; i < numPieces; i++)
        {
            bool pieceSolved = SavedGame.Get(this, "pieceSolved" + i, false);

            dragAndDrop.SetPieceSolved(i, pieceSolved || solved);
            aldaNor_LightingInterface.ShowItemShadow(shadowMapping[(FanPieces)i], !pieceSolved);
        }

        // Saved flags are per piece, not per target, so a lone cap may be the bottom cap sitting
        // on the top end. With the top fan in, BottomCap saved true and TopCap false, this yields
        // TopCap true and BottomCap false, putting the cap on the top target. With both caps
        // saved, both stay true.
        if (dragAndDrop.GetPieceSolved((int)FanPieces.TopFan) && dragAndDrop.GetPieceSolved((int)FanPieces.BottomCap))
        {
            dragAndDrop.SetPieceSolved((int)FanPieces.BottomCap, dragAndDrop.GetPieceSolved((int)FanPieces.TopCap));
            dragAndDrop.SetPieceSolved((int)FanPieces.TopCap, true);

        }
        else if (dragAndDrop.GetPieceSolved((int)FanPieces.BottomFan) && dragAndDrop.GetPieceSolved((int)FanPieces.TopCap))
        {
            dragAndDrop.SetPieceSolved((int)FanPieces.TopCap, dragAndDrop.GetPieceSolved((int)FanPieces.BottomCap));
            dragAndDrop.SetPieceSolved((int)FanPieces.BottomCap, true);
        }


        // Rebuilds the side flags from the restored state, because CanDrop reads them and
        // PieceSolved sets them only on live drops.
        if (dragAndDrop.GetPieceSolved((int)FanPieces.TopFan))
        {
           topFanSolved = true;
        }
        if (dragAndDrop.GetPieceSolved((int)FanPieces.BottomFan))
        {
            bottomFanSolved = true;
        }
    }

	public override void ResetPuzzle()
	{
        // Clears only the per-piece keys that LoadPuzzle reads.
        for (int i = 0; i < numPieces; i++)
        {
            SavedGame.Set(this, "pieceSolved" + i, false);
        }
	}

	public override void SavePuzzle()
	{
        // Writes the base save state only once every piece is in; per-piece progress is already
        // saved in PieceSolved.
        if (dragAndDrop.GetAllSolved())
        {
            solved = true;
            BaseSavePuzzle();
        }
	}






	public void SetUpTabletop()
	{
        
        // Captures the pieces' initial transforms once, so later calls redistribute to the same
        // starting spots rather than to wherever pieces were left.
        if (startingLocations == null)
        {
            startingLocations = new TransformOnly[numPieces];
            for (int i = 0; i < numPieces; i++)
            {
                startingLocations[i] = new TransformOnly(fanPieces[i]);
            }
        }
		dragAndDrop.SetTargetLocations(startingLocations, localStagingOffset:new Vector3(0.0f, 0.0005f, 0.0f));
        // Turns the bottom fan and bottom cap targets 180 degrees about forward, so those pieces
        // seat upside down.
        dragAndDrop.dropTargets[(int)FanPieces.BottomFan][0].target.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.forward);
        dragAndDrop.dropTargets[(int)FanPieces.BottomCap][0].target.transform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.forward);
        dragAndDrop.DistributePieces();
        for (int i = 0; i < numPieces; i++)
        {
            // Each piece's first target gets an upward drop normal, and unplaced pieces are moved
            // under the parent of the first puzzle location.
            dragAndDrop.dropTargets[i][0].localDropNormal = Vector3.up;
            if (!dragAndDrop.GetPieceSolved(i))
            {
                dragAndDrop.pieces[i].transform.parent = fanPiecePuzzleLocations[0].transform.parent;
            }
        }

		dragAndDrop.EnableBoxColliders();





    }

	public override void DoActiveUpdate()
	{
		dragAndDrop.ActiveUpdate();
		rotateRing.ActiveUpdate();
	}
    Rotate finalAnimationTop;
    Rotate finalAnimationBottom;
    float finalAnimationRotationalVelocity = 200.0f;
	public override void DoUpdate()
	{
        
        dragAndDrop.Update();
		rotateRing.Update();
        finalAnimationTop.Update();
        finalAnimationBottom.Update();
        // Once a fan reaches the finish speed, its target drops to zero so it coasts down; this
        // needs Rotate to report exactly 200.
        if (finalAnimationTop.CurrentRotationalVelocity == finalAnimationRotationalVelocity)
            finalAnimationTop.desiredRotationalVelocity = 0.0f;
        if (finalAnimationBottom.CurrentRotationalVelocity == finalAnimationRotationalVelocity)
            finalAnimationBottom.desiredRotationalVelocity = 0.0f;
        for (int i = 0; i < numPieces; i++)
        {
            aldaNor_LightingInterface.AttenuateItemShadow(shadowMapping[(FanPieces)i], fanPieces[i].transform);
        }
	}

    void PiecePickedUp(GameObject piece, int pieceIndex)
    {
        // While the bottom cap is carried, both cap targets are turned 180 degrees about up, so it
        // lines up on whichever end it lands; PieceDropped restores identity.
        if (pieceIndex == (int)FanPieces.BottomCap)
        {
            dragAndDrop.dropTargets[(int)FanPieces.BottomCap][0].customRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
            dragAndDrop.dropTargets[(int)FanPieces.TopCap][0].customRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
        }
    }
    void PieceDropped(GameObject piece, int pieceIndex)
    {
        if (pieceIndex == (int)FanPieces.BottomCap)
        {
            dragAndDrop.dropTargets[(int)FanPieces.BottomCap][0].customRotation = Quaternion.identity;
            dragAndDrop.dropTargets[(int)FanPieces.TopCap][0].customRotation = Quaternion.identity;
        }
    }

	void PieceSolved(GameObject piece, int pieceIndex, DropTarget dropTarget)
	{
        SavedGame.Set(this, "pieceSolved" + pieceIndex, true);
        aldaNor_LightingInterface.ShowItemShadow(shadowMapping[(FanPieces)pieceIndex], false);
        // Parenting to the fan makes placed pieces turn with the ring.
        piece.transform.parent = brokenFan.transform;

        // A placed bottom cap keeps the 180-degree turn on whichever target took it.
        if (pieceIndex == (int)FanPieces.BottomCap)
        {
            dropTarget.customRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
        }

        // Keyed on the target rather than the piece.
        if (dropTarget.pieceIndex == (int)FanPieces.TopFan)
        {
            topFanSolved = true;
        }
        else if (dropTarget.pieceIndex == (int)FanPieces.BottomFan)
        {
            bottomFanSolved = true;
        }
	}

    bool CanDrop(GameObject piece, int pieceIndex, DropTarget dropTarget)
    {
        // Build order rules: the axle needs the housing, either fan needs the axle, and a cap
        // needs the fan on that target's end; the housing can always drop. Example: with only the
        // top fan in, the bottom cap may drop on the top-cap target but not on its own.
        if (pieceIndex == (int)FanPieces.Axle)
        {
            return dragAndDrop.GetPieceSolved((int)FanPieces.MotorHousing);
        }
        else if (pieceIndex == (int)FanPieces.TopFan || pieceIndex == (int)FanPieces.BottomFan)
        {
            return dragAndDrop.GetPieceSolved((int)FanPieces.Axle);
        }
        else if (pieceIndex == (int)FanPieces.TopCap || pieceIndex == (int)FanPieces.BottomCap)
        {
            if (dropTarget.pieceIndex == (int)FanPieces.TopCap)
            {
                if (topFanSolved)
                    return true;
            }
            else if (dropTarget.pieceIndex == (int)FanPieces.BottomCap)
            {
                if (bottomFanSolved)
                    return true;
            }
            return false;
        }
        return true;
    }

    void DroppedObjectAnimationDone(GameObject piece, int pieceIndex)
    {
        // Checking here, after the drop animation, lets the last piece settle before the finish
        // starts.
        CheckSolved();
    }

	public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
	{
		// Stops the ring as the camera leaves.
		rotateRing.Stop();
	}
	

    void CheckSolved()
    {
        // Runs only when no piece is still moving; it starts the fans, stops the ring and marks
        // the puzzle solved.
        if (dragAndDrop.GetAllSolved() && dragAndDrop.GetNumMovingObjects() == 0)
        {
            finalAnimationTop.desiredRotationalVelocity = finalAnimationRotationalVelocity;
            finalAnimationBottom.desiredRotationalVelocity = finalAnimationRotationalVelocity;
            rotateRing.desiredRotationalVelocity = 0.0f;
            solved = true;
        }
    }
	


    public override bool GetCameraViewTriggered(CameraView newCameraView, GameObject selectedGameObject)
    {
        // Only selecting the broken fan triggers the camera view change.
        if (selectedGameObject == brokenFan)
        {
            return true;
        }

        return (false);
    }
}
