/*
 * Holds inspector settings for drag rotation, inertia, auto-rotation and zoom, and caches the main
 * camera. Enable and disable both clear dragging and inertia velocity. Update is empty, so none of
 * these settings act each frame.
 */
using UnityEngine;
public class DragRotatorScript : MonoBehaviour
{
    private bool enableZoom;
    [Header("Zoom Settings")]
    public Transform zoomTarget;


    [Header("Feature Toggles")]
    public bool enableRotation = true;

    [Header("Rotation Settings (Smooth Inertia)")]
    public float rotationSpeed = 0.25f;
    public float dragThreshold = 10f;
    public float inertiaDamping = 5f;


    [Header("Auto Rotation")]
    public bool enableAutoRotate = true;
    public float autoRotateSpeed = 15f;

    public float zoomedDistance = 1.5f;
    public Vector3 zoomedOffset = new Vector3(0f, 0.25f, 0f);

    // Default transform (GLOBAL)
    static Vector3? globalDefaultPos = null;

    Camera mainCamera;
    Vector2 lastInputPos;
    Vector2 startInputPos;

    bool isDragging;
    bool isZoomed;
    bool clickedOnMe;
    bool cameraInitialized;

    float currentVelocity;
    public bool canRotate;

    void Start()
    {
        if (GetComponent<CarSkinHolder>() != null)
            enableZoom = false;

        // enableZoom ends false whether or not a CarSkinHolder is present.
        enableZoom = false;
        mainCamera = Camera.main;
        if (mainCamera == null)
            return;

        isZoomed = false;
        isDragging = false;
        clickedOnMe = false;
    }

    void OnEnable()
    {
        // Camera.main is read again on each enable, and OnEnable runs before Start.
        mainCamera = Camera.main;
        isDragging = false;
        currentVelocity = 0f;
    }

    void OnDisable()
    {
        isDragging = false;
        currentVelocity = 0f;
    }
    void Update()
    {
    }

}
