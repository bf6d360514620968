// Stands in for Unity's UnityEngine.UI layout (com.unity.ugui): layout components keep their values and report preferred sizes; ContentSizeFitter resizes.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's interface also requires CalculateLayoutInputHorizontal and
    /// CalculateLayoutInputVertical. Here the properties are read directly, with no calculation
    /// pass before them.
    /// </summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1f;
        [SerializeField] float m_MinHeight = -1f;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        [SerializeField] float m_FlexibleWidth = -1f;
        [SerializeField] float m_FlexibleHeight = -1f;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
    }

    /// <summary>
    /// Groups here never move or resize their children. Unity's groups do that in
    /// SetLayoutHorizontal and SetLayoutVertical.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }

        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>The active child rectangles that take part in the layout.</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    var child = transform.GetChild(i) as RectTransform;
                    if (child == null || !child.gameObject.activeInHierarchy) continue;
                    bool ignored = false;
                    foreach (var ignorer in child.GetComponents<ILayoutIgnorer>())
                    {
                        if (ignorer is Behaviour b && !b.isActiveAndEnabled) continue;
                        if (ignorer.ignoreLayout) ignored = true;
                    }
                    if (!ignored) list.Add(child);
                }
                return list;
            }
        }

        protected float PaddingOf(int axis) => m_Padding == null ? 0f : axis == 0 ? m_Padding.left + m_Padding.right : m_Padding.top + m_Padding.bottom;

        /// <summary>Preferred size of the group on one axis (0 horizontal, 1 vertical).</summary>
        protected abstract float PreferredSize(int axis);

        protected virtual float MinSize(int axis) => PaddingOf(axis);

        public virtual float minWidth => MinSize(0);
        public virtual float preferredWidth => PreferredSize(0);
        /// <summary>
        /// Always -1 here, whereas Unity's horizontal and vertical groups report a flexible size
        /// taken from their children.
        /// </summary>
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => MinSize(1);
        public virtual float preferredHeight => PreferredSize(1);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }

        protected abstract bool isVertical { get; }

        /// <summary>A child's size on an axis: its preferred size when the group controls it, else its current size.</summary>
        float ChildSize(RectTransform child, int axis, bool preferred)
        {
            bool controls = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            float size = controls
                ? (preferred ? LayoutUtility.GetPreferredSize(child, axis) : LayoutUtility.GetMinSize(child, axis))
                : (axis == 0 ? child.rect.width : child.rect.height);
            bool scale = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
            if (scale) size *= axis == 0 ? child.localScale.x : child.localScale.y;
            return size;
        }

        float Total(int axis, bool preferred)
        {
            var children = rectChildren;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            float total = PaddingOf(axis);
            if (alongOtherAxis)
            {
                float largest = 0f;
                foreach (var child in children) largest = Mathf.Max(largest, ChildSize(child, axis, preferred));
                return total + largest;
            }
            foreach (var child in children) total += ChildSize(child, axis, preferred);
            if (children.Count > 1) total += m_Spacing * (children.Count - 1);
            return total;
        }

        protected override float PreferredSize(int axis) => Mathf.Max(Total(axis, false), Total(axis, true));

        protected override float MinSize(int axis) => Total(axis, false);
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical => true;
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        /// <summary>Columns: fixed, derived from a fixed row count, or as many as fit the current width.</summary>
        int Columns(int count)
        {
            if (count == 0) return 0;
            switch (m_Constraint)
            {
                case Constraint.FixedColumnCount: return m_ConstraintCount;
                case Constraint.FixedRowCount: return Mathf.CeilToInt(count / (float)m_ConstraintCount);
                default:
                    RectTransform rt = rectTransform;
                    // With the Flexible constraint, Unity's preferred width uses ceil(sqrt(count))
                    // columns and its minimum width one column. This stub uses the width-fitted
                    // count on both axes and reports only the padding as the minimum. For example,
                    // width 330 with padding 10, cell 100 and spacing 10 gives floor(330.001 /
                    // 110) = 3 columns.
                    if (rt == null || rt.rect.width <= 0f) return Mathf.CeilToInt(Mathf.Sqrt(count));
                    float width = rt.rect.width - PaddingOf(0) + m_Spacing.x + 0.001f;
                    return Mathf.Max(1, Mathf.FloorToInt(width / (m_CellSize.x + m_Spacing.x)));
            }
        }

        protected override float PreferredSize(int axis)
        {
            int count = rectChildren.Count;
            int columns = Columns(count);
            if (axis == 0)
                return PaddingOf(0) + (m_CellSize.x + m_Spacing.x) * columns - (columns > 0 ? m_Spacing.x : 0f);
            int rows = m_Constraint == Constraint.FixedRowCount ? m_ConstraintCount : columns == 0 ? 0 : Mathf.CeilToInt(count / (float)columns);
            return PaddingOf(1) + (m_CellSize.y + m_Spacing.y) * rows - (rows > 0 ? m_Spacing.y : 0f);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }

        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        protected override void OnEnable()
        {
            base.OnEnable();
            Fit();
        }

        /// <summary>Layout in Unity runs each frame something changed; here the fitter refits once a frame.</summary>
        protected virtual void LateUpdate() => Fit();

        internal void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            FitAxis(rt, 0, m_HorizontalFit);
            FitAxis(rt, 1, m_VerticalFit);
        }

        static void FitAxis(RectTransform rt, int axis, FitMode fit)
        {
            if (fit == FitMode.Unconstrained) return;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            float current = axis == 0 ? rt.rect.width : rt.rect.height;
            if (Mathf.Abs(current - size) > 0.001f)
                rt.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Refits, deepest first, every ContentSizeFitter in the subtree of layoutRoot.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Only ContentSizeFitters run here. Unity's rebuild also computes every layout
            // element's input bottom-up and then lets layout groups set child sizes top-down.
            Refit(layoutRoot);
        }

        static void Refit(Transform t)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.gameObject.activeInHierarchy) Refit(child);
            }
            foreach (var fitter in t.GetComponents<ContentSizeFitter>())
            {
                if (fitter.isActiveAndEnabled) fitter.Fit();
            }
        }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => GetPreferredSize(rect, 0);

        public static float GetPreferredHeight(RectTransform rect) => GetPreferredSize(rect, 1);

        public static float GetMinSize(RectTransform rect, int axis) =>
            GetLayoutProperty(rect, e => axis == 0 ? e.minWidth : e.minHeight, 0f);

        /// <summary>The larger of the minimum and the preferred size reported by the object's layout elements.</summary>
        public static float GetPreferredSize(RectTransform rect, int axis) =>
            Mathf.Max(GetMinSize(rect, axis), GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0f));

        /// <summary>Among the enabled layout elements that set the property (value at least 0), the highest priority wins; equal priorities take the largest.</summary>
        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float result = defaultValue;
            int priority = int.MinValue;
            foreach (var element in rect.GetComponents<ILayoutElement>())
            {
                if (element is Behaviour b && !b.isActiveAndEnabled) continue;
                int p = element.layoutPriority;
                if (p < priority) continue;
                float value = property(element);
                if (value < 0f) continue;
                if (p > priority)
                {
                    result = value;
                    priority = p;
                }
                else if (value > result)
                {
                    result = value;
                }
            }
            return result;
        }
    }
}
