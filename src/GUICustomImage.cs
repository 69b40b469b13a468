/*
 * Shows a remote image in a RawImage, optionally after asking a check service for the image's
 * status. Setting url before Start only stores it, and Start then runs the check; after Start,
 * each new url is checked at once. When checking is on, the JSON reply's code decides whether the
 * url itself or defaultUrl is downloaded. Downloads run as coroutines on CoroutineManager and are
 * retried a limited number of times.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;
using System;
/**
 * 网络下载 图片显示控件
 * 调用服务器接口，查询图片上传状态
 * 0 审核中  使用临时的图片
 * 1审核通过 使用下载图片
 * -1 审核不通过  使用临时 图片 默认头像 
 * -2 审核出错 使用临时图片  默认头像
 * 这里处理，输入图片地址，url 为空的时候，使用临时头像
 */
[RequireComponent(typeof(RawImage))]
public class GUICustomImage : MonoBehaviour
{
    public bool setNativeSize = false;
    public string checkUrl = "http://api.imagecheck.example/service/upload/check";//检查url
    public string defaultUrl = "";//默认的显示图
    public bool needCheck = false;
	public string appID = "YOUR_APP_ID";
	/// <summary>
	/// 判断图片状态之后，加载之后的操作
	/// </summary>
	public Action OnImageStateChange;    

    RawImage mRawImage;
    Texture2D mTexture;//the last downloaded texture, destroyed when the next replaces it
    string mUrl;
    /// <summary>
    /// 1 downloads url; 0, -1, -2 and any unlisted value download defaultUrl; -3 repeats the check;
    /// 100 marks a pending query.
    /// </summary>
    int mImageState = 0;//裁定图片任务
	bool initWithStart = false;//设置url的时机，start之前，还是之后需要加以判断

	//CheckImageState 需要超时重新调用
	int tryGetImageStateCount = 2;//获取图片状态的次数
	int tryGetImageCount = 2;//下载图片的次数

    void Awake()
    {
        mRawImage = GetComponent<RawImage>();
    }

    void Start()
    {
        initWithStart = true;
        CheckImageState();
    }

    private void CheckImageState()
    {
        if (needCheck)
        {
            mImageState = 100;//查询状态中
            // The query string is appended to checkUrl, giving
            // checkUrl?url=<url>&client_id=<appID>, with the url escaped.
            string requestUrl = string.Format("?url={0}&client_id={1}", Uri.EscapeDataString(url ?? string.Empty), appID);
            requestUrl = checkUrl + requestUrl;
            HttpRequest.Instance.RequestByUrl(requestUrl, OnCheckImageState);
        }

        else
        {
				mImageState = 1;
				CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(url));
        }
    }

    /// <summary>
    /// 审核相关图片状态返回
    /// </summary>
    private void OnCheckImageState(string result)
    {   

        if (!string.IsNullOrEmpty(result))
        {
            
            JsonData jsonObj = JsonMapper.ToObject(result);
            if (jsonObj != null)
            {
                if (jsonObj.Keys.Contains("code"))
                {
                    // If the reply has no code key, the state stays at 100 and falls through to
                    // the final branch, so defaultUrl is shown; an empty reply gives 0.
                    mImageState = int.Parse(jsonObj["code"].ToString());
                }
            }
            
        }
        else
        {
            mImageState = 0;
        }
        GLogger.Info("查询状态返回：" + mImageState);
        //@1 审核通过
        if (mImageState == 1)
        {
            CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(url));
        }
        //0  审核中 使用默认的图片
        else if (mImageState == 0)
        {
            CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(defaultUrl));
        }
        else if (mImageState == -1)
        {
            CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(defaultUrl));
        }
        else if (mImageState == -2)
        {
            CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(defaultUrl));
        }
        else if (mImageState == -3)
        {
            // With a count of 2, a -3 reply leads to two more queries, and no callback is raised
            // for these. Once the count runs out, nothing is downloaded, but the callback below
            // still fires.
            if ((tryGetImageStateCount--) > 0)
            {
                CheckImageState();
                return;
            }
        }
        else
        {
            CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(defaultUrl));
        }
        // This runs right after the download coroutine reaches its first yield, so listeners are
        // called before the image has arrived.
        OnImageStateCallBack();
    }

    /// <summary>
    /// 检测完之后，加载之后会回调，
    /// 供上层UI做设置最大宽高等等操作
    /// </summary>
    private void OnImageStateCallBack()
    {
        if (OnImageStateChange != null)
        {
            OnImageStateChange();
        }
    }

    /// <summary>
    /// url的
    /// </summary>
    public string url{
        get{return mUrl;}
        set{
            
			// Only a changed url resets both retry counters and, after Start, re-runs the check.
			if(mUrl!=value){
				mUrl = value;        
				//需要重新检查是因为，可能服务器推送过来的新的图片，但是已经请求过了
				//这时 mImageState还是之前的状态
				tryGetImageStateCount = 2;
				tryGetImageCount = 2;
				if(initWithStart){
					CheckImageState();
				}
			}            
        }
    }

    IEnumerator DownloadImageByHttp(string httpUrl)
    {
        // An empty URL downloads nothing and leaves the current texture in place.
        if (!string.IsNullOrEmpty(httpUrl))
        {
            WWW www = new WWW(httpUrl);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                if (mTexture != null)
                    Destroy(mTexture);
                mRawImage.texture = mTexture = www.texture;
                if (setNativeSize)
                    mRawImage.SetNativeSize();
                //释放ab包内存
                if (www.assetBundle != null)
                    www.assetBundle.Unload(false);
            }
            else
            {
                // Starting from 2, a failure gives one retry of the same URL. After the second
                // failure mUrl is cleared, so setting the same url again counts as a change. The
                // counter is shared by url and defaultUrl downloads.
                if ((tryGetImageCount -= 1) > 0)
                {
                    CoroutineManager.Instance.StartCoroutine(DownloadImageByHttp(httpUrl));
                }
                else
                {
					mUrl = string.Empty;
                }

                GLogger.Error("download custom image error {0}", www.error);
            }
            www.Dispose();
        }
    }
}
