/*
 * Builds the runtime pieces of a UI scroll view: a masked viewport that stretches over its parent,
 * and a vertical or horizontal content strip. In each strip a layout group places the children and
 * a ContentSizeFitter grows the strip along the scroll axis only. Each builder creates a new
 * GameObject with a RectTransform, parents it, and returns the RectTransform so the caller can
 * wire it into a ScrollRect obtained with GetOrAddScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollViewBuilder
{
    /// <summary>
    /// Creates a Viewport with Image + RectMask2D attached.
    /// </summary>
    public static RectTransform CreateViewport(Transform parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = go.GetComponent<RectTransform>();
        // Passing false keeps local values, so the anchors and offsets set below are relative to
        // the parent.
        rt.SetParent(parent, false);

        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        // Full-stretch anchors with zero offsets make the viewport exactly the size of its parent.
        rt.offsetMax = Vector2.zero;

        // Image is REQUIRED for Viewport gesture receiving
        Image img = go.AddComponent<Image>();
        // Alpha 0 keeps the image invisible, while raycastTarget still lets it catch drags and
        // scrolls over empty space.
        img.color = new Color(1f, 1f, 1f, 0f);
        img.raycastTarget = true;

        // RectMask2D clips the children to the viewport's rectangle.
        go.AddComponent<RectMask2D>();
        return rt;
    }

    /// <summary>
    /// Vertical content strip - VLG + CSF.
    /// </summary>
    public static RectTransform CreateVerticalContent(Transform parent, string name, float spacing)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.SetParent(parent, false);

        // Pins full width at top; content grows DOWNWARD
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(0f, 0f);

        VerticalLayoutGroup vlg = go.AddComponent<VerticalLayoutGroup>();
        vlg.spacing = spacing;
        vlg.childAlignment = TextAnchor.UpperCenter;
        // The group does not resize the children, who keep their own heights. The fitter below
        // sets the strip's height to the group's preferred height. For example, three 100-unit
        // cards with spacing 10 give a height of 320 plus padding.
        vlg.childControlWidth = false;
        vlg.childControlHeight = false;
        vlg.childForceExpandWidth = true;
        vlg.childForceExpandHeight = false;

        ContentSizeFitter csf = go.AddComponent<ContentSizeFitter>();
        csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        return rt;
    }

    /// <summary>
    /// Horizontal content strip - HLG + CSF.
    /// </summary>
    public static RectTransform CreateHorizontalContent(Transform parent, string name, float spacing)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.SetParent(parent, false);

        // Pins FULL HEIGHT at left edge;
        // content grows RIGHTWARD
        rt.anchorMin = new Vector2(0f, 0f);
        // Both x anchors sit at 0, so the width comes only from sizeDelta, which the fitter then
        // drives.
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(0f, 0f);

        HorizontalLayoutGroup hlg = go.AddComponent<HorizontalLayoutGroup>();
        hlg.spacing = spacing;
        hlg.childAlignment = TextAnchor.MiddleLeft;
        hlg.childControlWidth = false;
        hlg.childControlHeight = false;
        hlg.childForceExpandWidth = false;
        hlg.childForceExpandHeight = true;

        ContentSizeFitter csf = go.AddComponent<ContentSizeFitter>();
        // The width follows the children. For example, three 200-unit items with spacing 20 give a
        // width of 640 plus padding.
        csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

        return rt;
    }

    /// <summary>
    /// Returns existing ScrollRect or adds one.
    /// </summary>
    public static ScrollRect GetOrAddScrollRect(GameObject go)
    {
        ScrollRect sr = go.GetComponent<ScrollRect>();
        // Reuses an existing ScrollRect, so calling this twice on the same object does not add a
        // second one.
        if (sr == null) sr = go.AddComponent<ScrollRect>();
        return sr;
    }
}
