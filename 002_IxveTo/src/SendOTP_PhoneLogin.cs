/*
 * Requests a login OTP for a phone number and, on success, records the returned user id and tells
 * the phone login screen to continue. APIforSendOTP caches the phone. It then either parks a retry
 * for the no-internet screen or calls Internal_PerformRequest, which shows the loader and posts
 * the phone with the player role. ResponseForSendOTP checks USER_NOT_FOUND and INACTIVE_USER
 * before the success code. It treats every other outcome, including parse errors and unfinished
 * requests, as no response and opens the timeout popup, whose retry resends the cached phone.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
public class SendOTPPhonePayload
{
    public string phone;
    public string role; // Role is lowercase (example: "player")
}

public class SendOTPAPI : BaseApiManager
{
    private const string TAG = "[SendOTPAPI]";
    private string sendOtpURL = "general/otp/send";

    [Header("UI Reference")]
    public LoginPhoneController phoneLoginUI; // To trigger navigation

    // Cached values for retry
    private string cachedPhone;

    // Singleton Instance
    public static SendOTPAPI Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void APIforSendOTP(string phone)
    {
        // Cached so the timeout retry set in EnableNoResponsePopup can resend the same number.
        cachedPhone = phone;

        // 1. Check Internet first
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.SetNoInternetScreen(true, true);
            // The lambda captures this call's phone. Assigning it replaces any retry already
            // stored on UiManager.
            UiManager.Instance.noInternetConnectAction = () =>
                APIforSendOTP(phone);

            return;
        }

        // 2. Internet available → call API
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // The loader shown here is hidden again on each path through ResponseForSendOTP and in
            // the catch below.
            UiManager.Instance.SetLoadingScreen(true);

            string baseUrl = GetApiUrl("v1/", sendOtpURL);

            HTTPRequest request = HTTPRequest.CreatePost(baseUrl, ResponseForSendOTP);

            SendOTPPhonePayload payload = new SendOTPPhonePayload
            {
                phone = cachedPhone,
                role = "player" // Role is lowercase (example: "player")
            };

            string jsonLog = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"[SendOTPAPI] 📤 Sending Phone OTP Payload:\n{jsonLog}");

            request.UploadSettings.UploadStream = new JSonDataStream<SendOTPPhonePayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }


    private void ResponseForSendOTP(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"[SendOTPAPI] 📥 Raw Response: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();
                string message = json["message"]?.ToString() ?? "An error occurred";

                // Handle User Not Found or Inactive
                if (responseCode == "USER_NOT_FOUND" ||
                    responseCode == "INACTIVE_USER")
                {
                    // These two codes are checked before IsSuccess, so they produce an inline
                    // error whatever the HTTP status.
                    Debug.LogWarning($"[SendOTPAPI] ❌ {responseCode}: {message}");
                    UiManager.Instance.SetLoadingScreen(false);

                    // Trigger Error Message on Phone UI
                    if (phoneLoginUI != null)
                    {
                        // Determine user-friendly message
                        string displayError = "";
                        // Both codes map to the same sign-up prompt.
                        if (responseCode == "USER_NOT_FOUND")
                        {
                            displayError = "This phone number is not registered. Please sign up.";
                        }
                        else if (responseCode == "INACTIVE_USER")
                        {
                            displayError = "This phone number is not registered. Please sign up.";
                        }
                        else
                        {
                            displayError = message; // Fallback
                        }

                        phoneLoginUI.ShowErrorMessage(displayError);
                    }
                }
                else if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    // Reaching here needs both an accepted HTTP status and the success code.
                    // Failing either one leads to the retry popup.
                    Debug.Log($"[SendOTPAPI] ✅ OTP Sent Successfully.");

                    // data is dereferenced without null checks, so a success body lacking data
                    // throws, and the catch below opens the retry popup.
                    GameData.Instance.playerRegistrationDetails = json.ToObject<GameData.PlayerRegistrationResponse>();
                    
                    PlayerPrefs.SetString("user_id", GameData.Instance.playerRegistrationDetails.data.user_id);
                    GameSessionManager.Instance.userID = GameData.Instance.playerRegistrationDetails.data.user_id;

                    UiManager.Instance.SetLoadingScreen(false);

                    // With the phone login screen missing or inactive, the successful reply is
                    // only logged.
                    if (phoneLoginUI != null && phoneLoginUI.gameObject.activeInHierarchy)
                    {
                        phoneLoginUI.OnOTPSentSuccessfully(cachedPhone);
                    }
                    else
                    {
                        Debug.Log("[SendOTPAPI] Resend successful while on OTP screen.");
                    }
                }
                else
                {
                    Debug.LogWarning($"[SendOTPAPI] API Error Code: {responseCode}");
                    HandleNoResponse();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[SendOTPAPI] JSON Parsing Error: {e.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            HandleNoResponse();
        }
    }


    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // Reads cachedPhone when the retry runs, so it resends the last number passed to
        // APIforSendOTP.
        UiManager.Instance.connectionTimeoutRetryAction = () =>
            APIforSendOTP(cachedPhone);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Drops any pending Invoke calls scheduled on this component once it is disabled.
        CancelInvoke();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the static only when it still points at this object, so a destroyed duplicate
        // leaves the live instance registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
