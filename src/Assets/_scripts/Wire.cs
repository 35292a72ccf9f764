using UnityEngine;

// A wire hanging from its base: a chain of segments ending in a plug that the player moves.
// The segments are laid each frame between the base and the plug, sagging under their slack.
public class Wire
{
	public Rigidbody rbPlug;
	public Collider cldrPlug;
	protected GameObject goWire;
	protected GameObject goBase;
	protected GameObject[] goSegments;
	protected GameObject goPlug;
	// Eight segments reach every spot the plugs are kept in
	protected float segmentLength = 0.75f;
	protected float thickness;

	public Wire(int numSegments, Vector3 offset, Quaternion rotation, float depthOfWireSpacing, GameObject planeBase, GameObject cubeBase, GameObject plug, Material materialPlug, Material materialWire)
	{
		thickness = depthOfWireSpacing;
		goWire = new GameObject("Wire");
		
		// The base the wire hangs from
		goBase = (GameObject)Object.Instantiate(planeBase, offset, rotation);
		goBase.transform.parent = goWire.transform;
		
		// The segments, hanging straight down from the base
		goSegments = new GameObject[numSegments];
		for (int i = 0; i < numSegments; i++)
		{
			goSegments[i] = (GameObject)Object.Instantiate(cubeBase);
			goSegments[i].transform.parent = goWire.transform;
			goSegments[i].GetComponent<Renderer>().material = materialWire;
		}
		
		// The plug at the end of the wire
		goPlug = (GameObject)Object.Instantiate(plug, offset + rotation * Vector3.down * segmentLength * numSegments, rotation);
		goPlug.transform.parent = goWire.transform;
		goPlug.GetComponent<Renderer>().material = materialPlug;
		rbPlug = goPlug.AddComponent<Rigidbody>();
		cldrPlug = goPlug.GetComponent<Collider>();
		DoFrame_Update();
	}
	
	public void DoFrame_Update()
	{
		Vector3 start = goBase.transform.position;
		Vector3 chord = rbPlug.position - start;
		float span = chord.magnitude;
		
		// A shallow parabola of sag s across a span d is d + 8s^2/(3d) long: the slack gives the sag
		float slack = Mathf.Max(0.0f, segmentLength * goSegments.Length - span);
		float sag = Mathf.Sqrt(3.0f * span * slack / 8.0f);
		
		// The wire sags the way gravity pulls across the chord (a wire hanging straight down does not sag)
		Vector3 down = Vector3.down;
		if (span > 0.0001f)
		{
			down -= chord / span * Vector3.Dot(Vector3.down, chord / span);
		}
		
		for (int i = 0; i < goSegments.Length; i++)
		{
			float t0 = (float)i / goSegments.Length;
			float t1 = (float)(i + 1) / goSegments.Length;
			Vector3 p0 = start + chord * t0 + down * sag * 4.0f * t0 * (1.0f - t0);
			Vector3 p1 = start + chord * t1 + down * sag * 4.0f * t1 * (1.0f - t1);
			Transform segment = goSegments[i].transform;
			segment.position = (p0 + p1) * 0.5f;
			segment.rotation = Quaternion.FromToRotation(Vector3.up, p1 - p0);
			segment.localScale = new Vector3(thickness, (p1 - p0).magnitude, thickness);
		}
	}
}
