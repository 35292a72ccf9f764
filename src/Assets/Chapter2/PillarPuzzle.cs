/*
 * A puzzle that counts as solved from the start and, when loaded while the camera shows its
 * default view, places the drone at the orbit object's position.
 */
using UnityEngine;

public class PillarPuzzle : Puzzle {
    public GameObject droneOrbitTransform;
    public GameObject drone;

    public override void DoStart() {
        // No player input is needed for this puzzle to count as solved.
        solved = true;
    }


    public override void LoadPuzzle() {
        // If we're looking at the panel the drone should float in that position
        if (CameraViewManager.instance.currentCameraView == defaultCameraView) {
            drone.transform.position = droneOrbitTransform.transform.position;
        }
    }


    public override void StartEntering(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType) {
        if (DroneBehavior.instance == null || zoomType != ZoomType.ZoomIn) {
            return;
        }
    }
}
