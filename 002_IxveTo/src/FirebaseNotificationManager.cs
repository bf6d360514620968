/*
 * Provides the mobile-side push lifecycle hooks and the logic that waits for app startup before
 * acting on a notification that launched the app. One instance persists across scene loads and
 * tracks pause and focus state. It calls ResetBadgeCount at start and on resume, and it builds the
 * same inapp/push/sms/email preference list that the desktop manager sends. Cold-start routing
 * first presses car and driver selection skip buttons while startup runs, then waits for the
 * dashboard status check. It then either suppresses the deep link behind a blocking popup or hands
 * the data to NotificationDataHandler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FirebaseNotificationManager : MonoBehaviour
{
    public static FirebaseNotificationManager Instance;

    public static bool IsColdStartDeepLinkPending = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    async void Start()
    {
        Debug.Log("========== FIREBASE INIT STARTED ==========");
        ResetBadgeCount();
        
    }

    bool wasInBackground = false;

    private bool isAppFocused = true;

    private void OnApplicationFocus(bool focus)
    {
        isAppFocused = focus;
    }

    void OnApplicationPause(bool pause)
    {
        // Records the last pause state. On resume (pause is false), it also starts
        // CheckAndRefreshTokenIfNeeded.
        wasInBackground = pause;
        Debug.Log("OnApplicationPause : " + pause);

        if (!pause)
        {
            ResetBadgeCount();
            StartCoroutine(CheckAndRefreshTokenIfNeeded());
        }
    }

    private void ResetBadgeCount()
    {
    }

    IEnumerator CheckAndRefreshTokenIfNeeded()
    {
        yield return null;
    }

    private List<string> BuildNotificationList()
    {
        List<string> notifications = new List<string>();
        notifications.Add("inapp");

        if (PlayerPrefs.GetInt("notif_push", 1) == 1) notifications.Add("push");
        if (PlayerPrefs.GetInt("notif_sms", 1) == 1) notifications.Add("sms");
        if (PlayerPrefs.GetInt("notif_email", 1) == 1) notifications.Add("email");

        return notifications;
    }

    private void NotifyServerOfNotificationPrefChange()
    {
        // Preferences are reported only when a user is logged in and the API object exists. Unlike
        // the desktop path, no token or device type is sent.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("user_id", "")) &&
            UpdateNotificationAPI.Instance != null)
        {
            var notifications = BuildNotificationList();
            UpdateNotificationAPI.Instance.APIforUpdateNotification(notifications);
        }
    }
    public bool IsNotificationPermissionGranted()
    {
        return true;
    }

    bool _isFirebaseInitialized;
    private bool _lastKnownPermissionState;

    bool IsOpenedFromNotification()
    {
        return false;
    }

    private bool TryMarkMessageHandled(string messageId)
    {
        // Stores a single last-handled id under the same PlayerPrefs key as the desktop manager.
        // An id is therefore accepted once until a different id replaces it, and empty ids are
        // always rejected.
        if (string.IsNullOrEmpty(messageId))
        {
            return false;
        }

        string lastHandled = PlayerPrefs.GetString("LastHandledPushMessageId", "");
        if (messageId == lastHandled)
        {
            return false;
        }

        PlayerPrefs.SetString("LastHandledPushMessageId", messageId);
        PlayerPrefs.Save();
        return true;
    }

    private IEnumerator HandleColdStartDeepLinkWhenReady(Dictionary<string, string> data)
    {
        bool carSkipTriggered = false;
        bool driverSkipTriggered = false;

        // Auto-skip car/driver selection and let dashboard status API load before evaluating deep link.
        while (GameSessionManager.Instance == null || GameSessionManager.Instance.isAppStartupSequenceRunning)
        {
            // Each skip button is pressed at most once, and only when its screen exists and no car
            // or driver has been selected yet. This lets startup move past the selection screens.
            if (!carSkipTriggered &&
                CarShowroomUIScript.Instance != null &&
                !AppSessionManager.IsCarSelected())
            {
                Debug.Log("Cold start deep link: auto-skipping car selection");
                carSkipTriggered = true;
                CarShowroomUIScript.Instance.SkipNowBtnforCarScreen();
            }

            if (!driverSkipTriggered &&
                DriverListUIScript.Instance != null &&
                !AppSessionManager.IsDriverSelected())
            {
                Debug.Log("Cold start deep link: auto-skipping driver selection");
                driverSkipTriggered = true;
                DriverListUIScript.Instance.SkipNowBtnForDriverscreen();
            }

            yield return null;
        }

        // Wait for dashboard status-check so popup deep-link navigation can be bypassed when needed.
        float statusWaitTimer = 0f;
        // Waits at most 8 seconds of unscaled time, so a timeScale of zero cannot stall it; at 60
        // fps that is about 480 frames. The deep link goes ahead even if the status check never
        // completes.
        while (!GetDashboardListingAPI.IsPlayerStatusChecked && statusWaitTimer < 8f)
        {
            statusWaitTimer += Time.unscaledDeltaTime;
            yield return null;
        }

        // Only suppress for blocking popups (delete account / force update).
        if (NavigationDirector.Instance != null && NavigationDirector.Instance.IsAnyBlockingPopupActive())
        {
            Debug.Log("Blocking popup active (delete account / force update) - suppressing cold start deep link redirect.");
        }
        else if (NotificationDataHandler.Instance != null)
        {
            NotificationDataHandler.Instance.HandleNotificationData(data);
        }
        else
        {
            Debug.LogError("NotificationDataHandler.Instance is NULL (cold start)");
        }

        // The flag is cleared whether the link was routed, suppressed or dropped because the
        // handler was missing.
        IsColdStartDeepLinkPending = false;
    }

    public void FlushPendingForegroundNotification()
    {
    }

    public void OpenDeviceAppSettings()
    {
    }

    void OnDestroy()
    {
    }
}
