/*
 * Routes drags and scrolls on a horizontal strip either to an assigned vertical parent ScrollRect
 * or to the horizontal ScrollRect, with X inverted. For drags the route is chosen once, from the
 * first delta in OnBeginDrag, and held in routeToParent until OnEndDrag or OnDisable. The
 * inversion temporarily rewrites the shared PointerEventData, forwards the event and then restores
 * the original values. Scroll events are routed per event and keep no state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PassVerticalDragToParent : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    [Header("Assign Dashboard Vertical ScrollRect")]
    public ScrollRect parentScrollRect;

    [Header("Assign Current Horizontal ScrollRect")]
    public ScrollRect horizontalScrollRect;

    [Tooltip("Higher value = harder to trigger vertical scrolling")]
    public float verticalThresholdMultiplier = 1.5f;

    private bool routeToParent = false;

    public void OnBeginDrag(PointerEventData eventData)
    {
        float absX = Mathf.Abs(eventData.delta.x);
        float absY = Mathf.Abs(eventData.delta.y);

        // Vertical only if clearly vertical
        routeToParent = absY > absX * verticalThresholdMultiplier;

        if (routeToParent)
        {
            parentScrollRect?.OnBeginDrag(eventData);
        }
        else
        {
            // Invert horizontal scrolling
            InvertHorizontal(eventData, () =>
            {
                horizontalScrollRect?.OnBeginDrag(eventData);
            });

            if (horizontalScrollRect != null)
            {
                // Zeroing the velocity removes any leftover inertia from an earlier fling when a
                // new horizontal drag begins.
                horizontalScrollRect.velocity = Vector2.zero;
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            parentScrollRect?.OnDrag(eventData);
        }
        else
        {
            // Invert horizontal scrolling
            InvertHorizontal(eventData, () =>
            {
                horizontalScrollRect?.OnDrag(eventData);
            });
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (routeToParent)
        {
            parentScrollRect?.OnEndDrag(eventData);
        }
        else
        {
            // Invert horizontal scrolling
            InvertHorizontal(eventData, () =>
            {
                horizontalScrollRect?.OnEndDrag(eventData);
            });

            if (horizontalScrollRect != null)
            {
                var velocity = horizontalScrollRect.velocity;
                // Caps the fling speed left by ScrollRect's end-drag at 1500 in either direction,
                // so a fast release of 3000 carries on at 1500.
                velocity.x = Mathf.Clamp(velocity.x, -1500f, 1500f);
                horizontalScrollRect.velocity = velocity;
            }
        }

        routeToParent = false;
    }

    public void OnScroll(PointerEventData eventData)
    {
        float absX = Mathf.Abs(eventData.scrollDelta.x);
        float absY = Mathf.Abs(eventData.scrollDelta.y);

        // A typical mouse wheel event of (0, y) goes to the parent. A purely horizontal scroll of
        // (x, 0) goes to the horizontal strip.
        if (absY > absX * verticalThresholdMultiplier)
        {
            // Vertical scroll → parent
            parentScrollRect?.OnScroll(eventData);
        }
        else
        {
            // Invert horizontal scroll
            var original = eventData.scrollDelta;
            eventData.scrollDelta = new Vector2(-original.x, original.y); // invert X
            horizontalScrollRect?.OnScroll(eventData);
            // The original delta is restored because the same event object may still reach other
            // handlers.
            eventData.scrollDelta = original; // restore
        }
    }

    public void OnDisable()
    {
        // Keeps the flag from staying set when the object is disabled mid-drag and OnEndDrag never
        // arrives.
        routeToParent = false;
    }

    // Helper method to invert horizontal drag/scroll
    void InvertHorizontal(PointerEventData eventData, System.Action forward)
    {
        // Flips only X around the forwarded call and then puts the original delta back.
        var originalDelta = eventData.delta;
        eventData.delta = new Vector2(-originalDelta.x, originalDelta.y);
        forward();
        eventData.delta = originalDelta;
    }
}
