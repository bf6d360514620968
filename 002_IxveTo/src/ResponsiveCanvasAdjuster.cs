using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Automatically adjusts CanvasScaler match setting based on device type (tablet vs phone).
/// Attach this to a Canvas with a CanvasScaler component.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class ResponsiveCanvasAdjuster : MonoBehaviour
{
    /// <summary>
    /// The scaler is only ever looked up on this same GameObject, never in parents; with no scaler
    /// found, ApplyMatchSetting does nothing.
    /// </summary>
    [Header("References")]
    [Tooltip("If left empty, it will search for a CanvasScaler in parents.")]
    public CanvasScaler scaler;

    /// <summary>
    /// With no initializer this stays 0 unless set in the Inspector, so tablets match purely on
    /// width.
    /// </summary>
    [Range(0f, 1f)]
    public float tabletMatch;
    [Header("Custom Overrides (Phone vs Tablet)")]
    [Range(0f, 1f)]
    public float phoneMatch = 0.6f;

    /// <summary>
    /// Only phones use the popup override; tablets keep tabletMatch whether or not a popup is
    /// active.
    /// </summary>
    [Header("Special Popup Screens (Phone Match Override)")]
    [Tooltip("Assign popups here (e.g. a special popup) that should force phone match to specialPopupPhoneMatch whenever active.")]
    public GameObject[] specialPopupScreens;
    [Range(0f, 1f)]
    public float specialPopupPhoneMatch = 1f;

    /// <summary>
    /// Despite the name, this is the upper bound: a DPI strictly below it counts toward tablet.
    /// </summary>
    [Header("Device Detection Settings")]
    [Tooltip("Minimum DPI to be considered a tablet (phones are usually 300+)")]
    public float tabletMaxDPI = 200f;
    
    [Tooltip("Minimum screen width in dp to be considered a tablet")]
    public float tabletMinWidthDP = 600f;
    
    [Tooltip("Minimum screen diagonal in inches to be considered a tablet")]
    public float tabletMinDiagonalInches = 7f;

    [Header("Debug")]
    public bool enableDebugLogs;
    
    /// <summary>
    /// Resolution seen at the last detection; any difference in Update triggers a fresh detection.
    /// </summary>
    private int lastWidth;
    private int lastHeight;
    private bool isTablet;
    /// <summary>
    /// Starts false, so a popup already active on the first Update still triggers a re-apply.
    /// </summary>
    private bool lastSpecialPopupActive;
    
    // Coroutine reference for orientation detection
    private Coroutine settleCoroutine;
    /// <summary>
    /// While true, Update skips all checks so a mid-rotation resolution is never used for
    /// detection.
    /// </summary>
    private bool isSettling;

    void Awake()
    {
        // Overrides the Inspector value, so logging is always on regardless of the serialized
        // flag.
        enableDebugLogs = true; // iOS DEBUG: Force enable
        
        if (scaler == null)
        {
            scaler = GetComponent<CanvasScaler>();
        }
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Awake | GameObject: {gameObject.name} | " +
                $"Scaler assigned: {(scaler != null ? scaler.gameObject.name : "NULL - not found in parents!")} | " +
                $"Platform: {Application.platform} | " +
                $"DeviceModel: {SystemInfo.deviceModel} | " +
                $"DeviceName: {SystemInfo.deviceName} | " +
                $"DeviceType: {SystemInfo.deviceType} | " +
                $"Resolution: {Screen.width}x{Screen.height} | " +
                $"DPI: {Screen.dpi} | " +
                $"Orientation: {Screen.orientation}");
        }
    }

    void Start()
    {
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Start | Resolution: {Screen.width}x{Screen.height} | DPI: {Screen.dpi} | Orientation: {Screen.orientation}");
        }
        
        // Start detection after orientation settles
        BeginDetectionAfterOrientationSettles();
    }

    /// <summary>
    /// Call this to force re-detection (useful when DPI becomes available late)
    /// Also handles orientation changes that happen after scene load
    /// </summary>
    void OnEnable()
    {
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] OnEnable | Resolution: {Screen.width}x{Screen.height} | DPI: {Screen.dpi} | Orientation: {Screen.orientation}");
        }
        
        // Start detection after orientation settles (handles dynamic orientation changes)
        BeginDetectionAfterOrientationSettles();
    }
    
    /// <summary>
    /// Restarts detection to catch orientation changes.
    /// </summary>
    void BeginDetectionAfterOrientationSettles()
    {
        // Restart detection even if coroutine is running (to catch new orientation)
        if (settleCoroutine != null)
        {
            if (enableDebugLogs)
            {
                Debug.Log("[ResponsiveCanvasAdjuster] Restarting settle coroutine (previous one was still running)");
            }
            StopCoroutine(settleCoroutine);
        }
        
        isSettling = true;
        // Only one settle coroutine runs at a time; Start and OnEnable both call this, and the
        // second call restarts the first.
        settleCoroutine = StartCoroutine(DetectAfterOrientationSettles());
    }
    
    /// <summary>
    /// Waits for resolution to stabilize before detecting device type.
    /// This handles cases where orientation changes ~1 second after scene load.
    /// </summary>
    IEnumerator DetectAfterOrientationSettles()
    {
        // Detection runs only after the resolution stays the same for 3 consecutive frames; any
        // change resets the count to 0.
        int stableFrames = 0;
        int prevWidth = Screen.width;
        int prevHeight = Screen.height;
        int frameCount = 0;
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Waiting for orientation to settle | Starting Resolution: {prevWidth}x{prevHeight} | Orientation: {Screen.orientation}");
        }
        
        // There is no frame limit, so a resolution that keeps changing every frame keeps the loop
        // waiting.
        while (stableFrames < 3)
        {
            yield return null;
            frameCount++;
            
            if (Screen.width == prevWidth && Screen.height == prevHeight)
            {
                stableFrames++;
            }
            else
            {
                if (enableDebugLogs)
                {
                    Debug.Log($"[ResponsiveCanvasAdjuster] Resolution changed while settling (frame {frameCount}): {prevWidth}x{prevHeight} -> {Screen.width}x{Screen.height} | Orientation: {Screen.orientation}");
                }
                stableFrames = 0;
                prevWidth = Screen.width;
                prevHeight = Screen.height;
            }
        }
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Orientation settled after {frameCount} frames | Final Resolution: {Screen.width}x{Screen.height} | DPI: {Screen.dpi} | Orientation: {Screen.orientation}");
        }
        
        // Update last known values
        lastWidth = Screen.width;
        // Recorded before detection so Update does not see the settled size as a new change.
        lastHeight = Screen.height;
        
        // Now detect device type with stable resolution
        DetectDeviceType();
        ApplyMatchSetting();
        isSettling = false;
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Device: {GetPlatformLabel()}, " +
                $"Resolution: {Screen.width}x{Screen.height}, " +
                $"DPI: {Screen.dpi}, " +
                $"Match: {(isTablet ? tabletMatch : phoneMatch)}");
        }
    }

    void Update()
    {
        // Skip if we're waiting for orientation to settle
        if (isSettling)
        {
            return;
        }
        
        // Check if resolution changed (orientation change)
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            if (enableDebugLogs)
            {
                Debug.Log($"[ResponsiveCanvasAdjuster] Update detected resolution change: {lastWidth}x{lastHeight} -> {Screen.width}x{Screen.height} | Orientation: {Screen.orientation}");
            }
            
            // case 1929x1090 -> 2160x1080 happened on iOS between first log and device detection log. Something not working. This fixes that issue.
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            DetectDeviceType();
            ApplyMatchSetting();
        }

        // Check if special popup screen state changed
        bool specialPopupActive = IsAnySpecialPopupActive();
        if (specialPopupActive != lastSpecialPopupActive)
        {
            if (enableDebugLogs)
            {
                Debug.Log($"[ResponsiveCanvasAdjuster] Special popup active state changed: {lastSpecialPopupActive} -> {specialPopupActive}");
            }
            lastSpecialPopupActive = specialPopupActive;
            ApplyMatchSetting();
        }
    }

    /// <summary>
    /// Returns true if any of the assigned specialPopupScreens GameObjects is currently active.
    /// </summary>
    private bool IsAnySpecialPopupActive()
    {
        if (specialPopupScreens == null) return false;
        foreach (var popup in specialPopupScreens)
        {
            if (popup != null && popup.activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Determines if device is a tablet based on DPI and screen size.
    /// </summary>
    private void DetectDeviceType()
    {
        // Fallback defaults if detection fails
        isTablet = false; 
        
        // FIRST: Check if this is an iPad by device model (most reliable for iPad)
        if (IsIPad())
        {
            isTablet = true;
            if (enableDebugLogs)
            {
                Debug.Log($"[ResponsiveCanvasAdjuster] Detected iPad via device model | Platform: {GetPlatformLabel()}");
            }
            return; // No need for further detection for iPads
        }
        
        // 1. Get DPI
        float dpi = Screen.dpi > 0 ? Screen.dpi : GetEstimatedDPI();
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] DPI: {dpi}, Screen: {Screen.width}x{Screen.height}");
        }

        // 2. Calculate Physical Diagonal (Approximate)
        // sqrt(((width/dpi)^2) + ((height/dpi)^2))
        float diagonalInches = CalculateScreenDiagonal(dpi);

        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Estimated diagonal: {diagonalInches:F1} inches");
        }

        // 3. Assess criteria
        // A device is a TABLET only if it matches MOST criteria (2 out of 3)

        
        // Calculate Width in DP (Density Independent)
        // 1 dp = 1 px at 160 dpi
        float widthDP = Screen.width / (dpi / 160f);
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Width in dp: {widthDP:F0}");
        }

        // Check criteria:
        bool dpiCheck = dpi < tabletMaxDPI && dpi > 0;
        bool sizeCheck = diagonalInches >= tabletMinDiagonalInches;
        bool widthCheck = widthDP >= tabletMinWidthDP;

        // Count how many criteria are met
        int criteriaCount = (dpiCheck ? 1 : 0) + (sizeCheck ? 1 : 0) + (widthCheck ? 1 : 0);

        if (criteriaCount >= 2)
        {
            isTablet = true;
            if (enableDebugLogs) Debug.Log($"[ResponsiveCanvasAdjuster] Detected Tablet (DPI: {dpiCheck}, Size: {sizeCheck}, Width: {widthCheck}) | Platform: {GetPlatformLabel()}");
        }
        else
        {
            isTablet = false;
            if (enableDebugLogs) Debug.Log($"[ResponsiveCanvasAdjuster] Detected Phone (DPI: {dpiCheck}, Size: {sizeCheck}, Width: {widthCheck}) | Platform: {GetPlatformLabel()}");
        }
    }

    /// <summary>
    /// Returns a human-readable platform + device type label for debug messages.
    /// </summary>
    private string GetPlatformLabel()
    {
        bool isiOS = Application.platform == RuntimePlatform.IPhonePlayer;
        bool isAndroid = Application.platform == RuntimePlatform.Android;
        
        if (isTablet)
        {
            if (isiOS) return "iPad";
            if (isAndroid) return "Android Tablet";
            return "Tablet";
        }
        else
        {
            if (isiOS) return "iPhone";
            if (isAndroid) return "Android Phone";
            return "Phone";
        }
    }

    /// <summary>
    /// Checks if the current device is an iPad using Unity's deviceModel.
    /// This is the most reliable method since iPads report "iPad" in their model name.
    /// </summary>
    private bool IsIPad()
    {
        // Matching is case-insensitive and also succeeds when "ipad" appears anywhere in the
        // device name.
        string deviceModel = SystemInfo.deviceModel.ToLower();
        string deviceName = SystemInfo.deviceName.ToLower();
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] IsIPad check | deviceModel: '{SystemInfo.deviceModel}' | deviceName: '{SystemInfo.deviceName}'");
        }
        
        // Check device model for "iPad"
        if (deviceModel.Contains("ipad"))
        {
            return true;
        }
        
        // Also check device name
        if (deviceName.Contains("ipad"))
        {
            return true;
        }
        
        return false;
    }

    private float GetEstimatedDPI()
    {
        // Fallback DPI estimation when Screen.dpi is unavailable or 0
        // This happens on iOS during initial splash screen loading
        int width = Screen.width;
        int height = Screen.height;
        
        // Get the maximum dimension to estimate the device class
        int maxDimension = Mathf.Max(width, height);
        
        // Estimate DPI based on the longest screen side
        float estimatedDPI;
        
        // Buckets are checked from the largest down, so the first threshold the longest side
        // reaches wins; for example 1280 px on its longest side maps to 240.
        if (maxDimension >= 3840)
        {
            // 4K-class displays - e.g., 3840x2160
            estimatedDPI = 640f;
        }
        else if (maxDimension >= 2560)
        {
            // e.g., 2732x2048
            estimatedDPI = 320f;
        }
        else if (maxDimension >= 1920)
        {
            // e.g., 2048x1536
            estimatedDPI = 320f;
        }
        else if (maxDimension >= 1280)
        {
            // e.g., 1280x800
            estimatedDPI = 240f;
        }
        else if (maxDimension >= 854)
        {
            // e.g., 896x414, 886x393, 874x412
            estimatedDPI = 240f;
        }
        else
        {
            // Smaller screens - e.g., 844x390, 667x375, 640x360
            estimatedDPI = 160f;
        }
        
        if (enableDebugLogs)
        {
            Debug.Log($"[ResponsiveCanvasAdjuster] Screen.dpi unavailable (returned 0 or less) - using estimated DPI: {estimatedDPI} " +
                $"(based on max dimension {maxDimension}px)");
        }
        
        return estimatedDPI;
    }

    private float CalculateScreenDiagonal(float dpi)
    {
        // Zero or negative DPI gives a diagonal of 0, which fails the size check.
        if (dpi <= 0) return 0;
        
        // Screen.width and Screen.height are in physical pixels (actual device pixels)
        // Screen.dpi = physical pixels per inch
        // So diagonal in inches = sqrt(width² + height²) / dpi
        return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
    }

    /// <summary>
    /// Applies the appropriate match value to the CanvasScaler.
    /// </summary>
    public void ApplyMatchSetting()
    {
        if (scaler == null) return;

        if (isTablet)
        {
            scaler.matchWidthOrHeight = tabletMatch;
            if (enableDebugLogs) Debug.Log($"[ResponsiveCanvasAdjuster] Applied Tablet setting: {tabletMatch}");
        }
        else
        {
            // Popup state is read live here, so it reflects the current frame even when called
            // outside Update.
            bool specialPopupActive = IsAnySpecialPopupActive();
            float targetMatch = specialPopupActive ? specialPopupPhoneMatch : phoneMatch;
            scaler.matchWidthOrHeight = targetMatch;
            if (enableDebugLogs)
            {
                string popupStatus = specialPopupActive ? "special popup" : "default";
                Debug.Log($"[ResponsiveCanvasAdjuster] Applied Phone setting: {targetMatch} ({popupStatus})");
            }
        }
    }

    /// <summary>
    /// Manually force device type (useful for testing)
    /// </summary>
    public void SetDeviceType(bool tablet)
    {
        // Applies until the next resolution change or settle pass, which runs detection again and
        // replaces this value.
        if (enableDebugLogs) Debug.Log($"[ResponsiveCanvasAdjuster] SetDeviceType called manually: isTablet = {tablet} (overriding auto-detection)");
        isTablet = tablet;
        ApplyMatchSetting();
    }

    /// <summary>
    /// Returns current device type
    /// </summary>
    public bool IsTablet()
    {
        return isTablet;
    }
}
