/*
 * Runs a board of three concentric rings of tiles on the XZ plane with one empty slot, and serves
 * each tile's drag and drop calls. Start draws the ring boundaries and places tiles from per-ring
 * templates. RotateRing spins a ring and records its offset in ringAngleDelta, which GetPosition
 * and DropTile read to locate slots. MoveTile slides a tile toward the gap, and DropTile either
 * moves it into the gap or snaps it back.
 */
using UnityEngine;

public class TileBoard : MonoBehaviour 
{
    public GameObject[] templates = new GameObject[3]; // One tile for each initial radius
    /// <summary>
    /// Ring i spans radii[i] to radii[i+1], so this holds one more entry than there are rings.
    /// </summary>
    float[] radii = new float[] { 0f, 1.0f, 2.0f, 3.0f };
    /// <summary>
    /// 360 divides each count evenly, so the integer division used for segment angles is exact: 90,
    /// 40 and 24 degrees.
    /// </summary>
    int[] numSegments = new int[] { 4, 9, 15 };
    GameObject[][] tiles = new GameObject[][]
    {
        new GameObject[4],
        new GameObject[9],
        new GameObject[15],
    };
    /// <summary>
    /// Current rotation of each ring in degrees, set by RotateRing and added to slot angles
    /// wherever a slot position is computed.
    /// </summary>
    float[] ringAngleDelta = new float[3];
    /// <summary>
    /// Ring and segment of the single empty slot; DropTile moves them to the slot a tile leaves.
    /// </summary>
    int swapRadiusIndex = 2;
    int swapSegmentIndex = 11;

	// Use this for initialization
	void Start () 
    {
        // Set up circles to particular radii
        for (int i = 1; i < radii.Length; i++)
        {
            GameObject circle = new GameObject("Radius " + radii[i]);
            LineRenderer lineRenderer = circle.AddComponent<LineRenderer>();
            lineRenderer.material = new Material(Shader.Find("Particles/Additive"));
            lineRenderer.SetWidth(0.2f, 0.2f);
            lineRenderer.SetVertexCount(360);

            for (int j = 0; j < 360; j++)
            {
                lineRenderer.SetPosition(j, Quaternion.AngleAxis(j, Vector3.up) * Vector3.right * radii[i]);
            }
        }

        // Set up initial tiles
        for (int i = 0; i < radii.Length - 1; i++)
        {
            for (int j = 0; j < numSegments[i]; j++)
            {
                if (i == swapRadiusIndex && j == swapSegmentIndex)
                {
                    // Starts as empty
                    tiles[i][j] = null;
                    continue;
                }
                float radialWidth = radii[i + 1] - radii[i];
                float radialCenter = radii[i] + (radialWidth / 2);
                float anglePerSegment = 360 / numSegments[i];
                float angleOffset = anglePerSegment * j;
                // For ring 1, segment 2, the center radius is 1.5 and the angle is 80 degrees,
                // giving about (0.26, 0, 1.48).
                Vector3 position = new Vector3(radialCenter * Mathf.Cos(angleOffset * Mathf.Deg2Rad), 0, 
                    radialCenter * Mathf.Sin(angleOffset * Mathf.Deg2Rad));
                // Lays the tile flat with the -90 degree turn about X, then turns it to its angle,
                // matching the rotation RotateRing applies.
                GameObject tile = (GameObject)Instantiate(templates[i], position, 
                    Quaternion.AngleAxis(-90, Vector3.right) * Quaternion.AngleAxis(180 + angleOffset, Vector3.back));
                Vector3 tileScale = tile.transform.localScale;
                tileScale.z = 0.2f;
                tile.transform.localScale = tileScale;
                MorphTile morphTile = tile.GetComponent<MorphTile>();
                morphTile.radius = i;
                morphTile.segment = j;
                morphTile.innerRad = radii[i];
                morphTile.outerRad = radii[i + 1];
                morphTile.numSegments = numSegments[i];
                tiles[i][j] = tile;
            }
        }

        // Deactivate the templates
        for (int i = 0; i < 3; i++)
        {
            // Deactivation comes only after all copies are made, because Instantiate copies the
            // active state.
            templates[i].SetActive(false);
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Spins the ring so the tile at segment sits at currentAngle; for example, ring 2, segment 3
    /// (72 degrees) dragged to 100 gives a delta of 28, so tile 0 goes to 28 degrees.
    /// </summary>
    public void RotateRing(int radius, int segment, float currentAngle)
    {
        // Figure out the angle to rotate all segments around
        float radialWidth = radii[radius + 1] - radii[radius];
        float radialCenter = radii[radius] + (radialWidth / 2);
        float anglePerSegment = 360 / numSegments[radius];
        float offsetToZero = anglePerSegment * segment;
        float angleDelta = currentAngle - offsetToZero;
        ringAngleDelta[radius] = angleDelta;
        for (int i = 0; i < numSegments[radius]; i++)
        {
            if (tiles[radius][i] == null)
            {
                continue;
            }
            float radialAngle = anglePerSegment * i + angleDelta;
            Vector3 center = tiles[radius][i].transform.position;
            center.x = radialCenter * Mathf.Cos(radialAngle * Mathf.Deg2Rad);
            center.z = radialCenter * Mathf.Sin(radialAngle * Mathf.Deg2Rad);
            tiles[radius][i].transform.position = center;
            tiles[radius][i].transform.rotation = Quaternion.AngleAxis(-90, Vector3.right) * Quaternion.AngleAxis(180 + radialAngle, Vector3.back);
        }
    }

    public void DropTile(MorphTile morphTile, int radius, int segment, Vector3 worldPoint)
    {
        // Check to see if the tile is close enough to swap it
        float radialWidth = radii[swapRadiusIndex + 1] - radii[swapRadiusIndex];
        float radialCenter = radii[swapRadiusIndex] + (radialWidth / 2);
        float anglePerSegment = 360 / numSegments[swapRadiusIndex];
        float angle = anglePerSegment * swapSegmentIndex + ringAngleDelta[swapRadiusIndex];
        Vector3 emptyCenter = new Vector3(radialCenter * Mathf.Cos(angle * Mathf.Deg2Rad), 0, 
            radialCenter * Mathf.Sin(angle * Mathf.Deg2Rad));
        // Half of 90% of a segment's arc at the gap's center radius: about 0.47 for a gap in ring
        // 2 (24 degrees at radius 2.5).
        float maxDist = Mathf.Deg2Rad * anglePerSegment * radialCenter * 0.9f / 2;
        if (Vector3.Distance(emptyCenter, worldPoint) < maxDist)
        {
            // Set the index of the tile
            morphTile.radius = swapRadiusIndex;
            morphTile.segment = swapSegmentIndex;

            // Move the tile to the location of the old tile
            tiles[radius][segment].transform.position = emptyCenter;

            // Update the indices into the board for the tiles
            tiles[swapRadiusIndex][swapSegmentIndex] = tiles[radius][segment];
            // The vacated slot becomes the new gap for later drops and slides.
            tiles[radius][segment] = null;

            // Swap the index of the swap tile
            swapRadiusIndex = radius;
            swapSegmentIndex = segment;
        }
        else
        {
            // Too far from the gap, so the tile returns to its own slot, including its ring's
            // current rotation.
            tiles[radius][segment].transform.position = GetPosition(radius, segment);
        }
    }

    /// <summary>
    /// Slot center after its ring's rotation; for example, ring 0, segment 1 with a 10 degree delta
    /// lies at 100 degrees, radius 0.5.
    /// </summary>
    private Vector3 GetPosition(int radius, int segment)
    {
        float radialWidth = radii[radius + 1] - radii[radius];
        float radialCenter = radii[radius] + (radialWidth / 2);
        float anglePerSegment = 360 / numSegments[radius];
        float angle = anglePerSegment * segment + ringAngleDelta[radius];
        return new Vector3(radialCenter * Mathf.Cos(angle * Mathf.Deg2Rad), 0,
            radialCenter * Mathf.Sin(angle * Mathf.Deg2Rad));
    }

    public void MoveTile(int radius, int segment, float angle, Vector3 worldPoint)
    {
        // Clamp worldPoints within a certain angle
        // Clamp radii of adjacent radii
        if (Mathf.Abs(radius - swapRadiusIndex) > 1)
        {
            return;
        }

        // Figure out which angles to clamp to
        Vector3 currentPos = GetPosition(swapRadiusIndex, swapSegmentIndex);
        float currentAngle = Utilities.AngleSigned(currentPos, Vector3.right, Vector3.up);
        // DeltaAngle wraps, so 358 and 2 degrees count as 4 apart.
        if (Mathf.Abs(Mathf.DeltaAngle(currentAngle, angle)) < 5)
        {
            float radius1 = (radii[radius] + (radii[radius + 1] - radii[radius]) / 2);
            float radius2 = (radii[swapRadiusIndex] + (radii[swapRadiusIndex + 1] - radii[swapRadiusIndex]) / 2);
            float minRadius = Mathf.Min(radius1, radius2);
            float maxRadius = Mathf.Max(radius1, radius2);

            // Holds the distance between the two ring centers, for example 1.5 to 2.5 for ring 1
            // toward a gap in ring 2, so the tile slides radially; this runs after RotateRing and
            // overrides its placement.
            float newRadius = Mathf.Clamp(Vector3.Distance(worldPoint, Vector3.zero), minRadius, maxRadius);
            worldPoint.x = newRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
            worldPoint.z = newRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
            
            tiles[radius][segment].transform.position = worldPoint;
        }
    }
}
