// Stand-in for the engine's Transform and RectTransform: parent chain, sibling order, translation-only UI rects.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new();
        internal Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        public Transform parent => m_parent;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public virtual Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        // Scale is left out of the world math.
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition;
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 InverseTransformPoint(Vector3 position) => Quaternion.Inverse(rotation) * (position - this.position);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            gameObject.AwakeTree();
        }

        /// <summary>
        /// Only a direct child with exactly that name is found, while the engine's Find also
        /// follows slash-separated paths such as "a/b".
        /// </summary>
        public Transform Find(string n) => m_children.Find(c => c.name == n);

        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    // The rect's size on an axis is the parent's size times the anchor span plus sizeDelta, and its
    // pivot sits at the anchor reference point plus anchoredPosition, as in the engine.
    public class RectTransform : Transform
    {
        Vector2 m_anchorMin = new(0.5f, 0.5f), m_anchorMax = new(0.5f, 0.5f), m_pivot = new(0.5f, 0.5f);
        Vector2 m_anchoredPosition, m_sizeDelta = new(100, 100);

        public Vector2 anchorMin { get => m_anchorMin; set => m_anchorMin = value; }
        public Vector2 anchorMax { get => m_anchorMax; set => m_anchorMax = value; }
        public Vector2 pivot { get => m_pivot; set => m_pivot = value; }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set => m_anchoredPosition = value; }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }

        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_sizeDelta -= d;
                m_anchoredPosition += Scale(d, Vector2.one - m_pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_sizeDelta += d;
                m_anchoredPosition += Scale(d, m_pivot);
            }
        }

        Rect ParentRect => (m_parent as RectTransform)?.rect ?? new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (m_anchorMax.x - m_anchorMin.x) + m_sizeDelta.x;
                float h = p.height * (m_anchorMax.y - m_anchorMin.y) + m_sizeDelta.y;
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                Vector2 anchor = m_anchorMin + Scale(m_anchorMax - m_anchorMin, m_pivot);
                return new Vector2(p.x + p.width * anchor.x, p.y + p.height * anchor.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference + m_anchoredPosition;
                return new Vector3(p.x, p.y, m_localPosition.z);
            }
            set
            {
                m_anchoredPosition = (Vector2)value - AnchorReference;
                m_localPosition.z = value.z;
            }
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // The corners are the local rect shifted by the world position alone. Unlike the
            // engine, the rotation and scale of this transform and its parents do not turn or
            // stretch them.
            Rect r = rect;
            Vector3 p = position;
            fourCornersArray[0] = p + new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = p + new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = p + new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = p + new Vector3(r.xMax, r.yMin, 0);
        }

        static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
    }

    public static class RectTransformUtility
    {
        // Overlay canvases need no camera; the others are treated the same way here.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x &&
                   screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
    }
}
