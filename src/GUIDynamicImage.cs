/*
 * Shows a TextureManager sprite on the attached Image. Load requests a path and keeps the returned
 * load handle, disposing the previous handle when the path changes. OnSpriteLoaded applies the
 * sprite, optionally resizes the image, and then calls loadComplete. A result that arrives before
 * Awake is ignored because mImage is still unset, so Awake applies the cached texture itself when
 * the load is already done.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent (typeof(Image))]
public class GUIDynamicImage : MonoBehaviour
{
    protected Image mImage;
    public bool setNativeSize = true;
    public bool initHide = true;
	public bool keepAspect = false;
	public Action loadComplete;
    
    private string _path;
    private TextureLoadInfo loadInfo ;
    private void Awake()
    {
        mImage = GetComponent<Image>();
        // With initHide set, the image stays disabled until a non-null sprite arrives.
        mImage.enabled = !initHide;
		if(loadInfo!=null && loadInfo.done){
			var texture = Singleton<TextureManager>.Instance.GetTextureCache(loadInfo.url);
			OnSpriteLoaded(texture.mainTexture, texture.mainSprite);
		}
    }

	void OnDestroy(){
        ClearTextureCache();
    }

    /// <summary>
    /// Also drops loadComplete, so nothing is called back for a load on a destroyed image.
    /// </summary>
    private void ClearTextureCache()
    {
        if (loadInfo != null)
        {
            loadInfo.Dispose();
            loadInfo = null;
        }
        mImage.sprite = null;
        _path = string.Empty;
		loadComplete = null;
    } 

    public void Load(string path)
    {
        // Repeating the current path does nothing, and the existing request and sprite are kept.
        if (_path != path)
        {
            if (loadInfo != null)
            {
                loadInfo.Dispose();
                loadInfo = null;
            }
            _path = path;
            loadInfo = Singleton<TextureManager>.Instance.LoadTexture(path,OnSpriteLoaded);
        }
    }
	//第一次加载和之后的加载调用
    private void OnSpriteLoaded(Texture texture, Sprite sprite)
    {
        if (mImage != null)
        {
            mImage.sprite = sprite;
			// Keeps the current width and sets height to width divided by the texture's aspect;
			// for example, a width of 200 with a 400x200 texture gives a height of 100.
			if(keepAspect&&sprite!=null&&sprite.texture.height>0&&sprite.texture.width>0){
				float aspect = (float)sprite.texture.width/(float)sprite.texture.height;
				mImage.rectTransform.sizeDelta = new Vector2(mImage.rectTransform.sizeDelta.x, mImage.rectTransform.sizeDelta.x/aspect)
;
			}
			if(sprite!=null){
				mImage.enabled = true;
			}
            // SetNativeSize runs after the keepAspect resize, so when both are on, the native size
            // wins.
            if(setNativeSize)
                mImage.SetNativeSize();
			if(loadComplete!=null){
				loadComplete();
			}
        }
    }
}
