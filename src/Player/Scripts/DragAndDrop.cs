/*
 * Runs drag-and-drop placement for a set of puzzle pieces. Each piece gets drop targets, with
 * entry 0 as its correct location. ActiveUpdate turns press, drag and release input into a
 * pick-up, a hover that steers the piece toward its nearest target, and a drop. The drop either
 * solves the piece on a target or sends it back. Update then animates every piece whose
 * DroppedObject is not done, through an optional staging pose, and keeps a second camera in step
 * that draws only pieces on the drag layer. Solved state lives in piecesSolved plus the
 * pieceToDropTarget map, and SetPieceSolved keeps them in step with each target's availability.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate bool PieceReadyDelegate(GameObject item, int itemIndex);
public delegate void PieceSolvedDelegate(GameObject item, int itemIndex, DropTarget target);
public delegate void DroppedObjectAnimationDoneDelegate(GameObject item, int itemIndex);
public delegate bool CanDropDelegate(GameObject item, int itemIndex, DropTarget target);
public delegate void NearestDropTargetDeterminedDelegate(GameObject item, int itemIndex, DropTarget target);
public delegate void PiecePickedUpDelegate(GameObject item, int itemIndex);
public delegate void PieceDroppedDelegate(GameObject item, int itemIndex);

public class DragAndDrop
{
    #region members
    public int numPieces;
    public GameObject[] pieces;
    public GameObject[] puzzleLocations;
    public List<DropTarget>[] dropTargets;
    public DroppedObject[] droppedObjects;
    public Texture2D[] icons;
    private bool[] piecesSolved;
    public float pickUpDistance;
    public GameObject draggedPiece;
    public int draggedPieceIndex;
    public float desiredDistanceFromCamera;
    public bool draggingPiece;
    public Vector3 initialDragOffset;
    public Vector3 currentDragOffset;
    public Vector3 localScaleAtDragStart;
    public Quaternion rotationAtDragStart;
    public float dragFractionComplete;

    public PieceReadyDelegate PieceReady;
    public PieceSolvedDelegate PieceSolved;
    public DroppedObjectAnimationDoneDelegate DroppedObjectAnimationDone;
    public CanDropDelegate CanDrop;
    public NearestDropTargetDeterminedDelegate NearestDropTargetDetermined;
    public PiecePickedUpDelegate PiecePickedUp;
    public PieceDroppedDelegate PieceDropped;
    /// <summary>
    /// Maps a piece index to the dropTargets index whose first target it occupies, or -1 while the
    /// piece is not placed. SetPieceSolved reads it to free the right target when a piece is
    /// unsolved.
    /// </summary>
    public Dictionary<int, int> pieceToDropTarget = new Dictionary<int, int>();

    public float minDropDistanceThreshold = 0;
    public float maxDropDistanceThreshold = float.MaxValue;
    public float dropAngleThreshold = 85f;
    /// <summary>
    /// Set by the DropDistanceThreshold setter to any nonzero value. While it is set,
    /// SetTargetLocations keeps its hands off the threshold instead of deriving one from the
    /// piece's bounds.
    /// </summary>
    private bool explicitDropDistanceThresholdSet;
    private bool pieceTargetsSet = false;
    private Puzzle parent;
    private GameObject dragAndDropCamera;
    #endregion

    #region constructor
    /// <summary>
    /// Needs at least numPieces entries in _pieces and _puzzleLocations. Each piece starts unsolved
    /// and unmapped, with a done DroppedObject and one target. That target is an empty GameObject
    /// under the piece's parent, whose pose stays unset until SetTargetLocations runs. Creating the
    /// camera here also strips the drag layer from Camera.main's culling mask.
    /// </summary>
    public DragAndDrop(Puzzle _parent, int _numPieces, GameObject[] _pieces, GameObject[] _puzzleLocations)
    {
        parent = _parent;
        numPieces = _numPieces;
        pieces = _pieces;
        puzzleLocations = _puzzleLocations;
        dropTargets = new List<DropTarget>[numPieces];
        piecesSolved = new bool[numPieces];
        droppedObjects = new DroppedObject[numPieces];
        for (int i = 0; i < numPieces; i++)
        {
            piecesSolved[i] = false;
            pieceToDropTarget[i] = -1;
            droppedObjects[i] = new DroppedObject();
            droppedObjects[i].item = pieces[i];
            droppedObjects[i].itemIndex = i;

            DropTarget newDropTarget = new DropTarget();
            newDropTarget.pieceIndex = i;
            newDropTarget.target = new GameObject(pieces[i].name + " Correct Location");
            newDropTarget.target.transform.parent = pieces[i].transform.parent;

            dropTargets[i] = new List<DropTarget>();
            dropTargets[i].Add(newDropTarget);
        }
        CreateCamera();
    }
    #endregion

    public float DropDistanceThreshold
    {
        set 
        { 
            // Zero means derive a threshold per piece; any other value is applied as-is to every
            // piece's first target.
            explicitDropDistanceThresholdSet = (value != 0); 
            for (int i = 0; i < numPieces; i++)
            {
                float actualDropDistanceThreshold = value;
                if (value == 0)
                {
                    // Half the diagonal of the renderer bounds. For example, bounds of size (2, 2,
                    // 1) have magnitude 3, giving a threshold of 1.5.
                    actualDropDistanceThreshold = pieces[i].renderer.bounds.size.magnitude / 2.0f;
                }
                dropTargets[i][0].dropDistanceThreshold = actualDropDistanceThreshold;
            }
        }
    }

    public void SetTargetLocationsToPieceLocations()
    {
        SetTargetLocationsToPieceLocations(Vector3.zero);
    }

    /// <summary>
    /// Captures every piece's current pose as its correct location. ActiveUpdate falls back to this
    /// on its first run if no targets were set, so pieces should be posed as solved before that run
    /// or before calling this.
    /// </summary>
    public void SetTargetLocationsToPieceLocations(Vector3 localStagingOffset)
    {
        TransformOnly[] startingLocations = new TransformOnly[numPieces];
        for (int i = 0; i < numPieces; i++)
        {
            startingLocations[i] = new TransformOnly(pieces[i]);
        }
        SetTargetLocations(startingLocations, localStagingOffset);
    }

    public void SetTargetLocations(TransformOnly[] startingLocations, Vector3 localStagingOffset)
    {
        pieceTargetsSet = true;
        for (int i = 0; i < numPieces; i++)
        {
            DropTarget firstDropTarget = dropTargets[i][0];

            // Each target is reset before its pose is copied in. The offset is stored in the
            // target's local space and later mirrored for dual-sided targets facing away.
            firstDropTarget.Reset();
            startingLocations[i].Set(ref firstDropTarget.target);
            firstDropTarget.localStagingOffset = localStagingOffset;

            if (!explicitDropDistanceThresholdSet)
            {
                // Same half-diagonal rule as the setter, but held between the min and max
                // thresholds. With the default limits of 0 and float.MaxValue, the clamp changes
                // nothing.
                firstDropTarget.dropDistanceThreshold = Mathf.Clamp(pieces[i].renderer.bounds.size.magnitude / 2.0f, minDropDistanceThreshold, maxDropDistanceThreshold);
            }
        }
    }

    /// <summary>
    /// Solved pieces go onto the target they are mapped to; all others go to their puzzle location.
    /// </summary>
    public void DistributePieces()
    {
        for (int i = 0; i < numPieces; i++)
        {
            if (GetPieceSolved(i))
            {
                Transform solvedTarget = dropTargets[pieceToDropTarget[i]][0].target.transform;
                pieces[i].transform.position = solvedTarget.position;
                pieces[i].transform.rotation = solvedTarget.rotation;
            }
            else
            {
                pieces[i].transform.position = puzzleLocations[i].transform.position;
                pieces[i].transform.rotation = puzzleLocations[i].transform.rotation;
                // Copies the piece's scale onto its puzzle location, so ReturnToPuzzleLocation,
                // which animates toward that transform, brings the scale back too.
                puzzleLocations[i].transform.localScale = pieces[i].transform.localScale;
            }
        }
    }

    /// <summary>
    /// Adds disabled trigger colliders. EnableBoxColliders must come after this, or its
    /// GetComponent call finds no BoxCollider.
    /// </summary>
    public void AddBoxColliders()
    {
        for (int i = 0; i < numPieces; i++)
        {
            pieces[i].AddComponent<BoxCollider>();
            pieces[i].GetComponent<BoxCollider>().isTrigger = true;
            pieces[i].GetComponent<BoxCollider>().enabled = false;
        }
    }

    public void EnableBoxColliders()
    {
        for (int i = 0; i < numPieces; i++)
        {
            pieces[i].GetComponent<BoxCollider>().enabled = !GetPieceSolved(i);          
        }
    }

    /// <summary>
    /// The three branches are exclusive, and each one first needs IM.InputConsumed to be false. A
    /// press can start a drag, dragging moves the piece, and release drops it. Each branch that
    /// acts sets the flag.
    /// </summary>
    public void ActiveUpdate()
    {
        if (!pieceTargetsSet)
        {
            SetTargetLocationsToPieceLocations();
        }

        if (!IM.InputConsumed && IM.downThisFrame)
        {
            GameObject potentialTarget = Utilities.GetClickedGameObject(IM.position);

            // Only the first unsolved piece that was clicked is handled. The loop stops at once if
            // PieceReady rejects it or its previous drop animation is still running.
            for (int i = 0; i < numPieces && potentialTarget != null; i++)
            {
                if (!GetPieceSolved(i) && potentialTarget == pieces[i])
                {
                    if (PieceReady != null && !PieceReady(potentialTarget, i))
                    {
                        break;
                    }

                    if (!droppedObjects[i].done)
                    {
                        break;
                    }
                    IM.InputConsumed = true;

                    draggingPiece = true;
                    draggedPieceIndex = i;
                    draggedPiece = pieces[i];

                    // Moves the piece onto the drag layer so only the drag camera renders it while
                    // it is in hand.
                    SetDragLayer(droppedObjects[i]);

                    if (PiecePickedUp != null)
                    {
                        PiecePickedUp(draggedPiece, draggedPieceIndex);
                    }

                    // Records the pick-up pose as the animation end. A drop that fails returns the
                    // piece here, because the failing branch leaves endTransform untouched.
                    droppedObjects[i].endTransform.Set(draggedPiece.transform);

                    Vector3 screenPosition = Camera.main.WorldToScreenPoint(draggedPiece.transform.position);
                    // Calculate the offset between the mouse down position and the current position of the item on the screen
                    initialDragOffset = IM.downPosition - screenPosition;
                    
                    currentDragOffset = initialDragOffset;

                    // Calculate and remember the screen-space z-position of the object so we don't have to keep recalculating it
                    desiredDistanceFromCamera = screenPosition.z;

                    rotationAtDragStart = draggedPiece.transform.rotation;
                    localScaleAtDragStart = draggedPiece.transform.localScale;
                    dragFractionComplete = 0;

                    break;
                }
            }
        }
        else if (!IM.InputConsumed && IM.dragging && draggingPiece)
        {
            IM.InputConsumed = true;

            // Check if the dragged object is hovering on top of an available drop target and, if so, bring it up to the front
            DropTarget nearestDropTarget = null;
            if (CheckNearTarget(draggedPiece, draggedPieceIndex, ref nearestDropTarget))
            {
                if (CanDrop == null || CanDrop(draggedPiece, draggedPieceIndex, nearestDropTarget))
                {
                    // The glow is applied only when the piece is in range and CanDrop, if set,
                    // allows the drop.
                    parent.MakeObjectGlow(draggedPiece);
                }
            }

            // This creates the effect where as the piece is closer to the drop target it will move towards
            // the drop target without doing a snapback animation, 100% of the way there is the equivalent of
            // just passing the target screen position exactly to draggedObject

            Vector3 origin = puzzleLocations[draggedPieceIndex].transform.position;
            Vector3 currentPosition = draggedPiece.transform.position;
            Vector3 target = nearestDropTarget.target.transform.position;
            Vector3 cameraPosition = Camera.main.transform.position;

            Vector3 toOrigin = origin - cameraPosition;
            Vector3 toCurrentPosition = currentPosition - cameraPosition;
            Vector3 toTarget = target - cameraPosition;

            
            
            // Both angles are measured at the camera. angleToTarget is the angular gap between the
            // piece's puzzle location and the target, and angleToCurrentPosition is how far the
            // piece still is from the target.
            float angleToTarget = Vector3.Angle(toOrigin, toTarget);
            
            float angleToCurrentPosition = Vector3.Angle(toTarget, toCurrentPosition);

            // dragFractionComplete is between 0 and 1 and indicates how far complete the drag is,
            // where a value of 1 means we have gotten to the target or we have passed it
            dragFractionComplete = 1.0f - Mathf.Clamp01(angleToCurrentPosition / angleToTarget);

            // Shrinks the grab offset as the piece nears the target. At a fraction of 0.75 the
            // scaled offset is a quarter of the original, so the piece drifts under the pointer
            // and onto the target.
            currentDragOffset = Utilities.Clamp(initialDragOffset * (1 - dragFractionComplete), currentDragOffset);
            
            // Convert the mouse position to world space
            Vector3 newPosition = Camera.main.ScreenToWorldPoint(new Vector3(IM.position.x - currentDragOffset.x, IM.position.y - currentDragOffset.y, desiredDistanceFromCamera));
            // Adjust object position to match the mouse position - the behavior here is that it maintains the object's initial
            // offset from the mouse pointer so that you can "grab" the object at any point when dragging
            draggedPiece.transform.position = newPosition;

            // Blends from the pick-up rotation toward the rotation the target will impose. It
            // reaches that rotation when the fraction reaches 1.
            draggedPiece.transform.rotation = Quaternion.Lerp(rotationAtDragStart, nearestDropTarget.customRotation * nearestDropTarget.target.transform.rotation, dragFractionComplete);
        }
        else if (!IM.InputConsumed && IM.upThisFrame && draggingPiece)
        {
            IM.InputConsumed = true;

            draggingPiece = false;

            if (PieceDropped != null)
            {
                PieceDropped(draggedPiece, draggedPieceIndex);
            }

            // Starts the drop animation from the release pose. Update animates this piece until
            // MoveToLocation marks it done again.
            droppedObjects[draggedPieceIndex].startTime = TimeHelper.time;
            droppedObjects[draggedPieceIndex].startTransform.Set(draggedPiece.transform);
            droppedObjects[draggedPieceIndex].done = false;

            // Check if the dragged object is near a target to decide what drop animation should happen
            DropTarget nearestDropTarget = null;
            if (CheckNearTarget(draggedPiece, draggedPieceIndex, ref nearestDropTarget))
            {
                if (CanDrop == null || CanDrop(draggedPiece, draggedPieceIndex, nearestDropTarget))
                {
                    // The target index is the target's pieceIndex, not the dragged piece's index.
                    // A piece can therefore occupy another piece's correct location when CanDrop
                    // allows it.
                    SetPieceSolved(draggedPieceIndex, true, nearestDropTarget.pieceIndex);
                    // A successful drop takes one second for each leg, first to the staging pose
                    // and then onto the target.
                    droppedObjects[draggedPieceIndex].timePeriod = 1;
                    droppedObjects[draggedPieceIndex].dropTarget = nearestDropTarget;
                    droppedObjects[draggedPieceIndex].stagingTransformActive = true;
                    if (PieceSolved != null)
                    {
                        PieceSolved(draggedPiece, draggedPieceIndex, nearestDropTarget);
                    }

                    return;
                }
            }

            // fall through if CheckNearTarget failed or if it returned true but CanDrop returned false
            droppedObjects[draggedPieceIndex].timePeriod = 0.5f;
            droppedObjects[draggedPieceIndex].dropTarget = null;
            droppedObjects[draggedPieceIndex].stagingTransformActive = false;
        }
    }

    /// <summary>
    /// Animates a piece back to its puzzle location over half a second. No staging pose is used,
    /// and solved state is not changed.
    /// </summary>
    public void ReturnToPuzzleLocation(GameObject piece, int pieceIndex)
    {
        droppedObjects[pieceIndex].item = piece;
        droppedObjects[pieceIndex].itemIndex = pieceIndex;
        droppedObjects[pieceIndex].startTime = TimeHelper.time;
        droppedObjects[pieceIndex].startTransform.Set(piece.transform);
        droppedObjects[pieceIndex].endTransform.Set(puzzleLocations[pieceIndex]);
        droppedObjects[pieceIndex].done = false;
        droppedObjects[pieceIndex].timePeriod = 0.5f;
        droppedObjects[pieceIndex].dropTarget = null;
        droppedObjects[pieceIndex].stagingTransformActive = false;
    }

    public void Update()
    {
        // The drag camera copies the main camera's pose and near plane each frame, so pieces on
        // the drag layer line up with the rest of the scene.
        dragAndDropCamera.transform.position = Camera.main.transform.position;
        dragAndDropCamera.transform.rotation = Camera.main.transform.rotation;
        dragAndDropCamera.camera.nearClipPlane = Camera.main.nearClipPlane;

        bool anyActive = draggingPiece;

        for (int i = 0; i < numPieces; i++)
        {
            if ( ! droppedObjects[i].done)
            {
                anyActive = true;
                MoveToLocation(droppedObjects[i]);
            }
        }

        // The drag camera runs only while a piece is held or any drop animation is still playing.
        dragAndDropCamera.SetActive(anyActive);
    }

    /// <summary>
    /// Runs once per frame for each animating piece. With a target, the end pose is rebuilt every
    /// frame from the target's current transform and custom rotation. The staging pose is the same
    /// pose moved by the local staging offset, and that offset is negated when a dual-sided target
    /// faces away.
    /// </summary>
    private void MoveToLocation(DroppedObject droppedObject)
    {
        if (droppedObject.dropTarget != null)
        {
            droppedObject.endTransform.Set(droppedObject.dropTarget.target.transform);
            droppedObject.endTransform.rotation = droppedObject.dropTarget.customRotation * droppedObject.endTransform.rotation;
            droppedObject.stagingTransform.Set(droppedObject.endTransform);
            if (droppedObject.dropTarget.dualSided && !droppedObject.dropTarget.currentlyFacingPlayer)
            {
                droppedObject.stagingTransform.position = droppedObject.dropTarget.target.transform.TransformPoint(-droppedObject.dropTarget.localStagingOffset);
            }
            else
            {
                droppedObject.stagingTransform.position = droppedObject.dropTarget.target.transform.TransformPoint(droppedObject.dropTarget.localStagingOffset);
            }
        }
        
        TransformOnly targetTransform = droppedObject.endTransform;
        if (droppedObject.stagingTransformActive)
        {
            targetTransform = droppedObject.stagingTransform;
        }

        // Each frame lerps from the current pose by an eased t that runs from 0 at startTime to 1
        // at startTime plus timePeriod. When t reaches 1 the piece lands exactly on the target,
        // the positions match, and the next frame takes the else branch.
        if (droppedObject.item.transform.position != targetTransform.position)
        {
            float t = AnimationCurve.EaseInOut(droppedObject.startTime, 0, droppedObject.startTime + droppedObject.timePeriod, 1).Evaluate(TimeHelper.time);
            droppedObject.item.transform.position = Vector3.Lerp(droppedObject.item.transform.position, targetTransform.position, t);
            droppedObject.item.transform.rotation = Quaternion.Lerp(droppedObject.item.transform.rotation, targetTransform.rotation, t);
            droppedObject.item.transform.localScale = Vector3.Lerp(droppedObject.item.transform.localScale, targetTransform.localScale, t);
        }
        else
        {
            // The piece returns to its original layer as soon as any leg ends, including the
            // staging leg.
            UnsetDragLayer(droppedObject);

            // Ending the staging leg restarts the clock from the staging pose. The next frames
            // then animate onto endTransform, and only that second arrival marks the piece done.
            if (droppedObject.stagingTransformActive)
            {
                droppedObject.stagingTransformActive = false;
                droppedObject.startTime = TimeHelper.time;
                droppedObject.startTransform.Set(droppedObject.stagingTransform);
            }
            else
            {
                droppedObject.done = true;

                if (DroppedObjectAnimationDone != null)
                {
                    DroppedObjectAnimationDone(droppedObject.item, droppedObject.itemIndex);
                }
            }
        }
    }

    public bool GetAllSolved()
    {
        for (int i = 0; i < numPieces; i++)
        {
            if (!GetPieceSolved(i))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Walks the piece's available targets and returns true for the first one in range, setting
    /// dropTarget to it. If none is in range, it returns false, and dropTarget holds the available
    /// target with the smallest angle. dropTarget stays null when no target is available.
    /// </summary>
    private bool CheckNearTarget(GameObject piece, int pieceIndex, ref DropTarget dropTarget)
    {
        dropTarget = null;
        float targetDistance = 0;
        float targetAngle = 0;
        float smallestDropTargetAngle = float.MaxValue;
        bool inRange = false;
        for (int i = 0; i < dropTargets[pieceIndex].Count; i++)
        {
            if (!dropTargets[pieceIndex][i].available)
            {
                continue;
            }
            inRange = CheckNearTarget(piece, pieceIndex, dropTargets[pieceIndex][i], ref targetDistance, ref targetAngle);

            if (inRange)
            {
                dropTarget = dropTargets[pieceIndex][i];
                break;
            }

            if (targetAngle < smallestDropTargetAngle)
            {
                smallestDropTargetAngle = targetAngle;
                dropTarget = dropTargets[pieceIndex][i];
            }
        }

        if (dropTarget != null && NearestDropTargetDetermined != null)
        {
            NearestDropTargetDetermined(piece, pieceIndex, dropTarget);
        }
        return inRange;
    }

    /// <summary>
    /// Proximity is judged against the target's drop normal, turned into world space.
    /// </summary>
    private bool CheckNearTarget(GameObject piece, int pieceIndex, DropTarget dropTarget, ref float targetDistance, ref float targetAngle)
    {
        Utilities.TargetProximityToObject(piece.transform.position, dropTarget.target.transform.position, Utilities.GlobalFromLocalVector(dropTarget.target, dropTarget.localDropNormal), ref targetDistance, ref targetAngle);
        dropTarget.currentlyFacingPlayer = true;
        // For a dual-sided target, an angle above 90° is mirrored, so 150° becomes 30°. The target
        // is then marked as facing away, which makes MoveToLocation stage on the opposite side.
        if (dropTarget.dualSided && targetAngle > 90)
        {
            targetAngle = 180f - targetAngle; // flip so offset is towards the camera
            dropTarget.currentlyFacingPlayer = false;
        }

        // Both limits are strict, so a distance equal to the threshold is out of range, and so is
        // an angle equal to dropAngleThreshold.
        return (targetDistance < dropTarget.dropDistanceThreshold && targetAngle < dropAngleThreshold);
    }

    /// <summary>
    /// Counts pieces whose drop or return animation has not finished.
    /// </summary>
    public int GetNumMovingObjects()
    {
        int count = 0;

        for (int i = 0; i < numPieces; i++)
        {
            if (!droppedObjects[i].done)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Solves a piece onto its own correct location.
    /// </summary>
    public void SetPieceSolved(int pieceIndex, bool solved)
    {
        SetPieceSolved(pieceIndex, solved, pieceIndex);
    }

    public void SetPieceSolved(int pieceIndex, bool solved, int targetIndex)
    {
        piecesSolved[pieceIndex] = solved;
        // The piece's collider is disabled while solved, so a click on it no longer hits it.
        if (pieces[pieceIndex].collider != null)
        {
            pieces[pieceIndex].collider.enabled = !solved;
        }
        if (solved)
        {
            // Only the first entry of the target list is marked taken. The map records where the
            // piece went, so unsolving can free that same target.
            dropTargets[targetIndex][0].available = false;
            dropTargets[targetIndex][0].indexOfCurrentPiece = pieceIndex;
            pieceToDropTarget[pieceIndex] = targetIndex;
        }
        else
        {
            // Only do this if it had been correctly positioned
            if (pieceToDropTarget[pieceIndex] != -1)
            {
                dropTargets[pieceToDropTarget[pieceIndex]][0].available = true;
                dropTargets[pieceToDropTarget[pieceIndex]][0].indexOfCurrentPiece = -1;
                pieceToDropTarget[pieceIndex] = -1;
            }
        }
    }

    public bool GetPieceSolved(int pieceIndex)
    {
        return piecesSolved[pieceIndex];
    }

    /// <summary>
    /// Records only the root object's layer. UnsetDragLayer restores that one layer to the root and
    /// every descendant.
    /// </summary>
    private void SetDragLayer(DroppedObject droppedObject)
    {
        droppedObject.originalLayer = droppedObject.item.layer;
        SetDragLayerRecursively(droppedObject.item, Constants.DraggedObjectLayer);
    }

    public void UnsetDragLayer(DroppedObject droppedObject)
    {
        SetDragLayerRecursively(droppedObject.item, droppedObject.originalLayer);
    }

    private void SetDragLayerRecursively(GameObject parent, int layer)
    {
        parent.layer = layer;
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            SetDragLayerRecursively(parent.transform.GetChild(i).gameObject, layer);
        }
    }

    private void CreateCamera()
    {
        // Clears the drag layer's bit from the main camera's culling mask.
        Camera.main.cullingMask &= ~(1 << Constants.DraggedObjectLayer); // Make the main camera render everything except the drag layer, so dragged pieces have their own camera
        dragAndDropCamera = new GameObject();
        dragAndDropCamera.SetActive(false);
        dragAndDropCamera.name = "DragAndDrop Camera";
        Camera camera = dragAndDropCamera.AddComponent<Camera>();
        camera.depth = 0;
        // The drag camera clears only depth, so its pass keeps the colour drawn before it, and it
        // renders just the drag layer.
        camera.clearFlags = CameraClearFlags.Depth;
        camera.cullingMask = (1 << Constants.DraggedObjectLayer);
    }
}
