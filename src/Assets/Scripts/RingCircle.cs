/*
 * Orbits the object on a radius-3 circle around the origin in the XY plane at velocity degrees per
 * second, and drives the color of the light on the object named "Color" from the orbit angle.
 */
using UnityEngine;

public class RingCircle : MonoBehaviour 
{
    float angle = 0;
    public float velocity = 180;
    Color color = new Color(1, 0, 0);

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	    // Update polar parameters
        angle += velocity * Time.deltaTime;
        transform.position = new Vector3(3 * Mathf.Cos(Mathf.Deg2Rad * angle), 3 * Mathf.Sin(Mathf.Deg2Rad * angle), 0);

        // Each band changes one channel of the kept color, so over one lap red turns to magenta,
        // blue, cyan, green, yellow and back to red.
        if (angle < 30)
        {
            color.b = 1;
        }
        else if (angle < 90)
        {
            color.r = 0;
        }
        else if (angle < 150)
        {
            color.g = 1;
        }
        else if (angle < 210)
        {
            color.b = 0;
        }
        else if (angle < 270)
        {
            color.r = 1;
        }
        else if (angle < 330)
        {
            color.g = 0;
        }
        else
        {
            color.b = 1;
        }

        if (angle > 360)
        {
            angle = 0;
        }

        GameObject.Find("Color").GetComponent<Light>().color = color;
	}
}
