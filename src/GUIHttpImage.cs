/*
 * Shows an image in a RawImage, either from an http: URL fetched with WWW in a coroutine or from
 * any other path loaded through TextureManager. LoadWWW ignores empty or unchanged URLs. A failed
 * load clears mUrl so that the same URL can be tried again. loadComplete is called only on the
 * TextureManager path.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GUIHttpImage : MonoBehaviour
{  
   [HideInInspector]
   public RawImage rawImage;
   public bool initHide = true;
   [HideInInspector]
   public bool setNativeSize = false;
   public Action loadComplete;//加载完图片调用的函数
   protected string mUrl;
   TextureLoadInfo loadInfo;
   Texture2D wwwTexture;//the last http download's texture, which this component destroys

    public string url{
        get{return mUrl;}
    }

    void Awake()
    {
        rawImage = GetComponent<RawImage>();
        // With initHide set, the RawImage stays disabled until a texture arrives.
        rawImage.enabled = !initHide;
        // A TextureManager load that finished before Awake found no RawImage, so the cached result
        // is applied here.
        if(loadInfo!=null&&loadInfo.done){
            var texture = Singleton<TextureManager>.Instance.GetTextureCache(loadInfo.url);
			DownLoadComplete(texture.mainTexture,texture.mainSprite);
        }
    }

    void OnDestroy()
    {
       ClearTextureCache();        
    }

    private void ClearTextureCache(){

        if (loadInfo!=null)
        {
            loadInfo.Dispose();
            loadInfo = null;
        }

        rawImage.texture = null;       
        if (wwwTexture != null)
            Destroy(wwwTexture);
        mUrl = string.Empty;
		loadComplete = null;
    } 
    

    /// <summary>
    /// 加载www网络图片
    /// </summary>
    public void LoadWWW(string url)
    {
        if (!string.IsNullOrEmpty(url) && mUrl != url)
        {        
			mUrl = url;
			// Only URLs starting with "http:" go to WWW; "https:" does not match that prefix, so
			// those URLs go to TextureManager.
			if (url.StartsWith("http:")){
				// A local load still pending would otherwise answer over the download.
				if (loadInfo != null)
					loadInfo.Dispose();
				loadInfo = null;
				CoroutineManager.Instance.StartCoroutine(StartWWWLoad(url));
			}else{
				LoadLocal();
			}
        }
    }
	
    protected IEnumerator StartWWWLoad(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        // A download that a newer url, or the component's destruction, has overtaken is dropped.
        if (url != mUrl)
        {
            www.Dispose();
            yield break;
        }
        if (string.IsNullOrEmpty(www.error))
        {
            if (wwwTexture != null)
                Destroy(wwwTexture);
            rawImage.texture = wwwTexture = www.texture;
            rawImage.enabled = true;
            if(setNativeSize)
                rawImage.SetNativeSize();
            //释放ab包内存
            if (www.assetBundle != null)
                www.assetBundle.Unload(false);
        }
        else
        {
            mUrl=string.Empty;
            GLogger.Error("Load icon error:" + www.error);
        }
		www.Dispose();
    }

    protected void LoadLocal()
    {
        // Reads the url property, which is the mUrl that LoadWWW has just set.
        if (!string.IsNullOrEmpty(url))
        {
            if (loadInfo != null)
            {
                loadInfo.Dispose();
                loadInfo = null;
            }
            loadInfo = Singleton<TextureManager>.Instance.LoadTexture(url, DownLoadComplete);
        }
    }

	private void DownLoadComplete(Texture tex,Sprite sp)
    {
        if (rawImage != null)
        {
            // A null texture clears mUrl so that a later request for the same path is not skipped;
            // loadComplete fires in either case.
            if (tex != null)
            {
                rawImage.texture = tex;
                rawImage.enabled = true;
                if(setNativeSize)
                    rawImage.SetNativeSize();
            }
			else
			{
				mUrl = string.Empty;
			}
            if(loadComplete!=null){
				loadComplete();
			}
        }
    }
}
