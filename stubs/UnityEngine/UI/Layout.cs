// Stand-in for the uGUI layout groups: HorizontalLayoutGroup and GridLayoutGroup, laid out by LayoutRebuilder once a frame.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        static readonly HashSet<LayoutGroup> s_Marked = new HashSet<LayoutGroup>();

        internal static void MarkLayoutForRebuild(LayoutGroup group)
        {
            s_Marked.Add(group);
        }

        // The canvas update before each frame is drawn: every group marked since is laid out again,
        // first horizontally, then vertically.
        internal static void RebuildMarked()
        {
            LayoutGroup[] marked = new LayoutGroup[s_Marked.Count];
            s_Marked.CopyTo(marked);
            s_Marked.Clear();
            foreach (LayoutGroup group in marked)
            {
                if (group != null && group.isActiveAndEnabled)
                {
                    group.CalculateLayoutInputHorizontal();
                    group.SetLayoutHorizontal();
                    group.SetLayoutVertical();
                }
            }
        }
    }

    // The active RectTransform children are placed from the upper left and sized by the group, as
    // uGUI's groups do by default (nothing sets the alignment, and the laid-out children ask no sizes
    // of their own).
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        RectOffset m_Padding = new RectOffset();
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get { return m_RectChildren; }
        }

        // Gathers the active children that take part in the layout.
        public void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeInHierarchy)
                {
                    m_RectChildren.Add(child);
                }
            }
        }

        // A group is laid out again once it is enabled or its children change.
        protected override void OnEnable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(this);
        }

        protected virtual void OnTransformChildrenChanged()
        {
            LayoutRebuilder.MarkLayoutForRebuild(this);
        }

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        // Places a child with its top-left anchored at pos along the axis, resizing it.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchored = rect.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchored;
        }
    }

    // The children share the width left after padding and spacing, each filling the height.
    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public override void SetLayoutHorizontal()
        {
            float surplus = rectTransform.rect.size.x - padding.horizontal - spacing * (rectChildren.Count - 1);
            float childSize = surplus > 0f ? surplus / rectChildren.Count : 0f;
            float pos = padding.left;
            foreach (RectTransform child in rectChildren)
            {
                SetChildAlongAxis(child, 0, pos, childSize);
                pos += childSize + spacing;
            }
        }

        public override void SetLayoutVertical()
        {
            float size = rectTransform.rect.size.y;
            float required = Mathf.Clamp(size - padding.vertical, 0f, size);
            foreach (RectTransform child in rectChildren)
            {
                SetChildAlongAxis(child, 1, padding.top, required);
            }
        }
    }

    // Cells of the default 100 x 100 in rows from the upper left, as many to a row as the width holds.
    public class GridLayoutGroup : LayoutGroup
    {
        static readonly Vector2 s_CellSize = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        int cellCountX
        {
            get
            {
                return s_CellSize.x + spacing.x <= 0f ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.size.x - padding.horizontal + spacing.x + 0.001f) / (s_CellSize.x + spacing.x)));
            }
        }

        public override void SetLayoutHorizontal()
        {
            int columns = cellCountX;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                SetChildAlongAxis(rectChildren[i], 0, padding.left + (s_CellSize.x + spacing.x) * (i % columns), s_CellSize.x);
            }
        }

        public override void SetLayoutVertical()
        {
            int columns = cellCountX;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                SetChildAlongAxis(rectChildren[i], 1, padding.top + (s_CellSize.y + spacing.y) * (i / columns), s_CellSize.y);
            }
        }
    }
}
