/*
 * Keeps a cached screen size and fires registered resize callbacks when Update sees Screen.width
 * or Screen.height change; it also derives the UI reference size from that cache. It sets the
 * frame rate and tracks whether the new-version notice was read, using a marker file in the cache
 * folder. It forces garbage collection and forwards player logs to ApplicationConfig, asking the
 * Android SDK once whether that is supported. Init must run before AddCallback, because it clears
 * the callback chain. checkDebugMode is read by GameEngineModule's three-finger check.
 */
using System;
using System.IO;
using UnityEngine;

public class GameContext
{
    /// <summary>
    /// Frame rate presets to pass to SetFrameCount.
    /// </summary>
    public static readonly int NORMAL_FREAME = 45;
    public static readonly int LOW_FREAME = 30;
    public static readonly int HIGHT_FREAME = 60;
    public delegate void OnScreenResize();

    private static OnScreenResize _onScreenResize = null;

    private static int _width = 0;
    private static int _height = 0;
    public static int width
    {
        get
        {
            return _width;
        }
    }
    public static int height
    {
        get
        {
            return _height;
        }
    }


    public static void SetFrameCount(int frameCount)
    {
        // Unity ignores targetFrameRate while vSyncCount is above zero, so vSync is turned off
        // first.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = frameCount;
    }

    /// <summary>
    /// 处理器位数
    /// </summary>
    public static bool Is64Bit()
    {
        // IntPtr is 8 bytes in a 64-bit process and 4 in a 32-bit one.
        if (IntPtr.Size == 8)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取程序参数
    /// </summary>
    public static string GetCommandLine()
    {
        return Environment.CommandLine;
    }

    /// <summary>
    /// 检查是否有新版本提醒
    /// </summary>
    public static bool CheckNewVerUpdate()
    {
        string verfile = ApplicationConfig.cacheRootPath + "/ver_mark.txt";
        if (ApplicationConfig.appVersion != null)
        {
            string ver = "";
            if (FileTools.IsExistFile(verfile))
            {
                ver = AppTools.FileToString(verfile);
            }

            // A missing or empty marker means the notice was never read, so it counts as new.
            // Otherwise only a main, sub or tiny difference from the running version does. With a
            // null appVersion the result is false.
            if (!string.IsNullOrEmpty(ver))
            {
                VersionCode vCode = VersionCode.Create(ver);
                if (vCode.main != ApplicationConfig.appVersion.main || vCode.sub != ApplicationConfig.appVersion.sub ||
                    vCode.tiny != ApplicationConfig.appVersion.tiny)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 标记下已经阅读更新升级信息
    /// </summary>
    public static void MarkReadNewVerNotice()
    {
        if (ApplicationConfig.appVersion != null)
        {
            string verfile = ApplicationConfig.cacheRootPath + "/ver_mark.txt";
            AppTools.MakeSureDirExists(ApplicationConfig.cacheRootPath);
            // This is the file CheckNewVerUpdate reads back and compares against the running
            // version.
            AppTools.WriteText(verfile, ApplicationConfig.appVersion.ToString());
        }
    }

    /// <summary>
    /// 主动调用GC
    /// </summary>
    public static void GC()
    {
        try
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
        catch (Exception e)
        {
            // Failures are logged and swallowed, not rethrown.
            GLogger.Error(e.Message);
        }
    }

    
    public static void Init()
    {
        _width = Screen.width;
        _height = Screen.height;
        // Clearing the chain here drops any callback added before Init.
        _onScreenResize = null;
    }

    public static void AddCallback(OnScreenResize osr)
    {
        if (_onScreenResize == null)
        {
            _onScreenResize = osr;
            return;
        }
        // Delegate equality compares target and method, so the same handler registered twice is
        // logged and ignored.
        Delegate[] delArr = _onScreenResize.GetInvocationList();
        for (int i = 0, n = delArr.Length; i < n; i++)
        {
            if (delArr[i].Equals(osr))
            {
                BaseLogger.Warning("GameContext AddCallback duplicate ({0})", osr);
                return;
            }
        }
        _onScreenResize += osr;
    }

    public static void RemoveCallback(OnScreenResize osr)
    {
        if (_onScreenResize != null)
        {
            // Removing a handler that isn't registered leaves the chain unchanged; removing the
            // last one leaves it null.
            _onScreenResize -= osr;
        }
    }

    public static void RemoveAllCallback()
    {
        _onScreenResize = null;
    }

    public static void Update(float dt)
    {
        // Polled every frame from GameEngineModule.OnUpdate. Callbacks fire once per change, after
        // the cache is updated, so they read the new width and height.
        int tempWidth = Screen.width;
        int tempHeight = Screen.height;
        if (tempWidth != _width || tempHeight != _height)
        {
            _width = tempWidth;
            _height = tempHeight;
            if (_onScreenResize != null)
            {
                _onScreenResize();
            }
        }
    }
    
    /// <summary>
    /// 屏幕缩放比例
    /// </summary>
    public static float apsect
    {
        get
        {
            // Reads Screen directly rather than the cached size, so it can differ from isFitWidth
            // until the next Update.
            return (float)Screen.width / (float)Screen.height;
        }
    }
    
    /// <summary>
    /// 是否按宽度适配
    /// </summary>
    public static bool isFitWidth
    {
        get
        {
            // True when the screen's ratio is narrower than the reference ratio. For example, with
            // a 1280×720 reference (1.78), a 1024×768 screen (1.33) fits to width.
            return (float)_width / (float)_height < (float)ApplicationConfig.ResolutionW / (float)ApplicationConfig.ResolutionH;
        }
    }

    /// <summary>
    /// screen size
    /// </summary>
    public static Vector2 ScreenSize()
    {
        if (GameContext.isFitWidth)
        {
            // With a 1280×720 reference, a 1024×768 screen gives 1280×960. A 2400×1080 screen
            // takes the other branch and gives 1600×720.
            return new Vector2(ApplicationConfig.ResolutionW, _height / (float)_width * ApplicationConfig.ResolutionW);
        }

        return new Vector2(_width / (float)_height * ApplicationConfig.ResolutionH, ApplicationConfig.ResolutionH);
    }

    public static GameObject root;
    /// <summary>
    /// 调试模式切换属性
    /// </summary>
    public static bool checkDebugMode = true;

    /// <summary>
    /// send nplayer log
    /// </summary>
    static bool checkSupportSendNPlayerMethod = false;
    static bool supportSendNPlayerMethod = false;
    public static void SendNPlayerLog(int code, string msg)
    {
        if (GameDefines.UNITY_ANDROID
                    && !Application.isEditor)
        {
            // The SDK is asked only once; the answer is cached in supportSendNPlayerMethod for
            // later calls.
            if (!checkSupportSendNPlayerMethod)
            {
                checkSupportSendNPlayerMethod = true;
                supportSendNPlayerMethod = SDK.Instance.CallReturn("SupportSendNPlayerMethod") == "1";
                GLogger.Info("Support SendNPlayerLog :{0}", supportSendNPlayerMethod);
            }

            if (supportSendNPlayerMethod)
            {
                _SendNPlayerLog(code, msg);
            }
        }
        else
        {
            // UNITY_ANDROID is always true, so this branch runs only in the editor, where logs are
            // sent without the SDK check.
            _SendNPlayerLog(code, msg);
        }
    }

    static void _SendNPlayerLog(int code, string msg)
    {
        try
        {
            ApplicationConfig.SendNPlayerLog(code, msg);
        }
        catch (Exception ex)
        {
            // Exceptions from the send are logged and not rethrown.
            GLogger.Exception(ex);
        }
    }
}
