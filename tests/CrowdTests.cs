/*
 * Drives an ExampleScene through its spawn command and checks where the spawned people stand, what
 * they share, how a new spawn replaces the crowd, and how people walk between points of interest.
 * xUnit builds a new test class, and with it a new scene, for every test.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class CrowdTests : SceneTest
{
    readonly ExampleScene scene = new ExampleScene();

    [Fact]
    public void SpawnPlacesANewCrowdOnNavmeshVerticesAndKeepsItOnBadText()
    {
        scene.Execute("spawn 4");
        Scene.RunFrame();
        var crowd = scene.Spawner.spawnedHumans.ToArray();
        Assert.Equal(4, crowd.Length);
        Assert.All(crowd, h => Assert.Contains(h.transform.position, NavMesh.CalculateTriangulation().vertices));
        Assert.All(crowd, h => Assert.Same(scene.POIs, h.GetComponent<RandomWalker>().POISets));
        Assert.All(crowd, h => Assert.Same(scene.Spawner.animatorControllerToUse, h.GetComponent<Animator>().runtimeAnimatorController));
        int[] ids = crowd.Select(h => h.GetComponent<Human>().id).ToArray();
        Assert.Equal(4, ids.Distinct().Count());

        // Text that is not a number throws FormatException and leaves the current crowd alive and
        // listed. Assert.True(h) uses Unity's bool conversion, which is false for destroyed
        // objects.
        Assert.Throws<FormatException>(() => scene.Execute("spawn abc"));
        Scene.RunFrame();
        Assert.Equal(crowd, scene.Spawner.spawnedHumans);
        Assert.All(crowd, h => Assert.True(h));

        // A valid spawn destroys the previous crowd, which shows as == null after a frame, and the
        // new ids rise past every earlier one.
        scene.Execute("spawn 2");
        Scene.RunFrame();
        Assert.All(crowd, h => Assert.True(h == null));
        Assert.Equal(2, scene.Spawner.spawnedHumans.Count);
        Assert.All(scene.Spawner.spawnedHumans, h => Assert.True(h.GetComponent<Human>().id > ids.Max()));

        // Every vertex can be drawn, the last one too.
        var two = new[] { new Vector3(-5, 0, 0), new Vector3(5, 0, 0) };
        NavMesh.triangulation = new NavMeshTriangulation { vertices = two };
        // With only two vertices, 30 draws would miss one of them with odds of 2 in 2^30, so both
        // positions are expected to appear.
        scene.Execute("spawn 30");
        Assert.Equal(two, scene.Spawner.spawnedHumans.Select(h => h.transform.position).Distinct().OrderBy(p => p.x));

        // Without a navmesh: an error is logged and people stand at the origin.
        NavMesh.triangulation = new NavMeshTriangulation { vertices = new Vector3[0] };
        Assert.Contains("Something went wrong with random spawning", Console(() => scene.Execute("spawn 1")));
        Assert.Equal(Vector3.zero, scene.Spawner.spawnedHumans[0].transform.position);
    }

    [Fact]
    public void PeopleWalkTowardTheirPointOfInterestAndMoveOnWithinReach()
    {
        scene.Execute("spawn 4");
        var crowd = scene.Spawner.spawnedHumans.ToArray();
        // People start at (-10, 0, -10) through (-7, 0, -10), far from the first point. After 60
        // frames each must be more than 0.2 closer and show a positive velocity on its animator.
        for (int i = 0; i < crowd.Length; i++) crowd[i].transform.position = new Vector3(-10 + i, 0, -10);
        Scene.RunFrame();
        var agents = crowd.Select(h => h.GetComponent<NavMeshAgent>()).ToArray();
        // Both POI sets start at the corner (8, 0, 8).
        Assert.All(agents, a => AssertNear(new Vector3(8, 0, 8), a.steeringTarget));
        float[] before = crowd.Select(h => Vector3.Distance(h.transform.position, new Vector3(8, 0, 8))).ToArray();

        RunFrames(60);

        for (int i = 0; i < crowd.Length; i++)
        {
            Assert.True(Vector3.Distance(crowd[i].transform.position, new Vector3(8, 0, 8)) < before[i] - 0.2f);
            Assert.True(crowd[i].GetComponent<Animator>().GetFloat("velocity") > 0);
        }

        // At about 1.4 units from (8, 0, 8), this person should count as arrived and, within two
        // frames, steer to one of the other three corners.
        crowd[0].transform.position = new Vector3(7, 0, 7);
        RunFrames(2);
        Assert.Contains(agents[0].steeringTarget, new[] { new Vector3(8, 0, -8), new Vector3(-8, 0, -8), new Vector3(-8, 0, 8) });
    }
}
