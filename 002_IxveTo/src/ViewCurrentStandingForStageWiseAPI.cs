/*
 * Loads the stage-wise points summary for a stage by POSTing its stage id as a multipart form. The
 * result is stored in GameData.Instance.getLiveMatchStageWiseDetails, and
 * ViewCurrentStandingsUIScript.InitializeStageWiseData is called. A silent call skips the
 * full-screen loader and, on failure, only resets the view's small loader and tabs. A non-silent
 * call shows the no-internet or connection-timeout screen, and those screens' callbacks resend the
 * request. The lambda carries each request's silent and isAutoRefresh values to the response. The
 * stageID and view fields keep the latest values, which the retries use.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ViewCurrentStandingForStageWiseAPI : BaseApiManager
{
    private const string TAG = "[ViewCurrentStandingForStageWiseAPI]";
    /// <summary>
    /// Set by the first instance to run Awake; a later duplicate destroys its whole GameObject.
    /// </summary>
    public static ViewCurrentStandingForStageWiseAPI Instance { get; private set; }

    /// <summary>
    /// Last stage id requested; the retry and delayed-check callbacks resend with it.
    /// </summary>
    public string stageID;
    /// <summary>
    /// A null caller argument keeps this view and a non-null one replaces it. The success branch
    /// calls it without a null check, so it must be set by then.
    /// </summary>
    public ViewCurrentStandingsUIScript viewCurrentStandingsUIScript;
    /// <summary>
    /// The stage id is sent in the form body, not in this path.
    /// </summary>
    private string viewCurrentStandingForStageWiseAPIURL = "game-play/stage-wise-points-summary";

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
    /// Silent calls suit background refreshes: no full-screen loader, no popups, and isAutoRefresh
    /// is passed to InitializeStageWiseData on success.
    /// </summary>
    public void APIForViewCurrentstandingsForStageWise(string stage_ID, bool silent = false,
                                                      bool isAutoRefresh = false,
                                                      ViewCurrentStandingsUIScript caller = null)
    {
        // Stored before the connectivity check, so a later retry uses this id even if this call
        // returns early.
        stageID = stage_ID;
        if (caller != null)
            viewCurrentStandingsUIScript = caller;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // Tabs are re-enabled on every offline return, silent or not.
            if (viewCurrentStandingsUIScript != null)
                viewCurrentStandingsUIScript.SetTabButtonsInteractable(true);

            // Only non-silent calls show the no-internet screen and register
            // NoInternetConnectCallBack; silent ones log and turn the small loader off.
            if (!silent)
            {
                UiManager.Instance.SetLoadingScreen(false);
                UiManager.Instance.SetNoInternetScreen(true, true);
                UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            }
            else
            {
                Debug.LogWarning($"{TAG} Silent refresh skipped ? no internet");
                if (viewCurrentStandingsUIScript != null)
                    viewCurrentStandingsUIScript.SetSmallViewLoading(false);
            }
            return;
        }

        Debug.Log($"{TAG} ? Internet Available");

        // Exceptions here come only from building or sending; later failures arrive through the
        // callback's request state.
        try
        {
            if (!silent)
                UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v21/", viewCurrentStandingForStageWiseAPIURL);

            // Each request's lambda keeps its own silent and isAutoRefresh values, while the
            // stageID and view fields hold the latest call's values.
            HTTPRequest request = HTTPRequest.CreatePost(url,
                (req, resp) => ResponseForAPIForViewCurrentstandingsForStageWise(req, resp, silent, isAutoRefresh)
            );

            // One form field, stage_id; for stage "7" the body carries stage_id with value 7.
            MultipartFormDataStream formStream = new MultipartFormDataStream();
            formStream.AddField("stage_id", stage_ID);

            Debug.Log("url" + url);
            Debug.Log("TourId" + stage_ID);

            // The form stream must be attached before Send.
            request.UploadSettings.UploadStream = formStream;
            request.Send();
        }
        catch (Exception ex)
        {
            // A send-time exception clears the loaders and re-enables the tabs without showing any
            // popup.
            Debug.LogError($"{TAG} ? Exception while sending request ? {ex}");

            if (!silent)
                UiManager.Instance.SetLoadingScreen(false);

            if (viewCurrentStandingsUIScript != null)
            {
                viewCurrentStandingsUIScript.SetSmallViewLoading(false);
                viewCurrentStandingsUIScript.SetTabButtonsInteractable(true);
            }
        }
    }

    /// <summary>
    /// Unlisted request states fall through the switch without resetting anything.
    /// </summary>
    private void ResponseForAPIForViewCurrentstandingsForStageWise(
        HTTPRequest request,
        HTTPResponse response,
        bool silent,
        bool isAutoRefresh = false)
    {
        Debug.Log("[ViewCurrentStandingForStageWiseAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[ViewCurrentStandingForStageWiseAPI] Request Finished");

                // A finished request with a non-success HTTP status skips parsing and goes
                // straight to HandleFailure.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[ViewCurrentStandingForStageWiseAPI] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"{TAG} Message ? {response.Message}");
                    Debug.LogWarning($"{TAG} Body ? {response.DataAsText}");

                    HandleFailure(silent);
                    return;
                }

                // Parse throws on a body that is not valid JSON, and nothing in this callback
                // catches it.
                JObject jsonResponseObject = JObject.Parse(response.DataAsText);
                // An absent response_code becomes null instead of throwing, and the code is
                // compared as a string.
                string apiResponseCode = jsonResponseObject["response_code"]?.ToString();

                Debug.Log("[ViewCurrentStandingForStageWiseAPI] ? HTTP Success");
                Debug.Log($"{TAG} Raw Response ? {response.DataAsText}");
                Debug.Log($"{TAG} Response Code ? {apiResponseCode}");

                if (apiResponseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} ?? API SUCCESS");
                    // Replaces any earlier stage-wise data before the view is called with this
                    // request's flags.
                    GameData.Instance.getLiveMatchStageWiseDetails =
                        jsonResponseObject.ToObject<GameData.GetLiveMatchStageWiseDetails>();

                    viewCurrentStandingsUIScript.InitializeStageWiseData(silent, isAutoRefresh);
                }
                else
                {
                    Debug.LogWarning($"[ViewCurrentStandingForStageWiseAPI] ? API Error Code ? {apiResponseCode}");
                    HandleFailure(silent);
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError("[ViewCurrentStandingForStageWiseAPI] ? Request ERROR");
                HandleFailure(silent);
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[ViewCurrentStandingForStageWiseAPI] ? Request ABORTED");
                HandleFailure(silent);
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[ViewCurrentStandingForStageWiseAPI] ? Connection TIMEOUT");
                HandleFailure(silent);
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[ViewCurrentStandingForStageWiseAPI] ? Processing TIMEOUT");
                HandleFailure(silent);
                break;
        }
    }

    /// <summary>
    /// The small loader and tabs are reset for every failure. A silent failure stops here, and a
    /// non-silent one also hides the full-screen loader and shows the timeout popup.
    /// </summary>
    private void HandleFailure(bool silent)
    {
        if (viewCurrentStandingsUIScript != null)
        {
            viewCurrentStandingsUIScript.SetSmallViewLoading(false);
            viewCurrentStandingsUIScript.SetTabButtonsInteractable(true);
        }

        if (silent)
        {
            Debug.LogWarning($"{TAG} Silent refresh failed ? will retry on next auto-refresh tick");
            return;
        }
        HandleNoResponse();
    }

    private void HandleNoResponse()
    {
        // Hides the full-screen loader that a non-silent request showed, before the popup appears.
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[ViewCurrentStandingForStageWiseAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces any earlier retry action, so the popup's button reruns this request.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[ViewCurrentStandingForStageWiseAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewCurrentStandingForStageWiseAPI] Internet Restored ? Retrying API");

            // The timeout screen is closed with both values of its second flag before the request
            // is resent.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // The resend is non-silent with a null caller, so the current view is kept.
            APIForViewCurrentstandingsForStageWise(stageID,
                                                   false, false, null);
        }
        else
        {
            Debug.LogWarning("[ViewCurrentStandingForStageWiseAPI] Internet Still Not Available");
            // Still offline: the timeout screen stays up and the retry action stays the same.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[ViewCurrentStandingForStageWiseAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewCurrentStandingForStageWiseAPI] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForViewCurrentstandingsForStageWise(stageID,
                                                   false, false, null);
        }
        else
        {
            Debug.LogWarning("[ViewCurrentStandingForStageWiseAPI] Internet Still Not Available");

            // Still offline: the screen is hidden and the loader is shown while
            // CheckInternetWithDelay waits 0.4 seconds before checking again.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[ViewCurrentStandingForStageWiseAPI] Checking Internet after delay (0.4s)");
        // Invoke runs the callback once after 0.4 seconds; nameof keeps the method name in step.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Updates the screens and resends the request once the connection is back.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[ViewCurrentStandingForStageWiseAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewCurrentStandingForStageWiseAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            // Non-silent, so the resend repeats its own connectivity check and shows the loader.
            APIForViewCurrentstandingsForStageWise(stageID,
                                                   false, false, null);
        }
        else
        {
            Debug.LogWarning("[ViewCurrentStandingForStageWiseAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Also hides the full-screen loader shown during the wait; no further check is
            // scheduled here.
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
