/*
 * Front for the platform SDK (login, exit dialog, device queries). On Android the calls go to the
 * platform; that platform is not here, so Call logs the method and CallReturn answers empty, the
 * "not supported" answer that the callers already handle.
 */
using UnityEngine;

public class SDK
{
    static SDK mInstance;
    GameObject mRoot;

    public static SDK Instance
    {
        get
        {
            if (mInstance == null) mInstance = new SDK();
            return mInstance;
        }
    }

    public static void Init(GameObject root)
    {
        Instance.mRoot = root;
        GLogger.Info("SDK init on {0}", root == null ? "null" : root.name);
    }

    public void Call(string method)
    {
        GLogger.Info("SDK call {0}: no platform SDK here", method);
    }

    public string CallReturn(string method)
    {
        GLogger.Info("SDK call {0}: no platform SDK here", method);
        return string.Empty;
    }
}
