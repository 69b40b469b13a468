/*
 * Builds relative asset bundle paths for fixed resources, atlases and sounds, and rewrites CDN
 * URLs through a replacement table or a backup domain. It also registers the bundles shared across
 * the game. Init must run first: it fills the path fields and then calls SetCommonAssetBundles,
 * which reads FontPath and ShaderPath. SetCommonAssetBundles may wrap bundles the update screen
 * already loaded, so they are not loaded twice. GameEngineModule.OnInit calls Init after SDK.Init,
 * since the Android branch queries the SDK.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class ResUrl
{
    //资源后缀
    public static string Endfix = ".ab";

    public static string UIRootPath;
    public static string LuaFilePrePath;
    public static string ShadowPath;
    public static string ConfigPath;
    public static string ShaderPath;
    public static string CurvePath;
    public static string LuaListFileResPath32;
    public static string LuaListFileResPath64;
    public static string FontPath;
    public static string MainviewPath;
    public static string UITemplatePath;

    //-----------CDN映射配置-----------
    public static Dictionary<string, string> urlMappings;
    public static void Init()
    {
        // Each path is its pieces joined in order with no separator, so UIRootPath becomes
        // "ui/uiroot.ab". LuaFilePrePath is a folder prefix rather than a bundle.
        CurvePath = string.Format("{0}{1}{2}", "cur", "veassets", ".ab");
        ConfigPath = string.Format("{0}{1}{2}", "da", "ta", ".ab");
        ShaderPath = string.Format("{0}{1}{2}", "sha", "der", ".ab");
        ShadowPath = string.Format("{0}{1}{2}{3}", "others","/", "actor", "_shadow.ab");
        UIRootPath = string.Format("{0}{1}{2}", "ui/ui", "root", ".ab");
        LuaFilePrePath = string.Format("{0}{1}{2}", "/Script", "sLu", "a/");
        LuaListFileResPath32 = string.Format("{0}{1}{2}", "l", "ua", "32.ab");
        LuaListFileResPath64 = string.Format("{0}{1}{2}", "l", "ua", "64.ab");
        FontPath = string.Format("{0}{1}{2}{3}", "fonts", "/", "fzy", "4jw.ab");
        MainviewPath = string.Format("{0}{1}{2}{3}", "ui/prefab", "/", "mainview", "mainview.ab");
        UITemplatePath = string.Format("{0}{1}{2}{3}", "ui", "temp", "late", ".ab");

        SetCommonAssetBundles();
    }
    
    //获取UI资源路径
    public static string GetAtlasPath(string atlasName)
    {
        // For "common_atlas" this gives the same path that is registered as a shared bundle below.
        return string.Format("ui/uiatlas/{0}.ab", atlasName);
    }

    //获取Sound资源路径
    public static string GetSoundAB(string soundName)
    {
        return string.Format("sounds/{0}.ab", soundName);
    }

    public static string GetMousicAB(string soundName)
    {
        // Music bundles sit in a music subfolder under the sound bundles.
        return string.Format("sounds/music/{0}.ab", soundName);
    }

    //-----------CDN映射配置-----------

    /// <summary>
    /// 替换资源路径
    /// </summary>
    public static void SetUrlMapping(string path, string replacePath)
    {
        if (urlMappings == null)
        {
            urlMappings = new Dictionary<string, string>();
        }
        // A later call with the same path overwrites its replacement.
        urlMappings[path] = replacePath;
    }

    /// <summary>
    /// 替换CDN路径（方便cdn迁移）
    /// </summary>
    public static string MappingUrl(string path)
    {
        if (urlMappings != null)
        {
            foreach (var pair in urlMappings)
            {
                // The first key found in dictionary order wins, and every occurrence of it is
                // replaced. A path that already contains the replacement is left alone, so a
                // replacement that contains its own key is not applied twice.
                if (path.Contains(pair.Key) && !path.Contains(pair.Value))
                {
                    return path.Replace(pair.Key, pair.Value);
                }
            }
        }
        return path;
    }

    //-----------CDN路由处理-----------
    public static string GetBackupCdnUrl(string sourceUrl,bool useBackup)
    {
        if(useBackup && sourceUrl.StartsWith("http://game-cdnres")){
            // Everything after the first ".com" (its index plus 4 characters) is kept and appended
            // to the backup domain from app config, so that value supplies the scheme and host.
            // With no backup domain configured, or no ".com" in the source, the source URL is
            // returned.
            int index = sourceUrl.IndexOf(".com") + 4;
            string backupCdnDomain = ApplicationConfig.GetAppConfig("CdnDomainBackup");
            if (!string.IsNullOrEmpty(backupCdnDomain) && index > 3)
            {
                string backupCdnUrl = sourceUrl.Substring(index);
                return backupCdnDomain + backupCdnUrl;
            }
        }
        
        return sourceUrl;
    }
    
    //-----------设置共享资源包-----------
    private static void SetCommonAssetBundles() 
    {
        
        // Shared bundles: the font, the common and main atlases, and the shaders.
        AssetBundleManager.SetCommonAssetBundle(FontPath);
        AssetBundleManager.SetCommonAssetBundle("ui/uiatlas/common_atlas.ab");
        AssetBundleManager.SetCommonAssetBundle("ui/uiatlas/main_atlas.ab");
        AssetBundleManager.SetCommonAssetBundle(ShaderPath);
        
        string platformSufix = "";
        string loadingBg = string.Format("ui/textures/loadingbg/{0}{1}{2}", "loadingbg", platformSufix, ".ab"); 
        // 如果是安卓启动，update资源来不及加载，先设置一下版本1的公共aseetbundle，避免出现重复加载资源
        if (Application.platform == RuntimePlatform.Android)
        {
            // On a new-version Android start, the loading-background and font bundles that
            // GameUpdateUI already loaded are wrapped so the manager reuses them instead of
            // loading them again.
            if (SDK.Instance.CallReturn("NewVersion") == "1")
            {
                AssetBundle assetBundle = null;
                GameUpdateUI.Instance.mLoadingAssetBundles.TryGetValue(loadingBg, out assetBundle);
                LoadedAssetBundle lab;
                // The loading background gets an entry only when GameUpdateUI loaded it; the font
                // entry is created either way, possibly with a null bundle.
                if (assetBundle != null)
                {
                    lab = AssetBundleManager.CreateSimulateAssetBundle(loadingBg);
                    lab.assetBundle = assetBundle;
                }
                GameUpdateUI.Instance.mLoadingAssetBundles.TryGetValue(FontPath, out assetBundle);
                lab = AssetBundleManager.CreateSimulateAssetBundle(FontPath);
                lab.assetBundle = assetBundle;
            }
            else
            {
                // Otherwise both get simulate entries with no bundle attached.
                AssetBundleManager.CreateSimulateAssetBundle(loadingBg);
                AssetBundleManager.CreateSimulateAssetBundle(FontPath);
            }
        }
        else if (GameUpdateUI.Instance.mLoadingAssetBundles != null)
        {

            // Off Android the same reuse runs, but only if GameUpdateUI has a loaded-bundle table.
            AssetBundle assetBundle = null;
            GameUpdateUI.Instance.mLoadingAssetBundles.TryGetValue(loadingBg, out assetBundle);
            LoadedAssetBundle lab;
            if (assetBundle != null)
            {
                lab = AssetBundleManager.CreateSimulateAssetBundle(loadingBg);
                lab.assetBundle = assetBundle;
            }
            GameUpdateUI.Instance.mLoadingAssetBundles.TryGetValue(FontPath, out assetBundle);
            lab = AssetBundleManager.CreateSimulateAssetBundle(FontPath);
            lab.assetBundle = assetBundle;
        }
    }
}
