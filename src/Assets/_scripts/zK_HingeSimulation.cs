/*
 * Runs a demo of five physics wires whose plugs the user drags with the mouse and drops on the
 * nearest free slot among ten fixed targets. Start builds the wires from template objects and
 * assigns wire i to target i. Update first scatters the plugs to random points, then eases them
 * back to their targets. After that it runs a Done → Dragging → Snapping cycle. wireAttachedTo and
 * targetUsedBy map wires to targets and back and must change together, with -1 marking a free
 * target.
 */
using UnityEngine;

public class zK_HingeSimulation : MonoBehaviour
{
	protected enum WireState
	{
		Done,
		Dragging,
		Snapping
	};
	
	// Start demo variables
	public GameObject cubeBase;
	public GameObject PlaneBase;
	public GameObject plug;
	public Material materialPlug;
	public Material materialWire;
	protected Wire[] wires;
	protected int[] wireAttachedTo;
	protected float[] zOffsets;
	
	protected Vector3[] targets;
	protected int[] targetUsedBy;
	protected bool initWithRandomTarget;
	protected bool movingToInitialTarget;
	
	protected WireState wireState = WireState.Done;
	protected int idxSelected = 0;
	protected int idxTarget = 0;

	public void Start ()
	{
		// Start
		int numberOfWires = 5;
		float depthOfWireSpacing = 0.05f;
		wireState = WireState.Done;
		idxSelected = 0;
		idxTarget = 0;
		cubeBase.SetActive(true);
		PlaneBase.SetActive(true);
		plug.SetActive(true);	
		wires = new Wire[numberOfWires];
		wireAttachedTo = new int[numberOfWires];
		zOffsets = new float[numberOfWires];
		targets = new Vector3[numberOfWires*2];
		targetUsedBy = new int[numberOfWires*2];
		
		// Create custom array of 5 colors for wires
		Color[] colors = new Color[5];
		colors[0] = new Color32(195, 26, 23, 255);  
		colors[1] = new Color32(0, 182, 121, 255); 
		colors[2] = new Color32(107, 40, 143, 255); 
		colors[3] = new Color32(232, 206, 7, 255);  
		colors[4] = new Color32(48, 71, 175, 255);
		
		// Create target array and target state array
		for (int i = 0; i < targets.Length; i++)
		{
			// Targets form a column at x 4.95 spaced 0.5 apart: i = 0 sits at y 2.5, i = 9 at y
			// -2.0.
			targets[i] = new Vector3(4.95f, (targets.Length/2 - i) * 0.5f, 0);
			targetUsedBy[i] = -1;
		}
		
		// Create wires and add to array
		for (int i = 0; i < wires.Length; i++)
		{
			// Depths run 0 to 0.4 in steps of 0.1, and every target and drag position uses the
			// wire's own offset, keeping plugs of different wires apart in z.
			zOffsets[i] = i * 2.0f * depthOfWireSpacing;
			// A material copy per wire lets each take its own color without changing materialWire.
			Material tempMat = (Material)Instantiate(materialWire);
			tempMat.color = colors[i];
			// Random.Range with int arguments excludes the maximum, so the first argument is 8, 9
			// or 10.
			wires[i] = new Wire(Random.Range(8, 11), new Vector3(0, 0, zOffsets[i]), Quaternion.identity, depthOfWireSpacing, PlaneBase, cubeBase, plug, materialPlug, tempMat);
			wireAttachedTo[i] = i;
			targetUsedBy[i] = i;
		}
		
		// Cleanup
		cubeBase.SetActive(false);
		PlaneBase.SetActive(false);
		plug.SetActive(false);
		initWithRandomTarget = true;
		movingToInitialTarget = true;
	}
	
	public void Update ()
	{
		// Update wires
		for (int i = 0; i < wires.Length; i++)
		{
			wires[i].DoFrame_Update();
		}
		
		if (movingToInitialTarget)
		{
			movingToInitialTarget = false;
			for (int i = 0; i < wires.Length; i++)
			{
				Vector3 target = targets[i];
				// Only the first Update takes this branch, jumping plugs to radius-2 points with x
				// ≤ 0; later frames ease them to their targets until each is within 0.0001.
				if (initWithRandomTarget)
				{
					target = Random.onUnitSphere * 2;
					target.x = -Mathf.Abs(target.x);
					target.z = zOffsets[i];
					wires[i].rbPlug.MovePosition(target);
					movingToInitialTarget = true;
				}
				else
				{
					target.z = zOffsets[i];
					float dist = (wires[i].rbPlug.position - target).magnitude;
					wires[i].rbPlug.MovePosition(Vector3.Slerp(wires[i].rbPlug.position, target, Time.deltaTime * 10.0f));
					if (dist > 0.0001f)
					{
						movingToInitialTarget = true;
					}
				}
			}
			initWithRandomTarget = false;
		}
		
		// Mouse logic
		if (wireState == WireState.Done && Input.GetMouseButtonDown(0))
		{
			Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
			for (int i = 0; i < wires.Length; i++)
			{
				RaycastHit hit = new RaycastHit();
				if (wires[i].cldrPlug.Raycast(ray, out hit, 10))
				{
					wireState = WireState.Dragging;
					idxSelected = i;
					
					// Detach existing target
					targetUsedBy[wireAttachedTo[i]] = -1;
					break;
				}
			}
		}
		
		if (wireState == WireState.Dragging)
		{
			// Determine which target is closest to wire
			float closest = 100.0f;
			for (int i = 0; i < targets.Length; i++)
			{
				Vector3 target = targets[i];
				target.z = zOffsets[idxSelected];
				float dist = (wires[idxSelected].rbPlug.position - target).magnitude;
				if (dist < closest && targetUsedBy[i] == -1)
				{
					closest = dist;
					idxTarget = i;
				}
			}
			
			// Move the wire as you drag the mouse
			Vector3 mPos = Input.mousePosition;
			// Depth is the camera's |z| plus the wire's offset, so the plug follows the cursor in
			// its own plane.
			mPos.z = Mathf.Abs(transform.position.z) + zOffsets[idxSelected];
			Vector3 dragTarget = GetComponent<Camera>().ScreenToWorldPoint(mPos);
			
			// Keep wires in bounds
			if (dragTarget.x < 3.0f) {dragTarget.x = 3.0f;}
			if (dragTarget.x > 5.0f) {dragTarget.x = 5.0f;}
			if (dragTarget.y > 3.0f) {dragTarget.y = 3.0f;}
			if (dragTarget.y < -3.0f) {dragTarget.y = -3.0f;}
			wires[idxSelected].rbPlug.MovePosition(dragTarget);
			
			if (Input.GetMouseButtonUp(0))
			{
				wireState = WireState.Snapping;
				
				// Snap to target
				targetUsedBy[idxTarget] = idxSelected;
				wireAttachedTo[idxSelected] = idxTarget;
			}
		}
		
		if (wireState == WireState.Snapping)
		{
			// Snap plug to target
			Vector3 snapTarget = targets[idxTarget];
			snapTarget.z = zOffsets[idxSelected];
			float dist = (wires[idxSelected].rbPlug.position - snapTarget).magnitude;
			wires[idxSelected].rbPlug.MovePosition(Vector3.Slerp(wires[idxSelected].rbPlug.position, snapTarget, Time.deltaTime * 30.0f));
			
			// dist is measured before this frame's move, so Done comes the frame after the plug
			// gets within 0.0001.
			if (dist < 0.0001f)
			{
				wireState = WireState.Done;
			}
		}
	}
	
	public void OnGUI () 
	{
		GUIDebug.DoFrame_OnGUI();
	}
}
