/*
 * Fetches the organizer country list from the v2 API and hands it to the edit-profile screen's
 * country dropdown. APIforGetCountryListing checks connectivity and sends a GET. Its callback,
 * ResponseForCountryListing, parses the body and stores it in GameData only when the response code
 * is the success code. Every failure state goes through HandleNoResponse, which hides the loader
 * and registers ConnectionTimeoutRetryCallBack on UiManager; the offline path registers
 * NoInternetConnectCallBack instead. Both retry paths end by calling APIforGetCountryListing
 * again, so the loop repeats until a request succeeds or OnDisable clears those shared actions.
 */
using Best.HTTP;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using static GameData;

public class GetCountryListingAPI : BaseApiManager
{
    private const string TAG = "[GetCountryListingAPI]";

    public static GetCountryListingAPI Instance { get; private set; }

    /// <summary>
    /// The first Awake claims Instance; any later copy destroys its whole GameObject, so only one
    /// of these lives at a time.
    /// </summary>
    void Awake()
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

    protected override void OnDisable()
    {
        base.OnDisable();

        // Cancels a pending CheckInternetWithDelayCallBack, so a delayed recheck cannot fire into
        // a disabled component.
        CancelInvoke();

        // Clears all three shared UiManager callbacks, so a later Retry press on either screen
        // does not call back into this disabled component.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    #region LEADERBOARD API

    string getCountryListURL = "organizer/country/list";

    public void APIforGetCountryListing()
    {
        Debug.Log($"{TAG} Country Listing API Call");

        // When offline, no request is sent: the loader is hidden, the no-internet screen is shown,
        // and its Retry is wired to NoInternetConnectCallBack.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            string url = GetApiUrl("v2/", getCountryListURL);
            Debug.Log($"{TAG} URL : {url}");

            // The GET is asynchronous; the result arrives later in ResponseForCountryListing, not
            // when this returns.
            HTTPRequest request = HTTPRequest.CreateGet(url, ResponseForCountryListing);
            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception : {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForCountryListing(HTTPRequest request, HTTPResponse response)
    {
        // A null response is treated as no response at all, before request.State is read.
        if (response == null)
        {
            Debug.LogError($"{TAG} Response NULL");
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} Request State : {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                if (!response.IsSuccess)
                {
                    Debug.LogError($"{TAG} HTTP Failed");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"{TAG} Response : {response.DataAsText}");

                // A body that is not JSON is treated like any other failed response.
                JObject jsonObj;
                try
                {
                    jsonObj = JObject.Parse(response.DataAsText);
                }
                catch (Newtonsoft.Json.JsonException e)
                {
                    Debug.LogError($"{TAG} Parse Failed : {e}");
                    HandleNoResponse();
                    return;
                }
                // response_code is compared as a string; a missing field gives null and so takes
                // the failure branch.
                string responseCode = jsonObj["response_code"]?.ToString();

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    UiManager.Instance.SetLoadingScreen(false);

                    GameData.Instance.countryListingResponse =
                        jsonObj.ToObject<GameData.CountryListingResponse>();

                    EditProfileScreenController.Instance.LoadCountryDropdown();

                    Debug.Log($"{TAG} Country Count : {GameData.Instance.countryListingResponse.data.Count}");
                }
                else
                {
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            // The four failure states are handled the same way; any state not listed in this
            // switch leaves the UI unchanged.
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

    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        // Hides the loader, then shows the timeout screen with its Retry wired to this class.
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"{TAG} Showing Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Clicked");

        // Retry re-sends only if connectivity is back; otherwise the timeout screen stays up and
        // the registered action is kept for the next press.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetCountryListing();
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    #endregion

    #region NO INTERNET

    public void NoInternetConnectCallBack()
    {
        // With the connection back, the request is re-sent at once; otherwise the loader is shown
        // while a recheck runs 0.4 seconds later.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetCountryListing();
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Checking internet connection after some delay 
    /// because some devices have delay in getting internet connection info
    /// </summary>
    public void CheckInternetWithDelay()
    {
        // The callback is invoked by method name, so the string must match
        // CheckInternetWithDelayCallBack exactly; CancelInvoke in OnDisable drops a pending call.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Only call this function from "CheckInternetWithDelay()" function, because this function is working along with it
    /// Checking internet connection after some delay 
    /// because some devices have delay in getting internet connection info
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            // When the connection returns, the screen is hidden and the request is sent again.
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetCountryListing();
        }
        else
        {
            // Still offline after the delay: the no-internet screen returns and the loader is
            // hidden, and NoInternetConnectCallBack stays registered for the next press.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the live instance clears Instance, so a duplicate destroyed in Awake cannot null
        // it.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
