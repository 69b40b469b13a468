/*
 * Puts a texture, loaded by URL through TextureManager, on the _MainTex slot of this renderer's
 * own material: SetMainTex starts the load and OnTextureLoaded applies the result.
 */
using UnityEngine;

public class ShaderTextureSetter : MonoBehaviour
{
    protected Material mMainMaterial;
    protected string mUrl;

    TextureLoadInfo mTexLoadInfo;


    void Awake()
    {
        Renderer renderer = GetComponent<Renderer>();
        // Renderer.material gives a per-renderer instance, so setting its texture leaves the
        // shared material untouched.
        mMainMaterial = renderer.material;

        if (mTexLoadInfo != null && mTexLoadInfo.done)
        {
            var cache = Singleton<TextureManager>.Instance.GetTextureCache(mTexLoadInfo.url);
            OnTextureLoaded(cache.mainTexture, cache.mainSprite);
        }
    }


    void OnDestroy()
    {
        ReleaseTexture();
        // The renderer's own material copy taken in Awake goes with the object.
        Destroy(mMainMaterial);
    }


    void ReleaseTexture()
    {
        if (mTexLoadInfo != null)
        {
            mTexLoadInfo.Dispose();
            mTexLoadInfo = null;
        }

        mUrl = string.Empty;
    }


    public string url
    {
        get { return mUrl; }
    }


    public void SetMainTex(string url)
    {
        // A repeat request for the current URL is ignored, and any earlier load is disposed before
        // the new one starts.
        if (string.IsNullOrEmpty(url) || (mUrl == url))
            return;
        mUrl = url;
        if (!string.IsNullOrEmpty(url))
        {
            if (mTexLoadInfo != null)
            {
                mTexLoadInfo.Dispose();
                mTexLoadInfo = null;
            }
            mTexLoadInfo = Singleton<TextureManager>.Instance.LoadTexture(
                url,
                OnTextureLoaded);
        }
    }

    void OnTextureLoaded(Texture tex, Sprite sp)
    {
        if (mMainMaterial != null)
        {
            if (tex != null)
            {
                mMainMaterial.SetTexture("_MainTex", tex);
            }
            else
            {
                // Clearing the URL after a failed load lets the same URL pass the check in
                // SetMainTex again.
                mUrl = string.Empty;
            }
        }
    }
}
