/*
 * Resizes a RectTransform to fit its children on each axis that is switched on, adding optional
 * padding. LateUpdate calls UpdateContentSize when a dirty flag is set or when a per-child
 * snapshot of active state and rect size no longer matches. After that call it retakes the
 * snapshot and clears the flag. UpdateContentSize picks a measuring method by the concrete type of
 * the layout group, then adds this component's own padding. RequestSizeUpdate,
 * OnTransformChildrenChanged and OnEnable only set the flag, while ForceUpdate measures at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CustomContentSizeFitter : MonoBehaviour
{
    [Header("Layout Settings")]
    public bool verticalFit = true;
    public bool horizontalFit = true;

    [Header("Vertical Settings")]
    public float verticalPadding;
    public float spacing = 0f;

    [Header("Horizontal Settings")]
    public float horizontalPadding;

    [Header("References")]
    public RectTransform contentRect;
    public LayoutGroup layoutGroup; // GridLayoutGroup, VerticalLayoutGroup, or HorizontalLayoutGroup

    [Header("Debug")]
    public bool debugMode = false;

    /// <summary>
    /// Starts true, so the first LateUpdate always measures, even when the child list has not
    /// changed.
    /// </summary>
    private bool needsUpdate = true;
    /// <summary>
    /// Holds one entry per child in sibling order, as of the last measurement, and
    /// HaveChildrenChanged compares against it index by index.
    /// </summary>
    private readonly List<ChildState> lastChildStates = new List<ChildState>();

    private void Awake()
    {
        // Falls back to this object's own RectTransform and layout group when none were assigned
        // in the inspector.
        if (contentRect == null)
        {
            contentRect = GetComponent<RectTransform>();
        }

        if (layoutGroup == null)
        {
            layoutGroup = GetComponent<LayoutGroup>();
        }
    }

    private void LateUpdate()
    {
        // LateUpdate is safer for passive scaling than Update
        if (needsUpdate || HaveChildrenChanged())
        {
            // The snapshot is taken after resizing, so it describes the children as they are at
            // the end of this pass.
            UpdateContentSize();
            CacheChildStates();
            needsUpdate = false;
        }
    }

    private bool HaveChildrenChanged()
    {
        // A different child count means children were added or removed, so the per-index
        // comparison is skipped.
        if (lastChildStates.Count != transform.childCount)
        {
            return true;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i) as RectTransform;
            bool active = child != null && child.gameObject.activeInHierarchy;
            // Inactive children and children without a RectTransform are recorded with size zero,
            // so resizing them while hidden does not count as a change, but toggling them active
            // does.
            Vector2 size = child != null && active ? child.rect.size : Vector2.zero;

            ChildState state = lastChildStates[i];
            // Unity's Vector2 comparison is approximate, so tiny float drift in a child's size
            // does not trigger a pass.
            if (active != state.active || size != state.size)
            {
                return true;
            }
        }

        return false;
    }

    private void CacheChildStates()
    {
        lastChildStates.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i) as RectTransform;
            bool active = child != null && child.gameObject.activeInHierarchy;
            Vector2 size = child != null && active ? child.rect.size : Vector2.zero;

            lastChildStates.Add(new ChildState { active = active, size = size });
        }
    }

    /// <summary>
    /// Schedules a content size update for the next frame.
    /// </summary>
    public void RequestSizeUpdate()
    {
        // Only sets the flag and the work happens in the next LateUpdate, so several requests in
        // one frame cost a single pass.
        needsUpdate = true;
    }

    public void UpdateContentSize()
    {
        if (contentRect == null || transform.childCount == 0)
        {
            // If there are no children, shrink to zero
            if (verticalFit) contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            if (horizontalFit) contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
            return;
        }

        float totalWidth = 0f;
        float totalHeight = 0f;

        // The group's concrete type picks the measuring method, and any other LayoutGroup
        // subclass, or no group at all, falls back to raw stacking.
        if (layoutGroup is VerticalLayoutGroup)
        {
            CalculateVerticalLayout(out totalWidth, out totalHeight);
        }
        else if (layoutGroup is HorizontalLayoutGroup)
        {
            CalculateHorizontalLayout(out totalWidth, out totalHeight);
        }
        else if (layoutGroup is GridLayoutGroup)
        {
            CalculateGridLayout(out totalWidth, out totalHeight);
        }
        else
        {
            // No native layout group, calculate by iterating children manually
            CalculateRawChildren(out totalWidth, out totalHeight);
        }

        // Apply calculated sizes
        if (verticalFit)
        {
            // Padding is added once here for every path: 100 of child height plus 10 padding
            // gives 110.
            float height = totalHeight + verticalPadding;
            contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            if (debugMode) Debug.Log($"[CustomContentSizeFitter] Vertical size set to: {height}");
        }

        if (horizontalFit)
        {
            float width = totalWidth + horizontalPadding;
            contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

            if (debugMode) Debug.Log($"[CustomContentSizeFitter] Horizontal size set to: {width}");
        }
    }

    /// <summary>
    /// Measures a column, where width is the widest included child and height is the sum of the
    /// heights. Heights 40, 50 and 60 with spacing 5 and group padding 10 top and 10 bottom give
    /// 150+10+20 = 180. Widths 100, 120 and 80 with 8 left and 8 right give 136.
    /// </summary>
    private void CalculateVerticalLayout(out float totalWidth, out float totalHeight)
    {
        VerticalLayoutGroup vLayout = layoutGroup as VerticalLayoutGroup;
        totalWidth = 0f;
        totalHeight = 0f;

        // Iterate all children to find the max width and sum heights
        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i) as RectTransform;
            // Leaves out inactive children and those whose LayoutElement sets ignoreLayout, as
            // Unity's layout groups do.
            if (child == null || !child.gameObject.activeInHierarchy) continue;

            // Check if child has a LayoutElement that ignores layout
            LayoutElement le = child.GetComponent<LayoutElement>();
            if (le != null && le.ignoreLayout) continue;

            // Accumulate Width (Max) and Height (Sum)
            float cWidth = child.rect.width;
            float cHeight = child.rect.height;

            totalWidth = Mathf.Max(totalWidth, cWidth);
            totalHeight += cHeight;

            // Add Spacing (if not last element)
            if (i < transform.childCount - 1 && vLayout != null)
            {
                totalHeight += vLayout.spacing;
            }
        }

        // Add group padding (Top, Bottom, Left, Right)
        if (vLayout != null)
        {
            totalHeight += vLayout.padding.top + vLayout.padding.bottom;
            totalWidth = Mathf.Max(totalWidth, 0) + vLayout.padding.left + vLayout.padding.right;
        }
    }

    /// <summary>
    /// Mirrors the vertical case for a row: widths are summed with spacing between them, height is
    /// the tallest child, and the group's padding is added on both axes.
    /// </summary>
    private void CalculateHorizontalLayout(out float totalWidth, out float totalHeight)
    {
        HorizontalLayoutGroup hLayout = layoutGroup as HorizontalLayoutGroup;
        totalWidth = 0f;
        totalHeight = 0f;

        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i) as RectTransform;
            if (child == null || !child.gameObject.activeInHierarchy) continue;

            LayoutElement le = child.GetComponent<LayoutElement>();
            if (le != null && le.ignoreLayout) continue;

            float cWidth = child.rect.width;
            float cHeight = child.rect.height;

            totalHeight = Mathf.Max(totalHeight, cHeight);
            totalWidth += cWidth;

            if (i < transform.childCount - 1 && hLayout != null)
            {
                totalWidth += hLayout.spacing;
            }
        }

        if (hLayout != null)
        {
            totalWidth += hLayout.padding.left + hLayout.padding.right;
            totalHeight = Mathf.Max(totalHeight, 0) + hLayout.padding.top + hLayout.padding.bottom;
        }
    }

    /// <summary>
    /// Computes the grid's size from cell size, spacing and padding instead of measuring the
    /// children.
    /// </summary>
    private void CalculateGridLayout(out float totalWidth, out float totalHeight)
    {
        GridLayoutGroup gLayout = layoutGroup as GridLayoutGroup;
        totalWidth = 0f;
        totalHeight = 0f;

        if (gLayout == null)
        {
            CalculateRawChildren(out totalWidth, out totalHeight);
            return;
        }

        // Grid layout is more complex. This assumes Constraint is FixedColumnCount or FixedRowCount
        // For simplicity, we calculate based on count and cell size.

        int constraintCount = Mathf.Max(1, gLayout.constraintCount);
        int childCount = 0;

        // Counts every active child, including ones with ignoreLayout, because cells take their
        // size from cellSize.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeInHierarchy)
            {
                childCount++;
            }
        }

        if (childCount == 0)
        {
            totalWidth = 0f;
            totalHeight = 0f;
            return;
        }

        // Number of rows or columns needed, so 7 children with constraintCount 3 give ceil(7/3) =
        // 3.
        int lines = Mathf.CeilToInt((float)childCount / constraintCount);

        float cellW = gLayout.cellSize.x;
        float cellH = gLayout.cellSize.y;
        bool fixedRows = gLayout.constraint == GridLayoutGroup.Constraint.FixedRowCount;
        // FixedRowCount makes constraintCount the row count and the computed lines the column
        // count. Any other constraint, Flexible included, uses constraintCount as the column
        // count.
        int cols = fixedRows ? lines : constraintCount;
        int rows = fixedRows ? constraintCount : lines;

        // Calculate dimensions based on constraint
        totalWidth = (cols * cellW) + ((cols - 1) * gLayout.spacing.x) + gLayout.padding.left + gLayout.padding.right;
        totalHeight = (rows * cellH) + ((rows - 1) * gLayout.spacing.y) + gLayout.padding.top + gLayout.padding.bottom;
    }

    /// <summary>
    /// Stacks included children vertically with no spacing or group padding; it is used when no
    /// recognised layout group is set.
    /// </summary>
    private void CalculateRawChildren(out float totalWidth, out float totalHeight)
    {
        totalWidth = 0f;
        totalHeight = 0f;

        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i) as RectTransform;
            if (child == null || !child.gameObject.activeInHierarchy) continue;

            LayoutElement le = child.GetComponent<LayoutElement>();
            if (le != null && le.ignoreLayout) continue;

            // Widest child sets the width, heights stack vertically
            totalWidth = Mathf.Max(totalWidth, child.rect.width);
            totalHeight += child.rect.height;
        }

        // The component's own padding is added by UpdateContentSize, as for the layout-group paths.
    }

    /// <summary>
    /// Manually force a recalculation immediately.
    /// </summary>
    public void ForceUpdate()
    {
        // Retaking the snapshot here means LateUpdate re-runs only if the flag gets set or the
        // children change afterwards.
        UpdateContentSize();
        CacheChildStates();
    }

    // Called when children are added/removed or active state changes
    private void OnTransformChildrenChanged()
    {
        // Unity calls this when direct children are added or removed, and only the flag is set, so
        // a burst of changes costs one pass.
        needsUpdate = true;
    }

    private void OnEnable()
    {
        needsUpdate = true;
    }

    // Helper for setup
    public static CustomContentSizeFitter Setup(RectTransform contentRect, bool vertical = true, bool horizontal = false)
    {
        if (contentRect == null) return null;

        CustomContentSizeFitter fitter = contentRect.GetComponent<CustomContentSizeFitter>();
        if (fitter == null)
        {
            fitter = contentRect.gameObject.AddComponent<CustomContentSizeFitter>();
        }

        fitter.contentRect = contentRect;
        fitter.verticalFit = vertical;
        fitter.horizontalFit = horizontal;

        // Auto-detect layout group
        fitter.layoutGroup = contentRect.GetComponent<LayoutGroup>();

        return fitter;
    }

    private struct ChildState
    {
        public bool active;
        public Vector2 size;
    }
}
