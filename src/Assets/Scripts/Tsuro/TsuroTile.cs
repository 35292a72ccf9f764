/*
 * Turns a tile about the vertical axis by 60 degrees per click, easing toward the target in a
 * per-frame coroutine started in Start until Stop is called.
 */
using UnityEngine;
using System.Collections;

public class TsuroTile : MonoBehaviour 
{
    float desiredAngle;
    float clickTime;
    Quaternion clickRotation;

	// Use this for initialization
	void Start () 
    {
        desiredAngle = transform.rotation.eulerAngles.y;
        clickRotation = transform.rotation;
        StartCoroutine("Rotate");
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnMouseDown()
    {
        clickTime = Time.time;
        // Starting from the current rotation lets a click in mid-turn continue smoothly.
        clickRotation = transform.rotation;
        desiredAngle += 60;
        
        Tsuro.Log(gameObject);
    }

    public void Stop()
    {
        StopCoroutine("Rotate");
    }

    IEnumerator Rotate()
    {
        while (true)
        {
            Quaternion desiredRotation = Quaternion.AngleAxis(desiredAngle, Vector3.up);
            float time = Time.time - clickTime;
            // Slerp clamps t to 1, so each turn finishes 0.1 seconds after its click.
            transform.rotation = Quaternion.Slerp(clickRotation, desiredRotation, time * 10);
            yield return null;
        }
    }
}
