/*
 * Hosts the game's Lua side through XLua. OnInit builds a LuaEnv whose require loader reads script
 * bytes from LuaFileManager, runs XGame.LuaStart, and binds the Lua globals Update, FixedUpdate,
 * LateUpdate, OnApplicationFocus and OnApplicationLostFocus to delegates. The frame and focus
 * overrides forward to those delegates only while the environment exists, so a failed start leaves
 * them idle. OnDestroy drops the delegates, calls Lua's DestroyGame and then disposes the
 * environment.
 */
using UnityEngine;
using System;
using XLua;
using XLua.LuaDLL;

public class ScriptLuaModule : BaseAppModule
{
    /// <summary>
    /// CSharpCallLua marks these delegate types as ones XLua can bind Lua functions to.
    /// </summary>
    [CSharpCallLua]
    public delegate void EditorCall();

    [CSharpCallLua]
    public delegate void LateUpdateLua();

    [CSharpCallLua]
    public delegate void FixedUpdateLua(float fixedDeltaTime);

    [CSharpCallLua]
    public delegate void UpdateLua(float time, float unscaledTime, float deltaTime, float unscaledDeltaTime);

    [CSharpCallLua]
    public delegate void OnApplicationFocusLua();

    [CSharpCallLua]
    public delegate void OnApplicationLostFocusLua();

    UpdateLua _updateLua = null;
    FixedUpdateLua _fixedUpdateLua = null;
    LateUpdateLua _lateUpdateLua = null;
    OnApplicationFocusLua _onApplicationFocusLua = null;
    OnApplicationLostFocusLua _onApplicationLostFocusLua = null;
    LuaEnv _luaEnv;
    LogRecord _logRecord;
    SDKCallBack sdkCallBack;
    /// <summary>
    /// A static copy of the environment for GetLuaEnv, set and cleared together with _luaEnv.
    /// </summary>
    private static LuaEnv luaEnv;
    public static ScriptLuaModule Instance;

    byte[] LuaLoader(ref string luaModule)
    {
        byte[] luaBytes = LuaFileManager.Instance.GetLuaBytes(luaModule);
        return luaBytes;
    }
    //注册lua环境支持的DLL
    void RegisterLuaDll(LuaEnv _env)
    {
        // Lets Lua scripts load the cjson and proto native libraries through require.
        _env.AddBuildin("cjson", Lua.LoadCjson);
        _env.AddBuildin("proto", Lua.LoadProto);
    }

    public static LuaEnv GetLuaEnv()
    {
        return luaEnv;
    }

    public override void OnInit()
    {
        Instance = this;
        InitLuaEnv();
    }
    void InitLuaEnv()
    {
        _luaEnv = new LuaEnv();
        luaEnv = _luaEnv;
        //添加路径加载器
        _luaEnv.AddLoader(LuaLoader);
        RegisterLuaDll(_luaEnv);
        _logRecord = new LogRecord(_luaEnv);
        // Exposes the log recorder to Lua as the global CS_logRecord.
        _luaEnv.Global.Set("CS_logRecord", _logRecord);
        //执行启动lua文件
        try
        {
            _luaEnv.DoString("require 'XGame.LuaStart'");
        }
        catch (Exception e)
        {
            // On a startup error the environment is torn down right away, so _luaEnv is null
            // afterwards and every frame forward is skipped.
            GLogger.Error("Init failed\n" + e.Message);
            OnDestroy();
            return;
        }
        // The globals are read only after LuaStart has run; a missing one binds as null, and the
        // Assert below reports it.
        _updateLua = _luaEnv.Global.Get<UpdateLua>("Update");
        _fixedUpdateLua = _luaEnv.Global.Get<FixedUpdateLua>("FixedUpdate");
        _lateUpdateLua = _luaEnv.Global.Get<LateUpdateLua>("LateUpdate");
        _onApplicationFocusLua = _luaEnv.Global.Get<OnApplicationFocusLua>("OnApplicationFocus");
        _onApplicationLostFocusLua = _luaEnv.Global.Get<OnApplicationLostFocusLua>("OnApplicationLostFocus");
        sdkCallBack = GameContext.root.AddComponent<SDKCallBack>();
        GLogger.Assert(_luaEnv != null && _updateLua != null && _fixedUpdateLua != null && _lateUpdateLua != null && _onApplicationFocusLua != null && _onApplicationLostFocusLua != null);
        // 删除lua字节数
        LuaFileManager.Instance.RemoveUsedLuaBytes();
    }
    public override void OnDestroy()
    {
        Instance = null;
        _logRecord = null;
        // _luaEnv is null once OnDestroy has already run, so a second call only clears
        // LuaFileManager's bytes.
        if (_luaEnv != null)
        {
            _updateLua = null;
            _fixedUpdateLua = null;
            _lateUpdateLua = null;
            _onApplicationFocusLua = null;
            _onApplicationLostFocusLua = null;

            if (sdkCallBack != null)
            {
                sdkCallBack.Destroy();
                GameObject.Destroy(sdkCallBack);
                sdkCallBack = null;
            }

            // DestroyGame runs before Dispose because it calls into the environment.
            DestroyGame();
            _luaEnv.Dispose();
            _luaEnv = null;
            luaEnv = null;
        }
        // 删除所有的lua字节数
        LuaFileManager.Instance.RemoveAllLuaBytes();
    }

    public override void OnUpdate(float dt)
    {
        if (_luaEnv != null)
        {
            _updateLua(Time.time, Time.unscaledTime, Time.deltaTime, Time.unscaledDeltaTime);
            // After the Lua Update, Tick lets XLua do its per-frame work on the environment.
            _luaEnv.Tick();
        }
    }
    public override void OnFixedUpdate()
    {
        if (_luaEnv != null)
        {
            _fixedUpdateLua(Time.fixedDeltaTime);
        }
    }
    public override void OnLateUpdate()
    {
        if (_luaEnv != null)
        {
            _lateUpdateLua();

            // Escape is polled after the Lua LateUpdate and routed to Lua's ExitGame.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ExitGame();
            }
        }
    }
    public override void OnAppFocus()
    {
        base.OnAppFocus();
        if (_luaEnv != null)
        {
            _onApplicationFocusLua();
        }
    }
    public override void OnAppLostFocus()
    {
        base.OnAppLostFocus();
        if (_luaEnv != null)
        {
            _onApplicationLostFocusLua();
        }
    }
    public override void OnAppQuit()
    {
        base.OnAppQuit();
    }


    /// <summary>
    /// OnInit中初始化Game前注入C#数据、调用此API再开始执行Lua逻辑
    /// </summary>
    public void StartGame()
    {
        try
        {
            // A missing global gives a null LuaFunction; that exception, like a Lua error, is
            // caught and only logged. The two calls below behave the same way.
            _luaEnv.Global.Get<LuaFunction>("StartGame").Call();
        }
        catch (Exception e)
        {
            GLogger.Error("StartGame failed {0}", e.Message);
        }
    }

    public void ExitGame()
    {
        try
        {
            _luaEnv.Global.Get<LuaFunction>("ExitGame").Call();
        }
        catch (Exception e)
        {
            GLogger.Error("ExitGame failed {0}", e.Message);
        }
    }

    public void DestroyGame()
    {
        try
        {
            _luaEnv.Global.Get<LuaFunction>("DestroyGame").Call();
        }
        catch (Exception e)
        {
            GLogger.Error("DestroyGame failed {0}", e.Message);
        }
    }

    void RestartGame()
    {
        // OnInit builds a new environment before the game is started again.
        OnInit();
        StartGame();
    }

    [LuaCallCSharp(GenFlag.No)]
    public class LogRecord
    {
        readonly LuaEnv _luaEnv;
        string _recordStr = string.Empty;
        public LogRecord(LuaEnv l)
        {
            _luaEnv = l;
        }
        public string DoString(string luaCode)
        {
            // Captures console output during the call. The handler is attached only for the call's
            // duration and is removed even after an error, because the catch takes every
            // exception.
            Application.logMessageReceived += RecordLogMessage;
            string result = string.Empty;
            try
            {
                //可以接收return值了
                string luaCodeResult = string.Empty;
                // A chunk that returns nothing gives no array, and the result is "()".
                object[] resultObjects = _luaEnv.DoString(luaCode);
                foreach (var item in resultObjects ?? new object[0])
                {
                    luaCodeResult += " " + item + " ";
                }
                // Return values are space-padded inside parentheses, so "return 1, 2" yields "( 1
                // 2 )".
                result += "(" + luaCodeResult + ")";
            }
            catch (Exception e)
            {
                result = e.ToString();
            }
            Application.logMessageReceived -= RecordLogMessage;
            // The recorded log line comes first (blank if nothing was logged), then a newline and
            // the result or exception text.
            result = _recordStr + "\n" + result;
            _recordStr = string.Empty;
            return result;
        }

        void RecordLogMessage(string message, string stackTrace, LogType type)
        {
            // Overwrites instead of appending, so only the last message logged during a call is
            // returned.
            _recordStr = " [" + type + "]: " + message;
        }
    }
}
