using UnityEngine;

// Must add prefabs to all of the tiles, with a Mesh Filter and a Mesh Renderer
// Mesh Filter must have a default plain mesh
public class MorphTile : MonoBehaviour
{
    public int radius;
    public int segment;
    public float innerRad;
    public float outerRad;
    public int numSegments;
    TileBoard board;

	// Use this for initialization
    void Start()
    {
        board = Camera.main.GetComponent<TileBoard>();
	}
	
	// Update is called once per frame
    void Update()
    {
	
	}

    void Morph()
    {
        // Calculate based on all the inputs provided, how to get from inner radius to outer radius

        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        int vertexCount = mesh.vertexCount;
        int numInnerVertices = (int)((vertexCount / 2) * (innerRad / (innerRad + outerRad)));
        int numOuterVertices = (vertexCount / 2) - numInnerVertices;

        float anglePerSegment = 360 / numSegments;
        float startingAngle = 0;
        float innerIncrement = anglePerSegment / numInnerVertices;
        float outerIncrement = anglePerSegment / numOuterVertices;

        // iterate on the inside
        for (int i = 0; i < numInnerVertices; i++)
        {
            // get the vertices on both sides at a specific angle and move to new angle
            for (int j = i; j < vertexCount; j+= vertexCount / 2)
            {
                Debug.Log("Vertex local: " + vertices[j].ToString("G4"));
                Vector3 vertex = transform.TransformPoint(vertices[j]);
                Debug.Log("Vertex global: " + vertex.ToString("G4"));
                Debug.Log("X: " + innerRad + " * Mathf.Cos(" + startingAngle + "+" + innerIncrement + "*" + i + ") = " + (innerRad * Mathf.Cos(startingAngle + innerIncrement * i)));
                vertex.x = innerRad * Mathf.Cos((startingAngle + innerIncrement * i) * Mathf.Deg2Rad);
                vertex.y = 0;
                vertex.z = innerRad * Mathf.Sin((startingAngle + innerIncrement * i) * Mathf.Deg2Rad);
                vertices[j] = transform.InverseTransformPoint(vertex);
                Debug.Log("Vertex local again: " + vertices[j].ToString("G4"));
            }
        }

        // iterate on the outside
        for (int i = 0; i < numOuterVertices; i++)
        {
            // get the vertices on both sides at a specific angle and move to new angle
            for (int j = i; j < vertexCount; j += vertexCount / 2)
            {
                Vector3 vertex = transform.TransformPoint(vertices[j + numInnerVertices]);
                vertex.x = outerRad * Mathf.Cos((startingAngle + outerIncrement * i) * Mathf.Deg2Rad);
                vertex.y = 0;
                vertex.z = outerRad * Mathf.Sin((startingAngle + outerIncrement * i) * Mathf.Deg2Rad);
                vertices[j + numInnerVertices] = transform.InverseTransformPoint(vertex);
            }
        }

        mesh.vertices = vertices;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
    }

    void OnMouseDrag()
    {
        // Create a plane at the origin with a normal that points upwards
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        float rayDistance;
        if (plane.Raycast(ray, out rayDistance))
        {
            Vector3 worldPoint = ray.GetPoint(rayDistance);

            {
                float angle = Utilities.AngleSigned(worldPoint, Vector3.right, Vector3.up);
                board.RotateRing(radius, segment, angle);
                board.MoveTile(radius, segment, angle, worldPoint);
            }
        }
    }

    void OnMouseUp()
    {

        // Create a plane at the origin with a normal that points upwards
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        float rayDistance;
        if (plane.Raycast(ray, out rayDistance))
        {
            Vector3 worldPoint = ray.GetPoint(rayDistance);
            board.DropTile(this, radius, segment, worldPoint);
        }

    }
}
