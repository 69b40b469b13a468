/*
 * The table of loaded bundles by relative path. Common bundles stay loaded when the others are
 * unloaded; a simulate entry stands for a bundle that was loaded elsewhere (the update screen).
 */
using System.Collections.Generic;

public class AssetBundleManager
{
    static readonly Dictionary<string, LoadedAssetBundle> loaded = new Dictionary<string, LoadedAssetBundle>();
    static readonly HashSet<string> common = new HashSet<string>();

    public static void SetCommonAssetBundle(string path)
    {
        common.Add(path);
    }

    public static LoadedAssetBundle CreateSimulateAssetBundle(string path)
    {
        LoadedAssetBundle lab;
        if (!loaded.TryGetValue(path, out lab)) loaded[path] = lab = new LoadedAssetBundle(path);
        return lab;
    }

    public static LoadedAssetBundle GetLoadedAssetBundle(string path)
    {
        LoadedAssetBundle lab;
        loaded.TryGetValue(path, out lab);
        return lab != null && lab.isDone ? lab : null;
    }

    public static void ReferenceAssetBundle(string path)
    {
        LoadedAssetBundle lab;
        if (loaded.TryGetValue(path, out lab)) lab.referencedCount++;
    }

    /// <summary>Unloads every bundle that is not common.</summary>
    public static void UnloadAll()
    {
        foreach (string path in new List<string>(loaded.Keys))
        {
            if (common.Contains(path)) continue;
            if (loaded[path].assetBundle != null) loaded[path].assetBundle.Unload(false);
            loaded.Remove(path);
        }
    }
}
