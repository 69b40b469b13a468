/*
 * One load request: the bundles it asks for, its callbacks and its progress event. Dispose drops
 * the callbacks so a finished load calls nobody.
 */
using System;
using System.Collections.Generic;

public class LoadTaskItem : IDisposable
{
    public readonly List<string> urls = new List<string>();
    public Action<LoadedAssetBundle, object> onComplete;
    public Action<LoadedAssetBundle, object> onItemLoaded;
    public object userData;
    /// <summary>Let the loader fetch bundles that are not on disk from the CDN.</summary>
    public bool loadFromCacheOrWebServer;
    public bool disposed;
    public event Action<float> OnAssetLoadProgress;

    public void ReportProgress(float p)
    {
        if (!disposed && OnAssetLoadProgress != null) OnAssetLoadProgress(p);
    }

    public void Dispose()
    {
        disposed = true;
        onComplete = null;
        onItemLoaded = null;
        OnAssetLoadProgress = null;
    }
}
