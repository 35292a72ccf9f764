/*
 * Holds a reference pose and two easing helpers for camera motion; the constructor ignores its
 * arguments, and the per-frame update does nothing unless overridden.
 */
using UnityEngine;

public class CameraMotionBase {
  public Vector3 refPosition;
  public Quaternion refRotation;

  public EaseInOut3 easeInOut_Position;
  public EaseInOut3 easeInOut_Rotation;
  
  public CameraMotionBase(GameObject crf, bool useInitialTheta, bool useInitialPhi, float thetaInitial, float phiInitial) {
    // Initialize variables:
    easeInOut_Position = new EaseInOut3();
    easeInOut_Rotation = new EaseInOut3();
  }

  public virtual void DoFrame_Update(float dx, float dy) {}
}
