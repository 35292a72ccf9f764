using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws an arc as a chain of quads that face the camera. The path and the material for each
/// segment are rebuilt once per _arcTimeDuration, and the stored result is redrawn on every call in
/// between.
/// </summary>
public class EnergyArc 
{
	// Data members
	public Material[] material_Arcs;
	public Mesh mesh;
	public float startTime = 0.0f;
	public List <Vector3>  arcNodes = null;
    public Material[] arcMaterials = null;
	
	// Constructor
	public EnergyArc (Material[] _material_Arcs, Mesh _mesh) {
		material_Arcs = _material_Arcs;
		mesh = _mesh;
	}
	public void Render(Vector3 position_Start, Vector3 position_End, float bendFactor, float yScale, float _arcTimeDuration)
    {
		// startTime begins at 0, so arcNodes and arcMaterials stay null until TimeHelper.time
		// first exceeds the duration. The null check below skips drawing until then.
		if (TimeHelper.time - startTime > _arcTimeDuration)
        {
			startTime = TimeHelper.time;
			
			// Update the energy arc to have a different path
			arcNodes = DetermineNodesForArcPath(position_Start, position_End, bendFactor);
            
            // Randomly jitter
            JitterArcNodes(ref arcNodes);
            
            // Create a new array of materials when there is none yet or the number of segments changed
            if (arcMaterials == null || arcMaterials.Length != arcNodes.Count - 1)
            {
                // N nodes give N-1 quads, so there is one material per segment. The array is
                // reused while the node count stays the same.
                arcMaterials = new Material[arcNodes.Count - 1];
            }

            for (int i = 0; i < arcMaterials.Length; i++)
            {
                arcMaterials[i] = material_Arcs[Random.Range(0, material_Arcs.Length)];
            }
		}

        // Draw the energy arc
        if (arcNodes != null && arcMaterials != null)
        {
            for (int i = 1; i < arcNodes.Count; i++)
            {
                RenderQuadBetweenTwoPoints(arcNodes[i - 1], arcNodes[i], yScale, arcMaterials[i-1]);
            }
        }
	}
	
    protected void JitterArcNodes(ref List<Vector3> nodes)
    {
        // Skip the first and last element
        for (int i = 1; i < arcNodes.Count - 1; i++)
        {
            // Only inner nodes move, by up to 0.1 units each, so the arc stays pinned to its start
            // and end.
            nodes[i] = nodes[i] + Random.insideUnitSphere * 0.1f;
        }
    }

    // Render quad between two arc points
    protected void RenderQuadBetweenTwoPoints (Vector3 p0, Vector3 p1, float yScale, Material material)
    {
		// Find center between 2 points for position of laser meshQuad
		Vector3 position = (p0 + p1)/2.0f;
		
		// Compute direction of laser meshQuad
		Vector3 cameraDir = Camera.main.transform.position - position;
		// This is the camera direction with its component along the segment removed. The quad's
		// normal faces the camera as closely as it can while the quad still contains the segment.
		Vector3 laserDir = Vector3.Cross(Vector3.Cross(p1 - p0, cameraDir), p1 - p0);
		
		// Compute "Up" orientation of the meshQuad, i.e. vector at origin of quad pointing to the left between v0 and v3
		Quaternion rotation = Quaternion.FromToRotation(Vector3.up, laserDir);
		Vector3 v0 = rotation * new Vector3(-1.0f,0.0f, 1.0f);
		Vector3 v3 = rotation * new Vector3(1.0f,0.0f, 1.0f);
		
		// Compute signed angle for direction of quad in "Vertical", between (v0,v3) and (p0,p1)
		Vector3 rotationAxis = v3 - v0;
		// Vector3.Angle is unsigned (0 to 180). The sign from the cross product lets the spin
		// about local up turn the quad's x axis (v0 to v3) in either direction onto the segment.
		float angleBetweenRotationAxisAndInitialDirection = Vector3.Angle(rotationAxis, p1 - p0);
		if (Vector3.Dot(Vector3.Cross(rotationAxis, p1-p0), rotation * Vector3.up) < 0)
		{
			angleBetweenRotationAxisAndInitialDirection = angleBetweenRotationAxisAndInitialDirection * -1.0f;
		}
		rotation *= Quaternion.AngleAxis(angleBetweenRotationAxisAndInitialDirection, Vector3.up);
		
		// Resize (i.e. billboard) quad to match current laser
		float distanceBetweenPoints = (p0 - p1).magnitude / 2.0f;
		// The x scale is half the segment length, e.g. a segment of length 4 gives a scale of 2.
		// Width is scaled by yScale.
		Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, new Vector3(distanceBetweenPoints, 1.0f, distanceBetweenPoints*yScale));
		Graphics.DrawMesh(mesh, matrix, material, 0, Camera.main, 0);	
	}
    
			
	/// <summary>
	/// Places nodes on a circle through both points. arcLength (distance * bendFactor) acts as the
	/// radius.
	/// </summary>
	protected List<Vector3> DetermineNodesForArcPath(Vector3 startPoint, Vector3 endPoint, float bendFactor)
    {
		List<Vector3> nodes = new List<Vector3>();
		float nodeVisualModelSphereDiameter = 1.0f;
		
		// Compute variables
		Vector3 line = endPoint - startPoint;
		float distance = line.magnitude;
		line.Normalize();
		float arcLength = distance*bendFactor;
		// This is the rotation axis for stepping along the arc. It is zero when the points are
		// vertically aligned.
		Vector3 cross = Vector3.Cross(line,Vector3.down);
		Vector3 arcApex = Vector3.Cross(cross, line).normalized; 
		// The center sits below the chord midpoint by sqrt(r^2 - (d/2)^2); for d=4 and bendFactor
		// 1, that is sqrt(12), about 3.46. With bendFactor at or below 0.5 it clamps to the
		// midpoint, giving a half circle.
		arcApex = (startPoint + endPoint)/2.0f + arcApex *  Mathf.Sqrt(Mathf.Max(0, arcLength*arcLength - distance*distance*0.25f));
		Vector3 subVector = startPoint - arcApex;
		float angle = Vector3.Angle(subVector, endPoint - arcApex);
		
		// Determine arc
		float arcRadiansApprox = Mathf.Deg2Rad * arcLength*angle;
		float arcSegments = arcRadiansApprox / nodeVisualModelSphereDiameter;
		int arcSegmentsInt = (int)(arcSegments + 0.5f);
		float angleBetweenSteps = angle / arcSegmentsInt;
		
		// Compute points along arc
		nodes.Add(startPoint);
		// If rounding gives 0 segments, only startPoint is returned and nothing is drawn.
		// Otherwise the last node lands on endPoint, within float error.
		for (int i = 0; i < arcSegmentsInt; i++)
        {
			subVector = Quaternion.AngleAxis(angleBetweenSteps, cross) * subVector;
			nodes.Add(arcApex + subVector);
		}
		
		return nodes;
	}	
}
