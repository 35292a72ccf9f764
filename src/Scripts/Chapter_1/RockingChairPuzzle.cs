/*
 * Runs a porch puzzle in which a drone flies in and lands on a table, and a double tap on the
 * table solves it. The drone first flies live, stepping forward from a start point while wobbling
 * and rolling. Once it passes the first recorded z it replays a recorded path, one entry per fixed
 * step, and then lands. When the drone comes close, or the binoculars are lifted, the camera and
 * chair turn toward it. The binoculars add a second camera framed inside a GUI overlay. Saves keep
 * only whether the drone landed and whether the cocoa was drained, and solving plays back a fading
 * recorded chair rock.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Overrides the Puzzle hooks. DoStart must run before LoadPuzzle's Init path and before the fixed
/// update, because LiveFlight, ReplayFlight and DoUpdate index the lists it fills from the recorded
/// strings.
/// </summary>
public class RockingChairPuzzle : Puzzle {
	
	/// <summary>
	/// Only INCOMING and LANDED are assigned in this class; flight code acts while the state is not
	/// LANDED.
	/// </summary>
	private enum DroneState { INCOMING, FALLING, LANDED }
	/// <summary>
	/// Advances Closed, Opening, Open, Closing, Closed. OpenBinoculars and CloseBinoculars start
	/// the two timed states, and UpdateBinoculars finishes them.
	/// </summary>
	private enum BinocularState { Closed, Opening, Open, Closing }
	
	// Rocking chair
	private float rockingCycleTimeInSeconds = 4;
	/// <summary>
	/// With a 4 second cycle and a 5 degree maximum, the chair's extra yaw is +5 at 1 s, 0 at 2 s
	/// and -5 at 3 s of rockingTime.
	/// </summary>
	private float rockingMaxAngleInDegrees = 5;
	public GameObject		rockingChair;
	/// <summary>
	/// Euler angles captured in DoStart. The rocking offset is added to these so the chair swings
	/// around its placed pose.
	/// </summary>
	private Vector3			rockingChairInitialRotation = Vector3.zero;
	private const float		rockingChairStandUpForce = 20;
	
	// Drone flight path
	private const float		startTrackingDistance = 200;
	/// <summary>
	/// True from StartTrackingDrone until StopTrackingDrone. TrackDrone does nothing while it is
	/// false, and ShouldStartTrackingDrone refuses to start again while it is true.
	/// </summary>
	private bool 			tracking = false;
	private float			startTrackingTime;
	/// <summary>
	/// Camera and chair rotations at the start of tracking are kept so TrackDrone can slerp from
	/// them as its fraction runs from 0 to 1.
	/// </summary>
	private Quaternion		startTrackingRotation;
	private Quaternion  	startTrackingChairRotation;
	/// <summary>
	/// rockingTime only advances while rocking, so the swing resumes from the phase where it
	/// stopped rather than jumping.
	/// </summary>
	private float			rockingTime;
	private float			previousRockingTime;	
	private bool			rocking = false;
	/// <summary>
	/// Set to the time of the last drag. The swipe callout only appears while it is still 0,
	/// meaning the player has never dragged.
	/// </summary>
	private float			inputTimestamp;

	public CameraView			tableCameraView;
	public ParticleEmitter		smokeTrail;
	private float				minParticles = 10;
	private float				maxParticles = 50;
	public SphereCollider		tableCollider;
	public Renderer				tableCover;
	/// <summary>
	/// Added to every recorded drone position before it is applied.
	/// </summary>
	private Vector3				replayPositionOffset = Vector3.right * -0.930878f;
	public GameObject			droneTableLocation;
	private Vector3				flightPathAngle = new Vector3(5.0f, 0.0f, 0.0f);
	/// <summary>
	/// Flight starts here with eulerAngles y near 180. Its forward axis therefore points toward
	/// negative z, which is the axis LiveFlight watches to hand over to the replay.
	/// </summary>
	private Vector3				droneStartPosition = new Vector3(2.079f, 89.72f, 1000.0f);
	/// <summary>
	/// Units per second. LiveFlight scales it by Time.deltaTime.
	/// </summary>
	private const float			droneVelocity = 50;
	public GameObject			porchFloorMesh;
	public GameObject			drone;
	
	/// <summary>
	/// Saved indirectly: SavePuzzle stores only whether this equals LANDED.
	/// </summary>
	private DroneState			droneState;
	/// <summary>
	/// Accumulated flight time that drives the periodic pitch and yaw wobble in LiveFlight.
	/// </summary>
	private float				droneTime;
	
		// Drone recorded flight
	private string recordedPositions = "2.979151,1.34354,0.3063823,2.979151,1.400911,0.3081872,2.979151,1.455537,0.3119196,2.979151,1.508043,0.3171125,2.979151,1.558897,0.3231733,2.979151,1.608372,0.3294348,2.979151,1.656524,0.3352129,2.979151,1.703185,0.3398644,2.979151,1.747899,0.3476699,2.979151,1.790865,0.3524302,2.979151,1.830613,0.3556113,2.979151,1.866696,0.3571692,2.979151,1.898653,0.3571585,2.979151,1.926032,0.3557288,2.979151,1.948424,0.3531159,2.979151,1.968831,0.3656603,2.979151,1.987334,0.3787253,2.979151,2.002303,0.3928107,2.979151,2.012428,0.4067011,2.979151,2.017464,0.4203984,2.979151,2.021314,0.4341781,2.979151,2.018536,0.4475818,2.979151,2.010674,0.4612839,2.979151,1.997814,0.4754098,2.979151,1.98008,0.4900702,2.979151,1.957629,0.5053569,2.979151,1.930644,0.5213399,2.979151,1.899332,0.5380644,2.979151,1.863913,0.5555497,2.979151,1.824614,0.5737882,2.979151,1.78166,0.592746,2.979151,1.735267,0.6123638,2.979151,1.685632,0.6325589,2.979151,1.632931,0.6532286,2.979151,1.577308,0.6742533,2.979151,1.518873,0.6955011,2.979151,1.457694,0.716832,2.979151,1.393802,0.7381033,2.979151,1.327181,0.7591742,2.979151,1.257776,0.7799111,2.979151,1.18549,0.8001922,2.979151,1.11019,0.8199115,2.979151,1.031713,0.838983,2.979151,0.9498651,0.8573433,2.979151,0.907109,0.8930265,2.979151,0.9495617,0.9,2.979151,0.9865791,0.8997524,2.979151,1.019703,0.8994443,2.979151,1.048929,0.8990746,2.979151,1.074252,0.898642,2.979151,1.09567,0.8981461,2.979151,1.113176,0.8975861,2.979151,1.126768,0.8969618,2.979151,1.136854,0.8959326,2.979151,1.144318,0.8939646,2.979151,1.14807,0.8918428,2.979151,1.148831,0.8893852,2.979151,1.146522,0.8873458,2.979151,1.141482,0.8858838,2.979151,1.133594,0.8849388,2.979151,1.122741,0.8844482,2.979151,1.108829,0.8843578,2.979151,1.091778,0.8846174,2.979151,1.071514,0.8851793,2.979151,1.047976,0.8859975,2.979151,1.02111,0.8868985,2.979151,0.990826,0.8877213,2.979151,0.9570878,0.8883551,2.979151,0.9266358,0.8920152,2.979151,0.9430171,0.8919727,2.979151,0.9546778,0.8899088,2.979151,0.9636857,0.8874403,2.979151,0.9699731,0.8852223,2.979151,0.9737222,0.8836774,2.979151,0.9749411,0.8830659,2.979151,0.9736696,0.8834011,2.979151,0.9698889,0.8846393,2.979151,0.9635511,0.8866804,2.979151,0.9545806,0.8893557,2.979151,0.9428573,0.8923598,2.979151,0.9389943,0.8940536,2.979151,0.9382083,0.8944431";
	/// <summary>
	/// Comma-separated floats read four at a time as x, y, z, w into rotations, paired by index
	/// with the recorded positions.
	/// </summary>
	private string recordedRotations = "0.9336599,-0.1671336,0.04907663,0.3129492,0.8985937,-0.08184882,0.06002348,0.4268809,0.844115,0.005204181,0.06967362,0.5315906,0.7714004,0.09214474,0.07781855,0.6248161,0.682021,0.1770947,0.08428234,0.7045435,0.5779075,0.2582188,0.08892535,0.7690503,0.4613092,0.3337644,0.09164727,0.816943,0.3347452,0.4020996,0.09238932,0.847187,0.222515,0.4609322,0.1005129,0.8531857,0.1079578,0.5063422,0.1043095,0.8491657,-0.008242164,0.5440476,0.106519,0.8322248,-0.1243167,0.5734748,0.1071076,0.8026207,-0.2384996,0.594176,0.1060665,0.760804,-0.3490535,0.6058363,0.1034115,0.7074109,-0.4542962,0.6082782,0.09918301,0.6432537,-0.5433674,0.5808902,0.09230004,0.5989986,-0.6233006,0.5460252,0.09320386,0.5519655,-0.695348,0.5044805,0.09672959,0.5026272,-0.7607027,0.4580777,0.09981146,0.4489254,-0.8189693,0.4074065,0.1019633,0.3910407,-0.8660424,0.3536851,0.1160648,0.333776,-0.9065323,0.2983476,0.1265368,0.2705115,-0.9390323,0.2403805,0.1358934,0.2048627,-0.9632558,0.1802947,0.1440524,0.1374083,-0.9789895,0.1186198,0.1509416,0.0687428,-0.9860946,0.05589949,0.1565005,-0.0005285238,-0.9845085,-0.007313529,0.1606801,-0.0697952,-0.9742453,-0.07046209,0.1634435,-0.1384467,-0.9553952,-0.1329896,0.1647664,-0.205878,-0.9281246,-0.194345,0.164637,-0.2714948,-0.8926738,-0.2539874,0.1630565,-0.3347186,-0.8493552,-0.3113913,0.1600389,-0.3949923,-0.7985505,-0.3660507,0.1556108,-0.4517847,-0.7407076,-0.4174838,0.1498112,-0.5045951,-0.6763363,-0.4652373,0.1426912,-0.5529581,-0.606004,-0.5088904,0.1343135,-0.5964476,-0.5303305,-0.5480582,0.124752,-0.6346801,-0.4499829,-0.5823955,0.114091,-0.6673187,-0.3656692,-0.6115998,0.1024245,-0.6940756,-0.2781325,-0.6354136,0.08985516,-0.7147153,-0.1881445,-0.653627,0.07649387,-0.7290556,-0.09649821,-0.6660796,0.06245841,-0.7369702,-0.004001422,-0.6726614,0.04787245,-0.7383894,0.08853064,-0.6733146,0.03286455,-0.7333006,-0.02878401,-0.6795324,-0.04236534,-0.7318555,-0.01686836,-0.6920898,-0.0491539,-0.7199383,0.01111809,-0.6951533,-0.04361208,-0.7174513,0.03909532,-0.6976401,-0.03803407,-0.7143692,0.06704013,-0.6995482,-0.03242452,-0.7106945,0.09492932,-0.700876,-0.02678807,-0.7064303,0.1227398,-0.7016224,-0.02112941,-0.70158,0.1504484,-0.7017868,-0.01545321,-0.6961478,0.1780323,-0.7013692,-0.009764204,-0.6901381,0.2006869,-0.7010931,-0.004643426,-0.6842307,0.2106669,-0.701753,-0.001501206,-0.6805587,0.2186382,-0.7025524,0.001329798,-0.6772118,0.2208937,-0.703272,0.002743164,-0.675727,0.2203281,-0.7048209,0.00416599,-0.674289,0.2157936,-0.707525,0.005608846,-0.6729116,0.2075834,-0.711257,0.007086216,-0.6715448,0.1959303,-0.7158709,0.008603387,-0.6701241,0.1809655,-0.7212219,0.0101604,-0.6685712,0.1627675,-0.727155,0.01175392,-0.6667941,0.1413956,-0.7334982,0.01337833,-0.664687,0.116902,-0.7400615,0.01502662,-0.6621308,0.0890495,-0.7464054,0.01650626,-0.6593002,0.05800093,-0.7520613,0.0176876,-0.6562979,0.02381982,-0.7566247,0.01849515,-0.6531537,-0.01236092,-0.7569872,-0.01024172,-0.6532326,0.001107048,-0.759354,0.00132917,-0.6506755,0.0184842,-0.7597423,0.01703384,-0.6497383,0.03204834,-0.75941,0.02800203,-0.649219,0.04178035,-0.7587891,0.03575756,-0.6490108,0.04746595,-0.7582234,0.04040268,-0.6490083,0.04942001,-0.7580303,0.04227411,-0.648969,0.04794444,-0.7580943,0.04107333,-0.6490819,0.04303382,-0.7583799,0.03680818,-0.6493483,0.03465171,-0.7588215,0.02948748,-0.6497074,0.02275272,-0.7593108,0.01910995,-0.6500494,0.006946118,-0.7594488,0.00577926,-0.6505044,-0.0003739279,-0.7602903,-8.26429E-05,-0.6495833,-0.001242352,-0.7605858,-0.0006676684,-0.649236";
	private List<Vector3> positions = new List<Vector3>();
	private List<Quaternion> rotations = new List<Quaternion>();
	private List<Vector3> rockingChairPositions = new List<Vector3>();
	private List<Quaternion> rockingChairRotations = new List<Quaternion>();
	
	// Rocking chair recording made by hand
	private string rockingChairPositionsS = "-0.1729531,-0.09573536,0.0923914,-0.1710747,-0.09573328,0.0920708,-0.1710747,-0.09573328,0.0920708,-0.1682268,-0.09570168,0.09158456,-0.164396,-0.09563702,0.09092387,-0.1595904,-0.09554037,0.09007566,-0.1538184,-0.09541437,0.08901617,-0.1471067,-0.09526111,0.08772358,-0.1394415,-0.09507982,0.08635002,-0.1394415,-0.09507982,0.08635002,-0.1308592,-0.09488302,0.08490358,-0.1211636,-0.09461444,0.08319006,-0.1106284,-0.09430391,0.08118825,-0.09929451,-0.09399213,0.07889944,-0.08719175,-0.09372327,0.07621513,-0.08719175,-0.09372327,0.07621513,-0.07395001,-0.09338757,0.0735212,-0.05995555,-0.09304418,0.07100099,-0.04529861,-0.09268364,0.06820518,-0.04529861,-0.09268364,0.06820518,-0.02971156,-0.09224764,0.0649415,-0.0135329,-0.09182376,0.06253088,0.002992529,-0.09137683,0.0599554,0.01983466,-0.09093232,0.05732936,0.01983466,-0.09093232,0.05732936,0.03690563,-0.09048265,0.05483942,0.05407911,-0.09005023,0.05235622,0.07154026,-0.08959715,0.04947942,0.07154026,-0.08959715,0.04947942,0.08891487,-0.08917946,0.04756969,0.1063665,-0.0887306,0.0452111,0.1239517,-0.08826709,0.04229994,0.1405794,-0.08790849,0.04218157,0.1405794,-0.08790849,0.04218157,0.1565646,-0.08749329,0.04159885,0.1714597,-0.08717372,0.04117727,0.184976,-0.08684693,0.0418008,0.184976,-0.08684693,0.0418008,0.1966007,-0.08666007,0.04269824,0.2070022,-0.08629072,0.04405113,0.215167,-0.08608069,0.04565617,0.2212477,-0.08595398,0.04684953,0.2259024,-0.08560565,0.04806764,0.2259024,-0.08560565,0.04806764,0.2288629,-0.08535161,0.04878177,0.2300538,-0.0852315,0.04903849";
	/// <summary>
	/// Read four floats per quaternion in the same way. The chair lists are used only by the
	/// post-solve playback in DoUpdate.
	/// </summary>
	private string rockingChairRotationsS = "-0.001930402,0.1801333,-0.01097767,-0.983579,-0.001945999,0.178826,-0.01098019,-0.9838176,-0.001945999,0.178826,-0.01098019,-0.9838176,-0.001951754,0.1768455,-0.01099091,-0.9841754,-0.001945186,0.1741795,-0.01100876,-0.9846505,-0.00192153,0.1708254,-0.01102589,-0.9852378,-0.001880291,0.1667837,-0.0110385,-0.9859299,-0.001822506,0.1620692,-0.01104585,-0.9867159,-0.001755607,0.1566801,-0.01105863,-0.987586,-0.001755607,0.1566801,-0.01105863,-0.987586,-0.001676918,0.1506294,-0.01105822,-0.9885271,-0.0017097,0.1440301,-0.01137438,-0.9895065,-0.001651518,0.1366775,-0.01154436,-0.990547,-0.001468944,0.1286095,-0.01158594,-0.9916266,-0.001360827,0.1199019,-0.01155172,-0.9927176,-0.001360827,0.1199019,-0.01155172,-0.9927176,-0.001316177,0.1105948,-0.01182817,-0.9937943,-0.001226765,0.1005617,-0.01195089,-0.9948583,-0.00109929,0.08993566,-0.01197748,-0.9958749,-0.00109929,0.08993566,-0.01197748,-0.9958749,-0.000984568,0.07873018,-0.01220653,-0.9968207,-0.0008401563,0.06690162,-0.01228006,-0.9976836,-0.0006824621,0.05479099,-0.01240218,-0.9984206,-0.0005256272,0.04234297,-0.01249285,-0.9990249,-0.0005256272,0.04234297,-0.01249285,-0.9990249,-0.0003648694,0.02969935,-0.01259516,-0.9994795,-0.0002098886,0.01685488,-0.01263686,-0.9997781,-4.969774E-05,0.003806857,-0.01271615,-0.9999119,-4.969774E-05,0.003806857,-0.01271615,-0.9999119,0.0001098199,-0.009339528,-0.01265373,-0.9998763,0.0002803007,-0.02252804,-0.01266471,-0.999666,0.0004564017,-0.03584092,-0.01270394,-0.9992767,0.0005734927,-0.04869108,-0.01248089,-0.9987357,0.0005734927,-0.04869108,-0.01248089,-0.9987357,0.0007399693,-0.06083108,-0.01244194,-0.9980702,0.0008308213,-0.0724182,-0.01218249,-0.9972996,0.0009497023,-0.08285867,-0.01198447,-0.9964888,0.0009497023,-0.08285867,-0.01198447,-0.9964888,0.0008795831,-0.09216906,-0.01148749,-0.9956768,0.001076448,-0.1000203,-0.01148944,-0.9949185,0.001122944,-0.1063509,-0.01127684,-0.9942641,0.0008060058,-0.1115488,-0.01075844,-0.9937004,0.0009892148,-0.1150985,-0.01067946,-0.9932962,0.0009892148,-0.1150985,-0.01067946,-0.9932962,0.00115266,-0.1173128,-0.01065861,-0.9930372,0.001221333,-0.1182212,-0.01063386,-0.9929296";
	/// <summary>
	/// Added after the recorded chair position has been scaled. As the damping factor falls toward
	/// 0, the chair settles at this local position.
	/// </summary>
	private Vector3 rockingChairReplayPositionOffset = new Vector3(0.003382803f, -0.09736868f, 0.05990989f);
	private bool playbackRockingChair = false;
	private int playbackRockingChairIndex = 0;
	/// <summary>
	/// Starts false, so the first playback frame shows index 0, steps to -1, and the next frame
	/// clamps back to 0 and turns forward.
	/// </summary>
	private bool playbackRockingChairForward = false;
	private float playbackRockingChairStartTime;
	
	/// <summary>
	/// Index into positions and rotations. Reaching positions.Count ends the flight through
	/// SetDroneLanded.
	/// </summary>
	private int replayIndex;
	/// <summary>
	/// ReplayFlight runs on fixed steps where updateIndex % updateEveryFrameX == 0. At 1 it runs
	/// every step; at 2 it would run every other step and double the replay's length.
	/// </summary>
	private int updateEveryFrameX = 1;
	/// <summary>
	/// Counts fixed steps since replaying began. The scripted events at 0, 75, 77 and 81 are keyed
	/// to it.
	/// </summary>
	private int updateIndex = 0;
	private bool replaying = false;
	/// <summary>
	/// 0 means not yet set. DoActiveUpdate stamps it on the first active frame, and Init clears it
	/// back to 0.
	/// </summary>
	private float firstActiveTimestamp;
	private Callout swipeCallout;
	private const float swipeModalTriggerTime = 10;
	private float landedTimestamp;
	private Callout doubletapCallout;
	private const float doubleTapModalTriggerTime = 10;

	// Binoculars
	private BinocularState		binocularState;
	private GameObject			binoculars;
	private Texture2D			binocularOverlay;
	private TransformOnly		binocularOriginalTransform;
	private float				binocularsStartTime;
	private const float			binocularsLiftPeriod = 0.5f;
	/// <summary>
	/// Screen rect of the overlay at full size, centred and scaled in InitBinoculars.
	/// binocularsCurrentRect is interpolated toward it while the binoculars open or close.
	/// </summary>
	private Rect				binocularsFullRect;
	private Rect				binocularsCurrentRect;
	private Camera				binocularCamera;
	/// <summary>
	/// Given in a coordinate space binocularCameraRectDim wide across the overlay texture.
	/// InitBinoculars rescales it to screen pixels.
	/// </summary>
	private Rect				binocularCameraRect = new Rect(414, 584, 1219, 784);
	private const float			binocularCameraRectDim = 2048;
	private bool  		        binocularsLiftedAtLeastOnce = false;
	/// <summary>
	/// Starts true in this class, so the flight advances without the player lifting the binoculars.
	/// </summary>
	private bool				autostartDroneFlyIn = true;
	/// <summary>
	/// Seconds for one full tracking pan. OpenBinoculars sets it to binocularsLiftPeriod, and the
	/// proximity trigger sets it to 2.
	/// </summary>
	private float				panToTrackPeriod = 2;
	/// <summary>
	/// Screen point of the binocular model in GUI coordinates, with y flipped. The opening overlay
	/// grows out of this point.
	/// </summary>
	private Vector2				binocularStartingGuiPosition;
	
	// Hot chocolate
	private GameObject			hotChocolateCup;
	private GameObject			hotChocolate;
	private Animate				hotChocolateAnimation;
	/// <summary>
	/// Local offset of 0.03 down that empties the cup. It is used by both the animation and the
	/// instant set on load.
	/// </summary>
	private Vector3				drainedHotChocolateLevel = Vector3.down * 0.03f;
	private bool				drainedHotChocolate = false;
	
	/// <summary>
	/// Parses both recordings before any flight or playback code can index them, and captures the
	/// chair's rest angles. It also builds the binocular camera and loads the cup objects by name.
	/// </summary>
	public override void DoStart() {
		rockingChairInitialRotation = rockingChair.transform.localEulerAngles;
		LoadData(recordedPositions, recordedRotations, positions, rotations);
		LoadData(rockingChairPositionsS, rockingChairRotationsS, rockingChairPositions, rockingChairRotations);
		InitBinoculars();
		swipeCallout = new Callout("swipe");
		doubletapCallout = new Callout("double tap");
		hotChocolate = Utilities.LoadGameObject("Chocloate");
		hotChocolateCup = Utilities.LoadGameObject("Mug_pivot");
		Utilities.AddBoxCollider(hotChocolateCup);
		CreateHotChocolateAnimation();
	}

	/// <summary>
	/// Puts the puzzle into the fly-in state. It clears replay and callout timers, places the drone
	/// at its start pose and keeps the table collider off until the replay enables it. It then
	/// restarts the smoke, snaps the camera view and starts the ambient and engine sounds, with the
	/// birds' volume shaped by FadeInAmbientBirds.
	/// </summary>
	private void Init() {
		replaying = false;
		replayIndex = 0;
		rocking = true;
		inputTimestamp = 0;
		firstActiveTimestamp = 0;
		landedTimestamp = 0;
		playbackRockingChairIndex = 0;
		
		droneState = DroneState.INCOMING;
		drone.transform.position = droneStartPosition;
		drone.transform.localEulerAngles = flightPathAngle;
		tableCollider.enabled = false;
		smokeTrail.emit = true;
		GetComponent<zK_DroneSmoke>().Init();
		CameraViewManager.instance.SnapTo(0, 0);
		AudioManager.instance.Play("Ambient Birds", FadeInAmbientBirds, -1);
		AudioManager.instance.Play(drone, "Drone Engine");
	}
	
	/// <summary>
	/// Restores the cup level first, whatever the drone state. A solved puzzle counts as landed
	/// even without the save key.
	/// </summary>
	public override void LoadPuzzle() {
		drainedHotChocolate = SavedGame.Get(this, "drainedHotChocolate", false);
		if (drainedHotChocolate) {
			SetHotChocolateDrained();
		}
		// Whether landed comes from either source. Landed skips the fly-in entirely, while not
		// landed runs Init.
		bool droneLanded = solved || SavedGame.Get(this, "droneLanded", false);
		if (droneLanded) {
			droneState = DroneState.LANDED;
			// Landed but unsolved restores the tabletop and re-enables the table collider so the
			// double tap can still solve it. A solved load leaves the collider off.
			if (!solved) {
				((Chapter_1)chapter).SetUpTabletop();
				tableCollider.enabled = true;
			}
			AudioManager.instance.PlaySoundtrack(true, 2.5f, 0f);
		}
		else {
			Init();
		}
	}
	
	/// <summary>
	/// Removes both keys, so the next LoadPuzzle reads the defaults of false and the fly-in runs
	/// unless solved is already true.
	/// </summary>
	public override void ResetPuzzle() {
		SavedGame.DeleteKey(this, "droneLanded");
		SavedGame.DeleteKey(this, "drainedHotChocolate");
	}
	
	public override void SavePuzzle() {
		SavedGame.Set(this, "droneLanded", droneState == DroneState.LANDED);
		SavedGame.Set(this, "drainedHotChocolate", drainedHotChocolate);
	}
	
	/// <summary>
	/// Input handling follows a fixed order. Presses are resolved first, then UpdateBinoculars may
	/// mark input consumed, then drag, rocking and double tap are checked. Setting IM.InputConsumed
	/// early keeps the later checks in this method from acting on the same input.
	/// </summary>
	public override void DoActiveUpdate() {
		if (firstActiveTimestamp == 0) {
			firstActiveTimestamp = TimeHelper.time;
		}
		// Only one press action runs per frame. A press while the binoculars are Open closes them,
		// wherever it lands.
		if (!IM.InputConsumed && IM.downThisFrame) {
			if (binocularState == BinocularState.Closed && IM.ClickedObject == binoculars) {
				IM.InputConsumed = true;
				rocking = false;
				OpenBinoculars();
			}
			else if (binocularState == BinocularState.Open) {
				IM.InputConsumed = true;
				CloseBinoculars();
			}
			else if (IM.ClickedObject == hotChocolateCup && !drainedHotChocolate) {
				drainedHotChocolate = true;
				hotChocolateAnimation.Start();
			}
		}
		UpdateBinoculars();

		// A drag stops rocking. Nothing but Init turns it back on, so after the first drag the
		// chair stays where it is.
		if (!IM.InputConsumed && IM.dragging) {
			rocking = false;
			inputTimestamp = TimeHelper.time;
		}
		else if (rocking) {
			float nextTime = TimeHelper.time;
			// Advances by the real time since the previous rocking frame. Example: with
			// previousRockingTime 3.0 and time 3.5, rockingTime grows by 0.5.
			rockingTime = rockingTime + (nextTime - previousRockingTime);
			previousRockingTime = nextTime;
			float angle = rockingMaxAngleInDegrees * Mathf.Sin(2 * Mathf.PI * rockingTime / rockingCycleTimeInSeconds);
			rockingChair.transform.localEulerAngles = rockingChairInitialRotation + Vector3.up * angle;
			// Each rocking frame copies defaultCameraView's object pose into the camera
			// controller's reference position and rotation.
			chapter.cameraController.ModifyRefPosition(defaultCameraView.cameraViewGameObject.transform.position);
			chapter.cameraController.ModifyRefRotation(defaultCameraView.cameraViewGameObject.transform.rotation);
		}
		// The table collider is enabled only after landing, either by the replay or by LoadPuzzle,
		// and it is disabled again here so the solve runs once.
		if (!IM.InputConsumed && tableCollider.enabled 
			&& IM.doubleClick && Utilities.ColliderClicked(tableCollider, IM.position)) {
			tableCollider.enabled = false;
			solved = true;
			// Starts the damped chair playback in DoUpdate. Its clock is
			// playbackRockingChairStartTime.
			playbackRockingChair = true;
			playbackRockingChairStartTime = TimeHelper.time;
			IM.InputConsumed = true;
			CameraViewManager.instance.ZoomIn(tableCameraView);
		}
	}

	public override void DoActiveOnGUI() {
		// The swipe hint appears once. It needs an unlanded drone, no drag yet, and more than 10
		// seconds since the first active frame.
		if (!swipeCallout.showedOnce && droneState != DroneState.LANDED
			&& inputTimestamp == 0 && TimeHelper.time > firstActiveTimestamp + swipeModalTriggerTime) {
			swipeCallout.Show();
		}
		// The double-tap hint appears once, 10 seconds after landedTimestamp.
		if (!doubletapCallout.showedOnce && droneState == DroneState.LANDED
			&& TimeHelper.time > landedTimestamp + doubleTapModalTriggerTime) {
			doubletapCallout.Show();
		}
		swipeCallout.OnGUI();
		doubletapCallout.OnGUI();
		DrawBinoculars();
	}
	
	/// <summary>
	/// Flight steps run on the fixed timestep. Each step either replays one recorded entry or
	/// advances the live flight, and then checks whether the camera should start turning toward the
	/// drone.
	/// </summary>
	public override void DoActiveFixedUpdate() {
		if (binocularsLiftedAtLeastOnce || autostartDroneFlyIn) {
			if (replaying) {
				// updateIndex is read before it is incremented, so the impact sound and audio cut
				// happen on the first replay step. The later events fire only if replaying still
				// lasts that many steps, because SetDroneLanded clears replaying after the last
				// recorded entry.
				if (updateIndex == 0) {
					AudioManager.instance.Play("Drone Impact");
					AudioManager.instance.Stop("Ambient Birds");
					AudioManager.instance.Stop("Drone Engine");
				}
				else if (updateIndex == 75) {
					((Chapter_1)chapter).SetUpTabletop();
				}
				else if (updateIndex == 77) {
					smokeTrail.emit = false;
					tableCollider.enabled = true;
				}
				else if (updateIndex == 81) {
					AudioManager.instance.PlaySoundtrack(true, 5.0f, 1.0f);
				}
				if (updateIndex++ % updateEveryFrameX == 0) {
					ReplayFlight();
				}
			}
			else {
				LiveFlight();
			}
		}
		
		// Coming within startTrackingDistance lowers the binoculars, sets IM.AllowInput false and
		// starts a 2 second pan. SetDroneLanded sets it true again.
		if (droneState != DroneState.LANDED) {
			if (ShouldStartTrackingDrone()) {
				CloseBinoculars();
				IM.AllowInput = false;
				StartTrackingDrone(2);
			}
			TrackDrone();
		}
	}
	
	/// <summary>
	/// Returns false while already tracking, so a pan in progress is not restarted each step.
	/// Otherwise it returns true when the drone is less than 200 units from the main camera.
	/// </summary>
	private bool ShouldStartTrackingDrone() {
		if (tracking) {
			return false;
		}
		float distFromCam = Vector3.Distance(Camera.main.transform.position, drone.transform.position);
		return distFromCam < startTrackingDistance;
	}

	/// <summary>
	/// Records the start poses and time, stops rocking and disables the camera controller so that
	/// TrackDrone alone drives Camera.main.
	/// </summary>
	private void StartTrackingDrone(float _panToTrackPeriod) {
		tracking = true;
		startTrackingTime = TimeHelper.time;
		startTrackingRotation = Camera.main.transform.rotation;
		startTrackingChairRotation = rockingChair.transform.localRotation;
		rocking = false;
		chapter.cameraController.enabled = false;
		panToTrackPeriod = _panToTrackPeriod;
	}
	
	/// <summary>
	/// Recomputes the target every call, so after the pan completes the camera keeps following the
	/// moving drone until StopTrackingDrone.
	/// </summary>
	private void TrackDrone() {
		if (!tracking) {
			return;
		}
		// Zeroing x and z of a LookRotation with no roll keeps only its yaw about the vertical
		// axis, so the camera turns horizontally toward the drone without pitching.
		Quaternion end = Quaternion.LookRotation(drone.transform.position - Camera.main.transform.position);
		end.x = 0;
		end.z = 0;
		// Elapsed time over panToTrackPeriod, clamped and eased. Example: 1 s into a 2 s pan gives
		// 0.5 before easing. The chair is brought upright to identity over the same curve.
		float fraction = Functions.EaseInOut(Mathf.Clamp01(GetTrackingTime()));
		rockingChair.transform.localRotation = Quaternion.Slerp(startTrackingChairRotation, Quaternion.identity, fraction);
		Camera.main.transform.rotation = Quaternion.Slerp(startTrackingRotation, end, fraction);
	}
	
	/// <summary>
	/// Hands the camera back to its controller and moves it to the closest point of the default
	/// view. It does nothing if tracking is not active.
	/// </summary>
	private void StopTrackingDrone() {
		if (!tracking) {
			return;
		}
		tracking = false;
		chapter.cameraController.enabled = true;
		chapter.cameraController.TransitionToClosestPoint(defaultCameraView.cameraViewGameObject);
	}
	
	/// <summary>
	/// Returns the fraction of the pan period elapsed. It can exceed 1, which UpdateBinoculars uses
	/// to end a binocular pan.
	/// </summary>
	private float GetTrackingTime() {
		return (TimeHelper.time - startTrackingTime) / panToTrackPeriod;
	}
	
	// Live drone flight
	private void LiveFlight() {
		// Only the INCOMING state moves the drone here.
		if (droneState == DroneState.INCOMING) {
			// Tilt left to right
			// Tilt front to back
			Vector3 angle = drone.transform.eulerAngles;
			
			// Measured before this step's move. It drives both the smoke density and the roll
			// rate.
			float distFromCam = Vector3.Distance(drone.transform.position, Camera.main.transform.position);
			float period = 10.0f;
			float amplitude = 5.0f;
			// With a 10 s period and 5 degree amplitude, droneTime 0 gives x = 5 + 5 = 10 and y =
			// 180. At 2.5 s it gives x = 5 and y = 185.
			angle.x = flightPathAngle.x + Mathf.Cos(2*Mathf.PI / period * (droneTime % period)) * amplitude;
			angle.y = flightPathAngle.y + 180 + Mathf.Sin(2*Mathf.PI / period * (droneTime % period)) * amplitude;
			droneTime = droneTime + Time.deltaTime;
			
			// The z of eulerAngles is read back unchanged, so the roll added by Rotate below
			// builds up across steps.
			drone.transform.eulerAngles = angle;
			
			// Emission is 10000 divided by distance, clamped to 10 to 50. At 500 units it is 20;
			// at 100 units it clamps to 50; at 1500 units it clamps to 10.
			smokeTrail.minEmission = (Mathf.Clamp(10000.0f / distFromCam, minParticles, maxParticles));
			smokeTrail.maxEmission = smokeTrail.minEmission;
			
			// Degrees per second. At 1000 units it is 0 and at 200 units it is 400, so the roll
			// speeds up as the drone nears; beyond 1000 units it turns negative.
			float rollAmount = (500.0f * (1000 - distFromCam) / 1000.0f);
			drone.transform.position += drone.transform.forward * droneVelocity * Time.deltaTime;
			drone.transform.Rotate(Vector3.forward, rollAmount * Time.deltaTime);
			
			// Crossing the first recorded z hands over to the replay. z is pinned to that value,
			// and ReplayFlight then takes over the pose from the next fixed step.
			if (drone.transform.position.z < positions[0].z) {
				Vector3 dronePosition = drone.transform.position;
				dronePosition.z = positions[0].z;
				drone.transform.position = dronePosition;
				replaying = true;
				SwitchToReplayingFlight();
			}
		}	
	}
	/// <summary>
	/// Splits both strings on commas and parses each value with the invariant culture, so a comma
	/// decimal separator in the device locale cannot misread them. Entries are appended to the
	/// lists passed in, so calling it twice on the same lists would double them.
	/// </summary>
	private void LoadData(string positionsString, string rotationsString, List<Vector3> positionsList, List<Quaternion> rotationsList) {
		string[] positionsArray = positionsString.Split(new char[]{','});
		string[] rotationsArray = rotationsString.Split(new char[]{','});
		
		int SIZE_OF_POSITION = 3;
		int SIZE_OF_ROTATION = 4;
		// COUNT comes from the position string and also bounds the rotation loop, which keeps the
		// two lists the same length by index. A leftover value not filling a full group is logged
		// and ignored.
		int COUNT = positionsArray.Length / SIZE_OF_POSITION;
		if (positionsArray.Length % SIZE_OF_POSITION != 0) {
			Debug.Log("ERROR: There are " + positionsArray.Length + " positions, not a multiple of " + SIZE_OF_POSITION);
		}
		if (rotationsArray.Length % SIZE_OF_ROTATION != 0) {
			Debug.Log("ERROR: There are " + rotationsArray.Length + " positions, not a multiple of " + SIZE_OF_ROTATION);
		}
		
		for (int i = 0; i < COUNT * SIZE_OF_POSITION; i = i + SIZE_OF_POSITION) {
			float x = System.Convert.ToSingle(positionsArray[i], System.Globalization.CultureInfo.InvariantCulture);
			float y = System.Convert.ToSingle(positionsArray[i+1], System.Globalization.CultureInfo.InvariantCulture);
			float z = System.Convert.ToSingle(positionsArray[i+2], System.Globalization.CultureInfo.InvariantCulture);
			positionsList.Add(new Vector3(x, y, z));
		}
		for (int i = 0; i < COUNT * SIZE_OF_ROTATION; i = i + SIZE_OF_ROTATION) {
			float x = System.Convert.ToSingle(rotationsArray[i], System.Globalization.CultureInfo.InvariantCulture);
			float y = System.Convert.ToSingle(rotationsArray[i+1], System.Globalization.CultureInfo.InvariantCulture);
			float z = System.Convert.ToSingle(rotationsArray[i+2], System.Globalization.CultureInfo.InvariantCulture);
			float w = System.Convert.ToSingle(rotationsArray[i+3], System.Globalization.CultureInfo.InvariantCulture);
			rotationsList.Add(new Quaternion(x, y, z, w));
		}
	}
	
	/// <summary>
	/// Fixes the legacy ParticleEmitter's minEnergy and maxEnergy, its particle lifetime, at 10 for
	/// the replayed part of the flight.
	/// </summary>
	private void SwitchToReplayingFlight() {
		smokeTrail.minEnergy = 10.0f;
		smokeTrail.maxEnergy = 10.0f;
	}
	
	// Replaying
	private void ReplayFlight() {
		// Recorded x and y are used as recorded plus the offset. z is rescaled by table.z / last
		// z, so the final entry lands exactly at table.z. Example: for the last index, pos1 equals
		// pos2 and z becomes pos2.z * table.z / pos2.z = table.z.
		if (droneState != DroneState.LANDED) {
			Vector3 pos1 = positions[replayIndex] + replayPositionOffset;
			Vector3 pos2 = positions[positions.Count - 1] + replayPositionOffset;
			float fixedZ = pos1.z;
			Vector3 table = droneTableLocation.transform.position;
			pos1.z = fixedZ * (table.z / pos2.z);
			drone.transform.position = pos1;
			drone.transform.rotation = rotations[replayIndex];
		}
		// The index is incremented after the pose is applied, so each recorded entry is shown
		// once. Reaching Count lands the drone.
		if (++replayIndex == positions.Count) {
			SetDroneLanded();
		}
	}
	
	/// <summary>
	/// Ends the flight. It stops replay stepping, gives input back, returns the camera to its
	/// controller, shows the drone's shadow and stamps the time the double-tap hint counts from.
	/// </summary>
	private void SetDroneLanded() {
		droneState = DroneState.LANDED;
		replaying = false;
		IM.AllowInput = true;
		StopTrackingDrone();
		aldaNor_LightingInterface.ShowItemShadow(aldaNor_LightingInterface.PorchTableItem.Drone, true);
		landedTimestamp = TimeHelper.time;
	}
	
	// Box collider
	private void AddBoxCollider() {
		// Takes the first child's world-space render bounds and converts them into drone-local
		// collider values. It subtracts the drone position and divides by localScale.x alone,
		// which treats the scale as uniform.
		Bounds bounds = drone.transform.GetChild(0).renderer.bounds;
		drone.AddComponent<BoxCollider>();
		drone.GetComponent<BoxCollider>().center = (bounds.center - drone.transform.position) / drone.transform.localScale.x;
		drone.GetComponent<BoxCollider>().size = bounds.size / drone.transform.localScale.x;
	}
	
	/// <summary>
	/// Disables rather than removes the collider, so it needs the collider AddBoxCollider created.
	/// </summary>
	private void RemoveBoxCollider() {
		drone.GetComponent<BoxCollider>().enabled = false;
	}
	
	/// <summary>
	/// Runs every frame, not just while active, so callouts, the chair playback and the cocoa
	/// animation keep updating.
	/// </summary>
	public override void DoUpdate() {
		swipeCallout.Update();
		doubletapCallout.Update();
		// Plays the recorded chair motion back and forth, one entry per frame. At either end the
		// index is clamped and the direction reversed, which shows the end entry on two
		// consecutive frames.
		if (playbackRockingChair) {
			if (playbackRockingChairIndex >= rockingChairPositions.Count) {
				playbackRockingChairIndex = rockingChairPositions.Count - 1;
				playbackRockingChairForward = false;
			}
			else if (playbackRockingChairIndex < 0) {
				playbackRockingChairIndex = 0;
				playbackRockingChairForward = true;
			}
			// A damping factor of 1 / pi^(t/2). At t = 0 it is 1, at 2 s it is about 0.32 and at 4
			// s it is about 0.10, so the rocking fades toward the offset pose and zero angles.
			float lerp = 1/Mathf.Pow(Mathf.PI, (TimeHelper.time - playbackRockingChairStartTime) / 2.0f);
			// ROCKING CHAIR POSITION
			rockingChair.transform.localPosition = rockingChairPositions[playbackRockingChairIndex] * lerp + rockingChairReplayPositionOffset;
			// ROCKING CHAIR ROTATION
			Vector3 angles = rockingChairRotations[playbackRockingChairIndex].eulerAngles;
			// The angles pass through Utilities.CorrectAngle before scaling, and the result
			// replaces the chair's local Euler angles.
			angles = Utilities.CorrectAngle(angles) * lerp;
			rockingChair.transform.localEulerAngles = angles;
			
			if (playbackRockingChairForward) {
				playbackRockingChairIndex++;
			}
			else {
				playbackRockingChairIndex--;
			}
		}
		hotChocolateAnimation.Update();
	}
	
	// Binoculars
	
	private void InitBinoculars() {
		// Looks the model up by name and records its resting transform, which UpdateBinoculars
		// restores once the binoculars close. It also gives the model a box collider.
		binoculars = GameObject.Find("Binoc");
		binocularOverlay = Resources.Load<Texture2D>("Binoculars_005");
		Utilities.AddBoxCollider(binoculars);
		binocularsCurrentRect = new Rect();
		binocularOriginalTransform = new TransformOnly(binoculars);
		// Full rect needs to take into account aspect ratio
		float scale = Utilities.GetAspectRatio(binocularOverlay.width, binocularOverlay.height, Screen.width, Screen.height);
		binocularsFullRect = new Rect(Screen.width / 2.0f - binocularOverlay.width * scale / 2.0f,
										Screen.height / 2.0f - binocularOverlay.height * scale / 2.0f,
										binocularOverlay.width * scale, binocularOverlay.height * scale);
		// Converts the camera rect from its 2048-wide space to texture pixels, then to screen
		// pixels. Example: a 1024-wide overlay gives 0.5, so at scale 1 the position (414, 584)
		// becomes (207, 292).
		float cameraRectScale = binocularOverlay.width / binocularCameraRectDim;
		binocularCameraRect.position *= scale * cameraRectScale;
		binocularCameraRect.size *= scale * cameraRectScale;
		
		// The second camera is on the binocular object, so it sees from wherever that object is
		// placed and aimed. Its 2 degree field of view gives the magnified view, and the empty
		// pixel rect keeps it from covering the screen until the opening animation sizes it.
		binocularCamera = binoculars.AddComponent<Camera>();
		binocularCamera.fieldOfView = 2.0f;
		binocularCamera.farClipPlane = Camera.main.farClipPlane;
		binocularCamera.pixelRect = new Rect();
	}
	
	private void OpenBinoculars() {
		// Does nothing unless the binoculars are Closed and the drone has not landed.
		if (binocularState != BinocularState.Closed || droneState == DroneState.LANDED) {
			return;
		}
		binocularStartingGuiPosition = Camera.main.WorldToScreenPoint(binoculars.transform.position);
		// WorldToScreenPoint measures y from the bottom, while GUI rects measure it from the top,
		// hence the flip.
		binocularStartingGuiPosition.y = Screen.height - binocularStartingGuiPosition.y;
		binocularsStartTime = TimeHelper.time;
		binoculars.renderer.enabled = false;
		aldaNor_LightingInterface.ShowBinocularShadow(false);
		binocularState = BinocularState.Opening;
		// Moves the binocular object, and with it the second camera, to the main camera's pose.
		// The model is hidden, and a short pan toward the drone starts with the lift period.
		Utilities.CopyPositionRotation(Camera.main.gameObject, binoculars);
		binocularsLiftedAtLeastOnce = true;
		binocularCamera.enabled = true;
		// The pan uses binocularsLiftPeriod, so UpdateBinoculars ends this tracking as soon as
		// GetTrackingTime passes 1.
		StartTrackingDrone(binocularsLiftPeriod);
	}
	
	private void CloseBinoculars() {
		// Closing or already Closed is left alone. This lets the proximity trigger call it
		// unconditionally.
		if (binocularState == BinocularState.Closing || binocularState == BinocularState.Closed) {
			return;
		}
		aldaNor_LightingInterface.BinocularsAreBeingLowered();
		binocularsStartTime = TimeHelper.time;
		binocularState = BinocularState.Closing;
		StopTrackingDrone();
	}
	
	/// <summary>
	/// While the binoculars are not Closed, this consumes all input for the frame and keeps the
	/// second camera aimed at the drone. During Opening and Closing it animates the overlay rect
	/// and a matching camera pixel rect over binocularsLiftPeriod.
	/// </summary>
	private void UpdateBinoculars() {
		if (binocularState != BinocularState.Closed) {
			IM.InputConsumed = true;
			binoculars.transform.LookAt(drone.transform);
			if (tracking && GetTrackingTime() > 1.0f) {
				StopTrackingDrone();
			}
		}
		if (binocularState == BinocularState.Opening || binocularState == BinocularState.Closing) {
			// Runs 0 to 1 over half a second. Closing reverses it so the same lerps shrink the
			// overlay, moving it toward Constants.screenSize * 0.99 instead of the model's screen
			// point.
			float fraction = Mathf.Clamp01((TimeHelper.time - binocularsStartTime) / binocularsLiftPeriod);
			if (binocularState == BinocularState.Closing) {
				fraction = 1.0f - fraction;
				binocularsCurrentRect.position = Vector2.Lerp(Constants.screenSize * 0.99f, binocularsFullRect.position, fraction);
			}
			else {
				binocularsCurrentRect.position = Vector2.Lerp(binocularStartingGuiPosition, binocularsFullRect.position, fraction);
			}
			binocularsCurrentRect.size = Vector2.Lerp(Vector2.zero, binocularsFullRect.size, fraction);
			// The overlay rect uses a top-left origin but pixelRect uses bottom-left, so y becomes
			// Screen.height minus the camera rect's bottom edge. Example: at fraction 1 with the
			// overlay top at 0, a camera rect at y 292 and 392 high, the y is Screen.height - 684.
			Rect cameraRect = new Rect(binocularsCurrentRect.position.x + binocularCameraRect.position.x * fraction,
				Screen.height - (binocularsCurrentRect.position.y + (binocularCameraRect.position.y + binocularCameraRect.size.y) * fraction),
				binocularCameraRect.size.x * fraction, binocularCameraRect.size.y * fraction);
			// The second camera stays off until its rect is more than 5 pixels on each side.
			binocularCamera.enabled = cameraRect.size.x > 5 && cameraRect.size.y > 5;
			binocularCamera.pixelRect = cameraRect;
			if (fraction >= 1.0f && binocularState == BinocularState.Opening) {
				binocularState = BinocularState.Open;
			}
			else if (fraction <= 0.0f && binocularState == BinocularState.Closing) {
				// Fully closed: the camera is off, the model is back in its original transform and
				// visible again, and its shadow is shown.
				binocularState = BinocularState.Closed;
				binocularCamera.enabled = false;
				Utilities.CopyPositionRotation(binocularOriginalTransform, binoculars);
				binoculars.renderer.enabled = true;
				aldaNor_LightingInterface.ShowBinocularShadow(true);
			}
		}
	}
	
	/// <summary>
	/// Must run from OnGUI, because GUI.DrawTexture only draws there. It reuses the rect that
	/// UpdateBinoculars computed for this frame.
	/// </summary>
	private void DrawBinoculars() {
		if (binocularState != BinocularState.Closed) {
			GUI.DrawTexture(binocularsCurrentRect, binocularOverlay, ScaleMode.ScaleToFit);
		}
	}
	
	/// <summary>
	/// Volume callback for the ambient birds. While the chapter fade-in is under way, volume
	/// follows its fraction of the original volume. After that, each loop fades in and out over 0.5
	/// s. Example: time 0.25 gives 0.5, and in a 10 s clip time 9.8 gives 0.4.
	/// </summary>
	private void FadeInAmbientBirds(AudioSource audioSource) {
		if (chapter.fadeIn.fadeFractionDone < 1) {
			audioSource.volume = AudioManager.instance.GetOriginalVolume(audioSource) * chapter.fadeIn.fadeFractionDone;
		}
		else {
			float time = AudioManager.GetTime(audioSource);
			float fadeTime = 0.5f;
			if (time < fadeTime) {
				// At beginning
				audioSource.volume = time / fadeTime;
			}
			else if (time > audioSource.clip.length - fadeTime) {
				// At end
				audioSource.volume = (audioSource.clip.length - time) / fadeTime;
			}
			else {
				audioSource.volume = 1;
			}
		}
	}
	
	// Hot chocolate
	
	private void CreateHotChocolateAnimation() {
		// The drain animation is the single local translation drainedHotChocolateLevel applied to
		// the liquid object.
		hotChocolateAnimation = new Animate(hotChocolate, 1);
		hotChocolateAnimation.Translate(drainedHotChocolateLevel);
	}

	private void SetHotChocolateDrained() {
		// Moves the liquid by the same offset in one step, used when a save says the cup was
		// already drained.
		hotChocolate.transform.Translate(drainedHotChocolateLevel);
	}
	
	/// <summary>
	/// Disabling the emitter component while paused stops the smoke trail, and unpausing turns it
	/// back on.
	/// </summary>
	public override void Pause(bool pause) {
		smokeTrail.enabled = !pause;
	}
}
