/*
 * Drives the splash screen's progress bar and tagline, then hands control to the startup flow.
 * When the component is enabled, it starts a loading coroutine that waits for GameData.Instance to
 * exist. The bar then fills in one of two ways, depending on isLocalAdsEnabled: it either follows
 * DatabaseManager's splash call, or it fills over a fixed two seconds. After that it forces a full
 * bar, pauses briefly and calls StartupFlowController.CheckFlow.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScreenScript : MonoBehaviour
{
    [Header("UI References")]

    public Image fillImage;
    public TMP_Text loadingText;
    public TMP_Text taglineText;

    [Header("Loading Settings")]
    [SerializeField] private float loadingDuration = 5f;

    Coroutine loadingRoutine;

    private void OnEnable()
    {
        loadingRoutine = StartCoroutine(LoadingAnimation());
        StartCoroutine(TaglineAnimation());
    }

    private void OnDisable()
    {
        // Only the loading coroutine is tracked and stopped, so disabling the splash keeps its
        // CheckFlow call from running. Re-enabling starts both coroutines again from zero
        // progress.
        if (loadingRoutine != null)
            StopCoroutine(loadingRoutine);
    }

    IEnumerator LoadingAnimation()
    {
        // Wait until GameData.Instance is ready
        while (GameData.Instance == null)
            yield return null;

        float progress = 0f;

        if (GameData.Instance.isLocalAdsEnabled)
        {
            // Progress moves toward 0.5 until DatabaseManager exists and reports isSplashApiDone,
            // so the bar stalls half full while waiting. With loadingDuration 5 the step is 0.2
            // per second, so reaching 0.5 takes at least 2.5 s. The loop ends once the call is
            // done and progress is at least 0.5.
            while (DatabaseManager.Instance == null || !DatabaseManager.Instance.isSplashApiDone || progress < 0.5f)
            {
                float targetStage = (DatabaseManager.Instance != null && DatabaseManager.Instance.isSplashApiDone) ? 1f : 0.5f;
                progress = Mathf.MoveTowards(progress, targetStage, Time.deltaTime / loadingDuration);
                UpdateUI(progress);
                yield return null;
            }
        }
        else
        {
            float localLoadTime = 2f;
            while (progress < 1f)
            {
                // With 2 s total, a 0.016 s frame adds 0.008. The last frame can push progress
                // past 1, which UpdateUI clamps.
                progress += Time.deltaTime / localLoadTime;
                UpdateUI(progress);
                yield return null;
            }
        }

        // The ads branch can exit with progress still near 0.5, so the bar is set full explicitly
        // before the flow check.
        UpdateUI(1f);
        yield return new WaitForSeconds(0.2f);

        StartupFlowController.CheckFlow();
    }

    void UpdateUI(float progress)
    {
        progress = Mathf.Clamp01(progress);

        if (fillImage != null)
            fillImage.fillAmount = progress;
        if (loadingText != null)
            loadingText.text = "L O A D I N G";

    }

    IEnumerator TaglineAnimation()
    {
        if (taglineText != null)
            taglineText.text = "  P R E P A R E.   R A C E.   R E I G N.  ";

        yield return new WaitForSeconds(0.8f);
    }
}
