using UnityEngine;

public class DropTarget
{
    // Public variables
    public GameObject target; // Also serves as a unique identifier
    public Vector3 localStagingOffset = Vector3.zero; // Staging position relative to local space of the target
    public Quaternion customRotation = Quaternion.identity; // Object will rotate to this orientation upon moving to the target
    public Vector3 localDropNormal = Vector3.forward; // What is the local normal when dropped
    public bool available = true; // Is the target available
    public int indexOfCurrentPiece = -1; // Piece index of the piece currently placed here
    public int pieceIndex; // The piece index of the item that can go in this location, required so only certain pieces can go in certain locations
    public bool dualSided; // Should this target be dual sided, assumed to be a quad if true
    public bool currentlyFacingPlayer; // Assumes a two sided DropTarget
    public float dropDistanceThreshold; // The distance in which the piece should have to be within the drop area based on local +ve forward of the drop target

    public void Reset()
    {
        customRotation = Quaternion.identity;
        available = true;
        indexOfCurrentPiece = -1;
    }
}
