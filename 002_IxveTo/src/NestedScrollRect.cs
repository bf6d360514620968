using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Horizontal scroll list that hands mostly vertical drags to the nearest ScrollRect above it.
/// </summary>
public class NestedScrollRect : ScrollRect
{
    private ScrollRect parentScrollRect;

    // Direction of the current drag. True means we detected vertical movement.
    private bool routeToParent = false;

    protected override void Awake()
    {
        base.Awake();

        // Find the parent vertical scroll
        Transform t = transform.parent;
        // Takes the first ScrollRect found going up; if none exists the routed calls do nothing.
        while (t != null)
        {
            parentScrollRect = t.GetComponent<ScrollRect>();
            if (parentScrollRect != null)
                break;

            t = t.parent;
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // Determine if the drag is more vertical than horizontal
        routeToParent = Mathf.Abs(eventData.delta.y) > Mathf.Abs(eventData.delta.x);

        if (routeToParent)
            parentScrollRect?.OnBeginDrag(eventData);
        else
            base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (routeToParent)
            parentScrollRect?.OnDrag(eventData);
        else
            base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (routeToParent)
            parentScrollRect?.OnEndDrag(eventData);
        else
            base.OnEndDrag(eventData);

        // Reset so the next gesture decides afresh.
        routeToParent = false;
    }

    public override void OnScroll(PointerEventData data)
    {
        // Mouse wheel always goes to parent so the page can scroll freely
        parentScrollRect?.OnScroll(data);
    }
}
