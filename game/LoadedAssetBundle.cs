/*
 * A bundle that the loader holds, under the relative path that it was asked for by.
 */
using UnityEngine;

public class LoadedAssetBundle
{
    public string assetBundleName;
    public AssetBundle assetBundle;
    public int referencedCount;

    public LoadedAssetBundle(string name)
    {
        assetBundleName = name;
    }

    public bool isDone { get { return assetBundle != null; } }

    /// <summary>Name of the bundle's first asset, the one a single-asset bundle holds.</summary>
    public string assetName
    {
        get
        {
            Object[] all = assetBundle == null ? new Object[0] : assetBundle.LoadAllAssets();
            return all.Length > 0 ? all[0].name : string.Empty;
        }
    }

    public T GetAsset<T>() where T : Object
    {
        if (assetBundle == null) return null;
        T[] all = assetBundle.LoadAllAssets<T>();
        return all.Length > 0 ? all[0] : null;
    }

    public T LoadAsset<T>(string name) where T : Object
    {
        return assetBundle == null ? null : assetBundle.LoadAsset<T>(name);
    }
}
