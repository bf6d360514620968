/*
 * Rotates this object around the world up axis while it is dragged, by the drag's horizontal pixel
 * delta times rotationSpeed. It sets the scene CameraRotator's canRotate to false from drag start
 * until drag end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CarRotateDragArea : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private float rotationSpeed = 0.2f;

    private IxveTo.CameraRotator cameraRotator;

    private void Start()
    {
        cameraRotator = FindFirstObjectByType<IxveTo.CameraRotator>();
	}

    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("onbegindrag");
        if (cameraRotator != null)
			cameraRotator.canRotate = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.Rotate(0f, -eventData.delta.x * rotationSpeed, 0f, Space.World);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (cameraRotator != null)
			cameraRotator.canRotate = true;
    }
}
