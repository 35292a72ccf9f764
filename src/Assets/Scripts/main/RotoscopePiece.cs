/*
 * Wraps a scene object as a puzzle piece that records its current side and, once SetSide has run,
 * derives its solved side from it.
 */
using UnityEngine;

public class RotoscopePiece
{
    public GameObject gameObject;
    public RotoscopeSide side;
    public RotoscopeSide rotatorSide;
    public Material coloredMaterial;

    public RotoscopeSide solvedSide;

    public RotoscopePiece(GameObject _gameObject)
    {
        gameObject = _gameObject;
        side = RotoscopeSide.Unset;
        rotatorSide = RotoscopeSide.Unset;
        // Takes the renderer's second material, so the object needs at least two.
        coloredMaterial = gameObject.renderer.materials[1];
        Utilities.AddMeshCollider(gameObject);
    }

    public void SetSide(RotoscopeSide _side)
    {
        side = _side;
    }

    public void SetSolvedInfo()
    {
        // Ambiguous counts as Right; every other side, Unset included, becomes Left.
        if (side == RotoscopeSide.Right || side == RotoscopeSide.Ambiguous)
        {
            solvedSide = RotoscopeSide.Right;
        }
        else
        {
            solvedSide = RotoscopeSide.Left;
        }
    }
}
