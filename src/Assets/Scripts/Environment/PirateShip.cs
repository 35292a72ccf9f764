using UnityEngine;

// The pirate ship of Chapter 5: it sails round a circle on the water, its searchlights sweeping, until it is sent
// after the sub, which it then chases.
public class PirateShip : MonoBehaviour
{
    const float searchRadius = 20f;
    const float searchPeriod = 60f;
    const float chaseSpeed = 25f;
    const float chaseTurnRate = 3f;
    const float chaseDistance = 10f;

    bool searching = false;
    Vector3 searchCenter;
    Quaternion searchStartRotation;
    float searchStartTime;
    GameObject chasedSub;

    public void StartSearchPattern()
    {
        searching = true;
        chasedSub = null;
        // the circle's centre lies to the ship's right, so that it sets off forwards, turning right
        searchCenter = transform.position + transform.right * searchRadius;
        searchStartRotation = transform.rotation;
        searchStartTime = Time.time;
    }

    public void StopSearchPattern()
    {
        searching = false;
    }

    public void StartSubChase(GameObject sub)
    {
        chasedSub = sub;
    }

    void Update()
    {
        // A chase takes priority over the search pattern while chasedSub is set.
        if(chasedSub != null)
        {
            // turn towards the sub and sail after it, on the water, no closer than the chase distance
            Vector3 towardsSub = chasedSub.transform.position - transform.position;
            // Flattening keeps the ship level. The magnitude check also means LookRotation never
            // gets a zero vector.
            towardsSub.y = 0;
            if(towardsSub.magnitude > chaseDistance)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(towardsSub), Time.deltaTime * chaseTurnRate);
                // Min stops the ship exactly at chaseDistance instead of overshooting past the
                // sub.
                transform.position += transform.forward * Mathf.Min(Time.deltaTime * chaseSpeed, towardsSub.magnitude - chaseDistance);
            }
        }
        else if(searching)
        {
            Quaternion turn = Quaternion.AngleAxis((Time.time - searchStartTime) / searchPeriod * 360f, Vector3.up);
            // At time 0, searchStartRotation * left * radius is minus the start right vector times
            // the radius, which puts the ship back at its start position. It completes one lap
            // every 60 s, turning 6° per second.
            transform.position = searchCenter + turn * (searchStartRotation * Vector3.left * searchRadius);
            transform.rotation = turn * searchStartRotation;
        }
    }
}
