/*
 * Draws the chapter-two lighting effects from static entry points, so other scripts can drive them
 * without a reference to this component. Callers set light states, gem and key aura values, house
 * appearance and arc routes through the public static methods, and these write static fields that
 * the single instance's Update reads to draw overlay quads and run the house fade. Awake must run
 * first: it resets the statics, copies the inspector aura materials into static fields and builds
 * the five arc bundles that _DrawEnergyArc renders. Each aura call records the arc endpoint for
 * its gem or key, so an aura should be shown before arcs that use that endpoint, or the endpoint
 * stays at the Vector3.zero set in Awake.
 */
using UnityEngine;

public class aldaNor_LightingInterface_Ch2 : MonoBehaviour
{
    public GameObject _go_RoverCam;
    public GameObject _go_RoverKeyLight;
    public GameObject _go_PersonKeyLight;
    public GameObject _go_5RockMovingPiece;
    public GameObject _go_5RockMiniMovingPiece;
    public GameObject _go_LastSliderLight;
    public Material _material_LightOverlay_Red;
    public Material _material_LightOverlay_Green;
    public Material _material_LightOverlay_Green_LowerAlpha;
    public Material _material_5RockLightOverlay;
    public Material _material_5RockMiniLightOverlay;
    
    /// <summary>
    /// For the rover and person key lights, GreenOn picks the green overlay and RedOn the red one.
    /// For the other three lights the toggle methods turn RedOn into Off, and any state other than
    /// Off draws a single fixed material.
    /// </summary>
    public enum Chapter2LightState
    {
        Off,
        GreenOn,
        RedOn
    }
    /// <summary>
    /// Static, so the state outlives a scene reload and is shared with the static toggle methods;
    /// Awake sets every light back to Off.
    /// </summary>
    protected static Chapter2LightState lightState_RoverKeyLight = Chapter2LightState.Off;
    protected static Chapter2LightState lightState_PersonKeyLight = Chapter2LightState.Off;
    protected static Chapter2LightState lightState_5RockMovingPiece = Chapter2LightState.Off;
    protected static Chapter2LightState lightState_5RockMiniMovingPiece = Chapter2LightState.Off;
    protected static Chapter2LightState lightState_LastSlider = Chapter2LightState.Off;
    /// <summary>
    /// Built lazily on the first Update and reused for all five overlays; it is a quad with
    /// half-size 1, so scaleFactor 0.05 draws a quad 0.1 units wide.
    /// </summary>
    protected Mesh mesh_LightOverlay;

    /// <summary>
    /// These wrappers only store state; nothing is drawn unless an instance of this component is
    /// running Update.
    /// </summary>
    public static void ToggleLight_RoverKey(Chapter2LightState lightState) { _ToggleLight_RoverKey(lightState); }
    public static void ToggleLight_PersonKey(Chapter2LightState lightState) { _ToggleLight_PersonKey(lightState); }
    public static void ToggleLight_5RockMovingPiece(Chapter2LightState lightState) { _ToggleLight_5RockMovingPiece(lightState); }
    public static void ToggleLight_5RockMiniMovingPiece(Chapter2LightState lightState) { _ToggleLight_5RockMiniMovingPiece(lightState); }
    public static void ToggleLight_LastSlider(Chapter2LightState lightState) { _ToggleLight_LastSlider(lightState); }
    public Material _material_RightPillarGemAura;
    public Material _material_LeftPillarGemAura;
    public Material _material_GateKeyAura;
    /// <summary>
    /// Static copies of the inspector materials, filled in Awake so the static aura methods can
    /// reach them; an aura shown before Awake would build its renderer with a null material.
    /// </summary>
    protected static Material material_RightPillarGemAura;
    protected static Material material_LeftPillarGemAura;
    protected static Material material_GateKeyAura;
    protected static Mesh mesh_RightPillarGemAura;
    protected static Mesh mesh_LeftPillarGemAura;
    protected static Mesh mesh_GateKeyAura;
    /// <summary>
    /// Created on the first show call and reused afterwards; Unity's overloaded null check makes
    /// the next call build a new one if the object has been destroyed.
    /// </summary>
    protected static GameObject goRightPillarGemAura;
    protected static GameObject goLeftPillarGemAura;
    protected static GameObject goGateKeyAura;
    /// <summary>
    /// value is the aura alpha, except that for the two pillar gems a value of exactly 1 switches
    /// to a pulsing alpha.
    /// </summary>
    public static void ShowRightPillarGemAura (Vector3 gemPosition, float value) { _ShowRightPillarGemAura(gemPosition, value); }
    public static void ShowLeftPillarGemAura (Vector3 gemPosition, float value) { _ShowLeftPillarGemAura(gemPosition, value); }
    public static void ShowGateKeyAura (Vector3 gateKeyPosition, float value) { _ShowGateKeyAura(gateKeyPosition, value); }
    public static void DrawEnergyArc (EnergyArcLocation energyArcLocation, float alpha, Vector3 gateLockPosition) { _DrawEnergyArc(energyArcLocation, alpha, gateLockPosition); }
    
    public GameObject houseParent;
    public Material[]  _materials_House;
    public Material _material_HouseSparkle;
    /// <summary>
    /// houseResetting, houseAppearing and houseAppearing_FirstFrame act as a small state machine:
    /// StartHouseAppearing and ResetHouseToInvisible each set one path and clear the other, so the
    /// last call made before Update wins.
    /// </summary>
    static bool houseResetting;
    static bool houseAppearing;
    static bool houseAppearing_FirstFrame;
    static float startTime_HouseAppearing;
    protected Mesh mesh_HouseSparkle;

    public static void StartHouseAppearing () { _StartHouseAppearing(); }
    public static void ResetHouseToInvisible () { _ResetHouseToInvisible(); }
    /// <summary>
    /// True from StartHouseAppearing until Update finishes all three fade stages (at least 13
    /// seconds) or until a reset.
    /// </summary>
    public static bool HouseAppearing () { return houseAppearing; }

    /// <summary>
    /// Setting houseResetting makes the first Update hide the house. Each bundle gets its own quad
    /// mesh, and EnergyArcBundle makes its own copies of _material_Arcs, so setting one route's
    /// colour does not tint another route's arcs.
    /// </summary>
    public void Awake ()
    {
        // New chapter 2 intro lighting.
        lightState_RoverKeyLight = Chapter2LightState.Off;
        lightState_PersonKeyLight = Chapter2LightState.Off;
        lightState_5RockMovingPiece = Chapter2LightState.Off;
        lightState_5RockMiniMovingPiece = Chapter2LightState.Off;
        lightState_LastSlider = Chapter2LightState.Off;
        
        material_RightPillarGemAura = _material_RightPillarGemAura;
        material_LeftPillarGemAura = _material_LeftPillarGemAura;
        material_GateKeyAura = _material_GateKeyAura;
        
        houseResetting = true;
        houseAppearing = false;
        houseAppearing_FirstFrame = false;

        // Endpoints stay at the origin until ShowLeftPillarGemAura, ShowRightPillarGemAura,
        // ShowGateKeyAura or DrawEnergyArc record real positions.
        position_LeftPillarArcTarget = Vector3.zero;
        position_RightPillarArcTarget = Vector3.zero;
        position_GateKeyArcTarget = Vector3.zero;
        position_GateArcTarget = Vector3.zero;
        
        // _material_Arcs must be assigned in the inspector, since the EnergyArcBundle constructor
        // reads its Length.
        arcBundle0 = new EnergyArcBundle(_material_Arcs, CreateQuadMesh());
        arcBundle1 = new EnergyArcBundle(_material_Arcs, CreateQuadMesh());
        arcBundle2 = new EnergyArcBundle(_material_Arcs, CreateQuadMesh());
        arcBundle3 = new EnergyArcBundle(_material_Arcs, CreateQuadMesh());
        arcBundle4 = new EnergyArcBundle(_material_Arcs, CreateQuadMesh());
	}
    
    public void Update ()
    {
        if (mesh_LightOverlay == null)
            mesh_LightOverlay = CreateQuadMesh();
        
        // Graphics.DrawMesh only submits the mesh for the current frame, so each overlay is drawn
        // again every Update while its state is not Off.
        if (lightState_RoverKeyLight != Chapter2LightState.Off)
        {
            float scaleFactor = 0.05f;
            Transform t = _go_RoverKeyLight.transform;
            Material lightMaterial = lightState_RoverKeyLight == Chapter2LightState.GreenOn ? _material_LightOverlay_Green : _material_LightOverlay_Red;
            // The quad is pushed 0.005 units along the light's forward axis so it sits just in
            // front of the light surface. Turning 90 degrees about X maps the quad's +Y normal
            // onto +Z, so after the light's rotation the quad faces along the light's forward
            // direction.
            Matrix4x4 m = Matrix4x4.TRS(t.position + (t.rotation * Vector3.forward * 0.005f), t.rotation * Quaternion.AngleAxis(90f, Vector3.right), new Vector3(scaleFactor, scaleFactor, scaleFactor));
            Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, Camera.main, 0);
            // The rover camera is optional; passing a camera to DrawMesh limits the draw to that
            // camera, which is why each overlay is submitted once per camera.
            if (_go_RoverCam != null && _go_RoverCam.camera != null)
                Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, _go_RoverCam.camera, 0);
        }
        
        if (lightState_PersonKeyLight != Chapter2LightState.Off)
        {
            float scaleFactor = 0.05f;
            Transform t = _go_PersonKeyLight.transform;
            Material lightMaterial = lightState_PersonKeyLight == Chapter2LightState.GreenOn ? _material_LightOverlay_Green : _material_LightOverlay_Red;
            Matrix4x4 m = Matrix4x4.TRS(t.position + (t.rotation * Vector3.forward * 0.005f), t.rotation * Quaternion.AngleAxis(90f, Vector3.right), new Vector3(scaleFactor, scaleFactor, scaleFactor));
            Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, Camera.main, 0);
            if (_go_RoverCam != null && _go_RoverCam.camera != null)
                Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, _go_RoverCam.camera, 0);
        }
        
        // This light always uses its own overlay material. It also moves 0.084 units down the
        // object's local up axis, and the extra 180 degree turn about Y spins the quad half a turn
        // in its own plane, flipping how the texture is laid out.
        if (lightState_5RockMovingPiece != Chapter2LightState.Off)
        {
            float scaleFactor = 0.1f;
            Transform t = _go_5RockMovingPiece.transform;
            Material lightMaterial = _material_5RockLightOverlay;
            Matrix4x4 m = Matrix4x4.TRS(t.position + (t.rotation * Vector3.forward * 0.001f) + (t.rotation * Vector3.up * -0.084f), t.rotation * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(180f, Vector3.up), new Vector3(scaleFactor, scaleFactor, scaleFactor));
            Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, Camera.main, 0);
            if (_go_RoverCam != null && _go_RoverCam.camera != null)
                Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, _go_RoverCam.camera, 0);
        }
        
        // Same placement as the larger moving piece, but with a 0.02 scale and a 0.018 downward
        // offset.
        if (lightState_5RockMiniMovingPiece != Chapter2LightState.Off)
        {
            float scaleFactor = 0.02f;
            Transform t = _go_5RockMiniMovingPiece.transform;
            Material lightMaterial = _material_5RockMiniLightOverlay;
            Matrix4x4 m = Matrix4x4.TRS(t.position + (t.rotation * Vector3.forward * 0.001f) + (t.rotation * Vector3.up * -0.018f), t.rotation * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(180f, Vector3.up), new Vector3(scaleFactor, scaleFactor, scaleFactor));
            Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, Camera.main, 0);
            if (_go_RoverCam != null && _go_RoverCam.camera != null)
                Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, _go_RoverCam.camera, 0);
        }
        
        // GreenOn is the only state that reaches here, and it always draws the lower-alpha green
        // material.
        if (lightState_LastSlider != Chapter2LightState.Off)
        {
            float scaleFactor = 0.05f;
            Transform t = _go_LastSliderLight.transform;
            Material lightMaterial = _material_LightOverlay_Green_LowerAlpha;
            Matrix4x4 m = Matrix4x4.TRS(t.position + (t.rotation * Vector3.forward * 0.005f), t.rotation * Quaternion.AngleAxis(90f, Vector3.right), new Vector3(scaleFactor, scaleFactor, scaleFactor));
            Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, Camera.main, 0);
            if (_go_RoverCam != null && _go_RoverCam.camera != null)
                Graphics.DrawMesh(mesh_LightOverlay, m, lightMaterial, 0, _go_RoverCam.camera, 0);
        }

        // Runs once, on the first Update after StartHouseAppearing. It comes before the appearing
        // block, so the fade starts the same frame with zero elapsed time, alpha 0 and the shimmer
        // colour set.
        if (houseAppearing_FirstFrame)
        {
            // Activate house game object, set alpha of shader.
            houseParent.SetActive(true);
            AudioManager.instance.Play (houseParent, "House Appear 1");

            SetHouseAlpha(0f);
            SetHouseShimmerColor(new Color(0.1f, 0.9f, 0.95f));
            startTime_HouseAppearing = TimeHelper.time;
            houseAppearing_FirstFrame = false;
            
            if (mesh_HouseSparkle == null)
                mesh_HouseSparkle = CreateQuadMesh();
        }

        if (houseAppearing)
        {
            float scaleFactor;
            // Lerp some value from 0 to 1 in N seconds.
            float lerpValue_Appearance = Mathf.Clamp01((TimeHelper.time - startTime_HouseAppearing) / 10f);

            scaleFactor = Mathf.Sin(lerpValue_Appearance * Mathf.PI) * 150f;
            
            Vector3 normalizedCenterToCameraVector = (Camera.main.transform.position - houseParent.transform.position).normalized;

            // The sparkle quad sits 12 units from the house toward the camera and 2 units up.
            // FromToRotation turns the quad's +Y normal toward the camera, so it faces the camera
            // from any viewpoint.
            Matrix4x4 m = Matrix4x4.TRS(houseParent.transform.position + (12f * normalizedCenterToCameraVector) + (Vector3.up * 2f), Quaternion.FromToRotation(Vector3.up, normalizedCenterToCameraVector), new Vector3(scaleFactor, scaleFactor, scaleFactor));
            Graphics.DrawMesh(mesh_HouseSparkle, m, _material_HouseSparkle, 0, Camera.main, 0);

            float lerpValue_Lighting = Mathf.Clamp01((TimeHelper.time - startTime_HouseAppearing - 2f) / 5f);
            float lerpValue_Shimmer = Mathf.Clamp01((TimeHelper.time - startTime_HouseAppearing - 7f) / 6f);
            
            // The ease-in-out curve flattens both ends of the alpha fade; the shimmer blend stays
            // linear.
            SetHouseAlpha(AnimationCurve.EaseInOut(0f, 0f, 1f, 1f).Evaluate(lerpValue_Lighting));
            SetHouseShimmerBlend(lerpValue_Shimmer);

            // Exact comparison with 1 works because Clamp01 returns exactly 1 once the ratio
            // reaches 1, so the sequence ends after the 13-second shimmer stage. The house stays
            // active and fully visible afterwards.
            if (lerpValue_Appearance == 1f && lerpValue_Lighting == 1f && lerpValue_Shimmer == 1f)
            {
                SetHouseAlpha(1f);
                SetHouseShimmerBlend(1f);
                houseAppearing = false;
            }
        }
        
        // Consumed once: it deactivates the house and clears the appearing flags.
        if (houseResetting)
        {
            houseResetting = false;
            houseAppearing = false;
            houseAppearing_FirstFrame = false;
            houseParent.SetActive(false);
        }

        // Copied every frame so colour changes made in the inspector take effect at once, and so
        // the static _DrawEnergyArc can read them. Arcs drawn before the first Update get the
        // default colour.
        color_Arc_LeftPillar_RightPillar = _color_Arc_LeftPillar_RightPillar;
        color_Arc_LeftPillar_GateKeyGem = _color_Arc_LeftPillar_GateKeyGem;
        color_Arc_RightPillar_GateKeyGem = _color_Arc_RightPillar_GateKeyGem;
        color_Arc_LeftPillar_GateLock = _color_Arc_LeftPillar_GateLock;
        color_Arc_RightPillar_GateLock = _color_Arc_RightPillar_GateLock;
    }

    /// <summary>
    /// Only the RGB of these colours reaches the arcs, because EnergyArcBundle.Render replaces
    /// alpha with its alpha argument, which _DrawEnergyArc always passes as 1.
    /// </summary>
    public Color _color_Arc_LeftPillar_RightPillar;
    public Color _color_Arc_LeftPillar_GateKeyGem;
    public Color _color_Arc_RightPillar_GateKeyGem;
    public Color _color_Arc_LeftPillar_GateLock;
    public Color _color_Arc_RightPillar_GateLock;
    public Material[] _material_Arcs;
    static Color color_Arc_LeftPillar_RightPillar;
    static Color color_Arc_LeftPillar_GateKeyGem;
    static Color color_Arc_RightPillar_GateKeyGem;
    static Color color_Arc_LeftPillar_GateLock;
    static Color color_Arc_RightPillar_GateLock;
    
    /// <summary>
    /// Arc endpoints written by the aura methods and by _DrawEnergyArc, and read when each bundle
    /// is rendered.
    /// </summary>
    static Vector3 position_LeftPillarArcTarget;
    static Vector3 position_RightPillarArcTarget;
    static Vector3 position_GateKeyArcTarget;
    static Vector3 position_GateArcTarget;
    
    /// <summary>
    /// Each route has its own bundle, from arcBundle0 to arcBundle4 in this order, so arcs on
    /// different routes keep separate materials and timing.
    /// </summary>
    public enum EnergyArcLocation { LeftPillar_RightPillar, LeftPillar_GateKeyGem, RightPillar_GateKeyGem, LeftPillar_GateLock, RightPillar_GateLock };
    static EnergyArcBundle arcBundle0;
    static EnergyArcBundle arcBundle1;
    static EnergyArcBundle arcBundle2;
    static EnergyArcBundle arcBundle3;
    static EnergyArcBundle arcBundle4;

    private static void _ToggleLight_RoverKey (Chapter2LightState lightState)
    {
        lightState_RoverKeyLight = lightState;
    }
    private static void _ToggleLight_PersonKey (Chapter2LightState lightState)
    {
        lightState_PersonKeyLight = lightState;
    }
    /// <summary>
    /// These overlays have a single material, so RedOn is stored as Off and hides the light.
    /// </summary>
    private static void _ToggleLight_5RockMovingPiece (Chapter2LightState lightState)
    {
        lightState_5RockMovingPiece = lightState;
        if (lightState_5RockMovingPiece == Chapter2LightState.RedOn)
            lightState_5RockMovingPiece = Chapter2LightState.Off;
    }
    private static void _ToggleLight_5RockMiniMovingPiece (Chapter2LightState lightState)
    {
        lightState_5RockMiniMovingPiece = lightState;
        if (lightState_5RockMiniMovingPiece == Chapter2LightState.RedOn)
            lightState_5RockMiniMovingPiece = Chapter2LightState.Off;
    }
    private static void _ToggleLight_LastSlider (Chapter2LightState lightState)
    {
        lightState_LastSlider = lightState;
        if (lightState_LastSlider == Chapter2LightState.RedOn)
            lightState_LastSlider = Chapter2LightState.Off;
    }

    /// <summary>
    /// Clears houseResetting so a reset requested earlier in the same frame cannot hide the house
    /// straight after it starts.
    /// </summary>
    private static void _StartHouseAppearing ()
    {
        houseResetting = false;
        houseAppearing = true;
        houseAppearing_FirstFrame = true;
    }
    /// <summary>
    /// Clears both appearing flags so the fade stops, and Update then deactivates the house.
    /// </summary>
    private static void _ResetHouseToInvisible ()
    {
        houseResetting = true;
        houseAppearing = false;
        houseAppearing_FirstFrame = false;
    }

    /// <summary>
    /// The array holds the inspector materials themselves, not copies, so every renderer that
    /// shares them changes too. The string is a shader property name.
    /// </summary>
    protected void SetHouseShimmerColor (Color color)
    {
        for (int i = 0; i < _materials_House.Length; i++)
            _materials_House[i].SetColor ("_ShimmerColor", color);
    }
    protected void SetHouseShimmerBlend (float blend)
    {
        for (int i = 0; i < _materials_House.Length; i++)
            _materials_House[i].SetFloat ("_ShimmerBlend", blend);
    }
    protected void SetHouseAlpha (float alpha)
    {
        for (int i = 0; i < _materials_House.Length; i++)
            _materials_House[i].SetFloat ("_HouseAlpha", alpha);
    }

    /// <summary>
    /// Builds a quad with half-size 0.35 for the key aura the first time it is shown.
    /// </summary>
    private static void _ShowGateKeyAura (Vector3 gateKeyPosition, float value)
    {
        if (mesh_GateKeyAura == null)
            mesh_GateKeyAura = CreateQuadMesh(0.35f);
        if (goGateKeyAura == null)
        {
            goGateKeyAura = new GameObject ("Gate Key Aura");
            MeshFilter meshFilter = goGateKeyAura.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = goGateKeyAura.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material_GateKeyAura;
            meshFilter.mesh = mesh_GateKeyAura;
        }
        
        // Perlin noise over time gives a slow random spin of 0 to about 360 degrees and a scale
        // wobble of about 1 to 1.5. The aura is nudged 0.0001 units toward the camera so it draws
        // in front of the key.
        Vector3 fromCenterTowardsCamera = (Camera.main.transform.position - gateKeyPosition).normalized;
        float angle = Mathf.PerlinNoise(TimeHelper.time * 0.35f, 0f) * 360f;
        float scale = (Mathf.PerlinNoise(0f, TimeHelper.time * 1f) * 0.5f) + 1f;
        goGateKeyAura.transform.position = gateKeyPosition + (fromCenterTowardsCamera * 0.0001f);
        // Rotations apply right to left: spin the flat quad about its own normal, tip the normal
        // to +Z, then turn +Z toward the camera.
        goGateKeyAura.transform.rotation = Quaternion.FromToRotation (Vector3.forward, fromCenterTowardsCamera) * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(angle, Vector3.up);
        goGateKeyAura.transform.localScale = new Vector3(scale, scale, scale);
        
        // Alpha is taken directly from value, and the material is shared by the aura renderer.
        material_GateKeyAura.color = new Color(1f, 1f, 1f, value);
        
        position_GateKeyArcTarget = gateKeyPosition;
    }

    /// <summary>
    /// The pillar aura quad has half-size 3, spins far more slowly (time × 0.02) and sits 0.2 units
    /// toward the camera and 0.1 units up from the gem.
    /// </summary>
    private static void _ShowRightPillarGemAura (Vector3 gemPosition, float value)
    {
        if (mesh_RightPillarGemAura == null)
            mesh_RightPillarGemAura = CreateQuadMesh(3f);
        if (goRightPillarGemAura == null)
        {
            goRightPillarGemAura = new GameObject ("Right Pillar Gem Aura");
            MeshFilter meshFilter = goRightPillarGemAura.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = goRightPillarGemAura.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material_RightPillarGemAura;
            meshFilter.mesh = mesh_RightPillarGemAura;
        }

        Vector3 fromCenterTowardsCamera = (Camera.main.transform.position - gemPosition).normalized;
        float angle = Mathf.PerlinNoise(TimeHelper.time * 0.02f, 0f) * 360f;
        float scale = (Mathf.PerlinNoise(0f, TimeHelper.time * 1f) * 0.5f) + 1f;
        goRightPillarGemAura.transform.position = gemPosition + (fromCenterTowardsCamera * 0.2f) + (Vector3.up * 0.1f);
        goRightPillarGemAura.transform.rotation = Quaternion.FromToRotation (Vector3.forward, fromCenterTowardsCamera) * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(angle, Vector3.up);
        goRightPillarGemAura.transform.localScale = new Vector3 (scale, scale, scale);
        // At exactly 1 the alpha pulses between 0.5 and 1 as 0.75 + 0.25·sin(2t), with a period of
        // π seconds. The left pillar uses 1.5t, a period of about 4.19 s, so the two pulses drift
        // apart. Any other value is used as the alpha directly.
        float alpha = value == 1f ? Mathf.Clamp01(Mathf.Sin(TimeHelper.time * 2f) * 0.25f + 0.75f) : value;
        material_RightPillarGemAura.color = new Color(1f, 1f, 1f, alpha);

        // The arc endpoint also gets the 0.1 upward offset, so arcs meet the raised aura.
        position_RightPillarArcTarget = gemPosition + (Vector3.up * 0.1f);
    }
    private static void _ShowLeftPillarGemAura (Vector3 gemPosition, float value)
    {
        if (mesh_LeftPillarGemAura == null)
            mesh_LeftPillarGemAura = CreateQuadMesh(3f);
        if (goLeftPillarGemAura == null)
        {
            goLeftPillarGemAura = new GameObject ("Left Pillar Gem Aura");
            MeshFilter meshFilter = goLeftPillarGemAura.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = goLeftPillarGemAura.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = material_LeftPillarGemAura;
            meshFilter.mesh = mesh_LeftPillarGemAura;
        }
        
        Vector3 fromCenterTowardsCamera = (Camera.main.transform.position - gemPosition).normalized;
        float angle = Mathf.PerlinNoise(TimeHelper.time * 0.02f, 0f) * 360f;
        float scale = (Mathf.PerlinNoise(0f, TimeHelper.time * 1f) * 0.5f) + 1f;
        goLeftPillarGemAura.transform.position = gemPosition + (fromCenterTowardsCamera * 0.2f) + (Vector3.up * 0f);
        goLeftPillarGemAura.transform.rotation = Quaternion.FromToRotation (Vector3.forward, fromCenterTowardsCamera) * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(angle, Vector3.up);
        goLeftPillarGemAura.transform.localScale = new Vector3(scale, scale, scale);
        
        float alpha = value == 1f ? Mathf.Clamp01(Mathf.Sin(TimeHelper.time * 1.5f) * 0.25f + 0.75f) : value;
        material_LeftPillarGemAura.color = new Color(1f, 1f, 1f, alpha);
        
        // Unlike the right pillar, the left endpoint is the gem position itself.
        position_LeftPillarArcTarget = gemPosition;
    }

    /// <summary>
    /// Draws all five routes in one call, passing the same point as the gate target.
    /// </summary>
    static void _ArcTest (Vector3 gateKeyHolePosition_OrThereabouts)
    {
        _DrawEnergyArc(EnergyArcLocation.LeftPillar_GateKeyGem, 1f, gateKeyHolePosition_OrThereabouts);
        _DrawEnergyArc(EnergyArcLocation.LeftPillar_GateLock, 1f, gateKeyHolePosition_OrThereabouts);
        _DrawEnergyArc(EnergyArcLocation.LeftPillar_RightPillar, 1f, gateKeyHolePosition_OrThereabouts);
        _DrawEnergyArc(EnergyArcLocation.RightPillar_GateKeyGem, 1f, gateKeyHolePosition_OrThereabouts);
        _DrawEnergyArc(EnergyArcLocation.RightPillar_GateLock, 1f, gateKeyHolePosition_OrThereabouts);
    }


    /// <summary>
    /// Renders only the bundle for the chosen route. The alpha argument is not passed on, since
    /// each bundle is given 1.
    /// </summary>
    static void _DrawEnergyArc (EnergyArcLocation energyArcLocation, float alpha, Vector3 gateLockPosition)
    {
        // Stored on every call, even for routes that do not end at the gate.
        position_GateArcTarget = gateLockPosition;

        // EnergyArcBundle spreads its three arcs across this duration on its first Render only:
        // their start times become 0, about 0.0167 and about 0.0333.
        float _arcTimeDuration = 0.05f;
        
        if (energyArcLocation == EnergyArcLocation.LeftPillar_RightPillar)
            // From BFG Left Pillar to BFG Right Pillar.
            arcBundle0.Render(position_LeftPillarArcTarget, position_RightPillarArcTarget, 3f, 1f, _arcTimeDuration, color_Arc_LeftPillar_RightPillar, 1f);
        
        if (energyArcLocation == EnergyArcLocation.LeftPillar_GateKeyGem)
            // From BFG Left Pillar to Simple Interactive Object Key.
            arcBundle1.Render(position_LeftPillarArcTarget, position_GateKeyArcTarget, 5f, 0.5f, _arcTimeDuration, color_Arc_LeftPillar_GateKeyGem, 1f);
        
        if (energyArcLocation == EnergyArcLocation.RightPillar_GateKeyGem)
            // From BFG Right Pillar to Simple Interactive Object Key.
            arcBundle2.Render(position_RightPillarArcTarget, position_GateKeyArcTarget, 5f, 0.5f, _arcTimeDuration, color_Arc_RightPillar_GateKeyGem, 1f);
        
        if (energyArcLocation == EnergyArcLocation.LeftPillar_GateLock)
            // From BFG Left Pillar to Gate Target Position (Very Hierarchically deep gameobject).
            arcBundle3.Render(position_LeftPillarArcTarget, position_GateArcTarget, 10f, 1.5f, _arcTimeDuration, color_Arc_LeftPillar_GateLock, 1f);
        
        if (energyArcLocation == EnergyArcLocation.RightPillar_GateLock)
            // From BFG Right Pillar to Gate Target Position (Very Hierarchically deep gameobject).
            arcBundle4.Render(position_RightPillarArcTarget, position_GateArcTarget, 10f, 1.5f, _arcTimeDuration, color_Arc_RightPillar_GateLock, 1f);
    }
    
    /// <summary>
    /// Builds a quad with half-size 1.
    /// </summary>
    static Mesh CreateQuadMesh()
    {
        return CreateQuadMesh(1f);
    }
    /// <summary>
    /// Builds a quad in the XZ plane from −scale to +scale, so its side is 2 × scale, with UVs from
    /// 0 to 1 across it.
    /// </summary>
    static Mesh CreateQuadMesh(float scale)
    {
        Vector3[] vertices = new Vector3[] {
            new Vector3(-1f, 0f, -1f) * scale,
            new Vector3(1f, 0f, -1f) * scale,
            new Vector3(-1f, 0f, 1f) * scale,
            new Vector3(1f, 0f, 1f) * scale
        };

        Vector3[] normals = new Vector3[] {
            Vector3.up,Vector3.up,Vector3.up,Vector3.up
        };

        Vector2[] uv = new Vector2[] {
            new Vector2(0f, 0f),
            new Vector2(1f, 0f),
            new Vector2(0f, 1f),
            new Vector2(1f, 1f)
        };

        // Viewed from +Y both triangles are wound clockwise, which Unity treats as front-facing,
        // so the quad is visible from its +Y side.
        int[] triangles = new int[] { 0, 2, 1, 1, 2, 3 };

        Mesh m = new Mesh();
        m.vertices = vertices;
        m.normals = normals;
        m.uv = uv;
        m.triangles = triangles;
        // Recalculating replaces the explicit normals with ones derived from the winding, which
        // also point along +Y. Recalculated bounds keep culling correct after the vertices are
        // scaled.
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }
}
