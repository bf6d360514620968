/*
 * Lets the player spin a car model by dragging a pointer across it, and pauses the scene's
 * CameraRotator while the drag lasts. A press sets the dragging flag and disables the rotator.
 * Each drag event turns the object about the world up axis, and release clears the flag and
 * re-enables the rotator.
 */
using IxveTo;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using static GameData;

public class CarDraggableScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public float rotationSpeed = 0.2f;
    private bool isDragging = false;
    public CameraRotator autoRotate;
    void Start()
    {
        autoRotate = FindAnyObjectByType<CameraRotator>();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        isDragging = true;

        // Stop automatic rotation when dragging starts
        if (autoRotate != null)
        {
            autoRotate.enabled = false;
        }
    }
    public void RotateCar(float deltaX)
    {
        // The angle in degrees is the horizontal pixel delta times rotationSpeed; a 10-pixel drag
        // at 0.2 gives 2 degrees, applied negated.
        float rotationY = deltaX * rotationSpeed;
        transform.Rotate(Vector3.up, -rotationY, Space.World); // Rotate around world Y-axis
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging)
            return;

        RotateCar(eventData.delta.x);
            Debug.Log("DRagg");
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;

        if (autoRotate != null)
        {
            autoRotate.enabled = true;
        }
    }
}
