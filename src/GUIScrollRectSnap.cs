/*
 * Keeps a ScrollRect's content snapped so that one child sits in the middle of the viewport.
 * UpdateChildPos works out, for each child, the content offset that centres it, using the layout
 * group's cell sizes and spacing. OnEndDrag or GoToIndex then picks a target offset and sets
 * _centering, and Update eases the content toward that offset each frame until it is within 0.01.
 * OnDrag clears _centering so the easing never fights a drag in progress. The onCenter event and
 * currentIndex report the chosen child.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 滚动视图 居中
/// </summary>
public class GUIScrollRectSnap : MonoBehaviour, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Lerp factor per second, multiplied by Time.deltaTime: a value of 10 at 60 fps closes about
    /// 17% of the remaining gap each frame.
    /// </summary>
    public float centerSpeed = 10;
    /// <summary>
    /// Chooses which axis of the content's localPosition Update and OnEndDrag use; it is set apart
    /// from whichever layout group UpdateChildPos finds.
    /// </summary>
    public GUIScrollRect.DirectionType dirType = GUIScrollRect.DirectionType.Horizontal;

    public ScrollRect.MovementType movementType = ScrollRect.MovementType.Clamped;

    //记录所有子节点坐标
    private readonly List<float> _childrenPos         = new List<float>();
    private          ScrollRect      _scrollView;
    private          Transform       _container;
    private          float           _targetPos;
    private          bool            _centering;
    public           int             currentIndex;

    public event OnCenterHandler onCenter;

    private void Awake()
    {
        _scrollView = GetComponent<ScrollRect>();
        if (_scrollView == null)
        {
            Debug.LogError("CenterOnChild: No ScrollRect");
            return;
        }
        _container = _scrollView.content;
    }

    public void UpdateChildPos()
    {
        // Forces a layout pass so the rect sizes read below are current.
        Canvas.ForceUpdateCanvases();
        _childrenPos.Clear();
        var glg = _container.GetComponent<GridLayoutGroup>();
        if (glg != null)
        {
            _scrollView.movementType = movementType;

            Rect rect = _scrollView.GetComponent<RectTransform>().rect;

            // Offsets fall child by child, because moving the content left brings later cells to
            // the middle. A viewport 800 wide with cells 200 wide and spacing 20 gives 300, then
            // 80, then -140. Every child counts here, active or not.
            var px = rect.width * 0.5f - glg.cellSize.x * 0.5f;
            _childrenPos.Add(px);
            for (var i = 0; i < _container.childCount - 1; i++)
            {
                px -= glg.cellSize.x + glg.spacing.x;
                _childrenPos.Add(px);
            }
            return;
        }

        var hlg = _container.GetComponent<HorizontalLayoutGroup>();
        if (hlg != null)
        {
            _scrollView.movementType = movementType;
            if (_container.childCount > 0)
            {
                List<Transform> list = new List<Transform>();
                for (int i = 0; i < _container.childCount; i++)
                {
                    // Only active children get a slot, so inactive items are skipped when offsets
                    // are stepped.
                    if (_container.GetChild(i).gameObject.activeSelf)
                    {
                        list.Add(_container.GetChild(i).gameObject.transform);
                    }
                }

                // With every child inactive there is nothing to snap to.
                if (list.Count == 0)
                    return;
                Rect rect = _scrollView.GetComponent<RectTransform>().rect;

                var px = rect.width * 0.5f - list[0].GetComponent<RectTransform>().sizeDelta.x * 0.5f;
                _childrenPos.Add(px);
                for (var i = 0; i < list.Count - 1; i++)
                {
                    px -= list[i].GetComponent<RectTransform>().sizeDelta.x + hlg.spacing;
                    _childrenPos.Add(px);
                }
            }
        }

        var vlg = _container.GetComponent<VerticalLayoutGroup>();
        if (vlg != null)
        {
            _scrollView.movementType = movementType;
            if (_container.childCount > 0)
            {
                // Offsets rise child by child, because moving the content up brings lower items to
                // the middle.
                var py = _scrollView.GetComponent<RectTransform>().rect.height * 0.5f - _container.GetChild(0).GetComponent<RectTransform>().sizeDelta.y * 0.5f;
                _childrenPos.Add(py);
                for (var i = 0; i < _container.childCount - 1; i++)
                {
                    py += _container.GetChild(i).GetComponent<RectTransform>().sizeDelta.y + vlg.spacing;
                    _childrenPos.Add(py);
                }
            }
        }
    }

    private void Update()
    {
        if (_centering)
        {
            if (dirType == GUIScrollRect.DirectionType.Horizontal)
            {
                var newPos = _container.localPosition;
                newPos.x = Mathf.Lerp(_container.localPosition.x, _targetPos, centerSpeed * Time.deltaTime);
                _container.localPosition = newPos;
                // Lerp rarely lands exactly on the target, so this threshold is what ends the
                // easing.
                if (Mathf.Abs(_container.localPosition.x - _targetPos) < 0.01f)
                {
                    _centering = false;
                }
            }
            else
            {
                var newPos = _container.localPosition;
                newPos.y = Mathf.Lerp(_container.localPosition.y, _targetPos, centerSpeed * Time.deltaTime);
                _container.localPosition = newPos;
                if (Mathf.Abs(_container.localPosition.y - _targetPos) < 0.01f)
                    _centering = false;
            }
        }
    }

    #region IEndDragHandler Members

    public void OnEndDrag(PointerEventData eventData)
    {
        // On release the content snaps to the nearest stored offset; FindClosestPos also raises
        // onCenter for that child.
        _centering = true;
        if (dirType == GUIScrollRect.DirectionType.Horizontal)
            _targetPos = FindClosestPos(_container.localPosition.x);
        else
            _targetPos = FindClosestPos(_container.localPosition.y);
    }

    #endregion

    #region IDragHandler Members

    public void OnDrag(PointerEventData eventData)
    {
        _centering = false;
    }

    #endregion

    //选中某个移动到中央
    public void GoToIndex(int index)
    {
        _centering = true;
        // The index must fall inside _childrenPos, so UpdateChildPos has to run first. onCenter
        // fires before currentIndex is updated, so handlers still see the previous index.
        _targetPos = _childrenPos[index];
        if (onCenter != null)
            onCenter(index);
        currentIndex = index;
    }

    private float FindClosestPos(float currentPos)
    {
        var child      = 0;
        float       closestPos = 0;
        var minDistance = float.PositiveInfinity;

        // The strict less-than keeps the earlier child on a tie. With an empty list the loop is
        // skipped, and index 0 with offset 0 is used.
        for (int i = 0; i < _childrenPos.Count; ++i)
        {
            float childPos = _childrenPos[i];
            float distanceAbs = Mathf.Abs(childPos - currentPos);
            if (distanceAbs < minDistance)
            {
                minDistance = distanceAbs;
                closestPos = childPos;
                child = i;
            }
        }

        GameObject go = _container.GetChild(child).gameObject;
        if (onCenter != null) onCenter(child);
        currentIndex = child;
        return closestPos;
    }

    //增加回调
    public delegate void OnCenterHandler(int centerChild);
}
