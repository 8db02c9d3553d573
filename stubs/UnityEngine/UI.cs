// Stands in for the Unity engine's UI and events: the host fires them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var listener in listeners.ToArray()) listener(); }
    }
}

namespace UnityEngine.UI {
    public class Button : Behaviour { public UnityEvent onClick = new UnityEvent(); }
    public class Text : Behaviour { public string text; }
    public class Slider : Behaviour { public float value; }
}
