/*
 * Connects the Windows build to push notifications and turns their payloads into in-app actions.
 * On start it asks WindowsPushNative for a channel URI, saves it in PlayerPrefs, sends it to the
 * server with the user's notification preferences, and then checks whether the app was launched
 * from a notification. Payloads from a launch or a tap are parsed into a flat string dictionary,
 * deduplicated by message_id and handed to NotificationDataHandler after app startup finishes.
 * Payloads received while the app is in the foreground go to NotificationPopup instead. The first
 * instance becomes a singleton that survives scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using AOT;

public class DesktopPushNotificationManager : MonoBehaviour
{
    public static DesktopPushNotificationManager Instance;

    public static bool IsColdStartDeepLinkPending = false;

    private const string TAG = "[DesktopPushNotificationManager]";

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
        Debug.Log($"{TAG} ========== DESKTOP PUSH INIT STARTED ==========");
        await InitWindowsAsync();
    }

    private void NotifyServerOfToken(string token, string deviceType)
    {
        // Nothing is sent when no user is logged in or the API object is missing. The list always
        // includes inapp, and unset flags default to 1. For example, with notif_sms set to 0 and
        // the other flags unset, the list is inapp, push, email.
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("user_id", "")) ||
            UpdateNotificationAPI.Instance == null)
        {
            return;
        }

        List<string> notifications = new List<string>();
        notifications.Add("inapp");

        if (PlayerPrefs.GetInt("notif_push", 1) == 1) notifications.Add("push");
        if (PlayerPrefs.GetInt("notif_sms", 1) == 1) notifications.Add("sms");
        if (PlayerPrefs.GetInt("notif_email", 1) == 1) notifications.Add("email");

        UpdateNotificationAPI.Instance.APIforUpdateNotification(notifications, token, deviceType);
    }

    private bool TryMarkMessageHandled(string messageId)
    {
        // Only the most recent id is stored, so for the ids A, B, A all three are accepted, but a
        // second A straight after A is rejected. Empty ids are always rejected.
        // FirebaseNotificationManager uses the same PlayerPrefs key.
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

    private void ShowForegroundPopup(string title, string body, Dictionary<string, string> data)
    {
        if (string.IsNullOrEmpty(PlayerPrefs.GetString("user_id", "")))
        {
            Debug.Log($"{TAG} User not logged in. Notification popup blocked.");
            return;
        }

        if (NotificationPopup.Instance != null)
        {
            NotificationPopup.Instance.Show(title, body, data);
            return;
        }

        Debug.LogWarning($"{TAG} NotificationPopup.Instance is NULL - dropping foreground notification.");
    }

    private IEnumerator RouteTapWhenReady(Dictionary<string, string> data)
    {
        IsColdStartDeepLinkPending = true;

        // Polls once per frame until GameSessionManager exists and its startup sequence has
        // finished.
        while (GameSessionManager.Instance == null || GameSessionManager.Instance.isAppStartupSequenceRunning)
        {
            yield return null;
        }

        if (NotificationDataHandler.Instance != null)
        {
            NotificationDataHandler.Instance.HandleNotificationData(data);
        }
        else
        {
            Debug.LogError($"{TAG} NotificationDataHandler.Instance is NULL");
        }

        IsColdStartDeepLinkPending = false;
    }

    private async Task InitWindowsAsync()
    {
        try
        {
            string channelUri = await WindowsPushNative.RequestChannelAsync();

            if (!string.IsNullOrEmpty(channelUri))
            {
                Debug.Log($"{TAG} WNS channel URI received");

                // The URI is saved before the server call, so it is stored even when
                // NotifyServerOfToken returns early.
                PlayerPrefs.SetString("WNS_CHANNEL_URI", channelUri);
                PlayerPrefs.Save();

                NotifyServerOfToken(channelUri, "windows");
            }
            else
            {
                Debug.LogWarning($"{TAG} WNS channel request returned empty URI.");
            }

            // Runs whether or not a channel URI was obtained.
            TryHandleColdStartDeepLinkWindows();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Windows push init error: {e}");
        }
    }

    private void TryHandleColdStartDeepLinkWindows()
    {
        string launchPayload = WindowsPushNative.GetLaunchActivationPayload();
        if (string.IsNullOrEmpty(launchPayload))
        {
            return;
        }

        string messageId;
        // A payload without message_id gives a null id, so that launch is not routed.
        Dictionary<string, string> data = ParseJsonPayload(launchPayload, out messageId);
        if (!TryMarkMessageHandled(messageId))
        {
            return;
        }

        Debug.Log($"{TAG} COLD START NOTIFICATION LAUNCH DETECTED (Windows)");

        StartCoroutine(RouteTapWhenReady(data));
    }

    public void OnWindowsNotificationInvoked(string payloadJson)
    {
        string messageId;
        Dictionary<string, string> data = ParseJsonPayload(payloadJson, out messageId);
        if (!TryMarkMessageHandled(messageId))
        {
            return;
        }

        StartCoroutine(RouteTapWhenReady(data));
    }

    public void OnWindowsNotificationReceived(string payloadJson)
    {
        // Foreground deliveries are not deduplicated, and a missing title or body is passed on as
        // null.
        Dictionary<string, string> data = ParseJsonPayload(payloadJson, out _);
        data.TryGetValue("title", out string title);
        data.TryGetValue("body", out string body);
        ShowForegroundPopup(title, body, data);
    }

    private Dictionary<string, string> ParseJsonPayload(string json, out string messageId)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        messageId = null;

        try
        {
            // Invalid JSON, or JSON that is not an object, is logged and gives back an empty
            // dictionary. Nested values are kept as their JSON text.
            JObject obj = JObject.Parse(json);
            foreach (JProperty prop in obj.Properties())
            {
                dict[prop.Name] = prop.Value?.ToString();
            }

            dict.TryGetValue("message_id", out messageId);
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Failed to parse Windows notification payload: {e}");
        }

        return dict;
    }
}
