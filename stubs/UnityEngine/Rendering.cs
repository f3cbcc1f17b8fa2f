// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// Camera with a plain perspective/orthographic projection; renderers, meshes, materials, lights, audio and particles
// that hold their values and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }

        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;

        /// <summary>The enabled camera tagged MainCamera, else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                var live = all.Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy).ToList();
                return live.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? live.FirstOrDefault();
            }
        }

        public float aspect { get { return Screen.width / (float)Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        float HalfHeight { get { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float scale = orthographic ? 1f : (Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z);
            float h = HalfHeight;
            return new Vector3(0.5f + 0.5f * l.x / (scale * h * aspect), 0.5f + 0.5f * l.y / (scale * h), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight, scale = orthographic ? 1f : v.z;
            Vector3 l = new Vector3((v.x - 0.5f) * 2f * h * aspect * scale, (v.y - 0.5f) * 2f * h * scale, v.z);
            return transform.position + transform.rotation * l;
        }
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir.normalized);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
    }

    public class Renderer : Component
    {
        static readonly List<Renderer> all = new List<Renderer>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }
        [NonSerialized] bool seen;

        /// <summary>As the engine does when it draws a frame: OnBecameVisible / OnBecameInvisible to the object of each
        /// renderer whose centre comes into or goes out of the main camera's view (enabled and live).</summary>
        internal static void Cull()
        {
            Camera cam = Camera.main;
            foreach (var r in all.ToArray())
            {
                Vector3 v = cam != null ? cam.WorldToViewportPoint(r.bounds.center) : Vector3.zero;
                bool now = cam != null && r.enabled && r.gameObject.activeInHierarchy && v.z > cam.nearClipPlane && v.z < cam.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
                if (now == r.seen) continue;
                r.seen = now;
                r.gameObject.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            }
        }

        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool ownMaterials;

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        /// <summary>This renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownMaterials) { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray(); ownMaterials = true; }
                return sharedMaterials.ToArray();
            }
            set { sharedMaterials = value.ToArray(); ownMaterials = true; }
        }
        public Material material { get { return materials.FirstOrDefault(); } set { materials = new[] { value }; } }

        /// <summary>The world box round the mesh of this object's MeshFilter, else a point at the object.</summary>
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] bool ownMesh;
        /// <summary>This filter's own copy of its mesh, made on first use.</summary>
        public Mesh mesh
        {
            get { if (!ownMesh && sharedMesh != null) { sharedMesh = Object.Instantiate(sharedMesh); ownMesh = true; } return sharedMesh; }
            set { sharedMesh = value; ownMesh = true; }
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public int vertexCount { get { return vertices.Length; } }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture { Texture2D() { } public Texture2D(int width, int height) { this.width = width; this.height = height; } }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; mainTexture = source.mainTexture; properties = new Dictionary<string, object>(source.properties); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public bool HasProperty(string p) { return properties.ContainsKey(p); }
        public void SetColor(string p, Color c) { properties[p] = c; }
        public Color GetColor(string p) { object v; return properties.TryGetValue(p, out v) ? (Color)v : Color.white; }
        public void SetFloat(string p, float f) { properties[p] = f; }
        public float GetFloat(string p) { object v; return properties.TryGetValue(p, out v) ? (float)v : 0f; }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }

    public class AudioClip : Object
    {
        /// <summary>Length in seconds (set by whoever makes the clip).</summary>
        public float length;
    }

    /// <summary>Plays nothing; isPlaying holds from Play until Stop, or the clip's end when not looping.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute;
        [NonSerialized] bool playing;
        [NonSerialized] double startedAt;

        public bool isPlaying
        {
            get { return playing && (loop || clip == null || (Time.exactTime - startedAt) * pitch < clip.length); }
        }
        public float time
        {
            get { return !isPlaying ? 0f : clip == null || clip.length <= 0f ? 0f : (float)((Time.exactTime - startedAt) * pitch % clip.length); }
            set { startedAt = Time.exactTime - value / (pitch == 0f ? 1f : pitch); }
        }
        public void Play() { playing = true; startedAt = Time.exactTime; }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour { public static float volume = 1f; }

    /// <summary>Holds particles that Emit adds; each frame they move by their velocity and age out.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public float size, lifetime, startLifetime, rotation, angularVelocity;
            public Color color;
        }

        internal static readonly List<ParticleSystem> all = new List<ParticleSystem>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }

        public bool enableEmission = true, loop = true, playOnAwake = true;
        public float startSize = 1f, startLifetime = 5f, startSpeed = 5f, emissionRate = 10f, duration = 5f;
        public Color startColor = Color.white;
        public int maxParticles = 1000;
        [NonSerialized] bool playing, begun;
        [NonSerialized] List<Particle> particles = new List<Particle>();

        public bool isPlaying { get { return (playing || (playOnAwake && !begun)) && gameObject.activeInHierarchy; } }
        public bool isStopped { get { return !isPlaying; } }
        public int particleCount { get { return particles.Count; } }

        public void Play(bool withChildren = true) { begun = playing = true; if (withChildren) foreach (var p in Children()) p.Play(false); }
        public void Stop(bool withChildren = true) { begun = true; playing = false; if (withChildren) foreach (var p in Children()) p.Stop(false); }
        public void Pause(bool withChildren = true) { Stop(withChildren); }
        public void Clear(bool withChildren = true) { particles.Clear(); if (withChildren) foreach (var p in Children()) p.Clear(false); }
        IEnumerable<ParticleSystem> Children() { return GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this); }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) Emit(transform.position, Random.insideUnitSphere.normalized * startSpeed, startSize, startLifetime, startColor);
        }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color color)
        {
            if (particles.Count >= maxParticles) return;
            particles.Add(new Particle { position = position, velocity = velocity, size = size, lifetime = lifetime, startLifetime = lifetime, color = color });
        }
        public int GetParticles(Particle[] into)
        {
            int n = Math.Min(into.Length, particles.Count);
            particles.CopyTo(0, into, 0, n);
            return n;
        }
        public void SetParticles(Particle[] from, int size) { particles = from.Take(Math.Min(size, maxParticles)).ToList(); }

        internal static void SimulateAll(float dt)
        {
            foreach (var ps in all)
            {
                if (ps.destroyed || ps.particles.Count == 0 || !ps.gameObject.activeInHierarchy) continue;
                for (int i = 0; i < ps.particles.Count; i++)
                {
                    var p = ps.particles[i];
                    p.position += p.velocity * dt; p.lifetime -= dt;
                    ps.particles[i] = p;
                }
                ps.particles.RemoveAll(p => p.lifetime <= 0f);
            }
        }
    }
}
