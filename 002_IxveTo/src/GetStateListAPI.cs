/*
 * Fetches the list of states from the server and stores it for the profile screen. APIforGetStates
 * checks connectivity first. When offline it registers itself as the no-internet retry action;
 * when online it sends a GET request. The callback, ResponseForGetStates, parses the JSON body. On
 * a success response code, the whole body is mapped into GameData.Instance.stateListDetails and
 * the CreateProfileController dropdown is rebuilt from it. Any other outcome hides the loader and
 * shows the timeout popup, whose retry action calls APIforGetStates again.
 */
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GetStateListAPI : BaseApiManager
{
    /// <summary>
    /// Set by the first Awake. OnDestroy clears it only while it still points to this component, so
    /// a destroyed duplicate cannot wipe the live instance.
    /// </summary>
    public static GetStateListAPI Instance { get; private set; }

    private const string TAG = "[GetStateListAPI]";

    /// <summary>
    /// Optional; when unassigned, the states are still stored in GameData but no dropdown is
    /// refreshed.
    /// </summary>
    public CreateProfileController createProfileController;

    /// <summary>
    /// Relative path; GetApiUrl joins it with the version prefix in Internal_PerformRequest.
    /// </summary>
    private string statesURL = "organizer/states/list";

    private void Awake()
    {
        // A duplicate destroys its whole GameObject, not just this component.
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    protected override void Start()
    {
        base.Start();
    }

    public void APIforGetStates()
    {
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The retry goes back through this method, so connectivity is checked again before
            // anything is sent.
            UiManager.Instance.noInternetConnectAction = () => APIforGetStates();
            return;
        }
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", statesURL);
            Debug.Log($"{TAG} 📤 Sending GET Request to: {url}");

            // The loading screen turned on above stays up until the callback hides it.
            HTTPRequest request = HTTPRequest.CreateGet(url, ResponseForGetStates);
            request.Send();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"{TAG} Exception while sending request: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForGetStates(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered | State: {request.State}");

        // A null response is handled before the state switch, because every branch below reads
        // response.DataAsText.
        if (response == null)
        {
            Debug.LogError("[GetStateListAPI] Response is NULL (Possible Timeout or Connection Issue)");
            HandleNoResponse();
            return;
        }

        // LOG 1: RAW RESPONSE
        Debug.Log($"[GetStateListAPI] 📥 Raw Body Received: {response.DataAsText}");

        // Only Finished and the four failure states are handled; any other state leaves the
        // loading screen as it is.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                try
                {
                    JObject data = JObject.Parse(response.DataAsText);

                    // LOG 2: STRUCTURED JSON DEBUG
                    Debug.Log($"[GetStateListAPI] 🧩 Parsed States JSON:\n{data.ToString(Formatting.Indented)}");

                    // The null-conditional makes a body without response_code give null, which
                    // fails the comparison and takes the error branch instead of throwing.
                    string rCode = data["response_code"]?.ToString();

                    if (rCode == APIResponseCode.SUCCESS)
                    {
                        // LOG 3: FINAL DATA MAPPING CONFIRMATION
                        Debug.Log("[GetStateListAPI] ✅ States Loaded Successfully. Syncing to GameData.");

                        // The whole parsed object is mapped onto the response type, not just its
                        // data array.
                        GameData.Instance.stateListDetails = data.ToObject<GameData.StateListResponse>();

                        Debug.Log($"{TAG} Successfully stored {GameData.Instance.stateListDetails.data.Count} state objects.");
                        UiManager.Instance.SetLoadingScreen(false);

                        // Feed into our existing dropdown populator
                        if (createProfileController != null)
                        {
                            createProfileController.InitializeStateDropdown();
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"[GetStateListAPI] ⚠️ API Error Response Code: {rCode}");
                        // A non-success code is treated like a network failure, with the same
                        // popup and the same retry.
                        HandleNoResponse();
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"[GetStateListAPI] ❌ JSON Parsing Error: {ex.Message}");
                    // Any exception inside the try also ends in the retry popup, whether it comes
                    // from parsing, mapping or the count in the log above.
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.TimedOut:
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"{TAG} Request failed with state: {request.State}");
                HandleNoResponse();
                break;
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
        // The retry re-enters APIforGetStates, which repeats the connectivity check.
        UiManager.Instance.connectionTimeoutRetryAction = () => APIforGetStates();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Cancels every Invoke-scheduled call on this component while it is disabled.
        CancelInvoke();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this) { Instance = null; }
    }
}
