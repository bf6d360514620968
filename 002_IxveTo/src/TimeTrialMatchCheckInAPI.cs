/*
 * Sends a match id and user id to the organizer validate-structure endpoint before a time-trial
 * match. On success it stores the attempts info in GameData, opens the proceed-to-play popup and
 * refreshes the attempt counts on FixtureCellUI.CurrentTimeTrialCell. Awake keeps the first
 * instance as the singleton and destroys the GameObject of any later copy. The ids are kept in
 * fields so the no-internet and connection-timeout retries resend the same request. Null
 * responses, unfinished requests and parse errors open the timeout screen. API-level errors only
 * close the loading screen.
 */
using System;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Serialized as the JSON body with the keys match_id and user_id.
/// </summary>
[Serializable]
public class TimeTrialMatchCheckinAPIPayLoad
{
    public string match_id;
    public string user_id;
}

public class TimeTrialMatchCheckinAPI : BaseApiManager
{
    /// <summary>
    /// Relative path; Internal_PerformRequest builds the full URL from the "v1/" prefix and this
    /// path.
    /// </summary>
    private string TimeTrialMatchCheckinUrl = "organizer/validate-structure";
    private const string TAG = "[TimeTrialMatchCheckinAPI]";
    /// <summary>
    /// Its loader is switched off in the send-error and connectivity paths, so it must be set
    /// before those paths run.
    /// </summary>
    public ViewResultScript ViewResultScript;
    /// <summary>
    /// The last ids requested; retry lambdas read these fields when they run.
    /// </summary>
    string currentMatchID;
    string currentUserID;

    // Singleton instance
    public static TimeTrialMatchCheckinAPI Instance { get; private set; }

    private void Awake()
    {
        // The first instance wins; a later copy destroys its whole GameObject, including any other
        // components on it.
        if (Instance == null)
        {
            Instance = this; // Set this as the singleton instance
        }
        else
        {
            // Destroy this instance, keeping the original one
            Destroy(gameObject);
        }
    }

    protected override void Start()
    {
        base.Start();
    }


    public void APITimeTrialMatchCheckin(string matchID, string userID)
    {

        // There is no in-flight guard, so each call sends its own request even while an earlier
        // one is pending.
        Debug.Log("APIPostMatchSummaryKnockoutGroup");

        // Set on every call before the connectivity check, so it is set even when offline; nothing
        // in this class resets it.
        GameSessionManager.Instance.isLoadingTextOn = true;
        this.currentMatchID = matchID;
        this.currentUserID = userID;
        Debug.Log("currentMatchID : " + currentMatchID);
        Debug.Log("match ID : " + currentMatchID);
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Reads currentMatchID and currentUserID at retry time.
            UiManager.Instance.noInternetConnectAction = () => this.APITimeTrialMatchCheckin(currentMatchID, currentUserID);
            return;
        }
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        print("APIPostMatchSummaryKnockoutGroup");
        try
        {
            string url = GetApiUrl("v1/", TimeTrialMatchCheckinUrl);
            Debug.Log("url" + url);
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPITimeTrialMatchCheckin);
            TimeTrialMatchCheckinAPIPayLoad Data = new TimeTrialMatchCheckinAPIPayLoad
            {
                match_id = currentMatchID,
                user_id = currentUserID
            };
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(Data, true));
            // The payload is uploaded as a JSON stream body.
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TimeTrialMatchCheckinAPIPayLoad>(Data);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            // Send failures hide the ViewResultScript loader and the loading screen but offer no
            // retry.
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    void ResponseForAPITimeTrialMatchCheckin(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");
        if (response == null)
        {
            HandleNoResponse();
            return;
        }
        Debug.Log($"{TAG} 📩 Raw Response Body: {response.DataAsText}");




        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log("response.IsSuccess = " + response.IsSuccess.ToString());
                JObject jsonResponse = JObject.Parse(response.DataAsText);
                string responseCode = jsonResponse?["response_code"]?.ToString();
                // Both HTTP success and a SUCCESS response_code are required; anything else takes
                // the error branch.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    // Assigned before the null checks, so a null result replaces the previous
                    // value in GameData.
                    GameData.Instance.attemptsInfoResponse =
                        JsonConvert.DeserializeObject<GameData.AttemptsInfoResponse>(
                            response.DataAsText);

                    Debug.Log("Deserialize Success");

                    if (GameData.Instance.attemptsInfoResponse == null)
                    {
                        Debug.Log("Response Object NULL");
                    }
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.attemptsInfoResponse.response_code);

                        // With null data, nothing opens and the fixture cell is not touched.
                        if (GameData.Instance.attemptsInfoResponse.data == null)
                        {
                            Debug.Log("DATA NULL");
                        }
                        else
                        {
                            Debug.Log("popup opens");
                            // The popup opens before the cell update, so an exception in the cell
                            // update still leaves the popup open but lands in the catch below.
                            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.proceedToPlay);

                            // Update time trial status using the global current cell
                            if (FixtureCellUI.CurrentTimeTrialCell != null)
                            {
                                // Arguments are passed in the order total attempts, completed
                                // attempts, unlimited flag; UpdateTimeTrialStatus then refreshes
                                // the cell from them.
                                FixtureCellUI.CurrentTimeTrialCell.SetTimeTrialData(
                                    GameData.Instance.attemptsInfoResponse.data.no_of_attempts,
                                    GameData.Instance.attemptsInfoResponse.data.completed_attempts,
                                    GameData.Instance.attemptsInfoResponse.data.unlimited_attempts);
                                FixtureCellUI.CurrentTimeTrialCell.UpdateTimeTrialStatus();
                            }
                        }
                    }




                    if (GameData.Instance == null)
                    {
                        Debug.LogError("GameData Instance NULL");
                        return;
                    }

                    if (GameData.Instance.attemptsInfoResponse == null)
                    {
                        Debug.LogError("Round Summary Response NULL");
                        return;
                    }
                }
                else
                {
                    // Error responses close only the loading screen: no popup, no retry, and the
                    // ViewResultScript loader is untouched; NOT_FOUND is only logged.
                    UiManager.Instance.SetLoadingScreen(false);
                    if (responseCode == "NOT_FOUND")
                    {
                        Debug.Log("NO DATA FOUND");
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Covers JSON parse errors and any exception from the popup or cell update above.
                Debug.LogError($"{TAG} ❌ JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            // Error, abort and timeout states reach here.
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Closes the loading screen and opens the timeout screen with a retry that resends the stored
    /// ids.
    /// </summary>
    private void HandleNoResponse()
    {

        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces any earlier retry action and reads the fields when pressed.
        UiManager.Instance.connectionTimeoutRetryAction = () => this.APITimeTrialMatchCheckin(currentMatchID, currentUserID);
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[TimeTrialMatchCheckinAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[TimeTrialMatchCheckinAPI] Internet Restored ? Retrying API");

            // Hides the timeout screen with both values of the second argument before resending.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APITimeTrialMatchCheckin(currentMatchID, currentUserID);
        }
        else
        {
            Debug.LogWarning("[TimeTrialMatchCheckinAPI] Internet Still Not Available");
            // Still offline: the timeout screen is shown again, with the second argument true.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[TimeTrialMatchCheckinAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[TimeTrialMatchCheckinAPI] Internet Available ? Retrying API");

            // The loader is hidden in both branches, because this callback can arrive while it is
            // still active.
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITimeTrialMatchCheckin(currentMatchID, currentUserID);
        }
        else
        {
            Debug.LogWarning("[TimeTrialMatchCheckinAPI] Internet Still Not Available");
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            // The no-internet screen is closed first and reopened after 0.4 seconds if still
            // offline; if the connection is back by then, the request is resent.
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[TimeTrialMatchCheckinAPI] Checking Internet after delay (0.4s)");
        // Invoke finds the callback by its name string.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[TimeTrialMatchCheckinAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[TimeTrialMatchCheckinAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITimeTrialMatchCheckin(currentMatchID, currentUserID);
        }
        else
        {
            Debug.LogWarning("[TimeTrialMatchCheckinAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Still offline: the no-internet screen comes back and the loader stays hidden.
            ViewResultScript.loader.SetActive(false);
        }
    }
}
