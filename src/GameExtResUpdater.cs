/*
 * Fetches a resource list from the CDN and compares it with the local list. It then downloads the
 * differing files one at a time, checks each file's MD5 and records it in the local list, and
 * finally stamps the local list with the server's resNum and resVersion. BeginDownload starts
 * DownloadResListFile, which passes the list text to CollectNeedUpdateResList, which starts
 * DownloadResItems; that coroutine runs UpdateFileByHttpRequest for each file and waits on its
 * callbacks. Progress, speed and counts live in fields shared by these coroutines and read by
 * GetProgress and Update. Download and write results pass from callbacks to waiting coroutines
 * through mAsyncWriteState and mAsyncError, which relies on files being fetched one at a time, as
 * DownloadResItems does.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class GameExtResUpdater : MonoBehaviour
{
	/// <summary>
	/// Steps of one file transfer, shared through mAsyncWriteState: Download until data arrives,
	/// Writing while an asynchronous file write runs, then Finished or Failure, which end the wait
	/// loops in UpdateFile and UpdateFileByHttpRequest.
	/// </summary>
	protected enum AsyncWriteFileState
	{
		Download = 0,
		Writing = 1,
		Finished = 2,
		Failure = 3,
    }

	/// <summary>
	/// Set in Awake and cleared in Destroy, so it holds the most recently awakened component.
	/// </summary>
	public static GameExtResUpdater Instance;

	/// <summary>
	/// True only when a local list exists and its resVersion is below its resNum; a null local list
	/// gives false.
	/// </summary>
	public static bool CheckNeedUpdateExtRes()
	{
		if (ApplicationConfig.localResList != null && ApplicationConfig.localResList.resVersion < ApplicationConfig.localResList.resNum)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Server list parsed in CollectNeedUpdateResList; each download reads its MD5s and versions,
	/// and OnDownLoadComplete writes its resNum and resVersion to the local list.
	/// </summary>
	protected ResList mResList;
	protected int mTotalFileCount;
	protected int mDownloadedFileCount;
	/// <summary>
	/// Sum of listed sizes of the files left after lua filtering; the denominator of GetProgress
	/// during file downloads.
	/// </summary>
	protected float mTotalDownLoadSize;
	/// <summary>
	/// Fraction reported by the list download, returned by GetProgress while the list is being
	/// fetched.
	/// </summary>
	protected float progress = 0.0f;

	public GameUpdaterState state
	{
		get { return mState; }
	}

	public bool downloadPause
	{
		get { return mDownloadPause; }
		set { mDownloadPause = value; }
	}

	public bool downloadCancel
	{
		get { return mDownloadCancel; }
		set { mDownloadCancel = value; }
	}
	/// <summary>
	/// Listed sizes of the files already finished; it adds ResItem.size, not the bytes actually
	/// received.
	/// </summary>
	protected float mDownLoadSize;

	/// <summary>
	/// Estimated bytes of the file in progress: its listed size times the download fraction, reset
	/// to zero at each file start and on success.
	/// </summary>
	protected float mCurrentDownLoadFileSize;
	
	protected List<ResItem> mDownloadFileList;

	/// <summary>
	/// Update's speed sampling uses this field, mDownloadSpeed and mDownloadLastSize: the time of
	/// the last sample, the resulting speed, and the total done at that sample.
	/// </summary>
	protected float mDownloadSpeedStartTime;

	protected float mDownloadSpeed;

	protected float mDownloadLastSize;
	
	protected GameUpdaterState mState;

	/// <summary>
	/// Stored by BeginDownload; OnDownLoadComplete and OnError call them only when set, and Destroy
	/// clears them.
	/// </summary>
	private Action Func_DownloadComplete;
	private Action<string> Func_DownloadError;

	/// <summary>
	/// Pause holds DownloadResItems between files and cancel ends its loop; cancel is also set
	/// internally when a file fails.
	/// </summary>
	protected bool mDownloadPause;
	protected bool mDownloadCancel;

	/// <summary>
	/// Example: 3,000,000 done plus a 2,000,000 file at 25% (500,000) over a 10,000,000 total gives
	/// 0.35. Any other state, including idle, failed or cancelled, reports 1.
	/// </summary>
	public virtual float GetProgress()
	{
		if (mState == GameUpdaterState.DownloadingResList)
		{
			return progress;
		}
		
		if (mState == GameUpdaterState.DownLoadingApp)
		{
			return (mDownLoadSize + mCurrentDownLoadFileSize) / mTotalDownLoadSize;			
		}

		return 1.0f;	
	}

	public void Awake()
	{
		Instance = this;
	}

	public void Destroy()
	{
		Instance = null;

		Func_DownloadComplete = null;
		Func_DownloadError = null;
		GameObject.Destroy(this);
	}

	/// <summary>
	/// Converts the byte total to megabytes, so 5,242,880 gives 5.
	/// </summary>
	public float GetTotalDownloadSize()
	{
		return mTotalDownLoadSize / 1024f / 1024f;
    }

    public int DownloadedFileCount
    {
        get { return mDownloadedFileCount; }
    }

    public int TotalFileCount
    {
        get { return mTotalFileCount; }
    }

    public virtual void BeginDownload(Action loadComplete, Action<string> loadError)
    {
        // Ignores the call while the list or a file is downloading, so the stored callbacks aren't
        // replaced mid-run.
        if(mState != GameUpdaterState.DownLoadingApp && mState != GameUpdaterState.DownloadingResList)
		{
			Func_DownloadComplete = loadComplete;
			Func_DownloadError = loadError;		

			StartCoroutine(DownloadResListFile());
		}
    }

    public void OnError(string error)
	{
		if (Func_DownloadError != null)
			Func_DownloadError(error);
	}

    /// <summary>
    /// Linear search of the pending list by path; false before any list has been compared.
    /// </summary>
    public bool IsDownloading(string filePath)
    {
        if (mDownloadFileList != null)
            foreach (ResItem item in mDownloadFileList)
                if (item.path == filePath)
                    return true;
        return false;
    }

	void Update()
	{
		if (state == GameUpdaterState.DownLoadingApp)
		{
			float downloadingTime = Time.realtimeSinceStartup - mDownloadSpeedStartTime;
			// Resamples once a second, or on the first frame with elapsed time while the speed is
			// still zero, so a value appears right after the start.
			if (downloadingTime >= 1f || (mDownloadSpeed == 0f && downloadingTime > 0f))
			{
				float currentSize = mDownLoadSize + mCurrentDownLoadFileSize;
				// Growth since the last sample per second, clamped at zero if the total drops
				// below the last sample. Example: 3,145,728 now, 2,097,152 before, over 1 s gives
				// 1,048,576 per second and a speed of 1024.
				float kbps = Mathf.Max(currentSize - mDownloadLastSize, 0f) / downloadingTime;
				mDownloadSpeed = kbps / 1024f;
				mDownloadSpeedStartTime = Time.realtimeSinceStartup;
				mDownloadLastSize = currentSize;
			}
		}
	}

	/// <summary>
	/// Called for each file that passed its MD5 check, so the local list only gains verified
	/// entries.
	/// </summary>
	public static void AddLocalItem(ResItem item)
	{
		ApplicationConfig.localResList.AddItem(item);
		ApplicationConfig.MarkLocalResListDirty();
	}

	protected virtual void OnDownLoadComplete()
	{
		GLogger.Debug("分包资源下载完成 更新资源版本文件号 ver：{0}", mResList.resVersion);
        // Reached only when DownloadResItems ends without cancel, including when no file differed
        // and the list was empty.
        ApplicationConfig.UpdateLocalResList(mResList.resNum, mResList.resVersion);
		mState = GameUpdaterState.Success;

		if (Func_DownloadComplete != null)
			Func_DownloadComplete();
	}
	
	/// <summary>
	/// Returns true once the write has started, not when it ends; WriteFileFinished closes the
	/// stream and sets Finished. Returns false if an existing file can't be deleted or if opening
	/// the file or starting the write throws.
	/// </summary>
	public bool CreateBinFileAsync(string filePath, byte[] content)
	{
		AppTools.MakeSureDirExists(AppTools.GetFileDir(filePath));
		if (AppTools.IsExistFile(filePath))
		{
			if (!AppTools.DeleteFile(filePath))
			{
				return false;
			}
		}
		try
		{
			FileInfo info = new FileInfo(filePath);
			
            FileStream stream = info.Create();

            // The stream is passed as the async state so the completion callback can end the write
            // and close it.
            stream.BeginWrite(content, 0, content.Length, WriteFileFinished, stream);
			return true;
		}
		catch (System.Exception exception)
		{
			BaseLogger.Error("CreateBinFileAsync Failed, file: {0}({1})", filePath, exception.Message);
			return false;
		}
	}

	/// <summary>
	/// Completion callback of BeginWrite. The finally block sets Finished even when EndWrite
	/// throws, so waiting loops always end; the failure shows only through mAsyncError.
	/// </summary>
	void WriteFileFinished(IAsyncResult result)
	{
        try
        {
            FileStream stream = (FileStream)result.AsyncState;
            if (stream != null)
            {
                try
                {
                    stream.EndWrite(result);
                }
                finally
                {
                    stream.Close();
                }
            }		
        }
        catch (System.Exception exception)
        {
            mAsyncError = exception.Message;
        }
		finally
		{
			mAsyncWriteState = AsyncWriteFileState.Finished;
		}
    }

	protected AsyncWriteFileState mAsyncWriteState;

	protected string mAsyncError;

    /// <summary>
    /// Reset at the start of each UpdateFileByHttpRequest and set there when a write error message
    /// contains "Disk full".
    /// </summary>
    public bool diskFull;

    protected virtual IEnumerator DownloadResListFile()
    { 
        var isUpdated = false;
        mDownloadCancel = false;

        var resFileName = ApplicationConfig.GetServerResListUrl(true);
        var localFilePath = string.Format("{0}/{1}", ApplicationConfig.cacheRootPath, resFileName);

        var url =  string.Format("{0}/{1}",ApplicationConfig.cdnResPatchUrl, resFileName);
		BaseLogger.Debug("ResList下载地址:{0}", url);
        progress = 0;
        // The handler is invoked directly with OK below, so the list download starts at once and
        // the Quit branch isn't taken from this call.
        UIAlert.CloseHandler closeHandler = (int flag, object args, bool isOn) =>
        {
            if (flag == UIAlert.OK)
            {
                //开始下载文件列表
                mState = GameUpdaterState.DownloadingResList;
                StartCoroutine(ExtDownloader.Download(url, true
                 , (bool downOK, WWW www) =>
                 {
                     BaseLogger.Debug("ResList下载成功:{0}", www.url);
                     if (downOK)
                     {
                         // A body not starting with "#resNum" is rejected as a format error and is
                         // neither saved nor parsed.
                         if (!www.text.StartsWith("#resNum"))
                         {
                             mState = GameUpdaterState.NetworkError;
                             UpdateAPMSender.Send(1508,
                                "下载失败格式错误 " + www.url + "目标资源ip地址为:" + GameUtility.GetCdnIpAddress());
                             BaseLogger.Error("下载ResList失败，真实请求url：{0}，格式错误", www.url);
                             OnError("格式错误");
                             return;
                         }
                         // Set only for a well-formed list; the loop at the end of this coroutine
                         // waits on it.
                         isUpdated = true;
                         // The copy is saved under the cache path with a .bak suffix; if the write
                         // fails, only the success log is skipped and parsing still goes on.
                         if (AppTools.CreateBinFile(localFilePath + ".bak", www.bytes))
                         {
                             BaseLogger.Debug("下载ResList并写入到本地成功");
						 }
                         StartCoroutine(CollectNeedUpdateResList(www.text));
                     }
                     else
                     {
                         mState = GameUpdaterState.NetworkError;
                         // Response headers are joined into one string for the APM report.
                         string headers = "响应头：";
                         if (www.responseHeaders != null)
                         {
                             foreach (var header in www.responseHeaders)
                             {
                                 headers += header.Key + "=" + header.Value;
                             }
                         }

                         UpdateAPMSender.Send(1502,
                             "下载失败 " + www.url + " " + www.error + " 目标资源ip地址为:" +
                             GameUtility.GetCdnIpAddress() + " " + headers);

                         BaseLogger.Error("下载ResList失败，真实请求url：{0}，错误信息：{1}", www.url, www.error);
                         OnError(www.error);
                     }
                 }
                 , (prog) =>
                 {
                     progress = prog;
                 }));
            }
            else
            {
                Application.Quit();
            }
        };
        closeHandler(UIAlert.OK, null, false);

        while (!isUpdated)
		{
            yield return null;
		}
        yield return true;
    }

    /// <summary>
    /// The text is parsed through LoomMgr.RunAsync; the captured flag is polled each frame, so the
    /// comparison below runs only once mResList is filled.
    /// </summary>
    protected IEnumerator CollectNeedUpdateResList(string text)
	{
		bool ParseTextFinished = false;

		LoomMgr.RunAsync(() =>
			{
				mResList = new ResList();
				mResList.ReadByText(text);
				ParseTextFinished = true;
			}
		);
		
		while (!ParseTextFinished)
		{
			yield return null;
		}
		
		// Compare yields the items to fetch; the counters after it are reset so a repeated run
		// starts from zero.
		mDownloadFileList = ApplicationConfig.localResList.Compare(mResList);

        mTotalDownLoadSize = 0f;
		
        mDownLoadSize = 0f;
		mDownloadSpeed = 0f;
        mDownloadLastSize = 0f;

        mTotalFileCount = mDownloadFileList.Count;


        mDownloadedFileCount = 0;

		for (int i = 0; i < mDownloadFileList.Count; i++)
		{
			// Only the lua bundle matching the process bitness is kept. RemoveAt shifts later
			// items down, so i-- revisits the same index. Example on 64-bit: [lua64.ab 100, a 200,
			// lua32.ab 50] leaves [lua64.ab, a], a total of 300 and a count of 2.
			if (mDownloadFileList[i].path == "lua64.ab" && !GameContext.Is64Bit())
			{
				mDownloadFileList.RemoveAt(i);
				i--;
			}
			else if (mDownloadFileList[i].path == "lua32.ab" && GameContext.Is64Bit())
			{
				mDownloadFileList.RemoveAt(i);
				i--;
			}
			else
				mTotalDownLoadSize += mDownloadFileList[i].size;
		}
        // Recounted after filtering, so TotalFileCount excludes the dropped lua bundle.
        mTotalFileCount = mDownloadFileList.Count;
        StartCoroutine(DownloadResItems());
    }
	
    /// <summary>
    /// Fetches files strictly one after another; each iteration waits for success, failure or
    /// cancel before the next starts, which keeps the shared mAsyncWriteState to one download.
    /// </summary>
    public IEnumerator DownloadResItems()
    {
        GLogger.Debug("开始下载分包资源 ver：{0}", mResList.resVersion);

		for (int i = 0; i < mDownloadFileList.Count; i++)
		{
			// resItem and fileByteSize are declared inside the loop, so each set of callbacks
			// captures its own file's values.
			ResItem resItem = mDownloadFileList[i];
			mCurrentDownLoadFileSize = 0f;
			
            float fileByteSize = resItem.size;
			bool isTheFileUpdated = false;
            // Cleared for each file; only a cancel set during this file's wait ends the loop.
            mDownloadCancel = false;

            UIAlert.CloseHandler closeHandler = (int flag, object args, bool isOn) =>
            {
                if (flag == UIAlert.OK)
                {
                    mState = GameUpdaterState.DownLoadingApp;

                    StartCoroutine(UpdateFileByHttpRequest(resItem.path
                            , content =>
                            {
                                isTheFileUpdated = true;
                                mDownloadedFileCount++;
                                mCurrentDownLoadFileSize = 0f;
                                // Progress advances by the listed size, not by the received
                                // length; a mismatch is only logged as a warning.
                                mDownLoadSize += fileByteSize;

                                float downloadSize = content.Length;
                                AddLocalItem(resItem);
                                if (fileByteSize != downloadSize)
                                {
                                    BaseLogger.Warning("Download Size Not Consistent ({0}({1}/{2})", resItem.path, downloadSize, fileByteSize);
                                }
                            }
                            , () =>
                            {
                                mState = GameUpdaterState.NetworkError;
                                // The failed file's local entry is removed and marked dirty, and
                                // setting cancel ends DownloadResItems after this file.
                                if (ApplicationConfig.localResList.GetItem(resItem.path) != null)
                                {
                                    ApplicationConfig.localResList.RemoveItem(resItem.path);
                                    ApplicationConfig.MarkLocalResListDirty();
                                }
                                mDownloadCancel = true;
                                OnError("游戏扩展资源下载失败，请检查网络并重试");
                            }
                            , progress =>
                            {
                                // Example: a 2,000,000 entry at 0.25 counts as 500,000 bytes in
                                // GetProgress.
                                mCurrentDownLoadFileSize = fileByteSize * progress;
                            }));
                }
                else
                {
                    mState = GameUpdaterState.Cancel;
                    //取消更新
                    mDownloadCancel = true;
                }
            };

            // Called straight away with OK, so each file starts without user input.
            closeHandler(UIAlert.OK, null, false);

            while (!isTheFileUpdated)
            {
                if (mDownloadCancel)
                    break;
                yield return new WaitForEndOfFrame();
            }
			// Pause is checked only after a file finishes, so the current file always completes
			// first.
			while (mDownloadPause && !mDownloadCancel)
			{
				yield return new WaitForEndOfFrame();
			}

            if (mDownloadCancel)
            {
                GLogger.Debug("下载失败时，取消下载 ver：{0}", mResList.resVersion);
                // This also replaces NetworkError after a failed file, so the final state is
                // Cancel either way.
                mState = GameUpdaterState.Cancel;
                break;
            }
		}

        if (!mDownloadCancel)
        {
            OnDownLoadComplete();
        }
    }

	/// <summary>
	/// Downloads with ExtDownloader, checks the MD5 against the server list, then writes the file
	/// asynchronously with CreateBinFileAsync. Failure calls onDownloadFailed; otherwise
	/// onDownloaded gets the bytes even when mAsyncError holds a write error, which is only
	/// reported and logged.
	/// </summary>
	public IEnumerator UpdateFile(string filePath, Action<byte[]> onDownloaded, Action onDownloadFailed, Action<float> onDownloadProgress)
	{
		mAsyncWriteState = AsyncWriteFileState.Download;
		mAsyncError = string.Empty;

		byte[] fileContent = null;
		string downloadUrl = ApplicationConfig.cdnResPatchUrl + "/" + filePath;
		downloadUrl = ApplicationConfig.ModifyUrl(downloadUrl, mResList.GetVersion(filePath));

		// Yielding on the started coroutine waits for the download to end before the state loop
		// below.
		yield return BaseCoroutineHelper.Instance.StartCoroutine(ExtDownloader.Download(downloadUrl, false
			, (bool downOK, WWW www) =>
			{
				if (downOK)
				{
					byte[] content = www.bytes;
					fileContent = content;
					string localMD5 = MD5Hash.Get(content);
					var resItem = mResList.GetItem(filePath);
					// Only bytes whose MD5 matches the server list's entry are written; any other
					// result sets Failure.
					if(resItem.md5 == localMD5)
					{
						mAsyncWriteState = AsyncWriteFileState.Writing;
						if (!CreateBinFileAsync(ApplicationConfig.cacheRootPath + "/" + filePath, content))
						{
							mAsyncWriteState = AsyncWriteFileState.Failure;
							UpdateAPMSender.Send(1504, "本地写入失败 " + www.url);
							BaseLogger.Error("GameExtResUpdater : CreateBinFile Failed ({0}", www.url);
						}
						return;
					}
					string logStr = "null";
					string resItemStr = "null";
					if (localMD5 != null)
					{
						logStr = localMD5.ToString();
					}
					if (resItem != null)
					{
						resItemStr = resItem.md5.ToString();
					}
					mAsyncWriteState = AsyncWriteFileState.Failure;
					UpdateAPMSender.Send(1505, "md5版本不正确 " + www.url + " " + logStr + " " + resItemStr);
					BaseLogger.Error("GameExtResUpdater : Download File MD5 Not Pass ({0}({1}/{2}))", www.url, localMD5, resItemStr);
				}
				else
				{
                    UpdateAPMSender.Send(1503, "下载失败 " + www.url);
					mAsyncWriteState = AsyncWriteFileState.Failure;
					BaseLogger.Error("GameExtResUpdater : Download Failed ({0})", www.url);
				}
			}
			, (float progress) =>
			{
				if (onDownloadProgress != null)
					onDownloadProgress(progress);
			}));

		// Waits through both Download and Writing, because WriteFileFinished sets Finished later
		// from the write's completion callback.
		while (mAsyncWriteState == AsyncWriteFileState.Download || mAsyncWriteState == AsyncWriteFileState.Writing)
		{
			yield return null;
		}
		
		if (mAsyncWriteState == AsyncWriteFileState.Failure)
		{
			if (onDownloadFailed != null)
				onDownloadFailed();
		}
		else
		{
			if (!string.IsNullOrEmpty(mAsyncError))
			{
                UpdateAPMSender.Send(1506, "异步本地写入失败 " + mAsyncError);
				GLogger.Error(mAsyncError); 
			}
			
			if (onDownloaded != null)
				onDownloaded(fileContent);
		}

		yield return true;
	}

    /// <summary>
    /// Downloader.SingleDownload is given the cache path and no write is started here, so a
    /// matching MD5 moves the state straight to Finished with no Writing step.
    /// </summary>
    public IEnumerator UpdateFileByHttpRequest(string filePath, Action<byte[]> onDownloaded, Action onDownloadFailed, Action<float> onDownloadProgress)
    {
        diskFull = false;
        mAsyncWriteState = AsyncWriteFileState.Download;
        int APMCode = 0;
        string APMError = string.Empty;
        string ErrorText = string.Empty;
        Downloader.DownloadUnit downInfo;
        string downloadUrl = ApplicationConfig.cdnResPatchUrl + "/" + filePath;
        downloadUrl = ApplicationConfig.ModifyUrl(downloadUrl, mResList.GetVersion(filePath));
        // The local entry is dropped before the fetch, and the list marked dirty; it comes back
        // only through AddLocalItem in DownloadResItems after a verified download.
        ApplicationConfig.localResList.RemoveItem(filePath);
        ApplicationConfig.MarkLocalResListDirty();
        downInfo = new Downloader.DownloadUnit(downloadUrl, ApplicationConfig.cacheRootPath + "/" + filePath);
        Downloader.SingleDownload(downInfo
        , (bool downOK, Downloader.DownloadUnit downUnit) =>
        {
            if (downOK)
            {
                string localMD5 = MD5Hash.Get(downUnit.bytes);
                var resItem = mResList.GetItem(filePath);
                if (resItem.md5 == localMD5)
                {
                    mAsyncWriteState = AsyncWriteFileState.Finished;
                    return;
                }
                string logStr = "null";
                string resItemStr = "null";
                if (localMD5 != null)
                {
                    logStr = localMD5.ToString();
                }
                if (resItem != null)
                {
                    resItemStr = resItem.md5.ToString();
                }
                mAsyncWriteState = AsyncWriteFileState.Failure;
                // The APM code and messages are only prepared in the callback; sending and logging
                // happen in the coroutine after the wait loop.
                APMCode = 1505;
                string headers = "响应头：";
                if (downUnit.headers != null)
                {
                    foreach (var header in downUnit.headers)
                    {
                        if (header != null)
                        {
                            headers += header.ToString();
                        }
                    }
                }
                APMError = "md5不正确 " + downUnit.url + " 当前：" + logStr + " 目标:" + resItemStr +
                      " 目标资源ip地址为:" +
                      GameUtility.GetCdnIpAddress() + " " + headers;
                ErrorText = string.Format("GameExtResUpdater : HttpWebRequest Download File MD5 Not Pass ({0}({1}/{2}))", downUnit.url, localMD5, resItemStr);
            }
            else
            {
                mAsyncWriteState = AsyncWriteFileState.Failure;
                APMCode = 1503;
                APMError = "下载失败 " + downUnit.url + "\n " + downInfo.downError;
                ErrorText = string.Format("GameExtResUpdater : HttpWebRequest Download Failed ({0})", downUnit.url);
            }
        }
        , (long curSize, long totalSize) =>
        {
            if (onDownloadProgress != null)
                onDownloadProgress((float)curSize / (float)totalSize);
        }
        );

        // Only Download is waited on, since the callback sets Finished or Failure directly.
        while (mAsyncWriteState == AsyncWriteFileState.Download)
        {
            yield return null;
        }

        if (mAsyncWriteState == AsyncWriteFileState.Failure)
        {
            UpdateAPMSender.Send(APMCode, APMError);
            BaseLogger.Error(ErrorText);
            if (onDownloadFailed != null)
                onDownloadFailed();
        }
        else
        {
            if (!string.IsNullOrEmpty(mAsyncError))
            {
                // A write error containing "Disk full" sets diskFull, which callers can read after
                // the failure callback.
                if (mAsyncError.Contains("Disk full"))
                {
                    diskFull = true;
                }
                UpdateAPMSender.Send(1506, "异步本地写入失败 " + mAsyncError);
                GLogger.Error(mAsyncError);
                if (onDownloadFailed != null)
                    onDownloadFailed();
                yield return true;
            }

            // onDownloaded receives the bytes held by the download unit, and only when the state
            // is Finished.
            if ((onDownloaded != null) && mAsyncWriteState == AsyncWriteFileState.Finished)
                onDownloaded(downInfo.bytes);
        }

        yield return true;
    }
}
