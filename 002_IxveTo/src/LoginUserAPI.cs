/*
 * Signs a player in with email and password. APIforLoginUser caches the credentials, gates on
 * connectivity and sends a POST whose logged copy has the password masked. ResponseForLoginUser
 * first turns two specific response codes into inline messages on LoginEmailController. On success
 * it stores the profile in GameData, saves id, email and phone to PlayerPrefs and sets the session
 * user id. Other failures show the timeout popup, whose retry replays the cached credentials.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Best.HTTP;
using Best.HTTP.Request.Upload;

// --- PAYLOAD CLASS ---
[System.Serializable]
public class LoginUserPayload
{
    public string role;
    public string email;
    public string password;
    public string device_type;
}

// --- MANAGER SCRIPT ---
public class LoginUserAPI : BaseApiManager
{
    public static LoginUserAPI Instance { get; private set; }
    private const string TAG = "[LoginUserAPI]";

    /// <summary>
    /// Relative path; GetApiUrl adds the version prefix.
    /// </summary>
    private string loginURL = "general/login-user";

    [Header("UI Reference")]
    public LoginEmailController emailLoginUI;

    /// <summary>
    /// Lets Internal_PerformRequest and the timeout retry reuse the latest credentials without
    /// parameters. Each APIforLoginUser call overwrites them.
    /// </summary>
    private string cachedEmail;
    private string cachedPassword;

    private void Awake()
    {
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    public void APIforLoginUser(string email, string password)
    {
        // Cached before the connectivity check, so the request and any later timeout retry see
        // these values even when this attempt is deferred.
        cachedEmail = email;
        cachedPassword = password;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Captures the arguments themselves, not the cached fields.
            UiManager.Instance.noInternetConnectAction = () => APIforLoginUser(email, password);
            return;
        }
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", loginURL);
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForLoginUser);

            // Role and device type are fixed; only email and password come from the caller.
            LoginUserPayload payload = new LoginUserPayload
            {
                role = "player",
                email = cachedEmail,
                password = cachedPassword,
                device_type = "android"
            };

            // A separate copy with the password replaced keeps it out of the log while the real
            // payload goes unchanged into the upload.
            LoginUserPayload logPayload = new LoginUserPayload
            {
                role = payload.role,
                email = payload.email,
                password = "***",
                device_type = payload.device_type
            };
            string jsonData = JsonConvert.SerializeObject(logPayload, Formatting.Indented);
            Debug.Log($"[LoginUserAPI] 📤 Sending Login Payload:\n{jsonData}");

            request.UploadSettings.UploadStream = new JSonDataStream<LoginUserPayload>(payload);
            request.Send();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForLoginUser(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        // LOG 1: RAW RESPONSE
        Debug.Log($"[LoginUserAPI] 📥 Raw Response Body: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject d = JObject.Parse(response.DataAsText);
                // A missing response_code gives null, which matches none of the checks below and
                // ends in the timeout popup.
                string rCode = d["response_code"]?.ToString();

                // --- HANDLE SPECIFIC ERROR CODES ---
                if (rCode == "INVALID_PASSWORD")
                {
                    // This code and NO_DATA are tested before the success check and whatever the
                    // HTTP status. Each shows an inline message, hides the loader and returns
                    // without opening the popup.
                    Debug.LogWarning($"[LoginUserAPI] ❌ Wrong Password");
                    UiManager.Instance.SetLoadingScreen(false);
                    if (emailLoginUI != null) emailLoginUI.ShowErrorMessage("Incorrect password. Please try again.");
                    return;
                }
                else if (rCode == "NO_DATA")
                {
                    Debug.LogWarning($"[LoginUserAPI] ❌ No User Found");
                    UiManager.Instance.SetLoadingScreen(false);
                    if (emailLoginUI != null) emailLoginUI.ShowErrorMessage("User not found. Please register.");
                    return;
                }

                // Success requires both a success HTTP status and the success response code.
                if (response.IsSuccess && rCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[LoginUserAPI] ✅ LOGIN SUCCESS: Syncing Full Profile to GameData.");

                    GameData.Instance.playerRegistrationDetails = d.ToObject<GameData.PlayerRegistrationResponse>();
                    GameData.PlayerRegistrationData userData = GameData.Instance.playerRegistrationDetails.data;

                    PlayerPrefs.SetString("user_id", userData.user_id);
                    // Falls back from the server's email to the cached one and then to an empty
                    // string. For example, a null server email stores the email typed at login.
                    PlayerPrefs.SetString("user_email", userData.email ?? cachedEmail ?? "");
                    PlayerPrefs.SetString("user_phone", userData.phone ?? "");
                    // Writes the three keys to disk right away instead of waiting for the
                    // application to exit.
                    PlayerPrefs.Save();

                    GameSessionManager.Instance.userID = userData.user_id;
                    UiManager.Instance.SetLoadingScreen(false);

                    if (emailLoginUI != null) emailLoginUI.OnLoginSuccess();
                }
                else
                {
                    // Any other code, or a non-success HTTP status, gets the generic timeout
                    // popup.
                    HandleNoResponse();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[LoginUserAPI] JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else { HandleNoResponse(); }
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }
    
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Retries with the cached credentials, so the popup replays the most recent login attempt.
        UiManager.Instance.connectionTimeoutRetryAction = () => APIforLoginUser(cachedEmail, cachedPassword);
    }
}
