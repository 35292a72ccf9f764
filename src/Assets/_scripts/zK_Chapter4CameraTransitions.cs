/*
 * Moves the camera between rooms along one of five splines, picked by casting the inherited
 * cameraTrackIndex to CameraTrack. The camera is placed at the spline's position for a parameter t
 * and faces along its derivative. Start builds the splines from Inspector control-point objects.
 * The stair track instead gets generated points: a straight lead-in followed by a rising spiral.
 * Before handing over to the base class, SetActiveSpline stretches the stair spline's
 * second-to-last control point. On the stairs the camera also gets a yaw ramp and, over the last
 * tenth of t, blends into destinationRotation.
 */
using UnityEngine;
using System.Collections;

public class zK_Chapter4CameraTransitions : zB_ChapterCameraTransitions
{	
	public enum CameraTrack {
		LivingRoomToKitchen = 0,
		KitchenToLab = 1,
		LabToLibrary = 2,
		LibraryToStairs = 3,
		AscendStairs = 4
	}
	
	// Control points: Living Room->Kitchen
	public GameObject[] cpLivingRoom2Kitchen;
	
	// Control points: Kitchen->Lab
	public GameObject[] cpKitchen2Lab;
	
	// Control points: Lab->Library
	protected float lab2LibraryEndControlPointDistance = 3.0f;
	public GameObject[] cpLab2Library;
	
	// Control points: Library->Stairs
	public GameObject[] cpLibrary2Stairs;
		
	// Control points: Ascend Stairs
	public GameObject[] cpAscendStairs;
	protected float ascendStairsEndControlPointDistance = 0.0f;
		
	protected zK_Spline splineLivingRoom2Kitchen;
	protected zK_Spline splineKitchen2Lab;
	protected zK_Spline splineLab2Library;
	protected zK_Spline splineLibrary2Stairs;
	protected zK_Spline splineAscendStairs;
		
	private Vector3 originalSecondToLast = Vector3.zero;
	private Quaternion topOfStairs;
		
	public void Start ()
	{
		InitSplineArray();
	}
				
	// Control points
	public override void InitSplineArray ()
	{
		// Each spline is stored both in the inherited splines array, listed in CameraTrack order,
		// and in its own field, which the switch and SetActiveSpline use by name.
		splines = new zK_Spline[] {
				splineLivingRoom2Kitchen = new zK_Spline(cpLivingRoom2Kitchen, zK_Spline.SplineType.CatmullRom),
				splineKitchen2Lab = new zK_Spline(cpKitchen2Lab, zK_Spline.SplineType.Bezier, 4.0f),
				splineLab2Library = new zK_Spline(cpLab2Library, zK_Spline.SplineType.Bezier, 4.0f),
				splineLibrary2Stairs = new zK_Spline(cpLibrary2Stairs, zK_Spline.SplineType.CatmullRom),
				splineAscendStairs = new zK_Spline(ComputeSpiralStaircaseControlPoints(cpAscendStairs), zK_Spline.SplineType.CatmullRom, ascendStairsEndControlPointDistance)			
			};
	}
	
	public override void GetCameraTransformFromSpline (float t, ref Vector3 position, ref Quaternion rotation)
	{
		CameraTrack track = (CameraTrack)cameraTrackIndex;
		Vector3 derivative = Vector3.zero;
			
		switch (track)
		{
		case CameraTrack.LivingRoomToKitchen:
			position = splineLivingRoom2Kitchen.Evaluate(t);
			derivative = splineLivingRoom2Kitchen.EvaluateDeriv(t);
			rotation = Quaternion.LookRotation(derivative);
			break;
		case CameraTrack.KitchenToLab:
			position = splineKitchen2Lab.Evaluate(t);
			derivative = splineKitchen2Lab.EvaluateDeriv(t);
			rotation = Quaternion.LookRotation(derivative);
			break;
		case CameraTrack.LabToLibrary:
			position = splineLab2Library.Evaluate(t);
			derivative = splineLab2Library.EvaluateDeriv(t);
			rotation = Quaternion.LookRotation(derivative);
			break;
		case CameraTrack.LibraryToStairs:
			position = splineLibrary2Stairs.Evaluate(t);
			derivative = splineLibrary2Stairs.EvaluateDeriv(t);
			rotation = Quaternion.LookRotation(derivative);
			break;
		case CameraTrack.AscendStairs:
			position = splineAscendStairs.Evaluate(t);
				
			derivative = splineAscendStairs.EvaluateDeriv(t);
			// Multiplying by -0.0f makes the vertical component zero for every t, so the stair
			// view stays level while the position climbs.
			derivative.y = Mathf.Clamp01(t / 0.15f) * -0.0f;
                
            // For t from 0.9 to 1, (t - 0.9) * 10 gives a 0–1 blend, e.g. t = 0.95 lands halfway
            // between the last stored stair rotation and destinationRotation.
            if (t > 0.9f)
            {
			    rotation = Quaternion.Slerp(topOfStairs, destinationRotation, (t - 0.9f) * 10);
            }
            else
            {
                // Yaw offset ramps from 0 to 60 degrees over the first 15% of t (t = 0.075 gives
                // 30 degrees), then holds at 60.
                rotation = Quaternion.AngleAxis(Mathf.Clamp01(t / 0.15f) * 60, Vector3.up) * Quaternion.LookRotation(derivative);

                // Store rotation for end of spline, so we can smoothly transition into the destination camera
                topOfStairs = rotation;
            }
			break;
		}
	}
		
	/// <summary>
	/// Needs at least four objects: [0] and [1] bound the lead-in, [2] gives the spiral centre in x
	/// and z, and [3] the height where the spiral stops.
	/// </summary>
	protected Vector3[] ComputeSpiralStaircaseControlPoints (GameObject[] cpAscendStairs)
	{
		float angleStep = 10;
		float yStep = 0.005f;
		ArrayList spiralPoints = new ArrayList();
			
		// First segment - straight lead into spiral
		int segments = 10;
		for (int i = 0; i < segments; i++)
		{
			// t runs 0 to 1 inclusive over 10 points, so the lead-in ends exactly on
			// cpAscendStairs[1], where the spiral starts.
			float t = (float)i / (float)(segments-1);
			spiralPoints.Add(cpAscendStairs[0].transform.position * (1-t)  + cpAscendStairs[1].transform.position * (t));
		}
			
		// Add spiral until round top of stairs
		Vector3 initialPoint = cpAscendStairs[1].transform.position;
		Vector3 center = cpAscendStairs[2].transform.position;
		center.y = initialPoint.y;
		float yEnd = cpAscendStairs[3].transform.position.y;
		// Each pass turns 10 degrees about the vertical through the centre and rises 0.005 * 10 =
		// 0.05, so a climb of 1.0 takes 20 steps, or 200 degrees; the centre follows the new
		// height so the radius stays horizontal.
		while (center.y < yEnd)
		{
			Vector3 stepVector = initialPoint - center;
			Vector3 newPoint = Quaternion.AngleAxis(angleStep, Vector3.up) * stepVector + center;
			newPoint.y += yStep*angleStep;
				
			spiralPoints.Add(newPoint);
				
			initialPoint = newPoint;
			center.y = initialPoint.y;
		}
			
		// Convert array list to Vector3 Array
		Vector3 [] vPointsStairs = new Vector3[spiralPoints.Count];
		for (int i = 0; i < spiralPoints.Count; i++) {
			vPointsStairs[i] = (Vector3)spiralPoints[i];
		}
		return vPointsStairs;
	}
	
	
	public override void SetActiveSpline (int _cameraTrackIndex,
		Vector3 destinationPosition,
		Quaternion destinationRotation) 
	{
		// Hack to keep initial destination for reconstruction of last control point, since we twiddle it
		// each time this function is invoked
		if (_cameraTrackIndex == (int)CameraTrack.AscendStairs)
		{
			// Vector3.zero marks the first call, which saves the unmodified point; later calls
			// restore it before stretching, so the stretch does not compound.
			if (originalSecondToLast == Vector3.zero)
			{
				originalSecondToLast = splineAscendStairs.controlPointVectors[splineAscendStairs.controlPointVectors.Length-2];		
			}
			else
			{
				splineAscendStairs.controlPointVectors[splineAscendStairs.controlPointVectors.Length-2] = originalSecondToLast;				
			}
			Vector3 v1 = splineAscendStairs.controlPointVectors[splineAscendStairs.controlPointVectors.Length-2];
			Vector3 v0 = splineAscendStairs.controlPointVectors[splineAscendStairs.controlPointVectors.Length-3];
			// Pushes the point ten segment lengths further along the last segment; v0 = (0,0,0),
			// v1 = (1,0,0) gives (11,0,0).
			temp = v1 + (v1 - v0) * 10.0f;
			splineAscendStairs.controlPointVectors[splineAscendStairs.controlPointVectors.Length-2] = temp;			
		}
				
		base.SetActiveSpline (_cameraTrackIndex,
			destinationPosition,
			destinationRotation);
	}
}
