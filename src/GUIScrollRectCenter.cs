/*
 * Works out, for each child of a ScrollRect's content, the content position that brings that child
 * into view, and GoToIndex jumps there without animation. UpdateChildPos forces a canvas layout
 * pass and then reads the layout group on the content. A grid or horizontal group gives x offsets
 * that centre each item in the viewport; a vertical group gives y offsets clamped to the
 * scrollable range. UpdateChildPos has to run after the children change and before GoToIndex,
 * whose index must fall within the computed list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
/**
 * 控制选中单元格，显示滚动列表的方法
 */
public class GUIScrollRectCenter : MonoBehaviour 
{
    /// <summary>
    /// Copied onto the ScrollRect whenever a supported layout group is found.
    /// </summary>
    public UnityEngine.UI.ScrollRect.MovementType movementType = UnityEngine.UI.ScrollRect.MovementType.Elastic;
    public UnityEngine.UI.GUIScrollRect.DirectionType dirType = UnityEngine.UI.GUIScrollRect.DirectionType.Horizontal;
    private List<float> _childrenPos = new List<float>();
    private ScrollRect _scrollView;
    private Transform _container;
    private float _targetPos;

    void Awake () 
    {
        _scrollView = GetComponent<ScrollRect>();
        if(_scrollView == null)
        {
            Debug.LogError("CenterOnChild: No ScrollRect");
            return;
        }
        _container = _scrollView.content;
    }

    public void UpdateChildPos()
    {
        // Forces layout so that the rect sizes read below match the current children.
        Canvas.ForceUpdateCanvases();
        _childrenPos.Clear();
        var grid = _container.GetComponent<GridLayoutGroup>();
        if(grid != null)
        {
            _scrollView.movementType = movementType;
			// The first cell is centred, and each following cell moves left by its width plus
			// spacing. For example, a 600-wide viewport with 100-wide cells and spacing 20 gives
			// 250, 130, 10 and so on; inactive children are counted too.
			float startPos = _scrollView.GetComponent<RectTransform>().rect.width * 0.5f - grid.cellSize.x * 0.5f;
            _childrenPos.Add(startPos);
            for (int i = 0; i < _container.childCount - 1; ++i)
            {
                startPos -= (grid.cellSize.x + grid.spacing.x);
				_childrenPos.Add(startPos);
            }
            // Returning here means a grid never goes on to the horizontal or vertical checks.
            return;
        }

        var horiz = _container.GetComponent<HorizontalLayoutGroup>();
        if(horiz!=null)
        {

            _scrollView.movementType = movementType;
            if (_container.childCount > 0)
            {
                List<Transform> _childList = new List<Transform>();
                for (int i = 0; i < _container.childCount; ++i)
                {
                    // Only active children get positions, so GoToIndex indexes count active items
                    // only.
                    if (_container.GetChild(i).gameObject.activeSelf)
                    {
                        _childList.Add(_container.GetChild (i).gameObject.transform);
                    }
                }
				// With every child inactive there is nothing to centre on.
				if (_childList.Count == 0)
					return;
				float startPos = _scrollView.GetComponent<RectTransform>().rect.width * 0.5f - _childList[0].GetComponent<RectTransform>().sizeDelta.x * 0.5f;
                _childrenPos.Add (startPos);
                for(var i=0;i<_childList.Count-1;++i)
                {
                    // Each step uses the width of the previous child plus spacing, so items of
                    // different widths are handled.
                    startPos-=_childList[i].GetComponent<RectTransform>().sizeDelta.x + horiz.spacing;
                    _childrenPos.Add(startPos);
                }
            }
        }

        var verti = _container.GetComponent<VerticalLayoutGroup>();
        if(verti!=null)
        {

            _scrollView.movementType = movementType;
            if (_container.childCount > 0)
            {
                // The scrollable length is taken as the child count times the first child's
                // preferred height minus the viewport height; for example, 10 rows of 80 in a
                // 400-high viewport gives 400.
                var clampPos = (_container.childCount) * _container.GetChild(0).GetComponent<LayoutElement>().preferredHeight - _scrollView.GetComponent<RectTransform>().rect.height;

                // Half the first row minus half the viewport; with the numbers above that is -160,
                // which is clamped to 0.
                float startPos = _container.GetChild(0).GetComponent<RectTransform>().sizeDelta.y * 0.5f - _scrollView.GetComponent<RectTransform>().rect.height * 0.5f;
                startPos = Mathf.Clamp(startPos, 0, clampPos);
                _childrenPos.Add(startPos);
                for (var i = 0; i < _container.childCount - 1; ++i)
                {
                    startPos += _container.GetChild(i).GetComponent<LayoutElement>().preferredHeight + verti.spacing;
                    // The running value is clamped, so once row 0 is clamped to 0, later rows
                    // count on from 0: rows of 80 with no spacing give 0, 80, 160 and so on,
                    // capped at 400.
                    startPos = Mathf.Clamp(startPos, 0, clampPos);
                    _childrenPos.Add(startPos);
                }
            }
        }
    }

    public void GoToIndex(int index)
    {
        _targetPos = _childrenPos[index];
        // Horizontal writes x; any other direction writes y.
        if(dirType == UnityEngine.UI.GUIScrollRect.DirectionType.Horizontal)
        {
            var res = _container.localPosition;
            res.x = _targetPos;
            _container.localPosition = res;
        }
        else
        {
            var res = _container.localPosition;
            res.y = _targetPos;
            _container.localPosition = res;
        }
    }
}
