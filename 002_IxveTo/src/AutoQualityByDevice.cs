/*
 * Picks a quality level and FPS target through DeviceQualityAdvisor, stores them in PlayerPrefs
 * unless a manual override is active, applies the quality level, then holds the frame rate at 30
 * for menus. Awake runs this once per session through a static flag that all instances share.
 * OnApplicationPause re-runs the core on every resume and bypasses that flag.
 */
using UnityEngine;

public class AutoQualityByDevice : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every instance and outlives scene loads; once one Awake has run,
    /// later instances skip the work, and nothing here resets it.
    /// </summary>
    private static bool hasRunThisSession = false;

    void Awake()
    {
        // 🔹 Apply quality settings once per session
        ApplyQualitySettings();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Unity passes true when the app goes to the background, so only a resume continues.
        if (pauseStatus) return;

        Debug.Log("[GraphicsSettings] Resumed from background - re-evaluating device default.");
        ApplyQualitySettingsCore();
    }

    void ApplyQualitySettings()
    {
        if (hasRunThisSession) return;
        // The flag is set before the work, so the session counts as handled even if the core
        // throws partway through.
        hasRunThisSession = true;

        ApplyQualitySettingsCore();
    }

    private void ApplyQualitySettingsCore()
    {
        Debug.Log("========== AUTO QUALITY DETECTION START ==========");

        // 🔹 Device Info (kept for diagnostics)
        Debug.Log("Platform: " + Application.platform.ToString());
        Debug.Log("Device Model: " + SystemInfo.deviceModel);
        Debug.Log("CPU Cores: " + SystemInfo.processorCount);
        Debug.Log("System RAM (MB): " + SystemInfo.systemMemorySize);
        Debug.Log("GPU VRAM (MB): " + SystemInfo.graphicsMemorySize);
        Debug.Log("GPU Name: " + SystemInfo.graphicsDeviceName);

        DeviceQualityAdvisor.ResolveQualityAndFps(out int selectedQuality, out int targetFPS);

        // With a manual override, PlayerPrefs are left untouched and the resolved values are only
        // logged and applied.
        if (!DeviceQualityAdvisor.HasManualQualityOverride)
        {
            PlayerPrefs.SetInt("QualityLevel", selectedQuality);
            PlayerPrefs.SetInt("TargetFPS", targetFPS);
            PlayerPrefs.Save();
            Debug.Log($"[GraphicsSettings] Auto-detected this session -> QualityLevel={selectedQuality}, TargetFPS={targetFPS}");
        }
        else
        {
            Debug.Log($"[GraphicsSettings] Using manual override -> QualityLevel={selectedQuality}, TargetFPS={targetFPS}");
        }

        Debug.Log("[GraphicsSettings] Selected Quality Index: " + selectedQuality);

        if (selectedQuality >= 0 && selectedQuality < QualitySettings.names.Length)
        {
            Debug.Log("[GraphicsSettings] Selected Quality Name: " + QualitySettings.names[selectedQuality]);
        }

        // The true argument applies expensive changes such as anti-aliasing immediately rather
        // than deferring them.
        QualitySettings.SetQualityLevel(selectedQuality, true);
        Debug.Log($"[GraphicsSettings] Applied QualitySettings level = {QualitySettings.GetQualityLevel()} ({QualitySettings.names[QualitySettings.GetQualityLevel()]})");
        DeviceQualityAdvisor.ApplyContentDeviceTier(-1);

        // Menu/launcher UI stays steady at 30 FPS.
        QualitySettings.vSyncCount = 0;
        // vSyncCount is zeroed first because while vSync is on, Unity ignores targetFrameRate; the
        // TargetFPS saved above is not what gets applied here.
        Application.targetFrameRate = 30;
        Debug.Log($"[GraphicsSettings] Menu/launcher frame rate locked to 30 FPS (Application.targetFrameRate={Application.targetFrameRate})");

        // 🔹 Integration with Global Session
        if (GameSessionManager.Instance != null)
        {
            // Only reads and logs the tier; nothing is written to the session manager.
            Debug.Log($"✅ [GameSession] Device Tier Stored: {GameSessionManager.Instance.currentDeviceTier}");
        }

        Debug.Log("========== AUTO QUALITY DETECTION END ==========");
    }
}
