/*
 * Sets the camera's field of view from the platform string reported by the PlatformFinder
 * singleton, and pins the camera to a fixed Z depth. SetCarTarget applies the FOV once and snaps Z
 * straight away. LateUpdate then reasserts that Z every frame after other scripts have moved the
 * transform, so anything that moves the camera can only change its X and Y.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class AdaptiveCameraFOV : MonoBehaviour
{
    [Header("References")]
    public Camera cam;

    [Header("Hardcoded FOV Values")]
    public float mobileFOV = 77f;
    public float tabletFOV = 93f;

    [Header("Position Lock")]
    [Tooltip("The camera will be forced to this Z position every frame")]
    public float fixedZPos = -9.6f;

    private void Awake()
    {
        // Falls back to the Camera on the same object, which RequireComponent guarantees, so an
        // Inspector field left empty still resolves.
        if (!cam) cam = GetComponent<Camera>();
    }

    private void LateUpdate()
    {
        // Z-Lock: The camera stays at this fixed Z position every frame.
        // If it moves away, this overrides it immediately.
        Vector3 pos = transform.position;
        // Exact float comparison; the transform is written only on frames where Z has drifted.
        if (pos.z != fixedZPos)
        {
            transform.position = new Vector3(pos.x, pos.y, fixedZPos);
        }
    }

    public void SetCarTarget(GameObject carObj)
    {
        ApplyPlatformFOV();

        // We set the Z now, but LateUpdate will keep enforcing it
        transform.position = new Vector3(transform.position.x, transform.position.y, fixedZPos);
    }
    private void ApplyPlatformFOV()
    {
        // With no singleton the method returns before touching the camera, so the FOV keeps its
        // previous value.
        if (PlatformFinder.Instance == null)
        {
            Debug.LogError("[AdaptiveCameraFOV] PlatformFinder Instance is missing!");
            return;
        }

        string currentPlatform = PlatformFinder.Instance.platform;
        float targetFOV = mobileFOV;

        // Directly check platform type and assign hardcoded value
        switch (currentPlatform)
        {
            case "Android Mobile":
            case "iPhone":
            case "Windows PC":
            case "Mac":
            case "Editor (Windows)":
            case "Editor (Mac)":
                targetFOV = mobileFOV;
                break;

            // Only these three strings get the wider 93 value; every other value, matched or not,
            // ends up with mobileFOV.
            case "Android Tablet":
            case "iPad":
            case "Linux PC":
                targetFOV = tabletFOV;
                break;

            // A null platform string also lands here, because a string switch with no matching
            // case falls to default.
            default:
                Debug.LogWarning($"[AdaptiveCameraFOV] Unknown platform '{currentPlatform}', using default {mobileFOV}");
                targetFOV = mobileFOV;
                break;
        }

        if (cam != null)
        {
            cam.fieldOfView = targetFOV;
            Debug.Log($"[AdaptiveCameraFOV] Platform: {currentPlatform} | Applied FOV: {targetFOV} | Fixed Z: {fixedZPos}");
        }
    }
}
