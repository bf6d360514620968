/*
 * Passes scroll-wheel events received by this object on to targetScrollRect; without a target, the
 * event is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollInputForwarder : MonoBehaviour, IScrollHandler
{
    public ScrollRect targetScrollRect;

    public void OnScroll(PointerEventData eventData)
    {
        if (targetScrollRect != null)
        {
            targetScrollRect.OnScroll(eventData);
        }
    }
}
