using UnityEngine;

public class zB_ChapterCameraTransitions : MonoBehaviour
{
    // Current spline camera path being followed
    protected zK_Spline activeSpline;
    protected zK_Spline[] splines;

    //Active Camera Track Spline Index
    protected int cameraTrackIndex;

    //Camera start position    
    protected Vector3 cameraStartPosition;

    //Camera start rotation
    protected Quaternion cameraStartRotation;
    
    //Destination position
    protected Vector3 destinationPosition;

    //Destination rotation
    protected Quaternion destinationRotation;

    //Current position
    private Vector3 currentPosition;

    //Current rotation
    private Quaternion currentRotation;

    //Test
    public Vector3 temp;
    
	public virtual void SetActiveSpline(int _cameraTrackIndex, Vector3 _destinationPosition, Quaternion _destinationRotation)
    {
        cameraTrackIndex = _cameraTrackIndex;
        activeSpline = splines[cameraTrackIndex];

        //Set Start & End Positions and Rotations
        cameraStartPosition = Camera.main.transform.position;
        cameraStartRotation = Camera.main.transform.rotation;
        destinationPosition = _destinationPosition;
        destinationRotation = _destinationRotation;

        //Calculate Control Points
        activeSpline.RunSpline(destinationPosition, destinationRotation);
    }

    public void GetCameraTransform(float t)
    {
        GetCameraTransformFromSpline(t, ref currentPosition, ref currentRotation);
        Camera.main.transform.position = currentPosition;
        UpdateCameraRotation(t);
    }

    public virtual void GetCameraTransformFromSpline(float t, ref Vector3 position, ref Quaternion rotation)
    {
        //Overriden
    }

    public virtual void InitSplineArray()
    {
        //Overriden
    }

    public void OnDrawGizmos()
    {
        if (activeSpline != null)
        {
            // Ask the spline to draw its tangents.
            activeSpline.DoFrame_OnDrawGizmos();
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(temp, 0.1f);
    }

    //Smooth camera orientation
    public virtual void UpdateCameraRotation(float t)
    {
        //Base Slerp
        Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, 
                                                          currentRotation,
                                                          Time.deltaTime + Functions.EaseInOut(t) * 1f);
    }
}
