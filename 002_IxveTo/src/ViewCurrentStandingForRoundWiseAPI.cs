/*
 * Loads per-round standings for a stage by POSTing its stage id as a multipart form. The result is
 * stored in GameData.Instance.getLiveMatchRoundWiseDetails, and ViewCurrentStandingsUIScript is
 * asked to show it. The silent flag separates two kinds of load. Non-silent loads use the
 * full-screen loader and the retry popups. Silent loads only reset the view's small loader and tab
 * buttons, and log on failure. Each request's silent and isAutoRefresh values are captured by its
 * response lambda and passed to the view. stageID and viewCurrentStandingsUIScript keep the latest
 * call's values, which the retry callbacks reuse to resend non-silently.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ViewCurrentStandingForRoundWiseAPI : BaseApiManager
{
    private const string TAG = "[ViewCurrentStandingForRoundWiseAPI]";
    /// <summary>
    /// Set by the first instance to run Awake; a later duplicate destroys its whole GameObject.
    /// </summary>
    public static ViewCurrentStandingForRoundWiseAPI Instance { get; private set; }

    /// <summary>
    /// Last stage id requested; the retry and delayed-check callbacks resend with it, so an earlier
    /// call must have set it.
    /// </summary>
    public string stageID;
    /// <summary>
    /// A non-null caller argument replaces this and a null one keeps it, which is how retries reach
    /// the same view. The success branch calls it without a null check.
    /// </summary>
    public ViewCurrentStandingsUIScript viewCurrentStandingsUIScript;
    /// <summary>
    /// No id in the path; the stage id travels in the form body.
    /// </summary>
    private string viewCurrentStandingForRoundWiseAPIURL = "game-play/rounds-qualifiers";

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
    /// With silent and isAutoRefresh both true, no full-screen loader or popup appears, and both
    /// flags reach InitializeRoundsData on success.
    /// </summary>
    public void APIForViewCurrentstandingsForRoundWise(string stage_ID, bool silent = false,
                                                      bool isAutoRefresh = false,
                                                      ViewCurrentStandingsUIScript caller = null)
    {
        // Stored before the connectivity check, so a retry from the no-internet screen uses this
        // id.
        stageID = stage_ID;
        if (caller != null)
            viewCurrentStandingsUIScript = caller;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // Tabs are re-enabled on every offline return, silent or not.
            if (viewCurrentStandingsUIScript != null)
                viewCurrentStandingsUIScript.SetTabButtonsInteractable(true);

            // Only non-silent calls switch to the no-internet screen and register
            // NoInternetConnectCallBack; silent ones log and stop the small loader.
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

        // The try covers only building and sending; failures after Send come back through
        // request.State in the callback.
        try
        {
            if (!silent)
                UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v21/", viewCurrentStandingForRoundWiseAPIURL);

            // The lambda captures this call's flags, so overlapping requests each report with
            // their own silent and isAutoRefresh values. stageID and the view field are shared and
            // hold the latest call's values.
            HTTPRequest request = HTTPRequest.CreatePost(url,
                (req, resp) => ResponseForAPIForViewCurrentstandingsForRoundWise(req, resp, silent, isAutoRefresh)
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
            // A send-time exception clears the loaders and re-enables the tabs, but no popup
            // appears, even for a non-silent call.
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
    /// Only a finished request with HTTP success and a SUCCESS response_code reaches the view; each
    /// other listed state goes through HandleFailure, and unlisted states do nothing.
    /// </summary>
    private void ResponseForAPIForViewCurrentstandingsForRoundWise(
        HTTPRequest request,
        HTTPResponse response,
        bool silent,
        bool isAutoRefresh = false)
    {
        Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Request Finished");

                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[ViewCurrentStandingForRoundWiseAPI] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"{TAG} Message ? {response.Message}");
                    Debug.LogWarning($"{TAG} Body ? {response.DataAsText}");

                    HandleFailure(silent);
                    return;
                }

                // Parse throws on a body that is not valid JSON, and nothing in this callback
                // catches it.
                JObject jsonResponseObject = JObject.Parse(response.DataAsText);
                // An absent response_code becomes null instead of throwing.
                string apiResponseCode = jsonResponseObject["response_code"]?.ToString();

                Debug.Log("[ViewCurrentStandingForRoundWiseAPI] ? HTTP Success");
                Debug.Log($"{TAG} Raw Response ? {response.DataAsText}");
                Debug.Log($"{TAG} Response Code ? {apiResponseCode}");

                if (apiResponseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} ?? API SUCCESS");
                    // Replaces any earlier round-wise data before InitializeRoundsData is called
                    // with this request's own flags.
                    GameData.Instance.getLiveMatchRoundWiseDetails =
                        jsonResponseObject.ToObject<GameData.GetLiveMatchRoundWiseDetails>();

                    // Requires viewCurrentStandingsUIScript to be non-null when a successful
                    // response arrives.
                    viewCurrentStandingsUIScript.InitializeRoundsData(silent, isAutoRefresh);
                }
                else
                {
                    Debug.LogWarning($"[ViewCurrentStandingForRoundWiseAPI] ? API Error Code ? {apiResponseCode}");
                    HandleFailure(silent);
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError("[ViewCurrentStandingForRoundWiseAPI] ? Request ERROR");
                HandleFailure(silent);
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[ViewCurrentStandingForRoundWiseAPI] ? Request ABORTED");
                HandleFailure(silent);
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[ViewCurrentStandingForRoundWiseAPI] ? Connection TIMEOUT");
                HandleFailure(silent);
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[ViewCurrentStandingForRoundWiseAPI] ? Processing TIMEOUT");
                HandleFailure(silent);
                break;
        }
    }

    /// <summary>
    /// Every failure resets the small loader and re-enables the tabs. Only non-silent requests go
    /// on to the timeout popup; for example, a silent refresh that times out just logs and returns.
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
        // The full-screen loader was shown by a non-silent request, so it is hidden before the
        // popup appears.
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces any earlier retry action, so the popup's retry button reruns this request.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Internet Restored ? Retrying API");

            // Both values of the second flag are used to close the timeout screen before the
            // request is resent.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // The resend is non-silent with a null caller, so the current view field is kept.
            APIForViewCurrentstandingsForRoundWise(stageID,
                                                   false, false, null);
        }
        else
        {
            Debug.LogWarning("[ViewCurrentStandingForRoundWiseAPI] Internet Still Not Available");
            // Still offline: the timeout screen stays up and the retry action is unchanged.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[ViewCurrentStandingForRoundWiseAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForViewCurrentstandingsForRoundWise(stageID,
                                                   false, false, null);
        }
        else
        {
            Debug.LogWarning("[ViewCurrentStandingForRoundWiseAPI] Internet Still Not Available");

            // Still offline: the screen is hidden and the full-screen loader is shown for 0.4
            // seconds. After that, CheckInternetWithDelayCallBack either resends or restores the
            // screen.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Checking Internet after delay (0.4s)");
        // Invoke schedules the method by name once; nameof keeps the name in step with the method.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Hides the loader only when the connection is still down; when it is back it closes the
    /// screen and resends the request, which handles the loader from then on.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewCurrentStandingForRoundWiseAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            // APIForViewCurrentstandingsForRoundWise repeats the connectivity check and shows the
            // loader again because silent is false.
            APIForViewCurrentstandingsForRoundWise(stageID,
                                                   false, false, null);
        }
        else
        {
            Debug.LogWarning("[ViewCurrentStandingForRoundWiseAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Hides the loader that NoInternetConnectCallBack showed for the wait; no further
            // check is scheduled here.
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
