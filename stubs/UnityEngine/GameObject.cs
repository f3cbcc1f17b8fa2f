// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// GameObject: components, hierarchy activation, component queries, messages sent by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>While above zero (Instantiate building a copy) added components wait for their Awake.</summary>
        internal static int building;
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        /// <summary>Set on a root registered with Resources: a prefab asset, outside the live scene.</summary>
        internal bool isAsset;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) { this.name = name; Attach(new Transform()); }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        /// <summary>Active itself and all its parents, and in the live scene (prefab assets are not).</summary>
        public bool activeInHierarchy
        {
            get
            {
                Transform t = transform;
                for (; t.parent != null; t = t.parent) if (!t.gameObject.active) return false;
                return t.gameObject.active && !t.gameObject.isAsset && !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Lifecycle.RefreshTree(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            c.Attached();
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Cloner.Create(type));
            if (building == 0) Lifecycle.Refresh(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectChildren(this, includeInactive, result);
            return result.ToArray();
        }
        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            into.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) CollectChildren(child.gameObject, includeInactive, into);
        }

        /// <summary>The first on this object or a parent, among the active ones.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) foreach (var c in t.gameObject.components) if (c is T found) return found;
            return default(T);
        }

        /// <summary>Calls the named method (public or not, inherited too, with no argument or the one given)
        /// on every script of this object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) received |= Messages.Send(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
    }
}
