/*
 * Drives a unit's movement, facing and body-part animation on top of BaseUnitProxy. Each move
 * request sets speed, turn speed and facing mode on an owned MoveControl, then starts one of three
 * things: a path run, a path search toward a point, or a search along a direction. A smooth facing
 * change is stored as the controller's target direction. An instant change goes through the base
 * class and then refreshes the controller. Each Update ticks the base proxy, then every body part,
 * then the controller, and Release stops the path, turns the obstacle off and drops the three Lua
 * hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using XLua;
public class MoveUnitProxy : BaseUnitProxy
{
    /// <summary>
    /// Created once in the constructor and kept for the proxy's lifetime; Reset and Release reuse
    /// it rather than replacing it.
    /// </summary>
    protected MoveControl mMoveControl;
    
    [CSharpCallLua]
    public System.Action lua_OnMoveStart;

    [CSharpCallLua]
    public System.Action lua_OnMoveEnd;

    [CSharpCallLua]
    public System.Action<Vector3> lua_OnMovePathNode;

    public MoveUnitProxy()
    {
        // The controller is handed this proxy as its controller before any move call can reach it.
        mMoveControl = new MoveControl();
        mMoveControl.controller = this;
    }

    public override void Reset()
    {
        base.Reset();

        // Of the controller's settings, only the obstacle flag is cleared on reset.
        mMoveControl.isObstacle = false;
    }

    public MoveControl moveControl
    {
        get
        {
            return mMoveControl;
        }
    }

    protected override void OnScaleChange()
    {
        base.OnScaleChange();
    }


    public void SetSmoothAngle(float angle)
    {     
        // Builds a facing vector from the yaw while keeping the current x and z tilt, then asks
        // for a smooth turn. For example, yaw 90 with no tilt gives (1, 0, 0), which SetFaceTarget
        // then flattens and normalizes.
        SetFaceTarget(Quaternion.Euler(mMainTS.eulerAngles.x, angle, mMainTS.eulerAngles.z) * Vector3.forward, true, true);
    }

    public override void SetFaceTarget(Vector3 target, bool smooth, bool isDir = false)
    {
        // A smooth turn only records the goal. A point target becomes the offset from the unit, y
        // is dropped and the vector is normalized, so target (3, 5, 4) seen from the origin gives
        // (0.6, 0, 0.8). A target at the unit's own position yields a zero vector.
        if (smooth == true)
        {
            Vector3 dir = target;
            if (isDir == false)
            {
                dir = target - position;
            }
            dir.y = 0;
            dir.Normalize();
            mMoveControl.targetDirection = dir; 
        }
        else
        {
            // Instant facing rotates through the base class first, and only then is the controller
            // told to refresh its direction.
            base.SetFaceTarget(target, smooth, isDir);
            mMoveControl.ForceUpdateDir();
        }
    }

    public override float angle
    {
        get
        {
            return base.angle;
        }
        set
        {
            base.angle = value;
            // Setting the yaw directly also refreshes the controller, in the same order as instant
            // facing.
            mMoveControl.ForceUpdateDir();
        }
    }

    public XNode GetCellNode()
    {
        return XPathUtil.GetNode(position.x, position.z);
    }

    public override Vector3 forward
    {
        get
        {
            // While a smooth turn is pending, forward reports where the unit is turning to, not
            // where the transform points now; GetBaseForward gives the transform's current facing.
            if (mMoveControl != null && mMoveControl.hasSmoothTargetDirection == true)
            {
                return mMoveControl.targetDirection;
            }
            return base.forward;
        }    
    }


    public override Vector3 eulerAngles
    {
        get
        {
            if (mMoveControl != null && mMoveControl.hasSmoothTargetDirection == true)
            {
                // Mirrors forward: during a smooth turn only the yaw toward the target direction
                // is reported, with x and z returned as zero.
                return new Vector3(0, GameUtility.GetAngle(Vector3.forward, forward), 0);
            }
            return base.eulerAngles;
        }
    }

    public Vector3 GetBaseForward()
    {
        return base.forward;
    }

    public virtual void MoveByDirection(Vector3 moveDir, float moveSpeed, float turnSpeed)
    {
        mMoveControl.moveSpeed = moveSpeed;
        mMoveControl.turnSpeed = turnSpeed;
        // The move direction also becomes the facing goal. Path-driven facing is switched off
        // here, while MoveByPath and MoveByTarget switch it on.
        mMoveControl.targetDirection = moveDir;
        mMoveControl.autoDirectionByPath = false;
        mMoveControl.SearchPath(moveDir, 3f);
    }

    public virtual void MoveByPath(Vector3[] path, float moveSpeed, float turnSpeed, bool isBroadCastPath = false)
    {
        mMoveControl.autoDirectionByPath = true;
        mMoveControl.moveSpeed = moveSpeed;
        mMoveControl.turnSpeed = turnSpeed;
        mMoveControl.RunPath(path, isBroadCastPath);
    }

    public virtual void MoveByTarget(Vector3 target, float moveSpeed, float turnSpeed, int cutPathNodeCount = 0)
    {
        mMoveControl.moveSpeed = moveSpeed;
        mMoveControl.turnSpeed = turnSpeed;
        mMoveControl.autoDirectionByPath = true;
        // The search starts from the current position; cutPathNodeCount is passed on unchanged.
        mMoveControl.SearchPath(position, target, cutPathNodeCount);
    }

    public virtual void StopWalk()
    {
        mMoveControl.StopPath();
        mMoveControl.ForceUpdateDir();
    }

    public bool isMovePathEnd()
    {
        return mMoveControl.isMovePathEnd;
    }

    protected override void OnPositionChange()
    {
        base.OnPositionChange();
        mMoveControl.OnPositionChange();
    }

    public virtual void OnMoveEnd()
    {
        // Each Lua hook is called only when one is assigned; Release sets all three back to null.
        if (lua_OnMoveEnd != null)
        {
            lua_OnMoveEnd();
        }
    }

    public virtual void OnMoveStart()
    {
        if (lua_OnMoveStart != null)
        {
            lua_OnMoveStart();
        }
    }

    public virtual void OnMovePathNode(Vector3 node)
    {
        if (lua_OnMovePathNode != null)
        {
            lua_OnMovePathNode(node);
        }       
    }

    /// <summary>
    /// Unlike the trigger and parameter setters below, this reaches every body part whatever its
    /// state; only a deactivated proxy is skipped.
    /// </summary>
    public virtual  void ForceAnimationEnd(int animstate)
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            p.ForceAnimationEnd(animstate);
        }
    }




    public virtual void SetAnimatorTrigger(int animstate, float playSpeed)
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            // Triggers go only to ACTIVE parts; parts in any other state keep their current
            // animation.
            if (p.state != BodyPart.BodyPartState.ACTIVE)
            {
                continue;
            }
             
            p.SetAnimatorTrigger(animstate, playSpeed);
        }
    }

    public virtual void SetAnimatorQueueTrigger(List<AnimatorTriggerInfo> triggerInfos)
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            if (p.state != BodyPart.BodyPartState.ACTIVE)
            {
                continue;
            }
            p.SetAnimatorQueueTrigger(triggerInfos);
        }
    }

    public virtual void SetAnimatorQueueTrigger(List<int> triggerInfos)
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            if (p.state != BodyPart.BodyPartState.ACTIVE)
            {
                continue;
            }
            p.SetAnimatorQueueTrigger(triggerInfos);
        }
    }

    public virtual void SetAnimatorParamter(string paramterName, int value)
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            if (p.state != BodyPart.BodyPartState.ACTIVE)
            {
                continue;
            }
            p.SetAnimatorParamter(paramterName, value);
        }
    }

    public virtual void ChangePlaySpeed(float spd)
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            // Play speed goes to every part that has an animator control, including non-ACTIVE
            // ones.
            if (p.animatorControl == null)
            {
                continue;
            }
            p.animatorControl.ChangePlaySpeed(spd);
           
        }
    }

    public virtual void AsyncAnimation()
    {
        if (mState == State.DEACTIVE || mainBodyPart == null)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            // Each other ACTIVE part is synced to the main part's animator control; the main part
            // itself is skipped, and nothing happens without a main part.
            if (mainBodyPart == p || p.state != BodyPart.BodyPartState.ACTIVE)
            {
                continue;
            }
            p.AsyncAnimation(mainBodyPart.animatorControl);
        }
    }

    public virtual bool IsInAnimationState(int anim)
    {
        // Only the main part's animator is asked; a deactivated proxy, a missing main part or a
        // missing animator answers false.
        if (mState == State.DEACTIVE || mainBodyPart == null || mainBodyPart.animatorControl == null)
        {
            return false;
        }
        return mainBodyPart.animatorControl.IsInState(anim);
    }

    public virtual void ForceReady()
    {
        if (mState == State.DEACTIVE)
        {
            return;
        }
        foreach (BodyPart p in mBodyParts)
        {
            // Parts without an animator control and FREEZE parts are skipped; every other state,
            // not only ACTIVE, is sent to ready.
            if (p.animatorControl == null || p.state == BodyPart.BodyPartState.FREEZE)
            {
                continue;
            }
            p.animatorControl.ToReady();
        }
    }



    public override void Update(float dt)
    {
        base.Update(dt);
        // Per-frame order: base proxy, then each body part, then the movement controller.
        foreach (BodyPart p in mBodyParts)
        {
            p.Update(dt);
        }
        mMoveControl.Update(dt);
    }

    public override void Release()
    {
        base.Release();
        // After the base release, movement stops, the obstacle is switched off and the hooks are
        // cleared so none of them can fire again.
        mMoveControl.StopPath();
        mMoveControl.EnableObstacle(false);
        lua_OnMoveEnd = null;
        lua_OnMoveStart = null;
        lua_OnMovePathNode = null;
    }
}
