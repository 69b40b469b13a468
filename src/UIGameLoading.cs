/*
 * Startup loading screen with two layouts chosen by showMode, and a background that is either a
 * raw image or a sprite loaded by path. Awake sets the static instance. On other platforms, and on
 * an Android device whose SDK answers "1" to SupportNewLoading, Awake also shows the raw
 * background instead of the sprite image. Close switches back to the sprite image and hides the
 * screen. Show, SetProgress and Close all act on that instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*游戏第一次进入时的loading*/
public class UIGameLoading : BaseLoading {
    public Text mainTitle1;

    public Image bar1;
    public GameObject LoadingBG;
    public GameObject LoadingBG1;

    public GameObject bgImageGo;
    public GameObject rawBgGo;

    private GUIDynamicImage dynamicImage;

    int mShowMode = 0;

    static UIGameLoading instance;
    protected override void Awake() {
        base.Awake();
        instance = this;
        mainTitle1 = proxy.Get<Text>("mainTitle1");
        bar1 = proxy.Get<Image>("bar1");
        LoadingBG = proxy.GetGameObject("LoadingBG");
        LoadingBG1 = proxy.GetGameObject("LoadingBG1");
        bgImageGo = proxy.GetGameObject("BG");
        rawBgGo = proxy.GetGameObject("RawBG");

        loadingImage = bgImageGo.GetComponent<GUIChangeSpriteImage>();

        defaultLoadingSP = loadingImage.sprite;

        GameUtility.SetActiveSelf(LoadingBG1, false);

        if(Application.platform == RuntimePlatform.Android && !Application.isEditor )
        {
            var supportLoading =  SDK.Instance.CallReturn("SupportNewLoading");

            if(supportLoading == "1")
            {
                SwitchGameLoadingMode(false);
            }
        }
        else
        {
            SwitchGameLoadingMode(false);
        }
    }

    Sprite defaultLoadingSP;
    GUIChangeSpriteImage loadingImage;

    /// <summary>
    /// Registers a loaded background sprite in the next slot of loadingImage's name and sprite
    /// lists, and shows it. For example, propsCount 2 becomes 3, both lists are sized to 3, and
    /// slot 2 gets the sprite and its name.
    /// </summary>
    void OnBGLoadComplete(Texture tex, Sprite sp)
    {
        loadingImage.propsCount++;

        this.InitList(ref loadingImage.mSpriteNames, loadingImage.propsCount);
        this.InitList(ref loadingImage.mSprites, loadingImage.propsCount);

        loadingImage.mSpriteNames[loadingImage.propsCount - 1] = sp.name;
        loadingImage.mSprites[loadingImage.propsCount - 1] = sp;		
        loadingImage.sprite = sp;
    }

    /// <summary>
    /// Resizes the list to exactly count, creating it if null. Five items with count 3 drops the
    /// last two; one item with count 3 appends two default values.
    /// </summary>
    protected void InitList<T>(ref List<T> list, int count)
    {
        if (list == null)
            list = new List<T>();

        if (list.Count > count)
        {
            for (int i = list.Count - count; i > 0; i--)
                list.RemoveAt(list.Count - 1);
        }
        else
        {
            int increaseCount = count - list.Count;
            for (int i = 1; i <= increaseCount; i++)
            {
                list.Add(default(T));
            }
        }
    }


    void LoadBG(string path)
    {
        // With no path, the image goes back to the sprite it had at Awake.
        if(string.IsNullOrEmpty(path))
        {
            loadingImage.sprite = defaultLoadingSP;
            return;
        }
        
        //如果已将精灵图加载就不要重新加载
        if(loadingImage.GetSprite(path) != null)
        {
            loadingImage.SetSprite(path);
            return;
        }

        Singleton<TextureManager>.Instance.LoadTexture(string.Format("ui/textures/loadingbg/{0}.ab", path), OnBGLoadComplete);
    }

    void SwitchGameLoadingMode(bool flag)
    {
        if(flag)
        {
            //关闭的时候用自己的背景
            if (rawBgGo)
            {
                rawBgGo.SetActiveSelf(false);
                loadingImage.enabled = true;
            }
        }else
        {
            //如果开启使用自编辑loading.需要隐藏掉自己的背景
            if (rawBgGo)
            {
                rawBgGo.SetActiveSelf(true);
                loadingImage.enabled = false;
            }
        }
    }

    protected void OnDestroy() {
        instance = null;
    }

    public int showMode {
        get {
            return mShowMode;
        }
        set {
            mShowMode = value;
            // Mode 0 shows LoadingBG with the background, mode 1 shows LoadingBG1 with the
            // background, and any other value hides all three.
            if (mShowMode == 0) {
                GameUtility.SetActiveSelf(LoadingBG1, false);
                GameUtility.SetActiveSelf(LoadingBG, true);
                GameUtility.SetActiveSelf(bgImageGo, true);
            }
            else if (mShowMode == 1) {
                GameUtility.SetActiveSelf(LoadingBG1, true);
                GameUtility.SetActiveSelf(LoadingBG, false);
                GameUtility.SetActiveSelf(bgImageGo, true);
            }
            else {
                GameUtility.SetActiveSelf(LoadingBG1, false);
                GameUtility.SetActiveSelf(LoadingBG, false);
                GameUtility.SetActiveSelf(bgImageGo, false);
            }
        }
    }

    public override float progress {
        get {
            return base.progress;
        }
        set {
            // Values below 0.01 are raised to 0.01, but mode 0 passes the unclamped value to the
            // base class. In mode 1 the percentage is floored, so 0.456 shows 45, and the bar is
            // either filled or scaled on x. Other modes only store the value.
            mProgress = Mathf.Max(0.01f, value);
            if (showMode == 0) {
                base.progress = value;
            }
            else if (showMode == 1) {
                if (mainTitle1 != null) mainTitle1.text = string.Format(_mainText, Mathf.FloorToInt(mProgress * 100));
                if (bar1.type == Image.Type.Filled) {
                    bar1.fillAmount = mProgress;
                }
                else {
                    bar1.rectTransform.localScale = new Vector3(mProgress, 1, 1);
                }
            }
        }
    }

    public static void Show(string loadingText = "正在初始化游戏{0}%", int mode = 0 , string bgPath = null) {
        if (instance != null) {

            // The background is loaded only while the screen is hidden, so calling Show again
            // while it is up keeps the current background.
            if (!instance.gameObject.activeSelf)
                instance.LoadBG(bgPath);

            instance.showMode = mode;
            instance.Display(loadingText, "", 0);
        }
    }

    public static void SetProgress(float progress)
    {
        if (instance)
            instance.progress = progress;
    }

    /// <summary>
    /// Unlike Show and SetProgress, this does not check instance, so the screen must exist.
    /// </summary>
    public static void Close() {
        instance.SwitchGameLoadingMode(true);
        GameUtility.SetActive(instance.gameObject, false);
    }
}
