/*
 * Coroutine that fetches a URL with Unity's WWW, optionally posting a form, and reports progress
 * every frame until the request finishes, fails or stalls. Up to MAX_RETRYTIME attempts are made:
 * the first uses the primary URL and later ones use the backup URL from ResUrl.GetBackupCdnUrl,
 * with RETRY_WAITTIME seconds between them. It is meant to be driven as a Unity coroutine.
 * onDownloadFinished receives the WWW, which is disposed right after a successful callback
 * returns. Exceptions thrown by either callback are logged and do not stop the coroutine.
 */
using UnityEngine;
using System.Collections;
using System;

public class ExtDownloader
{
    /// <summary>
    /// Total attempts, not extra retries: 2 means one try on the primary URL and one on the backup
    /// URL.
    /// </summary>
    private static int MAX_RETRYTIME = 2;
    private static float RETRY_WAITTIME = 1.0f;
    /// <summary>
    /// Seconds a request may sit at zero progress before it is abandoned; it is public and shared,
    /// so changing it affects every running download.
    /// </summary>
    public static float timeOutLimit = 10f;

    private static DateTime _startDT = new DateTime(1970, 1, 1);

    /// <summary>
    /// Milliseconds from _startDT to the local DateTime.Now, used as the time part of the
    /// cache-busting value.
    /// </summary>
    private static double GenTotalMillseconds()
    {
        TimeSpan ts = DateTime.Now.Subtract(_startDT);
        return ts.TotalMilliseconds;
    }

    public static IEnumerator Download(string url, bool isAppendRandomVer, Action<bool, WWW> onDownloadFinished, Action<float> onDownloadProgress = null, WWWForm wwwForm = null)
    {
        string urlToDown;
        for (int i = 0; i < MAX_RETRYTIME; i++)
        {
            urlToDown = Uri.EscapeUriString(ResUrl.GetBackupCdnUrl(url, i > 0));
            if (isAppendRandomVer)
                urlToDown = ApplicationConfig.ModifyUrl(urlToDown, string.Format("{0:F0}{1:F0}", GenTotalMillseconds(), UnityEngine.Random.Range(100000f, 999999f)));

            GLogger.Info("[{0}]: begin download ({1})", i + 1, urlToDown);

            bool isDone = false;
            // Real time, so the stall timeout is unaffected by Time.timeScale.
            float startBeginTime = Time.realtimeSinceStartup;

            WWW www;
            if (wwwForm == null)
            {
                www = new WWW(urlToDown);
            }
            else
            {
                www = new WWW(urlToDown, wwwForm);
            }

            while (true)
            {
                if (onDownloadProgress != null)
                {
                    try
                    {
                        onDownloadProgress(www.progress);
                    }
                    catch (Exception e)
                    {
                        GLogger.Error("ExtDownloader onDownloadProgress call error ({0})({1})", urlToDown, e.Message);
                    }
                }

                if (www.isDone)
                {
                    // A finished request counts as success only when it has no error.
                    isDone = (null == www.error);
                    break;
                }

                if (www.error == null)
                {
                    // The timeout applies only while progress is exactly zero; once any bytes
                    // arrive, the request may run as long as it needs.
                    if (0f == www.progress)
                    {
                        if (Time.realtimeSinceStartup - startBeginTime >= timeOutLimit)
                        {
                            GLogger.Error("[{0}]: download timeout ({1})", i + 1, urlToDown);
                            break;
                        }
                    }
                }
                else
                {
                    break;
                }
                // Waits one frame before polling again.
                yield return null;
            }

            if (isDone)
            {
                GLogger.Info("{0}: download successful ({1})", i + 1, urlToDown);
                // The callback must copy anything it needs from www, because the asset bundle is
                // unloaded and www is disposed right after it returns.
                if (onDownloadFinished != null)
                {
                    try
                    {
                        onDownloadFinished(true, www);
                    }
                    catch (Exception e)
                    {
                        BaseLogger.Error("ExtDownloader onDownloadFinished call error ({0})({1})", urlToDown, e.Message);
                    }
                }
                if (null != www.assetBundle)
                {
                    // Unload(false) frees the bundle but keeps any assets already loaded from it.
                    www.assetBundle.Unload(false);
                }
                www.Dispose();
                break;
            }
            else
            {
                BaseLogger.Error("[{0}]: download failed ({1})-({2})", i + 1, urlToDown, www.error);
                // On the last attempt, failure is reported with the failed WWW so that the caller
                // can read its error.
                if (i >= MAX_RETRYTIME - 1)
                {
                    if (onDownloadFinished != null)
                    {
                        try
                        {
                            onDownloadFinished(false, www);
                        }
                        catch (Exception e)
                        {
                            GLogger.Error("ExtDownloader onDownloadFinished call error ({0})({1})", urlToDown, e.Message);
                        }
                    }

                    if (www.isDone)
                    {
                        www.Dispose();
                    }
                    break;
                }
                else
                {
                    if (www.isDone)
                    {
                        //回收内存
                        www.Dispose();
                    }

                    BaseLogger.Info("Download wait begin");
                    // Pause before the next attempt, which switches to the backup URL.
                    yield return new WaitForSeconds(ExtDownloader.RETRY_WAITTIME);
                    BaseLogger.Info("Download wait end");
                }
            }
        }
        // Yields true as the final step once the attempts end.
        yield return true;
    }
}
