/*
 * Builds the scene the scripts run in, in code, and turns typed commands into the calls its UI
 * controls would make. The constructor sets the static navmesh and lays out two point-of-interest
 * sets and an inactive human template for the spawner. It adds two cameras tagged MainCamera under
 * an object holding the camera manager and recorder, a canvas with a record button and two weather
 * sliders, and a few standalone behaviours. It then runs one frame. Execute reads one command word
 * and its argument, and each case works through the fields the constructor set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// The scene that the scripts expect, built in code (boxes stand for meshes), and the UI events
/// that its controls would send.
/// </summary>
public class ExampleScene
{
    /// <summary>
    /// Set once by the constructor; Execute reads them to reach the objects each command drives.
    /// </summary>
    public readonly POISets POIs;
    public readonly RandomSpawner Spawner;
    public readonly CameraManager CameraManager;
    public readonly ScreenRecorder Recorder;
    public readonly Button RecordButton;
    public readonly Text RecordLabel;
    public readonly WeatherController Weather;
    public readonly Slider[] Sliders;

    public ExampleScene()
    {
        // A flat floor 20 m across, as navmesh vertices 5 m apart.
        var vertices = new List<Vector3>();
        // x and z each take -10, -5, 0, 5 and 10, giving 25 vertices; only vertices are set, no
        // triangles.
        for (int x = -10; x <= 10; x += 5)
            for (int z = -10; z <= 10; z += 5)
                vertices.Add(new Vector3(x, 0, z));
        NavMesh.triangulation = new NavMeshTriangulation { vertices = vertices.ToArray() };

        POIs = new GameObject("POIs").AddComponent<POISets>();
        var corners = new[] { Child("POI", POIs.gameObject, 8, 0, 8), Child("POI", POIs.gameObject, 8, 0, -8),
            Child("POI", POIs.gameObject, -8, 0, -8), Child("POI", POIs.gameObject, -8, 0, 8) };
        // The second set reuses corners[0] and corners[2], the opposite corners (8,0,8) and
        // (-8,0,-8), so both sets share those objects.
        POIs.POISetsList = new[] { new POISet { POIS = corners }, new POISet { POIS = new[] { corners[0], corners[2] } } };

        var prefabs = new GameObject("Prefabs");
        // An inactive parent keeps the template out of the frame loop, since Scene.RunFrame only
        // runs behaviours whose hierarchy is active. The human itself stays activeSelf, so copies
        // made by Instantiate are active roots.
        prefabs.SetActive(false);
        var human = Child("Human", prefabs, 0, 0, 0);
        human.AddComponent<Animator>();
        human.AddComponent<NavMeshAgent>().stoppingDistance = 0.5f;
        human.AddComponent<RandomWalker>();
        human.AddComponent<LocomotionAgent>();
        human.AddComponent<Human>();
        // A 1.8 m box centred 0.9 m up, so its base rests on the floor at y = 0.
        Child("Body", human, 0, 0.9f, 0).AddComponent<Renderer>().size = new Vector3(0.5f, 1.8f, 0.5f);

        Spawner = new GameObject("Spawner").AddComponent<RandomSpawner>();
        Spawner.humanPrefabs = new[] { human };
        Spawner.animatorControllerToUse = new RuntimeAnimatorController { name = "Locomotion" };
        Spawner.POISetsToUse = POIs;

        var cameras = new GameObject("Cameras");
        CameraManager = cameras.AddComponent<CameraManager>();
        Recorder = cameras.AddComponent<ScreenRecorder>();
        var endSound = cameras.AddComponent<AudioSource>();
        // Two cameras 8 m up, one 14 m toward -z and one 14 m toward +x, each turned to face the
        // origin.
        foreach (var position in new[] { new Vector3(0, 8, -14), new Vector3(14, 8, 0) })
        {
            var camera = Child("Camera", cameras, position.x, position.y, position.z);
            camera.tag = "MainCamera";
            camera.transform.LookAt(Vector3.zero);
            camera.AddComponent<Camera>();
        }

        var canvas = new GameObject("Canvas");
        var buttonObject = Child("Record Button", canvas, 0, 0, 0);
        RecordButton = buttonObject.AddComponent<Button>();
        // global:: is needed because this class's RecordButton field hides the type of the same
        // name.
        var recordButton = buttonObject.AddComponent<global::RecordButton>();
        recordButton._cameraManager = CameraManager;
        recordButton._screenRecorder = Recorder;
        RecordLabel = Child("Text", buttonObject, 0, 0, 0).AddComponent<Text>();
        RecordLabel.text = "Record";
        RecordButton.onClick.AddListener(CameraManager.ToggleRecording);

        Recorder.cameraManager = CameraManager;
        Recorder.randomSpawner = Spawner;
        Recorder.hideGameObject = canvas;
        Recorder.endNotificationSource = endSound;

        var weather = new GameObject("Weather");
        Weather = weather.AddComponent<WeatherController>();
        var rain = Child("Rain", weather, 0, 10, 0);
        rain.AddComponent<ParticleSystem>();
        var snow = Child("Snow", weather, 0, 10, 0);
        snow.AddComponent<ParticleEmitter>();
        Weather.weatherParticles = new[] { rain, snow };
        // The names Rain and Snow are what the intensity command matches, ignoring case.
        Sliders = new[] { Child("Rain", canvas, 0, 0, 0).AddComponent<Slider>(), Child("Snow", canvas, 0, 0, 0).AddComponent<Slider>() };

        new GameObject("Sign").AddComponent<LookAtCameraBehaviour>();
        new GameObject("Arrow").AddComponent<LookAtBehaviour>().Target = corners[0].transform;
        new GameObject("Turntable").AddComponent<RotateBehaviour>().RotationAmount = new Vector3(0, 45, 0);

        var wheel = new GameObject("Wheel");
        wheel.AddComponent<Rigidbody>();
        var wheelController = wheel.AddComponent<ExampleWheelController>();
        wheelController.acceleration = 10;
        wheelController.motionVectorRenderer = wheel.AddComponent<Renderer>();
        wheelController.motionVectorRenderer.material = new Material(new Shader("Hidden/Post FX/Motion Vectors"));

        // The scene shows its first frame before anyone can use its controls.
        Scene.RunFrame();
    }

    /// <summary>
    /// The parent is set before the position, and the parent setter keeps the world position, so x,
    /// y and z end up as world coordinates wherever the parent stands.
    /// </summary>
    static GameObject Child(string name, GameObject parent, float x, float y, float z)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.position = new Vector3(x, y, z);
        return child;
    }

    /// <summary>One typed command: the UI event it stands for, or frames of the scene.</summary>
    public void Execute(string line)
    {
        // Splits into at most two parts: "intensity rain 0.5" gives "intensity" and "rain 0.5". A
        // blank line gives no words and falls to the empty case.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string text = words.Length > 1 ? words[1] : "";
        switch (words.Length == 0 ? "" : words[0])
        {
            case "": break;
            case "frames":
                // int.Parse throws on a missing or non-numeric count; a count of zero or below
                // runs no frame.
                for (int i = int.Parse(text); i > 0; i--) Scene.RunFrame();
                break;
            case "spawn": Spawner.SetAmountToSpawn(text); break;
            case "fps": Recorder.SetFramesPerSecond(text); break;
            case "seconds": Recorder.SetSecondsToRecord(text); break;
            case "repetitions": Recorder.SetRepetitions(text); break;
            case "width": Recorder.SetRenderTextureWidth(text); break;
            case "height": Recorder.SetRenderTextureHeight(text); break;
            case "format": Recorder.format = Enum.Parse<ScreenRecorder.Format>(text); break;
            case "record":
                // Fires the listeners as a click would, then prints the label so the host sees
                // whatever text they left.
                RecordButton.onClick.Invoke();
                Console.WriteLine(RecordLabel.text);
                break;
            case "camera": CameraManager.SetActiveCamera(int.Parse(text)); break;
            case "weather": Weather.ToggleWeather(text); break;
            case "intensity":
                string[] nameAndValue = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // First throws when no slider matches, and a missing value throws on
                // nameAndValue[1]; the host logs either and reads on.
                var slider = Sliders.First(s => s.name.Equals(nameAndValue[0], StringComparison.OrdinalIgnoreCase));
                // Invariant culture, so 0.5 parses with a dot in any locale.
                slider.value = float.Parse(nameAndValue[1], CultureInfo.InvariantCulture);
                Weather.ChangeWeatherIntensity(slider);
                break;
            case "hold": Input.heldKeys.Add(Enum.Parse<KeyCode>(text)); break;
            // Ignores its argument and lets go of every held key.
            case "release": Input.heldKeys.Clear(); break;
            default: throw new ArgumentException("Unknown command: " + words[0]);
        }
    }
}
