/*
 * Downloads a remote file into a local path and reports the result through callbacks.
 * SingleDownload passes the work to LoomMgr.RunAsync, and Download streams the response in
 * 1024-byte chunks into a newly created file, calling the progress callback after each chunk. A
 * DownloadUnit carries the URL, the target path and per-request state across attempts. Its
 * downloadCount and useBackupUrl steer the retries, which call Download again recursively on the
 * backup URL until three attempts are used. On success the saved file is read back with
 * FileToBytes into DownloadUnit.bytes before the completion callback runs.
 */
using System.IO;
using System.Net;

public class Downloader
{
    //线程读写长度
    private const int oneReadLen = 1024;

    //单线程读取或者写入超时(10s)
    private const int ReadWriteTimeOut = 10 * 1000;

    //等待请求返回的超时(12s)
    private const int TimeOutWait = 12 * 1000;

    //最大重试次数
    private const int MaxTryTime = 3;

    /// <summary>
    /// State for one download that persists across retries; reusing an instance keeps its
    /// downloadCount, so fewer retries remain.
    /// </summary>
    public class DownloadUnit
    {
        public string url;
        public string writePath;
        /// <summary>
        /// Attempts started so far, incremented at the start of every Download call.
        /// </summary>
        public int downloadCount;
        /// <summary>
        /// Filled from the saved file only on success, and only when a completion callback is
        /// given.
        /// </summary>
        public byte[] bytes;
        /// <summary>
        /// Message and stack trace of the most recent exception; later attempts do not clear it.
        /// </summary>
        public string downError;
        public WebHeaderCollection headers;
        /// <summary>
        /// False on the first attempt, set true before every retry, and passed to
        /// ResUrl.GetBackupCdnUrl.
        /// </summary>
        public bool useBackupUrl;
        public DownloadUnit(string url, string savePath)
        {
            this.url = url;
            this.writePath = savePath;
        }
    }

    //单线程下载
    public static void SingleDownload(DownloadUnit downUnit, System.Action<bool, DownloadUnit> downloadComplete, System.Action<long, long> progCallback)
    {
        LoomMgr.RunAsync(() =>
        {
            Download(downUnit, downloadComplete, progCallback);
        });
    }

    //线程里下载
    private static void Download(DownloadUnit downUnit, System.Action<bool, DownloadUnit> downloadComplete, System.Action<long, long> progressCallback)
    {
        HttpWebRequest request = null;
        WebResponse response = null;
        Stream resStream = null;
        FileStream fs = null;

        string writePath = downUnit.writePath;

        // Set only once the whole body is written; while it is false, the finally block treats the
        // attempt as failed.
        bool isReturn = false;
        try
        {
            downUnit.downloadCount++;
            long writeLen = 0;
            // The target is deleted first so that each attempt writes from byte zero; writeLen
            // stays 0, so the totals count only this attempt's bytes.
            AppTools.DeleteFile(writePath);

            // Reached only when the delete left the file in place; the stream is then reopened and
            // positioned at the start.
            if (AppTools.IsExistFile(writePath))
            {
                fs = File.OpenWrite(writePath);
                //定位长度
                fs.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                string folderPath = Path.GetDirectoryName(writePath);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                fs = new FileStream(writePath, FileMode.Create);

            }
            request = WebRequest.Create(ResUrl.GetBackupCdnUrl(downUnit.url, downUnit.useBackupUrl)) as HttpWebRequest;
            request.ReadWriteTimeout = ReadWriteTimeOut;
            request.Timeout = TimeOutWait;

            response = request.GetResponse();
            downUnit.headers = response.Headers;

            resStream = response.GetResponseStream();
            //文件总长度
            long totalLength = response.ContentLength;

            long totalCount = writeLen;
            byte[] bufferbyte = new byte[oneReadLen];

            //读取长度
            int count = resStream.Read(bufferbyte, 0, oneReadLen);
            while (count > 0)
            {
                fs.Write(bufferbyte, 0, count);
                totalCount += count;
                if (progressCallback != null)
                    progressCallback(totalCount, totalLength);
                // Success is detected only when the running total equals ContentLength. If the
                // stream ends short, or the server sends no length (ContentLength -1), the loop
                // exits with isReturn false and the attempt counts as failed. Example: a
                // ContentLength of 2500 is reached after chunks of 1024, 1024 and 452.
                if (totalCount == totalLength)
                {
                    fs.Flush();
                    fs.Close();
                    // Nulled so that the finally block does not flush or close the stream a second
                    // time.
                    fs = null;
                    #region 移动文件
                    if (downUnit.writePath != writePath)
                    {
                        if (File.Exists(downUnit.writePath))
                        {
                            File.Delete(downUnit.writePath);
                        }
                        File.Move(writePath, downUnit.writePath);
                    }

                    #endregion
                    if (downloadComplete != null)
                    {
                        // The file is read back after closing, so bytes holds what was written to
                        // disk.
                        downUnit.bytes = FileToBytes(downUnit.writePath);
                        // Set before the callback, so an error it throws is not taken for a
                        // failed attempt.
                        isReturn = true;
                        downloadComplete(true, downUnit);
                    }
                    isReturn = true;
                    break;
                }
                count = resStream.Read(bufferbyte, 0, oneReadLen);

            }
        }
        catch (System.Exception e)
        {
            downUnit.downError = e.Message + " " + e.StackTrace;
        }
        finally
        {
            // Cleanup errors are swallowed so that the retry decision below still runs.
            try
            {
                //关闭流
                try
                {
                    if (fs != null)
                    {
                        fs.Flush();
                        fs.Close();
                        fs = null;
                    }
                }
                finally
                {
                    if (resStream != null)
                        resStream.Close();
                    if (response != null)
                        response.Close();
                    if (request != null)
                        request.Abort();
                }
            }
            catch (System.Exception ex) { }
            finally
            {
                if (!isReturn)
                {
                    // Retries recurse on the same thread with useBackupUrl set, so every later
                    // attempt uses the backup URL.
                    if (downUnit.downloadCount < MaxTryTime)
                    {
                        downUnit.useBackupUrl = true;
                        Download(downUnit, downloadComplete, progressCallback);
                    }
                    else
                    {
                        #region 下载失败
                        // Removes the partial file before failure is reported.
                        AppTools.DeleteFile(writePath);
                        if (downloadComplete != null)
                        {
                            downloadComplete(false, downUnit);
                        }
                        #endregion
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads a whole file into a new array sized by AppTools.GetFileSize, using a single Read call;
    /// an IOException from the read is rethrown after the stream is closed.
    /// </summary>
    public static byte[] FileToBytes(string filePath)
    {
        int fileSize = AppTools.GetFileSize(filePath);
        byte[] result = new byte[fileSize];
        FileInfo fileInfo = new FileInfo(filePath);
        /* 创建文件读取流 */
        FileStream fs = fileInfo.Open(FileMode.Open);
        try
        {
            /* 把从实体中读取数据写入result中 */
            fs.Read(result, 0, fileSize);
        }
        catch (IOException ex)
        {
            /* 抛出异常 */
            throw (ex);
        }
        finally
        {
            /* 销毁对象 */
            fs.Close();
        }
        /* 返回文件流结果 */
        return result;
    }
}
