/*
 * The update screen shown before the root UI exists: its loading view shows a text and progress
 * (here, on the log), and mLoadingAssetBundles holds the bundles it loaded for itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameUpdateUI
{
    public class LoadingView
    {
        public string text;
        public float progress;

        public void Display(string title, string detail, float p)
        {
            text = title + detail;
            progress = p;
            GLogger.Info("{0} {1:P0}", text, p);
        }
    }

    static GameUpdateUI mInstance;
    public LoadingView loading = new LoadingView();
    public Dictionary<string, AssetBundle> mLoadingAssetBundles = new Dictionary<string, AssetBundle>();

    public static GameUpdateUI Instance
    {
        get
        {
            if (mInstance == null) mInstance = new GameUpdateUI();
            return mInstance;
        }
    }
}
