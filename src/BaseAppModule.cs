/*
 * Abstract base for feature modules: every lifecycle hook (init, destroy, quit, focus changes,
 * per-frame, fixed and late updates) does nothing by default, so subclasses override only the ones
 * they need.
 */
using UnityEngine;
/// <summary>
/// 功能模块基类
/// </summary>
public abstract class BaseAppModule
{
    public virtual void OnInit()
    {

    }
    public virtual void OnDestroy()
    {

    }
    public virtual void OnAppQuit()
    {

    }
    public virtual void OnAppFocus()
    {

    }
    public virtual void OnAppLostFocus()
    {

    }
    public virtual void OnUpdate(float dt)
    {

    }

    public virtual void OnFixedUpdate()
    {

    }
    public virtual void OnLateUpdate()
    {

    }

}
