/*
 * Runs a two-latch panel. Clicking a rocker switch, allowed only after the chapter's eye placement
 * puzzle is done, turns on two light bars. After that, each latch can be dragged by any pointer
 * along its local x axis, and each bar shows its latch's travel between an 8 percent floor and
 * 100. A latch released early eases back to its start; when both sit exactly at their ends, the
 * puzzle is solved and eight petals slide open over three seconds. Only the switch state is saved
 * here, and a solved load snaps the latches and petals to their open positions.
 */
using UnityEngine;
using System.Collections.Generic;



/// <summary>
/// Per-latch drag state: draggingKey is the IM.inputs key holding the latch (-1 before any grab),
/// planeTouchPosition is the grab point in the latch parent's local space, and the drop fields
/// describe the ease back to startX.
/// </summary>
public class Latch
{
    public float startX = 0.0f;
    public float endX = 0.0f;
    public int draggingKey = -1;

    public FanPanelLeftAccessPuzzle.LatchState latchState;


    public Vector3 planeTouchPosition;
    public Plane plane;
    public GameObject latch;

    public float dropTime;
    public float dropX;
    public float endDropTime;


}
public class FanPanelLeftAccessPuzzle : Puzzle
{
    /// <summary>
    /// Seconds to ease a latch back from its end; shorter travel scales this down.
    /// </summary>
    const float latchClosePeriod = 0.5f;
    const float animationPeriod = 3f;
    const float petalOpenPosition = 0.0003f;
    const float minLightPercent = 8f;
    const float dipswitchDegrees = 30;
    /// <summary>
    /// Both latches travel 0.0007 toward negative local x, so startX exceeds endX in each row.
    /// </summary>
    float[,] latchStartEnd = new float[,]{
        {-0.0001f, -0.0008f}, //obverse latch position 1
        { 0.0008f,  0.0001f}, //obverse latch position 2
    };
    public enum LatchState
    {
        NONE,
        DRAGGING,
        DROPPING
    }

    public GameObject latch1;
    public GameObject latch2;
    bool DEBUG_RESET = false;
    float debugPixelDiff = 0.0f;

    Latch[] latches;

    bool animationActive = false;
    float animationStartTime;

    public GameObject petalParent;

    public GameObject rockerSwitch;
    public CameraView rockerSwitchCameraView;
    bool rockerSwitchDone = false;
    Animate rockerSwitchAnimation;

    public override void DoStart()
    {
        latches = new Latch[2];
        latches[0] = new Latch();
        latches[1] = new Latch();

        latches[0].latch = latch1;
        latches[0].startX = latchStartEnd[0, 0];
        latches[0].endX = latchStartEnd[0, 1];
        // The drag plane passes through the latch's start pose with its up axis as normal, and it
        // stays fixed afterwards.
        latches[0].plane = new Plane(latches[0].latch.transform.up, latches[0].latch.transform.position);

        latches[1].latch = latch2;
        latches[1].startX = latchStartEnd[1, 0];
        latches[1].endX = latchStartEnd[1, 1];
        latches[1].plane = new Plane(latches[1].latch.transform.up, latches[1].latch.transform.position);

        Utilities.AddBoxCollider(rockerSwitch);
        // The switch turns 60 degrees over 0.1 s, matching the closed -30 and open +30 used by the
        // snap methods.
        rockerSwitchAnimation = new Animate(rockerSwitch, 0.1f);
        rockerSwitchAnimation.SetRotationOffset(Vector3.right * dipswitchDegrees * 2.0f);
        rockerSwitchAnimation.PlaySfxAtStart("Switch_On");
    }

    public override void LoadPuzzle()
    {
        if (DEBUG_RESET)
        {
            solved = false;
            ResetPuzzle();
        }

        rockerSwitchDone = SavedGame.Get(this, "rockerSwitchDone", false);
        if (rockerSwitchDone)
            SnapRockerSwitchOpen();
        else
            SnapRockerSwitchClosed();
        if (!solved)
        {
            latches[0].latch.transform.localPosition = Utilities.Set(latches[0].latch.transform.localPosition, latches[0].startX * Vector3.right);
            latches[1].latch.transform.localPosition = Utilities.Set(latches[1].latch.transform.localPosition, latches[1].startX * Vector3.right);
            Utilities.AddBoxCollider(latches[0].latch);
            Utilities.AddBoxCollider(latches[1].latch);
        }
        else
        {
            latches[0].latch.transform.localPosition = Utilities.Set(latches[0].latch.transform.localPosition, latches[0].endX * Vector3.right);
            latches[1].latch.transform.localPosition = Utilities.Set(latches[1].latch.transform.localPosition, latches[1].endX * Vector3.right);
            // Offsets the first eight children by the full open distance along each one's local
            // right, matching the end of the DoUpdate animation when they start at the local
            // origin.
            for (int i = 0; i < 8; i++) //open petals
            {
                Transform petal = petalParent.transform.GetChild(i);
                Vector3 position = petal.localPosition + petal.localRotation * Vector3.right * petalOpenPosition;
                petal.localPosition = position;
            }
            SetLightPercentComplete(0, 100);
            SetLightPercentComplete(1, 100);
        }
    }

    public override void SavePuzzle()
    {
        SavedGame.Set(this, "rockerSwitchDone", rockerSwitchDone);
    }

    public override void ResetPuzzle()
    {
        SavedGame.Set(this, "rockerSwitchDone", false);
    }

    public override void DoActiveUpdate()
    {
        //Allow the action to happen with keyboard and mouse is pressed alone (not just with mouse down)
        if (Input.GetKey(KeyCode.LeftShift))
        {
            // Holding Left Shift copies input 0 into input 1, shifted by the screen-x gap between
            // the latches (computed once), so one pointer drives both. With the pointer on latch2,
            // the copy lands on latch1.
            if (debugPixelDiff == 0.0f)
            {
                debugPixelDiff = Camera.main.WorldToScreenPoint(latch1.transform.position).x - Camera.main.WorldToScreenPoint(latch2.transform.position).x;
            }
            IM.inputs[1] = new InputData(IM.inputs[0]);
            IM.inputs[1].downPosition = IM.inputs[0].downPosition + Vector3.right * debugPixelDiff;
            IM.inputs[1].position = IM.inputs[0].position + Vector3.right * debugPixelDiff;
        }
        // The switch needs an unconsumed press on it this frame and the eye placement puzzle done;
        // the lights then jump to their floor.
        if (!rockerSwitchDone && !IM.InputConsumed && IM.downThisFrame)
        {
            if (IM.ClickedObject == rockerSwitch &&
                ((Chapter_1)chapter).eyePlacementPuzzle.Done())
            {
                IM.InputConsumed = true;
                rockerSwitchDone = true;
                rockerSwitchAnimation.Start();
                SetLightPercentComplete(0, 0);
                SetLightPercentComplete(1, 0);
            }
        }



        if (rockerSwitchDone)
        {
            // Each new unconsumed press is raycast, and hitting a latch whose plane the pointer
            // meets claims that input for the latch. The touch point is stored in the parent's
            // local space so later moves compare in the same space as localPosition.
            foreach (KeyValuePair<int, InputData> entry in IM.inputs)
            {
                if (!entry.Value.inputConsumed && entry.Value.downThisFrame)
                {
                    RaycastHit hit;
                    GameObject clickedObject = Utilities.GetClickedGameObject(entry.Value.downPosition, out hit);
                    for (int i = 0; i < latches.Length; i++)
                    {
                        if (clickedObject == latches[i].latch)
                        {
                            if (Utilities.InputPlaneIntersectionPoint(IM.inputs[entry.Key].position, latches[i].plane, out latches[i].planeTouchPosition))
                            {
                                entry.Value.inputConsumed = true;
                                latches[i].latchState = LatchState.DRAGGING;
                                latches[i].draggingKey = entry.Key;
                                latches[i].planeTouchPosition = latches[i].latch.transform.parent.transform.InverseTransformPoint(latches[i].planeTouchPosition);
                            }
                            break;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < latches.Length; i++)
        {
            // Position is startX plus the pointer's x shift since the grab, clamped with bounds
            // passed start first. Example for latch 0 (start -0.0001, end -0.0008): a shift of
            // -0.00035 gives -0.00045, half travel, so the bar shows 8 + 0.5 * 92 = 54.
            if (latches[i].latchState == LatchState.DRAGGING && IM.inputs[latches[i].draggingKey].dragging)
            {
                IM.inputs[latches[i].draggingKey].inputConsumed = true;
                
                Vector3 newtarget;
                if (!solved && Utilities.InputPlaneIntersectionPoint(IM.inputs[latches[i].draggingKey].position, latches[i].plane, out newtarget))
                {
                    newtarget = latches[i].latch.transform.parent.transform.InverseTransformPoint(newtarget);

                    float diff = (newtarget.x - latches[i].planeTouchPosition.x);
                    Vector3 latchPosition = latches[i].latch.transform.localPosition;
                    latchPosition.x = Utilities.ClampCasual(latches[i].startX + diff, latches[i].startX, latches[i].endX);
                    latches[i].latch.transform.localPosition = latchPosition;
                    float percentComplete = Mathf.Abs((latchPosition.x - latches[i].startX) / (latches[i].endX - latches[i].startX));
                    SetLightPercentComplete(i, percentComplete);
                }
            }
        }
        if (!solved)
        {
            // Both latches must sit exactly at endX; solving starts the petal animation.
            if (latches[0].latch.transform.localPosition.x == latches[0].endX)
            {
                if (latches[1].latch.transform.localPosition.x == latches[1].endX)
                {
                    solved = true;
                    //Start animating open petals
                    animationStartTime = TimeHelper.time;
                    animationActive = true;
                }
            }
        }
        // Every held latch keeps consuming its input. On release, an unsolved latch starts
        // dropping back, with endDropTime scaling the 0.5 s period by the travelled fraction, so a
        // release at half travel eases back over 0.25 s. Once solved, a held latch just stops in
        // place.
        for (int i = 0; i < latches.Length; i++)
        {
            if (latches[i].latchState == LatchState.DRAGGING)
            {
                IM.inputs[latches[i].draggingKey].inputConsumed = true;
                if (solved || IM.inputs[latches[i].draggingKey].upThisFrame)
                {
                    latches[i].latchState = solved ? LatchState.NONE : LatchState.DROPPING;
                    latches[i].dropTime = TimeHelper.time;
                    latches[i].dropX = latches[i].latch.transform.localPosition.x;
                    latches[i].endDropTime = latches[i].dropTime + latchClosePeriod * (latches[i].dropX - latches[i].startX) / (latches[i].endX - latches[i].startX);
                }
            }
        }
    }

    public override void DoUpdate()
    {
        rockerSwitchAnimation.Update();

        for (int i = 0; i < latches.Length; i++)
        {
            if (latches[i].latchState == LatchState.DROPPING) //Otherwise it will keep stopping the animation
            {
                // Eases from the release position to startX between dropTime and endDropTime,
                // updating the bar as it goes, then returns to NONE.
                float x = AnimationCurve.EaseInOut(latches[i].dropTime, latches[i].dropX, latches[i].endDropTime, latches[i].startX).Evaluate(TimeHelper.time);
                latches[i].latch.transform.localPosition = Utilities.Set(latches[i].latch.transform.localPosition, Vector3.right * x);
                float percentComplete = Mathf.Abs((x - latches[i].startX) / (latches[i].endX - latches[i].startX));
                SetLightPercentComplete(i, percentComplete);
                if (TimeHelper.time > latches[i].endDropTime) {
                    latches[i].latchState = LatchState.NONE;
                }
            }
        }

        if (animationActive)
        {
            // Petals follow an ease from 0 to the open offset over three seconds, each placed
            // along its own local right from the local origin.
            float x = AnimationCurve.EaseInOut(animationStartTime, 0, animationStartTime + animationPeriod, petalOpenPosition).Evaluate(TimeHelper.time);
            for (int i = 0; i < 8; i++) //open petals
            {
                Transform petal = petalParent.transform.GetChild(i);
                petal.localPosition = petal.localRotation * Vector3.right * x;
            }

            if (TimeHelper.time > animationStartTime + animationPeriod)
            {
                animationActive = false;
            }
        }
    }

    void SnapRockerSwitchOpen()
    {
        // Open leaves the lights at the 8 percent floor, while closed turns them fully off, below
        // that floor.
        rockerSwitch.transform.localEulerAngles = Vector3.right * dipswitchDegrees;
        SetLightPercentComplete(0, 0);
        SetLightPercentComplete(1, 0);
    }
    void SnapRockerSwitchClosed()
    {
        rockerSwitch.transform.localEulerAngles = Vector3.right * (-1.0f*dipswitchDegrees);
        TurnLightsOff();
    }

    public override void DebugSetSolved(bool _solved)
    {
        base.DebugSetSolved(_solved);
        // When forced unsolved while it is the chapter's debug puzzle, the camera jumps to the
        // switch view.
        if (!solved && chapter.debugPuzzle == this)
        {
            CameraViewManager.instance.SetCurrentCameraView(rockerSwitchCameraView);
        }
    }

    private void SetLightPercentComplete(int sliderIndex, float percentComplete)
    {
        // Maps a 0 to 1 fraction onto minLightPercent to 100, so 0 gives 8 and 1 gives 100. Index
        // 0 drives the first bar, and any other index drives the second.
        float range = 100 - minLightPercent;
        percentComplete = minLightPercent + percentComplete * range;
        if (sliderIndex == 0)
        {
            aldaNor_LightingInterface.SetDroneLeftIrisSliderLightBarProgress_1(percentComplete);
        }
        else
        {
            aldaNor_LightingInterface.SetDroneLeftIrisSliderLightBarProgress_2(percentComplete);
        }
    }

    private void TurnLightsOff()
    {
        aldaNor_LightingInterface.SetDroneLeftIrisSliderLightBarProgress_1(0);
        aldaNor_LightingInterface.SetDroneLeftIrisSliderLightBarProgress_2(0);
    }
}
