/*
 * The game's configuration data. InitAppRawText reads the raw key=value text that ships with the
 * app (Resources "apprawtext"); Init takes the data bundle once the loader has it, and
 * LoadMapConfigs gives a scene's path-finding data, the bundle's text asset "map_<sceneID>".
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfigManager : Singleton<ConfigManager>
{
    AssetBundle mData;
    public Dictionary<string, string> appRawText = new Dictionary<string, string>();

    public void InitAppRawText()
    {
        TextAsset text = Resources.Load<TextAsset>("apprawtext");
        if (text != null) appRawText = AppTools.ParseKeyValue(text.text);
    }

    public void Init()
    {
        LoadedAssetBundle lab = AssetBundleManager.GetLoadedAssetBundle(ResUrl.ConfigPath);
        mData = lab == null ? null : lab.assetBundle;
        GLogger.Info("ConfigManager init: {0}", mData == null ? "no data bundle" : mData.GetAllAssetNames().Length + " assets");
    }

    public byte[] LoadMapConfigs(string sceneID)
    {
        TextAsset map = mData == null ? null : mData.LoadAsset<TextAsset>("map_" + sceneID);
        if (map == null)
        {
            GLogger.Error("map config not found: {0}", sceneID);
            return new byte[0];
        }
        return map.bytes;
    }
}
