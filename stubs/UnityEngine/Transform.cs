// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// Transform: local position/rotation/scale under a parent, world values derived through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps local position, rotation and scale with a parent/child link and derives world values
    /// by walking up the parent chain; setting parent re-links the object while carrying its world
    /// values over.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [System.NonSerialized] Transform parentTransform;
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Setting keeps the world position, rotation and scale, as the engine does.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (value == parentTransform) return;
                for (Transform p = value; p != null; p = p.parent) if (p == this) return;
                Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
                AttachTo(value);
                position = pos; rotation = rot;
                localScale = value == null ? scale : Divide(scale, value.lossyScale);
                Lifecycle.RefreshTree(gameObject);
            }
        }

        /// <summary>Re-links without keeping world values and without activation messages.</summary>
        internal void AttachTo(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        /// <summary>
        /// Only a getter here, unlike Unity, whose Transform.eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRotation) * (local - localPosition), localScale);
        }
        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

        public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>The child of that name.</summary>
        public Transform Find(string name) { return children.Find(c => c.name == name); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }
}
