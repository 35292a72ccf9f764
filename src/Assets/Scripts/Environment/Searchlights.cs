/*
 * Tilts the object at random for as long as the component runs. Each leg picks a quadrant unlike
 * the last, aims at a rotation 10 to 20 degrees off about both the forward and right axes with
 * signs set by that quadrant, and slerps there from the current rotation over the leg's period.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Searchlights : MonoBehaviour
{
    Quaternion startAngles;
    Quaternion desiredAngles;
    float startTime;
    float period;
    float minAngle = 10f;
    float maxAngle = 20f;
    int quadrant = -1;
    bool run = true;

    void Start ()
    {
        StartCoroutine(RandomWalk());
    }

    void InitRandomWalk ()
    {
        int nextQuadrant = Random.Range(0, 4);
        if(nextQuadrant == this.quadrant) nextQuadrant = (nextQuadrant + 1) % 4;
        this.quadrant = nextQuadrant;
        startAngles = transform.rotation;
        desiredAngles = Quaternion.AngleAxis((this.quadrant == 0 || this.quadrant == 1 ? -1 : 1) * Random.Range(minAngle, maxAngle), Vector3.forward) * Quaternion.AngleAxis((this.quadrant == 0 || this.quadrant == 2 ? -1 : 1) * Random.Range(minAngle, maxAngle), Vector3.right);

        startTime = Time.time;
        // The int overload of Random.Range excludes its upper bound, so each leg lasts 3 or 4
        // seconds.
        period = Random.Range(3, 5);
    }

    IEnumerator RandomWalk ()
    {
        while(this.run)
        {
            InitRandomWalk();
            while(Time.time - startTime < period)
            {
                transform.rotation = Quaternion.Slerp(startAngles, desiredAngles, Functions.EaseInOut_Gradual((Time.time - startTime) / period));
                yield return null;
            }
        }
        yield return null;
    }
}
