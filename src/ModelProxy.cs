/*
 * Wraps a unit's transform for yaw access and passes animation key-frame event strings to a Lua
 * callback when one is set; Release drops both the callback and the transform.
 */
using XLua;
using System;
using UnityEngine;

public class ModelProxy : IAnimatorKeyFrameEvent
{
    [CSharpCallLua]
    public Action<string> lua_OnAnimationKeyEvent;

    public Transform mMainTS;

    public void SetTransform(Transform trans)
    {
        mMainTS = trans;
    }

    public void OnAnimationKeyEvent(string args)
    {
        if (lua_OnAnimationKeyEvent != null)
        {
            lua_OnAnimationKeyEvent(args);
        }
    }
    public void OnAnimEnd(int animState) { }

    public virtual float angle
    {
        get
        {
            return mMainTS.eulerAngles.y;
        }
        set
        {
            // Only a changed yaw is written, and the x and z tilt are kept.
            if (value != mMainTS.eulerAngles.y)
            {
                mMainTS.eulerAngles = new Vector3(mMainTS.eulerAngles.x, value, mMainTS.eulerAngles.z);
            }
        }
    }

    public void Release()
    {
        lua_OnAnimationKeyEvent = null;
        mMainTS = null;
    }
}
