/*
 * Replaces the crowd each time a count is set: previous humans are destroyed, then the requested
 * number of prefabs is instantiated at random navmesh vertices, each given the shared animator
 * controller and POI sets. spawnedHumans is public so ScreenRecorder can read the current crowd
 * when writing annotations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class RandomSpawner : MonoBehaviour
{
    public GameObject[] humanPrefabs;
    public RuntimeAnimatorController animatorControllerToUse;
    public POISets POISetsToUse;
    /// <summary>
    /// Set only through SetAmountToSpawn, so it is 0 until then.
    /// </summary>
    private int amountToSpawn;

    [HideInInspector]
    public List<GameObject> spawnedHumans = new List<GameObject>();

    private void SpawnHumans()
    {
        foreach (GameObject human in spawnedHumans)
        {
            // Destroy takes effect at the end of the frame, while the list is emptied at once.
            Destroy(human);
        }
        spawnedHumans.Clear();

        NavMeshTriangulation navTriangulation = NavMesh.CalculateTriangulation();
        if (humanPrefabs != null && humanPrefabs.Length > 0)
        {
            for (int i = 0; i < amountToSpawn; ++i)
            {
                Vector3 pos = GetRandomPosition(navTriangulation);
                // Prefabs are used in turn: with 3 prefabs and 7 humans, indices go 0, 1, 2, 0, 1,
                // 2, 0.
                GameObject spawnedHuman = Instantiate(humanPrefabs[i % humanPrefabs.Length], pos, new Quaternion());
                spawnedHuman.GetComponent<Animator>().runtimeAnimatorController = animatorControllerToUse;
                // Each prefab needs an Animator and a RandomWalker, or these assignments fail on a
                // null component.
                spawnedHuman.GetComponent<RandomWalker>().POISets = POISetsToUse;
                spawnedHumans.Add(spawnedHuman);
            }
        }

    }

    public void SetAmountToSpawn(string newAmountToSpawn)
    {
        // A non-numeric string makes int.Parse throw before SpawnHumans runs, so the current crowd
        // stays.
        amountToSpawn = int.Parse(newAmountToSpawn);
        SpawnHumans();
    }

    private Vector3 GetRandomPosition(NavMeshTriangulation navTriangulation)
    {
        int vertexCount = navTriangulation.vertices.Length;
        if(vertexCount > 0)
        {
            // The int overload of Random.Range excludes the maximum, so any vertex can be chosen;
            // humans start on triangle corners, never inside a triangle.
            int randomVertexIndex = Random.Range(0, vertexCount);
            return navTriangulation.vertices[randomVertexIndex];
        }
        // With an empty navmesh the human is placed at the world origin.
        Debug.LogError("Something went wrong with random spawning");
        return new Vector3();
    }

}
