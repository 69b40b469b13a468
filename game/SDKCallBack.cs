/*
 * Receives the platform SDK's callbacks on the root object. instance is the live one; an SDK init
 * failure is handled only once allowHandleSDKInitFailure is set (after the root UI exists).
 */
using UnityEngine;

public class SDKCallBack : MonoBehaviour
{
    public static SDKCallBack instance;
    public bool allowHandleSDKInitFailure;

    void Awake()
    {
        instance = this;
    }

    public void Destroy()
    {
        if (instance == this) instance = null;
    }
}
