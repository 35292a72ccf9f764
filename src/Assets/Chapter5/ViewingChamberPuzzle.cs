/*
 * Plays a timed sequence with input off: the sub turns toward the pirate ship while rising to its
 * height, pauses, then swings round and climbs away while the ship chases it. Afterwards the
 * puzzle is solved and input is restored. The first active update does the setup and stamps the
 * start time, and later frames choose Rise, Observe or Run by time. Each phase restamps the next
 * phase's start time every frame, so the next window opens on the frame the previous one ends.
 */
using UnityEngine;

public class ViewingChamberPuzzle : Puzzle {
    // pirate ship will manually patrol to this before running the chase sub routine
    public GameObject pirateShipStartLocation;
    public GameObject sub;
    public GameObject pirateShip;
    PirateShip pirateShipScript;
    bool entered = false;
    Quaternion pirateDirection;
    float subStartHeight;
    float startFinalAnimationTime;
    const float risingPeriod = 10f;
    const float observePeriod = 5f;
    const float runningPeriod = 10f;
    float runningSpeed = 30;
    const float runningYawOffset = -180f;
    const float targetRunningPitch = -80f;
    Vector3 subStartPosition;
    Quaternion subStartRotation;

    private float startRisingTime;
    private float startObservingTime;
    private float startRunningTime;

    private Vector3 startRunningRotation;
    private float targetRunningYaw;

	public override void DoStart () {
        pirateShipScript = pirateShip.GetComponent<PirateShip>();
	}

    public override void LoadPuzzle()
    {
        // No progress is saved, so each load replays the whole sequence from its setup frame.
        entered = false;
    }

    public override void DoActiveUpdate()
    {
        if(!entered)
        {
            // first update of the puzzle.
            entered = true;

            IM.AllowInput = false;

            pirateShipScript.StopSearchPattern();

            Utilities.CopyPositionRotation(pirateShipStartLocation, pirateShip);

            pirateShipScript.StartSubChase(sub);

            // Parenting the camera to the sub makes the view follow it through every phase.
            defaultCameraView.transform.parent = sub.transform;

            subStartHeight = sub.transform.position.y;
            subStartRotation = sub.transform.rotation;

            startRisingTime = Time.time;
        }


        if( Time.time < startRisingTime + risingPeriod)
        {
            Rise();
        }
        else if(Time.time < startObservingTime + observePeriod)
        {
            Observe();
        }
        else 
        {
            Run();
        }
    }

    float turnFunction(float time)
    {
        // shifted sigmoid function to turn the ship around over the first part of the rising period
        return 1 / (1 + Mathf.Pow(2.7182818f, -(time-.25f) * 20));
    }

    void Rise()
    {
        float relativeRisingTime = ((Time.time - startRisingTime) / risingPeriod);
        // The target is recomputed every frame, so the sub keeps facing the moving ship, and the
        // lerp always starts from the stored rotation.
        Quaternion finalRotation = Quaternion.LookRotation(pirateShip.transform.position - sub.transform.position);
        sub.transform.rotation = Quaternion.Lerp(subStartRotation, finalRotation,  turnFunction(relativeRisingTime));
        Vector3 newPosition = sub.transform.position;
        newPosition.y = subStartHeight + (pirateShipStartLocation.transform.position.y - subStartHeight) * Functions.Sine01(relativeRisingTime);
        sub.transform.position = newPosition;
        startObservingTime = Time.time;
    }

    void Observe()
    {
        // The sub holds still here, and the last frame fixes the time and heading that the run
        // starts from; for example, yaw 30 gives a target of -150.
        startRunningTime = Time.time;
        startRunningRotation = sub.transform.eulerAngles;
        targetRunningYaw = startRunningRotation.y + runningYawOffset;
    }

    void Run()
    {
        float relativeTime = (Time.time - startRunningTime) / runningPeriod;
        if (relativeTime <= 1)
        {
            Vector3 newRotation = startRunningRotation;
            // only rotate for the first runningPeriod
            newRotation.y = Mathf.Lerp(newRotation.y, targetRunningYaw, Functions.Sine01(relativeTime));
            newRotation.x = Mathf.Lerp(newRotation.x, targetRunningPitch, Functions.Sine01(relativeTime));
            sub.transform.eulerAngles = newRotation;
        }
        // the closer the sub is headed to its target yaw, the faster it moves.
        float angleDiff = Mathf.DeltaAngle(sub.transform.eulerAngles.y, targetRunningYaw);
        // Maps the yaw gap to 0..1: 0° gives 1, 90° gives 0.5 and 180° gives 0. The sub barely
        // moves while it still faces away at the start of the run and speeds up as it turns.
        float speedChangeFactor = Mathf.Cos(angleDiff * Mathf.Deg2Rad) / 2 + .5f;


        sub.transform.Translate(Vector3.forward * Time.deltaTime * runningSpeed * speedChangeFactor);
        // Speed grows by 5 units per second each second, for example from 30 to 80 over ten
        // seconds.
        runningSpeed += Time.deltaTime * 5f;

        // after runningPeriod (10 secs) + 5 secs, solve puzzle
        if(Time.time > startRunningTime + runningPeriod + 5 )
        {
            solved = true;
            IM.AllowInput = true;
        }
    }
}
