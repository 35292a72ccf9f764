/*
 * Plays a crash sequence keyed to the drone's z position. The drone must first pass z 800. Falling
 * below 10 then stops its smoke trail and starts a coroutine that fades it. Falling below 0.5
 * fires one spark burst and starts a timed smoke-screen effect. Update advances the DroneState and
 * SparkState machines each frame, and Init resets materials, objects and smoke colors so the
 * sequence can replay.
 */
using UnityEngine;
using System.Collections;

public class zK_DroneSmoke : MonoBehaviour
{
	protected enum DroneState
	{
		WaitingToStart,
		FlyingIn,
		Crashing,
		Crashed
	};
		
	protected enum SparkState
	{
		WaitingToSpark,
		Sparking,
		Done
	};
		
	protected DroneState droneState = DroneState.WaitingToStart;
	protected SparkState sparkState = SparkState.WaitingToSpark;
	public GameObject drone;
	public GameObject droneSmoke;
	public GameObject sparks;
	public GameObject smokeScreen;
	public Material sparkMaterial;
	protected ParticleEmitter sparksEmitter;
	protected Material smokeScreenMaterial;
	public AnimationCurve 	curveAlpha;
	protected float 		startTime;
	
	public void Start ()
	{
		Init();
	}
	
	public void Init ()
	{
		droneState = DroneState.WaitingToStart;
		sparkState = SparkState.WaitingToSpark;
		sparks.SetActive(false);
		sparksEmitter = sparks.GetComponent<ParticleEmitter>();
		sparksEmitter.emit = false;
		sparksEmitter.enabled = false;
		sparksEmitter.maxEnergy = 0.01f;
		// Spark tint and smoke-screen color start nearly or fully transparent, so nothing shows
		// until the crash sets them.
		sparkMaterial.SetColor("_TintColor", new Color32(0, 0, 0, 1));
		smokeScreenMaterial = smokeScreen.GetComponent<Renderer>().material;
		smokeScreenMaterial.SetColor("_Color", new Color(0,0,0,0));
		
		// Reset the color animation in case we replay
		droneSmoke.SetActive(true);
		// FadeSmokeTrail rewrites the trail's color alphas, so the first Init stores the starting
		// colors and later calls put them back.
		if (initialSmokeColors == null) {
			initialSmokeColors = droneSmoke.GetComponent<ParticleAnimator>().colorAnimation;
		} else {
			droneSmoke.GetComponent<ParticleAnimator>().colorAnimation = initialSmokeColors;		
		}
		
		smokeScreen.transform.position = new Vector3(2.127669f, 1.218402f, 0.02386248f);
		smokeScreen.transform.rotation = Quaternion.AngleAxis(-90.0f, Vector3.up);
		smokeScreen.SetActive(true);
		// Clearing the curve makes Update build its fixed alpha curve on the first crashed frame,
		// replacing any curve set in the Inspector.
		curveAlpha = null;
	}
    protected Color[] initialSmokeColors = null;
	
	public void Update ()
	{
		// Sparking is set at the end of the crash frame and switched off here at the start of the
		// next, so emission is a one-frame burst.
		if (sparkState == SparkState.Sparking)
        {
			sparksEmitter.emit = false;
			sparkState = SparkState.Done;
		}
					
		if (droneState == DroneState.WaitingToStart)
		{
			if (drone.transform.position.z > 800.0f)
			{
				droneState = DroneState.FlyingIn;
			}
		}
			
		if (droneState == DroneState.FlyingIn)
		{
			if (drone.transform.position.z < 10.0f)
			{
                if (droneSmoke.particleEmitter != null)
                {
				    droneSmoke.particleEmitter.emit = false;							
                }
				StartCoroutine("FadeSmokeTrail");
				droneState = DroneState.Crashing;
			}
		}
			
		if (droneState == DroneState.Crashing)
		{
			if (drone.transform.position.z < 0.5f && sparkState == SparkState.WaitingToSpark)
			{
				droneState = DroneState.Crashed;
				startTime = TimeHelper.time;
				// Set spark shower settings, ignition
				sparks.SetActive(true);
				sparksEmitter.enabled = true;
				sparksEmitter.emit = true;
				sparksEmitter.maxEnergy = 2.0f;
				sparkMaterial.SetColor("_TintColor", new Color32(255, 114, 48, 230));
				sparkState = SparkState.Sparking;
			}
		}
			
		if (droneState == DroneState.Crashed)
		{
			sparkMaterial.SetColor("_TintColor", new Color32(255, 114, 48, 230));
				
			Color c = Color.white;
			if (curveAlpha == null)
			{
				curveAlpha = new AnimationCurve(new Keyframe(0,0),new Keyframe(0.1f,0.5f),new Keyframe(1,1), new Keyframe(1.5f,1), new Keyframe(6,0));	
			}
			
			// Smoke-screen alpha over seconds since the crash: 0.5 at 0.1 s, full from 1 s to 1.5
			// s, back to 0 at 6 s.
			c.a = curveAlpha.Evaluate(TimeHelper.time - startTime);
			
			smokeScreenMaterial.SetColor("_Color", c);
			
			float smokeSpeed = 0.5f;
			// Push smoke point towards player
			Vector3 smokeScreenOrigin = smokeScreen.transform.position;
			smokeScreenOrigin.z += Time.deltaTime * smokeSpeed;
			smokeScreen.transform.position = smokeScreenOrigin;
				
				
			// Dilate smoke towards player
			float xScale = 1.5f;
			// Scale eases out toward 5 (x gets 1.5 times that), reached 19.5 s after the crash; at
			// the crash tDilation is 0.025 and scale about 1.12.
			float tDilation = Mathf.Clamp01(((TimeHelper.time - startTime) + 0.5f) / 20.0f);
			float scale = Mathf.Max(0.001f, (1-Mathf.Pow(1-tDilation, 10)) * 5);
			float scalex = scale * xScale;
			smokeScreen.transform.localScale = new Vector3(scalex, scale, scale);
				
			float tUVDilation = Mathf.Clamp01(((TimeHelper.time - startTime) + 0.5f) / 7.0f);	
			float tGradColor = Mathf.Clamp01(((TimeHelper.time - startTime) + 1.0f) / 2.0f);	
			
			float scaleUV = Mathf.Max(0.001f, (1-Mathf.Pow(1-tUVDilation, 5)) * 1.5f);	
			smokeScreenMaterial.SetFloat("_UVExponent", scaleUV);
			
			// tGradColor is 0.5 at the crash, giving 255 / 128 ≈ 2, and reaches 1 after one
			// second, where the value settles at 1.
			smokeScreenMaterial.SetFloat("_GradientAdd", 255.0f / Mathf.Lerp(1.0f, 255.0f, tGradColor));
		}
	}
		
	IEnumerator FadeSmokeTrail ()
	{
		ParticleAnimator tempParticleAnimator = droneSmoke.GetComponent<ParticleAnimator>();
			
		if (tempParticleAnimator == null)
		{
			yield break;
		}
			
		Color[] tempColors = tempParticleAnimator.colorAnimation;
			
		// Only entries 1 to 3 are faded, so shorter color lists leave the trail as is.
		if (tempColors.Length < 4)
		{
			yield break;
		}
			
		float startTime_SmokeTrail = TimeHelper.time;
			
		float tIdx1 = 0.0f;
		float tIdx2 = 0.0f;
		float tIdx3 = 0.0f;
			
		// Entry 1 fades over 2 s, entries 2 and 3 over 3 s; once all three are transparent the
		// loop ends and the trail object is switched off.
		while (tIdx1 < 1.0f || tIdx2 < 1.0f || tIdx3 < 1.0f)
		{
			tIdx1 = Mathf.Clamp01((TimeHelper.time - startTime_SmokeTrail) / 2.0f);
			tIdx2 = Mathf.Clamp01((TimeHelper.time - startTime_SmokeTrail) / 3.0f);
			tIdx3 = Mathf.Clamp01((TimeHelper.time - startTime_SmokeTrail) / 3.0f);
				
			tempColors[1].a = 1.0f - tIdx1;
			tempColors[2].a = 1.0f - tIdx2;
			tempColors[3].a = 1.0f - tIdx3;
				
			tempParticleAnimator.colorAnimation = tempColors;
				
			yield return null;
		}
			
		droneSmoke.SetActive(false);
	}
}
