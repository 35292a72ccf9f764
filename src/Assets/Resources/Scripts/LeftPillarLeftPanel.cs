/*
 * Runs a wall-panel puzzle with a sliding latch, two hinged doors, a removable crank knob and a
 * five-petal iris. Dragging the latch to either end opens one door, and once both are open the
 * knob can be dropped onto the crank. Dropping it ejects the iris and crank forward so cranking
 * turns the petals. Releasing the crank with the petals far enough open solves the puzzle and
 * unlocks the gem camera view. Picking the knob up into inventory closes up the chapter's ruzzle
 * puzzle, and this panel's own close-up animation rewinds every part and locks the static panel
 * in.
 */
using UnityEngine;

public class LeftPillarLeftPanel : Puzzle
{
	private const int numIrisPetals = 5;
	private const float maxIrisRotation = 60f;
	/// <summary>
	/// Crank travel limit in degrees, five full turns; over this range the petals turn
	/// maxIrisRotation in total.
	/// </summary>
	private const float cranksToOpenIris = 1800f;
	private const float stagingDistance = 0.1f;
	private const float dropLocationSizeMultiplier = 6f;

	private GameObject slider;
	private Slider dialDoorSlider;
	private Vector3 sliderMin;
	private Vector3 sliderMax;
	/// <summary>
	/// Half the latch travel: the slider runs from its start x minus this to its start x plus this.
	/// </summary>
	private float sliderDelta = 5e-2f;

	private GameObject iris;
	private Animate ejectAnimation;
	private Vector3 irisEjectDistance = Vector3.forward*31e-3f;
	private Animate irisAnimation;
	/// <summary>
	/// Petal local rotations captured once in DoStart, before any cranking, so the close-up
	/// animation can rewind to them.
	/// </summary>
	private Vector3[] irisPetalStartingRotations = new Vector3[numIrisPetals];

	private GameObject crank;
	private Rotate crankRotate;
	private GameObject crankHandle;
	private InventoryItem crankHandleInventoryItem;
	private GameObject crankHandlePuzzleLocation;
	private bool crankHandlePlaced;
	private Vector3 crankEjectDistance = Vector3.forward*25e-3f;

	private GameObject leftDoor;
	private GameObject rightDoor;
	private bool leftDoorOpen;
	private bool rightDoorOpen;
	private Animate leftDoorAnimation;
	private Animate rightDoorAnimation;
	private Vector3 doorOpenRotation = Vector3.right*120f;

	public CameraView gemCameraView;

	public GameObject dynamicPanel;
	public GameObject staticPanel;
	/// <summary>
	/// allowDynamicPanel only drops to false after a close-up, and only takes effect when the panel
	/// next switches to static.
	/// </summary>
	private bool showingDynamicPanel = true;
	private bool allowDynamicPanel = true;

	private bool closedUp;
	private Animate closeUpAnimation;

	/// <summary>
	/// Last crank turn count that played the squeak, compared against an integer count.
	/// </summary>
	private float previousRotationPlayed;

	public override void DoStart()
	{
		Utilities.LoadGameObject(ref slider, "DialDoor_Latch");

		Utilities.LoadGameObject(ref iris, "IrisDoorRing");
		Utilities.LoadGameObject(ref crank, "Dial");
		Utilities.LoadGameObject(ref crankHandle, "DialKnob");
		Utilities.LoadGameObject(ref crankHandlePuzzleLocation, "Crank Handle Puzzle Location");

		Utilities.LoadGameObject(ref leftDoor, "DialDoor_001");
		Utilities.LoadGameObject(ref rightDoor, "DialDoor_002");

		// Slider.
		Utilities.AddBoxCollider(slider, new Vector3(2, 3, 1));

		// Crank.
		AudioManager.instance.AddSfxToGameObject(crank, "Squeaky Crank", 0.25f);
		// Captured before LoadPuzzle rotates the petals and before CreateCloseUpAnimation reads
		// them.
		for (int i = 0; i < numIrisPetals; i++)
			irisPetalStartingRotations[i] = iris.transform.GetChild(i).localEulerAngles;

		CreateEjectAnimation();
		CreateDoorOpenAnimation();
		CreateIrisAnimation();
		Utilities.AddBoxCollider(crankHandle);

		crankHandleInventoryItem = new InventoryItem(InventoryItemId.LeftPillarCrankHandle, crankHandle,
			Resources.Load<Texture2D>("InventoryIcons/DialKnob"), Vector3.forward*stagingDistance, null, null,
			InventoryItemStateChange );
		crankHandleInventoryItem.dropNormal = Vector3.forward;
		// Makes the knob's drop target six times more forgiving than the default.
		crankHandleInventoryItem.dropDistanceThreshold *= dropLocationSizeMultiplier;
		// Some extra requirements.
		crankHandleInventoryItem.CanPickUpCustom = CanPickUpCrankHandle;
		crankHandleInventoryItem.CanDropCustom = CanDropCrankHandle;
		InventoryManager.instance.Register(crankHandleInventoryItem);

		// Latch limits along local x, e.g. start x 0 gives -0.05 to 0.05.
		sliderMin = slider.transform.localPosition - Vector3.right*sliderDelta;
		sliderMax = slider.transform.localPosition + Vector3.right*sliderDelta;
		dialDoorSlider = new Slider(this, slider, Vector3.forward, sliderMin, sliderMax);
		dialDoorSlider.UpdateInform = SliderUpdateInform;

		crankRotate = new Rotate(this, crank, Vector3.forward);
		crankRotate.AddRotateHandle(crankHandle);
		// Only the knob acts as a drag handle; the crank body itself does not turn the crank.
		crankRotate.RemoveRotateHandle(crank);
		crankRotate.RotatedCallback = CrankRotated;
		crankRotate.StoppedRotatingCallback = CrankDropped;
		crankRotate.SetLimits(0, cranksToOpenIris);

		CreateCloseUpAnimation();
	}

	public override void LoadPuzzle()
	{
		gemCameraView.allowed = solved;

		// A solved puzzle implies the knob was placed, and the doors likewise below.
		crankHandlePlaced = solved || SavedGame.Get(this, "crankHandlePlaced", noExistDefault: false);
		closedUp = SavedGame.Get(this, "closedUp", noExistDefault: false);
		allowDynamicPanel = !closedUp;

		if (!closedUp)
		{
			// The knob is parented to the crank by default; it is only detached when left loose in
			// the scene.
			crankHandle.transform.parent = crank.transform;

			if (crankHandlePlaced)
			{
				SetIrisAndCrankEjected();
			}
			else
			{
				// A knob neither placed nor carried is put back at its resting spot outside the
				// crank.
				if (crankHandleInventoryItem.state != InventoryItem.State.Inventory)
				{
					Utilities.CopyPositionRotation(crankHandlePuzzleLocation, crankHandle);
					crankHandle.transform.parent = null;
				}
			}

			Vector3 position = slider.transform.localPosition;
			position.x = SavedGame.Get(this, "sliderPosition", position.x);
			slider.transform.localPosition = position;

			leftDoorOpen = solved || SavedGame.Get(this, "leftDoorOpen", noExistDefault: false);
			if (leftDoorOpen)
				SetLeftDoorOpened();

			rightDoorOpen = solved || SavedGame.Get(this, "rightDoorOpen", noExistDefault: false);
			if (rightDoorOpen)
				SetRightDoorOpened();

			crankRotate.Load();
			// Petal rotation is relative, so the saved crank angle is applied once as a single
			// increment from the starting pose.
			IncrementIrisPetals(solved? cranksToOpenIris : crankRotate.currentDegrees);
		}

		UpdatePanelVersion();
	}

	/// <summary>
	/// Keys here must match those read in LoadPuzzle and deleted in ResetPuzzle.
	/// </summary>
	public override void SavePuzzle()
	{
		SavedGame.Set(this, "crankHandlePlaced", crankHandlePlaced);
		SavedGame.Set(this, "sliderPosition", slider.transform.localPosition.x);
		SavedGame.Set(this, "leftDoorOpen", leftDoorOpen);
		SavedGame.Set(this, "rightDoorOpen", rightDoorOpen);
		crankRotate.Save();
		SavedGame.Set(this, "closedUp", closedUp);
	}

	public override void ResetPuzzle()
	{
		SavedGame.DeleteKey(this, "crankHandlePlaced");
		SavedGame.DeleteKey(this, "sliderPosition");
		SavedGame.DeleteKey(this, "leftDoorOpen");
		SavedGame.DeleteKey(this, "rightDoorOpen");
		crankRotate.Reset();
		SavedGame.DeleteKey(this, "closedUp");
	}

	public override void DoActiveUpdate()
	{
		crankRotate.ActiveUpdate();
		dialDoorSlider.ActiveUpdate();
	}

	public override void DoUpdate()
	{
		ejectAnimation.Update();
		leftDoorAnimation.Update();
		rightDoorAnimation.Update();
		crankRotate.Update();
		irisAnimation.Update();
		closeUpAnimation.Update();

		UpdatePanelVersion();
	}

	/// <summary>
	/// Opens at most one door per update: reaching the end position opens the right door, reaching
	/// the start opens the left; each door opens only once.
	/// </summary>
	void SliderUpdateInform(Slider _slider, Slider.State sliderState)
	{
		if (sliderState == Slider.State.Dragging)
		{
			// The float.Epsilon tolerance means the latch must sit exactly on the endpoint.
			if (!rightDoorOpen && Vector3.Distance(slider.transform.localPosition, _slider.endPosition) < float.Epsilon)
			{
				rightDoorOpen = true;
				rightDoorAnimation.Start();
			}
			else if (!leftDoorOpen && Vector3.Distance(slider.transform.localPosition, _slider.startPosition) < float.Epsilon)
			{
				leftDoorOpen = true;
				leftDoorAnimation.Start();
			}
		}
	}

	/// <summary>
	/// Adding to inventory means the knob was picked up, which closes up the ruzzle; placement on
	/// the crank starts the eject.
	/// </summary>
	void InventoryItemStateChange(InventoryItem inventoryItem)
	{
		if (inventoryItem.state == InventoryItem.State.Adding)
		{
			// Close up the ruzzle.
			((Chapter_2)chapter).ruzzlePuzzle.CloseUpPuzzle();
		}
		else if (inventoryItem.state == InventoryItem.State.Placed)
		{
			CrankHandleInventoryItemPlaced();
		}
	}

	void CrankHandleInventoryItemPlaced()
	{
		crankHandlePlaced = true;
		crankHandle.transform.parent = crank.transform;
		ejectAnimation.Start();
	}

	/// <summary>
	/// Turns every petal by the same share of its full travel, e.g. 900 crank degrees gives
	/// 60*900/1800 = 30 degrees; negative increments turn it back.
	/// </summary>
	void IncrementIrisPetals(float rotationInc)
	{
		for (int i = 0; i < iris.transform.childCount; i++)
		{
			float inc = maxIrisRotation*rotationInc/cranksToOpenIris;

			iris.transform.GetChild(i).Rotate(Vector3.forward*inc);
		}
	}

	/// <summary>
	/// Both children move together; only when both finish does the knob's collider grow.
	/// </summary>
	void CreateEjectAnimation()
	{
		ejectAnimation = new Animate();

		Animate irisMove = new Animate(iris, 1);
		irisMove.SetPositionOffset(irisEjectDistance);
		ejectAnimation.AddChild(irisMove);

		Animate crankMove = new Animate(crank, 1);
		crankMove.SetPositionOffset(crankEjectDistance);
		ejectAnimation.AddChild(crankMove);

		ejectAnimation.AnimationChildrenDone = EjectAnimationDone;
	}

	/// <summary>
	/// Triples the knob collider so it is easier to grab for cranking.
	/// </summary>
	void EjectAnimationDone(Animate animation)
	{
		((BoxCollider)crankHandle.collider).size *= 3;
	}

	/// <summary>
	/// Instant version of the eject for loading a placed knob, also disabling its inventory item so
	/// it can no longer be picked up.
	/// </summary>
	void SetIrisAndCrankEjected()
	{
		iris.transform.Translate(irisEjectDistance);
		crank.transform.Translate(crankEjectDistance);
		crankHandle.transform.parent = crank.transform;
		crankHandleInventoryItem.enabled = false;
		EjectAnimationDone(null);
	}

	bool CanPickUpCrankHandle(InventoryItem inventoryItem)
	{
		// The knob can only be taken once the first earlier puzzle is done.
		return earlierPuzzles[0].Done();
	}

	bool CanDropCrankHandle(InventoryItem inventoryItem)
	{
		return leftDoorOpen && rightDoorOpen;
	}

	/// <summary>
	/// The squeak plays each time the crank angle crosses 270 plus a multiple of 360, e.g. 269
	/// gives count 0 and 271 gives count 1.
	/// </summary>
	void CrankRotated(Rotate rotate, float degrees)
	{
		int rot = (int)((rotate.currentDegrees+90f)/360f);
		if(rot != previousRotationPlayed)
		{
			previousRotationPlayed = rot;
			AudioManager.instance.Play(crank);
		}

		IncrementIrisPetals(degrees);
	}

	void CrankDropped(Rotate rotate)
	{
		if (!solved)
		{
			// Solved when petal 0's local z exceeds 30; if it starts at 0, that is past 900 crank
			// degrees.
			if (iris.transform.GetChild(0).localEulerAngles.z > 30)
			{
				solved = true;
				gemCameraView.allowed = true;
				// The iris animation swings the petals fully open; IrisOpenDone also allows the
				// gem view.
				irisAnimation.Start();
			}
		}
	}

	public override void DebugSetSolved(bool _solved)
	{
		base.DebugSetSolved(_solved);

		// Either way the ruzzle is marked closed up; when debugging this unsolved puzzle the knob
		// is put in inventory first.
		if (solved)
		{
			((Chapter_2)chapter).ruzzlePuzzle.DebugSetClosedUp();
		}
		else if (!solved && chapter.debugPuzzle == this)
		{
			InventoryManager.instance.DebugAdd(crankHandleInventoryItem);
			((Chapter_2)chapter).ruzzlePuzzle.DebugSetClosedUp();
		}
	}

	void SetLeftDoorOpened()
	{
		leftDoor.transform.localEulerAngles = doorOpenRotation;
	}

	void SetRightDoorOpened()
	{
		rightDoor.transform.localEulerAngles = doorOpenRotation;
	}

	void CreateDoorOpenAnimation()
	{
		leftDoorAnimation = new Animate(leftDoor, 3);
		leftDoorAnimation.SetRotationOffset(doorOpenRotation);
		leftDoorAnimation.PlaySfxAtStart("Mechanical Hum3", pitch:0.5f, delay:0.25f);

		rightDoorAnimation = new Animate(rightDoor, 3);
		rightDoorAnimation.SetRotationOffset(doorOpenRotation);
		rightDoorAnimation.PlaySfxAtStart("Mechanical Hum3", pitch:0.5f, delay:0.25f);
	}

	void CreateIrisAnimation()
	{
		irisAnimation = new Animate();
		irisAnimation.AnimationChildrenDone = IrisOpenDone;
		for (int i = 0; i < iris.transform.childCount; i++)
		{
			Animate petal = new Animate(iris.transform.GetChild(i).gameObject, 2);
			// Petal i ends at 60 plus 72*i degrees about z, spacing the five petals evenly around
			// the ring.
			petal.RotateAtVelocity(Quaternion.Euler(Vector3.forward*(maxIrisRotation + 360f/numIrisPetals*i)), 20);
			irisAnimation.AddChild(petal);

			if (i == 0)
				petal.PlayFractionatedSfxAtStart("Electro Hum", 0.25f);
		}
	}

	void IrisOpenDone(Animate animation)
	{
		gemCameraView.allowed = true;
	}

	/// <summary>
	/// The dynamic panel shows while a door is open, the camera is on this panel's view or its
	/// children, leaving its parent, or looking from the parent with theta under 25.
	/// </summary>
	void UpdatePanelVersion()
	{
		if (allowDynamicPanel &&
			(leftDoorOpen ||
			rightDoorOpen ||
			CameraViewManager.instance.currentCameraView == defaultCameraView.parent && chapter.cameraController.theta < 25 ||
			CameraViewManager.instance.CurrentCameraViewIsOrIsChildOf(defaultCameraView) ||
			CameraViewManager.instance.cameraViewBeingLeft == defaultCameraView.parent))
			ShowDynamicPanel(true);
		else
			ShowDynamicPanel(false);
	}

	/// <summary>
	/// Swaps only on a change, so objects are toggled once per transition.
	/// </summary>
	void ShowDynamicPanel(bool showDynamicPanel)
	{
		if (showDynamicPanel && !showingDynamicPanel)
		{
			showingDynamicPanel = true;
			staticPanel.SetActive(false);
			dynamicPanel.SetActive(true);
		}
		else if (!showDynamicPanel && showingDynamicPanel)
		{
			// After a close-up this locks allowDynamicPanel off, so the panel stays static from
			// then on.
			allowDynamicPanel = !closedUp;
			showingDynamicPanel = false;
			dynamicPanel.SetActive(false);
			staticPanel.SetActive(true);
		}
	}

	/// <summary>
	/// Rewinds the panel: petals, crank angle and knob scale reset at once, then the iris and crank
	/// retract, then the latch and doors are swung back in the same end-to-end order that opened
	/// them.
	/// </summary>
	void CreateCloseUpAnimation()
	{
		closeUpAnimation = new Animate();
		for (int i = 0; i < iris.transform.childCount; i++)
		{
			Animate petal = new Animate(iris.transform.GetChild(i).gameObject, 2);
			petal.SetRotation(irisPetalStartingRotations[i]);
			closeUpAnimation.AddChild(petal);

			if (i == 0)
				petal.PlayFractionatedSfxAtStart("Electro Hum", 0.25f);
		}

		Animate cranker = new Animate(crank, 2);
		cranker.SetRotation(Vector3.zero);
		closeUpAnimation.AddChild(cranker);

		Animate knob = new Animate(crankHandle, 1);
		knob.SetScale(Vector3.zero);
		closeUpAnimation.AddChild(knob);

		Animate irisUnmove = new Animate(iris, 1);
		irisUnmove.Translate(-irisEjectDistance);
		cranker.AddChild(irisUnmove);

		Animate crankUnmove = new Animate(crank, 1);
		crankUnmove.Translate(-crankEjectDistance);
		cranker.AddChild(crankUnmove);

		Animate sliderLeft = new Animate(slider, 1);
		sliderLeft.SetPosition(-sliderDelta, Vector3.right);
		crankUnmove.AddChild(sliderLeft);

		Animate leftDoorClose = new Animate(leftDoor, 2);
		leftDoorClose.Rotate(-doorOpenRotation);
		leftDoorClose.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
		crankUnmove.AddChild(leftDoorClose);

		Animate sliderRight = new Animate(slider, 0.5f, 2);
		sliderRight.SetPosition(sliderDelta, Vector3.right);
		crankUnmove.AddChild(sliderRight);

		Animate rightDoorClose = new Animate(rightDoor, 2, 1);
		rightDoorClose.Rotate(-doorOpenRotation);
		rightDoorClose.PlayFractionatedSfxAtStart("Mechanical Hum3", 0.5f);
		crankUnmove.AddChild(rightDoorClose);

		Animate sliderBack = new Animate(slider, 0.5f);
		sliderBack.SetPosition(0, Vector3.right);
		rightDoorClose.AddChild(sliderBack);
	}

	/// <summary>
	/// Clears the door flags so SavePuzzle stores a closed panel while the animation plays.
	/// </summary>
	public void CloseUpPuzzle()
	{
		closedUp = true;
		leftDoorOpen = rightDoorOpen = false;
		closeUpAnimation.Start();
	}

	public void DebugSetClosedUp()
	{
		closedUp = true;
		SavePuzzle();
	}
}
