// Stand-in for the Unity engine's player loop: the host program calls EngineLoop.Frame to run one
// frame (Start, Update, FixedUpdate, coroutines, LateUpdate, destruction) and Quit at the end.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<float, Object>> delayed = new List<KeyValuePair<float, Object>>();

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject r in roots.ToArray()) foreach (GameObject g in Walk(r)) yield return g;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform.children.ToArray()) foreach (GameObject g in Walk(c.gameObject)) yield return g;
        }
        static List<MonoBehaviour> Live()
        {
            List<MonoBehaviour> l = new List<MonoBehaviour>();
            foreach (GameObject go in AllObjects())
                if (go.activeInHierarchy) foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour && !c.destroyed) l.Add((MonoBehaviour)c);
            return l;
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (MonoBehaviour mb in Live())
                if (!mb.started && mb.enabled && mb.awoken && !mb.destroyed) { mb.started = true; mb.Message("Start", null); }
            // FixedUpdate is sent exactly once per frame, and fixedDeltaTime plays no part, unlike
            // Unity, which runs it zero or more times to keep a fixed step.
            Run("FixedUpdate");
            Run("Update");
            foreach (MonoBehaviour mb in Live()) foreach (Coroutine c in mb.coroutines.ToArray()) Step(c);
            foreach (MonoBehaviour mb in new List<MonoBehaviour>(MonoBehaviour.invoking)) if (!mb.destroyed) mb.RunInvokes(); else MonoBehaviour.invoking.Remove(mb);
            Run("LateUpdate");
            Flush();
            Input.EndFrame();
        }
        static void Run(string message)
        {
            foreach (MonoBehaviour mb in Live()) if (mb.enabled && mb.started && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Message(message, null);
        }
        internal static void Flush()
        {
            for (int i = delayed.Count - 1; i >= 0; i--)
                if (delayed[i].Key <= Time.time) { pendingDestroy.Add(delayed[i].Value); delayed.RemoveAt(i); }
            Object[] list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object o in list)
            {
                Component c = o as Component;
                if (c is Transform) continue;
                if (c != null && !c.destroyed)
                {
                    if (c is MonoBehaviour) { ((MonoBehaviour)c).Sleep(); ((MonoBehaviour)c).Message("OnDestroy", null); }
                    c.gameObject.components.Remove(c);
                }
                o.DestroyNow();
            }
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour, then destroys every object.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Live()) mb.Message("OnApplicationQuit", null);
            foreach (GameObject go in roots.ToArray()) go.DestroyNow();
            pendingDestroy.Clear(); delayed.Clear();
        }
        public static void SendToAll(string message, object value) { foreach (MonoBehaviour mb in Live()) mb.Message(message, value); }

        // Advances one coroutine as far as it can go this frame.
        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.waitingOn != null)
                {
                    object w = c.waitingOn;
                    if (w is float) { if (Time.time < (float)w) return; }
                    else if (w is Coroutine) { if (!((Coroutine)w).done) return; }
                    else if (w is CustomYieldInstruction) { if (((CustomYieldInstruction)w).keepWaiting) return; }
                    else if (w is AsyncOperation) { if (!((AsyncOperation)w).isDone) return; }
                    else if (w is string) { c.waitingOn = null; return; }
                    c.waitingOn = null;
                }
                if (c.stack.Count == 0) { c.done = true; return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                // WaitForEndOfFrame and WaitForFixedUpdate resume only on the next frame, like
                // null, unlike Unity, which resumes them later in the same frame.
                if (y == null || y is WaitForEndOfFrame || y is WaitForFixedUpdate) { c.waitingOn = "frame"; return; }
                if (y is WaitForSeconds) c.waitingOn = Time.time + ((WaitForSeconds)y).seconds;
                else if (y is Coroutine || y is CustomYieldInstruction || y is AsyncOperation) c.waitingOn = y;
                else if (y is IEnumerator) c.stack.Push((IEnumerator)y);
                else { c.waitingOn = "frame"; return; }
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation counts as already finished, so progress is 1 and a coroutine waiting on
        /// one goes on at once, unlike Unity, where loading takes time.
        /// </summary>
        public virtual bool isDone { get { return true; } }
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public static class Time
    {
        static float mTime, mUnscaled, mDelta;
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }
        public static float time { get { return mTime; } }
        public static float unscaledTime { get { return mUnscaled; } }
        public static float deltaTime { get { return mDelta * timeScale; } }
        public static float unscaledDeltaTime { get { return mDelta; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        internal static void Advance(float dt) { mDelta = dt; mTime += dt * timeScale; mUnscaled += dt; frameCount++; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, Mouse0 = 323 }

    /// <summary>Input that the host sets: touches, keys pressed this frame and the mouse.</summary>
    public static class Input
    {
        public static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int i) { return touches[i]; }
        public static bool GetKey(KeyCode k) { return held.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
        public static bool GetMouseButton(int b) { return held.Contains(KeyCode.Mouse0 + b); }
        public static bool GetMouseButtonDown(int b) { return down.Contains(KeyCode.Mouse0 + b); }
        public static bool GetMouseButtonUp(int b) { return up.Contains(KeyCode.Mouse0 + b); }
        public static void PressKey(KeyCode k) { held.Add(k); down.Add(k); }
        public static void ReleaseKey(KeyCode k) { held.Remove(k); up.Add(k); }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static float dpi = 96f;
        /// <summary>
        /// The new size holds at once, unlike Unity, which applies a resolution change when the
        /// frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }
    public static class QualitySettings { public static int vSyncCount = 1; }
    public static class SystemInfo
    {
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string deviceModel { get { return Environment.MachineName; } }
        /// <summary>
        /// Gives the machine name, the same string as deviceModel, unlike Unity, which gives a
        /// separate identifier for the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static bool runInBackground;
        public static int targetFrameRate = -1;
        /// <summary>
        /// Editor, playing state and platform are fixed values here, whatever the host runs on.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version = "1.0.0";
        public static string dataPath = Path("data");
        public static string streamingAssetsPath = Path("streaming");
        static string mPersistent = Path("persistent");
        // The engine hands out an existing folder.
        public static string persistentDataPath { get { System.IO.Directory.CreateDirectory(mPersistent); return mPersistent; } set { mPersistent = value; } }
        public static string temporaryCachePath = Path("cache");
        static string Path(string sub) { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gameclient", sub); }
        public static bool quitting { get; private set; }
        public static void Quit() { Quit(0); }
        /// <summary>
        /// Only raises the quitting flag and ignores the exit code, unlike Unity, which closes the
        /// player.
        /// </summary>
        public static void Quit(int code) { quitting = true; }
        internal static void Log(string condition, string stack, LogType type) { LogCallback cb = logMessageReceived; if (cb != null) cb(condition, stack, type); }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
        public static void LogException(Exception e) { Write(e, LogType.Exception); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration) { }
        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(text);
            // Listeners get an empty stack trace, unlike Unity, which passes one.
            Application.Log(text, "", type);
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawCube(Vector3 c, Vector3 s) { }
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
    }

    /// <summary>Kept in a key=value file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File { get { return System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (System.IO.File.Exists(File))
                    foreach (string line in System.IO.File.ReadAllLines(File))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return values;
            }
        }
        public static void SetString(string k, string v) { Values[k] = v; }
        public static void SetInt(string k, int v) { Values[k] = v.ToString(); }
        public static void SetFloat(string k, float v) { Values[k] = v.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string k) { return GetString(k, ""); }
        public static string GetString(string k, string d) { string v; return Values.TryGetValue(k, out v) ? v : d; }
        public static int GetInt(string k) { return GetInt(k, 0); }
        public static int GetInt(string k, int d) { string v; int r; return Values.TryGetValue(k, out v) && int.TryParse(v, out r) ? r : d; }
        public static float GetFloat(string k) { return GetFloat(k, 0f); }
        public static float GetFloat(string k, float d) { string v; float r; return Values.TryGetValue(k, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : d; }
        public static bool HasKey(string k) { return Values.ContainsKey(k); }
        public static void DeleteKey(string k) { Values.Remove(k); }
        public static void DeleteAll() { Values.Clear(); }
        /// <summary>
        /// Values reach the file only when Save is called, unlike Unity, which also saves them when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
            System.IO.File.WriteAllLines(File, lines);
        }
        /// <summary>Drops what is held in memory so the next read comes from the file.</summary>
        public static void Reload() { values = null; }
    }

    public struct LayerMask
    {
        // The engine's built-in layers, then the project's (the names src/LayerName.cs declares) from 8 up.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "UI3D", "Hide_UI", "Avatar", "Walkable", "NotWalkable", "Effect", "HDEffect", "Actor", "MainRole",
            "NoRender", "SceneAreaSettings", "Npc", "HUD", "Occlusion" };
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
        public static int NameToLayer(string name) { return string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(names, name); }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }
}
