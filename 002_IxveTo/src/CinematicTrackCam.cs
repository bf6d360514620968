using UnityEngine;

/// <summary>
/// Free-flying camera: hold the right mouse button to look around, Q and E to turn, WASD to move,
/// Space and Left Ctrl to rise and sink, Left Shift to sprint.
/// </summary>
public class CinematicTrackCam : MonoBehaviour
{
    [Header("Movement Speeds")]
    public float moveSpeed = 15f;
    public float sprintSpeed = 40f;
    /// <summary>
    /// Damping time in seconds for the movement SmoothDamp.
    /// </summary>
    public float smoothTime = 0.15f;
    
    [Header("Turning Smoothness")]
    public float turnSpeed = 60f;     
    public float mouseSensitivity = 2f;
    public float rotationSmooth = 8f;

    private Vector3 moveInputVelocity;
    private Vector3 currentMoveTarget;
    
    private float targetXRotation;
    private float targetYRotation;
    private float currentXRotation;
    private float currentYRotation;

    void Start()
    {
        // Initialize rotation trackers based on current camera state
        targetYRotation = transform.eulerAngles.y;
        // eulerAngles.x is in the range 0 to 360, so looking 10 degrees up reads as 350; it is
        // mapped to -180 to 180 so it fits the later -85 to 85 clamp.
        targetXRotation = Mathf.DeltaAngle(0f, transform.eulerAngles.x);
        currentMoveTarget = transform.position;
        currentYRotation = targetYRotation;
        currentXRotation = targetXRotation;
    }

    void Update()
    {
        HandleRotation();
        HandlePosition();
    }

    void HandleRotation()
    {


        if (Input.GetMouseButton(1))
        {
            Cursor.lockState = CursorLockMode.Locked;
            
            // Accumulate targets so mouse release doesn't snap back
            targetYRotation += Input.GetAxis("Mouse X") * mouseSensitivity;
            targetXRotation -= Input.GetAxis("Mouse Y") * mouseSensitivity;
            
            // Pitch is kept short of straight up or down, which stops the view from flipping over.
            targetXRotation = Mathf.Clamp(targetXRotation, -85f, 85f);
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }

        // Soft keyboard panning
        if (Input.GetKey(KeyCode.Q))
        {
            targetYRotation -= turnSpeed * Time.deltaTime;
        }
        
        if (Input.GetKey(KeyCode.E))
        {
            targetYRotation += turnSpeed * Time.deltaTime;
        }

        // Apply fluid damping using LerpAngle to avoid snapping (360 -> 0 degrees)
        currentXRotation = Mathf.LerpAngle(currentXRotation, targetXRotation, Time.deltaTime * rotationSmooth);
        // The lerp factor is deltaTime times rotationSmooth; at 60 fps with a value of 8, about
        // 13% of the remaining angle is closed each frame.
        currentYRotation = Mathf.LerpAngle(currentYRotation, targetYRotation, Time.deltaTime * rotationSmooth);
        
        transform.rotation = Quaternion.Euler(currentXRotation, currentYRotation, 0f);
    }

    void HandlePosition()
    {
        float h = Input.GetAxisRaw("Horizontal"); 
        float v = Input.GetAxisRaw("Vertical");   
        float y = 0f;                             

        if (Input.GetKey(KeyCode.Space)) y = 1f;
        // If both keys are held, Left Ctrl wins.
        if (Input.GetKey(KeyCode.LeftControl)) y = -1f;

        Vector3 direction = transform.forward * v + transform.right * h + Vector3.up * y;
        // Normalizing keeps diagonal movement from being faster than straight movement; a zero
        // vector stays zero.
        direction.Normalize(); 

        float currentSpeed = Input.GetKey(KeyCode.LeftShift) ? sprintSpeed : moveSpeed;
        
        // The target advances at full speed each frame, and SmoothDamp adds lag and easing
        // as the camera follows it.
        currentMoveTarget += direction * currentSpeed * Time.deltaTime;
        Vector3 targetPos = currentMoveTarget;

        // Smoothly dampen movement
        transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref moveInputVelocity, smoothTime);
    }
}
