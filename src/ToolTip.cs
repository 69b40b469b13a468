/*
 * Keeps one tooltip instance per concrete type in a static registry and places it beside a fixed
 * screen point. ShowToolTip records the point and optional args, then shows the object at once or
 * after a delay. While shown, Update moves the rect toward a target right of the point, or left of
 * it in the screen's right half, clamped to stay on screen. Subclasses can add layout in
 * AnchorPosition, which is called after every move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToolTip : MonoBehaviour
{
    public RectTransform m_Rect;

    public Vector3 OffSet = new Vector3(50,50, 0);

    public bool tweenMove = true;
    public bool followMouse = true;
    
    //缓存ToolTip脚本对象
    private static Dictionary<System.Type,ToolTip> toolTips = new Dictionary<System.Type,ToolTip>();

    protected object args = null;
    /// <summary>
    /// Example: on a 1280-wide screen with the point at x 1000, width 300 and offset 50, x becomes
    /// 1000 - 350 = 650; the result is then divided by UIRoot.scaleFactor to turn pixels into
    /// anchored units.
    /// </summary>
    Vector2 MousePosition
    {
        get
        {
            Vector3 pos = m_StartPos;
            if (pos.x >= Screen.width/2)
            {
                pos.x -= (m_Rect.sizeDelta.x + OffSet.x);
            }
            else
            {
                pos.x += OffSet.x;
            }
            pos.y += OffSet.y;

            pos.x = Mathf.Clamp(pos.x, 0, Screen.width - m_Rect.sizeDelta.x);
            pos.y = Mathf.Clamp(pos.y, 0, Screen.height - m_Rect.sizeDelta.y);

            pos /= UIRoot.scaleFactor;

            return pos;          
        }
    }

    protected bool m_Show = false;
	protected Vector3 m_StartPos;


	protected UTTPlaceH H = UTTPlaceH.LEFT;
	protected UTTPlaceV V = UTTPlaceV.TOP;

	protected virtual void Awake() 
	{
		m_Rect = this.transform as RectTransform;
		toolTips[this.GetType()] = this;
	}

	void Update()
	{
		if (m_Show == false)
			return;

		Vector2 mousePos = MousePosition;
		if (tweenMove) 
		{
			// Closes a Time.deltaTime * 20 share of the remaining gap each frame, about a third at
			// 60 frames a second.
			m_Rect.anchoredPosition = Vector3.Lerp (m_Rect.anchoredPosition, mousePos, Time.deltaTime*20);
		}
		else
		{
			m_Rect.anchoredPosition = mousePos;
		}
		AnchorPosition ();
	}

    /// <summary>
    /// 调整父物体的位置，
    /// 子类继承后，针对展示效果进行扩展
    /// </summary>
    protected virtual void AnchorPosition()
    {

    }

    public virtual void ShowToolTip(bool b,Vector3 mousePos,float wait = 0,object args = null)
    {
        m_Show = b;
        m_StartPos = mousePos;
		this.args = args;
        if (b)
        {
            if (wait == 0)
            {
                _ShowToolTip();
            }
            else
            {
                Invoke("_ShowToolTip", wait);
            }
        }
        else
        {
            // Cancelling the pending call means a delayed show never pops up after the tip was
            // hidden.
            CancelInvoke("_ShowToolTip");
            m_Show = b;
            ActiveToolTip(false);                  
        }
    }

    private void _ShowToolTip()
    {
        ActiveToolTip(m_Show);
        // Without tweening, running Update once snaps the rect to its target before the first
        // frame is drawn.
        if (!tweenMove)
        {
            Update();
        }
        
    }

    public void ActiveToolTip(bool b)
    {
        if (b)
        {
            m_Rect.gameObject.SetActive(true);
        }
        else
        {
            m_Rect.gameObject.SetActive(false);

        }
    }

	public static T Get<T>() where T : ToolTip
	{
        return toolTips[typeof(T)] as T;
	}

    public static ToolTip Get(System.Type type)
    {
        return toolTips[type];
    }
}
