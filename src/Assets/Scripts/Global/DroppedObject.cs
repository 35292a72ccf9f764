/*
 * Holds per-drop data for one item: start, staging and end transforms, timing, the target and
 * item, and backed-up values for staging and layer.
 */
using UnityEngine;

public class DroppedObject
{
    public TransformOnly startTransform = new TransformOnly();
    public TransformOnly stagingTransform = new TransformOnly();
    public TransformOnly endTransform = new TransformOnly();
    public float startTime, timePeriod;
    /// <summary>
    /// Starts true, so a fresh instance reads as finished.
    /// </summary>
    public bool done = true;
    public DropTarget dropTarget;
    public GameObject item;
    public int itemIndex;

    #region Backup Variables
    public bool stagingTransformActive;
    public int originalLayer;
    #endregion
}
