/*
 * Implements begin-drag and end-drag handlers with empty bodies and holds a dashboard reference.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PremiumSeasonDragHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public DashBoardUIScript dashboard;

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
