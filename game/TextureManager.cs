/*
 * Textures loaded from asset bundles by path, cached and shared: each LoadTexture returns a
 * TextureLoadInfo that is answered once the bundle is in (at once when it is cached), with the
 * bundle's texture and a sprite over the whole of it; a failed load answers null
 * textures. Disposing the info drops its callback and its hold on the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TextureLoadInfo : IDisposable
{
    public string url;
    public bool done;
    public Action<Texture, Sprite> callback;

    public void Dispose()
    {
        callback = null;
        Singleton<TextureManager>.Instance.Release(this);
    }
}

public class TextureCache
{
    public Texture mainTexture;
    public Sprite mainSprite;
    public int refCount;
    public bool loaded;
    public readonly List<TextureLoadInfo> waiting = new List<TextureLoadInfo>();
}

public class TextureManager
{
    private readonly Dictionary<string, TextureCache> mCaches = new Dictionary<string, TextureCache>();

    public TextureCache GetTextureCache(string url)
    {
        TextureCache cache;
        mCaches.TryGetValue(url, out cache);
        return cache;
    }

    public TextureLoadInfo LoadTexture(string url, Action<Texture, Sprite> callback)
    {
        TextureLoadInfo info = new TextureLoadInfo { url = url, callback = callback };
        TextureCache cache = GetTextureCache(url);
        if (cache == null)
        {
            cache = new TextureCache();
            mCaches[url] = cache;
            cache.waiting.Add(info);
            cache.refCount++;
            LoadTaskItem task = SingletonMonoBehaviour<LoaderManager>.Instance.Load(url, (ab, args) => OnLoaded(cache, ab));
            task.loadFromCacheOrWebServer = BaseSettings.allowLoadFromWebServer;
            return info;
        }
        cache.refCount++;
        if (cache.loaded)
        {
            Answer(info, cache);
        }
        else
        {
            cache.waiting.Add(info);
        }
        return info;
    }

    private void OnLoaded(TextureCache cache, LoadedAssetBundle ab)
    {
        Texture2D texture = ab != null ? ab.LoadAsset<Texture2D>(ab.assetName) : null;
        cache.mainTexture = texture;
        if (texture != null)
        {
            cache.mainSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            cache.mainSprite.name = texture.name;
        }
        cache.loaded = true;
        List<TextureLoadInfo> waiting = new List<TextureLoadInfo>(cache.waiting);
        cache.waiting.Clear();
        foreach (TextureLoadInfo info in waiting)
        {
            Answer(info, cache);
        }
    }

    private void Answer(TextureLoadInfo info, TextureCache cache)
    {
        info.done = true;
        if (info.callback != null)
        {
            info.callback(cache.mainTexture, cache.mainSprite);
        }
    }

    public void Release(TextureLoadInfo info)
    {
        TextureCache cache = GetTextureCache(info.url);
        if (cache != null && cache.refCount > 0 && --cache.refCount == 0)
        {
            mCaches.Remove(info.url);
        }
    }
}
