/*
 * Pulses a transform's uniform scale with DOTween while the object is enabled. Each loop holds at
 * ScaleMax for Interal seconds, shrinks to ScaleMin over Duration, then grows back over Duration,
 * so the defaults give a 1.8 second cycle. With firstAni set, enabling first pops the scale from
 * 0.6 to ScaleMax over 0.5 seconds and then starts the loop. Disabling kills the tweens and
 * restores ScaleMax.
 */
using UnityEngine;
using DG.Tweening;

public class UIScaleAnimation : MonoBehaviour
{
    public float ScaleMin = 0.75f;
    public float ScaleMax = 1f;
    public float Duration = 0.9f;
    public float Interal = 0; //from max
    public Ease CurveToMin = Ease.InOutSine;
    public Ease CurveToMax = Ease.InOutSine;
    private Transform _transform;
    private Tween _tweener;
    private Sequence mySeq;
    private float ScaleFirst = 0.6f;
    private bool firstAni = false;

    // Use this for initialization
    void Awake()
    {
        _transform = GetComponent<Transform>();
        _transform.localScale = new Vector3(ScaleMax, ScaleMax, ScaleMax);
    }

    // Update is called once per frame
    void Update()
    {

    }
    void OnEnable()
    {
        // Killing the old tweens first keeps two tweens from driving the same transform.
        RemoveTween();
        if (firstAni)
        {
            // 先以小值，放大到最大, 再缩放
            _transform.localScale = new Vector3(ScaleFirst, ScaleFirst, ScaleFirst);
            _tweener = _transform.DOScale(ScaleMax, 0.5f).SetEase(Ease.OutQuint).OnComplete(StartLoop);
        }
        else
        {
            StartLoop();
        }
    }
    void OnDisable()
    {
        RemoveTween();
        _transform.localScale = new Vector3(ScaleMax, ScaleMax, ScaleMax);
    }
    void Destroy()
    {
        RemoveTween();
    }

    void StartLoop()
    {
        mySeq = DOTween.Sequence();

        mySeq.PrependInterval(Interal);
        mySeq.Append(_transform.DOScale(ScaleMin, Duration).SetEase(CurveToMin));
        mySeq.Append(_transform.DOScale(ScaleMax, Duration).SetEase(CurveToMax));

        // A loop count of -1 repeats forever, and Restart replays the prepended interval on every
        // cycle.
        mySeq.SetLoops(-1, LoopType.Restart);
    }

    void RemoveTween()
    {
        if (mySeq != null)
        {
            if (mySeq.IsActive())
            {
                mySeq.Kill();
            }
            // The references are cleared whether or not the tween was still active, so a finished
            // tween is never reused.
            mySeq = null;
        }
        if (_tweener != null)
        {
            if (_tweener.IsActive())
            {
                _tweener.Kill();
            }
            _tweener = null;
        }
    }

    /// <summary>
    /// New values take effect at the next OnEnable; a sequence that is already running keeps the
    /// values it was built with.
    /// </summary>
    public void SetTweenPara(float scale_min = 0.75f, float scale_max = 1f, float duration = 0.9f, float interval = 0,
        Ease curve_min = Ease.InOutSine, Ease curve_max = Ease.InOutSine, bool first_ani = false)
    {
        ScaleMin = scale_min;
        ScaleMax = scale_max;
        Duration = duration;
        Interal = interval;
        CurveToMin = curve_min;
        CurveToMax = curve_max;
        firstAni = first_ani;
    }
}
