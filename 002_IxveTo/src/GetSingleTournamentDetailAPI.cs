/*
 * Loads one tournament's details with a multipart POST of tournament_id and user_id to the v2
 * tournament-view endpoint. It stores the parsed reply in
 * GameData.Instance.getSingleTournamentListingDetails and passes it to whichever screen or popup
 * is open. The open view decides which loader is shown or hidden, through one four-step chain
 * where the first match wins: view-result screen, register-success popup, notify-me popup, then
 * single-tournament details screen. That chain is repeated when sending, on failure, on exceptions
 * and during retries. TournamentID keeps the last requested id, so the timeout popup and the
 * no-internet screen, which call back through UiManager action fields, can send it again.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using Newtonsoft.Json;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using static GameData;


public class GetSingleTournamentDetailAPI : BaseApiManager
{
    #region -- SINGLETON --

    public static GetSingleTournamentDetailAPI Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes Instance. Later copies destroy their whole GameObject, so
    /// only one handler receives the retry callbacks.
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

    #endregion
    private const string TAG = "[GetSingleTournamentListAPI]";

    /// <summary>
    /// Last id passed to APIForGetSingleTournamentDetail. It is written before the connectivity
    /// check, so both offline and timeout retries send it again.
    /// </summary>
    string TournamentID;
    /// <summary>
    /// Initialized with the new data when the single-tournament details screen is active.
    /// </summary>
    public SingleTournamentDetailScreenUIScript singleTournamentListUIScript;

    /// <summary>
    /// Initialized on the view-result screen when neither session flag sends the response to a
    /// popup.
    /// </summary>
    public SingleTournamentDetailScreenUIScript viewResultSingleTournamentListUIScript;

    public NotifyMePopup notifyPopupUIScript;

    public TournamentSuccessPopup tournamentSuccessPopupUIScript;

    public ViewResultScript viewResultScript;

    private string getSingleTournamentListURL = "organizer/tournament-view";

    protected override void Start()
    {
        base.Start();
    }
    #region -- API CALL --

    /// <summary>
    /// Every call reads the session user id and sends it with the tournament id in the form body,
    /// not in the URL. A loader is turned on only when one of the four known views is active; from
    /// any other screen the request goes out with no loader. The response is handled later in
    /// ResponseForAPIforGetSingleTournamentDetail.
    /// </summary>
    public void APIForGetSingleTournamentDetail(string tournamentID)
    {
        TournamentID = tournamentID;
        string userID = GameSessionManager.Instance.userID;
        
        
        // When offline, the active view's loader is hidden and the no-internet screen takes over,
        // with NoInternetConnectCallBack as its retry action. No request is built in this case.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                // On the view-result screen both of its loaders are turned off here, while the
                // send path below only turns on loaderViewInfoResults.
                viewResultScript.loader.SetActive(false);
                viewResultScript.loaderViewInfoResults.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
            {
                tournamentSuccessPopupUIScript.loadingScreen.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
            {
                notifyPopupUIScript.loadingBar.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
            {
                UiManager.Instance.SetLoadingScreen(false);
            }

            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log("[GetSingleTournamentListAPI] ? Internet Available");

        try
        {
            // The outer condition is true exactly when one inner branch matches, and the inner
            // else-if chain picks the one loader to show, in the same priority order used for
            // hiding. Example: with the view-result screen and the notify-me popup both active,
            // only loaderViewInfoResults is shown.
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen) ||
                NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup) ||
                NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen) ||
                NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
            {
                if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                {
                    Debug.Log("Enable Loader");
                    viewResultScript.loaderViewInfoResults.SetActive(true);
                }
                else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
                {
                    tournamentSuccessPopupUIScript.loadingScreen.SetActive(true);
                }
                else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
                {
                    notifyPopupUIScript.loadingBar.SetActive(true);
                }
                else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
                {
                    UiManager.Instance.SetLoadingScreen(true);
                }
                
            }


            var request = new HTTPRequest(
                new Uri(BaseApiManager.GetApiUrl("v2/", getSingleTournamentListURL)),
                HTTPMethods.Post,
                ResponseForAPIforGetSingleTournamentDetail
            );

            // The form is attached as the upload stream before Send, with tournament_id added
            // first and then user_id.
            var form = new MultipartFormDataStream();
            form.AddField("tournament_id", tournamentID);
            form.AddField("user_id", userID);
            Debug.Log("TourId" + tournamentID);
            Debug.Log("UserID" + userID);

            request.UploadSettings.UploadStream = form;
            request.Send();
        }
        catch (Exception e)
        {
            // An exception while building or sending the request only hides the active view's
            // loader; unlike a failed response, it does not open the timeout popup.
            Debug.LogError($"{TAG} ? Exception while sending request ? {e}");
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(false);
                viewResultScript.loaderViewInfoResults.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
            {
                tournamentSuccessPopupUIScript.loadingScreen.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
            {
                notifyPopupUIScript.loadingBar.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }
    #endregion

    #region -- RESPONSE HANDLER --

    /// <summary>
    /// Data is stored only when the request is Finished, the HTTP status is a success, and
    /// response_code equals APIResponseCode.SUCCESS. Every other outcome ends in HandleNoResponse,
    /// which opens the timeout popup.
    /// </summary>
    private void ResponseForAPIforGetSingleTournamentDetail(
        HTTPRequest request,
        HTTPResponse response)
    {
        Debug.Log("[GetSingleTournamentListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[GetSingleTournamentListAPI] Request Finished");

                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetSingleTournamentListAPI] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[GetSingleTournamentListAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[GetSingleTournamentListAPI] Body ? {response.DataAsText}");
                    // HandleNoResponse, called next, hides the same loader again and also hides
                    // the global loading screen for any view.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                    {
                        viewResultScript.loader.SetActive(false);
                        viewResultScript.loaderViewInfoResults.SetActive(false);
                    }
                    else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
                    {
                        tournamentSuccessPopupUIScript.loadingScreen.SetActive(false);
                    }
                    else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
                    {
                        notifyPopupUIScript.loadingBar.SetActive(false);
                    }
                    else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
                    {
                        UiManager.Instance.SetLoadingScreen(false);
                    }
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[GetSingleTournamentListAPI] ? HTTP Success");
                Debug.Log($"[GetSingleTournamentListAPI] Raw Response ? {response.DataAsText}");

                // The body is parsed once; the same JObject gives response_code and is
                // deserialized into the tournament model.
                JObject obj = JObject.Parse(response.DataAsText);
                string serverResponseCode = obj["response_code"]?.ToString();

                Debug.Log($"[GetSingleTournamentListAPI] Response Code ? {serverResponseCode}");
                Debug.Log($"[GetSingleTournamentListAPI] Response ? {response.DataAsText}");


                if (serverResponseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetSingleTournamentListAPI] ?? API SUCCESS");

                    // The model is stored before routing, and the init methods called below take
                    // no arguments.
                    GameData.Instance.getSingleTournamentListingDetails =
                        obj.ToObject<GameData.GetSingleTournamentListingDetails>();

                    // Routing checks the details screen first, while the loader chains check it
                    // last. Only one target is initialized per response.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
                    {
                        singleTournamentListUIScript.InitializeSingleTournamentDetails();
                    }
                    else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                    {
                        Debug.Log("ViewTournament Success Popup");
                        // On the view-result screen, two session flags pick a popup, with register
                        // checked first. Each flag is cleared once used, so it redirects only one
                        // response. Example: if both flags are true, the register-success popup is
                        // initialized now and only its flag is cleared, so the next successful
                        // load on this screen goes to the notify-me popup.
                        if (GameSessionManager.Instance.isRegisterFromViewInfoScreen)
                        {
                            // Only this branch turns off loaderViewInfoResults here; the notify-me
                            // and default branches leave viewResultScript's loaders as they are.
                            viewResultScript.loaderViewInfoResults.SetActive(false);
                            Debug.Log("ViewTournament Success Popup11");
                            tournamentSuccessPopupUIScript.InitilizeTournamentDetails();
                            GameSessionManager.Instance.isRegisterFromViewInfoScreen = false;
                        }
                        else if (GameSessionManager.Instance.isNotifymeFromViewInfoScreen)
                        {
                            Debug.Log("ViewTournament Success Popup11");
                            notifyPopupUIScript.InitilizeTournamentDetails();
                            GameSessionManager.Instance.isNotifymeFromViewInfoScreen = false;
                        }

                        else
                        {
                            Debug.Log("ViewTournament Success Popup222");
                            viewResultSingleTournamentListUIScript.InitializeSingleTournamentDetails();
                        }
                    }
                    else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
                    {
                        Debug.Log("[GetSingleTournamentListAPI] Initializing Tournament Details in Tournament Success Popup");
                        tournamentSuccessPopupUIScript.InitilizeTournamentDetails();
                    }
                    else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
                    {
                        notifyPopupUIScript.InitilizeTournamentDetails();
                    }
                    // Starts after every successful response, whatever view was refreshed, so
                    // viewResultScript must be assigned in all cases. The coroutine runs on this
                    // component, so it stops if this GameObject is deactivated.
                    StartCoroutine(viewResultScript.RebuildAndEnableScrollCoroutine());
                }
                else
                {
                    Debug.LogWarning($"[GetSingleTournamentListAPI] ? API Error Code ? {serverResponseCode}");

                    // On a server error code, only the view-result and details loaders are hidden
                    // here; HandleNoResponse then applies the full four-step chain.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                    {
                        viewResultScript.loader.SetActive(false);
                        viewResultScript.loaderViewInfoResults.SetActive(false);
                    }
                    else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
                    {
                        UiManager.Instance.SetLoadingScreen(false);
                    }
                    HandleNoResponse();
                }

                break;

            // Transport errors, aborts and both timeouts do no loader handling here, because
            // HandleNoResponse does it before opening the popup.
            case HTTPRequestStates.Error:
                Debug.LogError("[GetSingleTournamentListAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetSingleTournamentListAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetSingleTournamentListAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetSingleTournamentListAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Hides the global loading screen first for every view, then hides the active view's loader by
    /// the usual priority, and finally opens the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);

        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
        {
            viewResultScript.loader.SetActive(false);
            viewResultScript.loaderViewInfoResults.SetActive(false);
        }
        else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
        {
            tournamentSuccessPopupUIScript.loadingScreen.SetActive(false);
        }
        else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
        {
            notifyPopupUIScript.loadingBar.SetActive(false);
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
        {
            UiManager.Instance.SetLoadingScreen(false);
        }
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Points UiManager's timeout retry action at this component, replacing any action set earlier.
    /// </summary>
    public void EnableNoResponsePopup() {

        Debug.Log("[GetSingleTournamentListAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }
    /// <summary>
    /// If online, hides the timeout popup by calling SetConnectionTimeoutScreen with both values of
    /// the second flag, then sends TournamentID again, which turns the matching loader back on. If
    /// still offline, keeps the popup shown and sends nothing.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetSingleTournamentListAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetSingleTournamentListAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIForGetSingleTournamentDetail(TournamentID);
        }
        else
        {
            Debug.LogWarning("[GetSingleTournamentListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// If online, the request is sent again at once. Otherwise the no-internet screen is hidden and
    /// the active view's loader covers the wait; on the view-result screen, loaderViewInfoResults
    /// is shown and loader is hidden.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetSingleTournamentListAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetSingleTournamentListAPI] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForGetSingleTournamentDetail(TournamentID);
        }
        else
        {
            Debug.LogWarning("[GetSingleTournamentListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);

            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(false);
                viewResultScript.loaderViewInfoResults.SetActive(true);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
            {
                tournamentSuccessPopupUIScript.loadingScreen.SetActive(true);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
            {
                notifyPopupUIScript.loadingBar.SetActive(true);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
            {
                UiManager.Instance.SetLoadingScreen(true);
            }

            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Invoke finds the callback by its name string, so renaming CheckInternetWithDelayCallBack
    /// breaks the 0.4 s delay without a compile error.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetSingleTournamentListAPI] Checking Internet after delay (0.4s)");
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetSingleTournamentListAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetSingleTournamentListAPI] Internet Restored");
            // When the connection is back, this hides the no-internet screen and resends the
            // request; the response handling clears the loader shown in NoInternetConnectCallBack.
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForGetSingleTournamentDetail(TournamentID);
        }
        else
        {
            // If still offline, the no-internet screen comes back and the loader shown during the
            // wait is hidden again, so nothing is pending until the user retries.
            Debug.LogWarning("[GetSingleTournamentListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(false);
                viewResultScript.loaderViewInfoResults.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterSuccess))
            {
                tournamentSuccessPopupUIScript.loadingScreen.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
            {
                notifyPopupUIScript.loadingBar.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen))
            {
                UiManager.Instance.SetLoadingScreen(false);
            }

        }
    }
    #endregion
}
