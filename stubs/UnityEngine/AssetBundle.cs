// Stand-in for the Unity engine's asset bundles. A bundle here is a plain JSON file:
//   {"assets":[{"type":"TextAsset","name":"a","text":"..."} | {"type":"TextAsset","name":"b","file":"rel/path"},
//              {"type":"GameObject","name":"P","rect":true,"active":true,"layer":5,
//               "components":[{"type":"Canvas","set":{"field":value}}],"children":[...]},
//              {"type":"AudioClip","name":"c","length":2.5}, {"type":"Sprite","name":"s","width":64,"height":64},
//              {"type":"Texture2D",...}, {"type":"Shader","name":"X"}, {"type":"Material","name":"m","shader":"X"},
//              {"type":"AssetBundleManifest","bundles":{"a.ab":["dep.ab"]}}]}
// Field values: numbers, strings, bools, enums by name, [x,y(,z(,w))] for vectors and colours,
// {"ref":"child/path"} for an object or component in the same prefab, {"asset":"name"} for another
// asset of the bundle, and arrays of these. The stand-in reads the file; the editor that would
// build real bundles is not here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
    /// <summary>
    /// Builds each bundle and its assets from the JSON file when it is loaded, all within the call.
    /// The Async loaders return a request whose bundle or asset is already set, and a manifest
    /// knows only the dependency lists written in its file.
    /// </summary>
    public class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, string[]> bundles = new Dictionary<string, string[]>();
        public string[] GetAllAssetBundles() { return new List<string>(bundles.Keys).ToArray(); }
        public string[] GetAllDependencies(string bundle) { string[] d; return bundles.TryGetValue(bundle, out d) ? d : new string[0]; }
        /// <summary>
        /// Gives the same array as GetAllDependencies, which is the names listed for the bundle.
        /// Unity's direct list holds only first-hand dependencies, and its full list adds their
        /// dependencies in turn; neither method here follows them.
        /// </summary>
        public string[] GetDirectDependencies(string bundle) { return GetAllDependencies(bundle); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }
    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }

    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        readonly List<Object> assets = new List<Object>();
        readonly List<JsonData> sources = new List<JsonData>();
        readonly string baseDir;
        /// <summary>
        /// Always false, because a bundle here never holds scenes.
        /// </summary>
        public bool isStreamedSceneAssetBundle { get { return false; } }

        AssetBundle(string name, string baseDir) { this.name = name; this.baseDir = baseDir; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Parse(File.ReadAllBytes(path), Path.GetFileName(path), Path.GetDirectoryName(path));
        }
        public static AssetBundle LoadFromMemory(byte[] data) { return Parse(data, "memory", Application.streamingAssetsPath); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] data) { return new AssetBundleCreateRequest { assetBundle = LoadFromMemory(data) }; }

        internal static AssetBundle Parse(byte[] data, string name, string baseDir)
        {
            JsonData root;
            try { root = JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(data)); }
            catch (Exception e) { Debug.LogError("The asset bundle '" + name + "' can't be loaded: " + e.Message); return null; }
            AssetBundle ab = new AssetBundle(name, baseDir);
            List<Action> fixups = new List<Action>();
            foreach (JsonData a in root["assets"]) { ab.sources.Add(a); ab.assets.Add(ab.Build(a, fixups)); }
            foreach (Action f in fixups) f();
            return ab;
        }

        Object Build(JsonData a, List<Action> fixups)
        {
            string type = (string)a["type"], aname = Str(a, "name", "");
            Object o;
            switch (type)
            {
                case "TextAsset":
                    o = new TextAsset(Has(a, "file") ? File.ReadAllBytes(Path.Combine(baseDir, (string)a["file"])) : System.Text.Encoding.UTF8.GetBytes(Str(a, "text", "")));
                    break;
                case "AudioClip":
                    o = AudioClip.Create(aname, (int)(Num(a, "length", 1f) * Num(a, "frequency", 44100f)), 1, (int)Num(a, "frequency", 44100f), false);
                    break;
                case "Texture2D": o = new Texture2D((int)Num(a, "width", 1f), (int)Num(a, "height", 1f)); break;
                case "Sprite":
                    Texture2D t = new Texture2D((int)Num(a, "width", 1f), (int)Num(a, "height", 1f)); t.name = aname;
                    o = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                    break;
                case "Shader": o = Shader.Load(aname); break;
                case "Material":
                    Material m = new Material(Shader.Find(Str(a, "shader", "Standard")));
                    if (Has(a, "props")) foreach (string k in a["props"].Keys) { JsonData v = a["props"][k]; if (v.IsArray) m.SetColor(k, (Color)Convert(v, typeof(Color), null, null)); else m.SetFloat(k, (float)Num(v)); }
                    o = m; break;
                case "AssetBundleManifest":
                    AssetBundleManifest man = new AssetBundleManifest();
                    foreach (string k in a["bundles"].Keys) { List<string> d = new List<string>(); foreach (JsonData x in a["bundles"][k]) d.Add((string)x); man.bundles[k] = d.ToArray(); }
                    o = man; break;
                case "GameObject":
                    GameObject go = BuildObject(a, null, fixups);
                    EngineLoop.roots.Remove(go);   // a prefab lives in the bundle, not in the scene
                    o = go; break;
                default: throw new InvalidDataException("unknown asset type " + type);
            }
            o.name = aname;
            return o;
        }

        GameObject BuildObject(JsonData a, GameObject root, List<Action> fixups)
        {
            GameObject go = new GameObject(Str(a, "name", "GameObject"), Has(a, "rect") && (bool)a["rect"]);
            if (root == null) root = go;
            go.layer = (int)Num(a, "layer", 0f);
            if (Has(a, "tag")) go.tag = (string)a["tag"];
            if (Has(a, "active")) go.SetActiveSilently((bool)a["active"]);
            if (Has(a, "position")) go.transform.localPosition = (Vector3)Convert(a["position"], typeof(Vector3), null, null);
            if (Has(a, "scale")) go.transform.localScale = (Vector3)Convert(a["scale"], typeof(Vector3), null, null);
            if (Has(a, "size")) ((RectTransform)go.transform).sizeDelta = (Vector2)Convert(a["size"], typeof(Vector2), null, null);
            if (Has(a, "children"))
                foreach (JsonData c in a["children"])
                {
                    GameObject child = BuildObject(c, root, fixups);
                    child.transform.SetParent(go.transform, false);
                }
            if (Has(a, "components"))
                foreach (JsonData c in a["components"])
                {
                    Type t = FindType((string)c["type"]);
                    Component comp = typeof(Transform).IsAssignableFrom(t) ? go.AddComponent(t) : go.AttachSilently(t);
                    if (!Has(c, "set")) continue;
                    JsonData set = c["set"];
                    GameObject r = root;
                    fixups.Add(() => { foreach (string k in set.Keys) SetMember(comp, k, set[k], r); });
                }
            return go;
        }

        void SetMember(object target, string member, JsonData value, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo fi = t.GetField(member, f);
                if (fi != null) { fi.SetValue(target, Convert(value, fi.FieldType, root, target)); return; }
                PropertyInfo pi = t.GetProperty(member, f);
                if (pi != null && pi.CanWrite) { pi.SetValue(target, Convert(value, pi.PropertyType, root, target)); return; }
            }
            throw new InvalidDataException(target.GetType().Name + " has no member " + member);
        }

        object Convert(JsonData v, Type type, GameObject root, object owner)
        {
            if (v == null) return null;
            if (type == typeof(string)) return (string)v;
            if (type == typeof(bool)) return (bool)v;
            if (type == typeof(int)) return (int)Num(v);
            if (type == typeof(float)) return (float)Num(v);
            if (type == typeof(double)) return Num(v);
            if (type.IsEnum) return v.IsString ? Enum.Parse(type, (string)v) : Enum.ToObject(type, (int)Num(v));
            if (type == typeof(Vector2)) return new Vector2((float)Num(v[0]), (float)Num(v[1]));
            if (type == typeof(Vector3)) return new Vector3((float)Num(v[0]), (float)Num(v[1]), v.Count > 2 ? (float)Num(v[2]) : 0f);
            if (type == typeof(Vector4)) return new Vector4((float)Num(v[0]), (float)Num(v[1]), (float)Num(v[2]), (float)Num(v[3]));
            if (type == typeof(Color)) return new Color((float)Num(v[0]), (float)Num(v[1]), (float)Num(v[2]), v.Count > 3 ? (float)Num(v[3]) : 1f);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList l = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (JsonData e in v) l.Add(Convert(e, et, root, owner));
                if (!type.IsArray) return l;
                Array arr = Array.CreateInstance(et, l.Count); l.CopyTo(arr, 0); return arr;
            }
            if (v.IsObject && Has(v, "asset"))
            {
                foreach (Object o in assets) if (o.name == (string)v["asset"] && type.IsInstanceOfType(o)) return o;
                throw new InvalidDataException("no asset " + (string)v["asset"]);
            }
            if (v.IsObject && Has(v, "ref"))
            {
                string p = (string)v["ref"];
                Transform tr = p.Length == 0 ? root.transform : root.transform.Find(p);
                if (tr == null) throw new InvalidDataException("no child " + p + " under " + root.name);
                if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(object)) return tr.gameObject;
                return tr.gameObject.GetComponent(type);
            }
            if (v.IsObject)
            {
                object o = Activator.CreateInstance(type);
                foreach (string k in v.Keys) SetMember(o, k, v[k], root);
                return o;
            }
            throw new InvalidDataException("cannot read " + v.ToJson() + " as " + type.Name);
        }

        internal static Type FindType(string name)
        {
            lock (types)
            {
                Type t;
                if (types.TryGetValue(name, out t)) return t;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
                    foreach (Type x in all) if (x != null && typeof(Component).IsAssignableFrom(x) && (x.Name == name || x.FullName == name)) { types[name] = x; return x; }
                }
                throw new InvalidDataException("unknown component " + name);
            }
        }

        static bool Has(JsonData d, string k) { return d.IsObject && ((IDictionary)d).Contains(k); }
        static string Str(JsonData d, string k, string def) { return Has(d, k) ? (string)d[k] : def; }
        static double Num(JsonData d, string k, float def) { return Has(d, k) ? Num(d[k]) : def; }
        static double Num(JsonData d) { return d.IsInt ? (int)d : d.IsLong ? (long)d : (double)d; }

        public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
        public Object LoadAsset(string assetName) { return LoadAsset(assetName, typeof(Object)); }
        // An asset whose object was destroyed is built anew, as the engine loads it again.
        public Object LoadAsset(string assetName, Type type)
        {
            int i = Find(Path.GetFileNameWithoutExtension(assetName ?? ""), type);
            if (i < 0) i = Find(assetName, type);
            if (i < 0) return null;
            if (assets[i].destroyed)
            {
                List<Action> fixups = new List<Action>();
                assets[i] = Build(sources[i], fixups);
                foreach (Action f in fixups) f();
            }
            return assets[i];
        }
        int Find(string assetName, Type type)
        {
            for (int i = 0; i < assets.Count; i++)
                if (type.IsInstanceOfType(assets[i]) && string.Equals(assets[i].name, assetName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object { return new AssetBundleRequest { asset = LoadAsset<T>(assetName) }; }
        public AssetBundleRequest LoadAssetAsync(string assetName, Type type) { return new AssetBundleRequest { asset = LoadAsset(assetName, type) }; }
        public Object[] LoadAllAssets() { return assets.ToArray(); }
        public T[] LoadAllAssets<T>() where T : Object { List<T> l = new List<T>(); foreach (Object o in assets) if (o is T) l.Add((T)o); return l.ToArray(); }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { allAssets = LoadAllAssets() }; }
        /// <summary>
        /// Gives lower-cased asset names only. Unity instead gives lower-cased project paths with
        /// extensions, such as assets/ui/panel.prefab.
        /// </summary>
        public string[] GetAllAssetNames() { List<string> l = new List<string>(); foreach (Object o in assets) l.Add(o.name.ToLowerInvariant()); return l.ToArray(); }
        /// <summary>
        /// Loads the asset to answer, rebuilding it if it was destroyed, whereas Unity's Contains
        /// only checks the name.
        /// </summary>
        public bool Contains(string n) { return LoadAsset(n) != null; }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in assets) o.destroyed = true;
            assets.Clear();
            sources.Clear();
            destroyed = true;
        }
    }
}
