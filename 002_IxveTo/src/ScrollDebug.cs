/*
 * Logs to the Unity console when a drag routed to this object begins, on each drag move, and when
 * the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollDebug : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("SCROLL BEGIN DRAG");
    }

    public void OnDrag(PointerEventData eventData)
    {
        Debug.Log("SCROLL DRAGGING");
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("SCROLL END DRAG");
    }
}
