using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Fixes Android ScrollRect pointer mismatch when Button / TMP / EventTrigger
/// overlays are nested inside a ScrollRect content (e.g. upcoming tournament cards).
/// </summary>
public class StableScrollRect : ScrollRect
{
    /// <summary>
    /// -1 means no drag in progress.
    /// </summary>
    private int activePointerId = -1;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // Ignore pinch-to-zoom / multi-touch
        if (Input.touchCount > 1)
            return;

        // Recorded before the base call so the following OnDrag events from this finger pass the
        // check.
        activePointerId = eventData.pointerId;
        base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (eventData.pointerId != activePointerId)
            return;

        base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.pointerId != activePointerId)
            return;

        // Reset before the base call so a later drag can begin with any pointer.
        activePointerId = -1;
        base.OnEndDrag(eventData);
    }
}
