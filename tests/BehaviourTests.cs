/*
 * Builds single objects in a fresh scene, advances it with Scene.RunFrame or RunFrames, then
 * checks the facing, spin, material values and effect state the behaviours leave behind.
 * SceneTest's Dispose unloads the scene and clears held keys after each test, so nothing carries
 * over between tests.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class BehaviourTests : SceneTest
{
    [Fact]
    public void LookAtBehaviourFacesItsTargetAndKeepsItsFacingWithoutOne()
    {
        // The arrow stays at the origin, so facing the target at (3, 4, 5) means its forward
        // equals that position normalised, about (0.42, 0.57, 0.71).
        var arrow = new GameObject("Arrow").AddComponent<LookAtBehaviour>();
        arrow.Target = new GameObject("Target").transform;
        arrow.Target.position = new Vector3(3, 4, 5);
        var idle = new GameObject("Idle").AddComponent<LookAtBehaviour>();
        idle.transform.rotation = Quaternion.Euler(0, 30, 0);

        Scene.RunFrame();

        AssertNear(arrow.Target.position.normalized, arrow.transform.forward);
        AssertNear(Quaternion.Euler(0, 30, 0) * Vector3.forward, idle.transform.forward);
    }

    [Fact]
    public void LookAtCameraBehaviourTurnsAboutTheVerticalTowardTheMainCamera()
    {
        var sign = new GameObject("Sign").AddComponent<LookAtCameraBehaviour>();
        sign.transform.position = new Vector3(0, 1, 0);
        Scene.RunFrame();
        AssertNear(Vector3.forward, sign.transform.forward);

        var camera = new GameObject("Camera");
        camera.tag = "MainCamera";
        // Seen from the sign at (0, 1, 0), the camera lies along (10, 19, 0). Dropping the
        // vertical part leaves (10, 0, 0), so the sign should face Vector3.right and ignore the
        // height difference.
        camera.AddComponent<Camera>().transform.position = new Vector3(10, 20, 0);
        Scene.RunFrame();

        AssertNear(Vector3.right, sign.transform.forward);
    }

    [Fact]
    public void RotateBehaviourTurnsByItsAmountPerSecond()
    {
        var turntable = new GameObject("Turntable").AddComponent<RotateBehaviour>();
        turntable.RotationAmount = new Vector3(0, 90, 0);

        // At 90 degrees per second about y, the expected quarter turn from forward to right holds
        // only if 60 frames add up to one second of game time.
        RunFrames(60);

        AssertNear(Vector3.right, turntable.transform.forward);
    }

    [Fact]
    public void WheelSpinsWithTheUpArrowAndSlowsWithTheDownArrow()
    {
        var wheel = new GameObject("Wheel");
        var body = wheel.AddComponent<Rigidbody>();
        var controller = wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 60;
        controller.motionVectorRenderer = wheel.AddComponent<Renderer>();
        var material = controller.motionVectorRenderer.material = new Material(new Shader("Hidden/Motion Vectors"));
        int motionAmount = Shader.PropertyToID("_MotionAmount");

        Input.heldKeys.Add(KeyCode.UpArrow);
        Scene.RunFrame();
        // One frame with UpArrow held should give an angular speed of 1 about negative x, matching
        // an acceleration of 60 over a 1/60 second frame.
        AssertNear(new Vector3(-1, 0, 0), body.angularVelocity);
        // The motion amount is compared to four decimal places: 0.01 after one frame, 0.25 after
        // thirty, then 0.10 after twenty frames with DownArrow held instead.
        Assert.Equal(0.01f, material.GetFloat(motionAmount), 4);
        RunFrames(29);
        Assert.Equal(0.25f, material.GetFloat(motionAmount), 4);

        Input.heldKeys.Clear();
        Input.heldKeys.Add(KeyCode.DownArrow);
        RunFrames(20);
        Assert.Equal(0.10f, material.GetFloat(motionAmount), 4);
    }

    [Fact]
    public void WeatherTogglesAndSetsIntensityOfTheNamedEffectOnly()
    {
        var weather = new GameObject("Weather").AddComponent<WeatherController>();
        var rain = new GameObject("Rain");
        var system = rain.AddComponent<ParticleSystem>();
        var emitter = rain.AddComponent<ParticleEmitter>();
        weather.weatherParticles = new[] { rain };
        Scene.RunFrame();

        // Effect names match without regard to case. "RAIN" starts the object named Rain, "Fog"
        // matches nothing and leaves it playing, and "rain" stops it again.
        weather.ToggleWeather("RAIN");
        Assert.True(system.isPlaying);
        Assert.True(emitter.emit);
        weather.ToggleWeather("Fog");
        Assert.True(system.isPlaying);
        Assert.True(emitter.emit);
        weather.ToggleWeather("rain");
        Assert.False(system.isPlaying);
        Assert.False(emitter.emit);

        var slider = new GameObject("rain").AddComponent<Slider>();
        slider.value = 0.7f;
        weather.ChangeWeatherIntensity(slider);
        Assert.Equal(0.7f, system.emissionRate);
        Assert.Equal(0.7f, emitter.minEmission);
        Assert.Equal(0.7f, emitter.maxEmission);
    }

    [Fact]
    public void MaterialFactoryCachesOneMaterialPerShaderAndDisposesThemAll()
    {
        new Shader("Hidden/Post FX/Blur");
        new Shader("Hidden/Post FX/Fog");
        var factory = new MaterialFactory();

        var blur = factory.Get("Hidden/Post FX/Blur");
        var fog = factory.Get("Hidden/Post FX/Fog");
        Assert.Equal("PostFX - Blur", blur.name);
        Assert.Same(blur, factory.Get("Hidden/Post FX/Blur"));
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));

        // Disposing destroys every cached material, and a destroyed Unity object compares equal to
        // null, which is what these checks rely on.
        factory.Dispose();
        Assert.True(blur == null);
        Assert.True(fog == null);
    }
}
