/*
 * Walks a NavMeshAgent around one randomly picked set of points of interest. Start picks a set
 * from the shared POISets, a random direction, and random avoidance priority and speed; Update
 * then alternates between giving the agent the current point as destination and waiting until it
 * comes near, then steps the index forward or backward with wraparound.
 */
using UnityEngine;
using UnityEngine.AI;

[System.Serializable]
public class POISet
{
    /// <summary>
    /// Points are visited in array order or in reverse, looping at either end.
    /// </summary>
    public GameObject[] POIS;
}

public class POISets : MonoBehaviour
{
    public POISet[] POISetsList;
}

public class RandomWalker : MonoBehaviour
{
    public POISets POISets;

    private NavMeshAgent agent;

    private POISet currentPOISet;
    private int currentPOIIndex;
    private bool bAreTraversingForward;
    private bool waypointIsSet;

    // Start is called before the first frame update
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();

        // Every set in the list can be chosen, since the int overload excludes the maximum.
        int randomSetIndex = Random.Range(0, POISets.POISetsList.Length);
        currentPOISet = POISets.POISetsList[randomSetIndex];

        currentPOIIndex = 0;

        // Range(0, 2) yields 0 or 1, so each direction is equally likely.
        bAreTraversingForward = Random.Range(0, 2) == 1;

        if (agent)
        {
            // Priority falls in 1 to 99 and speed in 0.4 to 0.6, so agents differ in pace and in
            // who yields.
            agent.avoidancePriority = Random.Range(1, 100);
            agent.speed = Random.Range(0.4f, 0.6f);
        }
        else
        {
            Debug.LogError("Agent is null");
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (waypointIsSet)
        {
            float distanceToWaypoint = Vector3.Distance(currentPOISet.POIS[currentPOIIndex].transform.position, agent.transform.position);
            // Arrival is ten times the stopping distance: with a stopping distance of 0.5,
            // anything within 5 units counts as reached.
            if (distanceToWaypoint < agent.stoppingDistance * 10)
            {
                waypointIsSet = false;
                if (bAreTraversingForward)
                {
                    currentPOIIndex = modulo(currentPOIIndex + 1, currentPOISet.POIS.Length);
                }
                else
                {
                    currentPOIIndex = modulo(currentPOIIndex - 1, currentPOISet.POIS.Length);
                }
            }
        }
        else
        {
            // The destination is set once per point; the flag keeps it from being reissued every
            // frame.
            agent.SetDestination(currentPOISet.POIS[currentPOIIndex].transform.position);
            waypointIsSet = true;
        }

    }

    /// <summary>
    /// Keeps the result non-negative, since C# % takes the sign of k: modulo(-1, 4) gives -1, then
    /// 3.
    /// </summary>
    private int modulo(int k, int n)
    {
        return ((k %= n) < 0) ? k + n : k;
    }


}
