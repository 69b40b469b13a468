/*
 * Polls raw touches each frame to drive an on-screen joystick. A touch that begins inside the
 * joystick area starts a drag. Later moves place the knob along the finger's direction, at most
 * mRadius from the background's center. The end or cancel of the tracked finger resets it. Results
 * go out as normalized x and y through the static events evtStart and evtDir, and through moveDir;
 * evtEnd reports the release. doubleStart fires when two presses begin within mDoubleTouchTime
 * seconds. The control is drawn at 0.3 alpha while idle and at full alpha while held.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIJoyStick : SingletonMonoBehaviour<UIJoyStick>
{
    /// <summary>
    /// The events are static, so subscriptions outlive any one joystick instance until Destroy
    /// clears them.
    /// </summary>
    public static System.Action evtEnd;
    public static System.Action<float, float> evtStart;
    public static System.Action<float, float> evtDir;
    public static System.Action doubleStart;
    /// <summary>
    /// When false, Update returns at once and all touches are ignored; a drag already in progress
    /// is not ended by this.
    /// </summary>
    public static bool enable = true;
    /// <summary>
    /// Maximum knob offset from the background's center; a finger farther away still moves the knob
    /// only this far.
    /// </summary>
    public int mRadius = 70;
    /// <summary>
    /// Up hint for Quaternion.LookRotation; rot * Vector3.forward gives back the drag direction,
    /// which is then scaled by the clamped distance.
    /// </summary>
    private Vector3 dirVect = new Vector3(0f, 0f, -1f);
    private Vector3 lastCheckPos = Vector3.zero;
    private Vector3 lastDir = Vector3.zero;
    public Vector2 moveDir;
    private bool isDrag;
    /// <summary>
    /// Finger id of the active drag, or -1 when idle; only the end or cancel of this finger
    /// releases the joystick.
    /// </summary>
    private float mDragTouchID = -1f;
    public enum AxisOption
    {
        Both = 0,
        OnlyHorizontal = 1,
        OnlyVertical = 2,
    }
    public AxisOption axesToUse = AxisOption.Both;
    /// <summary>
    /// Seconds allowed between two presses for doubleStart to fire, measured from press to press
    /// rather than from a release.
    /// </summary>
    public static float mDoubleTouchTime = 0.4f;
    private float lastDic = 0f;
    bool m_UseX;
    bool m_UseY;

    /// <summary>
    /// Background's rest position, captured once in InitJoystick and restored on every release.
    /// </summary>
    private Vector3 mStartPos;
    /// <summary>
    /// Screen-space center of the background, recomputed at each press; every drag direction and
    /// distance is measured from it.
    /// </summary>
    private Vector3 mFirstPos;
    private Vector3 mFirstScreenPos;
    private float mLastTouchTime;
    public Image mBG;
    private Image mCheck;
    private Image mArrow;
    private RectTransform rectTransform;
    private RectTransform checkTS;
    private RectTransform bgTS;
    private RectTransform mJoyStickArea;
    private CanvasGroup alpha;


    /// <summary>
    /// Looks up the images and the area through PropsProxy and adds the CanvasGroup before
    /// InitJoystick, which reads all of them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        PropsProxy proxy = GetComponent<PropsProxy>();

		mBG = proxy.Get<Image>("JoyStickBg");
		mCheck = proxy.Get<Image>("JoyStickCheck");
		mArrow = proxy.Get<Image>("JoyStickArrow");
        mJoyStickArea = proxy.Get<RectTransform>("JoyStickArea");

        m_UseX = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyHorizontal);
        m_UseY = (axesToUse == AxisOption.Both || axesToUse == AxisOption.OnlyVertical);

        this.alpha = this.AddComponent<CanvasGroup>();

        InitJoystick();
    }

    public static void Destroy()
    {
        evtEnd = null;
        evtStart = null;
        evtDir = null;
        doubleStart = null;
    }

    /// <summary>
    /// Caches transforms and the rest position, then runs OnPointerUp so the control starts idle:
    /// knob centered, arrow hidden, alpha 0.3, and evtEnd raised if anything has already
    /// subscribed.
    /// </summary>
    private void InitJoystick()
    {
        this.rectTransform = base.transform as RectTransform;
        this.checkTS = this.mCheck.rectTransform;
		this.bgTS = this.mBG.rectTransform;
        this.mStartPos = this.bgTS.localPosition;
        this.OnPointerUp();
    }

    void OnEnable()
    {

    }

    /// <summary>
    /// Clears the drag flag so moves are ignored after re-enabling; the knob position and tracked
    /// finger id are left as they were.
    /// </summary>
    void OnDisable()
    {
        isDrag = false;
    }

    public void Reset()
    {
        OnPointerUp();
    }

    void Update()
    {
        if (!enable) return;

        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    // With a UI camera the screen position is first converted to world space, so
                    // InverseTransformPoint yields area-local coordinates; without one the screen
                    // position is used directly.
                    if (UIRoot.uiCamera != null)
                    {
                        Vector3 worldPoint = UIRoot.uiCamera.ScreenToWorldPoint(Input.GetTouch(i).position);
                        Vector3 pd = this.mJoyStickArea.InverseTransformPoint(worldPoint);

                        // rect is in the area's local space, so the press counts only when the
                        // finger lands inside the area rectangle.
                        if (this.mJoyStickArea.rect.Contains(pd))
                        {
                            this.OnPointerDown(Input.GetTouch(i).position, Input.GetTouch(i).fingerId);
                        }
                    }
                    else
                    {
                        Vector3 pd = this.mJoyStickArea.InverseTransformPoint(Input.GetTouch(i).position);

                        if (this.mJoyStickArea.rect.Contains(pd))
                        {
                            this.OnPointerDown(Input.GetTouch(i).position, Input.GetTouch(i).fingerId);
                        }
                    }
                }
                else if (Input.GetTouch(i).phase == TouchPhase.Moved && this.isDrag && this.mDragTouchID == Input.GetTouch(i).fingerId)
                {
                    // Only the finger that started the drag moves the knob, inside the area or out.
                    this.OnDrag(Input.GetTouch(i).position);
                }
                else if (this.mDragTouchID == Input.GetTouch(i).fingerId && (Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled))
                {
                    // Only the finger that started the drag can end it; other fingers lifting
                    // leave the joystick held.
                    OnPointerUp();
                }
            }
        }
    }

    void OnPointerDown(Vector3 mousePos, int touchID = -1)
    {
        // A press that the event system finds over another UI element is left to that element and
        // never starts the joystick.
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject( touchID ) )
        {
            return;
        }	

		// A repeated begin from the finger already tracked is ignored, so it neither restarts the
		// drag nor counts as a double tap.
		if (touchID != -1 && mDragTouchID == touchID)
            return;

        // Example: presses at 10.0 s and 10.3 s are 0.3 s apart, within the default 0.4, so
        // doubleStart fires on the second press.
        if ((Time.time - this.mLastTouchTime) <= mDoubleTouchTime && doubleStart != null)
        {
            doubleStart();
        }

        this.mLastTouchTime = Time.time;
		this.mBG.enabled = true;
		this.mCheck.enabled = true;
        this.isDrag = true;

		this.mDragTouchID = touchID;

        // Without a UI camera, world positions are screen positions, as Update takes them.
        this.mFirstPos = UIRoot.uiCamera != null ? UIRoot.uiCamera.WorldToScreenPoint(this.bgTS.position) : this.bgTS.position;
        // Matching z keeps the distance and direction purely planar in screen space.
        mousePos.z = this.mFirstPos.z;

        // compute the direction vector (normalized distance)
        Vector3 dir = (mousePos - this.mFirstPos).normalized;
        Quaternion rot = Quaternion.LookRotation(dir, dirVect);

        // compute how far away the mouse is from the center.. put that vs the radius, and this is how far away check is..
        float dic = Mathf.Clamp(Vector3.Distance(mousePos, this.mFirstPos), 0f, mRadius);
        // Example: with mRadius 70 and the finger 100 pixels right of center, dic clamps to 70 and
        // the knob goes to (70, 0, 0).
        this.lastCheckPos = (rot * Vector3.forward) * dic;
		this.checkTS.localPosition = lastCheckPos;

		this.mArrow.transform.up = rot * this.mArrow.transform.forward;

        this.lastDir = dir;
        this.moveDir.Set(dir.x, dir.y);

		this.mArrow.enabled = true;

        //发送事件
        if (evtStart != null)
        {
            evtStart(dir.x, dir.y);
        }

        this.alpha.alpha = 1f;
    }

    /// <summary>
    /// Returns everything to idle: knob to center, background to its rest position, moveDir to zero
    /// and arrow hidden. It then raises evtEnd and dims the control.
    /// </summary>
    void OnPointerUp()
    {
        this.isDrag = false;

		this.mDragTouchID = -1;

        this.checkTS.localPosition = Vector3.zero;
		this.bgTS.localPosition = this.mStartPos;
        // idle status..

        this.moveDir.Set(0f, 0f);

		this.mArrow.enabled = false;

        //发送事件
        if (evtEnd != null)
        {
            evtEnd();
        }

        this.alpha.alpha = 0.3f;
    }

    void OnDrag(Vector3 DragPos)
    {
        DragPos.z = this.mFirstPos.z;

        Vector3 dir = (DragPos - this.mFirstPos).normalized;
        // A finger exactly on the center gives a zero direction, so that frame is skipped and no
        // knob move or evtDir is sent.
        if (dir != Vector3.zero)
        {
            Quaternion rot = Quaternion.LookRotation(dir, dirVect);

            // then put that vs the radius, and this is how far away check is..
            float dic = Mathf.Clamp(Vector3.Distance(DragPos, this.mFirstPos), 0f, mRadius);
            this.lastCheckPos = (rot * Vector3.forward) * dic;
			this.checkTS.localPosition = this.lastCheckPos;

            this.lastDir = dir;
            this.lastDic = dic;
            this.moveDir.Set(dir.x, dir.y);
			this.mArrow.transform.up = rot * this.mArrow.transform.forward;

            //发送事件
            if (evtDir != null)
            {
                evtDir(dir.x, dir.y);
            }
        }
    }
}
