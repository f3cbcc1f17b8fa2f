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

        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public bool orthographic;
        /// <summary>The layers this camera sees (a bit each).</summary>
        public int cullingMask = -1;

        /// <summary>The enabled camera tagged MainCamera, else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                var live = allCameras;
                return live.FirstOrDefault(c => c.tag == "MainCamera") ?? live.FirstOrDefault();
            }
        }
        /// <summary>The enabled cameras, in the order they were made.</summary>
        public static Camera[] allCameras { get { return all.Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy).ToArray(); } }

        float aspect { get { return Screen.width / (float)Screen.height; } }
        // Half the view's height at distance 1 (perspective) or in world units (orthographic, used by ScreenToWorldPoint).
        float HalfHeight { get { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float scale = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            float h = HalfHeight;
            return new Vector3(0.5f + 0.5f * l.x / (scale * h * aspect), 0.5f + 0.5f * l.y / (scale * h), l.z);
        }
        Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight, scale = orthographic ? 1f : v.z;
            Vector3 l = new Vector3((v.x - 0.5f) * 2f * h * aspect * scale, (v.y - 0.5f) * 2f * h * scale, v.z);
            return transform.position + transform.rotation * l;
        }
        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
        static Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
        static Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
    }

    public class Renderer : Component
    {
        static readonly List<Renderer> all = new List<Renderer>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }
        [NonSerialized] bool seen;

        /// <summary>As the engine does when it draws a frame: OnBecameVisible / OnBecameInvisible to the object of each
        /// live renderer whose position comes into or goes out of the main camera's view.</summary>
        internal static void Cull()
        {
            Camera cam = Camera.main;
            foreach (var r in all.ToArray())
            {
                Vector3 v = cam != null ? cam.WorldToViewportPoint(r.transform.position) : Vector3.zero;
                bool now = cam != null && r.gameObject.activeInHierarchy && v.z > cam.nearClipPlane && v.z < cam.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
                if (now == r.seen) continue;
                r.seen = now;
                r.gameObject.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
            }
        }

        public Material[] sharedMaterials = new Material[0];
        /// <summary>Assigning gives this renderer the array's materials.</summary>
        public Material[] materials { set { sharedMaterials = value.ToArray(); } }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int vertexCount { get { return vertices.Length; } }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        Material() { }
        public Material(Shader shader) { this.shader = shader; }
    }

    /// <summary>DrawMesh draws nothing; it keeps what was drawn in the frame (the loop clears it as a frame starts).</summary>
    public static class Graphics
    {
        /// <summary>Host-facing: the meshes drawn in the last frame, with their positions.</summary>
        public static readonly List<KeyValuePair<Mesh, Vector3>> Drawn = new List<KeyValuePair<Mesh, Vector3>>();
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { Drawn.Add(new KeyValuePair<Mesh, Vector3>(mesh, position)); }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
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
        public float volume = 1f;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] double startedAt;

        public bool isPlaying { get { return playing && (loop || clip == null || Time.exactTime - startedAt < clip.length); } }
        public void Play() { playing = true; startedAt = Time.exactTime; }
        public void Stop() { playing = false; }
    }

    public class AudioListener : Behaviour { }

    /// <summary>Holds particles that Emit adds; each frame they move by their velocity and age out.</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public float size, lifetime, startLifetime;
            public Color color;
        }

        internal static readonly List<ParticleSystem> all = new List<ParticleSystem>();
        internal override void Attached() { all.Add(this); }
        internal override void Detached() { all.Remove(this); }

        public bool enableEmission = true;
        public float startSize = 1f, startLifetime = 5f;
        public Color startColor = Color.white;
        public int maxParticles = 1000;
        [NonSerialized] bool playing, begun;
        [NonSerialized] List<Particle> particles = new List<Particle>();

        /// <summary>Playing from awake until Stop, and again after Play.</summary>
        public bool isPlaying { get { return (playing || !begun) && gameObject.activeInHierarchy; } }
        public int particleCount { get { return particles.Count; } }

        public void Play() { begun = playing = true; }
        public void Stop() { begun = true; playing = false; }
        public void Clear() { particles.Clear(); }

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
