/*
 * Boots the core engine services when the app module starts, then drives per-frame work. Each
 * frame, the back key opens the SDK exit dialog, GameContext polls for screen resizes, unit
 * proxies and UpdaterMgr's objects update; the camera updates in late update. A long three-finger
 * touch can ask whether to turn on debug mode. OnDestroy tears down tweens, UI and managers and
 * clears the static instance.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class GameEngineModule : BaseAppModule
{
    /// <summary>
    /// Records where and when each finger was first seen by the debug-mode check, keyed by
    /// fingerId.
    /// </summary>
    public class TouchInfo
    {
        public int fingerId;
        public float touchBeginTime;
        public Vector3 touchPos;
        public float distBeginPos;
    }

    static GameEngineModule _instance;
    Dictionary<int, TouchInfo> touchInfos = new Dictionary<int, TouchInfo>();

    public static GameEngineModule instance
    {
        get
        {
            return _instance;
        }
    }

    public override void OnInit()
    {
        base.OnInit();
        _instance = this;
        // GameContext.root must be set before OnInit, since the SDK and every component below
        // attach to it.
        SDK.Init(GameContext.root);
        GameContext.root.AddComponent<BuglyInit>();

        DOTween.Init();
        // ResUrl.Init queries SDK.Instance on Android, so it follows SDK.Init.
        ResUrl.Init();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        // This resets the resize callback chain, so resize listeners must register after this
        // point.
        GameContext.Init();
        GameContext.root.AddComponent<CoroutineManager>();
        GameContext.root.AddComponent<LoaderManager>();
        GameContext.root.AddComponent<LoomMgr>();
        // BaseSettings.InitBaseSettings needs this SoundManager, so it has to run after OnInit.
        GameContext.root.AddComponent<SoundManager>();
        GameContext.root.AddComponent<ShaderGlobalSetter>();

        ConfigManager.Instance.InitAppRawText();
    }
    
    public override void OnAppQuit()
    {

    }

    public override void OnAppFocus()
    {

    }
	
	public override void OnAppLostFocus()
    {

    }

    public override void OnUpdate(float dt)
    {
        base.OnUpdate(dt);
        // On Android the back button is reported as Escape.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            SDK.Instance.Call("showExitDialog");
        }

        GameContext.Update(dt);
        Singleton<UnitProxyMgr>.Instance.Update(dt);
        Singleton<UpdaterMgr>.Instance.UpdateAll(dt);

        //three finger touch 8s, open debug screeen
        CheckOpenDebugMode();
    }

    private void CheckOpenDebugMode()
    {
        // Runs only while GameContext.checkDebugMode is on and exactly three fingers are touching.
        if ( GameContext.checkDebugMode
            && Input.touchCount == 3)
        {
            bool continueCheck = true;
            for (int i = 0; i < 3; ++i)
            {
                var touch = Input.GetTouch(i);
                TouchInfo touchInfo = null;
                // A finger is recorded on the first frame it is seen; later frames compare against
                // that first position and time.
                touchInfos.TryGetValue(touch.fingerId, out touchInfo);
                if (touchInfo == null)
                {
                    touchInfo = new TouchInfo();
                    touchInfo.fingerId = touch.fingerId;
                    touchInfo.touchBeginTime = Time.time;
                    touchInfo.touchPos = touch.position;
                    touchInfos.Add(touch.fingerId, touchInfo);
                    continueCheck = false;
                }
                else if (Vector2.Distance(touchInfo.touchPos, touch.position) >= 200f
                    && Time.time - touchInfo.touchBeginTime >= 8)
                {
                    // A finger qualifies once it is at least 200 pixels from its first position
                    // and 8 seconds have passed; the check goes on only when all three do.
                }
                else
                {
                    continueCheck = false;
                }
            }

            if(continueCheck && UIAlert.instance)
            {
                UIAlert.Alert("是否开启调试模式？", "警告", UIAlert.OK | UIAlert.CANCEL, (flag, args, isTog) =>
                {
                    if (flag == UIAlert.OK)
                    {
                        // Confirming only stores the openDebugScreen preference as "true".
                        PlayerPrefs.SetString("openDebugScreen", "true");
                    }
                }, "确定",  "取消");
            	
            }
            
        }
        else
        {
            // Fingers lifted start the hold anew, even when the platform reuses their ids.
            touchInfos.Clear();
        }
    }

	public override void OnLateUpdate()
	{
        base.OnLateUpdate();
		// The camera updates in late update, after all Update calls of the frame.
		Singleton<CameraControl>.Instance.OnUpdate(Time.deltaTime);
	}

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Kills running tweens and clears DOTween's cached tweens and pools.
        DOTween.KillAll();
        DOTween.ClearCachedTweens();
        DOTween.Clear(true);

        UIJoyStick.Destroy();
        Singleton<InputManager>.Instance.Destroy();
        Singleton<ViewManager>.Instance.Destroy();
        SingletonMonoBehaviour<LoaderManager>.Instance.Destroy();
        // Drops every resize callback so no listener outlives the module.
        GameContext.RemoveAllCallback();
        if (UIAlert.instance != null)
        {
            UIAlert.instance.OnDestroy();
        }
        // After teardown, GameEngineModule.instance returns null.
        _instance = null;
    }
}
