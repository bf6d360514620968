using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Attach to the inner ScrollRect.
/// When the inner list is at a boundary, drags are forwarded to the parent.
/// When inner list has room to scroll, it handles the drag itself.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class NestedScrollPassThrough : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private ScrollRect innerScroll;
    private ScrollRect parentScroll;
    private bool passDragToParent;
    private bool innerVertical;

    private void Awake()
    {
        innerScroll = GetComponent<ScrollRect>();

        // Find the parent ScrollRect (usually one level up)
        Transform parent = transform.parent;
        while (parent != null)
        {
            parentScroll = parent.GetComponent<ScrollRect>();
            if (parentScroll != null)
                break;
            parent = parent.parent;
        }

        if (parentScroll == null)
            Debug.LogWarning("NestedScrollPassThrough: No parent ScrollRect found in hierarchy!");
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // With no parent found in Awake, every handler returns and the inner list scrolls alone.
        if (parentScroll == null) return;

        // Only the first drag delta decides, so a drag keeps its owner until it ends.
        float verticalDrag = Mathf.Abs(eventData.delta.y);
        float horizontalDrag = Mathf.Abs(eventData.delta.x);

        // Only consider vertical drags (parent scrolls vertically)
        if (verticalDrag > horizontalDrag)
        {
            // A normalized position of 1 is the top, so this checks whether the drag is pulling
            // content the way the inner list cannot go. The 0.01 margins absorb float drift near
            // the ends.
            bool atBottom = innerScroll.verticalNormalizedPosition >= 0.99f && eventData.delta.y < 0;
            bool atTop = innerScroll.verticalNormalizedPosition <= 0.01f && eventData.delta.y > 0;

            if (atBottom || atTop)
            {
                passDragToParent = true;
                innerVertical = innerScroll.vertical;
                innerScroll.vertical = false;
                parentScroll.OnBeginDrag(eventData);
                return;
            }

            // A horizontal drag leaves this flag untouched, so the value from an earlier gesture
            // carries over.
            passDragToParent = false;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (parentScroll == null) return;

        if (passDragToParent)
            parentScroll.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (parentScroll == null) return;

        if (passDragToParent)
        {
            parentScroll.OnEndDrag(eventData);
            innerScroll.vertical = innerVertical;
            // Reset so the next drag starts undecided.
            passDragToParent = false;
        }
    }
}
