/*
 * The app's settings, read once from app.cfg ("key=value" lines) in the program folder, and the
 * local resource list kept under cacheRootPath/reslist.txt: loaded on first use, changed through
 * AddItem/RemoveItem and written back when marked dirty, and by UpdateLocalResList with the new
 * numbers, so a run that fails or is cancelled keeps the entries it verified and removed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class ApplicationConfig
{
    static Dictionary<string, string> settings;
    static ResList mLocalResList;

    static Dictionary<string, string> Settings
    {
        get
        {
            if (settings == null)
                settings = AppTools.ParseKeyValue(AppTools.FileToString(Path.Combine(AppContext.BaseDirectory, "app.cfg")));
            return settings;
        }
    }

    public static string GetAppConfig(string key)
    {
        string value;
        return Settings.TryGetValue(key, out value) ? value : string.Empty;
    }

    static int GetInt(string key, int def)
    {
        int v;
        return int.TryParse(GetAppConfig(key), out v) ? v : def;
    }

    public static bool isTestApp { get { return GetAppConfig("TestApp") == "true"; } }
    public static bool isOApp { get { return GetAppConfig("OApp") == "true"; } }
    public static bool hasNewAppVersion { get; set; }
    public static int ResolutionW { get { return GetInt("ResolutionW", 1280); } }
    public static int ResolutionH { get { return GetInt("ResolutionH", 720); } }
    public static string cdnResPatchUrl { get { return GetAppConfig("CdnResPatchUrl"); } }

    public static string cacheRootPath
    {
        get
        {
            string p = GetAppConfig("CacheRootPath");
            return string.IsNullOrEmpty(p) ? Application.persistentDataPath : p;
        }
    }

    public static VersionCode appVersion
    {
        get
        {
            string v = GetAppConfig("AppVersion");
            return string.IsNullOrEmpty(v) ? null : VersionCode.Create(v);
        }
    }

    /// <summary>Name of the resource list file on the CDN.</summary>
    public static string GetServerResListUrl(bool ext)
    {
        return ext ? "reslist_ext.txt" : "reslist.txt";
    }

    /// <summary>Adds the version as a query value so caches between here and the CDN are skipped.</summary>
    public static string ModifyUrl(string url, string version)
    {
        if (string.IsNullOrEmpty(version)) return url;
        return url + (url.Contains("?") ? "&" : "?") + "v=" + version;
    }

    public static void SendNPlayerLog(int code, string msg)
    {
        BaseLogger.Info("NPlayerLog {0} {1}", code, msg);
    }

    static string LocalResListPath { get { return cacheRootPath + "/reslist.txt"; } }

    public static ResList localResList
    {
        get
        {
            if (mLocalResList == null)
            {
                mLocalResList = new ResList();
                mLocalResList.ReadByText(AppTools.FileToString(LocalResListPath));
            }
            return mLocalResList;
        }
    }

    public static void MarkLocalResListDirty()
    {
        AppTools.WriteText(LocalResListPath, localResList.WriteToText());
    }

    public static void UpdateLocalResList(int resNum, int resVersion)
    {
        localResList.resNum = resNum;
        localResList.resVersion = resVersion;
        MarkLocalResListDirty();
    }
}
