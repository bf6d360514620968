/*
 * Sends the start-match form POST with a stored match ID and player ID, and latches success so
 * later calls do nothing. A SUCCESS response code sets isStartMatchSuccessful and raises
 * OnStartMatchSuccess. A NOT_FOUND code, checked before HTTP success, shows a cancellation message
 * on the scene's Race_Manager and exits after a delay. When offline, the no-internet connect
 * button runs NoInternetConnectCallBack and a delayed recheck, both of which replay the stored IDs
 * through APIforStartMatch. OnDisable cancels pending Invokes and clears the UI retry handlers.
 */
using System;
using System.Collections;
using IxveTo;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

public class StartMatchAPI : BaseApiManager
{
    private const string TAG = "[StartMatchAPI]";

    public static StartMatchAPI Instance { get; private set; }

    /// <summary>
    /// Raised only when the response code is SUCCESS, and cleared of subscribers in OnDestroy.
    /// </summary>
    public event Action OnStartMatchSuccess;

    private string startMatchURL = "gameplay/start-match";

    /// <summary>
    /// The IDs are stored so the retry and connect callbacks can replay the last call without
    /// arguments.
    /// </summary>
    string MatchID;
    string PlayerID;

    /// <summary>
    /// Once true, APIforStartMatch and every retry path that goes through it return without sending
    /// a request.
    /// </summary>
    public bool isStartMatchSuccessful = false;

    private void Awake()
    {
        // The first instance becomes Instance. A duplicate destroys its GameObject.
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    protected override void Start()
    {
        base.Start();
    }

    public void APIforStartMatch(string matchID, string playerID)
    {
        // Guards against sending start-match twice after a success, for example from a late retry.
        if (isStartMatchSuccessful) return;
        
        Debug.Log($"{TAG} APIforStartMatch() called.");
        MatchID = matchID;
        PlayerID = playerID;
        Internal_PerformRequest();
    }

    void Internal_PerformRequest()
    {
        Debug.Log($"{TAG} Performing Request. MatchID → {MatchID} Player ID → {PlayerID}");

        // Offline, no request is made. The no-internet screen's connect button is bound to this
        // class instead.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} ❌ No Internet. UI will handle reconnection.");
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            // The loader is shown before the request is built. The response handler hides it for
            // every state.
            UiManager.Instance.SetLoadingScreen(true);

            HTTPRequest request = HTTPRequest.CreatePost(
                GetApiUrl("v1/", startMatchURL),
                ResponseForAPIforStartMatch
            );

            // The IDs are sent as multipart form fields.
            var formData = new MultipartFormDataStream();
            formData.AddField("match_id", MatchID);
            formData.AddField("player_id", PlayerID);

            request.UploadSettings.UploadStream = formData;

            Debug.Log($"{TAG} Sending HTTP Request...");
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} ❌ Exception: {ex}");
            // An exception only hides the loader. No retry screen is shown and the event is not
            // raised.
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    void ResponseForAPIforStartMatch(HTTPRequest request, HTTPResponse response)
    {
        // Hidden before branching, so every outcome, including logged failures, leaves the loader
        // off.
        UiManager.Instance.SetLoadingScreen(false);

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                // Dig response_code out before any IsSuccess branch.
                string errorCode = null;
                // Parsed inside try so a non-JSON body leaves errorCode null. Because this runs
                // before the status check, an unsuccessful status whose body carries NOT_FOUND
                // still shows the cancellation.
                try
                {
                    if (!string.IsNullOrEmpty(response.DataAsText))
                    {
                        var json = JObject.Parse(response.DataAsText);
                        errorCode = json["response_code"]?.ToString();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[StartMatchAPI] Error reading response_code: {e.Message}");
                }

                // Match not on the server: show the cancelled message and exit.
                if (errorCode == APIResponseCode.NOT_FOUND)
                {
                    Debug.LogWarning($"[StartMatchAPI] ⚠️ Match not found on server. Match cancelled.");
                    StartCoroutine(ShowMatchCancelledAndExit());
                    break;
                }

                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed. StatusCode → {response.StatusCode}");
                    break;
                }

                // The body is parsed again for the success path. Any code other than SUCCESS is
                // only logged.
                var jsonObject = JObject.Parse(response.DataAsText);
                string responseCode = jsonObject["response_code"]?.ToString();

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} 🎉 API SUCCESS");
                    // Latched before the event is raised, so handlers that call APIforStartMatch
                    // again find the guard already set.
                    isStartMatchSuccessful = true;
                    OnStartMatchSuccess?.Invoke();
                }
                else
                {
                    Debug.LogWarning($"{TAG} ⚠ API Error Code → {responseCode}");
                }
                break;

            // These states are only logged. No screen, retry or event follows.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} ❌ Request failed with state: {request.State}");
                break;
        }
    }

    IEnumerator ShowMatchCancelledAndExit()
    {
        UiManager.Instance.SetLoadingScreen(false);

        // If the scene has no Race_Manager, the coroutine ends without a message or an exit.
        Race_Manager race_Manager = FindFirstObjectByType<Race_Manager>();
        if (race_Manager == null) yield break;

        if (race_Manager.loader) race_Manager.loader.SetActive(false);
        race_Manager.congratsPopup.SetActive(false);

        if (race_Manager.commonPanel != null)
        {
            if (race_Manager.commonPanelMessage != null)
            {
                // The message is only set when both the panel and its text field are assigned.
                race_Manager.commonPanelMessage.text = "Match cancelled for some reason, you are moving back.";
            }
            race_Manager.commonPanel.SetActive(true);
        }

        // 3 seconds (realtime, paused-game safe) then the shared exit routine.
        yield return new WaitForSecondsRealtime(3f);
        // Runs after the realtime wait, so a paused game still exits.
        race_Manager.HandleMatchCancelledExit();
    }

    // Timeout screen "Retry" button tap.
    public void ConnectionTimeoutRetryCallBack()
    {
        // Offline, a tap does nothing and the timeout screen stays as it is.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforStartMatch(MatchID, PlayerID);
        }
    }

    // No-internet screen "Connect" button tap.
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforStartMatch(MatchID, PlayerID);
        }
        else
        {
            // The screen is swapped for the loader while the delayed recheck runs.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoke finds the target by name after 0.4 s, so renaming it breaks the recheck without a
        // compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforStartMatch(MatchID, PlayerID);
        }
        else
        {
            // Still offline, so the no-internet screen returns and the loader is hidden.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops a pending delayed recheck so it cannot run while the component is disabled.
        CancelInvoke();
        if (UiManager.Instance != null)
        {
            // Both UI handlers are nulled whichever component installed them, so the buttons stop
            // calling into this object.
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnStartMatchSuccess = null;
        // Cleared only when this is the live instance, so destroying a duplicate does not drop the
        // singleton.
        if (Instance == this) Instance = null;
    }
}
