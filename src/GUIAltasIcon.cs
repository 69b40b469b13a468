/*
 * Shows a named sprite from an asset bundle on the attached Image. Loaded bundles are cached in a
 * static dictionary keyed by bundle URL and shared by every instance, so once any icon has loaded
 * a bundle, later icons read sprites from it immediately. Otherwise a load is started, and when it
 * completes the sprite named by the latest SetIcon call is applied.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
/*
* Icon显示控件
* 图集类图片：先判断是否加载图集，加载图集之后，setSprite
*/

public class GUIAltasIcon : MonoBehaviour
{
    public string assetbundleUrl;
    static Dictionary<string, LoadedAssetBundle> bundles = new Dictionary<string, LoadedAssetBundle>();
    private string _spName;

    private Image mIcon;
    private void Awake()
    {
        mIcon = GetComponent<Image>();
    }
    public void SetIcon(string spName)
    {
        if (mIcon == null)
        {
            mIcon = GetComponent<Image>();
            if (mIcon==null)
            {
                return;
            }            
        }
    
        // An empty name only hides the object; the remembered name is kept, so setting that same
        // name again afterwards shows the old sprite without reloading.
        if (string.IsNullOrEmpty(spName))
        {
            GameUtility.SetActiveSelf(mIcon.gameObject, false);
        }
        else
        {           
            GameUtility.SetActiveSelf(mIcon.gameObject, true);
            mIcon.enabled = true;
            // An unchanged name reuses the current sprite.
            if (_spName!=spName)
            {
                _spName = spName;
                if (bundles.ContainsKey(assetbundleUrl))
                {
                    Sprite sp = bundles[assetbundleUrl].LoadAsset<Sprite>(spName);
                    mIcon.sprite = sp;
                    mIcon.enabled = true;
                }
                else
                {
                    LoadBundle();
                }
            }                                    
        }        
    }

    private void LoadBundle()
    {       
        // Each call made while the bundle is still absent starts another load; completion reads
        // _spName, so only the most recently requested sprite is shown.
        if (!bundles.ContainsKey(assetbundleUrl))
        {
            LoadTaskItem loadTask = SingletonMonoBehaviour<LoaderManager>.Instance.Load(assetbundleUrl, DownLoadComplete, null, 0);
            //强制从本地或者从服务器下载
            loadTask.loadFromCacheOrWebServer = BaseSettings.allowLoadFromWebServer;
        }        
    }
    
    private void DownLoadComplete(LoadedAssetBundle ab, object userData)
    {
        AssetBundleManager.ReferenceAssetBundle(assetbundleUrl);
        if (ab != null )
        {
            // On success the bundle is cached for all instances of this component.
            bundles[assetbundleUrl] = ab;
            Sprite sp = ab.LoadAsset<Sprite>(_spName);
            mIcon.sprite = sp;
            mIcon.enabled = true;
        }
    }
}
