using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adjusts a RectTransform to fit within the device's safe area.
/// This is critical for devices with notches, rounded corners, or hardware camera cutouts.
/// </summary>
[RequireComponent(typeof(RectTransform))]
[ExecuteAlways]
public class SafeAreaUIAdjustment : MonoBehaviour
{
    // The RectTransform component attached to this GameObject.
    private RectTransform rectTransform;

    // Tracks the last known safe area to detect changes (e.g., orientation).
    private Rect lastSafeArea;

    // Tracks the last known screen orientation.
    private ScreenOrientation lastOrientation;

    // Stores the original anchor points in normalized screen space (0 to 1).
    private Vector2 originalAnchorMin;
    /// <summary>
    /// Captured once on first initialization; later safe-area passes always start from these
    /// values, never from anchors already adjusted.
    /// </summary>
    private Vector2 originalAnchorMax;

    // Flag to track if original anchors have been stored yet
    private bool hasInitializedOriginalAnchors = false;

    /// <summary>
    /// Called when the script instance is being loaded.
    /// Initializes references and stores the original anchor points before any modifications.
    /// </summary>
    private void Awake()
    {
        // Initialize references first
        InitializeAnchors();
    }

    /// <summary>
    /// Called when the GameObject becomes enabled and active.
    /// Ensures the UI is adjusted immediately when enabled, even if Awake doesn't run (GameObject starts disabled).
    /// IMPORTANT: Must ensure originalAnchorMin/Max are initialized before calling ApplySafeArea().
    /// </summary>
    private void OnEnable()
    {
        // Ensure references are initialized (in case Awake hasn't run yet)
        InitializeAnchors();
        
        // Execute immediate adjustment when object is enabled
        ExecuteInstantAdjustment();
    }

    /// <summary>
    /// Initializes references and stores original anchor values.
    /// Safe to call multiple times - only initializes once.
    /// </summary>
    private void InitializeAnchors()
    {
        // Guard so re-enabling never re-reads anchors that ApplySafeArea has already shrunk.
        if (hasInitializedOriginalAnchors) return;

        // Get the RectTransform component
        rectTransform = GetComponent<RectTransform>();
        
        // Read original anchors - these are stored once and used for all future adjustments
        // The anchors should be the same for both inactive and active states
        originalAnchorMin = rectTransform.anchorMin;
        originalAnchorMax = rectTransform.anchorMax;
        
        hasInitializedOriginalAnchors = true;
    }

    /// <summary>
    /// Checks for safe area changes every frame.
    /// Triggers layout rebuild if the safe area or orientation changes.
    /// Works for all devices (mobile and desktop).
    /// </summary>
    private void Update()
    {
        // Check if safe area or orientation changed
        if (lastSafeArea != Screen.safeArea || lastOrientation != Screen.orientation)
        {
            ExecuteInstantAdjustment();
        }
    }
    
    /// <summary>
    /// Executes an instant adjustment of anchors without waiting for the next frame.
    /// Call this immediately after opening in-app payment windows to prevent visible repositioning.
    /// </summary>
    public void ExecuteInstantAdjustment()
    {
        // Ensure originalAnchorMin and Max are initialized before calling ApplySafeArea
        InitializeAnchors();
        
        // Anchors are set first, then canvases and layout are rebuilt in the same frame, so
        // children take the new bounds without a visible jump.
        ApplySafeArea();
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }

    /// <summary>
    /// Applies the safe area to the RectTransform by modifying its anchors based on device type.
    /// Works for all devices including desktops.
    /// </summary>
    private void ApplySafeArea()
    {
        // Get the current safe area rectangle in screen coordinates (in pixels)
        Rect safeArea = Screen.safeArea;

        // Ensure the screen dimensions are valid
        if (Screen.width <= 0 || Screen.height <= 0)
        {
            // Returning here leaves lastSafeArea unchanged, so Update retries on the next frame.
            return;
        }

        // Start with original anchors
        Vector2 anchorMin = originalAnchorMin;
        Vector2 anchorMax = originalAnchorMax;

        // Adjust only one axis based on orientation to prevent invalid anchor ranges (min > max)
        // and properly handle devices with camera cutouts
        // This works for desktops too - they typically have no safe area restrictions (safeArea = screen dimensions)
        if (Screen.orientation == ScreenOrientation.Portrait ||
            Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            // Portrait: Adjust Y-axis anchors (top/bottom edges)
            anchorMin.y = safeArea.y / Screen.height;
            // For example a 2532 px tall screen with safe area y=102 and height 2289 gives anchors
            // from about 0.040 to 0.944.
            anchorMax.y = (safeArea.y + safeArea.height) / Screen.height;
        }
        else
        {
            // Landscape: Adjust X-axis anchors (left/right edges)
            // For devices with camera cutouts on side edges, this ensures UI content stays within safe horizontal bounds
            anchorMin.x = safeArea.x / Screen.width;
            anchorMax.x = (safeArea.x + safeArea.width) / Screen.width;
        }

        // Apply the updated anchors to ensure UI content stays within safe area
        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;

        // Update tracking variables to detect future changes (mainly for mobile)
        lastSafeArea = safeArea;
        // Stored after applying so Update only re-runs when the safe area or orientation actually
        // differs.
        lastOrientation = Screen.orientation;
    }

    /// <summary>
    /// Called when the RectTransform's dimensions change (e.g., due to resolution or aspect ratio changes).
    /// Ensures immediate safe area adjustment during dimension changes.
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        // Skips calls that arrive before initialization, which would otherwise apply the safe area
        // over zero anchors.
        if (gameObject.activeInHierarchy && hasInitializedOriginalAnchors)
        {
            ApplySafeArea();
        }
    }
}
