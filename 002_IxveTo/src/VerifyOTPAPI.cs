/*
 * Verifies a one-time code by POSTing either an email or a phone payload, then stores the returned
 * user identity and runs a content-version sync before the OTP screen continues. APIforVerifyOTP
 * caches the code, phone and email so the timeout and no-internet retries can replay the exact
 * request. Internal_PerformRequest picks the email payload whenever the cached email is non-empty
 * and the phone payload otherwise, attaching the access token from the earlier registration
 * response. On success the response is stored in GameData, and the user and team ids go to
 * PlayerPrefs and GameSessionManager. ExecuteOtpSplashSyncFlow then sends local category versions
 * through SplashAPI and waits for a non-null reply before calling HandleVerificationSuccess. Error
 * codes map to messages, while missing, unfinished or unparsable replies open the timeout popup.
 */
using System;
using System.Collections;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Best.HTTP;

/// <summary>
/// Serialized as the nested devices object in both verify payloads.
/// </summary>
[System.Serializable]
public class DeviceInfo
{
    public string device_id;
    public string os;
}

/// <summary>
/// Identical to the email payload except that the identifier is sent under the phone key.
/// </summary>
[System.Serializable]
public class VerifyPhoneOTPPayload
{
    public string phone;
    public string otp;
    public string access_token;
    public DeviceInfo devices;
    public string device_type;
    public string device_token;
    public string role;
}

[System.Serializable]
public class VerifyEmailOTPPayload
{
    public string email;
    public string otp;
    public string access_token;
    public DeviceInfo devices;
    public string device_type;
    public string device_token;
    public string role;
}

public class VerifyOTPAPI : BaseApiManager
{
    public static VerifyOTPAPI Instance { get; private set; }

    /// <summary>
    /// The inspector reference is used for error messages and the final success hand-off;
    /// loading-bar resets go through the static OTPScreenScript.Instance instead.
    /// </summary>
    [Header("UI Reference")]
    public OTPScreenScript otpScreenScript;

    private const string TAG = "[VerifyOTPAPI]";
    /// <summary>
    /// Joined to ApiManager.baseUrlv21, a different base from the one the profile and upload
    /// requests use.
    /// </summary>
    private string verifyOtpURL = "general/otp/verify";

    // Cached inputs for retry mechanism
    private string cachedPhone;
    private string cachedEmail;
    private string cachedOtp;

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
    
    /// <summary>
    /// Phone and email default to empty. An empty email selects the phone payload, so callers
    /// verifying by email must pass a non-empty email.
    /// </summary>
    public void APIforVerifyOTP(string otpCode, string currentPhone = "", string currentEmail = "")
    {
        cachedOtp = otpCode;
        cachedPhone = currentPhone;
        cachedEmail = currentEmail;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            // Also call the specific method to reset verify loading state
            if (OTPScreenScript.Instance != null)
            {
                // The verify button state is reset before the no-internet screen appears, so the
                // OTP screen is not left spinning.
                OTPScreenScript.Instance.ResetVerifyLoadingState();
            }
            
            UiManager.Instance.SetNoInternetScreen(true, true);
            // This lambda captures the parameters, while the timeout retry reads the cached
            // fields; both hold the same values unless a later call changed the cache.
            UiManager.Instance.noInternetConnectAction = () => 
            {
                 APIforVerifyOTP(otpCode, currentPhone, currentEmail);
            };
        }
        else
        {
            Internal_PerformRequest();
        }
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // The bar is shown before the request is built; each response branch clears it
            // directly or through ResetVerifyLoadingState, and the catch clears it on a send
            // failure.
            OTPScreenScript.Instance.OTPScreenLoadingBar(true);
            
            string url = BaseApiManager.GetApiUrl(ApiManager.baseUrlv21, verifyOtpURL); 
            Debug.Log("url" + url);

              var request = HTTPRequest.CreatePost(
                        url,
                        ResponseForAPIforVerifyOTP
                        );

            // Use data from GameData (from registration response)
            string currentAccessToken = GameData.Instance.playerRegistrationDetailscheck.data?.access_token ?? "";
            // When no FCM_TOKEN key has been stored, the literal default is sent as device_token.
            string deviceToken = PlayerPrefs.GetString("FCM_TOKEN", "65498465154wvevev");
            // Only the presence of the token is logged, never its value.
            Debug.Log($"[VerifyOTPAPI] 🔍 Stored Token from GameData: {(string.IsNullOrEmpty(currentAccessToken) ? "missing" : "present")}");
            // Determine which payload to use based on cached inputs
            if (!string.IsNullOrEmpty(cachedEmail))
            {
                // Email OTP Verification
                VerifyEmailOTPPayload emailPayload = new VerifyEmailOTPPayload
                {
                    email = cachedEmail,
                    otp = cachedOtp,
                    access_token = currentAccessToken,
                    role = "player",
                    device_type = "android",
                    device_token = deviceToken,
                    devices = new DeviceInfo { device_id = UnityEngine.SystemInfo.deviceModel, os = "android" }
                };

                // FromObject builds a separate JObject, so masking the token and the code here
                // changes only the log copy, not the payload that is uploaded.
                JObject logPayload = JObject.FromObject(emailPayload);
                logPayload["access_token"] = "***";
                logPayload["otp"] = "***";
                string jsonString = logPayload.ToString(Formatting.Indented);
                Debug.Log("[VerifyOTPAPI] 📤 Sending Verify EMAIL OTP Payload:\n" + jsonString);
                request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<VerifyEmailOTPPayload>(emailPayload);
            }
            else
            {
                // Phone OTP Verification (Default)
                VerifyPhoneOTPPayload phonePayload = new VerifyPhoneOTPPayload
                {
                    phone = cachedPhone,
                    otp = cachedOtp,
                    access_token = currentAccessToken,
                    role = "player",
                    device_type = "android",
                    device_token = deviceToken,
                    devices = new DeviceInfo { device_id = UnityEngine.SystemInfo.deviceModel, os = "android" }
                };

                // The same masking applies to the phone payload's log copy.
                JObject logPayload = JObject.FromObject(phonePayload);
                logPayload["access_token"] = "***";
                logPayload["otp"] = "***";
                string jsonString = logPayload.ToString(Formatting.Indented);
                Debug.Log("[VerifyOTPAPI] 📤 Sending Verify PHONE OTP Payload:\n" + jsonString);

                request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<VerifyPhoneOTPPayload>(phonePayload);
            }


            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception: {e}");
            OTPScreenScript.Instance.OTPScreenLoadingBar(false);
        }
    }

    private void ResponseForAPIforVerifyOTP(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A null response means a timeout or connection error; it goes to the retry popup before
        // the body is read.
        if (response == null)
        {
            Debug.LogError("[VerifyOTPAPI] Response is NULL (Timeout or Connection Error)");
            HandleNoResponse();
            return;
        }

        Debug.Log($"[VerifyOTPAPI] 📥 Response Received | Status: {response.StatusCode}");

        // Any state other than Finished skips parsing and opens the retry popup.
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject jsonResponse = JObject.Parse(response.DataAsText);
                string responseCode = jsonResponse["response_code"]?.ToString();
                string message = jsonResponse["message"]?.ToString() ?? "An error occurred";

                // Success needs both a 2xx status and the success code in the body; anything else
                // takes the error-mapping branch.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[VerifyOTPAPI] 🎉 OTP VERIFIED SUCCESSFULLY");

                   
                    // Parse to GameData.VerifyOTPResponse class
                    // This matches the API JSON structure including the 'data' -> 'user' fields
                    GameData.Instance.verifyOTPResponse = jsonResponse.ToObject<GameData.VerifyOTPResponse>();
                    
                    var userData = GameData.Instance.verifyOTPResponse?.data;
                    // The id is chosen in order: the response's user_id, then the registration
                    // response's user_id, then empty. For example, a response without data after
                    // registration returned id "u1" stores "u1".
                    string userId = userData?.user_id ?? GameData.Instance.playerRegistrationDetailscheck.data?.user_id ?? "";
                    PlayerPrefs.SetString("user_id", userId);
                    GameSessionManager.Instance.userID = userId; // 🔥 Sync to SessionManager
                    // When team_data is missing, team_id is stored as an empty string in both
                    // PlayerPrefs and the session.
                    string teamId = userData?.team_data?.id ?? "";
                    PlayerPrefs.SetString("team_id", teamId);
                    GameSessionManager.Instance.teamID = teamId;
                    // The server's email and phone win when non-empty; otherwise the value typed
                    // for this verification is kept. For example, a phone login with no server
                    // email stores cachedEmail, which is empty.
                    string savedEmail = !string.IsNullOrEmpty(userData?.email) ? userData.email : cachedEmail;
                    string savedPhone = !string.IsNullOrEmpty(userData?.phone) ? userData.phone : cachedPhone;
                    
                    PlayerPrefs.SetString("user_email", savedEmail ?? "");
                    PlayerPrefs.SetString("user_phone", savedPhone ?? "");
                    
                    

                    PlayerPrefs.Save();
                    
                    // The bar is turned off here; the sync coroutine turns it back on while it
                    // waits.
                    OTPScreenScript.Instance.OTPScreenLoadingBar(false);

                    // --- DATABASE SYNCING FROM SPLASH ---
                    if (SplashAPI.Instance != null && DatabaseManager.Instance != null)
                    {
                        Debug.Log("[VerifyOTPAPI] Redirecting validation check to localized Splash sync pipeline channels...");
                        // The coroutine runs on this MonoBehaviour, so disabling or destroying
                        // this object stops the sync before HandleVerificationSuccess is reached.
                        StartCoroutine(ExecuteOtpSplashSyncFlow());
                    }
                    else
                    {
                        Debug.LogError("[VerifyOTPAPI] SplashAPI or DatabaseManager Singleton missing! Direct bypass activated.");
                        // Without the sync singletons, success is handed to the OTP screen right
                        // away and the splash sync is skipped.
                        if (otpScreenScript != null)
                        {
                            otpScreenScript.HandleVerificationSuccess();
                        }
                    }

                    return;
                }
                else
                {
                    Debug.LogWarning($"[VerifyOTPAPI] API Error Code: {responseCode}");


                    Debug.LogWarning($"[VerifyOTPAPI] ❌ API Error: {responseCode}");
                    OTPScreenScript.Instance.OTPScreenLoadingBar(false);
                    string userMessage = "";

                    // Known codes get fixed text; any other code, including null when
                    // response_code is absent, falls to default and shows the server message.
                    switch(responseCode)
                    {
                        case "INVALID_OTP":
                            userMessage = "Incorrect OTP. Please try again.";
                            break;
                        
                        case "INVITE_EXPIRED":
                            userMessage = "OTP has expired. Please request a new OTP";
                            break;

                        case "ALREADY_EXISTS":
                            userMessage = "OTP already verified. Please login.";
                            break;

                        case "USER_NOT_FOUND":
                            userMessage = "User not found. Please register again.";
                            break;

                        case "TOKEN_EXPIRED":
                            userMessage = "OTP expired. Please request a new OTP.";
                            break;

                        case "INVALID_TOKEN":
                            userMessage = "Invalid session. Please try again.";
                            break;

                        case "ACCESS_DENIED":
                            userMessage = "Session expired or access denied. Login again.";
                            break;
                          

                        case "INPUT_VALIDATION_ERROR":
                            userMessage = "Invalid OTP format. Please check and try.";
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            userMessage = "Server error. Please try again later.";
                            break;

                        default:
                            userMessage = message;
                            break;
                    }

                    // Call OTPScreenScript to display error and reset UI
                    if (otpScreenScript != null)
                    {
                        // When the field is unset, the error is only logged; the loading bar has
                        // already been cleared above.
                        otpScreenScript.ShowErrorMessage(userMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either branch land here, including a ToObject conversion failure
                // in the success path, and are handled like a lost connection.
                Debug.LogError($"[VerifyOTPAPI] JSON Parsing Error: {ex.Message}");
                // Treat malformed responses as failures
                HandleNoResponse();
                return;
            }
        }
        else
        {
            // Request timeout or connection error
            Debug.LogError($"{TAG} Request failed with state: {request.State}");
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Sends the locally stored content versions to SplashAPI and blocks the hand-off to the OTP
    /// screen until a non-null reply arrives.
    /// </summary>
    private System.Collections.IEnumerator ExecuteOtpSplashSyncFlow()
    {
        if (OTPScreenScript.Instance != null)
        {
            OTPScreenScript.Instance.OTPScreenLoadingBar(true);
        }

        // Each version comes from DatabaseManager's locally stored value for its category; every
        // tournament id is sent empty and is_default as 0.
        GameData.SplashVersionPayload splashPayload = new GameData.SplashVersionPayload
        {
            platform = "game",
            user_id = GameSessionManager.Instance.userID,
            device_type = "windows",
            car_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_CARS),
            driver_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVERS),
            track_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACKS),
            car_texture = new GameData.SplashCarTextureRequest
            {
                tournament_id = "",
                version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TEXTURES)
            },
            driver_texture = new GameData.SplashDriverTextureRequest
            {
                tournament_id = "",
                version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVER_TEXTURES)
            },
            track_texture = new GameData.SplashTrackTextureRequest
            {
                tournament_id = "",
                version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACK_TEXTURES)
            },
            is_default = 0
        };

        // Both locals are captured by the callback closure; the WaitUntil below polls
        // isApiFinished once per frame.
        bool isApiFinished = false;
        GameData.SplashResponse serverResponse = null;

        // Fire the Splash API and track its completion
        SplashAPI.Instance.APIforGetSplash(splashPayload, (resp) =>
        {
            // On a null reply the spinner is reset, but isApiFinished stays false, so the
            // WaitUntil below, and so HandleVerificationSuccess, waits until a retry answers.
            if (resp == null)
            {
                // Stop spinner
                if (OTPScreenScript.Instance != null)
                {
                    OTPScreenScript.Instance.ResetVerifyLoadingState();
                }
                return;
            }

            // Only a non-null reply sets the flag that releases the wait.
            serverResponse = resp;
            isApiFinished = true;
        }, true);

        // Wait until the Splash API has responded
        yield return new WaitUntil(() => isApiFinished);

        // Reached only after a non-null Splash reply; the bar is cleared before control passes to
        // the OTP screen.
        if (OTPScreenScript.Instance != null)
        {
            OTPScreenScript.Instance.OTPScreenLoadingBar(false);
        }

        // Execute flow callback upon successful sync completion
        if (otpScreenScript != null)
        {
            otpScreenScript.HandleVerificationSuccess();
        }
    }

    /// <summary>
    /// Shared by the null, unfinished and unparsable response paths; it resets the verify state
    /// rather than calling OTPScreenLoadingBar directly.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        
        // Also call the specific method to reset verify loading state
        if (OTPScreenScript.Instance != null)
        {
            OTPScreenScript.Instance.ResetVerifyLoadingState();
        }
        
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // A method group is assigned here, not a lambda, so connectivity is checked again before
        // any retry is sent.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// When online, it closes the popup and replays the cached request; when offline, it keeps the
    /// timeout screen up with the second flag set to true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            // Retry logic: call APIforVerifyOTP with cached values
            // Note: Cached values are set at start of APIforVerifyOTP
            APIforVerifyOTP(cachedOtp, cachedPhone, cachedEmail);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    

    /// <summary>
    /// When online, it hides the no-internet screen and resends the cached request. When offline,
    /// it hides that screen, shows loading and re-checks after a short delay.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            // Re-trigger
             APIforVerifyOTP(cachedOtp, cachedPhone, cachedEmail);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoke finds the target by its name string, so renaming CheckInternetWithDelayCallBack
        // would stop this call without any compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Runs 0.4 s after CheckInternetWithDelay; it only switches screens and does not retry the
    /// verification.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Drops a pending delayed internet check if the component is disabled within the 0.4 s
        // window.
        CancelInvoke();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The static is cleared only when this object owns it, so a duplicate destroyed in Awake
        // leaves the live instance in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
