using UnityEngine;

public class Human : MonoBehaviour
{
    [HideInInspector]
    public int id;

    /// <summary>
    /// Shared by all instances, so ids start at 1 and keep increasing across respawns.
    /// </summary>
    static int counter = 1;

    // Start is called before the first frame update
    void Start()
    {
        id = counter++;
    }

}
