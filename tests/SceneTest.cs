using System;
using UnityEngine;
using Xunit;

// The stand-in's scene and clock are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test builds its own scene; it is unloaded afterwards, as Unity does on quit.</summary>
public abstract class SceneTest : IDisposable
{
    public virtual void Dispose()
    {
        Scene.Unload();
        Input.heldKeys.Clear();
    }

    protected static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) Scene.RunFrame();
    }

    protected static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected ({expected.x}, {expected.y}, {expected.z}), got ({actual.x}, {actual.y}, {actual.z})");
    }
}
