// Stand-in for the Unity engine: rendering objects that hold their state (Material, Shader, Mesh, Camera, Graphics, GL, Font) and Animator, AnimationClip, ParticleSystem.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps rendering and animation state in memory. An enabled camera reschedules itself each
    /// frame through EngineHost. While it renders, it makes its targetTexture RenderTexture.active
    /// and itself Camera.current, then sends OnPostRender to its components. In that window,
    /// Graphics.DrawMeshNow and GL.Clear write straight into the active texture's pixel array.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // A scene's material with its colors (a blank placeholder)
        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return colors.TryGetValue(name, out Color c) ? c : Color.white;
        }

        public bool SetPass(int pass)
        {
            return true;
        }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// These getters hand back the stored arrays themselves, where Unity returns copies, and
        /// triangle indices are never checked against the vertex count.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            colors32 = new Color32[0];
            triangles = new int[0];
        }
    }

    public sealed class Camera : Behaviour
    {
        private bool rendering;

        /// <summary>
        /// Returns any Camera found, with no check of the MainCamera tag that Unity requires.
        /// </summary>
        public static Camera main
        {
            get { return FindObjectOfType<Camera>(); }
        }

        public static Camera current { get; private set; }

        private void OnEnable()
        {
            if (!rendering)
            {
                rendering = true;
                EngineHost.RunNextFrame(Render);
            }
        }

        /// <summary>
        /// Unlike Unity, nothing is cleared or drawn here, and clearFlags, backgroundColor, culling
        /// and clip planes are never read. A target changes only through OnPostRender handlers.
        /// </summary>
        private void Render()
        {
            if (this == null || !isActiveAndEnabled)
            {
                rendering = false;
                return;
            }
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = targetTexture;
            current = this;
            foreach (Component c in GetComponents<Component>())
            {
                c.SendEngineMessage("OnPostRender");
            }
            current = null;
            RenderTexture.active = previous;
            EngineHost.RunNextFrame(Render);
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool useOcclusionCulling { get; set; } = true;
        public bool useJitteredProjectionMatrixForTransparentRendering { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f; }
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Unlike Unity, this is a flat rasterizer with no material, blending or depth test, and
        /// with no active RenderTexture it draws nothing instead of drawing to the screen. Without
        /// an orthographic camera, one unit reaches half the target. Each triangle takes its first
        /// vertex's color. With orthographicSize 5 on a 100x100 target, x = 2.5 lands on (2.5 / 5 +
        /// 1) * 0.5 * 100 = 75.
        /// </summary>
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
            RenderTexture target = RenderTexture.active;
            Camera camera = Camera.current;
            if (target == null || mesh == null)
            {
                return;
            }
            float halfHeight = camera != null && camera.orthographic ? camera.orthographicSize : 1f;
            float halfWidth = halfHeight * (camera != null ? camera.aspect : target.width / (float)target.height);
            Vector2[] p = new Vector2[mesh.vertices.Length];
            for (int i = 0; i < p.Length; i++)
            {
                Vector3 v = rotation * mesh.vertices[i] + position;
                p[i] = new Vector2((v.x / halfWidth + 1f) * 0.5f * target.width, (v.y / halfHeight + 1f) * 0.5f * target.height);
            }
            int[] t = mesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Color32 color = t[i] < mesh.colors32.Length ? mesh.colors32[t[i]] : new Color32(255, 255, 255, 255);
                FillTriangle(target, p[t[i]], p[t[i + 1]], p[t[i + 2]], color);
            }
        }

        private static void FillTriangle(RenderTexture target, Vector2 a, Vector2 b, Vector2 c, Color32 color)
        {
            int minX = Math.Max(0, (int)Math.Floor(Math.Min(a.x, Math.Min(b.x, c.x))));
            int maxX = Math.Min(target.width - 1, (int)Math.Ceiling(Math.Max(a.x, Math.Max(b.x, c.x))));
            int minY = Math.Max(0, (int)Math.Floor(Math.Min(a.y, Math.Min(b.y, c.y))));
            int maxY = Math.Min(target.height - 1, (int)Math.Ceiling(Math.Max(a.y, Math.Max(b.y, c.y))));
            float area = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
            if (area == 0f)
            {
                return;
            }
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    float px = x + 0.5f;
                    float py = y + 0.5f;
                    float w0 = ((b.x - px) * (c.y - py) - (b.y - py) * (c.x - px)) / area;
                    float w1 = ((c.x - px) * (a.y - py) - (c.y - py) * (a.x - px)) / area;
                    float w2 = 1f - w0 - w1;
                    if (w0 >= 0f && w1 >= 0f && w2 >= 0f)
                    {
                        target.pixels[y * target.width + x] = color;
                    }
                }
            }
        }
    }

    public static class GL
    {
        /// <summary>
        /// Only the color of RenderTexture.active is filled and the depth arguments are ignored.
        /// With no active texture nothing happens, where Unity clears the screen.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            RenderTexture target = RenderTexture.active;
            if (clearColor && target != null)
            {
                Color32 c = backgroundColor;
                Array.Fill(target.pixels, c);
            }
        }
    }

    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public bool isLooping { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public float length;
        public float normalizedTime;

        public int shortNameHash
        {
            get { return fullPathHash; }
        }

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == fullPathHash;
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly HashSet<int> triggers = new HashSet<int>();
        private int stateHash;
        private float stateStart;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            bools[id] = value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            return bools.TryGetValue(id, out bool v) && v;
        }

        public void SetFloat(string name, float value)
        {
            floats[StringToHash(name)] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(StringToHash(name), out float v) ? v : 0f;
        }

        public void SetInteger(string name, int value)
        {
            ints[StringToHash(name)] = value;
        }

        public int GetInteger(string name)
        {
            return ints.TryGetValue(StringToHash(name), out int v) ? v : 0;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            triggers.Remove(id);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            stateHash = stateNameHash;
            stateStart = Time.time - normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                fullPathHash = stateHash,
                length = 1f,
                normalizedTime = (Time.time - stateStart) * speed
            };
        }

        /// <summary>
        /// Every trigger is dropped at the end of each frame, unlike Unity, where a trigger stays
        /// set until a transition consumes it or ResetTrigger is called.
        /// </summary>
        private void LateUpdate()
        {
            triggers.Clear();
        }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }

            public float duration
            {
                get { return system.duration; }
                set { system.duration = value; }
            }

            public bool loop
            {
                get { return system.loop; }
                set { system.loop = value; }
            }
        }

        private MinMaxCurve startLifetime = 5f;
        private MinMaxGradient startColor = Color.white;
        private float duration = 5f;
        private bool loop = true;
        private float playStart = float.NegativeInfinity;
        private bool playing;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get { return playing && (loop || Time.time - playStart < duration + startLifetime.constant); }
        }

        public bool isStopped
        {
            get { return !isPlaying; }
        }

        public void Play()
        {
            playing = true;
            playStart = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Clear()
        {
        }
    }

    public sealed class ParticleSystemForceField : Behaviour
    {
    }
}
