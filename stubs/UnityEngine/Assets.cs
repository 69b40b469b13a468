// Stand-in for the Unity engine (UnityEngine): assets (text, textures, sprites, shaders as names,
// materials as property tables), renderers, cameras, colliders with ray casts, animators, fog.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Keeps assets and components as data only. Textures know a size but no pixels, and materials
    /// hold a table of the properties set on them. Renderers and colliders are boxes, the camera
    /// always projects orthographically, and Resources reads files from a folder next to the
    /// program.
    /// </summary>
    public class TextAsset : Object
    {
        readonly byte[] mBytes;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes) { mBytes = bytes; }
        public byte[] bytes { get { return mBytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(mBytes); } }
    }

    public static class Resources
    {
        /// <summary>Folder that Resources.Load reads: files named by the asset path with any extension.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static T Load<T>(string path) where T : Object
        {
            if (!Directory.Exists(root)) return null;
            string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            // Only text assets come back. For any T that a TextAsset can't be assigned to, this
            // gives null even when a file matches, whereas Unity also loads textures, prefabs and
            // other types.
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
                if (typeof(T).IsAssignableFrom(typeof(TextAsset))) { TextAsset t = new TextAsset(File.ReadAllBytes(f)); t.name = Path.GetFileName(path); return (T)(Object)t; }
            return null;
        }
        /// <summary>
        /// Unloads nothing and only runs a garbage collection, unlike Unity, which frees assets
        /// that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation(); }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4, RGB24 = 3 }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        // Reads the size from a PNG header; other data leaves the texture as it was.
        public bool LoadImage(byte[] data)
        {
            // JPG data, which Unity also decodes, returns false here, and no pixels are kept from
            // a PNG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is ignored, and the sprite does not keep one.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        static readonly HashSet<string> keywords = new HashSet<string>();
        static readonly List<string> ids = new List<string>();
        public static int globalMaximumLOD = int.MaxValue;
        public int maximumLOD = int.MaxValue;

        Shader(string name) { this.name = name; }
        static Shader() { Load("Standard"); Load("UI/Default"); }
        /// <summary>A shader that exists: the built-in ones above and those loaded from bundles; else null.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            lock (known) return name != null && known.TryGetValue(name, out s) ? s : null;
        }
        internal static Shader Load(string name)
        {
            lock (known) { Shader s; if (!known.TryGetValue(name, out s)) known[name] = s = new Shader(name); return s; }
        }
        public static int PropertyToID(string name) { lock (ids) { int i = ids.IndexOf(name); if (i < 0) { ids.Add(name); i = ids.Count - 1; } return i; } }
        /// <summary>
        /// IDs are indices into the names given to PropertyToID, so an int not obtained from it
        /// throws here, whereas Unity accepts any int.
        /// </summary>
        internal static string IDToName(int id) { lock (ids) return ids[id]; }
        public static void SetGlobalFloat(string name, float v) { globals[name] = v; }
        public static void SetGlobalFloat(int id, float v) { globals[IDToName(id)] = v; }
        public static void SetGlobalColor(string name, Color v) { globals[name] = v; }
        public static void SetGlobalColor(int id, Color v) { globals[IDToName(id)] = v; }
        public static void SetGlobalVector(string name, Vector4 v) { globals[name] = v; }
        public static void SetGlobalVector(int id, Vector4 v) { globals[IDToName(id)] = v; }
        public static void SetGlobalTexture(string name, Texture v) { globals[name] = v; }
        public static float GetGlobalFloat(string name) { object v; return globals.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public static Color GetGlobalColor(string name) { object v; return globals.TryGetValue(name, out v) && v is Color ? (Color)v : new Color(0, 0, 0, 0); }
        public static Vector4 GetGlobalVector(string name) { object v; return globals.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        public static void EnableKeyword(string k) { keywords.Add(k); }
        public static void DisableKeyword(string k) { keywords.Remove(k); }
        public static bool IsKeywordEnabled(string k) { return keywords.Contains(k); }
    }

    /// <summary>A shader reference and a table of named properties.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; foreach (var kv in source.props) props[kv.Key] = kv.Value; foreach (string k in source.keywords) keywords.Add(k); }
        protected internal override Object CloneAsset() { return new Material(this); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// True only for properties set on this material or copied from its source, whereas Unity
        /// answers from the shader's declared properties.
        /// </summary>
        public bool HasProperty(string name) { return props.ContainsKey(name); }
        public bool HasProperty(int id) { return HasProperty(Shader.IDToName(id)); }
        public void SetFloat(string name, float v) { props[name] = v; }
        public void SetFloat(int id, float v) { SetFloat(Shader.IDToName(id), v); }
        public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public float GetFloat(int id) { return GetFloat(Shader.IDToName(id)); }
        public void SetInt(string name, int v) { props[name] = (float)v; }
        public void SetColor(string name, Color v) { props[name] = v; }
        public void SetColor(int id, Color v) { SetColor(Shader.IDToName(id), v); }
        public Color GetColor(string name) { object v; return props.TryGetValue(name, out v) && v is Color ? (Color)v : new Color(0, 0, 0, 0); }
        public Color GetColor(int id) { return GetColor(Shader.IDToName(id)); }
        public void SetVector(string name, Vector4 v) { props[name] = v; }
        public void SetVector(int id, Vector4 v) { SetVector(Shader.IDToName(id), v); }
        public Vector4 GetVector(string name) { object v; return props.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : Vector4.zero; }
        public void SetTexture(string name, Texture v) { props[name] = v; }
        public void SetTexture(int id, Texture v) { SetTexture(Shader.IDToName(id), v); }
        public Texture GetTexture(string name) { object v; return props.TryGetValue(name, out v) ? v as Texture : null; }
        public void EnableKeyword(string k) { keywords.Add(k); }
        public void DisableKeyword(string k) { keywords.Remove(k); }
        public bool IsKeywordEnabled(string k) { return keywords.Contains(k); }
    }

    public class Renderer : Component
    {
        Material[] mShared = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// A unit cube at the object's position, whatever its mesh, scale or rotation.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
        public Material sharedMaterial { get { return mShared.Length > 0 ? mShared[0] : null; } set { mShared = new[] { value }; instanced = false; } }
        public Material[] sharedMaterials { get { return (Material[])mShared.Clone(); } set { mShared = (Material[])value.Clone(); instanced = false; } }
        // The first read of material(s) gives this renderer its own copies, as the engine does.
        public Material material
        {
            get { Instance(); return mShared.Length > 0 ? mShared[0] : null; }
            set { if (mShared.Length == 0) mShared = new Material[1]; mShared[0] = value; }
        }
        public Material[] materials { get { Instance(); return (Material[])mShared.Clone(); } set { mShared = (Material[])value.Clone(); instanced = true; } }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < mShared.Length; i++) if (mShared[i] != null) mShared[i] = new Material(mShared[i]);
        }
        internal override object CloneComponent() { Renderer r = (Renderer)base.CloneComponent(); r.mShared = (Material[])mShared.Clone(); r.instanced = false; return r; }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
    // Java objects exist only on an Android device; here, as in the engine off Android, making one fails.
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { throw new System.PlatformNotSupportedException("no Java runtime: " + className); }
        public T Call<T>(string method, params object[] args) { throw new System.PlatformNotSupportedException(); }
        public void Call(string method, params object[] args) { throw new System.PlatformNotSupportedException(); }
    }
    public class ParticleSystemRenderer : Renderer { }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor;
        public static float fogDensity, fogStartDistance, fogEndDistance;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { foreach (GameObject go in EngineLoop.AllObjects()) if (go.tag == "MainCamera" && go.activeInHierarchy) return go.GetComponent<Camera>(); return null; } }
        /// <summary>
        /// Unity cameras default to perspective. Here orthographic starts true, and neither it nor
        /// fieldOfView changes the projection below.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        Vector2 Scale { get { float u = orthographicSize * 2f / Screen.height; return new Vector2(u, u); } }
        // An orthographic projection centred on the camera: one screen pixel is 2*orthographicSize/height units.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector2 s = Scale;
            return transform.TransformPoint(new Vector3((p.x - Screen.width / 2f) * s.x, (p.y - Screen.height / 2f) * s.y, p.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p); Vector2 s = Scale;
            return new Vector3(l.x / s.x + Screen.width / 2f, l.y / s.y + Screen.height / 2f, l.z);
        }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(p), transform.forward); }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center, size = Vector3.one;
        /// <summary>
        /// Ignores rotation, so a turned collider is hit as if it were unturned. Sphere, capsule
        /// and mesh colliders are also hit as this box.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { public float radius { get { return size.x / 2; } set { size = Vector3.one * value * 2; } } }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { }
    /// <summary>
    /// Only stores the flags, and nothing moves. useGravity starts false here but true in Unity.
    /// </summary>
    public class Rigidbody : Component { public bool isKinematic { get; set; } public bool useGravity { get; set; } }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    /// <summary>Ray and sphere casts against the axis-aligned bounds of the live colliders.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask); }
        /// <summary>
        /// Unity's overloads without a mask skip the Ignore Raycast layer, while -1 here tests
        /// every layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray.origin, ray.direction, out hit, maxDistance, -1); }
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity, -1); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit(); bool found = false;
            Vector3 d = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                float t;
                if (Intersect(c.bounds, origin, d, out t) && t <= maxDistance && (!found || t < hit.distance))
                { hit = new RaycastHit { point = origin + d * t, distance = t, collider = c }; found = true; }
            }
            return found;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds own = c.bounds, b = own; b.extents += Vector3.one * radius;
                float t;
                if (!Intersect(b, origin, d, out t) || t > maxDistance) continue;
                // The contact point is the collider's point nearest the sphere's centre.
                Vector3 at = origin + d * t, lo = own.min, hi = own.max;
                at = new Vector3(Mathf.Clamp(at.x, lo.x, hi.x), Mathf.Clamp(at.y, lo.y, hi.y), Mathf.Clamp(at.z, lo.z, hi.z));
                hits.Add(new RaycastHit { point = at, distance = t, collider = c });
            }
            return hits.ToArray();
        }
        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in EngineLoop.AllObjects())
                if (go.activeInHierarchy && ((1 << go.layer) & layerMask) != 0)
                    foreach (Collider c in go.GetComponents<Collider>()) if (c.enabled) yield return c;
        }
        static bool Intersect(Bounds b, Vector3 o, Vector3 d, out float t)
        {
            float tmin = 0f, tmax = float.PositiveInfinity; t = 0f;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-8f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            // tmin starts at 0, so a ray that begins inside a box hits it at distance 0. Unity
            // ignores colliders that a ray starts inside.
            t = tmin; return true;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    /// <summary>Keeps parameters, the state asked for and its speed; plays nothing.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public string currentState { get; private set; }
        public void Play(string state) { currentState = state; }
        public void Play(string state, int layer, float normalizedTime) { currentState = state; }
        public void CrossFade(string state, float duration) { currentState = state; }
        /// <summary>
        /// A trigger stays true until ResetTrigger because no transition consumes it, unlike Unity.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters.Remove(name); }
        public void SetBool(string name, bool v) { parameters[name] = v; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float v) { parameters[name] = v; }
        public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetInteger(string name, int v) { parameters[name] = v; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
