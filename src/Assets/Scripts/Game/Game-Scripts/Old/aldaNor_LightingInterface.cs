/*
 * Copies scene objects and materials assigned in the inspector into static fields during Awake, so
 * that static calls from anywhere can drive this scene's lighting effects. These cover the drone
 * eye gear and panel light colors, two slider light bars, three journal puzzle corner lights, the
 * engine crank light and glow, the binocular mountain view fade, and flat shadow cards under porch
 * table items. Each public static method forwards to a private static one that writes a material
 * property, a flag or a transform. Update then reads that shared static state every frame to draw
 * shadow and overlay quads with Graphics.DrawMesh and to step the mountain view alpha. The statics
 * stay null until Awake runs, and if more than one instance exists, the last Awake to run
 * overwrites them.
 */
using UnityEngine;

public class aldaNor_LightingInterface : MonoBehaviour
{
    /// <summary>
    /// Chooses which item's shadow flag _ShowItemShadow sets, or which transform slot
    /// _AttenuateItemShadow fills. Drone has a flag but no transform slot, because its shadow
    /// follows go_Drone.
    /// </summary>
    public enum PorchTableItem
    {
        Drone,
        FanRing,
        FanHousing,
        FanAxle,
        FanBlades_Bottom,
        FanBlades_Top,
        FanCap_Bottom,	
        FanCap_Top,
        SmallFan,
        EyeHousing,
        EyeIris,
        EyeIrisRing,
        EyeKey,
        EyeLens,
        EyeSpokes,
        EyeWedge,
    };

    /// <summary>
    /// Off selects color_Panel_Gray, while Red and Green select the matching panel colors in both
    /// light-state setters.
    /// </summary>
    public enum DroneEyeLightState
    {
        Off,
        Red,
        Green
    };

	/// <summary>
	/// The underscore-prefixed public fields are set in the inspector, and Awake copies each one
	/// into the protected static field of the same name without the underscore.
	/// </summary>
	public GameObject	    _go_SmallPorchTable = null;
	public GameObject       _go_BinocularMountainView = null;
	public Material		    _material_SmallPorchTable_WithBinoculars    = null;
	public Material		    _material_SmallPorchTable_WithoutBinoculars = null;
    public Material         _material_BinocularMountainView = null;
    /// <summary>
    /// Keeping these references in static fields lets the static entry points reach them without
    /// holding an instance.
    /// </summary>
    protected static GameObject go_SmallPorchTable = null;
    protected static GameObject go_BinocularMountainView = null;
    protected static Material material_SmallPorchTable_WithBinoculars = null;
    protected static Material material_SmallPorchTable_WithoutBinoculars = null;
    protected static Material material_BinocularMountainView = null;

    /// <summary>
    /// Both materials act as templates: Awake clones _material_LightPanels eight times and
    /// _material_LightOverlay eight times, and only the clones are recolored.
    /// </summary>
    public Material _material_LightPanels = null;
    public Material _material_LightOverlay = null;
    public GameObject _go_DroneFacePointLight = null;
    
    protected static Material material_LightPanels = null;
    /// <summary>
    /// Slots 0 to 3 correspond to Gears.Small, Middle, Medium and Large in the switch statements of
    /// the two light-state setters.
    /// </summary>
    protected static Material material_GearLight0 = null;
    protected static Material material_GearLight1 = null;
    protected static Material material_GearLight2 = null;
    protected static Material material_GearLight3 = null;
    protected static Material material_GearPanelLight0 = null;
    protected static Material material_GearPanelLight1 = null;
    protected static Material material_GearPanelLight2 = null;
    protected static Material material_GearPanelLight3 = null;
    /// <summary>
    /// Update draws each overlay clone on a small quad over its light, and the setters keep each
    /// overlay's color equal to its light's color.
    /// </summary>
    protected static Material material_GearLightOverlay0 = null;
    protected static Material material_GearLightOverlay1 = null;
    protected static Material material_GearLightOverlay2 = null;
    protected static Material material_GearLightOverlay3 = null;
    protected static Material material_GearPanelLightOverlay0 = null;
    protected static Material material_GearPanelLightOverlay1 = null;
    protected static Material material_GearPanelLightOverlay2 = null;
    protected static Material material_GearPanelLightOverlay3 = null;

    /// <summary>
    /// Awake fills the gear light objects with GameObject.Find, and their transforms are used to
    /// place the overlay quads.
    /// </summary>
    protected static GameObject go_DroneFacePointLight = null;
    protected static GameObject go_GearLight0 = null;
    protected static GameObject go_GearLight1 = null;
    protected static GameObject go_GearLight2 = null;
    protected static GameObject go_GearLight3 = null;
    protected static GameObject go_GearPanelLight0 = null;
    protected static GameObject go_GearPanelLight1 = null;
    protected static GameObject go_GearPanelLight2 = null;
    protected static GameObject go_GearPanelLight3 = null;
    
    public Material _material_DragNDrop_PickedPiece = null;
    public Material _material_DragNDrop_UnpickedPiece = null;
    protected static Material material_DragNDrop_PickedPiece = null;
    protected static Material material_DragNDrop_UnpickedPiece = null;

    /// <summary>
    /// The drone's world height drives the fade of its shadow card in Update.
    /// </summary>
    public GameObject _go_Drone = null;

    /// <summary>
    /// Update passes these instance fields straight to the draw helpers, which set their alpha
    /// every frame. Only the drone shadow material also has a static copy.
    /// </summary>
    public Material _material_DroneShadow = null;
    public Material _material_FanRingShadow = null;
    public Material _material_FanHousingShadow = null;
    public Material _material_FanAxleShadow = null;
    public Material _material_FanTopBladeShadow = null;
    public Material _material_FanBottomBladeShadow = null;
    public Material _material_FanTopCapShadow = null;
    public Material _material_FanBottomCapShadow = null;
    public Material _material_FanSmallShadow = null;
    public Material _material_EyeFrameShadow = null;
    public Material _material_EyeIrisShadow = null;
    public Material _material_EyeIrisRingShadow = null;
    public Material _material_EyeKeyShadow = null;
    public Material _material_EyeLensShadow = null;
    public Material _material_EyeSpokesShadow = null;
    public Material _material_EyeWedgeShadow = null;

    protected static GameObject      go_Drone = null;
    protected static Material        material_DroneShadow = null;

    /// <summary>
    /// Each slider material receives a "_Progress" float clamped to the range 0 to 100.
    /// </summary>
    public Material _material_DroneSliderLightBar1 = null;
    public Material _material_DroneSliderLightBar2 = null;
    protected static Material material_DroneSliderLightBar1 = null;
    protected static Material material_DroneSliderLightBar2 = null;
    
    /// <summary>
    /// The cover material and the under-journal material both receive every corner light's position
    /// in Update and every corner light's intensity from the setters.
    /// </summary>
    public Material _material_JournalCover = null;
    public Material _material_UnderJournalPuzzle = null;
    public GameObject _go_JournalPuzzleCornerLight_UpperLeft = null;
    public GameObject _go_JournalPuzzleCornerLight_UpperRight = null;
    public GameObject _go_JournalPuzzleCornerLight_LowerRight = null;
    protected static Material material_JournalCover = null;
    protected static Material material_UnderJournalPuzzle = null;
    protected static GameObject go_JournalPuzzleCornerLight_UpperLeft = null;
    protected static GameObject go_JournalPuzzleCornerLight_UpperRight = null;
    protected static GameObject go_JournalPuzzleCornerLight_LowerRight = null;

    public Material _material_EngineCrankLight = null;
    protected static Material material_EngineCrankLight = null;

    public Material _material_EngineGlow = null;
    protected static Material material_EngineGlow = null;


    /// <summary>
    /// These quad meshes are built lazily the first time they are needed and then reused. Their
    /// half-extents are 0.5 for the drone, 0.125 for fan pieces, 0.03125 for eye pieces and 1 for
    /// the overlay, which the overlay's TRS scale shrinks.
    /// </summary>
    private static Mesh meshDroneShadowCard = null;
    private static Mesh meshFanShadowCard = null;
    private static Mesh meshEyeShadowCard = null;
    private static Mesh meshEyeLightOverlay = null;

    /// <summary>
    /// These flags are set through _ShowItemShadow, and Update draws a piece's card only while its
    /// flag is true.
    /// </summary>
    private static bool showDroneShadow = false;
    private static bool showFanRingShadow = false;
    private static bool showFanHousingShadow = false;
    private static bool showFanAxleShadow = false;
    private static bool showFanTopBladeShadow = false;
    private static bool showFanBottomBladeShadow = false;
    private static bool showFanTopCapShadow = false;
    private static bool showFanBottomCapShadow = false;
    private static bool showFanSmallShadow = false;
    private static bool showEyeFrameShadow = false;
    private static bool showEyeIrisShadow = false;
    private static bool showEyeIrisRingShadow = false;
    private static bool showEyeKeyShadow = false;
    private static bool showEyeLensShadow = false;
    private static bool showEyeSpokesShadow = false;
    private static bool showEyeWedgeShadow = false;

    /// <summary>
    /// These transforms are set through _AttenuateItemShadow. If a piece's transform is null, its
    /// draw helper returns without drawing, even while the piece's flag is on.
    /// </summary>
    private static Transform transformFanRing = null;
    private static Transform transformFanHousing = null;
    private static Transform transformFanAxle = null;
    private static Transform transformFanTopBlade = null;
    private static Transform transformFanBottomBlade = null;
    private static Transform transformFanTopCap = null;
    private static Transform transformFanBottomCap = null;
    private static Transform transformFanSmall = null;
    private static Transform transformEyeFrame = null;
    private static Transform transformEyeIris = null;
    private static Transform transformEyeIrisRing = null;
    private static Transform transformEyeKey = null;
    private static Transform transformEyeLens = null;
    private static Transform transformEyeSpokes = null;
    private static Transform transformEyeWedge = null;

    /// <summary>
    /// Chooses the direction the mountain view alpha moves in each Update: up when true, down when
    /// false.
    /// </summary>
    private static bool fadeInBinocularMountainView = false;

	// A few commonly used colors
	private static Color color_Panel_Red = new Color(0.95f, 0.05f, 0.02f);
    /// <summary>
    /// Gray's red channel is exactly 0.5, and Update's overlay test compares against that value.
    /// </summary>
    private static Color color_Panel_Green = new Color(0.02f, 0.95f, 0.05f);
    private static Color color_Panel_Gray = new Color(0.5f, 0.5f, 0.5f);
    
    public static void InitTo_StartOfGame()
    {
    }

    public static void InitTo_JustAfterDroneCrashes()
    {
    }


    /// <summary>
    /// Each public static method from here down forwards its arguments unchanged to the private
    /// static method with the same name plus a leading underscore.
    /// </summary>
    public static void ShowBinocularShadow(bool show)
    {
		_ShowBinocularShadow(show);
    }

    public static void BinocularsAreBeingLowered()
    {
        _BinocularsAreBeingLowered();
    }


    /// <summary>
    /// Gear values that none of the cases match fall through to the default branch, which recolors
    /// slot 0.
    /// </summary>
    public static void SetDroneEyeGearLightState(Gears idx, DroneEyeLightState state)
    {
        _SetDroneEyeGearLightState(idx, state);
    }

    public static void SetDroneEyeGearPanelLightState(Gears idx, DroneEyeLightState state)
    {
        _SetDroneEyeGearPanelLightState(idx, state);
    }

    public static void TurnOffAllDroneEyeLights()
    {
        _TurnOffAllDroneEyeLights();
    }

    /// <summary>
    /// The implementation clamps the progress value to 0 to 100, so out-of-range input is accepted.
    /// </summary>
    public static void SetDroneLeftIrisSliderLightBarProgress_1(float progressZeroToOneHundred)
    {
        _SetDroneLeftIrisSliderLightBarProgress_1(progressZeroToOneHundred);
    }

    public static void SetDroneLeftIrisSliderLightBarProgress_2(float progressZeroToOneHundred)
    {
        _SetDroneLeftIrisSliderLightBarProgress_2(progressZeroToOneHundred);
    }

    /// <summary>
    /// The implementation clamps intensity to 0 to 1 and maps it linearly onto 0 to 0.05.
    /// </summary>
    public static void SetJournalPuzzleLightState_UpperLeft(float intensity)
    {
        _SetJournalPuzzleLightState_UpperLeft(intensity);
    }

    public static void SetJournalPuzzleLightState_UpperRight(float intensity)
    {
        _SetJournalPuzzleLightState_UpperRight(intensity);
    }

    public static void SetJournalPuzzleLightState_LowerRight(float intensity)
    {
        _SetJournalPuzzleLightState_LowerRight(intensity);
    }

    public static void ShowItemShadow(PorchTableItem item, bool show)
    {
        _ShowItemShadow(item, show);
    }

    /// <summary>
    /// Stores the transform whose height the shadow for this item fades against. Passing null stops
    /// that item's shadow from being drawn.
    /// </summary>
    public static void AttenuateItemShadow(PorchTableItem item, Transform transform)
    {
        _AttenuateItemShadow(item, transform);
    }

    /// <summary>
    /// The percentage is passed to the shader with no clamping.
    /// </summary>
    public static void SetEngineCrankLightPercentage(float percentage)
    {
        _SetEngineCrankLightPercentage(percentage);
    }

    /// <summary>
    /// Only alpha changes here, and RGB is kept at white.
    /// </summary>
    public static void SetEngineGlow(float alpha)
    {
        _SetEngineGlow(alpha);
    }



    /// <summary>
    /// Fills every static reference and builds the per-light material clones. The static setters
    /// depend on these being in place, so they must not be called before this runs.
    /// </summary>
    public void Awake()
    {
        go_SmallPorchTable = _go_SmallPorchTable;
        go_BinocularMountainView = _go_BinocularMountainView;
        material_SmallPorchTable_WithBinoculars = _material_SmallPorchTable_WithBinoculars;
        material_SmallPorchTable_WithoutBinoculars = _material_SmallPorchTable_WithoutBinoculars;
        material_BinocularMountainView = _material_BinocularMountainView;


		// GameObject.Find returns only active objects, so these lights must be active when Awake
		// runs for the lookups to succeed.
		string iris0 = "Light_Gear_12";
		string iris1 = "Light_Gear_Middle";
		string iris2 = "Light_Gear_16";
		string iris3 = "Light_Gear_24";
		string panel0 = "Light_Plate_12";
		string panel1 = "Light_EyePlate_Middle";
		string panel2 = "Light_EyePlate_16";
		string panel3 = "Light_Plate_24";
		
		// Find the gameobjects
		go_GearLight0 = GameObject.Find(iris0);
		go_GearLight1 = GameObject.Find(iris1);
		go_GearLight2 = GameObject.Find(iris2);
		go_GearLight3 = GameObject.Find(iris3);
		go_GearPanelLight0 = GameObject.Find(panel0);
		go_GearPanelLight1 = GameObject.Find(panel1);
		go_GearPanelLight2 = GameObject.Find(panel2);
		go_GearPanelLight3 = GameObject.Find(panel3);

		// A failed lookup is only logged, and Awake carries on with that field left null.
		if(go_GearLight0==null) { Debug.Log("EYE LIGHTS: could not find "+iris0); }
		if(go_GearLight1==null) { Debug.Log("EYE LIGHTS: could not find "+iris1); }
		if(go_GearLight2==null) { Debug.Log("EYE LIGHTS: could not find "+iris2); }
		if(go_GearLight3==null) { Debug.Log("EYE LIGHTS: could not find "+iris3); }
		if(go_GearPanelLight0==null) { Debug.Log("EYE LIGHTS: could not find "+panel0); }
		if(go_GearPanelLight1==null) { Debug.Log("EYE LIGHTS: could not find "+panel1); }
		if(go_GearPanelLight2==null) { Debug.Log("EYE LIGHTS: could not find "+panel2); }
		if(go_GearPanelLight3==null) { Debug.Log("EYE LIGHTS: could not find "+panel3); }



        material_LightPanels = _material_LightPanels;

        go_DroneFacePointLight = _go_DroneFacePointLight;

		// Cloning the template gives each light its own material, so recoloring one light leaves
		// the others and the shared template unchanged.
		material_GearLight0 = (Material)Instantiate(_material_LightPanels);
		material_GearLight1 = (Material)Instantiate(_material_LightPanels);
		material_GearLight2 = (Material)Instantiate(_material_LightPanels);
		material_GearLight3 = (Material)Instantiate(_material_LightPanels);
		material_GearPanelLight0 = (Material)Instantiate(_material_LightPanels);
		material_GearPanelLight1 = (Material)Instantiate(_material_LightPanels);
		material_GearPanelLight2 = (Material)Instantiate(_material_LightPanels);
		material_GearPanelLight3 = (Material)Instantiate(_material_LightPanels);

		material_GearLightOverlay0 = (Material)Instantiate(_material_LightOverlay);
		material_GearLightOverlay1 = (Material)Instantiate(_material_LightOverlay);
		material_GearLightOverlay2 = (Material)Instantiate(_material_LightOverlay);
		material_GearLightOverlay3 = (Material)Instantiate(_material_LightOverlay);	
		material_GearPanelLightOverlay0 = (Material)Instantiate(_material_LightOverlay);		
		material_GearPanelLightOverlay1 = (Material)Instantiate(_material_LightOverlay);		
		material_GearPanelLightOverlay2 = (Material)Instantiate(_material_LightOverlay);		
		material_GearPanelLightOverlay3 = (Material)Instantiate(_material_LightOverlay);	

        // This call must come after the clones are created, because it writes colors into them. It
        // leaves every light gray, so Update skips drawing overlays until some light turns red or
        // green.
        _InitEyeLightsAndMaterials();



        material_DragNDrop_PickedPiece = _material_DragNDrop_PickedPiece;
        material_DragNDrop_UnpickedPiece = _material_DragNDrop_UnpickedPiece;


        go_Drone = _go_Drone;

        material_DroneShadow = _material_DroneShadow;


        material_DroneSliderLightBar1 = _material_DroneSliderLightBar1;
        material_DroneSliderLightBar2 = _material_DroneSliderLightBar2;

        material_JournalCover = _material_JournalCover;
        material_UnderJournalPuzzle = _material_UnderJournalPuzzle;
        go_JournalPuzzleCornerLight_UpperLeft = _go_JournalPuzzleCornerLight_UpperLeft;
        go_JournalPuzzleCornerLight_UpperRight = _go_JournalPuzzleCornerLight_UpperRight;
        go_JournalPuzzleCornerLight_LowerRight = _go_JournalPuzzleCornerLight_LowerRight;

        material_EngineCrankLight = _material_EngineCrankLight;
        // Starts the crank light at zero and the engine glow fully transparent. Both writes go to
        // the assigned materials directly, not to clones.
        material_EngineCrankLight.SetFloat("_LightPercentage", 0.0f);

        material_EngineGlow = _material_EngineGlow;
        material_EngineGlow.color = new Color(1, 1, 1, 0);
    }


	public void Update()
	{
        // This is the same table-top height that the two draw helpers hard-code, so every shadow
        // card lies in one plane.
        float gfx_PorchFrameMeshTopHeight = 0.8927198f;

        if (showDroneShadow)
        {
			// Worked example: a drone at y 1.0382083 gives pickedUpDist 0.1, brightness 0.1 / 0.2
			// = 0.5, and so alpha 0.5. At 0.2 or more above rest the alpha is 0. At or below rest
			// the clamp gives brightness 0, so the alpha is 1.
			float restHeight = 0.9382083f; // hardcoded to the go_PorchTable_Shadows_Drone.transform.position.y
            float pickedUpDist = go_Drone.transform.position.y - restHeight;
            float fadeHeight = 0.2f;
            float brightness = Mathf.Clamp(pickedUpDist, 0, fadeHeight) / fadeHeight;
            material_DroneShadow.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - brightness);

            // if we didn't make it already, do it now
            if (meshDroneShadowCard == null)
            {
                // A half-extent of 0.5 makes the drone card one unit across.
                meshDroneShadowCard = CreateQuadMesh(0.5f);
            }

            Vector3 position = go_Drone.transform.position;
            // Keeps the drone's x and z but drops the card onto the table top.
            position.y = gfx_PorchFrameMeshTopHeight;

            // Only the yaw is kept, so the card stays flat on the table while turning with the
            // drone.
            float zAngle = go_Drone.transform.rotation.eulerAngles.y;

            // Graphics.DrawMesh submits the mesh for the current frame only, so it has to be
            // called every Update for as long as the shadow should show. It draws on layer 0, to
            // the main camera only.
            Graphics.DrawMesh(meshDroneShadowCard, position, Quaternion.AngleAxis(zAngle, Vector3.up), material_DroneShadow, 0, Camera.main, 0);

        }


        // The restHeight values are offsets above the table top where each piece normally rests,
        // and the height values are the distances over which each shadow fades.
        float restHeightRing = 0.0553f;
        float restHeightHousing = 0.0f;
        float restHeightAxle = 0.0f;
        float restHeightBlade = 0.0f;
        float restHeightCap = 0.0f;
        float restHeightSmall = 0.0001374387f;  // stacked with the eye housing... and is barely above it

        float heightRing = 0.035f;
		float heightHousing = 0.035f;
		float heightAxle = 0.004f;
		float heightBlade = 0.035f;
		float heightCap = 0.035f;
		float heightSmall = 0.035f;

        // Each fan piece is drawn only while its flag is set. A missing transform is caught inside
        // the helper, which then draws nothing.
        if (showFanRingShadow)
        {
			DoUpdate_DrawFanShadows(transformFanRing, _material_FanRingShadow, restHeightRing, heightRing);
        }

        if (showFanHousingShadow)
        {
			DoUpdate_DrawFanShadows(transformFanHousing, _material_FanHousingShadow, restHeightHousing, heightHousing);
        }

        if (showFanAxleShadow)
        {
			DoUpdate_DrawFanShadows(transformFanAxle, _material_FanAxleShadow, restHeightAxle, heightAxle);
        }

        if (showFanTopBladeShadow)
        {
			DoUpdate_DrawFanShadows(transformFanTopBlade, _material_FanTopBladeShadow, restHeightBlade, heightBlade);
        }

        if (showFanBottomBladeShadow)
        {
			// The bottom blade shares the top blade's rest and fade heights, and the two caps
			// below share values the same way.
			DoUpdate_DrawFanShadows(transformFanBottomBlade, _material_FanBottomBladeShadow, restHeightBlade, heightBlade);
        }

        if (showFanTopCapShadow)
        {
			DoUpdate_DrawFanShadows(transformFanTopCap, _material_FanTopCapShadow, restHeightCap, heightCap);
        }

        if (showFanBottomCapShadow)
        {
			DoUpdate_DrawFanShadows(transformFanBottomCap, _material_FanBottomCapShadow, restHeightCap, heightCap);
        }

		if (showFanSmallShadow)
		{
			DoUpdate_DrawFanShadows(transformFanSmall, _material_FanSmallShadow, restHeightSmall, heightSmall);
		}

        // Eye pieces have no rest offset, so the helper measures their lift directly from the
        // table top and fades over only 0.002.
        float heightEyeFrame = 0.002f; // the eye housing is flat and close to the table most of the time
        float heightEyeIris = 0.002f; 
        float heightEyeIrisRing = 0.002f;
        float heightEyeKey = 0.002f;
        float heightEyeLens = 0.002f;
        float heightEyeSpokes = 0.002f;
        float heightEyeWedge = 0.002f;

		if (showEyeFrameShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeFrame, _material_EyeFrameShadow, heightEyeFrame);
		}

		if (showEyeIrisShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeIris, _material_EyeIrisShadow, heightEyeIris);
		}

		if (showEyeIrisRingShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeIrisRing, _material_EyeIrisRingShadow, heightEyeIrisRing);
		}

		if (showEyeKeyShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeKey, _material_EyeKeyShadow, heightEyeKey);
		}

		if (showEyeLensShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeLens, _material_EyeLensShadow, heightEyeLens);
		}

		if (showEyeSpokesShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeSpokes, _material_EyeSpokesShadow, heightEyeSpokes);
		}

		if (showEyeWedgeShadow)
		{
			DoUpdate_DrawEyeShadows(transformEyeWedge, _material_EyeWedgeShadow, heightEyeWedge);
		}




        // The corner light positions are pushed to both materials every frame, so the shader
        // follows the lights if they move.
        material_JournalCover.SetVector("_LightPosition_UL", go_JournalPuzzleCornerLight_UpperLeft.transform.position);
        material_JournalCover.SetVector("_LightPosition_UR", go_JournalPuzzleCornerLight_UpperRight.transform.position);
        material_JournalCover.SetVector("_LightPosition_LR", go_JournalPuzzleCornerLight_LowerRight.transform.position);
        material_UnderJournalPuzzle.SetVector("_LightPosition_UL", go_JournalPuzzleCornerLight_UpperLeft.transform.position);
        material_UnderJournalPuzzle.SetVector("_LightPosition_UR", go_JournalPuzzleCornerLight_UpperRight.transform.position);
        material_UnderJournalPuzzle.SetVector("_LightPosition_LR", go_JournalPuzzleCornerLight_LowerRight.transform.position);


		// as long as the lights are not the plain gray, draw the overlay meshes on top of them
		if (material_GearLight0.color.r != 0.5f || material_GearPanelLight0.color.r != 0.5f || material_GearLight1.color.r != 0.5f || material_GearPanelLight1.color.r != 0.5f
		    || material_GearLight2.color.r != 0.5f || material_GearPanelLight2.color.r != 0.5f || material_GearLight3.color.r != 0.5f || material_GearPanelLight3.color.r != 0.5f)
		{
			if (meshEyeLightOverlay == null) { meshEyeLightOverlay = CreateQuadMesh(); }

			// The overlay mesh has a half-extent of 1, so a scale of 0.02 makes each quad 0.04
			// across.
			float size = 0.02f;
			Vector3 scale = new Vector3(size, size, size);

			Vector3 lightNormal = Vector3.forward;

			// Lifts each quad 0.0005 along its light's local +Z, so it sits just off the light's
			// surface.
			float baseOffset = 0.0005f;
			// The quad is built flat with its normal pointing up along +Y. Rotating it 90 degrees
			// about X turns that normal to +Z, which matches lightNormal once the light's own
			// rotation is applied.
			Matrix4x4 trsGearLight0 = Matrix4x4.TRS(go_GearLight0.transform.position + go_GearLight0.transform.rotation * lightNormal * baseOffset,
			                                        go_GearLight0.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                        scale);
			Matrix4x4 trsGearLight1 = Matrix4x4.TRS(go_GearLight1.transform.position + go_GearLight1.transform.rotation * lightNormal * baseOffset,
			                                        go_GearLight1.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                        scale);
			Matrix4x4 trsGearLight2 = Matrix4x4.TRS(go_GearLight2.transform.position + go_GearLight2.transform.rotation * lightNormal * baseOffset,
			                                        go_GearLight2.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                        scale);
			Matrix4x4 trsGearLight3 = Matrix4x4.TRS(go_GearLight3.transform.position + go_GearLight3.transform.rotation * lightNormal * baseOffset,
			                                        go_GearLight3.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                        scale);
			Matrix4x4 trsGearPanelLight0 = Matrix4x4.TRS(go_GearPanelLight0.transform.position + go_GearPanelLight0.transform.rotation * lightNormal * baseOffset,
			                                             go_GearPanelLight0.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                             scale);
			Matrix4x4 trsGearPanelLight1 = Matrix4x4.TRS(go_GearPanelLight1.transform.position + go_GearPanelLight1.transform.rotation * lightNormal * baseOffset,
			                                             go_GearPanelLight1.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                             scale);
			Matrix4x4 trsGearPanelLight2 = Matrix4x4.TRS(go_GearPanelLight2.transform.position + go_GearPanelLight2.transform.rotation * lightNormal * baseOffset,
			                                             go_GearPanelLight2.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                             scale);
			Matrix4x4 trsGearPanelLight3 = Matrix4x4.TRS(go_GearPanelLight3.transform.position + go_GearPanelLight3.transform.rotation * lightNormal * baseOffset,
			                                             go_GearPanelLight3.transform.rotation * Quaternion.AngleAxis(90, Vector3.right),
			                                             scale);

			Graphics.DrawMesh(meshEyeLightOverlay, trsGearLight0, material_GearLightOverlay0, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearLight1, material_GearLightOverlay1, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearLight2, material_GearLightOverlay2, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearLight3, material_GearLightOverlay3, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearPanelLight0, material_GearPanelLightOverlay0, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearPanelLight1, material_GearPanelLightOverlay1, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearPanelLight2, material_GearPanelLightOverlay2, 0, Camera.main, 0);
			Graphics.DrawMesh(meshEyeLightOverlay, trsGearPanelLight3, material_GearPanelLightOverlay3, 0, Camera.main, 0);
		}


        // The alpha rises at 2 per second, reaching full in 0.5 s, and falls at 4 per second,
        // reaching zero in 0.25 s. It is clamped to the range 0 to 1 and written back every frame.
        UnityEngine.Color mountainViewColor = material_BinocularMountainView.color;
        if (fadeInBinocularMountainView)
        {
            mountainViewColor.a += (Time.deltaTime * 2.0f);
        }
        else
        {
            mountainViewColor.a -= (Time.deltaTime * 4.0f);
        }
        mountainViewColor.a = Mathf.Clamp01(mountainViewColor.a);
        material_BinocularMountainView.color = mountainViewColor;
	}

    /// <summary>
    /// Fades a fan piece's shadow by its height above table top plus restHeight, then draws the
    /// card flat on the table under the piece.
    /// </summary>
    protected void DoUpdate_DrawFanShadows(Transform transform, Material material, float restHeight, float fadeHeight)
    {
        float yFanShadow = 0.8927198f;	// using table top for the shadow distance

        if (transform == null)
        {
            return;
        }

        // if we didn't make it already, do it now
        if (meshFanShadowCard == null)
        {
            // This single mesh is shared by every fan piece, and a half-extent of 0.125 makes each
            // card 0.25 across.
            meshFanShadowCard = CreateQuadMesh(0.125f);
        }

        // Worked example: a ring 0.0175 above its rest gives brightness 0.0175 / 0.035 = 0.5, so
        // alpha 0.5. A ring 0.035 below its rest gives brightness 1 through the negative branch,
        // so alpha 0. The shadow therefore fades whether the piece is lifted above rest or sits
        // below it.
        float pickedUpDist = transform.position.y - yFanShadow - restHeight;
        float brightness = Mathf.Clamp(pickedUpDist, 0, fadeHeight) / fadeHeight;
        if (pickedUpDist < 0)
        {
            brightness = Mathf.Clamp01(-pickedUpDist / fadeHeight);
        }
        material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - brightness);

        Vector3 position = transform.position; // shift defined in the create quad mesh call
        // The card sits 0.0001 above the table top. The eye helper uses 0.00001 instead, so eye
        // cards lie lower than fan cards.
        position.y = yFanShadow + 0.0001f;
        float zAngle = transform.rotation.eulerAngles.y;

        Graphics.DrawMesh(meshFanShadowCard, position, Quaternion.AngleAxis(zAngle, Vector3.up), material, 0, Camera.main, 0);
    }

    /// <summary>
    /// Works like the fan helper but with no rest offset. For example, a piece 0.001 above the
    /// table with a fade height of 0.002 gives brightness 0.5, so alpha 0.5.
    /// </summary>
    protected void DoUpdate_DrawEyeShadows(Transform transform, Material material, float fadeHeight)
    {
        float yEyeShadow = 0.8927198f;	// using table top for the shadow distance

        if (transform == null)
        {
            return;
        }

        // if we didn't make it already, do it now
        if (meshEyeShadowCard == null)
        {
            // A half-extent of 0.03125 makes each eye card 0.0625 across, and the mesh is shared
            // by all eye pieces.
            meshEyeShadowCard = CreateQuadMesh(0.03125f);
        }

        float pickedUpDist = transform.position.y - yEyeShadow;
        float brightness = Mathf.Clamp(pickedUpDist, 0, fadeHeight) / fadeHeight;
        if (pickedUpDist < 0)
        {
            brightness = Mathf.Clamp01(-pickedUpDist / fadeHeight);
        }
        material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - brightness);

        Vector3 position = transform.position; // shift defined in the create quad mesh call
        position.y = yEyeShadow + 0.00001f;
        float zAngle = transform.rotation.eulerAngles.y;

        Graphics.DrawMesh(meshEyeShadowCard, position, Quaternion.AngleAxis(zAngle, Vector3.up), material, 0, Camera.main, 0);
    }



    public void LateUpdate()
    {
    }


    /// <summary>
    /// When show is true, the table takes the with-binoculars material and the mountain view object
    /// is deactivated at once, while its alpha keeps falling in Update. When show is false, the
    /// object is activated and its alpha climbs from whatever value it already had.
    /// </summary>
    private static void _ShowBinocularShadow(bool show)
    {
        go_SmallPorchTable.GetComponent<Renderer>().material = show ? material_SmallPorchTable_WithBinoculars : material_SmallPorchTable_WithoutBinoculars;
        fadeInBinocularMountainView = !show;
        go_BinocularMountainView.SetActive(fadeInBinocularMountainView);
    }

    /// <summary>
    /// Only clears the fade flag and leaves the object active, so Update fades the view out over
    /// about 0.25 s.
    /// </summary>
    private static void _BinocularsAreBeingLowered()
    {
        fadeInBinocularMountainView = false;
    }

    /// <summary>
    /// Sets every gear light and panel light to Off, which is gray.
    /// </summary>
    private static void _InitEyeLightsAndMaterials()
    {
        _TurnOffAllDroneEyeLights();
    }

    private static void _TurnOffAllDroneEyeLights()
    {
		// Sets both the gear light and the panel light for each value that
		// Utilities.GetValues<Gears>() yields.
		foreach(Gears gears in Utilities.GetValues<Gears>())
		{
			_SetDroneEyeGearLightState(gears, DroneEyeLightState.Off);
			_SetDroneEyeGearPanelLightState(gears, DroneEyeLightState.Off);
		}
    }

    /// <summary>
    /// Any state other than Red or Green ends up gray. The light material and its overlay are set
    /// together so they stay the same color, and the default branch sends unmatched gear values to
    /// slot 0.
    /// </summary>
    private static void _SetDroneEyeGearLightState(Gears idx, DroneEyeLightState state)
    {
        // Set to the state color
        Color c = color_Panel_Gray;
        if (state == DroneEyeLightState.Red)   { c = color_Panel_Red; }
        if (state == DroneEyeLightState.Green) { c = color_Panel_Green; }

		// uber simple method
		switch(idx)
		{
			case Gears.Small: 
			default:
				material_GearLight0.color = c; 
				material_GearLightOverlay0.color = c; 
				break;
			
			case Gears.Middle: 
				material_GearLight1.color = c; 
				material_GearLightOverlay1.color = c; 
				break;
			
			case Gears.Medium: 
				material_GearLight2.color = c; 
				material_GearLightOverlay2.color = c; 
				break;
			
			case Gears.Large: 
				material_GearLight3.color = c; 
				material_GearLightOverlay3.color = c; 
				break;
		}
    }

    /// <summary>
    /// Works like _SetDroneEyeGearLightState but writes the panel materials and panel overlays
    /// instead.
    /// </summary>
    private static void _SetDroneEyeGearPanelLightState(Gears idx, DroneEyeLightState state)
    {
        // Set to the state color
        Color c = color_Panel_Gray;
        if (state == DroneEyeLightState.Red)   { c = color_Panel_Red; }
        if (state == DroneEyeLightState.Green) { c = color_Panel_Green; }

		// uber simple method
		switch(idx)
		{
			case Gears.Small: 
			default:
				material_GearPanelLight0.color = c; 
				material_GearPanelLightOverlay0.color = c; 
				break;
			
			case Gears.Middle: 
				material_GearPanelLight1.color = c; 
				material_GearPanelLightOverlay1.color = c; 
				break;
			
			case Gears.Medium: 
				material_GearPanelLight2.color = c; 
				material_GearPanelLightOverlay2.color = c; 
				break;
			
			case Gears.Large: 
				material_GearPanelLight3.color = c; 
				material_GearPanelLightOverlay3.color = c; 
				break;
		}
    }

    /// <summary>
    /// Worked example: 150 is stored as 100 and -5 is stored as 0.
    /// </summary>
    private static void _SetDroneLeftIrisSliderLightBarProgress_1(float progressZeroToOneHundred)
    {
        material_DroneSliderLightBar1.SetFloat("_Progress", Mathf.Clamp(progressZeroToOneHundred, 0.0f, 100.0f));
    }

    private static void _SetDroneLeftIrisSliderLightBarProgress_2(float progressZeroToOneHundred)
    {
        material_DroneSliderLightBar2.SetFloat("_Progress", Mathf.Clamp(progressZeroToOneHundred, 0.0f, 100.0f));
    }

    /// <summary>
    /// Worked example: an intensity of 0.5 stores 0.025 and an intensity of 2 stores 0.05. Both
    /// materials always receive the same value.
    /// </summary>
    private static void _SetJournalPuzzleLightState_UpperLeft(float intensity)
    {
        material_JournalCover.SetFloat("_LightIntensity_UL", Mathf.Lerp(0.0f, 0.05f, Mathf.Clamp01(intensity)));
        material_UnderJournalPuzzle.SetFloat("_LightIntensity_UL", Mathf.Lerp(0.0f, 0.05f, Mathf.Clamp01(intensity)));
    }

    private static void _SetJournalPuzzleLightState_UpperRight(float intensity)
    {
        material_JournalCover.SetFloat("_LightIntensity_UR", Mathf.Lerp(0.0f, 0.05f, Mathf.Clamp01(intensity)));
        material_UnderJournalPuzzle.SetFloat("_LightIntensity_UR", Mathf.Lerp(0.0f, 0.05f, Mathf.Clamp01(intensity)));       
    }

    private static void _SetJournalPuzzleLightState_LowerRight(float intensity)
    {
        material_JournalCover.SetFloat("_LightIntensity_LR", Mathf.Lerp(0.0f, 0.05f, Mathf.Clamp01(intensity)));
        material_UnderJournalPuzzle.SetFloat("_LightIntensity_LR", Mathf.Lerp(0.0f, 0.05f, Mathf.Clamp01(intensity)));
    }

    /// <summary>
    /// The tests are independent ifs, one for each enum value, and a value that matches none of
    /// them leaves every flag unchanged.
    /// </summary>
    private static void _ShowItemShadow(PorchTableItem item, bool show)
    {
        if (item == PorchTableItem.Drone)           
        { showDroneShadow           = show; }

        if (item == PorchTableItem.FanRing)           
        { showFanRingShadow          = show; }

        if (item == PorchTableItem.FanHousing)    
        { showFanHousingShadow       = show; }

        if (item == PorchTableItem.FanAxle)       
        { showFanAxleShadow          = show; }

        if (item == PorchTableItem.FanBlades_Top)     
        { showFanTopBladeShadow      = show; }

        if (item == PorchTableItem.FanBlades_Bottom)     
        { showFanBottomBladeShadow   = show; }

        if (item == PorchTableItem.FanCap_Top)        
        { showFanTopCapShadow        = show; }

        if (item == PorchTableItem.FanCap_Bottom)        
        { showFanBottomCapShadow     = show; }

		if (item == PorchTableItem.SmallFan)        
        { showFanSmallShadow     = show; }

        if (item == PorchTableItem.EyeHousing)    
        { showEyeFrameShadow         = show; }

        if (item == PorchTableItem.EyeIris)       
        { showEyeIrisShadow          = show; }

        if (item == PorchTableItem.EyeIrisRing)       
        { showEyeIrisRingShadow          = show; }

        if (item == PorchTableItem.EyeKey)        
        { showEyeKeyShadow           = show; }

        if (item == PorchTableItem.EyeLens)       
        { showEyeLensShadow          = show; }

        if (item == PorchTableItem.EyeSpokes)     
        { showEyeSpokesShadow        = show; }

        if (item == PorchTableItem.EyeWedge)      
        { showEyeWedgeShadow         = show; }
    }

    /// <summary>
    /// There is no branch for Drone, because the drone's shadow reads go_Drone instead. For any
    /// value with no matching branch, the call does nothing.
    /// </summary>
    private static void _AttenuateItemShadow(PorchTableItem item, Transform transform)
    {
        if (item == PorchTableItem.FanRing)   
        { transformFanRing = transform; }

        if (item == PorchTableItem.FanHousing)   
        { transformFanHousing = transform; }

        if (item == PorchTableItem.FanAxle)   
        { transformFanAxle = transform; }

        if (item == PorchTableItem.FanBlades_Top)   
        { transformFanTopBlade = transform; }

        if (item == PorchTableItem.FanBlades_Bottom)   
        { transformFanBottomBlade = transform; }

        if (item == PorchTableItem.FanCap_Top)   
        { transformFanTopCap = transform; }

        if (item == PorchTableItem.FanCap_Bottom)   
        { transformFanBottomCap = transform; }

		if (item == PorchTableItem.SmallFan)   
        { transformFanSmall = transform; }

        if (item == PorchTableItem.EyeHousing)   
        { transformEyeFrame = transform; }

        if (item == PorchTableItem.EyeIris)   
        { transformEyeIris = transform; }

        if (item == PorchTableItem.EyeIrisRing)   
        { transformEyeIrisRing = transform; }

        if (item == PorchTableItem.EyeKey)   
        { transformEyeKey = transform; }

        if (item == PorchTableItem.EyeLens)   
        { transformEyeLens = transform; }

        if (item == PorchTableItem.EyeSpokes)   
        { transformEyeSpokes = transform; }

        if (item == PorchTableItem.EyeWedge)   
        { transformEyeWedge = transform; }
    }

    private static void _SetEngineCrankLightPercentage(float percentage)
    {
        material_EngineCrankLight.SetFloat("_LightPercentage", percentage);
    }

    private static void _SetEngineGlow(float alpha)
    {
        material_EngineGlow.color = new Color(1, 1, 1, alpha);
    }



    /// <summary>
    /// Builds a quad with a half-extent of 1, whose size the caller's matrix then sets.
    /// </summary>
    private static Mesh CreateQuadMesh()
    {
        return CreateQuadMesh(1.0f);
    }

    /// <summary>
    /// The vertices lie on the XZ plane from -scale to +scale, so scale 0.125 gives a card 0.25
    /// wide. Indices 0,2,1 and 1,2,3 wind clockwise when seen from above, so the front face points
    /// up. UVs run from 0 to 1 across the quad.
    /// </summary>
    private static Mesh CreateQuadMesh(float scale)
    {
        float sc = scale;
        Vector3[] verts = new Vector3[]
		{
			new Vector3(-1, 0, -1)*sc,
			new Vector3(1, 0, -1)*sc,
			new Vector3(-1, 0, 1)*sc,
			new Vector3(1, 0, 1)*sc
		};
        Vector3[] normals = new Vector3[]
		{
			Vector3.up,
			Vector3.up,
			Vector3.up,
			Vector3.up
		};
        Vector2[] uvs = new Vector2[]
		{
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(1, 1)
		};
        int[] indices = new int[]
		{
			0, 2, 1,
			1, 2, 3
		};

        Mesh mesh = new Mesh();
        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = indices;
        // RecalculateNormals replaces the explicit up normals with ones computed from the winding,
        // and those also point up.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
