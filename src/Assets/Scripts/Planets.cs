/*
 * Runs a small gravity sandbox in which a coroutine launches a bullet from the launch pad at a set
 * interval. Each frame Update pulls every bullet toward the sun, the landing pad and the four
 * planets with an inverse-square acceleration, then steps each bullet's velocity and position. A
 * bullet is destroyed when it overlaps one of those bodies, which turns the landing pad green if
 * the pad was hit, or when it drifts over 20 units from the sun. OnGUI edits the body masses
 * (rescaling each body) and the bullet launch settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Planets : MonoBehaviour
{
    private GameObject sun;
    private GameObject bulletTemplate;
    private GameObject launchPad;
    private GameObject landingPad;
    /// <summary>
    /// Both arrays hold one entry per planet; Start fills indices 0 to 3 from the objects named
    /// "Planet i" and "Orbit i".
    /// </summary>
    private GameObject[] planets = new GameObject[4];
    private GameObject[] orbits = new GameObject[4];
    /// <summary>
    /// After Start this holds the sun, the landing pad and then the four planets. Bullets live in a
    /// separate list, so they neither attract nor hit each other.
    /// </summary>
    private List<GravObject> gravObjects = new List<GravObject>();
    private List<GravObject> bullets = new List<GravObject>();
    private float[] planetMasses = new float[] { 1.0f, 1.0f, 1.0f, 1.0f };
    private float sunMass = 1.0f;
    private float bulletMass = 0.1f;
    private float launchInterval = 2.0f;
    private float launchSpeed = 2;
	// Use this for initialization
	void Start () 
    { 
        // Get logical references
        sun = GameObject.Find("Sun");
        sun.renderer.material.color = Color.yellow;
        gravObjects.Add(new GravObject(sun, Vector3.zero, sunMass));

        bulletTemplate = GameObject.Find("Bullet");

        launchPad = GameObject.Find("Launch Pad");
        landingPad = GameObject.Find("Landing Pad");
        landingPad.renderer.material.color = Color.red;
        // With mass 0 the pad adds nothing to a bullet's acceleration and keeps its scene scale,
        // but it is still a collision target; OnGUI skips it, so it gets no slider.
        gravObjects.Add(new GravObject(landingPad, Vector3.zero, 0));

        // Setup circular orbit for planets, place explicitly in a line
        for(int i = 0; i < 4; i++)
        {
            planets[i] = GameObject.Find("Planet " + i);
            gravObjects.Add(new GravObject(planets[i], Vector3.zero, planetMasses[i]));
            // Radii are 2, 4, 6 and 8, and each planet starts straight above the origin on its
            // ring.
            float rad = (i + 1) * 2;
            planets[i].transform.position = Vector3.up * rad;
            planets[i].GetComponent<Planet>().distanceFromSun = rad;
            orbits[i] = GameObject.Find("Orbit " + i);
            LineRenderer lineRenderer = orbits[i].AddComponent<LineRenderer>();
            lineRenderer.material = new Material(Shader.Find("Particles/Additive"));
            lineRenderer.SetColors(Color.yellow, Color.red);
            lineRenderer.SetWidth(0.2f, 0.2f);
            lineRenderer.SetVertexCount(360);

            for (int j = 0; j < 360; j++)
            {
                // Rotates the unit x vector by j degrees about z and scales it to the planet's
                // radius, one degree per vertex.
                lineRenderer.SetPosition(j, Quaternion.AngleAxis(j, Vector3.forward) * Vector3.right * (i + 1) * 2);
            }
        }

        StartCoroutine("Bullet");
	}
	
	// Update is called once per frame
	void Update () 
    {
	    // Accelerations are rebuilt from zero each frame, so only current positions contribute.
	    foreach (GravObject bullet in bullets)
        {
            bullet.accel = Vector3.zero;
        }

        // Walks backward so that RemoveAt in DestroyBullet does not shift bullets not yet visited.
        for (int i = bullets.Count - 1; i >= 0; i--)
        {
            bool destroyed = false;
            for (int j = 0; j < gravObjects.Count; j++)
            {
                float angle = Mathf.Atan2(gravObjects[j].go.transform.position.y - bullets[i].go.transform.position.y,
                        gravObjects[j].go.transform.position.x - bullets[i].go.transform.position.x);
                float distance = Vector3.Distance(gravObjects[j].go.transform.position, 
                        bullets[i].go.transform.position);
                // Treats both objects as circles with half their x scale as the radius. A hit ends
                // the bullet before forces from later bodies are added.
                if (distance < ((gravObjects[j].go.transform.localScale.x / 2) + 
                        (bullets[i].go.transform.localScale.x / 2)))
                {
                    DestroyBullet(i);
                    destroyed = true;
                    if (gravObjects[j].go == landingPad)
                    {
                        landingPad.renderer.material.color = Color.green;
                    }
                    break;
                }
                else
                {
                    // Example: the sun at mass 1 and distance 2 gives 9.8 * 1 * 0.1 / 4 = 0.245,
                    // split into x and y by the atan2 angle toward the body.
                    float accel = 9.8f * gravObjects[j].mass * bulletMass / (distance * distance);
                    bullets[i].accel += new Vector3(accel * Mathf.Cos(angle),
                            accel * Mathf.Sin(angle));
                }
            }
            if (destroyed)
            {
                continue;
            }
            // Velocity is updated before position, and both steps are scaled by the frame time.
            bullets[i].velocity += bullets[i].accel * Time.deltaTime;
            bullets[i].go.transform.position += bullets[i].velocity * Time.deltaTime;


            // if bullet off screen
            if (Vector3.Distance(bullets[i].go.transform.position, sun.transform.position) > 20)
            {
                DestroyBullet(i);
            }
        }
	}

    /// <summary>
    /// The caller must pass a valid index. Removing the entry here is why Update iterates from the
    /// end.
    /// </summary>
    private void DestroyBullet(int index)
    {
        Destroy(bullets[index].go);
        bullets.RemoveAt(index);
    }

    IEnumerator Bullet()
    {
        // launchInterval is read again on each pass, so a slider change applies after the current
        // wait ends.
        while (true)
        {
            GameObject bullet = (GameObject)Instantiate(bulletTemplate, launchPad.transform.position, Quaternion.identity);
            // SetMass also scales the clone to about 0.29 for the 0.1 bullet mass.
            bullets.Add(new GravObject(bullet, Vector3.left * launchSpeed, bulletMass ));
            yield return new WaitForSeconds(launchInterval);
        }
    }

    void OnGUI()
    {
        int yVal = 10;

        // Sun and planet masses
        for(int i = 0; i < gravObjects.Count; i++)
        {
            if (gravObjects[i].mass == 0)
            {
                continue;
            }
            GUI.Label(new Rect(10, yVal - 5, 100, 50), gravObjects[i].go.name);
            // The range is 0.1 to 30. SetMass runs on every GUI call, so the body's size follows
            // the slider at once.
            float newMass = GUI.HorizontalSlider(new Rect(75, yVal, 100, 10), gravObjects[i].mass, .1f, 30f);
            gravObjects[i].SetMass(newMass);
            // Shows one decimal place, for example 2.46 gives round(24.6) / 10 = 2.5.
            GUI.Label(new Rect(200, yVal - 5, 100, 50), (Mathf.Round(newMass * 10) / 10.0f) + "");
            yVal += 20;
        }

        // bullets stuff
        yVal = Screen.height - 50;
        // The bullet controls are anchored 50 pixels above the bottom of the screen.
        GUI.Label(new Rect(10, yVal - 5, 100, 20), "Launch Interval");
        launchInterval = GUI.HorizontalSlider(new Rect(125, yVal, 100, 10), launchInterval, .1f, 10f);
        GUI.Label(new Rect(250, yVal - 5, 100, 50), (Mathf.Round(launchInterval * 10) / 10.0f) + "");
        yVal += 20;

        GUI.Label(new Rect(10, yVal - 5, 100, 20), "Launch Speed");
        launchSpeed = GUI.HorizontalSlider(new Rect(125, yVal, 100, 10), launchSpeed, .1f, 10f);
        GUI.Label(new Rect(250, yVal - 5, 100, 50), (Mathf.Round(launchSpeed * 10) / 10.0f) + "");
        yVal += 20;
    }
}

/// <summary>
/// Holds per-object simulation state. Update changes velocity and accel only for bullets.
/// </summary>
public class GravObject
{
    public GameObject go;
    public Vector3 velocity;
    public Vector3 accel;
    public float mass;

    public GravObject(GameObject _go, Vector3 _velocity, float _mass)
    {
        go = _go;
        velocity = _velocity;
        SetMass(_mass);
    }

    public void SetMass(float _mass)
    {
        mass = _mass;
        // The scale is the radius of a sphere whose volume equals the mass, the cube root of 3m /
        // 4π. Mass 1 gives about 0.62 and mass 30 about 1.93. Mass 0 leaves the scale unchanged.
        if (mass != 0)
        {
            go.transform.localScale = Vector3.one * Mathf.Pow(0.75f * mass / Mathf.PI, 1f / 3f);
        }
    }
}
