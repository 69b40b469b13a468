/*
 * Plays ANIM_STATE codes on a unit's Animator through its "AnimState" integer parameter. A queue of
 * states moves on when the current state ends (OnAnimEnd); an empty queue falls back to READY. The
 * animator speed is the state's play speed times the unit's global play speed, or 0 while paused.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorControl
{
    public readonly Animator animator;
    public int currentState;
    public float playSpeed = 1f;
    private float mGlobalSpeed = 1f;
    private bool mPaused;
    private readonly Queue<AnimatorTriggerInfo> mQueue = new Queue<AnimatorTriggerInfo>();

    public AnimatorControl(Animator animator)
    {
        this.animator = animator;
        Play(ANIM_STATE.READY, 1f);
    }

    public bool paused
    {
        get { return mPaused; }
        set
        {
            mPaused = value;
            ApplySpeed();
        }
    }

    private void Play(int animState, float speed)
    {
        currentState = animState;
        playSpeed = speed;
        animator.SetInteger("AnimState", animState);
        ApplySpeed();
    }

    private void ApplySpeed()
    {
        animator.speed = mPaused ? 0f : playSpeed * mGlobalSpeed;
    }

    public void SetTrigger(int animState, float speed)
    {
        mQueue.Clear();
        Play(animState, speed);
    }

    public void SetQueueTrigger(List<AnimatorTriggerInfo> triggerInfos)
    {
        mQueue.Clear();
        foreach (AnimatorTriggerInfo info in triggerInfos)
        {
            mQueue.Enqueue(info);
        }
        OnAnimEnd(currentState);
    }

    /// <summary>
    /// The end of animState moves to the next queued state, or to READY; an end of any other
    /// state is ignored.
    /// </summary>
    public void OnAnimEnd(int animState)
    {
        if (animState != currentState)
        {
            return;
        }
        if (mQueue.Count > 0)
        {
            AnimatorTriggerInfo next = mQueue.Dequeue();
            Play(next.animState, next.playSpeed);
        }
        else
        {
            Play(ANIM_STATE.READY, 1f);
        }
    }

    public void ChangePlaySpeed(float spd)
    {
        mGlobalSpeed = spd;
        ApplySpeed();
    }

    public bool IsInState(int anim)
    {
        return currentState == anim;
    }

    public void ToReady()
    {
        SetTrigger(ANIM_STATE.READY, 1f);
    }
}
