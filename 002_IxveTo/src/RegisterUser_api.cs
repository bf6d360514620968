/*
 * Registers a player account by phone or email and moves the user on to OTP verification.
 * RegisterPayload and DeviceDetails form the POST body. APIforRegisterUser caches the inputs and
 * the resend flag, checks connectivity, shows the OTP loading bar and posts the payload.
 * ResponseForAPIforRegister parses response_code. On success it stores the returned user_id in
 * GameData, PlayerPrefs and GameSessionManager, and for a non-resend request it pushes the OTP
 * screen. Listed error codes become user-facing messages, and anything else opens the
 * connection-timeout popup. Every retry path calls APIforRegisterUser again with the cached phone,
 * email and password and the resend flag set to false.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Public field names serve as the JSON keys when Newtonsoft serialises it, as the log line in
/// APIforRegisterUser does.
/// </summary>
[Serializable]
public class RegisterPayload
{
    public string phone;
    public string email;
    public string password;
    /// <summary>
    /// APIforRegisterUser always sets this to "player".
    /// </summary>
    public string role; // "organizer" or "player"
    public DeviceDetails devices;
    public string device_type;
    public string device_token;
}

/// <summary>
/// Filled in APIforRegisterUser with a fixed type and address, plus a user agent built from device
/// model, OS and engine version.
/// </summary>
[Serializable]
public class DeviceDetails
{
    public string type; // "mobile"
    public string ip_address; // "0.0.0.0" (Default)
    public string user_agent; // Device Model + OS + Unity Version
}

public class RegisterUserAPI : BaseApiManager
{
    private const string TAG = "[RegisterUserAPI]";

    // Registration Endpoint
    private string registerURL = "general/v2-register"; 

    // Ref to send OTP API to trigger verification screen redirection
    public OTPScreenScript otpScript; 

    [Header("UI Controllers (For Error Display)")]
    public LoginScreenScript loginUI;

    // Cached values for retry
    private string cachedPhone;
    private string cachedEmail;
    private string cachedPassword;
    /// <summary>
    /// Set on each call. When true, a successful reply stores the user id but does not push the OTP
    /// screen. Retries always pass false.
    /// </summary>
    private bool isResendRequest;

    // Singleton Instance
    public static RegisterUserAPI Instance { get; private set; }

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

    /// <summary>
    /// Registers a new user. Sends either Phone or Email based on login type.
    /// </summary>
    /// <param name="phone">Phone Number (optional)</param>
    /// <param name="email">Email Address (optional)</param>
    /// <param name="password">Password chosen at e-mail sign-up (optional)</param>
    public void APIforRegisterUser(string phone, string email, bool isResend = false, string password = null)
    {
        // All four values are cached before the connectivity check, because every retry path
        // rebuilds the call from them.
        cachedPhone = phone;
        cachedEmail = email;
        cachedPassword = password;
        isResendRequest = isResend;

        // 1. Check Internet first
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            // Clears both the global loading screen and LoginScreenScript's continue loading state
            // before the no-internet popup appears.
            ResetLoginLoadingState();

            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = new Action(NoInternetConnectCallBack);
            return;
        }

        // 2. Internet available → call API
        try
        {

           
                // If LoginScreenScript.instance is null this throws, and the catch below hides the
                // loading screen and resets the login state.
                LoginScreenScript.instance.OTPScreenLoadingBar(true);
            

            string baseUrl = GetApiUrl("v21/", registerURL);
            Debug.Log("URL" + baseUrl);
            HTTPRequest request = HTTPRequest.CreatePost(baseUrl, ResponseForAPIforRegister);

            // CONSTRUCT PAYLOAD
            RegisterPayload payload = new RegisterPayload
            {
                phone = !string.IsNullOrEmpty(phone) ? phone : null,
                email = !string.IsNullOrEmpty(email) ? email : null,
                password = !string.IsNullOrEmpty(password) ? password : null,
                role = "player",
                device_type = "android",
                device_token = SystemInfo.deviceUniqueIdentifier,
                devices = new DeviceDetails
                {
                    type = "mobile", // Hardcoded
                    ip_address = "0.0.0.0",
                    user_agent = SystemInfo.deviceModel + " - " + SystemInfo.operatingSystem + " - Unity/" + Application.unityVersion
                }
            };

            // These settings apply only to the logged copy. Example: phone "" and an email given
            // become phone null by the ternaries above, so the log shows the email but no phone
            // key.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            string jsonLog = JsonConvert.SerializeObject(payload, Formatting.Indented, settings);
            Debug.Log($"[RegisterUserAPI] 📤 Sending Register Request to {baseUrl}\nPayload:\n{jsonLog}");

            // The upload stream receives the payload object itself and does not use the logging
            // settings above.
            request.UploadSettings.UploadStream = new JSonDataStream<RegisterPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            // Only failures before the send land here; network and server failures reach the
            // callback instead.
            Debug.LogError($"{TAG} Exception while sending request: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
            ResetLoginLoadingState();
        }
    }

    private void ResponseForAPIforRegister(HTTPRequest request, HTTPResponse response)
    {
        // A null response skips parsing and goes straight to the timeout popup with its retry.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"[RegisterUserAPI] 📥 Raw Response: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();
                // Falls back to a fixed text when the body has no message field.
                string message = json["message"]?.ToString() ?? "An error occurred";

                Debug.Log($"[RegisterUserAPI] ✅ Response Code: {responseCode}");

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    LoginScreenScript.instance.OTPScreenLoadingBar(false);
                    Debug.Log($"[RegisterUserAPI] ✅ Registration Success : {response.DataAsText}");
                    Debug.Log($"[RegisterUserAPI] responseCode : {responseCode}");
                    Debug.Log($"[RegisterUserAPI] serverMsg : {message}");
                    // The whole body is mapped to the registration type. The null-conditionals
                    // below give a null user id if data is missing.
                    GameData.Instance.playerRegistrationDetailscheck = json.ToObject<GameData.PlayerRegistrationResponsecheck>();
                  
                // EXTRACT + SAVE USER ID
                    string userId = GameData.Instance.playerRegistrationDetailscheck?.data?.user_id;
                    Debug.Log($"🆔 USER ID FROM RESPONSE: {userId}");
                    // PlayerPrefs.Save writes the stored id to disk immediately rather than
                    // waiting for the application to quit.
                    PlayerPrefs.SetString("user_id", userId);
                    PlayerPrefs.Save();
                    GameSessionManager.Instance.userID = userId;

                    // UI Logic: Transition to OTP Screen
                    // Logic: Only chain to OTP verification if this was the ORIGINAL signup request, not a RESEND request.
                    if (otpScript != null)
                    {
                        if (!isResendRequest)
                        {
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.OTPScreen);
                            // The screen is pushed before it is initialised with the cached
                            // contact details. When otpScript is unassigned, success stores the id
                            // but changes no screen.
                            otpScript.InitializeOTP(cachedPhone, cachedEmail, true);
                        }
                        else
                        {
                            Debug.Log("Resend Success");
                        }
                    }
                }
                else if (responseCode == "PLAYER_ALREADY_EXISTS" ||
                         responseCode == "CREATE_FAILED" ||
                         responseCode == "EMAIL_FAILED" ||
                         responseCode == "INVALID_NUMBER" ||
                         responseCode == "USER_NOT_FOUND" ||
                         responseCode == "INVALID_ROLE" ||
                         responseCode == "INACTIVE_USER" ||
                         responseCode == "INPUT_VALIDATION_ERROR" ||
                         responseCode == "INTERNAL_SERVER_ERROR" ||
                         responseCode == "NOT_ALLOWED")
                {
                    // Error: Validation Errors (Show UI Error)
                    Debug.LogWarning($"[RegisterUserAPI] ❌ Validation Error: {responseCode}");
                    // Each listed code hides the OTP loader and resets the login loading state
                    // before a message is chosen.
                    LoginScreenScript.instance.OTPScreenLoadingBar(false);
                    ResetLoginLoadingState();

                    string displayError = "";
                    switch (responseCode)
                    {
                        // The email wording is chosen whenever an email was cached, so a call
                        // carrying both phone and email reports the email.
                        case "PLAYER_ALREADY_EXISTS":
                            // Context-aware message
                            if (!string.IsNullOrEmpty(cachedEmail))
                                displayError = "This email is already registered.";
                            else
                                displayError = "This phone number is already registered.";
                            break;

                        case "CREATE_FAILED":
                            displayError = "This player account already exists with phone login.";
                            break;

                        case "EMAIL_FAILED":
                            displayError = "This player account already exists with email login.";
                            break;

                        case "INVALID_NUMBER":
                            displayError = "The phone number provided is invalid.";
                            break;

                        case "USER_NOT_FOUND":
                            // Should not happen on register but just in case
                            displayError = !string.IsNullOrEmpty(cachedEmail) ? "This email is not registered." : "This phone number is not registered.";
                            break;

                        case "INVALID_ROLE":
                            displayError = "Something went wrong. Please try again.";
                            break;

                        case "INACTIVE_USER":
                            displayError = "Your account is inactive. Please contact support.";
                            break;

                        case "NOT_ALLOWED":
                            // NOT_ALLOWED opens the delete-account alert and returns early, so no
                            // inline error message is shown.
                            ResetLoginLoadingState();
                            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.deleteAccountAlertPopup);
                            return; // Stop execution here, UI will block input

                        case "INPUT_VALIDATION_ERROR":
                            displayError = "Invalid input. Please check and try again.";
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            displayError = "Server error. Please try again later.";
                            break;
                            

                        default:
                            displayError = message; // Fallback to server message
                            break;
                    }

                    // Trigger UI Error Update
                    if (loginUI != null)
                    {
                        // With loginUI unassigned, the message is chosen but never displayed.
                        loginUI.ShowErrorMessages(displayError);
                    }
                }
                else
                {
                    // Error: Unknown API Codes
                    Debug.LogWarning($"[RegisterUserAPI] ⚠️ Unknown API Error: {responseCode}");
                    // Codes outside the list are treated as a failed request and offer a retry
                    // with the cached values.
                    HandleNoResponse();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[RegisterUserAPI] ❌ Parsing Error: {e.Message}");
                // Malformed JSON or a failed mapping takes the same retry route as a missing
                // response.
                HandleNoResponse();
            }
        }
        else
        {
            // Request not finished successfully (e.g. Error, TimedOut, Aborted)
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
        // Replaces any retry action UiManager held with this component's
        // ConnectionTimeoutRetryCallBack.
        UiManager.Instance.connectionTimeoutRetryAction = new Action(ConnectionTimeoutRetryCallBack);
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            // Retries as a new registration with isResend false, so a success will push the OTP
            // screen even if the failed call was a resend.
            APIforRegisterUser(cachedPhone, cachedEmail, false, cachedPassword);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Retry when No Internet popup is showing
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforRegisterUser(cachedPhone, cachedEmail, false, cachedPassword);
        }
        else
        {
            // Still offline: the no-internet screen closes, the loader shows, and
            // CheckInternetWithDelay re-checks 0.4 s later.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // CancelInvoke in OnDisable drops this pending call if the component is disabled before it
        // fires.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            // The API is called again once the connection returns.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);
            // Once the connection is back, the delayed check resends the registration without
            // waiting for the user.
            APIforRegisterUser(cachedPhone, cachedEmail, false, cachedPassword);
        }
        else
        {
            // Still offline after the delay: the no-internet screen is reopened and both loading
            // states are cleared, leaving the next retry to the user.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
            ResetLoginLoadingState();
        }
    }

    private void ResetLoginLoadingState()
    {
        // Null-guarded so the no-internet and error paths still run when no LoginScreenScript
        // instance exists.
        if (LoginScreenScript.instance != null)
        {
            LoginScreenScript.instance.ResetContinueLoadingState();
        }
    }

    protected override void OnDisable()
    {        
        base.OnDisable();
        CancelInvoke();

        // Clears the shared retry actions so UiManager cannot call into this disabled component.
        // Because the fields are shared, actions set by other components are cleared too.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }



    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
        {
            // Clears the static only when it still points at this object, so a destroyed duplicate
            // leaves the live instance registered.
            Instance = null;
        }
    }
}
