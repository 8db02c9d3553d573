using System;
using UnityEngine;

// The host: loads the scene, turns each typed line into the UI event it stands for, and unloads
// the scene at the end of input as Unity does on quit.
var scene = new ExampleScene();
string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        scene.Execute(line);
    }
    catch (Exception e)
    {
        Debug.LogException(e);
    }
}
Scene.Unload();
