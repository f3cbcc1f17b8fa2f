// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// The engine's own frame loop (Awake/OnEnable/Start, FixedUpdate + physics, Update, invokes, coroutines, LateUpdate,
// end-of-frame destruction), Time, and the Resources registry of loaded assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Host-facing: drives the engine. Step runs one frame (of DefaultStep seconds, as the host runs it).</summary>
    public static class EngineLoop
    {
        public static float DefaultStep = 1f / 60f;

        public static void Step(float deltaTime)
        {
            double frameTime = Time.exactTime + deltaTime;
            Graphics.Drawn.Clear();
            Lifecycle.StartPending();
            // Catch-up has no limit here: a 1-second frame runs fifty fixed steps of 0.02. Unity
            // caps each frame at Time.maximumDeltaTime.
            while (Time.exactFixedTime + Time.fixedDeltaTime <= frameTime + 1e-6)
            {
                Time.exactFixedTime += Time.fixedDeltaTime;
                Time.exactTime = Time.exactFixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Lifecycle.Call("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Scheduler.RunCoroutines(true);
                Lifecycle.StartPending();
            }
            Time.exactTime = frameTime;
            Time.deltaTime = deltaTime;
            Lifecycle.Call("Update");
            Scheduler.RunInvokes();
            Scheduler.RunCoroutines(false);
            Lifecycle.Call("LateUpdate");
            Renderer.Cull();
            ParticleSystem.SimulateAll(Time.deltaTime);
            Scheduler.FlushDestroys();
            Input.EndFrame();
        }

        /// <summary>A fresh start for another scene in the same process: scene objects and objects made at run
        /// time are destroyed (registered assets stay loaded), pending invokes, coroutines and destructions are
        /// dropped, and Time, Input and the quit request start over.</summary>
        public static void Reset()
        {
            foreach (var o in Object.All.ToArray())
                if (!o.destroyed && !Resources.IsAsset(o) && (o is ScriptableObject || (o is GameObject && ((GameObject)o).transform.parent == null)))
                    Destroyer.Destroy(o);
            Object.All.RemoveAll(o => o.destroyed);
            Scheduler.Clear();
            Time.exactTime = Time.exactFixedTime = 0;
            Input.Reset();
            Application.QuitRequested = false;
        }
    }

    public static class Time
    {
        internal static double exactTime, exactFixedTime;
        public static float time { get { return (float)exactTime; } }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
    }

    /// <summary>Awake/OnEnable/OnDisable as objects enter and leave the live scene, Start before the first update.</summary>
    internal static class Lifecycle
    {
        internal static readonly List<MonoBehaviour> Scripts = new List<MonoBehaviour>();

        internal static void Refresh(Component c)
        {
            var m = c as MonoBehaviour;
            if (m == null || m.destroyed) return;
            bool live = m.go.activeInHierarchy;
            if (live && !m.awoken)
            {
                m.awoken = true;
                Messages.Send(m, "Awake");
                if (m.destroyed) return;
                live = m.go.activeInHierarchy;
            }
            bool want = live && m.enabled;
            if (want != m.onEnabled && m.awoken)
            {
                m.onEnabled = want;
                Messages.Send(m, want ? "OnEnable" : "OnDisable");
            }
            if (!live) Scheduler.Stop(m, r => true);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) if (!child.destroyed) RefreshTree(child.gameObject);
        }

        internal static void Disable(Component c)
        {
            var m = c as MonoBehaviour;
            if (m != null && m.onEnabled) { m.onEnabled = false; Messages.Send(m, "OnDisable"); }
            if (m != null) Scheduler.Stop(m, r => true);
        }

        internal static void StartPending()
        {
            foreach (var m in Scripts.ToArray())
                if (m.onEnabled && !m.started && !m.destroyed) { m.started = true; Messages.Send(m, "Start"); }
        }

        internal static void Call(string message)
        {
            Scripts.RemoveAll(m => m.destroyed);
            foreach (var m in Scripts.ToArray())
                if (m.onEnabled && m.started && !m.destroyed) Messages.Send(m, message);
        }

        internal static void Broadcast(string message)
        {
            foreach (var m in Scripts.ToArray()) if (m.onEnabled && !m.destroyed) Messages.Send(m, message);
        }
    }

    /// <summary>Invokes, coroutines and delayed destruction.</summary>
    internal static class Scheduler
    {
        class Invocation { public MonoBehaviour target; public string method; public double due; public float rate; }
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroys = new List<Object>();

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
        {
            invokes.Add(new Invocation { target = target, method = method, due = Time.exactTime + delay, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && i.method == method);
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(i => i.target == (object)target && i.method == method);
        }
        internal static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.target.destroyed) { invokes.Remove(i); continue; }
                if (i.due > Time.exactTime + 1e-6) continue;
                if (i.rate < 0f) invokes.Remove(i);
                else i.due += Math.Max(i.rate, 0.0001f);
                if (!Messages.Send(i.target, i.method)) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner && which(c)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { c.done = true; Debug.LogException(e); return; }
            c.waitingFor = c.routine.Current;
            var wait = c.waitingFor as WaitForSeconds;
            if (wait != null) c.resumeAt = Time.exactTime + wait.seconds;
        }

        /// <summary>Resumes coroutines waiting for this phase: the fixed step's (WaitForFixedUpdate) or the
        /// per-frame one after Update.</summary>
        internal static void RunCoroutines(bool fixedStep)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed) continue;
                object w = c.waitingFor;
                if (w is WaitForFixedUpdate != fixedStep) continue;
                if (w is WaitForSeconds && c.resumeAt > Time.exactTime + 1e-6) continue;
                var inner = w as Coroutine;
                if (inner != null && !inner.done) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        internal static void Clear() { invokes.Clear(); coroutines.Clear(); destroys.Clear(); }

        internal static void DestroyLater(Object obj) { destroys.Add(obj); }

        internal static void FlushDestroys()
        {
            if (destroys.Count == 0) return;
            var due = destroys.ToArray();
            destroys.Clear();
            foreach (var d in due) Destroyer.Destroy(d);
            Object.All.RemoveAll(o => o.destroyed);
            invokes.RemoveAll(i => i.target.destroyed);
        }
    }

    /// <summary>The loaded assets. Host-facing Register adds one; a registered GameObject becomes a prefab asset.</summary>
    public static class Resources
    {
        static readonly List<Object> assets = new List<Object>();

        public static void Register(Object asset)
        {
            if (assets.Contains(asset)) return;
            assets.Add(asset);
            var go = asset as GameObject;
            if (go != null)
            {
                go.transform.AttachTo(null);
                go.isAsset = true;
                Lifecycle.RefreshTree(go);
            }
        }

        internal static bool IsAsset(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            return assets.Contains(o) || (go != null && go.transform.root.gameObject.isAsset);
        }

        /// <summary>The registered assets in the folder: they all sit at the top ("").</summary>
        public static Object[] LoadAll(string path) { return assets.Where(a => a && path == "").ToArray(); }
        /// <summary>The registered asset named as the path's last part.</summary>
        public static T Load<T>(string path) where T : Object { return assets.FirstOrDefault(a => a && a.name == path.Substring(path.LastIndexOf('/') + 1)) as T; }

        /// <summary>Every loaded object of the type: assets (with the parts of prefabs) and scene objects, active or not.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object.All.RemoveAll(o => o.destroyed);
            return Object.All.OfType<T>().ToArray();
        }
    }
}
