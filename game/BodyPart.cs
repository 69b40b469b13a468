/*
 * One loaded model of a unit: its SceneUnitInfo, first collider and animator control. Only ACTIVE
 * parts take animation triggers; a FREEZE part keeps its animator paused.
 */
using System.Collections.Generic;
using UnityEngine;

public class BodyPart
{
    public enum BodyPartState
    {
        LOADING,
        ACTIVE,
        FREEZE,
    }

    public BodyPartState state = BodyPartState.LOADING;
    public int bodyType;
    public SceneUnitInfo sceneUnitInfo;
    public Collider collider;
    public AnimatorControl animatorControl;

    public void SetModel(GameObject model)
    {
        // An existing SceneUnitInfo is reused; otherwise one is added, so every bound model has
        // one.
        sceneUnitInfo = model.GetComponent<SceneUnitInfo>();
        if (sceneUnitInfo == null)
        {
            sceneUnitInfo = model.AddComponent<SceneUnitInfo>();
        }
        // Searches the model itself and then its children; null if none has a collider.
        collider = model.GetComponentInChildren<Collider>();
        // A new AnimatorControl starts in READY at speed 1. With no animator this stays null, and
        // every animation method below does nothing.
        animatorControl = sceneUnitInfo.animator != null ? new AnimatorControl(sceneUnitInfo.animator) : null;
        state = BodyPartState.ACTIVE;
    }

    public void ForceAnimationEnd(int animstate)
    {
        if (animatorControl != null)
        {
            animatorControl.OnAnimEnd(animstate);
        }
    }

    public void SetAnimatorTrigger(int animstate, float playSpeed)
    {
        if (animatorControl != null)
        {
            animatorControl.SetTrigger(animstate, playSpeed);
        }
    }

    public void SetAnimatorQueueTrigger(List<AnimatorTriggerInfo> triggerInfos)
    {
        if (animatorControl != null)
        {
            animatorControl.SetQueueTrigger(triggerInfos);
        }
    }

    /// <summary>
    /// Each code plays at speed 1. For [a, b], a starts at once, b plays when a ends, then READY.
    /// An empty list goes straight to READY.
    /// </summary>
    public void SetAnimatorQueueTrigger(List<int> triggerInfos)
    {
        List<AnimatorTriggerInfo> infos = new List<AnimatorTriggerInfo>();
        foreach (int anim in triggerInfos)
        {
            infos.Add(new AnimatorTriggerInfo { animState = anim, playSpeed = 1f });
        }
        SetAnimatorQueueTrigger(infos);
    }

    /// <summary>
    /// Writes the animator parameter directly, so AnimatorControl.currentState does not see the
    /// change.
    /// </summary>
    public void SetAnimatorParamter(string paramterName, int value)
    {
        if (animatorControl != null)
        {
            animatorControl.animator.SetInteger(paramterName, value);
        }
    }

    /// <summary>
    /// Copies only the main part's state and play speed. Its own queue is cleared, and its global
    /// speed and pause stay as they are.
    /// </summary>
    public void AsyncAnimation(AnimatorControl main)
    {
        if (animatorControl != null && main != null)
        {
            animatorControl.SetTrigger(main.currentState, main.playSpeed);
        }
    }

    public void Update(float dt)
    {
        if (animatorControl != null)
        {
            // Set again every update, so leaving FREEZE unpauses the animator on the next call.
            animatorControl.paused = state == BodyPartState.FREEZE;
        }
    }
}
