/*
 * A placement target whose object's starting pose becomes its correct resting pose.
 * CheckNearTarget tests a drop against that pose in the required camera view. On success it moves
 * the object to a staging point offset from the rest pose, and Update then eases it into place
 * over one second. Each state change goes through SetState, which notifies StateChange.
 */
using UnityEngine;

public class DropTargetSimple
{
    public GameObject gameObject;
    public int itemIndex;
    public State state;
    public CameraView requiredCameraView;

    public Vector3 dropNormal = Vector3.forward;
    public TransformOnly dropTransform;
    public float dropDistanceThreshold;
    public float dropAngleThreshold = 90f;
    public Vector3 localStagingOffset = Vector3.zero;
    public GameObject endGameObject;

    const float stageToEndPeriod = 1.0f;
    float startTime;

    public delegate void StateChangeDelegate(DropTargetSimple dropTarget);
    public StateChangeDelegate StateChange;

    /// <summary>
    /// The object's current position and rotation are taken as the end pose, so construct this
    /// while the object sits where it belongs.
    /// </summary>
    public DropTargetSimple(GameObject _gameObject, int _itemIndex, Vector3 _localStagingOffset, StateChangeDelegate _StateChange, CameraView _requiredCameraView)
    {
        Init(_gameObject, _itemIndex, _gameObject.transform.position, _gameObject.transform.rotation, _localStagingOffset, _StateChange, _requiredCameraView);
    }

    public void Init(GameObject _gameObject, int _itemIndex, Vector3 endPosition, Quaternion endRotation, Vector3 _localStagingOffset, StateChangeDelegate _StateChange, CameraView _requiredCameraView)
    {
        gameObject = _gameObject;
        itemIndex = _itemIndex;
        localStagingOffset = _localStagingOffset;
        StateChange = _StateChange;
        requiredCameraView = _requiredCameraView;

        // A separate marker under the same parent holds the end pose, so the object can be moved
        // to staging without losing that pose.
        endGameObject = new GameObject(gameObject + " Correct Location");
        endGameObject.transform.parent = gameObject.transform.parent;
        endGameObject.transform.position = endPosition;
        endGameObject.transform.rotation = endRotation;

        dropTransform = new TransformOnly(endGameObject);
        // This is half the bounds diagonal; for example, a 2×2×1 box has a diagonal of 3, so a
        // drop must land within 1.5 units.
        dropDistanceThreshold = gameObject.renderer.bounds.size.magnitude / 2f;
    }

    public enum State
    {
        Empty,
        Dropped,
        Inserting,
        Done,
    }

    public bool CheckNearTarget()
    {
        Debug.Log("Current view: " + CameraViewManager.instance.currentCameraView + ", required: " + requiredCameraView);
        if (CameraViewManager.instance.currentCameraView != requiredCameraView)
            return false;

        // Starting at float.MaxValue makes the test fail unless TargetProximity writes back a
        // smaller distance.
        float distance = float.MaxValue;
        float angle = 0;
        Utilities.TargetProximity(IM.position, dropTransform.position, Utilities.GlobalFromLocalVector(endGameObject, dropNormal), ref distance, ref angle);
        bool result = distance < dropDistanceThreshold && angle < dropAngleThreshold;

        if (result)
        {
            // Dropped and Inserting are set back to back, so StateChange fires twice in one
            // successful call.
            SetState(State.Dropped);
            PositionAtStage();
            startTime = TimeHelper.time;
            SetState(State.Inserting);
        }

        return result;
    }

    public void PositionAtStage()
    {
        gameObject.transform.position = endGameObject.transform.TransformPoint(localStagingOffset);
        gameObject.transform.rotation = endGameObject.transform.rotation;
        gameObject.SetActive(true);
    }

    public void Update()
    {
        if (state == State.Inserting)
        {
            Vector3 stagingPosition = endGameObject.transform.TransformPoint(localStagingOffset);

            // The fraction is elapsed seconds over a one-second period; for example, 0.5 s elapsed
            // gives t = 0.5. It is clamped for the lerp but checked unclamped for completion.
            float t = (TimeHelper.time - startTime) / stageToEndPeriod;
            gameObject.transform.position = Vector3.Lerp(stagingPosition, endGameObject.transform.position, Functions.EaseInOut(Mathf.Clamp01(t)));

            if (t >= 1.0f)
                SetState(State.Done);
        }
    }

    public void SetState(State _state)
    {
        state = _state;
        if (StateChange != null)
            StateChange(this);
    }
}
