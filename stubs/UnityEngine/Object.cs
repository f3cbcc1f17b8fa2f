// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// Object: identity, null-on-destroy semantics, Instantiate (a copy of the serialized fields, as the engine copies
// its objects), Destroy; ScriptableObject; the attributes and small enums the scripts name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null.</summary>
    public class Object
    {
        static int lastId;
        internal static readonly List<Object> All = new List<Object>();
        [NonSerialized] int id;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";

        public Object() { Register(); }
        internal void Register() { id = ++lastId; All.Add(this); }

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return id; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, false, default(Vector3), default(Quaternion)); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, false, default(Vector3), default(Quaternion)); }

        /// <summary>Destroys at the end of the current frame.</summary>
        public static void Destroy(Object obj) { if (obj) Scheduler.DestroyLater(obj); }
        /// <summary>
        /// This does nothing, so the object gets no different treatment from any other. In Unity it
        /// keeps the object from being destroyed when another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Live, active scene objects of the type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            All.RemoveAll(o => o.destroyed);
            return All.Where(o => !o.destroyed && type.IsInstanceOfType(o) && IsLiveSceneObject(o)).ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        static bool IsLiveSceneObject(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            return go != null && go.activeInHierarchy && (!(o is Behaviour b) || b.enabled);
        }
    }

    /// <summary>A data asset; Instantiate copies its serialized fields.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Cloner.Create(type);
            Messages.Send(so, "Awake"); Messages.Send(so, "OnEnable");
            return so;
        }
    }

    /// <summary>Copies objects the way the engine does: every serialized field, references into the copied tree
    /// pointing at the copies, lists, arrays and [Serializable] classes copied deeply, other values left as the
    /// new object's constructor made them.</summary>
    internal static class Cloner
    {
        static readonly object NotCopied = new object();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static object Create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            object o = FormatterServices.GetUninitializedObject(t);
            (o as Object)?.Register();
            return o;
        }

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Create(original.GetType());
                CopyFields(original, copy, null, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject) { Messages.Send(copy, "Awake"); Messages.Send(copy, "OnEnable"); }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            GameObject.building++;
            try
            {
                root = CopyTree(source, null, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
                root.name = source.name + "(Clone)";
                if (place) { root.transform.localPosition = position; root.transform.localRotation = rotation; }
                else { root.transform.localPosition = source.transform.position; root.transform.localRotation = source.transform.rotation; }
            }
            finally { GameObject.building--; }
            Lifecycle.RefreshTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform t = go.transform, s = source.transform;
            t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
            t.AttachTo(parent);
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = go.Attach((Component)Create(c.GetType()));
            foreach (var child in s.children.ToArray()) CopyTree(child.gameObject, t, map);
            return go;
        }

        /// <summary>Primitives, enums and structs of such: copied as they are.</summary>
        static bool Plain(Type t)
        {
            bool result;
            if (plainCache.TryGetValue(t, out result)) return result;
            result = t.IsPrimitive || t.IsEnum || (t.IsValueType && t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => Plain(f.FieldType)));
            return plainCache[t] = result;
        }
        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    bool engine = t.Namespace == "UnityEngine";
                    if (engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(source.GetType()))
            {
                object v = CopyValue(f.GetValue(source), map, depth);
                if (v != NotCopied) f.SetValue(target, v);
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if ((object)o != null) { Object m; return map != null && map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (v is string || Plain(t)) return v;
            if (v is Delegate) return NotCopied;
            if (depth > 8) return NotCopied;
            var array = v as Array;
            if (array != null)
            {
                if (Plain(t.GetElementType())) return array.Clone();
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) { var e = CopyValue(array.GetValue(i), map, depth + 1); copy.SetValue(e == NotCopied ? null : e, i); }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var e = CopyValue(item, map, depth + 1); copy.Add(e == NotCopied ? null : e); }
                return copy;
            }
            // A Dictionary field is copied into a new dictionary with the same keys and values, so
            // the clone keeps the source's entries. Unity does not serialize dictionaries, so
            // there the clone keeps whatever its own field initializer or constructor made.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return Activator.CreateInstance(t, v);
            bool ours = t.Namespace == "UnityEngine" || (t.IsSerializable && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System"));
            if (!ours) return t.IsValueType ? v : NotCopied;
            object n = Create(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }

    /// <summary>Takes objects out of the world: OnDisable and OnDestroy to scripts that were awake.</summary>
    internal static class Destroyer
    {
        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var all = new List<Component>();
                Collect(go, all);
                foreach (var c in all) Lifecycle.Disable(c);
                foreach (var c in all) if (c is MonoBehaviour m && m.awoken && !m.destroyed) Messages.Send(m, "OnDestroy");
                go.transform.AttachTo(null);
                MarkTree(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of " + comp.name); return; }
                Lifecycle.Disable(comp);
                if (comp is MonoBehaviour mb && mb.awoken) Messages.Send(mb, "OnDestroy");
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                comp.Detached();
                return;
            }
            if (obj is ScriptableObject) { Messages.Send(obj, "OnDisable"); Messages.Send(obj, "OnDestroy"); }
            obj.destroyed = true;
        }

        static void Collect(GameObject go, List<Component> into)
        {
            into.AddRange(go.components);
            foreach (var child in go.transform.children) Collect(child.gameObject, into);
        }

        static void MarkTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) MarkTree(child.gameObject);
            foreach (var c in go.components) { c.destroyed = true; c.Detached(); }
            go.destroyed = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
