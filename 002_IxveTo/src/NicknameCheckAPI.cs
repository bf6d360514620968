/*
 * Asks the server whether a chosen nickname (slug) is free for a user and reports the answer to
 * the profile screen. APIforCheckNickname caches the user id and slug, then either parks a retry
 * on UiManager's no-internet action or posts the payload through Internal_PerformRequest.
 * ResponseForNicknameCheck reads response_code from the JSON body. Success and ALREADY_EXISTS go
 * to profileUI.SetNicknameStatus. Any other code, a parse failure, a null response or an
 * unfinished request opens the connection-timeout popup. That popup's retry action reads the
 * cached values, so they must be written before any request goes out.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class NicknameCheckAPI : BaseApiManager
{
    private const string TAG = "[NicknameCheckAPI]";

    [Header("UI Reference")]
    public CreateProfileController profileUI; // Assigned in Inspector

    // Cached values for retry
    private string cachedUserId;
    private string cachedSlug;

    // Singleton Instance
    public static NicknameCheckAPI Instance { get; private set; }

    /// <summary>
    /// If a second copy of this component runs Awake, it destroys its whole GameObject, so only the
    /// first one to run Awake becomes Instance.
    /// </summary>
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

    protected override void Start()
    {
        base.Start();
    }

    public void APIforCheckNickname(string userId, string slug)
    {
        // Cached first because Internal_PerformRequest and the timeout retry read these fields
        // rather than the parameters.
        cachedUserId = userId;
        cachedSlug = slug;

        // 1. Check Internet first
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // The lambda captures this call's arguments. Assigning it replaces any retry action
            // already stored on UiManager, so only one pending retry survives.
            UiManager.Instance.noInternetConnectAction = () =>
                APIforCheckNickname(userId, slug);

            return;
        }

        // 2. Internet available → call API
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // checkUrl is an instance field initialised at construction, so it is set by the time
            // this runs even though it is declared near the end of the class.
            string baseUrl = GetApiUrl("v1/", checkUrl);

            HTTPRequest request = HTTPRequest.CreatePost(
                baseUrl,
                ResponseForNicknameCheck
            );

            // Create Payload
            NicknameCheckPayload payload = new NicknameCheckPayload
            {
                user_id = cachedUserId,
                slug = cachedSlug
            };

            string jsonLog = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log("URL : " + baseUrl);
            Debug.Log($"{TAG} 📤 Sending Nickname Check Payload:\n{jsonLog}");

            // The payload object itself goes to the upload stream; jsonLog is only used for the
            // log lines above.
            request.UploadSettings.UploadStream = new JSonDataStream<NicknameCheckPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
        }
    }

    private void ResponseForNicknameCheck(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A null response is handled like a timeout: the loading screen is hidden and the retry
        // popup is shown.
        if (response == null)
        {
            Debug.LogError("[NicknameCheckAPI] Response is NULL (Possible Timeout)");
            HandleNoResponse();
            return;
        }

        Debug.Log($"[NicknameCheckAPI] 📥 Raw Response: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                // Parse generic response to check response_code
                JObject json = JObject.Parse(response.DataAsText);
                // The null-conditional yields null when response_code is absent, which matches
                // neither known code and falls through to the generic error branch.
                string responseCode = json["response_code"]?.ToString();

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    // Success: Nickname is available
                    Debug.Log("[NicknameCheckAPI] ✅ Nickname is available.");

                    // Notify UI to proceed or show success state
                    if (profileUI != null)
                    {
                        // True with an empty message marks the nickname as available.
                        profileUI.SetNicknameStatus(true, "");
                    }
                }
                else if (responseCode == "ALREADY_EXISTS")
                {
                    // Show UI error
                    string msg = json["message"]?.ToString() ?? "Nick name already exists";
                    // When the server sends no message, the fixed fallback text is logged and
                    // shown instead.
                    Debug.LogWarning($"[NicknameCheckAPI] ❌ {msg}");
                    
                    if (profileUI != null)
                    {
                        profileUI.SetNicknameStatus(false, msg);
                    }
                }
                else
                {
                    Debug.LogWarning($"[NicknameCheckAPI] API Error Code: {responseCode}");
                    // Unrecognised codes are treated as a failed call, so the user gets the retry
                    // popup rather than no feedback.
                    HandleNoResponse();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[NicknameCheckAPI] JSON Parsing Error: {e.Message}");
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

        // The lambda reads the cached fields when it runs, so a retry resends the last values
        // passed to APIforCheckNickname.
        UiManager.Instance.connectionTimeoutRetryAction = () =>
         APIforCheckNickname(cachedUserId, cachedSlug);
    }

    private string checkUrl = "player/check-slug";

    protected override void OnDisable()
    {
        base.OnDisable();
        // Drops any pending Invoke calls scheduled on this component once it is disabled.
        CancelInvoke();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the static only when it still points at this object, so a duplicate destroyed in
        // Awake does not wipe the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
