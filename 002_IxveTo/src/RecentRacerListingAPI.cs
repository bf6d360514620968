/*
 * Fetches a player's recent race matches from the server and hands them to a listing UI.
 * APIForRecentRacerListingAPI checks connectivity, shows the listing's own loading screen and
 * posts the user id as a multipart form. The response callback stores the parsed result in
 * GameData and asks the UI to build the list, or sends failures to a connection-timeout popup. The
 * retry methods are wired into the UI manager's popups and resend using the user id stored by the
 * last call, so a retry always repeats the most recent request.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecentRacerListingAPI : BaseApiManager
{
    private const string TAG = "[RecentRacerListingAPI]";

    /// <summary>
    /// Stored on every call so the retry callbacks, which take no arguments, can resend the same
    /// request.
    /// </summary>
    private string UserID;

    private string recentRacerListingAPIURL = "player/recent-player-matches";
    public RecentRacersListingUIScript recentRacersListingUI;

    public static RecentRacerListingAPI Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes the shared one; any later copy destroys its whole
    /// GameObject, not just this component.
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

    public void APIForRecentRacerListingAPI(string userId)
    {
        UserID = userId;

        // When offline, no request is made: both loading indicators are hidden, the no-internet
        // screen is shown and its action is pointed at NoInternetConnectCallBack, which drives the
        // retry.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            recentRacersListingUI.loadingScreen.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log($"{TAG} ✔ Internet Available");

        try
        {
            recentRacersListingUI.loadingScreen.SetActive(true);
            // The base class builds the endpoint under the v21/ prefix; the user id goes in the
            // form field user_id.
            string url = BaseApiManager.GetApiUrl("v21/", recentRacerListingAPIURL);

            // The callback does not run here; it fires once the request ends, so the loading
            // screen stays on until then.
            var request = HTTPRequest.CreatePost(url, ResponseForAPIForRecentRacerListingAPI);

            MultipartFormDataStream FormStreamData = new MultipartFormDataStream();
            FormStreamData.AddField("user_id", userId);

            Debug.Log("url" + url);
            Debug.Log("user_id" + userId);

            request.UploadSettings.UploadStream = FormStreamData;
            request.Send();
        }
        catch (Exception e)
        {
            // Only exceptions while building or sending are caught here; failures after sending
            // arrive through the callback's request state instead.
            Debug.LogError($"{TAG} ❌ Exception while sending request → {e}");
            recentRacersListingUI.loadingScreen.SetActive(false);
        }
    }

    private void ResponseForAPIForRecentRacerListingAPI(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"[RecentRacerListingAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State → {request.State}");

        // Only the five listed states are handled; any other state passes through the switch with
        // no UI change.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log($"[RecentRacerListingAPI] Request Finished");

                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"[RecentRacerListingAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode → {response.StatusCode}");
                    Debug.LogWarning($"[RecentRacerListingAPI] Message → {response.Message}");
                    Debug.LogWarning($"[RecentRacerListingAPI] Body → {response.DataAsText}");
                    recentRacersListingUI.loadingScreen.SetActive(false);
                    HandleNoResponse();
                    return;
                }

                // Parsed after the HTTP status check, so a non-JSON error body reaches the
                // failure branch instead of throwing here.
                JObject json = JObject.Parse(response.DataAsText);
                // JToken.ToString turns both a numeric and a string response_code into plain text,
                // so either form is compared as text against APIResponseCode.SUCCESS; a missing
                // key leaves responseCode null.
                string responseCode = json["response_code"]?.ToString();

                Debug.Log($"[RecentRacerListingAPI] ✔ HTTP Success");
                Debug.Log($"[RecentRacerListingAPI] Raw Response → {response.DataAsText}");
                Debug.Log($"[RecentRacerListingAPI] Response Code → {responseCode}");

                // The parsed object replaces the earlier GameData entry before the UI is told to
                // read it, so InitializeRecentRacerlistData must come after this assignment; this
                // branch does not hide the loading screen itself.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    GameData.Instance.recentRacersListingResponse = json.ToObject<GameData.RecentRacersListingResponse>();

                    Debug.Log($"[RecentRacerListingAPI] ✅ API SUCCESS");

                    recentRacersListingUI.InitializeRecentRacerlistData();
                }
                else
                {
                    Debug.LogWarning($"[RecentRacerListingAPI] ❌ API Error Code → {responseCode}");
                    recentRacersListingUI.loadingScreen.SetActive(false);
                    HandleNoResponse();
                }
                break;
            // Error, abort and both kinds of timeout all end in the same timeout popup with a
            // retry button.
            case HTTPRequestStates.Error:
                Debug.LogError($"[RecentRacerListingAPI] ❌ Request ERROR");
                HandleNoResponse();
                break;
            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"[RecentRacerListingAPI] ❌ Request ABORTED");
                HandleNoResponse();
                break;
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"[RecentRacerListingAPI] ❌ Connection TIMEOUT");
                HandleNoResponse();
                break;
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"[RecentRacerListingAPI] ❌ Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Shared failure path: hides the listing's loading screen, then shows the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        recentRacersListingUI.loadingScreen.SetActive(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"[RecentRacerListingAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces whatever retry action the UI manager held, so the popup's retry button calls
        // back into this instance.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"[RecentRacerListingAPI] Retry Button Clicked");

        // Connectivity is checked again before resending; if still offline the popup stays up and
        // nothing is sent.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RecentRacerListingAPI] Internet Restored → Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIForRecentRacerListingAPI(UserID);
        }
        else
        {
            Debug.LogWarning($"[RecentRacerListingAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log($"[RecentRacerListingAPI] NoInternetConnectCallBack triggered");

        // A retry from the no-internet screen resends at once if the connection is back, using the
        // stored UserID.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RecentRacerListingAPI] Internet Available → Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIForRecentRacerListingAPI(UserID);
        }
        else
        {
            Debug.LogWarning($"[RecentRacerListingAPI] Internet Still Not Available");
            // Still offline: the no-internet screen is closed and the loading screen shown while
            // one delayed check runs 0.4 seconds later.
            UiManager.Instance.SetNoInternetScreen(false, true);
            recentRacersListingUI.loadingScreen.SetActive(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log($"[RecentRacerListingAPI] Checking Internet after delay (0.4s)");
        // Invoke finds the method by its name on this MonoBehaviour, and nameof keeps that name in
        // step if the method is renamed.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Restored connectivity closes the screen here and resends the request.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"[RecentRacerListingAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RecentRacerListingAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForRecentRacerListingAPI(UserID);
        }
        else
        {
            Debug.LogWarning($"[RecentRacerListingAPI] Internet Still Not Available");
            // Still offline: the no-internet screen is reopened and the loading screen hidden; the
            // screen's action is not reassigned here, so it keeps whatever the UI manager last
            // held.
            UiManager.Instance.SetNoInternetScreen(true, true);
            recentRacersListingUI.loadingScreen.SetActive(false);
        }
    }
}
