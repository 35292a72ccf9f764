/*
 * Runs a staged box puzzle. Taking the key opens the obelisk through a nested animation tree, and
 * placing the key plays an insertion animation that hands the latch to a draggable rotator.
 * Dragging the latch far enough pops the lid and frees a lid rotator, and dragging the lid past a
 * small threshold finishes opening it, lifts the gem and marks the puzzle solved. Progress is one
 * ordered State value saved as an int, and LoadPuzzle rebuilds the scene by calling each static
 * Set method whose stage was reached. DoUpdate ticks every animation and rotator each frame and,
 * once the gate key sits on the pedestal with full aura, plays a timed run of energy arcs, a
 * camera rise and the sun door opening.
 */
using UnityEngine;
using System.Collections.Generic;
using Eppy;

public class ObeliskBoxPuzzle : Puzzle
{
	/// <summary>
	/// Stages are compared with &gt;= and saved as int, so the order of the State members is part
	/// of the save format.
	/// </summary>
	private State state;
	
	private GameObject key;
	private GameObject keyPuzzleLocation;
	private GameObject keyOriginalParent;
	private InventoryItem keyInventoryItem;
	private Vector3 farStagingDistance = (Vector3.forward) * .1f;
	private Vector3 normalKeyScale;
	/// <summary>
	/// Half scale is used only while the key waits at its hidden location; normalKeyScale restores
	/// it when the key is dropped into the box.
	/// </summary>
	private const float keyScaleInPuzzleLocation = .5f;
	
	
	/// <summary>
	/// Both the insertion animation and SetKeyInserted use this position and the rotation below, so
	/// changing either keeps the animated and loaded poses equal.
	/// </summary>
	private Vector3 keyInsertionPosition = (Vector3.back) * .2f;
	private Vector3 keyInsertionRotation = Vector3.forward * 90;
	Animate keyInsertionAnimation;
	Animate obeliskOpenAnimation;
	
	
		
	
	private GameObject obeliskTop;
	private Vector3 obeliskTopTranslation = (Vector3.down) * 2;
	
	
	/// <summary>
	/// Each obelisk array is indexed by the four faces; in the two-dimensional arrays index 0 is
	/// the left piece and 1 the right.
	/// </summary>
	private GameObject[] obeliskTops = new GameObject[4];
	private Vector3 topRotation = (Vector3.right) * 141;
	
	private GameObject[] obeliskSides = new GameObject[4];
	private Vector3 sideRotation = (Vector3.right) * 90;
	
	
	private GameObject[,] obeliskTableSides = new GameObject[4,2];
	private Vector3 tableSideTranslation1 = (Vector3.right) * .31977692f;
	private Vector3 tableSideTranslation2 = (Vector3.forward) * .0150594f;
	
	
	private GameObject[] obeliskFanBases = new GameObject[4];
	private Vector3 fanBaseTranslation = (Vector3.up) * .225f;
	
	private GameObject[,] obeliskFans = new GameObject[4,2];
	private Vector3 fanRotation = (Vector3.forward) * 60;
	
	private GameObject[,] obeliskFanRotators = new GameObject[4,2];
	private Vector3 fanTranslation = (Vector3.back) * .01727348f;
	private Vector3 fanRotatorRotation = (Vector3.down) * 45;
	
	
	private GameObject obeliskFloor;
	private Vector3 floorTranslation = (Vector3.up) * 1.1744643f;
	
	private GameObject box;
	
	private GameObject latch;
	private Rotate latchRotator;
	private Vector3 latchInitialRotation = Vector3.left * latchInitialRotationDegrees;
	private Vector3 keyEjectDistance = (Vector3.forward) * .05f;
	const float latchInitialRotationDegrees = 10;
	const float latchRotatorMaxLimit = 160;
	
	private GameObject lid;
	private Animate popLidAnimation;
	private Animate finishOpeningLidAnimation;
	private Rotate lidRotator;
	private Vector3 lidInitialRotation = Vector3.left * lidInitialRotationDegrees;
	const float lidInitialRotationDegrees = 5;
	const float lidRotatorMaxLimit = 170;
	/// <summary>
	/// Final lid angle, used as the lid animation's target and set directly on load so both end in
	/// the same pose.
	/// </summary>
	private Vector3 fullLidRotation = Vector3.left * lidRotatorMaxLimit;
	
	private GameObject gateKeyLift;
	private Vector3 gateKeyTranslation = (Vector3.up) * .6f;
	/// <summary>
	/// Follows the gem-rise animation's scale, or is set straight to 1 by SetLidOpened on load; the
	/// arc run only starts when it equals exactly 1.
	/// </summary>
	float gemAuraValue;
	GameObject gateKey;
	bool gateKeyOnPedestal;
	
	const int numArcConnections = 5;
	/// <summary>
	/// Each entry is a start and end time in seconds after arcStartTime, and its index is cast to
	/// an energy arc location when drawn.
	/// </summary>
	Tuple<float, float>[] arcTimeframes = new Tuple<float, float>[numArcConnections];
	Vector3 gateArcDestination;
	private enum ArcState
	{
		Unstarted,
		Arcing,
		Done
	}
	ArcState arcState;
	float arcStartTime;
	const float cameraViewRisePeriod = 3;  //How long to rise from start to end, based on timing from cutscene.
	const float cameraViewRiseDistance = 1;  //How much to rise from start to end.
	Vector3 cameraViewStartPosition;
	
	GameObject sunDoor;
	private Vector3 sunDoorRotation = (Vector3.forward) * 45;
	Animate openSunDoorAnimation;
	const float latestStartOfArcToGate = 8.25f;  //This is the last arc to start that gets us to the Gate.  After this arc, need to start opening the gate door.
	/// <summary>
	/// Keeps the sun door animation from being restarted on every frame after the threshold.
	/// </summary>
	bool startedOpeningSunDoor;
	
	/// <summary>
	/// Other puzzles deactivated once the obelisk top has dropped, or on load when the obelisk is
	/// already open.
	/// </summary>
	List<GameObject> gosToHide = new List<GameObject>();
	/// <summary>
	/// Side tables, fan bases and floor stay inactive until the key is grabbed.
	/// </summary>
	List<GameObject> obeliskInnards = new List<GameObject>();
	
	/// <summary>
	/// True while the gate-key sound plays, so the switch to the sun door sound happens once.
	/// </summary>
	bool playingGemSfx;
	
	public override void DoStart()
	{
		// Windows in seconds: arc 2 runs 0 to 7.25, arc 1 runs 1 to 7, arc 0 runs 4 to 11, arc 4
		// runs 8.25 to 11.25 and arc 3 runs 8 to 11.5, so the run ends just after 11.5 s.
		arcTimeframes[2] = Tuple.Create(0f, 29f/4f);
		arcTimeframes[1] = Tuple.Create(1f, 7f);
		arcTimeframes[0] = Tuple.Create(120f/30f, 330f/30f);
		arcTimeframes[4] = Tuple.Create(latestStartOfArcToGate, 45f/4f);
		arcTimeframes[3] = Tuple.Create(8f, 69f/6f);
		
		key = Utilities.LoadGameObject("BoxKey");
		keyPuzzleLocation = Utilities.LoadGameObject("ObeliskBoxKey_Hidden");
		// Saved before any reparenting so LoadPuzzle and the drop handler can put the key back
		// under it.
		keyOriginalParent = key.transform.parent.gameObject;
		Utilities.AddBoxCollider(key);
		normalKeyScale = key.transform.localScale;
		// InventoryItemStateChange is the callback through which grabbing, placing and dropping
		// the key advance the puzzle state.
		keyInventoryItem = new InventoryItem(InventoryItemId.ObeliskBoxKey, key, (Texture2D)Resources.Load("InventoryIcons/BoxKey", typeof(Texture2D)), farStagingDistance, ((Chapter_2)chapter).topGyroscopePuzzle.defaultCameraView, defaultCameraView, InventoryItemStateChange);
		keyInventoryItem.dropNormal = Vector3.forward;
		keyInventoryItem.CanPickUpCustom = CanPickUpKey;
		keyInventoryItem.dropDistanceThreshold *= 2;
		InventoryManager.instance.Register(keyInventoryItem);
		
		obeliskTop = Utilities.LoadGameObject("Obelisk Base/Obelisk");
		
		// Base position for the camera rise during the arcs, restored again in StartLeaving.
		cameraViewStartPosition = defaultCameraView.cameraViewGameObject.transform.position;
		
		// Names are built as "00" plus i, giving suffixes 000 to 003; each face's side is the
		// parent of its top piece.
		for(int i = 0; i < 4; i++)
		{
			obeliskTops[i] = Utilities.LoadGameObject("Obelisk_Top_00" + i);
			obeliskSides[i] = obeliskTops[i].transform.parent.gameObject;
			obeliskInnards.Add(Utilities.LoadGameObject("Obelisk_SideTable_00" + i));
			obeliskTableSides[i,0] = Utilities.LoadGameObject("Obelisk_TableSide_L_00" + i);
			obeliskTableSides[i,1] = Utilities.LoadGameObject("Obelisk_TableSide_R_00" + i);
			obeliskFanBases[i] = Utilities.LoadGameObject("Fan_Rotator_Base_00" + i);
			obeliskInnards.Add(obeliskFanBases[i]);
			obeliskFanRotators[i,0] = Utilities.LoadGameObject("Fan_Rotator_L_00" + i);
			obeliskFanRotators[i,1] = Utilities.LoadGameObject("Fan_Rotator_R_00" + i);
		}
		
		// Fan names are paired by hand because their numbering does not follow the face index.
		obeliskFans[0,0] = Utilities.LoadGameObject("Obelisk_Fan_L_001");
		obeliskFans[0,1] = Utilities.LoadGameObject("Obelisk_Fan_L_000");
		obeliskFans[1,0] = Utilities.LoadGameObject("Obelisk_Fan_L_002");
		obeliskFans[1,1] = Utilities.LoadGameObject("Obelisk_Fan_L_003");
		obeliskFans[2,0] = Utilities.LoadGameObject("Obelisk_Fan_L_005");
		obeliskFans[2,1] = Utilities.LoadGameObject("Obelisk_Fan_L_004");
		obeliskFans[3,0] = Utilities.LoadGameObject("Obelisk_Fan_L_006");
		obeliskFans[3,1] = Utilities.LoadGameObject("Obelisk_Fan_L_007");
		obeliskFloor = Utilities.LoadGameObject("Floor");
		obeliskInnards.Add(obeliskFloor);

		box = Utilities.LoadGameObject("Box");
		
		latch = Utilities.LoadGameObject("Latch");  //3x3x3 collider
		Utilities.AddBoxCollider(latch, Vector3.one * 3);
		latchRotator = new Rotate(this, latch, Vector3.left, Vector3.up);
		// The range spans 160 degrees, the same value as latchRotatorMaxLimit.
		latchRotator.SetLimits(350, 510);  //Latch is initially rotated up by 10 degrees, so we start the animation at 350.
		latchRotator.rotationalVelocityMultiplier *= .5f;
		latchRotator.StoppedRotatingCallback = DroppedLatchRotator;
		// Stays off until the key insertion finishes and LatchAnimationDone enables it.
		latchRotator.enabled = false;
		
		lid = Utilities.LoadGameObject("Box_Lid");
		Utilities.AddBoxCollider(lid);
		lidRotator = new Rotate(this, lid, Vector3.left, Vector3.up);
		// The range spans 170 degrees, matching lidRotatorMaxLimit.
		lidRotator.SetLimits(355, 525);  //Lid is initially rotated up by 5 degrees.  Slightly less control with this.
		lidRotator.rotationalVelocityMultiplier *= .1f;
		lidRotator.StoppedRotatingCallback = DroppedLidRotator;
		lidRotator.enabled = false;
		
		gateKey = Utilities.LoadGameObject("GateKeyHole/GateKey");
		gateKeyLift = Utilities.LoadGameObject("GateKey_Lift");
		
		// The animations are built only after every object they target has been loaded.
		CreateObeliskOpenAnimation();
		CreateKeyInsertionAnimation();
		CreateLidPopAnimation();
		CreateFinishOpeningLidAnimation();
		
		GameObject sunDoorLeft = Utilities.LoadGameObject("Gate_Puzzle_Door_L");
		GameObject sunDoorRight = Utilities.LoadGameObject("Gate_Puzzle_Door_R");
		// Arcs aim at the midpoint between the two door halves, but only the left half is
		// animated.
		gateArcDestination = (sunDoorLeft.transform.position + sunDoorRight.transform.position) / 2;
		sunDoor = sunDoorLeft;
		CreateOpenSunDoorAnimation();
		
		// Both objects carry the same clip so DoUpdate can hand the sound from the gem to the
		// door.
		AudioManager.instance.AddSfxToGameObject(gateKey, "Gem Arcing 1", .5f);
		AudioManager.instance.AddSfxToGameObject(sunDoor, "Gem Arcing 1", .5f);
		
		gosToHide.Add(Utilities.LoadGameObject("GyroscopePuzzle"));
		gosToHide.Add(Utilities.LoadGameObject("IrisPuzzle"));
		gosToHide.Add(Utilities.LoadGameObject("SlatsPuzzle"));
		gosToHide.Add(Utilities.LoadGameObject("CircleShapesPuzzle"));
	}
	
	public override void LoadPuzzle()
	{
		// Reset first because the hidden-location branch below reparents the key.
		key.transform.parent = keyOriginalParent.transform;
		latchRotator.Load();
		lidRotator.Load();
		// A missing key reads as 0, which is State.None.
		state = (State)SavedGame.Get(this, "state", 0);
		if(solved)
			state = State.LidOpened;
		// The key is moved to the hidden spot only when it has not been grabbed and is not in the
		// inventory.
		if(state == State.None && keyInventoryItem.state != InventoryItem.State.Inventory)
		{
			Utilities.CopyPositionRotation(keyPuzzleLocation, key);
			key.transform.parent = keyPuzzleLocation.transform.parent;
			key.transform.localScale = Vector3.one * keyScaleInPuzzleLocation;
		}
		// Stages apply cumulatively, so a saved LatchOpened calls SetObeliskOpen, SetKeyInserted
		// and SetLatchOpened but skips the lid.
		if(state >= State.KeyGrabbed)
			SetObeliskOpen();
		else
			SetObeliskInnardsSemiActive(false);
		if(state >= State.KeyInserted)
			SetKeyInserted();
		if(state >= State.LatchOpened)
			SetLatchOpened();
		if(state == State.LidOpened)
		{
			SetLidOpened();
			lid.transform.localEulerAngles = fullLidRotation;
			SetSunDoorOpen();
			// Marking the arcs done keeps DoUpdate from replaying the arc run after a load.
			arcState = ArcState.Done;
		}
		keyPuzzleLocation.SetActive(false);
	}
	
	public override void SavePuzzle()
	{
		latchRotator.Save();
		SavedGame.Set(this, "state", (int)state);
		lidRotator.Save();
	}
	
	public override void ResetPuzzle()
	{
		latchRotator.Reset();
		// With the key deleted, the next load falls back to State.None.
		SavedGame.DeleteKey(this, "state");
		lidRotator.Reset();
	}
	
	public override void DoActiveUpdate()
	{
		latchRotator.ActiveUpdate();
		lidRotator.ActiveUpdate();
	}
	
	public override void DoUpdate()
	{
		obeliskOpenAnimation.Update();
		keyInsertionAnimation.Update();
		latchRotator.Update();
		popLidAnimation.Update();
		lidRotator.Update();
		finishOpeningLidAnimation.Update();
		openSunDoorAnimation.Update();
		// The aura is redrawn every frame while the gate key is on the pedestal after the lid has
		// opened.
		if(gateKeyOnPedestal)
			if(state >= State.LidOpened)
			{
				aldaNor_LightingInterface_Ch2.ShowGateKeyAura(gateKey.transform.position, gemAuraValue);
				if(gemAuraValue == 1)
				{
					if(arcState == ArcState.Unstarted)
					{
						// The transition length is cameraViewRisePeriod times 3, which is 9
						// seconds.
						CameraViewManager.instance.TransitionTo(125, cameraViewRisePeriod * 3);  //Make it move slower.  The animation for the gate seems to go on longer than it should, anyway.
						arcStartTime = TimeHelper.time;
						arcState = ArcState.Arcing;
						AudioManager.instance.Play(gateKey);
						playingGemSfx = true;
					}
					if(arcState == ArcState.Arcing)
					{
						float timeSinceStart = TimeHelper.time - arcStartTime;
						// Eased over cameraViewRisePeriod, the camera lifts cameraViewRiseDistance
						// from its start; at 1.5 s the ease input is 0.5.
						defaultCameraView.cameraViewGameObject.transform.position = Vector3.Lerp(cameraViewStartPosition, cameraViewStartPosition + Vector3.up * cameraViewRiseDistance, Functions.EaseInOut(timeSinceStart / cameraViewRisePeriod));

						// Past 8.25 s, the start of arc 4, the door begins to open.
						if((!startedOpeningSunDoor) && (timeSinceStart > latestStartOfArcToGate))
						{
							startedOpeningSunDoor = true;
							openSunDoorAnimation.Start();
						}
						
						// done stays true only when no window contains the current time. At 7.1 s
						// arcs 0 and 2 are active, so hasPedestalArc is true; at 7.3 s only arc 0
						// is, so the sound moves to the sun door.
						bool done = true;
						bool hasPedestalArc = false;
						for(int i = 0; i < numArcConnections; i++)
							if((timeSinceStart >= arcTimeframes[i].Item1) && (timeSinceStart <= arcTimeframes[i].Item2))
							{
								if((i == 1) || (i == 2))  //If I am showing arc 1 or 2, which are the arcs that go from the key up to the sun.
									hasPedestalArc = true;
								aldaNor_LightingInterface_Ch2.DrawEnergyArc((aldaNor_LightingInterface_Ch2.EnergyArcLocation)i, 1, gateArcDestination);
								done = false;
							}
						if(done)
						{
							// Gives input back, which DroppedLidRotator took away when the lid was
							// released.
							arcState = ArcState.Done;
							IM.AllowInput = true;
							AudioManager.instance.Stop(sunDoor);
						}
						else if((!hasPedestalArc) && playingGemSfx)
						{
							playingGemSfx = false;
							AudioManager.instance.Stop(gateKey);
							AudioManager.instance.Play(sunDoor);
						}
					}
				}
			}
	}
	
	public override void DebugSetSolved (bool _solved)
	{
		base.DebugSetSolved(_solved);
		if((!solved) && (chapter.debugPuzzle == this))  //If some other puzzle is not the debugPuzzle, then we are about to move away from this puzzle and we don't actually need the Obelisk Key at this point, and don't wether to add it to the inventory.
			InventoryManager.instance.DebugAdd(keyInventoryItem);
	}
	
	private enum State
	{
		None,
		KeyGrabbed,
		KeyInserted,
		LatchOpened,
		LidOpened
	}
	public override bool GetCameraViewTriggered (CameraView newCameraView, GameObject selectedGameObject)
	{
		// Only clicks on the latch or lid trigger this puzzle's camera view.
		return selectedGameObject == latch || selectedGameObject == lid;
	}
	
	
	
	
	
	
	
	
	private void InventoryItemStateChange(InventoryItem inventoryItem)
	{
		// Innards are activated before the open animation starts so the rising pieces are visible.
		if(inventoryItem.state == InventoryItem.State.Adding)  //Grabbed
		{
			SetObeliskInnardsSemiActive(true);
			state = State.KeyGrabbed;
			
			obeliskOpenAnimation.Start();
			defaultCameraView.allowed = true;

			((Chapter_2)chapter).topGyroscopePuzzle.IndicateKeyGrabbed();
			((Chapter_2)chapter).obeliskNuclearPuzzle.AllowObeliskTopCameraViews(false);
		}
		else if(inventoryItem.state == InventoryItem.State.Dropped)  //Dropped by clicking on trashcan
		{
			// The key is put back under its original parent at normal scale with its collider off,
			// so it can't be clicked again.
			state = State.KeyInserted;
			key.transform.parent = keyOriginalParent.transform;
			key.collider.enabled = false;
			key.transform.localScale = normalKeyScale;
		}
		else if(inventoryItem.state == InventoryItem.State.Placed)
		{
			// Placing only starts the insertion animation; this branch does not change the state.
			keyInsertionAnimation.Start();
		}
	}
	
	private bool CanPickUpKey(InventoryItem inventoryItem)
	{
		// The key can be taken only after the marbles are solved and only while nothing has
		// happened yet, so it can't be grabbed twice.
		return (((Chapter_2)chapter).topGyroscopePuzzle.GetMarblesSolved() && state == State.None);
	}
	
	
	//The obelisk top needs to split off while the sides open and the box rises.  Sides need to fit back together
	//in '3D space' (nexus's local space) without overlapping, so figure out the rotation of the sides and inversely
	//move the top as it rises.
	
	private void CreateObeliskOpenAnimation()
	{
		// The root blocks input when it starts and gives it back when its children are done.
		obeliskOpenAnimation = new Animate(null, 0, 1);
		obeliskOpenAnimation.AnimationStart = Animate.DisallowInput;
		obeliskOpenAnimation.AnimationChildrenDone = Animate.AllowInput;
		Animate top = new Animate(obeliskTop, 1, 1);  //Need animations that end at the same time for transitions between camera views.
		top.AnimationStart = StartZoomOut;
		top.AnimationDone = ObeliskTopDropped;
		top.Translate(obeliskTopTranslation);
		obeliskOpenAnimation.AddChild(top);
		
		float startTime = 0;
		Animate floor = null;
		// Per face the chain runs top piece, side, left and right table slides, their second
		// slides, fan base, fans and fan rotators, and fan slides. SetObeliskOpen applies the same
		// offsets directly, so the two must stay in step.
		for(int i = 0; i < 4; i++)
		{
			Animate obeliskTopPiece = new Animate(obeliskTops[i], 1);
			obeliskTopPiece.Rotate(topRotation);
			top.AddChild(obeliskTopPiece);
			
			Animate obeliskSidePiece = new Animate(obeliskSides[i], 1);  //Could do obelisk top piece and obelisk side piece in parallel
			obeliskSidePiece.Rotate(sideRotation);
			obeliskTopPiece.AddChild(obeliskSidePiece);
			
			Animate obeliskTableSideL = new Animate(obeliskTableSides[i,0], 1);
			obeliskTableSideL.Translate(tableSideTranslation1);
			obeliskSidePiece.AddChild(obeliskTableSideL);
			
			Animate obeliskTableSideR = new Animate(obeliskTableSides[i,1], 1);
			obeliskTableSideR.Translate(-tableSideTranslation1);
			obeliskSidePiece.AddChild(obeliskTableSideR);
						
			Animate obeliskTableSideLY = new Animate(obeliskTableSides[i,0], 1);
			obeliskTableSideLY.Translate(tableSideTranslation2);
			obeliskTableSideL.AddChild(obeliskTableSideLY);
			
			Animate obeliskTableSideRY = new Animate(obeliskTableSides[i,1], 1);
			obeliskTableSideRY.Translate(tableSideTranslation2);
			obeliskTableSideR.AddChild(obeliskTableSideRY);
						
			Animate obeliskFanBase = new Animate(obeliskFanBases[i], 1);
			obeliskFanBase.Translate(fanBaseTranslation);
			obeliskTableSideRY.AddChild(obeliskFanBase);
						
			Animate obeliskFanL = new Animate(obeliskFans[i,0], 1, startTime);  //Fans lift off and start turning after the top piece is done lifting off.  The order of these animations is reverse of the story sequence.
			obeliskFanL.Rotate(fanRotation);
			obeliskFanBase.AddChild(obeliskFanL);
			
			Animate obeliskFanR = new Animate(obeliskFans[i,1], 1, startTime);
			obeliskFanR.Rotate(-fanRotation);
			obeliskFanBase.AddChild(obeliskFanR);
			
			Animate obeliskFanRotatorL = new Animate(obeliskFanRotators[i,0], 1);
			obeliskFanRotatorL.Rotate(fanRotatorRotation);
			obeliskFanBase.AddChild(obeliskFanRotatorL);
			
			Animate obeliskFanRotatorR = new Animate(obeliskFanRotators[i,1], 1);
			obeliskFanRotatorR.Rotate(-fanRotatorRotation);
			obeliskFanBase.AddChild(obeliskFanRotatorR);
			
			Animate obeliskFanTranslateL = new Animate(obeliskFans[i,0], 1);
			obeliskFanTranslateL.Translate(fanTranslation);
			obeliskFanRotatorL.AddChild(obeliskFanTranslateL);
			
			Animate obeliskFanTranslateR = new Animate(obeliskFans[i,1], 1);
			obeliskFanTranslateR.Translate(fanTranslation);
			obeliskFanRotatorR.AddChild(obeliskFanTranslateR);
			
			// After the loop this holds the last face's right fan slide, and the floor rise is
			// attached there.
			floor = obeliskFanTranslateR;
		}
		Animate obeliskFloorAnimation = new Animate(obeliskFloor, 1);
		obeliskFloorAnimation.Translate(floorTranslation);
		floor.AddChild(obeliskFloorAnimation);
	}
	
	private void StartZoomOut(Animate animation)
	{
		CameraViewManager.instance.Transition(CameraViewId.ObeliskDistantOrbit, CameraMovementTypes.TransitionToExplicit, ZoomType.ZoomOut, 85, 45);
	}

	/// <summary>
	/// Offsets are applied relative to the current transforms, so this expects the pieces still in
	/// their unmoved starting pose.
	/// </summary>
	private void SetObeliskOpen()
	{
		defaultCameraView.allowed = true;
		obeliskTop.transform.Translate(obeliskTopTranslation);
		for(int i = 0; i < 4; i++)
		{
			obeliskTops[i].transform.Rotate(topRotation);
			obeliskSides[i].transform.Rotate(sideRotation);
			obeliskTableSides[i,0].transform.Translate(tableSideTranslation1);
			obeliskTableSides[i,1].transform.Translate(-tableSideTranslation1);
			obeliskTableSides[i,0].transform.Translate(tableSideTranslation2);
			obeliskTableSides[i,1].transform.Translate(tableSideTranslation2);
			obeliskFanBases[i].transform.Translate(fanBaseTranslation);
			obeliskFans[i,0].transform.Rotate(fanRotation);
			obeliskFans[i,1].transform.Rotate(-fanRotation);
			obeliskFanRotators[i,0].transform.Rotate(fanRotatorRotation);
			obeliskFanRotators[i,1].transform.Rotate(-fanRotatorRotation);
			obeliskFans[i,0].transform.Translate(fanTranslation);
			obeliskFans[i,1].transform.Translate(fanTranslation);
		}
		obeliskFloor.transform.Translate(floorTranslation);
		HideGameObjects();
	}

	private void HideGameObjects()
	{
		for(int i = 0; i < gosToHide.Count; i++)
			gosToHide[i].SetActive(false);
	}
	
	private void StartObeliskAnimation(Animate animation)
	{
		chapter.cameraController.enabled = false;
	}
	
	private void UpdateObeliskAnimation(Animate animation)
	{
		// Turns the camera toward the box a little each frame, with Slerp weighted by
		// Time.deltaTime times 2.
		Quaternion lookAt = Quaternion.LookRotation(box.transform.position - Camera.main.transform.position);
		Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, lookAt, Time.deltaTime * 2);
	}
	
	private void ObeliskTopDropped(Animate animation)
	{
		HideGameObjects();
	}
	
	private void EndObeliskAnimation(Animate animation)
	{
	}
	
	private void CreateKeyInsertionAnimation()
	{
		// The key moves into the lock over 2 s, then turns 90 degrees about forward, then the
		// latch plays its custom bounce.
		keyInsertionAnimation = new Animate(key, 2);
		keyInsertionAnimation.SetPosition(keyInsertionPosition);
		Animate keyRotation = new Animate(key, 1);
		keyRotation.Rotate(keyInsertionRotation);
		keyInsertionAnimation.AddChild(keyRotation);
		Animate latchRotation = new Animate(latch, .5f);
		latchRotation.AnimationDone = LatchAnimationDone;  //When the latch is done, it's time to rotate the latch much slower
		latchRotation.AnimationUpdate = CustomLatchAnimation;
		keyRotation.AddChild(latchRotation);
	}
	
	private void SetKeyInserted()
	{
		key.transform.localPosition = Utilities.Set(key.transform.localPosition, keyInsertionPosition);
		key.transform.Rotate(keyInsertionRotation);
		latchRotator.enabled = true;
		// Disabling the collider keeps the inserted key from being clicked.
		key.collider.enabled = false;
	}
	
	private void CustomLatchAnimation(Animate animation)
	{
		// scale is 1 - sin(10s)/(10s), with s = 0 guarded to avoid dividing by zero. At s = 0.2 it
		// is about 0.55, at 0.5 about 1.19 and at 1 about 1.05, so the latch overshoots and
		// settles near 10 degrees.
		float scale = animation.scale == 0 ? (0) : ((-Mathf.Sin(latchInitialRotationDegrees * animation.scale) / (latchInitialRotationDegrees * animation.scale)) + 1);
		latch.transform.localEulerAngles = Utilities.Set(latch.transform.localEulerAngles, latchInitialRotation * scale);
	}
	
	private void LatchAnimationDone(Animate animation)
	{
		// Syncs the rotator with the latch's current angle so dragging starts where the animation
		// stopped.
		latchRotator.SetCurrentDegreesFromObjectRotation();
		latchRotator.SetEnabled(true);
	}
	
	private void DroppedLatchRotator(Rotate rotator)
	{
		// A release counts only past three quarters; below that the latch remains draggable.
		if(rotator.fractionComplete > .75f)
		{
			rotator.SetEnabled(false);
			latch.collider.enabled = false;
			state = State.LatchOpened;
			popLidAnimation.Start();
		}
	}
	
	
	private void CreateLidPopAnimation()
	{
		// The lid pop and the key ejection each last 0.5 s under one root.
		popLidAnimation = new Animate();
		Animate anim = new Animate(lid, .5f);
		anim.AnimationDone = PopLidAnimationDone;
		anim.AnimationUpdate = CustomPopLidAnimation;
		popLidAnimation.AddChild(anim);
		
		Animate keyEjectAnimation = new Animate(key, .5f);
		keyEjectAnimation.Translate(keyEjectDistance);
		popLidAnimation.AddChild(keyEjectAnimation);
	}
	
	private void CustomPopLidAnimation(Animate animation)
	{
		// Same curve as the latch with factor 20; at s = 1 it gives about 0.95, so the lid settles
		// near 5 degrees.
		float scale = animation.scale == 0 ? (0) : ((-Mathf.Sin(20 * animation.scale) / (20 * animation.scale)) + 1);
		lid.transform.localEulerAngles = Utilities.Set(lid.transform.localEulerAngles, lidInitialRotation * scale);
	}
	
	private void PopLidAnimationDone(Animate animation)
	{
		lidRotator.SetCurrentDegreesFromObjectRotation();
		lidRotator.SetEnabled(true);
	}
	
	private void SetLatchOpened()
	{
		// The key is moved relative to its inserted pose, so SetKeyInserted must run first, as
		// LoadPuzzle does.
		key.transform.Translate(keyEjectDistance);
		latch.collider.enabled = false;
	}
	
	private void DroppedLidRotator(Rotate rotator)
	{
		// Past one tenth of the range the lid opens by itself. Input stays off until the arc run
		// in DoUpdate finishes.
		if(rotator.fractionComplete > .1f)
		{
			IM.AllowInput = false;
			rotator.SetEnabled(false);
			state = State.LidOpened;
			finishOpeningLidAnimation.Start();
			solved = true;
		}
	}
	
	private void SetLidOpened()
	{
		gateKeyLift.transform.localPosition = gateKeyTranslation;
		gemAuraValue = 1;
	}
	
	private void CreateFinishOpeningLidAnimation()
	{
		finishOpeningLidAnimation = new Animate();
		Animate lidOpens = new Animate(lid);
		// The lid turns to its full angle at a rate of 45; the 2 s gem rise is attached after it
		// and feeds gemAuraValue.
		lidOpens.RotateAtVelocity(Quaternion.Euler(fullLidRotation), 45);
		finishOpeningLidAnimation.AddChild(lidOpens);
		
		Animate gemRises = new Animate(gateKeyLift, 2);
		gemRises.AnimationUpdate = GemRising;
		gemRises.SetPosition(gateKeyTranslation);
		lidOpens.AddChild(gemRises);
	}
	
	public bool GetObeliskOpen()
	{
		return state >= State.KeyGrabbed;
	}
	
	public void GateKeyOnPedestal(bool _gateKeyOnPedestal)
	{
		gateKeyOnPedestal = _gateKeyOnPedestal;
		if(!gateKeyOnPedestal)
			aldaNor_LightingInterface_Ch2.ShowGateKeyAura(gateKey.transform.position, 0);  //Make sure I remove the aura if I pick the gate up off of the pedestal. 
	}
	
	private void GemRising(Animate animation)
	{
		gemAuraValue = animation.scale;
	}
	
	public override bool Done()
	{
		// The puzzle is done only once the lid-opening animation has also finished, not merely
		// when solved is set.
		return base.Done() && finishOpeningLidAnimation.Done;
	}
	
	
	//Gate
	private void CreateOpenSunDoorAnimation()
	{
		// Only the left door half turns, by 45 degrees about forward over 3 s.
		openSunDoorAnimation = new Animate(sunDoor, 3);
		openSunDoorAnimation.Rotate(sunDoorRotation);
	}
	
	private void SetSunDoorOpen()
	{
		// The rotation is relative, so it should be applied only once, to a closed door.
		sunDoor.transform.Rotate(sunDoorRotation);
	}
	
	public override void StartLeaving(CameraView oldCameraView, CameraView newCameraView, ZoomType zoomType)
	{
		defaultCameraView.cameraViewGameObject.transform.position = cameraViewStartPosition;  //Move the camera back to its original position in case it didn't finish arcing or if I rilled it to go back.
	}
	
	
	
	
	private void SetObeliskInnardsSemiActive(bool active)
	{
		// Used with false on load before the key is grabbed and with true when it is grabbed.
		for(int i = 0; i < obeliskInnards.Count; i++)
			obeliskInnards[i].SetActive(active);
	}
}
