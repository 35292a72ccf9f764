/*
 * Sets up and runs chapter two. Start can build debug toggle groups, then creates an
 * ObeliskManager, collects the obelisk box colliders and switches them off, registers each puzzle
 * component through AddPuzzle, and finally calls LoadChapter. LoadChapter, ResetChapter and
 * SaveChapter each run the base version first and then pass the call on to obeliskManager, so the
 * obelisk stages are loaded, reset and saved together with the chapter. Each frame, Update may
 * lower the quality, updates the obelisks only while not paused, and always runs PostUpdate.
 * CheckZoomInAllowed stops a zoom from the distant orbit to a pillar orbit when the pointer is
 * over the obelisk box.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chapter_2 : Chapter
{
    /// <summary>
    /// Frame-rate floor: Update drops one quality level only when the weighted average fps is below
    /// this and the current level has lasted more than 30 seconds.
    /// </summary>
    private const float lowFps = 10f;

    public GameObject dronePanormaTransform;
    public GameObject droneOrbitTransform;
    public ObeliskManager obeliskManager;

    // Obelisk puzzles
    public RuzzlePuzzle ruzzlePuzzle;
    public RightPillarLeftPanel rightPillarLeftPanel;
    public LeftPillarLeftPanel leftPillarLeftPanel;
    public BackPanelPuzzle backPanelPuzzle;
    public RotoscopePuzzle rotoscopePuzzle;
    public ButtonPyramidPuzzle buttonPyramidPuzzle;
    public LevitatingCubesPuzzle levitatingCubesPuzzle;
    public PneumaticPuzzle pneumaticPuzzle;
    public RockRingPanelPuzzle rockRingPanelPuzzle;
    public ObeliskCombinationPuzzle obeliskCombinationPuzzle;
    public ObeliskFourKeyPuzzle obeliskFourKeyPuzzle;
    public ObeliskRuzzleHackPuzzle obeliskRuzzleHackPuzzle;
    public ObeliskEightButtonPuzzle obeliskEightButtonPuzzle;
    public ObeliskRoverCamPuzzle obeliskRoverCamPuzzle;
    public ObeliskRoverKeyPuzzle obeliskRoverKeyPuzzle;
    public ObeliskPersonKeyPuzzle obeliskPersonKeyPuzzle;
    public ObeliskNuclearPuzzle obeliskNuclearPuzzle;


    // Second phase, pillar puzzles
    public TopSlatsPuzzle topSlatsPuzzle;
    public TopIrisPuzzle topIrisPuzzle;
    public TopGyroscopePuzzle topGyroscopePuzzle;

    // Pillar box puzzle
    public ObeliskBoxPuzzle obeliskBoxPuzzle;

    public GateEntryPuzzle gateEntryPuzzle;

    Terrain terrain;

    /// <summary>
    /// The obelisk pillar box colliders stay disabled, so they cannot be clicked, except for the
    /// short window inside CheckZoomInAllowed where they are hit-tested.
    /// </summary>
    List<Collider> obeliskBoxColliders = new List<Collider>();

    /// <summary>
    /// Debug toggle groups, filled in Start and drawn in OnGUI, only when
    /// Constants.showPiecewiseButtons is set.
    /// </summary>
    public List<MyButtons> buttonList = new List<MyButtons>();

    public Chapter_2()
    {
    }

    public override void Start() 
    {
        if(Constants.showPiecewiseButtons) { 
            // terrain is only assigned here, so the tree sliders in OnGUI rely on the same flag
            // being true in both places.
            terrain = Utilities.LoadGameObject("Terrain2").GetComponent<Terrain>();

            // Obelisk Innards
            buttonList.Add(new MyButtons("Obelisk Innards"));
            // Each Add goes to the group appended just before it, at index Count - 1.
            // GameObject.Find only finds active objects, so every group starts with its objects
            // on.
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk/Fan_Rotator_Base_000"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk/Fan_Rotator_Base_001"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk/Fan_Rotator_Base_002"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk/Fan_Rotator_Base_003"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk/Floor"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk_Side_000/Obelisk_SideTable_000"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk_Side_001/Obelisk_SideTable_001"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk_Side_002/Obelisk_SideTable_002"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("Obelisk_Side_003/Obelisk_SideTable_003"));

            // Gyroscope 
            buttonList.Add(new MyButtons("Gyroscope "));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("GyroscopePuzzle"));

            // Iris
            buttonList.Add(new MyButtons("IrisPuzzle"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("IrisPuzzle"));

            // Slats
            buttonList.Add(new MyButtons("SlatsPuzzle"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("SlatsPuzzle"));

            // Circle shapes
            buttonList.Add(new MyButtons("CircleChapesPuzzle"));
            buttonList[buttonList.Count - 1].Add(GameObject.Find("CircleShapesPuzzle"));
        }

        base.Start();

        // The Obelisk manager controls our stages
        // i.e. 1st visit, 2nd visit, ...
        obeliskManager = new ObeliskManager();
        // obeliskManager has to exist before the LoadChapter call at the end of Start, because
        // LoadChapter calls obeliskManager.Load.
        obeliskManager.Start();

        // Get all the colliders which 
        // are part of the obelisk pillar
        obeliskBoxColliders.Add(Utilities.LoadGameObject("Obelisk Base/Obelisk").GetComponent<Collider>());
        // The list holds the collider on the Obelisk child first, then every collider attached to
        // Obelisk Base itself.
        obeliskBoxColliders.AddRange(Utilities.LoadGameObject("Obelisk Base").GetComponents<Collider>());

        // Shut them off because, when entering the chapter
        // they are not clickable
        for (int i = 0; i < obeliskBoxColliders.Count; i++)
            obeliskBoxColliders[i].enabled = false;

        // obelisks
        AddPuzzle(ruzzlePuzzle = GetComponent<RuzzlePuzzle>());
        // Each line stores the component found on this GameObject in its public field and
        // registers it in the same expression, replacing any reference set in the inspector.
        AddPuzzle(rightPillarLeftPanel = GetComponent<RightPillarLeftPanel>());
        AddPuzzle(leftPillarLeftPanel = GetComponent<LeftPillarLeftPanel>());
        AddPuzzle(backPanelPuzzle = GetComponent<BackPanelPuzzle>());
        AddPuzzle(rotoscopePuzzle = GetComponent<RotoscopePuzzle>());
        AddPuzzle(buttonPyramidPuzzle = GetComponent<ButtonPyramidPuzzle>());
        AddPuzzle(levitatingCubesPuzzle = GetComponent<LevitatingCubesPuzzle>());
        AddPuzzle(pneumaticPuzzle = GetComponent<PneumaticPuzzle>());
        AddPuzzle(rockRingPanelPuzzle = GetComponent<RockRingPanelPuzzle>());
        AddPuzzle(obeliskCombinationPuzzle = GetComponent<ObeliskCombinationPuzzle>());
        AddPuzzle(obeliskFourKeyPuzzle = GetComponent<ObeliskFourKeyPuzzle>());
        AddPuzzle(obeliskRuzzleHackPuzzle = GetComponent<ObeliskRuzzleHackPuzzle>());
        AddPuzzle(obeliskEightButtonPuzzle = GetComponent<ObeliskEightButtonPuzzle>());
        AddPuzzle(obeliskRoverCamPuzzle = GetComponent<ObeliskRoverCamPuzzle>());
        AddPuzzle(obeliskRoverKeyPuzzle = GetComponent<ObeliskRoverKeyPuzzle>());
        AddPuzzle(obeliskPersonKeyPuzzle = GetComponent<ObeliskPersonKeyPuzzle>());
        AddPuzzle(obeliskNuclearPuzzle = GetComponent<ObeliskNuclearPuzzle>());

        // Pillar Puzzles
        AddPuzzle(topSlatsPuzzle = GetComponent<TopSlatsPuzzle>());
        AddPuzzle(topIrisPuzzle = GetComponent<TopIrisPuzzle>());
        AddPuzzle(topGyroscopePuzzle = GetComponent<TopGyroscopePuzzle>());

        // Pillar Box puzzle
        AddPuzzle(obeliskBoxPuzzle = GetComponent<ObeliskBoxPuzzle>());

        // Chapter-end puzzle
        AddPuzzle(gateEntryPuzzle = GetComponent<GateEntryPuzzle>());

        // Runs last, after every puzzle is registered and obeliskManager has been created.
        LoadChapter();
    }

    // Load the chapter
    // If first time, do basic
    // Otherwise, load number of times triggered and set drone position
    protected override void LoadChapter() 
    {
        // Put drone in right spot
        if(DroneBehavior.instance != null)
        {
            // Only when a drone instance exists, auto behaviors are switched back on and the drone
            // is snapped into orbit around the first camera view.
            DroneBehavior.instance.AllowAutoBehaviors(true);
            DroneBehavior.instance.SnapToOrbit(CameraViewManager.instance.firstCameraView);
        }

        // Load stuff
        base.LoadChapter();

        // Load Obelisk puzzles
        obeliskManager.Load();

        // We already have this in chapter 1
        // We only put it here because you could skip to chapter 2
        // through the menu
        InventoryManager.instance.PutControllerInInventory();
        InventoryManager.instance.PutJournalInInventory();
    }

    // Reset chapter
    protected override void ResetChapter() 
    {
        Debug.Log("Resetting " + GetType());

        base.ResetChapter();
        // The order matches SaveChapter: base chapter state first, obelisk stages second.
        obeliskManager.Reset();
    }

    // Save chapter
    protected override void SaveChapter() 
    {
        base.SaveChapter();
        // Obelisk stage state is saved after the base chapter state.
        obeliskManager.Save();
    }

    public override void Update() 
    {
        // After base.Update, quality drops one level on any frame that meets all three tests. For
        // example, on a level above Low, at 8 fps and 31 seconds at that level, DecreaseQuality is
        // called.
        base.Update();

        // Don't crank the quality up forever
        if (qualityHelper.quality != QualityHelper.Quality.Low && qualityHelper.weightedAverageFps < lowFps &&
            qualityHelper.timeAtCurrentQualityLevel > 30f)
            qualityHelper.DecreaseQuality();

        // Update
        if (!paused) 
        {
            // Update obelisks
            obeliskManager.Update();
        }

        // Do post-update stuff (i.e. check for status)
        // NB: Check status even if the game is paused
        base.PostUpdate();
    }

    public override void OnGUI() 
    {
        base.OnGUI();

        if(Constants.showPiecewiseButtons) { 
            // Both sizes scale from a 400 by 100 reference. Buttons stack down the right edge of
            // the screen, and each row is placed at height + 50 times its index.
            float width = Utilities.AdjustForScreenRes(400);
            float height = Utilities.AdjustForScreenRes(100);

            float deltaY = height + 50;
            int i = 0;

            for(i = 0; i < buttonList.Count; i++)           
            {
                // The label names the action a press will take: " off" while the group is on. A
                // press flips objectsOn and applies it with SetActive to every object in the
                // group.
                if (GUI.Button(new Rect(Screen.width - width, Utilities.AdjustForScreenRes(i * deltaY),
                                width, height), buttonList[i].name + (buttonList[i].objectsOn == true ? " off" : " on"))) {

                    buttonList[i].objectsOn = !buttonList[i].objectsOn;

                    for (int ii = 0; ii < buttonList[i].gameObjects.Count; ii++)
                        buttonList[i].gameObjects[ii].SetActive(buttonList[i].objectsOn);
                    }
            }
            // After the loop, i equals buttonList.Count, so the first slider goes below the last
            // button. Rows from here on use a step 25 larger.
            deltaY += 25f;

            // The slider value is cut to an int before it is written back, so tree distance moves
            // in whole units from 0 to 600.
            int distance = (int) GUI.HorizontalSlider(new Rect(Screen.width - width, Utilities.AdjustForScreenRes(i * deltaY), width, height), terrain.treeDistance, 0f, 600.0f);
            GUI.Label(new Rect(Screen.width - width * 2, Utilities.AdjustForScreenRes(i * deltaY), width, height), "Tree dist: " + distance);
            terrain.treeDistance = (float) distance;
            i++;

            // Billboard distance is limited to 5 through 41, also in whole units.
            int billboardDistance = (int) GUI.HorizontalSlider(new Rect(Screen.width - width, Utilities.AdjustForScreenRes(i * deltaY), width, height), terrain.treeBillboardDistance, 5f, 41);
            GUI.Label(new Rect(Screen.width - width * 2, Utilities.AdjustForScreenRes(i * deltaY), width, height), "Tree billboard dist: " + billboardDistance);
            terrain.treeBillboardDistance = (float) billboardDistance;
            i++;
        }
    }

    /// <summary>
    /// Only a move from ObeliskDistantOrbit to the left or right pillar orbit is checked; every
    /// other transition returns true. The ref outputs are changed only on the allowed path of that
    /// move.
    /// </summary>
    public override bool CheckZoomInAllowed(CameraView oldCameraView, CameraView newCameraView, ref CameraMovementTypes cameraMovementType, ref float theta, ref float phi, ref bool usingCustomClipPlanes) 
    {
        // Disable camera movement if the pointer is on the obelisk box.
        if (oldCameraView.cameraViewId == CameraViewId.ObeliskDistantOrbit && (newCameraView.cameraViewId == CameraViewId.LeftPillarOrbit || newCameraView.cameraViewId == CameraViewId.RightPillarOrbit)) 
        {
            // Enable colliders prior to doing check
            for (int i = 0; i < obeliskBoxColliders.Count; i++)
                obeliskBoxColliders[i].enabled = true;

            // Returns true when the pointer at IM.position is over one of the box colliders, which
            // have just been enabled so they can be hit.
            bool colliderClicked = Utilities.ColliderClicked(ref obeliskBoxColliders, IM.position, false);

            // Turn them off again
            for (int i = 0; i < obeliskBoxColliders.Count; i++)
                obeliskBoxColliders[i].enabled = false;

            // When the box was not hit, the zoom goes ahead with a 0.01 near clip plane.
            // usingCustomClipPlanes tells the caller that the clip plane was changed.
            if (!colliderClicked)
            {
                // Tweak the camera near clip plane to avoid weird pillar obstructions.
                Camera.main.nearClipPlane = 0.01f;
                usingCustomClipPlanes = true;
            }

            // Hitting the box blocks the pillar zoom, so that click is left for the box.
            return !colliderClicked;
        }

        return true;
    }

    /// <summary>
    /// A named group of scene objects that one debug button turns on or off together. objectsOn
    /// starts true.
    /// </summary>
    public class MyButtons
    {
        public string name;
        public List<GameObject> gameObjects = new List<GameObject>();
        public bool objectsOn;

        public MyButtons(string str)
        {
            name = str;
            objectsOn = true;
        }

        public void Add(GameObject obj)
        {
            gameObjects.Add(obj);
        }
        
    }
}
