/*
 * Logs a player in as a guest and records the user id that comes back. APIforGuestLogin gates on
 * connectivity. Internal_PerformRequest builds a GuestLoginPayload with fixed values and sends it
 * as a JSON upload stream. ResponseForGuestLogin needs both an HTTP success status and a success
 * response code. Only then does it store the registration data in GameData, PlayerPrefs and
 * GameSessionManager and notify AuthEntryController. Every failure path goes through
 * HandleNoResponse, which shows the timeout popup with a retry bound to APIforGuestLogin.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Best.HTTP;
using Best.HTTP.Request.Upload;

// --- PAYLOAD CLASS ---
[System.Serializable]
public class GuestLoginPayload
{
    /// <summary>
    /// No naming attributes are set, so these field names are used as the JSON keys exactly as
    /// written.
    /// </summary>
    public string guest_id;
    public string device_type;
}

// --- MANAGER SCRIPT ---
public class GuestLoginAPI : BaseApiManager
{
    public static GuestLoginAPI Instance { get; private set; }
    private const string TAG = "[GuestLoginAPI]";

    /// <summary>
    /// Optional; if unassigned, the login still completes and only the UI callback is skipped.
    /// </summary>
    [Header("UI Reference")]
    public AuthEntryController authUI;
    
    private string guestLoginURL = "general/login-guest";

    private void Awake()
    {
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    protected override void Start()
    {
        base.Start();
    }

    public void APIforGuestLogin()
    {
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = () => APIforGuestLogin();
            return;
        }
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", guestLoginURL);
            // CreatePost only sets up the request; the body is attached below, before Send.
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForGuestLogin);

            GuestLoginPayload payload = new GuestLoginPayload
            {
                guest_id = "",
                device_type = "windows"
            };

            // This indented string exists only for the log; the body that is sent comes from
            // JSonDataStream wrapping the same payload object.
            string jsonData = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"[GuestLoginAPI] 📤 Sending Guest Login Payload:\n{jsonData}");

            request.UploadSettings.UploadStream = new JSonDataStream<GuestLoginPayload>(payload);
            request.Send();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForGuestLogin(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        if (response == null)
        {
            Debug.LogError("[GuestLoginAPI] Response is NULL");
            HandleNoResponse();
            return;
        }

        Debug.Log($"[GuestLoginAPI] 📥 Raw Response: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject d = JObject.Parse(response.DataAsText);
                string rCode = d["response_code"]?.ToString();

                // Unlike the state list call, this also checks the HTTP status, so a success code
                // inside a non-success HTTP response still counts as a failure.
                if (response.IsSuccess && rCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"[GuestLoginAPI] ✅ Guest Login Success. Syncing to GameData.");

                    GameData.Instance.playerRegistrationDetails = d.ToObject<GameData.PlayerRegistrationResponse>();
                    // Reads data.user_id, so a response without a data object throws here and
                    // lands in the catch below. The id is stored under the user_id key and copied
                    // into the session.
                    PlayerPrefs.SetString("user_id", GameData.Instance.playerRegistrationDetails.data.user_id);
                    GameSessionManager.Instance.userID = GameData.Instance.playerRegistrationDetails.data.user_id;
                    
                    UiManager.Instance.SetLoadingScreen(false);

                    if (authUI != null)
                    {
                        authUI.OnGuestLoginSuccess();
                    }
                }
                else
                {
                    Debug.LogWarning($"[GuestLoginAPI] API Error Code: {rCode}");
                    HandleNoResponse();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[GuestLoginAPI] JSON Parsing Error: {ex.Message}");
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
        // The retry reruns the full guest login, connectivity check included.
        UiManager.Instance.connectionTimeoutRetryAction = () => APIforGuestLogin();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the static reference only if this component is the registered instance.
        if (Instance == this) { Instance = null; }
    }
}
