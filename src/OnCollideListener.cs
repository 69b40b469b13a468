/*
 * Forwards Unity trigger-enter events on this GameObject to a single callback that callers can
 * replace.
 */
using UnityEngine;

public class OnCollideListener : MonoBehaviour
{
    public delegate void OnColliderTriggerEnter(Collider col);
    public OnColliderTriggerEnter _OnTriggerEnter = null;
    public void SetOnTriggerEnter(OnColliderTriggerEnter func)
    {
        _OnTriggerEnter = func;
    }

    public void OnTriggerEnter(Collider kOther)
    {
        if (null != _OnTriggerEnter)
        {
            _OnTriggerEnter(kOther);
        }
    }

    void OnDisable()
    {
        // Disabling drops the callback, so it has to be set again after the component is
        // re-enabled.
        _OnTriggerEnter = null;
    }

    void OnDestory()
    {
        _OnTriggerEnter = null;
    }
}
