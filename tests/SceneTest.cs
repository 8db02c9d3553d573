using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The stand-in's scene and clock are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test builds its own scene; it is unloaded afterwards, as Unity does on quit.</summary>
public abstract class SceneTest : IDisposable
{
    public void Dispose()
    {
        Scene.Unload();
        Input.heldKeys.Clear();
    }

    protected static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++) Scene.RunFrame();
    }

    /// <summary>A new empty working folder, where the recorder puts Data/.</summary>
    protected static string EnterNewFolder(string name = "sim")
    {
        string folder = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory().FullName, name)).FullName;
        Directory.SetCurrentDirectory(folder);
        return folder;
    }

    /// <summary>The recorder writes each image on a thread of its own; waits until it is written.</summary>
    protected static byte[] ReadImage(string path)
    {
        for (int attempt = 0; ; attempt++)
        {
            try { return File.ReadAllBytes(path); }
            catch (IOException) when (attempt < 100) { Thread.Sleep(50); }
        }
    }

    /// <summary>What the action writes on the console.</summary>
    protected static string Console(Action action)
    {
        var log = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        try { action(); } finally { System.Console.SetOut(console); }
        return log.ToString();
    }

    protected static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected ({expected.x}, {expected.y}, {expected.z}), got ({actual.x}, {actual.y}, {actual.z})");
    }
}
