using UnityEngine;

public class Chapter_1 : Chapter 
{
//-------------------------------
// CHAPTER 1 PUZZLES
//-------------------------------
	public RockingChairPuzzle rockingChairPuzzle;
	public FanPlacementPuzzle fanPlacementPuzzle;
	public FanAssemblyPuzzle fanAssemblyPuzzle;
	public FanPanelLeftAccessPuzzle fanPanelLeftAccessPuzzle;
	public EngineAccessPuzzle engineAccessPuzzle;
	public EyePlacementPuzzle eyePlacementPuzzle;
	public EyeAssemblyPuzzle eyeAssemblyPuzzle;
	public ControllerPuzzle controllerPuzzle;
	public JournalPuzzle journalPuzzle;
	public EndingPuzzle endingPuzzle;

//-------------------------------
// OTHER OBJECTS
//-------------------------------
	public GameObject drone;
	public GameObject droneTableLocation;
	public GameObject droneTableLocation2;

	public override void Start () 
	{
		// Scale up the background panorama of Chapter 1
		GameObject backgroundPanorama = GameObject.Find ("Longs Peak Panorama");
		// GameObject.Find returns null when no object has this name, and this line would then
		// throw. The scaling is done before base.Start runs.
		backgroundPanorama.transform.localScale = 1050*Vector3.one;
		
	    base.Start();
	    
	    // Initialize the lighting
	    aldaNor_LightingInterface.InitTo_StartOfGame();
	    
	    // So, the puzzle list *must* be added in order
		AddPuzzle(rockingChairPuzzle = GetComponent<RockingChairPuzzle>());
	    AddPuzzle(fanPlacementPuzzle = GetComponent<FanPlacementPuzzle>());
	    AddPuzzle(fanAssemblyPuzzle = GetComponent<FanAssemblyPuzzle>());
	    AddPuzzle(fanPanelLeftAccessPuzzle = GetComponent<FanPanelLeftAccessPuzzle>());
	    AddPuzzle(eyePlacementPuzzle = GetComponent<EyePlacementPuzzle>());		// Placed ahead of the EngineAccessPuzzle
	    AddPuzzle(eyeAssemblyPuzzle = GetComponent<EyeAssemblyPuzzle>());
	    AddPuzzle(engineAccessPuzzle = GetComponent<EngineAccessPuzzle>());
	    AddPuzzle(controllerPuzzle = GetComponent<ControllerPuzzle>());
	    AddPuzzle(journalPuzzle = GetComponent<JournalPuzzle>());
	    AddPuzzle(endingPuzzle = GetComponent<EndingPuzzle>());
	    
	    // Can't do dependent loads until the Awake function has been called...  Instead we'll call it after the SetToNormal function runs		
		LoadChapter();
	}
	
	/// <summary>
	/// Drone placement follows saved progress. After fan placement it goes to the second table
	/// spot; after only the rocking chair it goes to the first; otherwise it stays where the scene
	/// put it. The tabletop is prepared once the rocking chair is done.
	/// </summary>
	protected override void LoadChapter()
	{
		// The base load runs first, and the Done() checks below come after it.
		base.LoadChapter();
		
		SetUpDrone();
		
		// Move the drone back to the rocking chair, if required
		if (fanPlacementPuzzle.Done())
			RepositionDrone();
		else if (rockingChairPuzzle.Done())
			PositionDrone();

		// Set up the tabletop, based upon what has been done
		if (rockingChairPuzzle.Done())
			SetUpTabletop();
	}
	
	protected override void ResetChapter()
	{
		Debug.Log("Resetting " + GetType());
		
		// Nothing special needs to be done...
		base.ResetChapter();
	}
	
	protected override void SaveChapter()
	{
		// Nothing special needs to be done...
		base.SaveChapter();
	}
	
	public override void Update () 
	{
		base.Update ();
		base.PostUpdate();
	}
	
	public void PositionDrone()
	{
		// This sets the lighting to its just-after-crash state and then places the drone at the
		// first table spot. RepositionDrone leaves the lighting as it is and only turns on the
		// shadow.
		aldaNor_LightingInterface.InitTo_JustAfterDroneCrashes();
		aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.Drone, true);
		
		drone.transform.position = droneTableLocation.transform.position;
		drone.transform.rotation = droneTableLocation.transform.rotation;
	}
	
	/// <summary>
	/// Only puzzles that are not yet done lay out their tabletop items.
	/// </summary>
	public void SetUpTabletop()
	{
		if (!fanPlacementPuzzle.Done())
			fanPlacementPuzzle.SetUpTabletop();
		if (!fanAssemblyPuzzle.Done())
			fanAssemblyPuzzle.SetUpTabletop();
		if (!eyePlacementPuzzle.Done())
			eyePlacementPuzzle.SetUpTabletop();
		if (!eyeAssemblyPuzzle.Done())
			eyeAssemblyPuzzle.SetUpTabletop();
	}
	
	public void SetUpDrone()
	{
	}
	
	public void RepositionDrone()
	{
		aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.Drone, true);
		
		// The drone is moved only while the fan placement puzzle has its items detached, and
		// AttachItems is called afterwards. The braces just mark that span.
		fanPlacementPuzzle.DetachItems();
		{
			drone.transform.position = droneTableLocation2.transform.position;
			drone.transform.rotation = droneTableLocation2.transform.rotation;
		}
		fanPlacementPuzzle.AttachItems();
		
		// This runs after the drone has moved and the fan items have been reattached.
		eyePlacementPuzzle.RepositionDrone();

		// If puzzle camera views have been initialized because save file says to, but level is restarted with
		// camera views as default, change to one of puzzle's camera views
		if (CameraViewManager.instance.currentCameraView == eyePlacementPuzzle.faceCameraView ||
			CameraViewManager.instance.currentCameraView == engineAccessPuzzle.defaultCameraView || 
			CameraViewManager.instance.currentCameraView == fanPanelLeftAccessPuzzle.rockerSwitchCameraView ||
			CameraViewManager.instance.currentCameraView == controllerPuzzle.defaultCameraView ||
			CameraViewManager.instance.currentCameraView == journalPuzzle.defaultCameraView ||
			CameraViewManager.instance.currentCameraView == fanPanelLeftAccessPuzzle.defaultCameraView)
			CameraViewManager.instance.UpdateCurrentCameraView();
		
		// The puzzles must be informed that their positions have been changed..;
		// this is done from inside the relevant puzzle classes
	}
}
