/*
 * Turns a unit or model proxy with horizontal pointer drags. Each drag event subtracts the
 * pointer's x movement from the target's angle. After release, a leftover speed keeps turning the
 * target every frame while it decays to zero. A BaseUnitProxy target takes precedence over a
 * ModelProxy target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
/**
 * 对象旋转
 */
public class DraggerRotation : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    protected bool isDragging = false;
    protected Vector2 lastMousePos = Vector2.zero;
    protected float dragUpSpeed = 0;
    public float acer = 16.0f;
	/// <summary>
	/// Shared by dragging and coasting: OnDragUpdate reads this field rather than its parameter,
	/// and CheckRotation writes the coasting speed into x.
	/// </summary>
	protected Vector2 delta = Vector2.zero;
    
	public BaseUnitProxy dragger;
    public ModelProxy modeldragger;

	public void OnBeginDrag(PointerEventData eventData)
	{
		isDragging = true;
		lastMousePos = eventData.position;
	}
	public void OnDisable()
	{
		// Disabling stops any coasting spin.
		dragUpSpeed = 0;
	}
    public void Destroy()
    {
		dragger = null;
    }

	public void OnDrag(PointerEventData eventData)
	{
		delta = eventData.position - lastMousePos;
		lastMousePos = eventData.position;
		if (isDragging)
		{
			OnDragUpdate(delta);
		}
	}

	protected void OnDragUpdate(Vector2 scrollDelta)
	{
		if (dragger != null)
		{
			dragger.angle -= delta.x;
		}
        else if (modeldragger != null)
        {
            modeldragger.angle -= delta.x;
        }
	}
	public void OnEndDrag(PointerEventData eventData)
	{
		// The release speed is a tenth of the x movement since the last drag event; for example,
		// 30 pixels gives 3 per frame.
		dragUpSpeed=(eventData.position - lastMousePos).x*0.1f;		
        isDragging = false;
	}

	private void CheckRotation(float dt)
	{
		
		if (!isDragging )
		{
            if (dragUpSpeed!=0)
            {
                if (dragUpSpeed > 0)
                {
                    // Speed moves toward zero by acer per second and is clamped at zero, so it
                    // never changes sign. For example, a speed of 3 with acer 16 stops after about
                    // 0.19 seconds.
                    dragUpSpeed -= acer * dt;
                    if (dragUpSpeed < 0)
                    {
                        dragUpSpeed = 0;
                    }
                }
                else
                {
                    dragUpSpeed += acer * dt;
                    if (dragUpSpeed > 0)
                    {
                        dragUpSpeed = 0;
                    }
                }
                delta.x = dragUpSpeed;
                OnDragUpdate(delta);
            }
		}
    }
	protected void Update()
	{
		CheckRotation(Time.deltaTime);
	}

}
