/*
 * Sends a race progress payload to the match result route as a JSON POST. When the server confirms
 * it, the lap it covers is marked as synced on the scene's Race_Manager. A response_code of
 * NOT_FOUND is treated as a cancelled match: a message panel shows for three seconds before
 * Race_Manager handles the exit. Missing connectivity and transport failures open UiManager
 * screens whose retry handlers resend status_payload. API error codes and failed HTTP statuses are
 * only logged.
 */
using Best.HTTP;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using UnityEngine;

using IxveTo;

public class PlayerProgressUpdateAPI : BaseApiManager
{
    const string TAG = "[PlayerProgressUpdateAPI]";
    /// <summary>
    /// Overwritten by each call. Both the retry handlers and the lap syncing read it at response
    /// time, so replacing it before a response arrives changes which lap gets marked.
    /// </summary>
    public RaceProgressPayload status_payload;
    string playerProgressUpdateAPIURL = "gameplay/match/result";

    public static PlayerProgressUpdateAPI Instance
    {
        get; private set;
    }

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

    public void APIforPlayerProgressUpdate(RaceProgressPayload payload)
    {
        Debug.Log("[PlayerProgressUpdateAPI] APIforPlayerProgressUpdate() called");
        status_payload = payload;
        Internal_PerformRequest();
    }



    void Internal_PerformRequest()
    {
        // Log the JSON payload to verify the data before sending it off.
        Debug.Log($"{TAG} Status Payload:\n{JsonUtility.ToJson(status_payload, true)}");

        // Offline: the no-internet screen's button is wired to NoInternetConnectCallBack, which
        // resends the stored payload.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} ❌ No Internet. UI will handle reconnection.");
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            UiManager.Instance.SetNoInternetScreen(true, true);
            return;
        }

        try
        {
            UiManager.Instance.SetLoadingScreen(true);
            string url = GetApiUrl("v1/", playerProgressUpdateAPIURL);
            var req = HTTPRequest.CreatePost(url, ResponseCallback);
            // The body is serialized from status_payload by the upload stream, not taken from the
            // logged string.
            req.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<RaceProgressPayload>(status_payload);
            req.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} ❌ Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        // Loading is hidden first, on every outcome, so the branches below do not repeat it.
        UiManager.Instance.SetLoadingScreen(false);
        Debug.Log($"{TAG} Response Callback Triggered | State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                // ================== Parse Response Code FIRST ==================
                string responseCode = null;
                try
                {
                    // An empty body or an unparseable one leaves responseCode null, and handling
                    // falls through to the HTTP status checks.
                    if (!string.IsNullOrEmpty(response.DataAsText))
                    {
                        responseCode = JObject.Parse(response.DataAsText)["response_code"]?.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"{TAG} Error reading response_code: {ex.Message}");
                }

                // ================== HANDLE MATCH CANCELLED FIRST ==================
                if (responseCode == APIResponseCode.NOT_FOUND)
                {
                    Debug.LogWarning($"{TAG} ⚠️ Match not found on server. Match cancelled.");
                    // This check comes before the HTTP status check, so it applies even when the
                    // server sends an error status with that code. The return skips the success
                    // path.
                    StartCoroutine(ShowMatchCancelledAndExit());
                    return;  // 🔥 STOP HERE → DO NOT ALLOW SUCCESS
                }

                // ================== Normal Success Handling ==================
                if (response.IsSuccess)
                {
                    // When the earlier parse succeeded, rc holds the same value as responseCode.
                    string rc = JObject.Parse(response.DataAsText)["response_code"]?.ToString();

                    if (rc == APIResponseCode.SUCCESS)
                    {
                        Debug.Log($"{TAG} 🎉 SUCCESS.");

                        var raceManager = FindFirstObjectByType<Race_Manager>();
                        if (raceManager != null)
                        {
                            // The lap number is the count of lap entries sent. For example, a
                            // payload with 3 lap_details entries marks lap 3 as synced. With no
                            // Race_Manager in the scene, nothing is marked.
                            int lapNumber = status_payload.lap_details.Count;
                            raceManager.MarkLapAsSynced(lapNumber);
                        }
                    }
                    else
                    {
                        // Codes other than SUCCESS and NOT_FOUND are only logged: no popup opens
                        // and MarkLapAsSynced is not called.
                        Debug.LogWarning($"{TAG} ⚠ API Error: {rc}");
                    }
                }
                else
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode} {response.Message}");
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                // Failed requests are logged and open the retry popup so the same result can be
                // resent.
                Debug.LogError($"{TAG} ❌ Request failed with state: {request.State}");
                HandleNoResponse();
                break;
        }
    }




    /// <summary>
    /// Stops at once if the scene has no Race_Manager. Otherwise it hides the loader and congrats
    /// popup, shows the common panel with a fixed message, and exits after the wait.
    /// </summary>
    private IEnumerator ShowMatchCancelledAndExit()
    {
        UiManager.Instance.SetLoadingScreen(false);
        var raceManager = FindFirstObjectByType<Race_Manager>();
        if (raceManager == null) yield break;

        // Unity's object truth test skips a loader that is unassigned or destroyed.
        if (raceManager.loader) raceManager.loader.SetActive(false);
        raceManager.congratsPopup.SetActive(false);

        if (raceManager.commonPanel != null)
        {
            if (raceManager.commonPanelMessage != null)
                raceManager.commonPanelMessage.text = "Match cancelled for some reason, you are moving back.";
            raceManager.commonPanel.SetActive(true);
        }

        // A real-time wait, so the three seconds pass even while Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(3f);
        raceManager.HandleMatchCancelledExit();
    }



    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[PlayerProgressUpdateAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces whatever retry action UiManager held, so the popup's button resends this
        // class's payload.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[PlayerProgressUpdateAPI] Retry Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            // Resends through the public entry point, which stores the payload again and repeats
            // the internet check.
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforPlayerProgressUpdate(status_payload);
            return;
        }

        UiManager.Instance.SetConnectionTimeoutScreen(true, true);
    }

    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforPlayerProgressUpdate(status_payload);
        }
        else
        {
            // The no-internet screen is swapped for the loading screen during the 0.4-second
            // delayed recheck.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// One delayed check per button press. Online, it resends; offline, it restores the no-internet
    /// screen and hides loading.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforPlayerProgressUpdate(status_payload);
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
        // Cancels a pending delayed recheck and clears both UiManager retry slots, including any
        // set by another API.
        CancelInvoke();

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
            Instance = null;
        }
    }
}
