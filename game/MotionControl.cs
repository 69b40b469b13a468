/*
 * A forced straight motion of a unit toward targetPos (a dash or knock-back): the speed goes from
 * speed to endSpeed over the way, bound units are carried by the same steps, and unless
 * crossNotWalkable is set the motion ends before a blocked tile of the scene grid. End calls the
 * end callback when asked to.
 */
using System.Collections.Generic;
using UnityEngine;

public class MotionControl
{
    public delegate void OnMotionEnd();

    public bool active;
    public float speed;
    public float endSpeed;
    public BaseUnitProxy executor;
    public Vector3 targetPos;
    public bool crossNotWalkable;

    private OnMotionEnd mEndCallback;
    private float mTotalDistance;
    private readonly List<BaseUnitProxy> mBinds = new List<BaseUnitProxy>();

    public void SetEndCallback(OnMotionEnd callback)
    {
        mEndCallback = callback;
    }

    public void Reset()
    {
        active = false;
        mEndCallback = null;
        mBinds.Clear();
    }

    public void Start()
    {
        active = true;
        mTotalDistance = Vector3.Distance(executor.position, targetPos);
    }

    public void AddBindMotion(BaseUnitProxy target)
    {
        mBinds.Add(target);
    }

    public void OnUpdate(float dt)
    {
        if (!active)
        {
            return;
        }
        Vector3 pos = executor.position;
        float left = Vector3.Distance(pos, targetPos);
        float t = mTotalDistance > 0 ? 1f - left / mTotalDistance : 1f;
        Vector3 next = Vector3.MoveTowards(pos, targetPos, Mathf.Lerp(speed, endSpeed, t) * dt);
        if (!crossNotWalkable && XPathfinder.Instance != null && !XPathUtil.IsWalkable(next))
        {
            End(true);
            return;
        }
        executor.position = next;
        foreach (BaseUnitProxy bind in mBinds)
        {
            bind.position += next - pos;
        }
        if (next == targetPos)
        {
            End(true);
        }
    }

    public void End(bool callBack)
    {
        if (!active)
        {
            return;
        }
        active = false;
        mBinds.Clear();
        OnMotionEnd callback = mEndCallback;
        mEndCallback = null;
        if (callBack && callback != null)
        {
            callback();
        }
    }
}
