// Resource update and downloads against the CDN stand-in (stubs/CdnServer) serving a copy of the
// sample CDN folder on the addresses that app.cfg names.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Engine;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

public class UpdateTests
{
    /// <summary>
    /// The three ext files of the served list; SetUp removes them from the local list so each test
    /// starts without them.
    /// </summary>
    static readonly string[] Files = { "ext/items.txt", "ext/skills.txt", "ext/maps.txt" };
    CdnServer cdn;
    string served;
    ResList serverList;
    readonly List<string> log = new List<string>();

    [SetUp]
    public void Start()
    {
        Host.Boot();
        // Each test serves a fresh copy of the sample cdn folder, so a file changed by one test
        // does not reach the next.
        served = Path.Combine(Path.GetTempPath(), "gameclient-cdn");
        if (Directory.Exists(served)) Directory.Delete(served, true);
        string sample = Path.Combine(System.AppContext.BaseDirectory, "cdn");
        foreach (string f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(served, Path.GetRelativePath(sample, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        // The server answers on two base addresses, used as the main and the backup CDN.
        cdn = new CdnServer(served, "http://localhost:18080/", "http://localhost:18081/");
        serverList = new ResList();
        // The served list is the source of expected entries, sizes and saved lines.
        serverList.ReadByText(File.ReadAllText(Path.Combine(served, "res/reslist_ext.txt")));
        foreach (string f in Files) ApplicationConfig.localResList.RemoveItem(f);
        ApplicationConfig.UpdateLocalResList(2, 1);
        log.Clear();
        // Log messages are collected so tests can look for failure lines.
        Application.logMessageReceived += Keep;
    }

    [TearDown]
    public void Stop()
    {
        Application.logMessageReceived -= Keep;
        cdn.Dispose();
        EngineLoop.Quit();
    }

    void Keep(string condition, string stack, LogType type) { lock (log) log.Add(condition); }

    /// <summary>
    /// Runs up to 500 frames with a 10 ms sleep after each, about five seconds plus frame time. It
    /// returns the final check so callers can assert on it.
    /// </summary>
    static bool Until(System.Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++) { Host.Frames(1); Thread.Sleep(10); }
        return done();
    }

    /// <summary>
    /// Success sets "complete" and failure sets the error message. The result stays null if neither
    /// happens in time.
    /// </summary>
    static string Run(GameExtResUpdater updater)
    {
        string result = null;
        updater.BeginDownload(() => result = "complete", e => result = e);
        Until(() => result != null);
        return result;
    }

    static GameExtResUpdater NewUpdater() { return new GameObject("updater").AddComponent<GameExtResUpdater>(); }

    /// <summary>
    /// Requests are the paths the server received. They are read under the list's lock and filtered
    /// to ext downloads.
    /// </summary>
    List<string> Fetched() { lock (cdn.Requests) return cdn.Requests.FindAll(r => r.Contains("/res/ext/")); }

    [Test]
    public void UpdateFetchesOnlyTheFilesThatDifferAndStampsTheLocalList()
    {
        // items matches the server so it is skipped; skills has a stale md5 and maps is missing,
        // so exactly those two are fetched.
        ApplicationConfig.localResList.AddItem(serverList.GetItem("ext/items.txt"));
        ApplicationConfig.localResList.AddItem(new ResItem { path = "ext/skills.txt", md5 = "old", size = 5, version = "1" });
        Assert.That(GameExtResUpdater.CheckNeedUpdateExtRes(), Is.True);
        GameExtResUpdater updater = NewUpdater();
        Assert.That(Run(updater), Is.EqualTo("complete"));
        Assert.That(Fetched(), Is.EqualTo(new[] { "localhost:18080/res/ext/skills.txt", "localhost:18080/res/ext/maps.txt" }));
        // Two of two files done gives progress 1.
        Assert.That(updater.TotalFileCount + " " + updater.DownloadedFileCount + " " + updater.GetProgress(), Is.EqualTo("2 2 1"));
        // The download size is in megabytes; times 1024 squared it is 32 bytes, the 19 and 13
        // bytes of the two fetched files.
        Assert.That(updater.GetTotalDownloadSize() * 1024 * 1024, Is.EqualTo(19 + 13).Within(0.01f));
        foreach (string f in new[] { "ext/skills.txt", "ext/maps.txt" })
            Assert.That(File.ReadAllBytes(ApplicationConfig.cacheRootPath + "/" + f), Is.EqualTo(File.ReadAllBytes(Path.Combine(served, "res", f))));
        // The saved list starts with resNum and resVersion of 2 and holds each entry as the server
        // lists it.
        string saved = File.ReadAllText(ApplicationConfig.cacheRootPath + "/reslist.txt");
        Assert.That(saved, Does.StartWith("#resNum=2\n#resVersion=2\n"));
        foreach (string f in Files) Assert.That(saved, Does.Contain(serverList.GetItem(f).ToString()));
        Assert.That(GameExtResUpdater.CheckNeedUpdateExtRes(), Is.False);
    }

    [Test]
    public void FileWithTheWrongMd5EndsInLoadErrorAndStopsTheRun()
    {
        // The appended text makes skills differ from its listed md5. items is fetched first and
        // passes; skills fails, and maps is never asked for.
        File.AppendAllText(Path.Combine(served, "res/ext/skills.txt"), "tampered");
        ApplicationConfig.localResList.AddItem(new ResItem { path = "ext/skills.txt", md5 = "old", size = 5, version = "1" });
        GameExtResUpdater updater = NewUpdater();
        Assert.That(Run(updater), Is.EqualTo("游戏扩展资源下载失败，请检查网络并重试"));
        Host.Frames(3);
        Assert.That(log.Exists(l => l.Contains("HttpWebRequest Download File MD5 Not Pass")), string.Join("\n", log));
        Assert.That(Fetched(), Is.EqualTo(new[] { "localhost:18080/res/ext/items.txt", "localhost:18080/res/ext/skills.txt" }), "the run stops at the failed file");
        Assert.That(updater.state, Is.EqualTo(GameUpdaterState.Cancel));
        string saved = File.ReadAllText(ApplicationConfig.cacheRootPath + "/reslist.txt");
        Assert.That(saved, Does.Contain(serverList.GetItem("ext/items.txt").ToString()).And.Not.Contain("ext/skills.txt"), "the list keeps what was verified and removed");
    }

    [Test]
    public void ServerDownEndsInLoadErrorAfterTwoTries()
    {
        // With the server gone, the list download fails on both tries and the state is
        // NetworkError.
        cdn.Dispose();
        GameExtResUpdater updater = NewUpdater();
        string error = Run(updater);
        Assert.That(error, Is.Not.Null.And.Not.EqualTo("complete"));
        Assert.That(updater.state, Is.EqualTo(GameUpdaterState.NetworkError));
        Assert.That(log.FindAll(l => l.Contains("download failed")).Count, Is.EqualTo(2), "two tries");
        Assert.That(log.Exists(l => l.Contains("下载ResList失败")));
    }

    [Test]
    public void PauseHoldsBetweenFilesAndCancelEndsTheRun()
    {
        GameExtResUpdater updater = NewUpdater();
        // With downloadPause set, the run holds after the first file.
        updater.downloadPause = true;
        string result = null;
        updater.BeginDownload(() => result = "complete", e => result = e);
        // Ten more frames leave the count at one, and maps still counts as downloading.
        Assert.That(Until(() => updater.DownloadedFileCount == 1));
        Host.Frames(10);
        Assert.That(updater.DownloadedFileCount, Is.EqualTo(1), "held after the first file");
        Assert.That(updater.IsDownloading("ext/maps.txt"), Is.True);
        // Setting downloadCancel ends in Cancel without calling either callback.
        updater.downloadCancel = true;
        Host.Frames(3);
        Assert.That(updater.state, Is.EqualTo(GameUpdaterState.Cancel));
        Assert.That(result, Is.Null);
    }

    [Test]
    public void DownloaderTriesThreeTimesThenFailsAndLeavesNoFile()
    {
        // none.txt does not exist on the server. The unit is tried three times and switches to the
        // backup URL, and no file is left behind.
        string target = ApplicationConfig.cacheRootPath + "/ext/none.txt";
        bool? ok = null;
        Downloader.DownloadUnit unit = new Downloader.DownloadUnit("http://localhost:18080/res/ext/none.txt", target);
        Downloader.SingleDownload(unit, (done, u) => ok = done, null);
        Assert.That(Until(() => ok != null));
        Assert.That(ok, Is.False);
        Assert.That(unit.downloadCount, Is.EqualTo(3));
        Assert.That(unit.useBackupUrl, Is.True);
        Assert.That(File.Exists(target), Is.False);
        // With true, a game CDN URL is mapped to the backup base; with false it comes back
        // unchanged.
        Assert.That(ResUrl.GetBackupCdnUrl("http://game-cdnres.example.com/res/ext/none.txt", true), Is.EqualTo("http://localhost:18081/res/ext/none.txt"));
        Assert.That(ResUrl.GetBackupCdnUrl("http://game-cdnres.example.com/res/a", false), Is.EqualTo("http://game-cdnres.example.com/res/a"));
    }

    [Test]
    public void ExtDownloaderPostsAFormRetriesOnTheBackupCdnAndReportsTheLastFailure()
    {
        List<string> results = new List<string>();
        WWWForm form = new WWWForm();
        form.AddField("role", 7);
        // Three downloads run at once, so results are compared in any order. The form post to
        // maps.txt returns its first line.
        CoroutineManager.Instance.StartCoroutine(ExtDownloader.Download("http://localhost:18080/res/ext/maps.txt", true, (ok, www) => results.Add(ok + " " + www.text.Trim()), null, form));
        CoroutineManager.Instance.StartCoroutine(ExtDownloader.Download("http://localhost:18080/res/ext/none.txt", false, (ok, www) => results.Add(ok + " " + www.error)));
        // The game's own CDN cannot be reached here, so the list arrives from the backup.
        CoroutineManager.Instance.StartCoroutine(ExtDownloader.Download("http://game-cdnres.example.com/res/reslist_ext.txt", true, (ok, www) => results.Add(ok + " " + www.text.Split('\n')[0])));
        // The missing file is requested twice and reports the server's 404.
        Assert.That(Until(() => results.Count == 3));
        Assert.That(results, Is.EquivalentTo(new[] { "True map_2=forest", "False 404 Not Found", "True #resNum=2" }));
        Assert.That(cdn.Requests.Exists(r => r.StartsWith("localhost:18081/res/reslist_ext.txt")), "the game's CDN is unreachable here, the retry goes to the backup");
        Assert.That(cdn.Requests.FindAll(r => r.EndsWith("none.txt")).Count, Is.EqualTo(2));
    }

    [Test]
    public void CustomImageShowsTheUrlWhenApprovedOrUncheckedAndTheDefaultOtherwise()
    {
        GameObject go = new GameObject("avatar");
        go.AddComponent<RawImage>();
        GUICustomImage image = go.AddComponent<GUICustomImage>();
        // Each url assignment starts a load. Here the check URL approves avatar, which is 4 wide,
        // and refuses unknown, which falls back to the default, 2 wide.
        image.needCheck = true;
        image.checkUrl = "http://localhost:18080/check";
        image.defaultUrl = "http://localhost:18080/images/default.png";
        image.url = "http://localhost:18080/images/avatar.png";
        RawImage raw = go.GetComponent<RawImage>();
        Assert.That(Until(() => raw.texture != null && raw.texture.width == 4), "approved: the image itself");
        image.url = "http://localhost:18080/images/unknown.png";
        Assert.That(Until(() => raw.texture.width == 2), "refused: the default image");
        // With needCheck off, the url is loaded without asking the check URL.
        image.needCheck = false;
        image.url = "http://localhost:18080/images/avatar.png";
        Assert.That(Until(() => raw.texture.width == 4), "unchecked: the image itself");
    }

    [Test]
    public void HttpImageShowsTheTextureAndForgetsAFailedUrl()
    {
        GameObject go = new GameObject("picture");
        go.AddComponent<RawImage>();
        GUIHttpImage image = go.AddComponent<GUIHttpImage>();
        // The image is enabled once avatar, 4 wide, has loaded.
        image.LoadWWW("http://localhost:18080/images/avatar.png");
        Assert.That(Until(() => image.rawImage.enabled));
        Assert.That(image.rawImage.texture.width, Is.EqualTo(4));
        Texture first = image.rawImage.texture;
        // A bundle path and a missing URL are asked for, then default after 300 ms. The image must
        // end on default, and avatar's texture is destroyed.
        image.LoadWWW("ui/textures/none.ab");
        image.LoadWWW("http://localhost:18080/images/none.png");
        Thread.Sleep(300);
        image.LoadWWW("http://localhost:18080/images/default.png");
        Assert.That(Until(() => image.rawImage.texture.width == 2));
        Host.Frames(3);
        Assert.That(image.url, Does.EndWith("default.png"), "loads still pending when a newer one is asked leave it be");
        Assert.That(first == null, "a replaced download's texture is destroyed");
        // Asking again for the URL that failed ends with url reset to an empty string.
        image.LoadWWW("http://localhost:18080/images/none.png");
        Assert.That(Until(() => image.url == ""), "a failed url can be asked again");
    }
}
