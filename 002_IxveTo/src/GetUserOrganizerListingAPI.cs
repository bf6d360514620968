/*
 * Fetches the current user's organizer list and hands it to the switch-organizer popup, with retry
 * screens for offline and failed requests. APIForGetUserOrganizerListing checks connectivity,
 * shows the popup's loader and sends a GET. Its callback parses the JSON body, stores it in
 * GameData.Instance.organizerListingResponse and asks the popup to build its list. Each failed or
 * unsuccessful response ends in HandleNoResponse, which shows the connection-timeout screen and
 * registers ConnectionTimeoutRetryCallBack as its retry action. When the device is offline from
 * the start, NoInternetConnectCallBack is registered instead, and if it finds the device still
 * offline it checks once more 0.4 seconds later.
 */
using System;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GetUserOrganizerListingAPI : BaseApiManager
{
    private const string TAG = "[GetUserOrganizerListingAPI]";
    /// <summary>
    /// Set by the first instance to run Awake, so static callers reach only that one.
    /// </summary>
    public static GetUserOrganizerListingAPI Instance { get; private set; }

    /// <summary>
    /// Ends in a slash so the user id can be appended directly; the API version segment is passed
    /// separately.
    /// </summary>
    private string getUserOrganizerListingURL = "organizer/user-organizer/";
    /// <summary>
    /// The request method uses this without a null check, so it must be assigned before
    /// APIForGetUserOrganizerListing runs; the response paths accept null.
    /// </summary>
    public SwitchOrganizerPopupUI switchOrganizerPopupUI;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A duplicate removes its whole GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    public void APIForGetUserOrganizerListing()
    {
        // A null id concatenates as an empty string, leaving only the base path.
        string userId = GameSessionManager.Instance.userID;

        // Offline: hide the loader, show the no-internet screen and point its action at
        // NoInternetConnectCallBack, then return without sending.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            switchOrganizerPopupUI.loadingScreen.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log("[GetUserOrganizerListingAPI] Internet Available");

        // The try covers only building and sending; network and server failures arrive later
        // through the callback's request state.
        try
        {
            switchOrganizerPopupUI.loadingScreen.SetActive(true);

            // For user id 42 the path passed to GetApiUrl is "organizer/user-organizer/42",
            // together with the "v21/" segment.
            string url = GetApiUrl("v21/", getUserOrganizerListingURL + userId);

            Debug.Log("[GetUserOrganizerListingAPI] URL : " + url);

            HTTPRequest request = HTTPRequest.CreateGet(
                url,
                ResponseForAPIForGetUserOrganizerListing
            );

            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception : {ex}");
            switchOrganizerPopupUI.loadingScreen.SetActive(false);
        }
    }

    private void ResponseForAPIForGetUserOrganizerListing(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetUserOrganizerListingAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State : {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[GetUserOrganizerListingAPI] Request Finished");

                // A finished request can still carry a non-success HTTP status; the body is logged
                // and the popup shown without parsing.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetUserOrganizerListingAPI] HTTP Failed");

                    Debug.LogWarning($"{TAG} StatusCode : {response.StatusCode}");
                    Debug.LogWarning($"[GetUserOrganizerListingAPI] Message : {response.Message}");
                    Debug.LogWarning($"[GetUserOrganizerListingAPI] Body : {response.DataAsText}");

                    if (switchOrganizerPopupUI != null)
                    {
                        switchOrganizerPopupUI.SetLoading(false);
                    }
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[GetUserOrganizerListingAPI] HTTP Success");

                Debug.Log($"[GetUserOrganizerListingAPI] Raw Response : {response.DataAsText}");

                // Parse throws on a body that is not valid JSON, and nothing in this callback
                // catches it.
                JObject jsonObj = JObject.Parse(response.DataAsText);

                // The null-conditional turns an absent response_code into null instead of
                // throwing; the code is compared as a string.
                string apiResponseCode = jsonObj["response_code"]?.ToString();

                Debug.Log($"[GetUserOrganizerListingAPI] Response Code : {apiResponseCode}");

                if (apiResponseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetUserOrganizerListingAPI] Organizer Listing API Success");

                    // The whole JSON object is mapped onto the shared data class, replacing any
                    // earlier listing.
                    GameData.Instance.organizerListingResponse =
                        jsonObj.ToObject<GameData.GetUserOrganizerListingDetails>();

                    if (switchOrganizerPopupUI != null)
                    {
                        switchOrganizerPopupUI.InitializeOrganizerListing();
                        switchOrganizerPopupUI.SetLoading(false);
                    }
                }
                else
                {
                    Debug.LogWarning("[GetUserOrganizerListingAPI] API returned failure");
                    if (switchOrganizerPopupUI != null)
                    {
                        switchOrganizerPopupUI.SetLoading(false);
                    }
                    HandleNoResponse();
                }
                break;

            // Error, Aborted and both timeout states take the same path: hide the loader, then
            // show the timeout popup.
            case HTTPRequestStates.Error:
                Debug.LogError("[GetUserOrganizerListingAPI] Request Error");
                if (switchOrganizerPopupUI != null)
                {
                    switchOrganizerPopupUI.SetLoading(false);
                }
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetUserOrganizerListingAPI] Request Aborted");
                if (switchOrganizerPopupUI != null)
                {
                    switchOrganizerPopupUI.SetLoading(false);
                }
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetUserOrganizerListingAPI] Connection Timed Out");
                if (switchOrganizerPopupUI != null)
                {
                    switchOrganizerPopupUI.SetLoading(false);
                }
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetUserOrganizerListingAPI] Request Timed Out");
                if (switchOrganizerPopupUI != null)
                {
                    switchOrganizerPopupUI.SetLoading(false);
                }
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {
        Debug.Log("[GetUserOrganizerListingAPI] HandleNoResponse");

        if (switchOrganizerPopupUI != null)
        {
            switchOrganizerPopupUI.SetLoading(false);
        }
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Points UiManager's shared retry action at this class, replacing any earlier action, so the
    /// retry button reruns this request.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetUserOrganizerListingAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetUserOrganizerListingAPI] Retry Button Clicked");

        // If the connection is back, the timeout screen is closed with both values of its second
        // flag, and then the request is resent.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetUserOrganizerListingAPI] Internet Restored - Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIForGetUserOrganizerListing();
        }
        else
        {
            Debug.LogWarning("[GetUserOrganizerListingAPI] Internet Still Not Available");
            // Still offline: the timeout screen stays up and the retry action is unchanged.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetUserOrganizerListingAPI] NoInternetConnectCallBack");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetUserOrganizerListingAPI] Internet Available - Retrying");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForGetUserOrganizerListing();
        }
        else
        {
            Debug.LogWarning("[GetUserOrganizerListingAPI] Internet Still Not Available");

            // Still offline: the screen is hidden and the loader is shown during the 0.4-second
            // wait. For example, tapping retry offline shows the loader, then 0.4 s later either
            // resends or brings the screen back.
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (switchOrganizerPopupUI != null)
            {
                switchOrganizerPopupUI.SetLoading(true);
            }

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetUserOrganizerListingAPI] Checking Internet After Delay");

        // Invoke schedules the method by name after 0.4 seconds, and nameof keeps the name in step
        // with the method. This is a single check, not repeated polling.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Resends the request once the connection is back; otherwise it only updates the screens.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetUserOrganizerListingAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetUserOrganizerListingAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            // APIForGetUserOrganizerListing repeats its own connectivity check and shows the
            // loader again.
            APIForGetUserOrganizerListing();
        }
        else
        {
            Debug.LogWarning("[GetUserOrganizerListingAPI] Internet Still Not Available");
            // The screen is shown again with the loader off, and no further check is scheduled
            // here.
            UiManager.Instance.SetNoInternetScreen(true, true);
            if (switchOrganizerPopupUI != null)
            {
                switchOrganizerPopupUI.SetLoading(false);
            }
        }
    }
}
