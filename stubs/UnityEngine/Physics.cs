// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// Physics: rigidbodies integrated each fixed step, sphere and box colliders for overlap and ray queries, and the
// trigger/collision messages sent when colliders begin to overlap. Bodies pass through each other: there is no response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }

        public Vector3 velocity, angularVelocity;
        public float drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool isKinematic, useGravity = true;
        public RigidbodyInterpolation interpolation;

        public Quaternion rotation { get { return transform.rotation; } }
        public void MoveRotation(Quaternion r) { transform.rotation = r; }

        internal void Integrate(float dt)
        {
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Mathf.Max(0f, 1f - drag * dt);
            angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            Transform t = transform;
            t.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) t.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * t.rotation;
        }
    }

    public abstract class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }

        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get { for (Transform t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; } return null; }
        }
        internal bool Live { get { return !destroyed && gameObject.activeInHierarchy; } }

        public abstract Bounds bounds { get; }
        /// <summary>The point of this collider nearest to p (p itself when inside).</summary>
        internal abstract Vector3 Closest(Vector3 p);
        internal abstract bool Ray(Ray ray, out float distance, out Vector3 normal);
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// The sphere is centred on the transform's position, with no offset. Unity's
        /// SphereCollider also has a center property that shifts the sphere away from the
        /// transform.
        /// </summary>
        public float radius = 0.5f;

        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.position, new Vector3(r, r, r) * 2f); } }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = transform.position, d = p - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
        internal override bool Ray(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.position, m = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(m, ray.direction), cc = m.sqrMagnitude - r * r, disc = b * b - cc;
            distance = 0f; normal = Vector3.zero;
            if (cc <= 0f || b > 0f || disc < 0f) return false;
            distance = -b - Mathf.Sqrt(disc);
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// The box is centred on the transform's position, with no offset. Unity's BoxCollider also
        /// has a center property that shifts the box.
        /// </summary>
        public Vector3 size = Vector3.one;

        Vector3 Half { get { Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
        public override Bounds bounds
        {
            get
            {
                Vector3 h = Half, ext = Vector3.zero;
                Quaternion r = transform.rotation;
                foreach (var axis in new[] { r * new Vector3(h.x, 0, 0), r * new Vector3(0, h.y, 0), r * new Vector3(0, 0, h.z) })
                    ext += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
                return new Bounds(transform.position, ext * 2f);
            }
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = transform.position, h = Half;
            Quaternion r = transform.rotation;
            Vector3 l = Quaternion.Inverse(r) * (p - c);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return c + r * l;
        }
        internal override bool Ray(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.position, h = Half;
            Quaternion r = transform.rotation, inv = Quaternion.Inverse(r);
            Vector3 lo = inv * (ray.origin - c), ld = inv * ray.direction;
            float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z }, e = { h.x, h.y, h.z }, n = new float[3];
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int hitAxis = 0;
            distance = 0f; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (o[i] < -e[i] || o[i] > e[i]) return false; continue; }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) { tMin = t1; hitAxis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;
            n[hitAxis] = d[hitAxis] > 0f ? -1f : 1f;
            distance = tMin; normal = r * new Vector3(n[0], n[1], n[2]);
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>What OnCollisionEnter receives: the other collider, seen from the receiver.</summary>
    public class Collision
    {
        /// <summary>
        /// This carries only the other collider. Unity's Collision also gives contact points,
        /// relative velocity, and the other rigidbody and gameObject.
        /// </summary>
        public Collider collider;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~4, AllLayers = -1;
        /// <summary>
        /// Gravity is fixed and internal here, so scripts can neither read nor change it. In Unity,
        /// Physics.gravity is a public static property that scripts may set.
        /// </summary>
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static HashSet<long> touching = new HashSet<long>();
        // The project's layer collision matrix: pairs of layers marked here send no trigger or collision messages.
        static readonly bool[,] ignoredLayers = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore; }

        static IEnumerable<Collider> Live(int layerMask)
        {
            return Collider.all.Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Live(layerMask).Where(c => (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        /// <summary>
        /// Hits come back sorted nearest first. Unity's RaycastAll returns them in no guaranteed
        /// order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Live(layerMask))
            {
                float d; Vector3 n;
                if (c.Ray(ray, out d, out n) && d <= distance) hits.Add(new RaycastHit { collider = c, distance = d, normal = n, point = ray.GetPoint(d) });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(new Ray(origin, direction), distance, layerMask);
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider s) return (b.Closest(s.transform.position) - s.transform.position).sqrMagnitude <= s.WorldRadius * s.WorldRadius;
            if (b is SphereCollider) return Overlap(b, a);
            return a.bounds.Intersects(b.bounds);
        }

        /// <summary>One fixed step: moves the bodies, then sends OnTriggerEnter / OnCollisionEnter for pairs that begin
        /// to overlap (a trigger pair needs a body on one side, a collision pair a non-kinematic one; pairs of ignored layers
        /// send none).</summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in Rigidbody.all.ToArray())
                if (!rb.destroyed && !rb.isKinematic && rb.gameObject.activeInHierarchy) rb.Integrate(dt);

            var live = Collider.all.Where(c => c.Live).Select(c => new { c, b = c.bounds, rb = c.attachedRigidbody }).OrderBy(e => e.b.min.x).ToArray();
            var now = new HashSet<long>();
            var events = new List<KeyValuePair<string, Collider[]>>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length && live[j].b.min.x <= live[i].b.max.x; j++)
                {
                    var a = live[i]; var b = live[j];
                    if (a.rb == null && b.rb == null || a.rb == b.rb || ignoredLayers[a.c.gameObject.layer, b.c.gameObject.layer]) continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (!trigger && (a.rb == null || a.rb.isKinematic) && (b.rb == null || b.rb.isKinematic)) continue;
                    if (!a.b.Intersects(b.b) || !Overlap(a.c, b.c)) continue;
                    long key = Key(a.c, b.c);
                    now.Add(key);
                    // Only the Enter messages are sent. A pair that stays overlapping or separates
                    // sends nothing, whereas Unity also sends the Stay and Exit trigger and
                    // collision messages.
                    if (!touching.Contains(key)) events.Add(new KeyValuePair<string, Collider[]>(trigger ? "OnTriggerEnter" : "OnCollisionEnter", new[] { a.c, b.c }));
                }
            touching = now;
            foreach (var e in events)
            {
                Notify(e.Key, e.Value[0], e.Value[1]);
                Notify(e.Key, e.Value[1], e.Value[0]);
            }
        }

        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        /// <summary>Sends the message to the receiver's object and, if elsewhere, its body's object.</summary>
        static void Notify(string message, Collider self, Collider other)
        {
            if (!self || !other || !self.gameObject.activeInHierarchy) return;
            object arg = message == "OnCollisionEnter" ? new Collision { collider = other } : (object)other;
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
