/*
 * A loading screen built from a PropsProxy: Display shows it with a title format (given the
 * percentage as {0}) and a detail line, and progress writes the percentage and fills the bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseLoading : MonoBehaviour
{
    protected PropsProxy proxy;
    protected float mProgress;
    protected string _mainText = "{0}";
    public Text mainTitle;
    public Text subTitle;
    public Image bar;

    protected virtual void Awake()
    {
        proxy = GetComponent<PropsProxy>();
        mainTitle = proxy.Get<Text>("mainTitle");
        subTitle = proxy.Get<Text>("subTitle");
        bar = proxy.Get<Image>("bar");
    }

    public virtual float progress
    {
        get { return mProgress; }
        set
        {
            mProgress = value;
            if (mainTitle != null) mainTitle.text = string.Format(_mainText, Mathf.FloorToInt(value * 100));
            if (bar != null) bar.fillAmount = value;
        }
    }

    public void Display(string mainText, string subText, float progress)
    {
        _mainText = mainText;
        if (subTitle != null) subTitle.text = subText;
        GameUtility.SetActive(gameObject, true);
        this.progress = progress;
    }
}
