/*
 * Small helpers the UI and units share: activation that skips objects already in the asked state,
 * the signed yaw angle between two directions, the CDN host's address for failure reports, and the
 * AddListener/AddComponent shorthands.
 */
using System;
using System.Net;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class GameUtility
{
    public static void SetActiveSelf(this GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active) go.SetActive(active);
    }

    public static void SetActive(GameObject go, bool active)
    {
        SetActiveSelf(go, active);
    }

    /// <summary>Yaw in degrees from one direction to another, positive clockwise seen from above.</summary>
    public static float GetAngle(Vector3 from, Vector3 to)
    {
        from.y = 0;
        to.y = 0;
        float angle = Vector3.Angle(from, to);
        return Vector3.Cross(from, to).y < 0 ? -angle : angle;
    }

    public static string GetCdnIpAddress()
    {
        try
        {
            string host = new Uri(ApplicationConfig.cdnResPatchUrl).Host;
            return string.Join(",", Array.ConvertAll(Dns.GetHostAddresses(host), a => a.ToString()));
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    public static void AddListener(this Button button, UnityAction action)
    {
        button.onClick.AddListener(action);
    }

    public static T AddComponent<T>(this Component component) where T : Component
    {
        return component.gameObject.AddComponent<T>();
    }
}
