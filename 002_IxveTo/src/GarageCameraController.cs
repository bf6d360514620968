/*
 * Lays a spline through the children of cameraParent and moves the dolly camera along it without
 * stopping. StartTour rebuilds the spline from the children's current poses and points the camera
 * at wheelCameraAnchor. Update runs from the first frame, whether or not StartTour has been
 * called, and writes a wrapping position counter to the CinemachineSplineDolly that Awake fetched
 * from dollyCamera.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.Splines;
using System;

/// <summary>
/// Builds a spline from the child transforms of CameraParent and moves the
/// Garage dolly camera along it in a loop, looking at the wheel anchor.
/// </summary>
public class GarageCameraController : MonoBehaviour
{
    [Header("Cinemachine Setup")]
    public CinemachineCamera dollyCamera;

    public SplineContainer splineContainer;

    /// <summary>
    /// Each direct child becomes one knot, in sibling order, so reordering children in the
    /// hierarchy reorders the camera path.
    /// </summary>
    public Transform cameraParent;

    [Header("Tour Settings")]
    [Tooltip("Seconds spent looking at each main slot stop")]
    public float dwellTime = 3f;

    [Tooltip("Seconds to travel between stops")]
    public float travelTime = 1.5f;

    [Tooltip("Seconds to travel to/from the wheel close-up point")]
    public float wheelTravelTime = 1.5f;

    [Header("Wheel Spin")]
    [Tooltip("Seconds the wheel spins at close-up")]
    public float wheelSpinDuration = 1.2f;

    [Tooltip("Degrees per second the wheel rotates")]
    public float wheelSpinSpeed = 720f;

    [Header("Intro Animation")]
    [Tooltip("World-space transform where the camera starts before the tour (the 'top' position)")]
    [Header("Callbacks")]
    public Action onTourComplete;

    // ── Spline dolly ─────────────────────────────────────────────────────────

    private CinemachineSplineDolly splineDolly;


    /// <summary>
    /// Units added to currentPosition per second; at 0.1 the counter goes from 0 to 1 in about 10
    /// seconds.
    /// </summary>
    [SerializeField] private float moveSpeed = 0.1f;

    private float currentPosition = 0f;

    public Transform wheelCameraAnchor;

    void Awake()
    {
        // Update relies on this lookup, so dollyCamera must carry a CinemachineSplineDolly
        // component.
        if (dollyCamera != null)
            splineDolly = dollyCamera.GetComponent<CinemachineSplineDolly>();
    }

    // ── Public API ────────────────────────────────────────────────────────────

    public void StartTour()
    {
        // Rebuilding here means children moved since Awake are picked up, and calling StartTour
        // again replaces the spline rather than appending to it.
        BuildSpline();
        dollyCamera.LookAt = wheelCameraAnchor;
    }

    // ── Spline construction ───────────────────────────────────────────────────

    void BuildSpline()
    {
        if (splineContainer == null) return;

        // With no children the array is empty and an empty spline is assigned.
        var knots = new BezierKnot[cameraParent.childCount];
        for (int i = 0; i < cameraParent.childCount; i++)
        {
            var child = cameraParent.GetChild(i);
            // Knots are stored in the container's local space, so the world position and rotation
            // are converted first; the tangents are fixed at half a unit back and forward in each
            // knot's own frame.
            knots[i] = new BezierKnot(
                splineContainer.transform.InverseTransformPoint(child.position),
                Vector3.back  * 0.5f,
                Vector3.forward * 0.5f,
                WorldToLocalQuaternion(splineContainer.transform, child.rotation)
            );
        }

        // The second argument leaves the spline open, so no segment joins the last child back to
        // the first.
        splineContainer.Spline = new UnityEngine.Splines.Spline(knots, false);
    }

    void Update()
    {
        currentPosition += moveSpeed * Time.deltaTime;
        // At moveSpeed 0.1 and 60 fps, the counter passes 1 after about 600 frames and restarts
        // from 0 instead of carrying the overshoot.
        if (currentPosition > 1f)
        {
            currentPosition = 0f;
        }
        splineDolly.CameraPosition = currentPosition;
    }

    static Unity.Mathematics.quaternion WorldToLocalQuaternion(Transform container, Quaternion worldRot)
    {
        // Removes the container's rotation: local = inverse(container) * world, so a child that
        // shares the container's rotation gets the identity.
        var local = Quaternion.Inverse(container.rotation) * worldRot;
        return new Unity.Mathematics.quaternion(local.x, local.y, local.z, local.w);
    }
}
