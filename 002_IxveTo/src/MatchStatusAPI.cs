/*
 * Drives the waiting screen for a match by polling "v1/" plus the match-status path until the
 * organizer marks the match ready. APIforGetMatchStatus shows the loading screen and posts the
 * current match ID. ResponseForAPIforGetMatchStatus either enables the start button when
 * data.is_ready is 1, or shows waiting text, animates three dots and schedules
 * Internal_SilentRequest through RetryTimer. A NOT_FOUND code after an HTTP success reports a
 * wrong match ID; other failures open the connection-timeout popup. Offline cases go through the
 * no-internet screen, with a delayed recheck. mainUtility supplies every waiting-screen object,
 * and the dot coroutine handle and flag are shared across calls.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using UnityEngine;

public class MatchStatusAPI : BaseApiManager
{
    

    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy; duplicates destroy their GameObject.
    /// </summary>
    public static MatchStatusAPI Instance { get; private set; }

    [SerializeField]
    private string getTournamentListURL = "organizer/match-status";


    private const string TAG = "[Match Status]";

    // internet check
    public IxveTo.MainUtility mainUtility;
    /// <summary>
    /// Keeps repeated not-ready polls from starting a second dot animation.
    /// </summary>
    private bool isAnimatingDots = false;
    /// <summary>
    /// Kept so the ready branch can stop the running animation.
    /// </summary>
    private Coroutine waitingDotsCoroutine;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    


    protected override void Start()
    {
        base.Start();
    }



    /// <summary>
    /// Once the ready text is shown while the first dot is still on, every non-null dot is switched
    /// off. After that, the check fails on later frames because dot 0 is inactive.
    /// </summary>
    private void Update()
    {
        // If the game is ready, STOP all game waiting dots forever.
        if (mainUtility.waitingScreenPopupContentText.text.Contains("READY TO START THE GAME.") &&
            mainUtility.dotImages.Count > 0 && mainUtility.dotImages[0].activeSelf == true)
        {
            Debug.Log("Game Ready: Disabling waiting dots.");
            foreach (GameObject dot in mainUtility.dotImages)
            {
                if (dot != null) dot.SetActive(false);
            }
        }
    }


    

    /// <summary>
    /// Disabling cancels the pending delayed internet check and clears the UiManager hooks, so
    /// retry buttons no longer call into this object.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        CancelInvoke();

        // Clear callbacks in UiManager
        if (UiManager.Instance != null)
        {
            // All three hooks are cleared, including imagedownloaderAction, which this class never
            // sets.
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

   


    public void APIforGetMatchStatus()
    {
        // Offline: the loading screen gives way to the no-internet screen, whose button calls
        // NoInternetConnectCallBack.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
        }
        else
        {
            try
            {



                // Shown before the request; every response branch and the exception handler hide
                // it again.
                UiManager.Instance.SetLoadingScreen(true);
                

                HTTPRequest newRequest = HTTPRequest.CreatePost(GetApiUrl("v1/", getTournamentListURL), ResponseForAPIforGetMatchStatus);
                MultipartFormDataStream formData = new MultipartFormDataStream();
                MatchStatusPayload matchStatusBody = new MatchStatusPayload();
                // Read at send time, so each poll uses the current match ID from
                // GameSessionManager.
                matchStatusBody.match_id = GameSessionManager.Instance.matchID;
                matchStatusBody.status = true;
                matchStatusBody.type = "game";

                newRequest.UploadSettings.UploadStream = new JSonDataStream<MatchStatusPayload>(matchStatusBody); // for uploading the raw data with the http connection
                newRequest.Send();

            }
            catch (Exception e)
            {
                Debug.LogError($"{TAG} Exception: {e}");
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }


    /// <summary>
    /// Shared by APIforGetMatchStatus and Internal_SilentRequest, so every poll takes the same
    /// branching.
    /// </summary>
    private void ResponseForAPIforGetMatchStatus(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[Match Status] Response Callback Triggered");


        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[Match Status] Request Finished");
                

                // Parsing comes before the IsSuccess check; a body that is not JSON leaves
                // responseJson and responseCode null.
                JObject responseJson = null;
                try
                {
                    responseJson = JObject.Parse(response.DataAsText);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"{TAG} Body is not JSON: {e.Message}");
                }
                // Null when the body was not JSON or lacks the key; that null then fails every
                // code comparison below.
                string responseCode = responseJson?["response_code"]?.ToString();


                // Check if HTTP request failed
                if (!response.IsSuccess)
                {
                   
                    Debug.LogWarning("[Match Status] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning("[Match Status] Message ? " + response.Message);
                    Debug.LogWarning("[Match Status] Body ? " + response.DataAsText);

                    if (responseCode == APIResponseCode.NOT_FOUND)
                    {

                        Debug.Log("[Match Status] ?? API NOT FOUND");
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }
                    else
                    {
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }

                    // Leaves the switch, skipping the response_code handling meant for HTTP
                    // success.
                    break;

                   
                }




                // If request succeeded at HTTP level
                Debug.Log("[Match Status] ? HTTP Success");
                Debug.Log("[Match Status] Raw Response ? " + response.DataAsText);
                Debug.Log("[Match Status] Response Code ? " + responseCode);

                // A SUCCESS code only means the match exists; readiness comes from data.is_ready.
                if (responseCode == APIResponseCode.SUCCESS)
                {

                    Debug.Log("[Match Status] ?? API SUCCESS");

                    int is_ready = 0;
                    // Defaults to 0 when data or is_ready is missing, so {"data":{}} is treated as
                    // not ready and polling continues; {"data":{"is_ready":1}} unlocks the start
                    // button.
                    if (responseJson["data"] != null && responseJson["data"]["is_ready"] != null)
                    {
                        is_ready = (int)responseJson["data"]["is_ready"];
                    }

                    if (is_ready == 1)
                    {
                        // Stops the dots and resets the flag, so a later not-ready response could
                        // start the animation again.
                        if (waitingDotsCoroutine != null)
                            StopCoroutine(waitingDotsCoroutine);
                        waitingDotsCoroutine = null;
                        isAnimatingDots = false;
                        foreach (GameObject dot in mainUtility.dotImages)
                        {
                            dot.SetActive(false);
                            // The parent of each dot is hidden too, removing the whole indicator.
                            dot.transform.parent.gameObject.SetActive(false);
                        }
                        UiManager.Instance.SetLoadingScreen(false);
                        mainUtility.waitingScreenStartGameDisableBtn.SetActive(false);
                        mainUtility.waitingScreenStartGameEnableBtn.SetActive(true);
                        mainUtility.waitingScreenPopupContentText.text = "READY TO START THE GAME.";
                        // No retry is scheduled in this branch, so polling stops here.
                        mainUtility.WaitingPopupStartGameBtn();
                    }
                    else
                    {
                        // Each not-ready reply schedules one more request through RetryTimer, so
                        // polling runs as a chain of single requests.
                        Debug.Log("[Match Status] Match Not Ready. Retrying in 10 seconds...");

                        
                        mainUtility.waitingScreenStartGameDisableBtn.SetActive(true);
                        mainUtility.waitingScreenStartGameEnableBtn.SetActive(false);
                        mainUtility.waitingScreenPopupContentText.text = "Waiting for Organizer to start the game";
                       
                        // The animation is started only once, however many not-ready replies
                        // arrive.
                        if (!isAnimatingDots)
                        {
                            isAnimatingDots = true;
                            waitingDotsCoroutine = StartCoroutine(AnimateWaitingDots());
                        }

                        // Retry after 3 seconds
                        StartCoroutine(RetryTimer());
                    }

                    // Runs for both ready and not-ready replies.
                    UiManager.Instance.SetLoadingScreen(false);
                }
                else if (responseCode == APIResponseCode.NOT_FOUND)
                {

                    Debug.Log("[Match Status] ?? API NOT FOUND");

                    UiManager.Instance.SetLoadingScreen(false);

                    // Treated as a user input error rather than a network problem, so no retry
                    // popup is shown.
                    mainUtility.ErrorMessageForWrongMatchID("Incorrect Match Id. Please Enter Correct Match ID");
                }
                else
                {
                    Debug.LogWarning("[Match Status] ? API Error Code ? " + responseCode);
                    UiManager.Instance.SetLoadingScreen(false);
                    // Any other code is handled like a lost connection, with the timeout popup and
                    // its retry.
                    HandleNoResponse();
                }

                break;

            // HandleNoResponse hides the loading screen itself, so these cases do not call
            // SetLoadingScreen.
            case HTTPRequestStates.Error:
                Debug.LogError("[Match Status] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[Match Status] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[Match Status] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[Match Status] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Steps through four states every 0.5 s: all off, then dots 0, 1 and 2 lit in turn, so one
    /// cycle takes 2 s. It needs at least three entries in dotImages.
    /// </summary>
    private IEnumerator AnimateWaitingDots()
    {
        int dotCount = 0;
        isAnimatingDots = true;

        
        while (true)
        {
            if (dotCount == 0)
            {
                // All off
                mainUtility.dotImages[0].SetActive(false);
                mainUtility.dotImages[1].SetActive(false);
                mainUtility.dotImages[2].SetActive(false);
            }
            else if (dotCount == 1)
            {
                mainUtility.dotImages[0].SetActive(true);
            }
            else if (dotCount == 2)
            {
                mainUtility.dotImages[1].SetActive(true);
            }
            else if (dotCount == 3)
            {
                mainUtility.dotImages[2].SetActive(true);
            }

            yield return new WaitForSeconds(0.5f);

            dotCount++;
            // Wraps 4 back to 0, which turns all dots off on the next pass.
            if (dotCount > 3)
                dotCount = 0;
        }
    }

    /// <summary>
    /// A 3 second pause between a not-ready reply and the next poll.
    /// </summary>
    private IEnumerator RetryTimer()
    {
        yield return new WaitForSeconds(3f);
        Internal_SilentRequest();
    }

    /// <summary>
    /// Same request as APIforGetMatchStatus but without showing the loading screen, so background
    /// polls do not cover the waiting screen.
    /// </summary>
    private void Internal_SilentRequest()
    {
       

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
        }
        else
        {
            try
            {
           
                HTTPRequest newRequest = HTTPRequest.CreatePost(GetApiUrl("v1/", getTournamentListURL), ResponseForAPIforGetMatchStatus);
                MultipartFormDataStream formData = new MultipartFormDataStream();
                MatchStatusPayload matchStatusBody = new MatchStatusPayload();
                matchStatusBody.match_id = GameSessionManager.Instance.matchID;
                matchStatusBody.status = true;
                matchStatusBody.type = "game";

                newRequest.UploadSettings.UploadStream = new JSonDataStream<MatchStatusPayload>(matchStatusBody); // for uploading the raw data with the http connection
                newRequest.Send();

            }
            catch (Exception e)
            {
                Debug.LogError($"{TAG} Exception: {e}");
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }

    /// <summary>
    /// Hides the loading screen before the timeout popup, so the two are not shown together.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        // Show Connection Timeout Screen
        Debug.Log("[Match Status] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // Replaces any earlier retry action on UiManager with this class's handler.
        UiManager.Instance.connectionTimeoutRetryAction =ConnectionTimeoutRetryCallBack;

    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[Match Status] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[Match Status] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // The full request shows the loading screen again and restarts polling from scratch.
            APIforGetMatchStatus();
        }
        else
        {
            Debug.LogWarning("[Match Status] Internet Still Not Available");
            // The popup stays open for another retry attempt.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[Match Status] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[Match Status] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIforGetMatchStatus();
        }
        else
        {
            Debug.LogWarning("[Match Status] Internet Still Not Available");

            // The no-internet screen is swapped for a loading screen while the delayed check runs.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }







    public void CheckInternetWithDelay()
    {
        Debug.Log("[Match Status] Checking Internet after delay (0.4s)");

        // Scheduled by method name; CancelInvoke in OnDisable removes it if the object is disabled
        // first.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);

    }


    /// <summary>
    /// Updates the screens, and resends the status request when the connection is back.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[Match Status] Delay Callback");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[Match Status] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetMatchStatus();
        }
        else
        {
            Debug.LogWarning("[Match Status] Internet Still Not Available");
            // After one delayed recheck that still fails, the no-internet screen returns and waits
            // for the user; no further automatic check is scheduled.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The static is cleared only if this object is the registered instance.
        if (Instance == this)
            Instance = null;
    }


}
