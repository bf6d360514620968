/*
 * Closes a fixture popup as soon as the user starts dragging or scrolling over it, through the
 * listing controller's singleton when one exists, or by deactivating this object otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Attached to fixture popup background/panel to close it when the user starts dragging.
/// </summary>
public class FixturePopupDragToClose : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (FixturesListingController.Instance != null)
        {
            FixturesListingController.Instance.CloseCurrentFixturePopup();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (FixturesListingController.Instance != null)
        {
            FixturesListingController.Instance.CloseCurrentFixturePopup();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unity's event system picks the drag target by IDragHandler, so this empty handler is what
    /// lets OnBeginDrag fire here.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        // No-op
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // No-op
    }
}
