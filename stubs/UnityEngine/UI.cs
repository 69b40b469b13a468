// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events):
// canvases, graphics that keep their sprite/texture/text, buttons and toggles with listeners, layout
// groups' sizes, a scroll rect that moves its content, and pointer event data. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction a) { calls.Add(a); }
        public void RemoveListener(UnityAction a) { calls.Remove(a); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) { calls.Add(a); }
        public void RemoveListener(UnityAction<T0> a) { calls.Remove(a); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke(T0 v) { foreach (UnityAction<T0> a in calls.ToArray()) a(v); }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>
        /// Does nothing here; Unity's version runs pending layout and canvas updates.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem system) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int pointerId { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour
    {
        static EventSystem mCurrent;
        /// <summary>Pointers (touch ids, -1 for the mouse) that the host says are over a UI object.</summary>
        public readonly HashSet<int> pointersOverUI = new HashSet<int>();
        /// <summary>
        /// Creates an EventSystem object on first use when none is set; in Unity, current stays
        /// null until an EventSystem is enabled.
        /// </summary>
        public static EventSystem current { get { if (mCurrent == null) mCurrent = new GameObject("EventSystem").AddComponent<EventSystem>(); return mCurrent; } set { mCurrent = value; } }
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        public bool IsPointerOverGameObject(int pointerId) { return pointersOverUI.Contains(pointerId); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual void SetNativeSize() { }
        public void SetAllDirty() { }
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }
        public Material material { get; set; }
        /// <summary>
        /// Sets sizeDelta to the sprite's raw pixel size and leaves the anchors as they are; Unity
        /// scales by pixels per unit and also sets anchorMax to anchorMin.
        /// </summary>
        public override void SetNativeSize() { if (sprite != null && rectTransform != null) rectTransform.sizeDelta = sprite.rect.size; }
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; }
        public override void SetNativeSize() { if (texture != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        /// <summary>
        /// Estimates from character count and font size rather than measuring glyphs as Unity does;
        /// preferredHeight counts newline-split lines, so two lines at size 14 give 14 * 1.2 * 2 =
        /// 33.6.
        /// </summary>
        public float preferredWidth { get { return text.Length * fontSize * 0.6f; } }
        public float preferredHeight { get { return fontSize * 1.2f * (1 + text.Split('\n').Length - 1); } }
    }
    public class Selectable : UIBehaviour { public bool interactable { get; set; } = true; }
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// Ignores which mouse button was used and any CanvasGroup, both of which Unity checks
        /// before invoking onClick.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : Events.UnityEvent<bool> { }
        bool mOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get { return mOn; } set { if (mOn == value) return; mOn = value; if (onValueChanged != null) onValueChanged.Invoke(value); } }
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) isOn = !isOn; }
    }
    /// <summary>
    /// value is neither clamped to a range nor reported to listeners, unlike Unity's Slider.
    /// </summary>
    public class Slider : Selectable { public float value { get; set; } }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    /// <summary>
    /// Layout components only hold their settings; nothing arranges children or resizes rects here,
    /// unlike Unity's layout rebuild.
    /// </summary>
    public class LayoutGroup : UIBehaviour { public RectOffset padding = new RectOffset(); }
    public class RectOffset { public int left, right, top, bottom; }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing; }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize = new Vector2(100, 100); public Vector2 spacing; }
    public class LayoutElement : UIBehaviour { public float preferredWidth = -1, preferredHeight = -1; }
    public class ContentSizeFitter : UIBehaviour { }

    /// <summary>Moves its content by drags, keeps a velocity that decays, and clamps to the viewport.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public class ScrollRectEvent : Events.UnityEvent<Vector2> { }
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float decelerationRate = 0.135f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        Vector2 dragStartContent, dragStartPointer, lastContent;
        protected bool dragging;

        RectTransform View { get { return viewport != null ? viewport : transform as RectTransform; } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
        float Range(int axis) { return content == null ? 0f : (axis == 0 ? content.rect.width - View.rect.width : content.rect.height - View.rect.height); }
        public float horizontalNormalizedPosition
        {
            get { float r = Range(0); return r <= 0 ? 0f : -content.anchoredPosition.x / r; }
            set { float r = Range(0); content.anchoredPosition = new Vector2(-Mathf.Max(r, 0f) * value, content.anchoredPosition.y); }
        }
        public float verticalNormalizedPosition
        {
            get { float r = Range(1); return r <= 0 ? 0f : content.anchoredPosition.y / r; }
            set { float r = Range(1); content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Max(r, 0f) * value); }
        }
        public void StopMovement() { velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData) { dragging = true; velocity = Vector2.zero; dragStartContent = content.anchoredPosition; dragStartPointer = eventData.position; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging) return;
            Vector2 d = eventData.position - dragStartPointer;
            SetContent(dragStartContent + new Vector2(horizontal ? d.x : 0f, vertical ? d.y : 0f));
        }
        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!dragging && velocity != Vector2.zero && dt > 0)
            {
                if (!inertia) velocity = Vector2.zero;
                else
                {
                    SetContent(content.anchoredPosition + velocity * dt);
                    velocity *= Mathf.Pow(decelerationRate, dt);
                    if (velocity.magnitude < 1f) velocity = Vector2.zero;
                }
            }
            else if (dragging && dt > 0) velocity = (content.anchoredPosition - lastContent) / dt;
            lastContent = content.anchoredPosition;
        }
        void SetContent(Vector2 p)
        {
            // Only Clamped limits the content here; Elastic moves freely, where Unity lets it
            // overshoot and springs it back.
            if (movementType == MovementType.Clamped)
                p = new Vector2(Mathf.Clamp(p.x, -Mathf.Max(Range(0), 0f), 0f), Mathf.Clamp(p.y, 0f, Mathf.Max(Range(1), 0f)));
            if (p == content.anchoredPosition) return;
            content.anchoredPosition = p;
            onValueChanged.Invoke(normalizedPosition);
        }
    }
}
