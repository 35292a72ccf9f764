using UnityEngine;

// Camera track through a list of control points.
// The last control point is the destination; with an end control point distance, the one before it
// sits that far back along the destination's view direction, so the camera arrives looking forward.
public class zK_Spline
{
	public enum SplineType
	{
		CatmullRom,
		Bezier
	}

	public Vector3[] controlPointVectors;

	SplineType splineType;
	float endControlPointDistance;
	bool hasEndControlPoint;

	const int gizmoSteps = 50;

	public zK_Spline(GameObject[] controlPoints, SplineType _splineType)
		: this(GetPositions(controlPoints), _splineType, 0, false)
	{
	}

	public zK_Spline(GameObject[] controlPoints, SplineType _splineType, float _endControlPointDistance)
		: this(GetPositions(controlPoints), _splineType, _endControlPointDistance, true)
	{
	}

	public zK_Spline(Vector3[] controlPoints, SplineType _splineType, float _endControlPointDistance)
		: this(controlPoints, _splineType, _endControlPointDistance, true)
	{
	}

	zK_Spline(Vector3[] controlPoints, SplineType _splineType, float _endControlPointDistance, bool useEndControlPoint)
	{
		splineType = _splineType;
		endControlPointDistance = _endControlPointDistance;
		// a zero distance would put the end control point on the destination
		hasEndControlPoint = useEndControlPoint && endControlPointDistance > 0;

		int extra = hasEndControlPoint ? 2 : 1;
		controlPointVectors = new Vector3[controlPoints.Length + extra];
		for(int i = 0; i < controlPoints.Length; i++)
		{
			controlPointVectors[i] = controlPoints[i];
		}

		// until RunSpline gives the destination, the track ends on its last point
		Vector3 last = controlPoints.Length > 0 ? controlPoints[controlPoints.Length - 1] : Vector3.zero;
		for(int i = controlPoints.Length; i < controlPointVectors.Length; i++)
		{
			controlPointVectors[i] = last;
		}
	}

	static Vector3[] GetPositions(GameObject[] controlPoints)
	{
		if(controlPoints == null)
		{
			return new Vector3[0];
		}
		Vector3[] positions = new Vector3[controlPoints.Length];
		for(int i = 0; i < controlPoints.Length; i++)
		{
			positions[i] = controlPoints[i].transform.position;
		}
		return positions;
	}

	// Make the track end at the destination, arriving along its view direction
	public void RunSpline(Vector3 destinationPosition, Quaternion destinationRotation)
	{
		int last = controlPointVectors.Length - 1;
		controlPointVectors[last] = destinationPosition;
		if(hasEndControlPoint)
		{
			controlPointVectors[last - 1] = destinationPosition - destinationRotation * Vector3.forward * endControlPointDistance;
		}
	}

	public Vector3 Evaluate(float t)
	{
		t = Mathf.Clamp01(t);
		if(controlPointVectors.Length == 1)
		{
			return controlPointVectors[0];
		}
		if(splineType == SplineType.Bezier)
		{
			return EvaluateBezier(t);
		}

		int segment;
		float s;
		GetSegment(t, out segment, out s);
		Vector3 p0 = GetPoint(segment - 1);
		Vector3 p1 = GetPoint(segment);
		Vector3 p2 = GetPoint(segment + 1);
		Vector3 p3 = GetPoint(segment + 2);

		return 0.5f * ((2 * p1) +
			(p2 - p0) * s +
			(2 * p0 - 5 * p1 + 4 * p2 - p3) * s * s +
			(3 * p1 - p0 - 3 * p2 + p3) * s * s * s);
	}

	// Derivative with respect to t over the whole track
	public Vector3 EvaluateDeriv(float t)
	{
		t = Mathf.Clamp01(t);
		if(controlPointVectors.Length == 1)
		{
			return Vector3.zero;
		}
		if(splineType == SplineType.Bezier)
		{
			return EvaluateBezierDeriv(t);
		}

		int segment;
		float s;
		GetSegment(t, out segment, out s);
		Vector3 p0 = GetPoint(segment - 1);
		Vector3 p1 = GetPoint(segment);
		Vector3 p2 = GetPoint(segment + 1);
		Vector3 p3 = GetPoint(segment + 2);

		Vector3 deriv = 0.5f * ((p2 - p0) +
			(2 * p0 - 5 * p1 + 4 * p2 - p3) * 2 * s +
			(3 * p1 - p0 - 3 * p2 + p3) * 3 * s * s);
		return deriv * (controlPointVectors.Length - 1);
	}

	void GetSegment(float t, out int segment, out float s)
	{
		int numSegments = controlPointVectors.Length - 1;
		float u = t * numSegments;
		segment = Mathf.Min(Mathf.FloorToInt(u), numSegments - 1);
		s = u - segment;
	}

	// Control point i, with the ends mirrored for the points before the first and after the last
	Vector3 GetPoint(int i)
	{
		int last = controlPointVectors.Length - 1;
		if(i < 0)
		{
			return 2 * controlPointVectors[0] - controlPointVectors[1];
		}
		if(i > last)
		{
			return 2 * controlPointVectors[last] - controlPointVectors[last - 1];
		}
		return controlPointVectors[i];
	}

	Vector3 EvaluateBezier(float t)
	{
		return DeCasteljau((Vector3[])controlPointVectors.Clone(), t);
	}

	// the derivative is the Bezier curve of the scaled differences
	Vector3 EvaluateBezierDeriv(float t)
	{
		int degree = controlPointVectors.Length - 1;
		Vector3[] points = new Vector3[degree];
		for(int i = 0; i < degree; i++)
		{
			points[i] = (controlPointVectors[i + 1] - controlPointVectors[i]) * degree;
		}
		return DeCasteljau(points, t);
	}

	// the Bezier curve of the points at t; the array is used up
	static Vector3 DeCasteljau(Vector3[] points, float t)
	{
		for(int n = points.Length - 1; n > 0; n--)
		{
			for(int i = 0; i < n; i++)
			{
				points[i] = Vector3.Lerp(points[i], points[i + 1], t);
			}
		}
		return points[0];
	}

	public void DoFrame_OnDrawGizmos()
	{
		if(controlPointVectors.Length == 0)
		{
			return;
		}

		Gizmos.color = Color.yellow;
		for(int i = 0; i < controlPointVectors.Length; i++)
		{
			Gizmos.DrawWireSphere(controlPointVectors[i], 0.05f);
		}

		Gizmos.color = Color.white;
		Vector3 previous = Evaluate(0);
		for(int i = 1; i <= gizmoSteps; i++)
		{
			float t = (float)i / gizmoSteps;
			Vector3 point = Evaluate(t);
			Gizmos.DrawLine(previous, point);
			previous = point;
		}

		// tangents
		Gizmos.color = Color.green;
		for(int i = 0; i <= gizmoSteps; i += 5)
		{
			float t = (float)i / gizmoSteps;
			Gizmos.DrawRay(Evaluate(t), EvaluateDeriv(t).normalized * 0.25f);
		}
	}
}
