/*
 * A unit in the scene seen from script: its root transform, its body parts (the one with bodyType 1
 * is the main part), its ACTIVE or DEACTIVE state read by UnitProxyMgr, and position and facing
 * access. Subclasses hook position, scale and body part loads and the two release steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseUnitProxy
{
    public enum State
    {
        DEACTIVE,
        ACTIVE,
    }

    protected State mState = State.DEACTIVE;
    protected Transform mMainTS;
    protected List<BodyPart> mBodyParts = new List<BodyPart>();
    protected BodyPart mMainBodyPart;

    public State state
    {
        get { return mState; }
        set { mState = value; }
    }

    public BodyPart mainBodyPart
    {
        get { return mMainBodyPart; }
    }

    public void SetTransform(Transform trans)
    {
        mMainTS = trans;
    }

    public Vector3 position
    {
        get { return mMainTS.position; }
        set
        {
            mMainTS.position = value;
            OnPositionChange();
        }
    }

    public float scale
    {
        get { return mMainTS.localScale.x; }
        set
        {
            mMainTS.localScale = new Vector3(value, value, value);
            OnScaleChange();
        }
    }

    public virtual float angle
    {
        get { return mMainTS.eulerAngles.y; }
        set { mMainTS.eulerAngles = new Vector3(mMainTS.eulerAngles.x, value, mMainTS.eulerAngles.z); }
    }

    public virtual Vector3 forward
    {
        get { return mMainTS.forward; }
    }

    public virtual Vector3 eulerAngles
    {
        get { return mMainTS.eulerAngles; }
    }

    /// <summary>
    /// Turns the unit at once to face a point, or a direction when isDir is true, on the ground
    /// plane; smooth turning is left to subclasses.
    /// </summary>
    public virtual void SetFaceTarget(Vector3 target, bool smooth, bool isDir = false)
    {
        Vector3 dir = isDir ? target : target - position;
        dir.y = 0;
        if (dir.sqrMagnitude > 0)
        {
            angle = GameUtility.GetAngle(Vector3.forward, dir);
        }
    }

    /// <summary>
    /// Binds a loaded model to a new body part of this unit and reports the load.
    /// </summary>
    public BodyPart AddBodyPart(GameObject model, int bodyType)
    {
        BodyPart part = new BodyPart();
        part.bodyType = bodyType;
        part.SetModel(model);
        mBodyParts.Add(part);
        if (bodyType == 1)
        {
            mMainBodyPart = part;
        }
        OnBodyPartLoaded(part);
        return part;
    }

    public virtual void OnBodyPartLoaded(BodyPart part)
    {
    }

    protected virtual void OnPositionChange()
    {
    }

    protected virtual void OnScaleChange()
    {
    }

    public virtual void Reset()
    {
    }

    public virtual void Update(float dt)
    {
    }

    public virtual void OnBeforeRelease()
    {
    }

    public virtual void Release()
    {
        mState = State.DEACTIVE;
        mBodyParts.Clear();
        mMainBodyPart = null;
    }
}
