/*
 * Starts crash reporting. The crash service is not here: off Android it only logs that reporting
 * is off.
 */
using UnityEngine;

public class BuglyInit : MonoBehaviour
{
    void Awake()
    {
        if (Application.platform != RuntimePlatform.Android) GLogger.Info("crash reporting off on {0}", Application.platform);
    }
}
