/*
 * Drives the tooltip registered for type from pointer events on this object. Pressing shows it at
 * the first touch, or at the mouse when there is no touch, and passes args along. Releasing hides
 * it unless a drag began, and the end of a drag hides it.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 给需要tooltip显示的物体挂载
/// </summary>
public class ToolTipHandler : MonoBehaviour,IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public object args = null;
    [TextArea(3, 10), SerializeField]
    string m_Text = string.Empty;

    /// <summary>
    /// Must name a ToolTip subclass with a live instance, since ToolTip.Get throws on a type that
    /// was never registered.
    /// </summary>
    public System.Type type = typeof(ToolTipText);

    private bool isDragging = false;

	public virtual void OnPointerDown(PointerEventData eventData)
	{
        Vector3 pos = Input.mousePosition;
        if (Input.touchCount > 0)
            pos = Input.GetTouch(0).position;

        isDragging = false;

        ToolTip.Get(type).ShowToolTip(true, pos , 0, args);
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
        if (!isDragging)
        {
            ToolTip.Get(type).ShowToolTip(false, Input.mousePosition, 0, null);
        }
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
        isDragging = true;
	}

    public void OnDrag(PointerEventData eventData)
    {
    }



    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        ToolTip.Get(type).ShowToolTip(false, Input.mousePosition, 0, null);
    }
}
