// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// Component, Behaviour, MonoBehaviour (invokes, coroutines), yield instructions, and message lookup by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, onEnabled, started;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.transform; } }
        public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        /// <summary>Hooks for the engine's own lists (colliders, bodies, cameras...).</summary>
        internal virtual void Attached() { }
        internal virtual void Detached() { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }

        public Rigidbody rigidbody { get { return go.rigidbody; } }
        public Collider collider { get { return go.collider; } }
        public AudioSource audio { get { return go.audio; } }
        public Light light { get { return go.light; } }
        public ParticleSystem particleSystem { get { return go.particleSystem; } }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled { get { return isEnabled; } set { if (isEnabled == value) return; isEnabled = value; Lifecycle.Refresh(this); } }
    }

    /// <summary>Base of every script: invokes and coroutines run by the frame loop.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal override void Attached() { Lifecycle.Scripts.Add(this); }

        public void Invoke(string methodName, float time) { Scheduler.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Scheduler.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return Scheduler.IsInvoking(this, methodName); }

        /// <summary>
        /// Only the by-name form exists here, and it passes at most one argument; Unity also has
        /// StartCoroutine taking an IEnumerator.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return routine == null ? null : Scheduler.Start(this, routine, methodName);
        }
        public void StopCoroutine(string methodName) { Scheduler.Stop(this, c => c.methodName == methodName); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object waitingFor;
        internal double resumeAt;
        internal bool done;
    }

    /// <summary>Finds a script's message method by name: the most derived declaration, public or not, taking the value given
    /// (or no argument).</summary>
    internal static class Messages
    {
        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        static MethodInfo[] Candidates(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!cache.TryGetValue(type, out byName)) cache[type] = byName = new Dictionary<string, MethodInfo[]>();
            MethodInfo[] result;
            if (byName.TryGetValue(name, out result)) return result;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1));
            return byName[name] = list.ToArray();
        }

        internal static MethodInfo Find(Type type, string name, object value)
        {
            var all = Candidates(type, name);
            if (value != null)
                foreach (var m in all) { var p = m.GetParameters(); if (p.Length == 1 && p[0].ParameterType.IsInstanceOfType(value)) return m; }
            foreach (var m in all) if (m.GetParameters().Length == 0) return m;
            return null;
        }

        /// <summary>Calls the message if the target has it; exceptions are logged, as the engine does.</summary>
        internal static bool Send(object target, string name, object value = null)
        {
            MethodInfo m = Find(target.GetType(), name, value);
            if (m == null) return false;
            var p = m.GetParameters();
            object[] args = p.Length == 0 ? null : new[] { value };
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }
    }
}
