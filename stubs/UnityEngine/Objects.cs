// Stands in for the Unity engine: objects, components, the hierarchy and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public enum HideFlags { None, DontSave }

    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class Object {
        public virtual string name { get; set; }
        public HideFlags hideFlags;
        internal bool destroyed;

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        // As in Unity, a destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>A GameObject leaves at the end of the frame; anything else is destroyed at once.</summary>
        public static void Destroy(Object obj) {
            // Unlike Unity, which delays every Destroy until after the current Update loop, only a
            // GameObject waits here. A component or other object is marked destroyed at once,
            // stays in its object's component list and gets no OnDestroy.
            if (obj is GameObject g) Scene.pending.Add(g);
            else obj.destroyed = true;
        }

        /// <summary>Copies the whole hierarchy; the copy is a root, active if the original's activeSelf is.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            var copy = Copy(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent) {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (var c in original.components.Where(c => !(c is Transform))) {
                // This makes a shallow copy of every field, private ones too. Unity copies
                // serialized fields and points references into the copied hierarchy at the copies;
                // here those references still point at the original's objects.
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is Behaviour b) b.started = false;
                copy.components.Add(clone);
            }
            foreach (var child in original.transform.children.ToList()) Copy(child.gameObject, copy.transform);
            return copy;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Scene.objects.Add(this);
        }

        /// <summary>
        /// Only the flag changes; Unity would also call OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type) {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.type.IsInstanceOfType)) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>The object and its descendants, depth first, skipping inactive children.</summary>
        public T[] GetComponentsInChildren<T>() => Tree(true).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree(bool activeOnly) {
            yield return this;
            foreach (var child in transform.children.ToList())
                if (!activeOnly || child.gameObject.activeSelf)
                    foreach (var g in child.gameObject.Tree(activeOnly)) yield return g;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    }

    public class Behaviour : Component {
        public bool enabled = true;
        internal bool started;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        Transform _parent;

        /// <summary>Setting the parent keeps the world position and rotation; children follow their parent.</summary>
        public Transform parent {
            get => _parent;
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set {
                // new Quaternion() has four zero parts and counts as no rotation.
                if (value.x == 0 && value.y == 0 && value.z == 0 && value.w == 0) value = Quaternion.identity;
                localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
            }
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
        public void Rotate(Vector3 eulerAngles) { rotation = rotation * Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z); }
    }

    /// <summary>The host's side of the engine: the objects of the loaded scene and the frame loop.</summary>
    public static class Scene {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> pending = new List<GameObject>();

        internal static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        /// <summary>Runs one frame in Unity's order.</summary>
        public static void RunFrame() {
            // Only Start, Update and OnAnimatorMove are called; unlike Unity there is no Awake,
            // OnEnable, FixedUpdate or LateUpdate.
            var behaviours = Live<MonoBehaviour>();
            foreach (var b in behaviours)
                if (b.enabled && !b.started && b.gameObject.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            foreach (var b in behaviours)
                if (b.enabled && b.started && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (var agent in Live<AI.NavMeshAgent>())
                if (agent.enabled) agent.Move();
            foreach (var b in behaviours)
                if (b.enabled && b.started && b.GetComponent<Animator>() != null) Call(b, "OnAnimatorMove");
            var destroys = pending.ToList();
            pending.Clear();
            destroys.ForEach(DestroyNow);
        }

        /// <summary>Unloads the scene as Unity does on quit: every object is destroyed and OnDestroy runs.</summary>
        public static void Unload() {
            objects.Where(o => o.transform.parent == null).ToList().ForEach(DestroyNow);
            pending.Clear();
            Shader.loaded.Clear();
            AI.NavMesh.triangulation = new AI.NavMeshTriangulation { vertices = new Vector3[0] };
        }

        static void DestroyNow(GameObject root) {
            if (root.destroyed) return;
            root.transform.parent?.children.Remove(root.transform);
            foreach (var g in root.Tree(false).ToList()) {
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) Call(b, "OnDestroy");
                objects.Remove(g);
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
        }

        // Found by name, private ones too; what a script throws is logged and the frame goes on.
        static void Call(MonoBehaviour b, string method) {
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
