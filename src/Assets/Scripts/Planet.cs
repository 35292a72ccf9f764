using UnityEngine;

public class Planet : MonoBehaviour
{
    public float distanceFromSun;
    private float angle = 0;

    // Update is called once per frame
    void Update()
    {
        // Round the sun in the x-y plane, from straight above it; a year is 4 seconds at unit distance and, as Kepler's
        // third law gives, its square grows as the cube of the distance
        float period = 4.0f * Mathf.Pow(distanceFromSun, 1.5f);
        angle += 360.0f / period * Time.deltaTime;
        transform.position = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up * distanceFromSun;
    }
}
