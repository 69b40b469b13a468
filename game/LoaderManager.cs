/*
 * Loads asset bundles by relative path, from the download cache (cacheRootPath) first and then the
 * shipped bundles (streamingAssetsPath). Initialize reads the manifest so that a bundle's
 * dependencies load before it. Each Load runs as a coroutine: it starts on the next frame, loads the
 * bundles one at a time, reports progress, calls the item callback per bundle and the complete
 * callback at the end. A bundle that is not there is logged and handed on as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LoaderManager : SingletonMonoBehaviour<LoaderManager>
{
    public const string ManifestName = "assetbundles";
    AssetBundleManifest mManifest;

    public IEnumerator Initialize()
    {
        yield return null;
        string path = FindFile(ManifestName);
        AssetBundle ab = path == null ? null : AssetBundle.LoadFromFile(path);
        if (ab == null)
        {
            GLogger.Error("AssetBundleManifest not found: {0}", ManifestName);
            yield break;
        }
        mManifest = ab.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
    }

    static string FindFile(string relative)
    {
        foreach (string root in new[] { ApplicationConfig.cacheRootPath, Application.streamingAssetsPath })
        {
            string p = Path.Combine(root, relative);
            if (File.Exists(p)) return p;
        }
        return null;
    }

    public LoadTaskItem Load(string url, Action<LoadedAssetBundle, object> complete, object userData = null, int priority = 0)
    {
        LoadTaskItem item = new LoadTaskItem { onComplete = complete, userData = userData };
        item.urls.Add(url);
        StartCoroutine(Run(item));
        return item;
    }

    public LoadTaskItem Load(List<string> urls, Action<LoadedAssetBundle, object> complete, Action<LoadedAssetBundle, object> itemLoaded)
    {
        LoadTaskItem item = new LoadTaskItem { onComplete = complete, onItemLoaded = itemLoaded };
        item.urls.AddRange(urls);
        StartCoroutine(Run(item));
        return item;
    }

    IEnumerator Run(LoadTaskItem item)
    {
        yield return null;
        LoadedAssetBundle last = null;
        for (int i = 0; i < item.urls.Count; i++)
        {
            if (item.disposed) yield break;
            last = LoadNow(item.urls[i]);
            item.ReportProgress((i + 1) / (float)item.urls.Count);
            if (item.onItemLoaded != null && last != null) item.onItemLoaded(last, item.userData);
            yield return null;
        }
        if (item.onComplete != null) item.onComplete(item.urls.Count == 1 ? last : null, item.userData);
    }

    LoadedAssetBundle LoadNow(string url)
    {
        LoadedAssetBundle lab = AssetBundleManager.GetLoadedAssetBundle(url);
        if (lab != null) return lab;
        if (mManifest != null)
            foreach (string dep in mManifest.GetAllDependencies(url)) LoadNow(dep);
        string path = FindFile(url);
        AssetBundle ab = path == null ? null : AssetBundle.LoadFromFile(path);
        if (ab == null)
        {
            GLogger.Error("LoaderManager: bundle not found {0}", url);
            return null;
        }
        lab = AssetBundleManager.CreateSimulateAssetBundle(url);
        lab.assetBundle = ab;
        return lab;
    }

    public void Destroy()
    {
        StopAllCoroutines();
        AssetBundleManager.UnloadAll();
    }
}
