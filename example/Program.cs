// Does the engine's part for the game: points the stand-in's paths at the sample content, creates
// the object holding GameMain, runs the number of frames given on the command line (pressing Escape
// on the last one), then quits. With "update" after the frame count, it also runs the resource
// update against the CDN that app.cfg names once the game has booted, and prints its result.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 120;
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "content");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "gameclient-example");
        new GameObject("GameMain").AddComponent<GameMain>();
        bool update = args.Length > 1 && args[1] == "update";
        string shown = null;
        for (int i = 0; i < frames; i++)
        {
            if (update && i == 20)
                new GameObject("updater").AddComponent<GameExtResUpdater>().BeginDownload(
                    () => Console.WriteLine("[update] complete"), error => Console.WriteLine("[update] failed: " + error));
            if (update) System.Threading.Thread.Sleep(10);   // downloads run on other threads while frames go by
            if (i == frames - 1) Input.PressKey(KeyCode.Escape);   // the player backs out on the last frame
            EngineLoop.Frame(1f / 30);
            string now = LoadingScreen();
            if (now != shown) Console.WriteLine("[screen] " + (now ?? "loading screen closed"));
            shown = now;
        }
        EngineLoop.Quit();
        return 0;
    }

    // What a renderer would show of the loading screen: its title while it is open.
    static string LoadingScreen()
    {
        GameObject root = GameObject.Find("UIRoot");
        Transform loading = root == null ? null : root.transform.Find("Layers/TopLayer/GameLoading");
        if (loading == null || !loading.gameObject.activeInHierarchy) return null;
        PropsProxy proxy = loading.GetComponent<PropsProxy>();
        return string.Format("loading: {0} {1:P0}", proxy.Get<Text>("mainTitle").text, proxy.Get<Image>("bar").fillAmount);
    }
}
