/*
 * Moves the camera along one of four Catmull-Rom splines, one per scene transition, each built
 * from a control-point array set in the Inspector. Start builds all four into the base class's
 * splines array. GetCameraTransformFromSpline picks a spline by cameraTrackIndex, places the
 * camera at the point for t and faces it along the curve. UpdateCameraRotation overrides the base
 * rotation only for the dock-to-sub track.
 */
using UnityEngine;

public class zK_Chapter5CameraTransitions : zB_ChapterCameraTransitions
{	
    public enum CameraTrack
    {
        HutToDock = 0,
        DockToSub = 1,
        SubToLadder = 2,
        LadderToView = 3
    }
    // Control points: Hut->Dock
    public GameObject[] cpHut2Dock;

    // Control points: Dock->Sub
    public GameObject[] cpDock2Sub;

    // Control points: Sub->Ladder
    public GameObject[] cpSub2Ladder;

    // Control points: Ladder->View
    public GameObject[] cpLadder2View;


    protected zK_Spline splineHut2Dock;
    protected zK_Spline splineDock2Sub;
    protected zK_Spline splineSub2Ladder;
    protected zK_Spline splineLadder2View;

    public void Start()
    {
        InitSplineArray();
    }

    // Control points
    public override void InitSplineArray()
    {
        // The array order matches the CameraTrack values 0 to 3, so cameraTrackIndex selects the
        // same path here and in the base class.
        splines = new zK_Spline[] {
                splineHut2Dock = new zK_Spline(cpHut2Dock, zK_Spline.SplineType.CatmullRom),
                splineDock2Sub = new zK_Spline(cpDock2Sub, zK_Spline.SplineType.CatmullRom, 0.0f),
				splineSub2Ladder = new zK_Spline(cpSub2Ladder, zK_Spline.SplineType.CatmullRom, 1.5f),
                splineLadder2View = new zK_Spline(cpLadder2View, zK_Spline.SplineType.CatmullRom)
            };
    }

    public override void GetCameraTransformFromSpline(float t, ref Vector3 position, ref Quaternion rotation)
    {
        // An index outside 0 to 3 matches no case, so position and rotation keep the values the
        // caller passed in.
        CameraTrack track = (CameraTrack)cameraTrackIndex;
        Vector3 derivative = Vector3.zero;

        switch (track)
        {
            case CameraTrack.HutToDock:
                position = splineHut2Dock.Evaluate(t);
                derivative = splineHut2Dock.EvaluateDeriv(t);
                // Looking along the spline's derivative keeps the camera facing its direction of
                // travel at t.
                rotation = Quaternion.LookRotation(derivative);
                break;
            case CameraTrack.DockToSub:
                position = splineDock2Sub.Evaluate(t);
                derivative = splineDock2Sub.EvaluateDeriv(t);
                rotation = Quaternion.LookRotation(derivative);
                break;
            case CameraTrack.SubToLadder:
                position = splineSub2Ladder.Evaluate(t);
                derivative = splineSub2Ladder.EvaluateDeriv(t);
                rotation = Quaternion.LookRotation(derivative);
                break;
            case CameraTrack.LadderToView:
                position = splineLadder2View.Evaluate(t);
                derivative = splineLadder2View.EvaluateDeriv(t);
                rotation = Quaternion.LookRotation(derivative);
                break;
        }
    }
    
    // Given a ratio along the path, return lerped quaternion
    public override void UpdateCameraRotation(float t)
    {
        // On the dock-to-sub track, rotation ignores the spline and eases from cameraStartRotation
        // to destinationRotation, so t of 0.5 gives the eased halfway blend.
        if (cameraTrackIndex == (int)CameraTrack.DockToSub)
        {
            Camera.main.transform.rotation = Quaternion.Slerp(cameraStartRotation, destinationRotation, Functions.EaseInOut(t));
        }
        else
        {
             base.UpdateCameraRotation(t);           
        }
    }
}
