// Stands in for the Unity engine: time, input, logging, physics, sound, animation and particles.
// No colliders, no sound device, no animation clips.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public static class Time {
        public static float timeScale = 1;
        /// <summary>One sixtieth of a second, scaled.</summary>
        public static float deltaTime => timeScale / 60f;
    }

    public enum KeyCode { UpArrow, DownArrow }

    public static class Input {
        /// <summary>The keys that the host holds down.</summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public static class Debug {
        public static void LogError(object message) { Console.WriteLine(message); }
        public static void LogException(Exception exception) { Console.WriteLine(exception.GetType().Name + ": " + exception.Message); }
        /// <summary>A built player ignores it.</summary>
        public static void Break() { }
    }

    public static class Application {
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static bool isEditor => false;
    }

    public enum ForceMode { Acceleration }

    public class Rigidbody : Component {
        public float maxAngularVelocity = 7;
        public Vector3 angularVelocity;

        /// <summary>Torque about the object's own axes, in radians per second squared.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) {
            angularVelocity = angularVelocity + transform.rotation * torque * Time.deltaTime;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }
    }

    public static class Physics {
        /// <summary>There are no colliders, so nothing is ever hit.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => false;
    }

    public static class LayerMask {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (int layer in Array.ConvertAll(layerNames, name => Array.IndexOf(layers, name))) if (layer >= 0) mask |= 1 << layer;
            return mask;
        }
    }

    public class AudioSource : Behaviour {
        public void Play() { Console.WriteLine("AudioSource on " + name + " plays"); }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0;
        /// <summary>Without animation clips the root stays where the object stands.</summary>
        public Vector3 rootPosition => transform.position;
    }

    public class ParticleEmitter : Component {
        public bool emit;
        public float minEmission, maxEmission;
    }

    public class ParticleSystem : Component {
        public bool isPlaying { get; private set; }
        public float emissionRate;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
