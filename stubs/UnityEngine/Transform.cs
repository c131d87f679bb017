// Stand-in for Unity's Transform, RectTransform and RectTransformUtility: the hierarchy and Unity's rect
// arithmetic. A root Canvas is a screen-space overlay whose rect is the screen, so world space is screen pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        private Vector3 _localPosition;

        internal override void ResetCopy() { m_parent = null; m_children = new List<Transform>(); }

        public Transform parent => m_parent;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// Read-only here, unlike Unity, whose localEulerAngles can also be set to rotate the
        /// transform.
        /// </summary>
        public Vector3 localEulerAngles => localRotation.eulerAngles;

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 d = Quaternion.Inverse(localRotation) * (local - localPosition);
            Vector3 s = localScale;
            return new Vector3(s.x != 0f ? d.x / s.x : 0f, s.y != 0f ? d.y / s.y : 0f, s.z != 0f ? d.z / s.z : 0f);
        }

        /// <summary>Finds a descendant by a '/'-separated path of child names, inactive ones included.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_children) if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        /// <summary>Only worldPositionStays false is supported: local values are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            Engine.Refresh(gameObject);
        }

        /// <summary>
        /// A root transform always reports 0 here, while Unity gives its place among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => m_parent?.m_children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, while Unity moves it among the scene's
            // root objects.
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Mathf.Max(0, Mathf.Min(index, m_parent.m_children.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector3 anchoredPosition3D { get; set; }
        public Vector2 anchoredPosition
        {
            get => anchoredPosition3D;
            set => anchoredPosition3D = new Vector3(value.x, value.y, anchoredPosition3D.z);
        }

        private bool IsRootCanvas => m_parent == null && GetComponent<Canvas>() != null;
        private Vector2 ParentSize => m_parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                Vector2 size = IsRootCanvas
                    ? new Vector2(Screen.width, Screen.height)
                    : sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The anchor reference point in the parent's rect, plus anchoredPosition.</summary>
        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas) return new Vector3(pivot.x * Screen.width, pivot.y * Screen.height, 0f);
                if (!(m_parent is RectTransform p)) return anchoredPosition3D;
                Rect r = p.rect;
                Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector3(r.x + a.x * r.width, r.y + a.y * r.height, 0f) + anchoredPosition3D;
            }
            set => anchoredPosition3D += value - localPosition;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parent = ParentSize, d = sizeDelta;
            if (axis == Axis.Horizontal) d.x = size - (anchorMax.x - anchorMin.x) * parent.x;
            else d.y = size - (anchorMax.y - anchorMin.y) * parent.y;
            sizeDelta = d;
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    /// <summary>For screen-space overlay canvases (camera null), where world space is screen pixels.</summary>
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect.rect.Contains(rect.InverseTransformPoint(screenPoint));

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect != null ? (Vector2)rect.InverseTransformPoint(screenPoint) : Vector2.zero;
            return rect != null;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
    }
}
