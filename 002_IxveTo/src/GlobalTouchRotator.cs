/*
 * Spins a target around the world up axis when the mouse or a touch drags horizontally, and keeps
 * it coasting after release. A drag starts only when a press raycasts onto the target or one of
 * its children. While dragging, HandleInput turns horizontal pointer motion into rotation each
 * frame and stores it in currentVelocity. Once dragging stops, Update decays that velocity toward
 * zero.
 */
using UnityEngine;

public class GlobalTouchRotator : MonoBehaviour
{
    [Header("Target to Rotate")]
    public Transform targetTransform; // Driver / Bike / Car

    [Header("Settings")]
    public bool canRotate = true;
    public float rotationSpeed = 0.5f;
    public float inertiaDamping = 5f;

    /// <summary>
    /// Degrees turned in the last frame the pointer moved; after release it is reused as the
    /// per-frame spin.
    /// </summary>
    private float currentVelocity;
    private Vector2 lastInputPos;
    private bool isDragging;

    void Update()
    {
        if (targetTransform == null || !canRotate)
            return;

        HandleInput();

        // Smooth auto-rotate after release
        if (!isDragging && Mathf.Abs(currentVelocity) > 0.01f)
        {
            // Each frame this lerps toward zero by deltaTime * inertiaDamping. At 60 fps with
            // damping 5, the velocity shrinks by about 8% per frame until it falls to 0.01 or
            // below.
            currentVelocity = Mathf.Lerp(currentVelocity, 0, Time.deltaTime * inertiaDamping);
            targetTransform.Rotate(
                Vector3.up,
                -currentVelocity,
                Space.World
            );
        }
    }

    public void SetTarget(Transform t)
    {
        targetTransform = t;
    }

    void HandleInput()
    {
        // Mouse / Touch DOWN
        if (Input.GetMouseButtonDown(0))
        {
            isDragging = false;
            // Only start dragging when the ray hits the target object
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // A drag needs a collider on the target or a child and a Camera.main. A hit on any
            // other object leaves isDragging false.
            if(Physics.Raycast(ray, out RaycastHit hit))
            {
                Debug.Log("Hit Object : " + hit.transform.name);
                if (hit.transform == targetTransform || hit.transform.IsChildOf(targetTransform))
                {
                    Debug.Log("Driver touched");
                    isDragging = true;
                    lastInputPos = Input.mousePosition;
                    currentVelocity = 0f;
                }
            }
            
        }

        // Mouse / Touch HOLD (MOVE)
        if (Input.GetMouseButton(0))
        {
            if (!isDragging) return;

            Vector2 currentPos = Input.mousePosition;
            Vector2 delta = currentPos - lastInputPos;

            if (Mathf.Abs(delta.x) > 0.01f)
            {
                // With speed 0.5, a 20-pixel move to the right gives 10, which is applied as -10
                // degrees about world up.
                float rotationAmount = delta.x * rotationSpeed;

                targetTransform.Rotate(
                    Vector3.up,
                    -rotationAmount,
                    Space.World
                );

                currentVelocity = rotationAmount;
                lastInputPos = currentPos;
            }
        }

        // Mouse / Touch UP
        if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }
    }
}
