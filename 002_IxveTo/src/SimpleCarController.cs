using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SimpleCarController : MonoBehaviour
{
    /// <summary>
    /// Speed reached at full vertical input. Negative input reverses at up to the same speed.
    /// </summary>
    public float moveSpeed = 10f;          // Max speed
    public float turnSpeed = 100f;         // Turning speed
    public float acceleration = 5f;        // Smooth acceleration

    private Rigidbody rb;
    private float currentSpeed = 0f;

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        //  Hard Smooth: This stops "jittery" car movement by making 
        // Physics smooth out the visual frame-by-frame updates.
        rb.interpolation = RigidbodyInterpolation.Interpolate;
    }

    /// <summary>
    /// Runs per physics step. The Lerp factor is acceleration * fixedDeltaTime, e.g. 5 * 0.02 =
    /// 0.1, so speed closes 10% of the gap to the target each step. Lerp clamps a factor above 1,
    /// so the speed then jumps straight to the target.
    /// </summary>
    void FixedUpdate()
    {
        float vertical = Input.GetAxis("Vertical");
        float horizontal = Input.GetAxis("Horizontal");

        //  Target speed from the vertical input.
        // We use FixedUpdate for Rigidbody physics.
        float targetSpeed = vertical * moveSpeed;

        // 1. Smoothly accelerate the current speed (Simulates gradual acceleration)
        currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, acceleration * Time.fixedDeltaTime);

        // 2. Calculate the movement vector for the fixed time step
        Vector3 moveAmount = transform.forward * currentSpeed * Time.fixedDeltaTime;

        // 3. Move the Rigidbody using MovePosition for smooth physics collision
        // Vital: Use MovePosition instead of transform.Translate/Move for RB objects.
        rb.MovePosition(rb.position + moveAmount);

        // Rotation: Use Time.fixedDeltaTime for smooth rotation
        float rotation = horizontal * turnSpeed * Time.fixedDeltaTime;
        // The yaw offset is multiplied on the right, so the car turns about its own up axis. With
        // full input, turnSpeed 100 and a 0.02 step, that is 2 degrees per step.
        Quaternion turnOffset = Quaternion.Euler(0, rotation, 0);
        rb.MoveRotation(rb.rotation * turnOffset);
    }
}
