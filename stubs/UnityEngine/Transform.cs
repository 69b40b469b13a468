// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform, a real parent/child tree
// with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform mParent;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal virtual void CopyTo(Transform t) { t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale; }
        internal void Upgrade(GameObject go)
        {
            RectTransform rt = new RectTransform();
            CopyTo(rt); rt.Attach(go);
            foreach (Transform c in children) { c.mParent = rt; rt.children.Add(c); }
            if (mParent != null) mParent.children[mParent.children.IndexOf(this)] = rt;
            rt.mParent = mParent;
            go.ReplaceTransform(rt);
        }

        public Transform parent { get { return mParent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        /// <summary>
        /// A root gives 0 and ignores SetSiblingIndex here; in Unity, roots have an index among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return mParent == null ? 0 : mParent.children.IndexOf(this); }
        public void SetSiblingIndex(int i) { if (mParent == null) return; mParent.children.Remove(this); mParent.children.Insert(Mathf.Clamp(i, 0, mParent.children.Count), this); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.mParent) if (t == p) return true; return false; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, mParent)) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (mParent != null) mParent.children.Remove(this); else EngineLoop.roots.Remove(gameObject);
            mParent = p;
            if (p != null) p.children.Add(this); else EngineLoop.roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            bool now = gameObject.activeInHierarchy;
            if (!was && now) gameObject.Activate(); else if (was && !now) gameObject.Deactivate();
        }
        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null, true); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        /// <summary>
        /// Product of local scales that ignores rotation. Unity takes lossyScale from the world
        /// matrix, so with rotated parents and non-uniform scale, this value and TransformPoint
        /// built on it can differ.
        /// </summary>
        public Vector3 lossyScale { get { Vector3 s = localScale; return mParent == null ? s : Vector3.Scale(mParent.lossyScale, s); } }
        public Quaternion rotation
        {
            get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }
        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value) ; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        /// <summary>
        /// Adds localRotation * d in parent space, so a rotated or scaled parent alters the step;
        /// Unity's Space.Self moves along the object's world axes in world units.
        /// </summary>
        public void Translate(Vector3 d) { localPosition += localRotation * d; }
        public void Translate(Vector3 d, Space space) { if (space == Space.World) position += d; else Translate(d); }
        public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
        public void Rotate(Vector3 euler, Space space) { if (space == Space.World) rotation = Quaternion.Euler(euler) * rotation; else Rotate(euler); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 target) { Vector3 d = target - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d); }
        public void LookAt(Transform target) { LookAt(target.position); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Plain localPosition x and y here; in Unity, anchoredPosition is the pivot's offset from
        /// the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Unlinked fields here; Unity derives these from sizeDelta, anchors and anchoredPosition,
        /// and setting them moves the rect.
        /// </summary>
        public Vector2 offsetMin, offsetMax;

        internal override void CopyTo(Transform t)
        {
            base.CopyTo(t);
            RectTransform r = t as RectTransform;
            if (r == null) return;
            r.sizeDelta = sizeDelta; r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot; r.offsetMin = offsetMin; r.offsetMax = offsetMax;
        }

        // Size: the parent's size over the anchor spread plus sizeDelta.
        public Rect rect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                Vector2 ps = p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
                float w = ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size - (rect.width - sizeDelta.x); else sizeDelta.y = size - (rect.height - sizeDelta.y);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
        public enum Axis { Horizontal, Vertical }
    }

    public static class RectTransformUtility
    {
        // Without a camera the canvas is screen space: screen points map through the transform directly.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 lp;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out lp);
            return rect.rect.Contains(lp);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint); }
    }
}
