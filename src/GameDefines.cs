/*
 * Provides fixed build flags for an Android release build, a name map loaded lazily from the
 * Resources asset "map", and a table of supported function names filled during static
 * initialization.
 */
using UnityEngine;
using System.Collections.Generic;
public class GameDefines
{
    public static bool RELEASE_VERSION { get { return true; } }
    public static bool DEBUG_VERSION { get { return false; } }
    public static bool UNITY_5 { get { return true; } }
    public static bool UNITY_EDITOR { get { return false; } }
    public static bool UNITY_IPHONE { get { return false; } }
    public static bool UNITY_IOS { get { return false; } }
    public static bool UNITY_ANDROID { get { return true; } }
    public static bool SKILL_EDITOR { get { return false; } }
    public static bool STORY_EDITOR { get { return false; } }
    public static bool UNITY_STANDALONE { get { return false; } }
    public static bool IS_BJM { get { return ApplicationConfig.isOApp; } }
    static bool hasInit = false;
    static void InitNamesDict()
    {
        changeNameDict = new Dictionary<string, string>();
        // Without the asset the map stays empty, so every name maps to itself.
        TextAsset f = Resources.Load<TextAsset>("map");
        if (f != null)
        {
            changeNameDict = AppTools.ParseKeyValue(f.text);
        }
    }
    static Dictionary<string, string> changeNameDict;
    public static string GetNewClassName(string name)
    {
        if (!hasInit)
        {
            InitNamesDict();
            hasInit = true;
        }
        string newName;
        // Names that are absent, or mapped to an empty value, come back unchanged.
        changeNameDict.TryGetValue(name, out newName);
        if (string.IsNullOrEmpty(newName))
            return name;
        return newName;
    }

    /// <summary>
    /// This initializer runs during static initialization; methods has no initializer of its own,
    /// so the table built here is kept.
    /// </summary>
    private static bool initSupports = InitSupportFuncs();
    private static Dictionary<string, bool> methods;
    public static bool InitSupportFuncs()
    {
        methods = new Dictionary<string, bool>();
        methods[""] = true;
        return true;
    }
    public static bool IsSupportFunc(string methodName)
    {
        // Only names stored with true count. The table holds a single entry, so any other name
        // returns false.
        return methods != null && methods.ContainsKey(methodName)
            && methods[methodName];
    }
}
