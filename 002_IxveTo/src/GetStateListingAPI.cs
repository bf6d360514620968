/*
 * Fetches the states of one country from the server, stores the parsed list in GameData and has
 * the edit-profile screen rebuild its state dropdown. One instance is kept through the static
 * Instance, which Awake sets and OnDestroy clears. APIforGetStateListing saves the country id in
 * CountryId so that the no-internet callback, the delayed internet check and the timeout-popup
 * retry can all re-issue the same request on their own. Failed responses go through
 * HandleNoResponse, which hides the loader and registers ConnectionTimeoutRetryCallBack on the
 * timeout popup.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

public class GetStateListingAPI : BaseApiManager
{
    /// <summary>
    /// Relative endpoint path, serialized so it can be set in the Inspector; the country id is
    /// added as a query string when the request is built.
    /// </summary>
    [SerializeField] string getStateListURL = "organizer/states/list";
    public static GetStateListingAPI Instance { get; private set; }

    private const string TAG = "[GetStateListingAPI]";
    /// <summary>
    /// Overwritten on every call, so any retry path always targets the most recently requested
    /// country.
    /// </summary>
    private string CountryId;

    void Awake()
    {
        // The first instance claims the static; any later copy destroys its whole GameObject,
        // together with every other component on that object.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    #region Request Calling

    protected override void Start()
    {
        // Initialize the base manager safely
        base.Start();
    }

    protected override void OnDisable()
    {
        // Clear base instance actions safely
        base.OnDisable();
        // Cancels a pending CheckInternetWithDelayCallBack so it cannot fire after the object is
        // disabled.
        CancelInvoke();

        // UiManager may already be gone during teardown, hence the null check. These are single
        // shared slots on UiManager, so nulling them removes whatever callback is registered
        // there, not only this object's.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// API call to get state listing
    /// </summary>
    public void APIforGetStateListing(string countryId)
    {
        // Saved before the connectivity check so the offline path can retry with the same id.
        CountryId = countryId;
        Debug.Log($"{TAG} State Listing API Call");

        // Offline: no request is sent; the loader is hidden, the no-internet screen is shown and
        // NoInternetConnectCallBack is registered to resume later.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            // With countryId "12" the relative path becomes "organizer/states/list?country_id=12",
            // which GetApiUrl combines with the "v2/" prefix.
            string url = GetApiUrl("v2/", getStateListURL + "?country_id=" + countryId);
            Debug.Log($"{TAG} URL : {url}");

            // The response arrives later in ResponseForStateListing; the surrounding try only
            // covers errors raised while building or sending the request.
            HTTPRequest request = HTTPRequest.CreateGet(url, ResponseForStateListing);
            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception : {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForStateListing(HTTPRequest request, HTTPResponse response)
    {
        // =========================
        // NULL RESPONSE
        // =========================
        if (response == null)
        {
            // With no response object there is nothing to parse, so the popup is shown whatever
            // state the request is in.
            Debug.LogError($"{TAG} Response NULL");
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} Request State : {request.State}");

        // =========================
        // REQUEST STATE
        // =========================
        switch (request.State)
        {
            // Finished only means the server answered; IsSuccess checks the HTTP status before the
            // body is used.
            case HTTPRequestStates.Finished:
                // =========================
                // HTTP CHECK
                // =========================
                if (!response.IsSuccess)
                {
                    Debug.LogError($"{TAG} HTTP Failed");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                // =========================
                // LOG RESPONSE
                // =========================
                Debug.Log($"{TAG} Response : {response.DataAsText}");

                // =========================
                // PARSE JSON
                // =========================
                try
                {
                // A parse error, or any exception thrown while storing the data or loading the
                // dropdown, ends in the catch below and the timeout popup.
                JObject parsedJson = JObject.Parse(response.DataAsText);

                // The null-conditional gives null instead of throwing when the key is missing.
                string responseCode = parsedJson["response_code"]?.ToString();

                // =========================
                // SUCCESS
                // =========================
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    UiManager.Instance.SetLoadingScreen(false);
                    // The response is stored in GameData before LoadStateDropdown is called.
                    GameData.Instance.stateListingResponse = parsedJson.ToObject<GameData.StateListingResponse>();

                    Debug.Log($"{TAG} State Count : {GameData.Instance.stateListingResponse.data.Count}");

                    EditProfileScreenController.Instance.LoadStateDropdown();
                }
                else
                {
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                }
                catch (Exception e)
                {
                    Debug.LogError($"{TAG} Parse Exception : {e}");
                    HandleNoResponse();
                }

                break;

            // Error, abort and both timeout states all end in the same popup; any state not listed
            // here changes nothing in the UI.
            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} Request ABORTED");
                HandleNoResponse();
                break;
                
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"{TAG} Connection TIMEOUT");
                HandleNoResponse();
                break;
                
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shows no response error screen
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log($"{TAG} Showing Timeout Popup");
        // Registered after the popup is shown so that its Retry button re-runs this request.
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retry callback
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Clicked");

        // Connectivity is checked again when Retry is clicked; if still offline the popup is shown
        // again instead of sending.
        if (UiManager.Instance.IsInternetAvailable())
        {
            // The popup is hidden with both values of the second argument before the request is
            // sent again.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetStateListing(CountryId);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Runs through noInternetConnectAction when the user acts on the no-internet screen.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetStateListing(CountryId);
        }
        else
        {
            // Still offline: the screen is hidden and the loader shown, then the check repeats
            // once after 0.4 s; if it still fails the callback restores the screen and hides the
            // loader.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoked by method name as a string, so renaming CheckInternetWithDelayCallBack breaks
        // this call without a compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// This runs 0.4 s later. When the connection is back it hides the screen and re-issues the
    /// request, whose response hides the loader.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetStateListing(CountryId);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    protected override void OnDestroy()
    {
        // Execute base cleanup
        base.OnDestroy();
        // The static is cleared only if it still points here, so destroying a rejected duplicate
        // leaves the real instance registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
