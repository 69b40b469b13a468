/*
 * Plain HTTP GET requests: the callback gets the reply text on the main thread, or null when the
 * request fails.
 */
using System;
using System.Collections;
using UnityEngine;

public class HttpRequest : Singleton<HttpRequest>
{
    public void RequestByUrl(string url, Action<string> callback)
    {
        CoroutineManager.Instance.StartCoroutine(Get(url, callback));
    }

    private IEnumerator Get(string url, Action<string> callback)
    {
        WWW www = new WWW(url);
        yield return www;
        string result = string.IsNullOrEmpty(www.error) ? www.text : null;
        if (result == null)
        {
            GLogger.Error("HttpRequest " + url + ": " + www.error);
        }
        www.Dispose();
        callback(result);
    }
}
