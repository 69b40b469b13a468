/*
 * Boots the client as a chain of callbacks. Awake sets log levels and registers the engine module,
 * then a coroutine initializes the loader and loads the root UI bundle. That bundle's callback
 * builds the root UI and loads the shader, config and Lua bundles. Their completion registers the
 * Lua module and starts the game. Each arriving bundle is routed by name to the manager that
 * initializes it. Every registered module receives Unity's update, pause, quit and destroy
 * callbacks in registration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class GameMain : MonoBehaviour
{

    protected int lowMemoryCount = 0;

    protected List<BaseAppModule> modules = new List<BaseAppModule>();

    void Awake()
    {
        RealAwake();
    }

    private void RealAwake()
    {
        // A test app logs every level; otherwise levels change only when the openDebugScreen
        // preference is "true", which enables all levels but INFO.
        if (ApplicationConfig.isTestApp == false)
        {
            if (PlayerPrefs.GetString("openDebugScreen", "false").Equals("true"))
            {
                BaseLogger.currentLogLevels = LogLevel.DEBUG | LogLevel.ERROR | LogLevel.WARNING | LogLevel.FATAL;
            }
        }
        else
        {
            BaseLogger.currentLogLevels = LogLevel.DEBUG | LogLevel.INFO | LogLevel.ERROR | LogLevel.WARNING | LogLevel.FATAL;
        }
        GameContext.root = this.gameObject;

        RegisterModule(new GameEngineModule());
		StartCoroutine(LoadGameBaseView());
    }

    /// <summary>
    /// 注册app module
    /// </summary>
    /// <param name="module"></param>
    private void RegisterModule(BaseAppModule module)
	{
        // OnInit runs before the module joins the list, so it is initialized before its first
        // OnUpdate; a module already in the list is ignored.
        if (modules.Contains(module) == false)
		{
            module.OnInit();
			modules.Add(module);
		}
	}

    /// <summary>
    /// 注销app module
    /// </summary>
    /// <param name="module"></param>
	private void UnRegisterModule(BaseAppModule module)
	{
        if (modules.Contains(module))
		{
            module.OnDestroy();
			modules.Remove(module);
		}
	}

    IEnumerator LoadGameBaseView()
    {
        GLogger.Info("初始化AssetBundleManifest");
        // The loader's Initialize is awaited first so the manifest is ready before any bundle
        // load.
        yield return SingletonMonoBehaviour<LoaderManager>.Instance.Initialize();
        GLogger.Info("初始化AssetBundleManifest完成");
        GameContext.SendNPlayerLog(5, string.Empty);
        LoadTaskItem loadTask = SingletonMonoBehaviour<LoaderManager>.Instance.Load(ResUrl.UIRootPath, OnGameBaseViewLoaded);
        loadTask.OnAssetLoadProgress += OnLoadRootUIProgress;
    }

    void OnLoadRootUIProgress(float p)
    {
        // The root UI does not exist yet, so progress goes to the update screen's loading display.
        if (UIRoot.uiRoot == null)
            GameUpdateUI.Instance.loading.Display("正在加载资源（此过程不消耗流量）", "", p);
    }

    void Update()
    {
        for (int i = 0; i < modules.Count; ++i)
        {
        	modules[ i ].OnUpdate( Time.deltaTime );
        }
    }

    void OnGameBaseViewLoaded(LoadedAssetBundle ab, object args)
    {
        // Calls OnRootUILoaded on components of this object and its children before the root UI is
        // built.
        BroadcastMessage("OnRootUILoaded");

        if (SDKCallBack.instance != null)
        {
            SDKCallBack.instance.allowHandleSDKInitFailure = true;
        }

        UIRoot.InitRootUI(ab.GetAsset<GameObject>());

        UIGameLoading.Show("正在加载资源（此过程不消耗流量）", 0);
        LoadPreAssets();
    }

    void LoadPreAssets()
    {
        // With a new app version flagged, nothing more loads here, so the Lua module is not
        // started.
        if (ApplicationConfig.hasNewAppVersion)
            return;
        GLogger.Info("开始加载游戏资源");

        List<string> loadList = new List<string>();

        loadList.Add(ResUrl.ShaderPath);

        loadList.Add(ResUrl.ConfigPath);

        // The Lua bytecode bundle is chosen by process bitness; OnPreAssetItemLoaded accepts
        // either name.
        if (GameContext.Is64Bit())
        {
            GLogger.Info("use 64bit luabytecode");
            loadList.Add(ResUrl.LuaListFileResPath64);
        }
        else
        {
            GLogger.Info("use 32bit luabytecode");
            loadList.Add(ResUrl.LuaListFileResPath32);
        }

        if (loadList.Count > 0)
        {
            LoadTaskItem item = SingletonMonoBehaviour<LoaderManager>.Instance.Load(
                loadList,
                OnPreAssetsLoadComplete,
                OnPreAssetItemLoaded);
            item.OnAssetLoadProgress += UIGameLoading.SetProgress;

        }
        else
        {
            OnPreAssetsLoadComplete(null, null);
        }
    }

    void OnPreAssetsLoadComplete(LoadedAssetBundle ab, object args)
    {
        StartCoroutine(InitLuaModule());
    }

    IEnumerator InitLuaModule()
    {
        if (!ApplicationConfig.hasNewAppVersion)
        {

            // Each yield waits a frame so the finished loading text and full progress bar can
            // render before the synchronous Lua start.
            yield return 0;
            UIGameLoading.Show("资源加载完毕，祝您游戏愉快", 0);
            UIGameLoading.SetProgress(1.0f);


            yield return 0;
            //加载lua
            float t = Time.realtimeSinceStartup;
            ScriptLuaModule luaModule = new ScriptLuaModule();
            RegisterModule(luaModule);
            luaModule.StartGame();
            GLogger.Info("lua 初始化完毕。 耗时：{0}", Time.realtimeSinceStartup - t);
        }
    }

    void OnPreAssetItemLoaded(LoadedAssetBundle ab, object args)
    {
        // Dispatches each arrived bundle by name to the manager it sets up.
        if (ab.assetBundleName == ResUrl.ShaderPath)
        {
            ShaderManager.InitAllShaders(ab.assetBundle.LoadAllAssets());
        }
        else if (ab.assetBundleName == ResUrl.LuaListFileResPath32 || ab.assetBundleName == ResUrl.LuaListFileResPath64)
        {
            LuaFileManager.Instance.Init(ab);
        }
        else if (ab.assetBundleName == ResUrl.ConfigPath)
        {
            ConfigManager.Instance.Init();
        }
    }

    void FixedUpdate()
    {
        for (int i = 0; i < modules.Count; ++i)
        {
            modules[i].OnFixedUpdate();
        }
    }

    void LateUpdate()
    {
        for (int i = 0; i < modules.Count; ++i)
        {
            modules[i].OnLateUpdate();
        }
    }

    void OnApplicationPause(bool pause)
    {
        // Pause events are ignored in the editor; on a device, pausing sends OnAppLostFocus and
        // resuming sends OnAppFocus to each module.
        if (Application.isEditor)
            return;

        if (pause)
        {
            for (int i = 0; i < modules.Count; ++i)
            {
                modules[i].OnAppLostFocus();
            }
        }
        else
        {
            for (int i = 0; i < modules.Count; ++i)
            {
                modules[i].OnAppFocus();
            }
        }
    }

    /// <summary>
    /// Every module gets OnAppQuit, then Destroy sends each one OnDestroy; the list itself is kept.
    /// </summary>
    void OnApplicationQuit()
    {
        for (int i = 0; i < modules.Count; ++i)
        {
            modules[i].OnAppQuit();
        }

        Destroy();
    }

	public void Destroy()
	{
        for (int i = 0; i < modules.Count; ++i)
		{
            modules[i].OnDestroy();
		}
	}
}
