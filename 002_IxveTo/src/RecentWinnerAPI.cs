/*
 * Fetches the latest tournament winners with an uncached GET and feeds them to the recent-winners
 * UI. APIForGetLatestWinners checks connectivity first. Without it, the no-data panel and the
 * no-internet screen are shown, and NoInternetConnectCallBack is parked as UiManager's retry.
 * ResponseForLatestWinners switches on the request state. On Finished it checks the HTTP status
 * and then response_code: parsed data goes to LoadLatestWinners on success, and every other case
 * shows no-data. The two timeout states also open the connection-timeout popup. Its retry
 * re-checks connectivity before calling the API again. OnDisable clears the shared UiManager
 * actions and any pending Invokes.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class RecentWinnerAPI : BaseApiManager
{
    // ================= TAG =================
    private const string TAG = "[RecentWinnerAPI]";

    /// <summary>
    /// Relative path combined with the version segment by GetApiUrl in APIForGetLatestWinners.
    /// </summary>
    private string latestWinnersUrl = "organizer/tournament/latest-winners";
    /// <summary>
    /// Every use is null-checked, so requests still run without it but nothing is displayed.
    /// </summary>
    public RecentWinnersUIScripts recentWinnersUIScript;

    // ================= SINGLETON =================
    public static RecentWinnerAPI Instance { get; private set; }


    // ================= INIT =================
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

    protected override void OnDisable()
    {        
        base.OnDisable();
        CancelInvoke();
        
        // The null check skips this when UiManager.Instance is null. These action fields live on
        // the shared UiManager, so clearing them also drops actions set there by other components.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }




    #region RecentWinner API
    // ================= API CALL =================
    public void APIForGetLatestWinners()
    {
        // Without connectivity no request is made. The no-data panel stays visible until a retry
        // through NoInternetConnectCallBack succeeds.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            if (recentWinnersUIScript != null) recentWinnersUIScript.noDataObj.SetActive(true);

            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = new Action(NoInternetConnectCallBack);
            return;
        }

        try
        {

            // The version segment and endpoint path are joined by GetApiUrl from the base class.
            string baseUrl = GetApiUrl("v21/", latestWinnersUrl);
            Debug.Log($"[RecentWinnerAPI] Fetching latest winners from: {baseUrl}");

            HTTPRequest request = HTTPRequest.CreateGet(baseUrl, ResponseForLatestWinners);

            // Disable Caching
            request.DownloadSettings.DisableCache = true;
            // The library's cache flag and these no-cache headers together stop a stored winners
            // list from being returned in place of a fresh one.
            request.SetHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            request.SetHeader("Pragma", "no-cache");
            request.SetHeader("Expires", "0");

            request.Send();
        }
        catch (Exception ex)
        {
            // Only exceptions thrown while building or sending the request are caught here.
            // Failures after sending arrive in the callback as request states.
            Debug.LogError($"{TAG} Exception: {ex}");
            if (recentWinnersUIScript != null) recentWinnersUIScript.noDataObj.SetActive(true);
        }
    }


    // ================= API RESPONSE =================
    private void ResponseForLatestWinners(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[RecentWinnerAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        // Every branch hides the loader and shows no-data unless winners load. Only the two
        // timeout branches also raise the retry popup. States with no case here leave the UI
        // unchanged.
        switch (request.State)
        {
            // ================= SUCCESS =================
            case HTTPRequestStates.Finished:
                Debug.Log("[RecentWinnerAPI] Request Finished");

                // Here the HTTP status is checked before parsing. On failure the loader is hidden
                // and no-data is shown.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[RecentWinnerAPI] HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[RecentWinnerAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[RecentWinnerAPI] Body ? {response.DataAsText}");
                    
                    if (recentWinnersUIScript != null) recentWinnersUIScript.loaderObj.SetActive(false);
                    if (recentWinnersUIScript != null) recentWinnersUIScript.noDataObj.SetActive(true);
                    return;
                }

                Debug.Log("[RecentWinnerAPI] HTTP Success");
                Debug.Log($"[RecentWinnerAPI] Raw Response ? {response.DataAsText}");

                JObject json = JObject.Parse(response.DataAsText);

                string responseCode = json["response_code"]?.ToString();

                Debug.Log($"[RecentWinnerAPI] Response Code ? {responseCode}");

                // response_code is compared as a string, so a missing field (null) lands in the
                // final error branch.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[RecentWinnerAPI] API SUCCESS");

                    // The whole JSON object is mapped onto the listing type, and only its data
                    // member is passed to the UI.
                    var winnerResponse =
                        json.ToObject<GameData.RecentWinnerListingResponse>();

                    if (recentWinnersUIScript != null)
                    {
                        recentWinnersUIScript.loaderObj.SetActive(false);
                        recentWinnersUIScript.LoadLatestWinners(winnerResponse.data);
                    }


                }
                else if (responseCode == "NO_DATA" || responseCode == "NOT_FOUND")
                {
                    // NO_DATA and NOT_FOUND count as an expected empty result: the empty panel is
                    // shown and only an info log is written.
                    Debug.Log("[RecentWinnerAPI] NO DATA FOUND");

                    if (recentWinnersUIScript != null)
                    {
                        recentWinnersUIScript.loaderObj.SetActive(false);
                        recentWinnersUIScript.noDataObj.SetActive(true);
                    }

                }
                else
                {
                    // Any other code shows the same empty panel but is logged as a warning.
                    Debug.LogWarning($"[RecentWinnerAPI] API Error Code ? {responseCode}");

                    if (recentWinnersUIScript != null)
                    {
                        recentWinnersUIScript.loaderObj.SetActive(false);
                        recentWinnersUIScript.noDataObj.SetActive(true);
                    }
                }

                break;


            // ================= ERROR =================
            case HTTPRequestStates.Error:

                Debug.LogError("[RecentWinnerAPI] Request ERROR");

                if (recentWinnersUIScript != null)
                {
                    recentWinnersUIScript.loaderObj.SetActive(false);
                    recentWinnersUIScript.noDataObj.SetActive(true);
                }

                break;


            // ================= ABORTED =================
            case HTTPRequestStates.Aborted:

                Debug.LogWarning("[RecentWinnerAPI] Request ABORTED");

                if (recentWinnersUIScript != null)
                {
                    recentWinnersUIScript.loaderObj.SetActive(false);
                    recentWinnersUIScript.noDataObj.SetActive(true);
                }

                break;


            // ================= CONNECTION TIMEOUT =================
            case HTTPRequestStates.ConnectionTimedOut:

                Debug.LogError("[RecentWinnerAPI] Connection TIMEOUT");

                if (recentWinnersUIScript != null)
                {
                    recentWinnersUIScript.loaderObj.SetActive(false);
                    recentWinnersUIScript.noDataObj.SetActive(true);
                }

                // A connection timeout also offers a retry, whereas Error and Aborted only show
                // no-data.
                EnableNoResponsePopup();
                break;


            // ================= PROCESSING TIMEOUT =================
            case HTTPRequestStates.TimedOut:

                Debug.LogError("[RecentWinnerAPI] Processing TIMEOUT");

                if (recentWinnersUIScript != null)
                {
                    recentWinnersUIScript.loaderObj.SetActive(false);
                    recentWinnersUIScript.noDataObj.SetActive(true);
                }

                EnableNoResponsePopup();
                break;
        }
    }
    #endregion

    #region Common No Response Methods


    public void EnableNoResponsePopup()
    {
        Debug.Log("[RecentWinnerAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces whatever retry action UiManager held with ConnectionTimeoutRetryCallBack.
        UiManager.Instance.connectionTimeoutRetryAction = new Action(ConnectionTimeoutRetryCallBack);
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[RecentWinnerAPI] Retry Button Clicked");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[RecentWinnerAPI] Internet Restored - Retrying API");
            // The timeout screen is closed with both values of its second argument before the
            // request is sent again.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIForGetLatestWinners();
        }
        else
        {
            Debug.LogWarning("[RecentWinnerAPI] Internet Still Not Available");
            // Still offline: the timeout screen is shown again and no request is made.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[RecentWinnerAPI] NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[RecentWinnerAPI] Internet Available - Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForGetLatestWinners();
        }
        else
        {
            Debug.LogWarning("[RecentWinnerAPI] Internet Still Not Available");
            // Closes the no-internet screen and shows no-data, then schedules a second check 0.4 s
            // later that reopens the screen if the connection is still down.
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (recentWinnersUIScript != null)
            {
                recentWinnersUIScript.noDataObj.SetActive(true);
            }
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[RecentWinnerAPI] Checking Internet after delay (0.4s)");
        // Invoke by method name on this MonoBehaviour. CancelInvoke in OnDisable drops the pending
        // call if the component is disabled within the 0.4 s.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[RecentWinnerAPI] Delay Callback");
        // This delayed check only toggles the no-internet screen. It does not resend the request,
        // even when the connection is back.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[RecentWinnerAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
        }
        else
        {
            Debug.LogWarning("[RecentWinnerAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
        }
    }
    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the static only when it still points at this object, so a destroyed duplicate
        // leaves the live instance registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }


}
