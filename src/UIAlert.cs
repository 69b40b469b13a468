/*
 * Alert panel reached through the static instance that Awake sets. Alert shows it with a message,
 * a title, a bit mask of OK, CANCEL and CLOSE buttons, and an optional "don't remind" toggle. Any
 * button hides the panel and calls the stored CloseHandler, if there is one, with the pressed
 * flag, the caller's args and the toggle state. Close hides the panel without calling the handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlert : MonoBehaviour {
    public RectTransform okButton;
    public RectTransform cancelButton;
    protected Text mOkButtonText;
    protected Text mCancelButtonText;
    public Text titleText;
    public Text contentText;
    public Image modelImage;
    public RectTransform closeButton;
    public RectTransform noRemindToggle;
    public Text togLabel;
    protected bool mModel = false;
    protected string mOKLabel;
    protected string mCancelLabel;
    protected CloseHandler mCloseHandler;
    protected object margs;

    /// <summary>
    /// Defaults to both OK and CANCEL until InnerAlert sets it.
    /// </summary>
    protected int mButtons = OK | CANCEL;
    
    public static UIAlert instance;
    
	/// <summary>
	/// Finds its parts by name through PropsProxy, wires the three buttons to OnAlertClose and then
	/// hides itself, so the panel only appears through Alert.
	/// </summary>
	void Awake() {
        instance = this;
	    var proxy = GetComponent<PropsProxy>();
        okButton = proxy.Get<RectTransform>("OKButton");
	    cancelButton = proxy.Get<RectTransform>("CancelButton");

        closeButton = proxy.Get<RectTransform>("Btn_Close");
        titleText = proxy.Get<Text>("Title");
        contentText = proxy.Get<Text>("Content");
        modelImage = proxy.Get<Image>("AlertPanel");
        noRemindToggle = proxy.Get<RectTransform>("Tog_NoRemindToggle");
        togLabel = proxy.Get<Text>("Txt_TogLabel");

	    okButton.GetComponent<Button>().AddListener(OnButtonOKClick);
        cancelButton.GetComponent<Button>().AddListener(OnButtonCancelClick);
	    closeButton.GetComponent<Button>().AddListener(OnButtonCloseClick);
	    
        mOkButtonText = okButton.GetComponentInChildren<Text>();
        mCancelButtonText = cancelButton.GetComponentInChildren<Text>();
        GameUtility.SetActiveSelf(gameObject, false);
	}

    public void OnDestroy()
    {
        instance = null;
        mCloseHandler = null;
        noRemindToggle.GetComponent<Toggle>().onValueChanged = null;
    }


    /// <summary>
    /// isOn is set before the listener is added, so this call does not trigger it. Listeners build
    /// up until OnAlertClose removes them, which it does only when a close handler is set.
    /// </summary>
    public void SetToggle(bool selected, UnityEngine.Events.UnityAction<bool> onToggleChange)
    {
        Toggle tog = noRemindToggle.GetComponent<Toggle>();

        if (tog != null)
        {
            tog.isOn = selected;

            tog.onValueChanged.AddListener(onToggleChange);
           
        }
    }

    void OnButtonCancelClick() {
        OnAlertClose(CANCEL);
    }

    void OnButtonOKClick() {
        OnAlertClose(OK);
    }

    void OnButtonCloseClick() {
        OnAlertClose(CLOSE);
    }

    void Reset() {
    }

    void SetLabels(string oklabel, string cancellabel) {
        mOKLabel = oklabel;
        mCancelLabel = cancellabel;
        mOkButtonText.text = mOKLabel;
        mCancelButtonText.text = mCancelLabel;
    }
    void InnerAlert(string msg, string title, int buttons, CloseHandler closeHandler
                , string okLabel = "确定", string cancelLabel = "取消", object args = null, bool model = true, string togText = "")
    {
        GameUtility.SetActiveSelf(gameObject, true);
        mOkButtonText.text = okLabel;
        mCancelButtonText.text = cancelLabel;
        titleText.text = title;
        contentText.text = msg;
        mCloseHandler = closeHandler;
        margs = args;
        mButtons = buttons;
        mModel = model;
        modelImage.enabled = model;

        if (togText == "")
        {
            GameUtility.SetActiveSelf(noRemindToggle.gameObject, false);
        }
        else
        {
            GameUtility.SetActiveSelf(noRemindToggle.gameObject, true);
            togLabel.text = togText;
        }


        // Flags combine by OR. OK|CANCEL (3) shows both buttons at x 120 and -120. OK or CANCEL
        // alone centres that button at x 0. OK|CLOSE (5) also shows the close button. With neither
        // OK nor CANCEL set, those two keep the visibility the previous alert left.
        if (((mButtons & OK) == OK) && ((mButtons & CANCEL) == CANCEL))
        {
            GameUtility.SetActiveSelf(okButton.gameObject, true);
            GameUtility.SetActiveSelf(cancelButton.gameObject, true);

            okButton.anchoredPosition = new Vector2(120, okButton.anchoredPosition.y);
            cancelButton.anchoredPosition = new Vector2(-120, cancelButton.anchoredPosition.y);

        }
        else if ((mButtons & OK) == OK)
        {
            GameUtility.SetActiveSelf(okButton.gameObject, true);
            GameUtility.SetActiveSelf(cancelButton.gameObject, false);

           okButton.anchoredPosition = new Vector2(0, okButton.anchoredPosition.y);
        }
        else if ((mButtons & CANCEL) == CANCEL)
        {
            GameUtility.SetActiveSelf(okButton.gameObject, false);
            GameUtility.SetActiveSelf(cancelButton.gameObject, true);

            cancelButton.anchoredPosition = new Vector2(0, cancelButton.anchoredPosition.y);
        }


        if ((mButtons & CLOSE) == CLOSE)
        {
            GameUtility.SetActiveSelf(closeButton.gameObject, true);
        } 
        else
        {
            GameUtility.SetActiveSelf(closeButton.gameObject, false);
        }
        

        // As the last sibling, the panel is drawn above the other children of its parent.
        instance.transform.SetAsLastSibling();
    }

    void OnAlertClose(int buttonFlag) {
        GameUtility.SetActiveSelf(gameObject, false);
        if (mCloseHandler != null)
        {
            // The handler is cleared before it runs, so a handler that opens a new alert keeps the
            // handler it has just set.
            var _closeHandler = mCloseHandler;
            mCloseHandler = null;

            var toggle = noRemindToggle.GetComponent<Toggle>();
            toggle.onValueChanged.RemoveAllListeners();

            _closeHandler(buttonFlag, margs,  toggle.isOn );
        }
    }

    public delegate void CloseHandler(int flag, object args,bool isTogOn );

    /// <summary>
    /// Bit flags used both for the buttons argument and for the flag passed to CloseHandler.
    /// </summary>
    public static int OK = 0x01;
    public static int CANCEL = 0x02;
    public static int CLOSE = 0x04;

    /// <summary>
    /// Needs instance to be set, which happens when the panel's Awake runs.
    /// </summary>
    public static void Alert(string msg, string title, int buttons, CloseHandler closeHandler
                , string okLabel = "确定", string cancelLabel = "取消", object args = null, bool model = true , string togText = "")
    {
        instance.InnerAlert(msg, title, buttons, closeHandler, okLabel, cancelLabel, args, model , togText);
    }

    /// <summary>
    /// Hides the panel but leaves the stored handler and args in place; the next Alert replaces
    /// them.
    /// </summary>
    public static void Close()
    {
        GameUtility.SetActiveSelf(instance.gameObject, false);
    }
} 
