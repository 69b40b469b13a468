/*
 * Holds the Lua script bytes of the Lua bundle by module name ("XGame.LuaStart"). GetLuaBytes
 * hands a module to the require loader and marks it used; RemoveUsedLuaBytes drops the used ones
 * after start-up, RemoveAllLuaBytes drops everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class LuaFileManager : Singleton<LuaFileManager>
{
    readonly Dictionary<string, byte[]> luaBytes = new Dictionary<string, byte[]>();
    readonly HashSet<string> used = new HashSet<string>();

    public void Init(LoadedAssetBundle ab)
    {
        if (ab == null || ab.assetBundle == null) return;
        foreach (TextAsset t in ab.assetBundle.LoadAllAssets<TextAsset>())
            luaBytes[t.name.Replace('/', '.').ToLowerInvariant()] = t.bytes;
        GLogger.Info("LuaFileManager: {0} scripts from {1}", luaBytes.Count, ab.assetBundleName);
    }

    public byte[] GetLuaBytes(string name)
    {
        string key = name.Replace('/', '.').ToLowerInvariant();
        byte[] bytes;
        if (!luaBytes.TryGetValue(key, out bytes))
        {
            GLogger.Error("lua file not found: {0}", name);
            return null;
        }
        used.Add(key);
        return bytes;
    }

    public void RemoveUsedLuaBytes()
    {
        foreach (string key in used) luaBytes.Remove(key);
        used.Clear();
    }

    public void RemoveAllLuaBytes()
    {
        luaBytes.Clear();
        used.Clear();
    }
}
