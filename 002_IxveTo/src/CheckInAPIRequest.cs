/*
 * Sends a match check-in to the server and keeps retrying after failures. APIforCheckIn stores its
 * eight arguments in fields, then either shows the no-internet screen and registers
 * NoInternetConnectCallBack, or posts a CheckInPayload as JSON. ResponseForAPIforCheckInAPI passes
 * a SUCCESS response_code on to screenController; an error status, any other code and every
 * network failure state call AttemptAutoRetry, which invokes SendRequest four seconds later to
 * replay the stored arguments. The no-internet path rechecks the connection once after 0.4
 * seconds, and OnDisable cancels pending invokes and clears the UiManager callbacks.
 */
using UnityEngine;
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Newtonsoft turns these fields into the JSON keys of the check-in body; is_checkin and is_late go
/// out as JSON booleans.
/// </summary>
[Serializable]
public class CheckInPayload
{
    public string tournament_id;
    public string match_id;
    public string team_id;
    public string user_id;
    public bool is_checkin;
    public bool is_late;
    public string car_id;
    public string car_type;
}

public class CheckInAPI : BaseApiManager
{
    /// <summary>
    /// Set by the first CheckInAPI to run Awake; later copies destroy their GameObject.
    /// </summary>
    public static CheckInAPI Instance { get; private set; }

    private string checkInAPIURL = "gameplay/match/check-in";

    // Cached parameters for retry logic
    private string tournamentId;
    private string matchId;
    private string teamId;
    private string userId;
    private bool isCheckin;
    private bool isLate;
    private string carId;
    private string carType;

    /// <summary>
    /// Only the success path calls into this reference.
    /// </summary>
    public CheckInScreenController screenController;

    private const string TAG = "[CheckInAPI]";

    // -------------------------------------------------------
    // Awake
    // -------------------------------------------------------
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

    // -------------------------------------------------------
    // API CALL
    // -------------------------------------------------------
    public void APIforCheckIn(
        string tournament_id,
        string match_id,
        string team_id,
        string user_id,
        bool is_checkin,
        bool is_late,
        string car_id,
        string car_type)
    {

        Debug.Log("[CheckInAPI] APIforCheckIn() called");

        // Every argument is stored before anything else, so SendRequest and the retry callbacks
        // can replay this exact call.
        tournamentId = tournament_id;
        matchId = match_id;
        teamId = team_id;
        userId = user_id;
        isCheckin = is_checkin;
        isLate = is_late;
        carId = car_id;
        carType = car_type;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} ❌ No Internet");
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Registers the retry for the no-internet screen; OnDisable clears it again.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log($"{TAG} ✅ Internet Available");

        try
        {
            // Shown before the request is built; each exit after this either hides it or leaves it
            // up for the automatic retry.
            UiManager.Instance.SetLoadingScreen(true);

            string apiURL = GetApiUrl("v1/", checkInAPIURL);
            Debug.Log($"[CheckInAPI] Request URL → {apiURL}");

            HTTPRequest request = HTTPRequest.CreatePost(
                apiURL,
                ResponseForAPIforCheckInAPI
            );

            CheckInPayload payload = new CheckInPayload
            {
                tournament_id = tournament_id,
                match_id = match_id,
                team_id = team_id,
                user_id = user_id,
                is_checkin = is_checkin,
                is_late = is_late,
                car_id = car_id,
                car_type = car_type
            };

            Debug.Log($"[CheckInAPI] Payload → {JsonConvert.SerializeObject(payload)}");

            // JSonDataStream writes the payload as JSON while uploading; unlike AddCarListAPI the
            // body is not encrypted.
            request.UploadSettings.UploadStream =
                new JSonDataStream<CheckInPayload>(payload);

            Debug.Log("[CheckInAPI] Sending Check-In Request...");
            // Send returns at once; ResponseForAPIforCheckInAPI handles the outcome.
            request.Send();
        }
        catch (Exception ex)
        {
            // Exceptions while building the request are only logged; no automatic retry is
            // scheduled from here.
            Debug.LogError($"{TAG} ❌ Exception → {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // -------------------------------------------------------
    // RESPONSE CALLBACK
    // -------------------------------------------------------
    void ResponseForAPIforCheckInAPI(
        HTTPRequest request,
        HTTPResponse response)
    {

        Debug.Log("[CheckInAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[CheckInAPI] Request Finished");

                // An error status hides the loading screen before the retry is scheduled, so the
                // four-second wait happens without it.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[CheckInAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode → {response.StatusCode}");
                    Debug.LogWarning($"[CheckInAPI] Message → {response.Message}");
                    Debug.LogWarning($"[CheckInAPI] Body → {response.DataAsText}");
                    UiManager.Instance.SetLoadingScreen(false);
                    AttemptAutoRetry();
                    return;
                }

                Debug.Log("[CheckInAPI] ✅ HTTP Success");
                Debug.Log($"[CheckInAPI] Raw Response → {response.DataAsText}");

                // The body is parsed as plain JSON without decryption; a missing response_code
                // gives null and counts as failure.
                JObject resObj = JObject.Parse(response.DataAsText);
                string responseCode = resObj["response_code"]?.ToString();

                Debug.Log($"[CheckInAPI] Response Code → {responseCode}");

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[CheckInAPI] 🎉 CHECK-IN SUCCESS");
                    // Loading is hidden before the screen controller is told, so its callback runs
                    // with the UI unblocked.
                    UiManager.Instance.SetLoadingScreen(false);
                    screenController.CheckinAPISuccessCallBack();
                }
                else
                {
                    Debug.LogWarning($"[CheckInAPI] ⚠ API Error Code → {responseCode}");    
                    // Here and in the four network states the loading screen stays up through the
                    // wait, and APIforCheckIn shows it again when the retry runs.
                    AttemptAutoRetry();
                }

                break;

            case HTTPRequestStates.Error:
                Debug.LogError("[CheckInAPI] ❌ Request ERROR");

                AttemptAutoRetry();

                break;

            case HTTPRequestStates.Aborted:

                Debug.LogWarning("[CheckInAPI] ⚠ Request ABORTED");
                AttemptAutoRetry();

                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[CheckInAPI] ⏱ Connection TIMEOUT");
                AttemptAutoRetry();

                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[CheckInAPI] ⏱ Processing TIMEOUT");
                AttemptAutoRetry();
                break;
        }
    }

    /// <summary>
    /// Each failure schedules one SendRequest, and each request can fail once, so retries repeat
    /// every four seconds until a SUCCESS code arrives or OnDisable cancels them.
    /// </summary>
    private void AttemptAutoRetry()
    {
        Debug.LogWarning($"{TAG} ⚠ Failure detected. Retrying automatically in {2} seconds...");
        Invoke(nameof(SendRequest), 4f);
    }

    public void SendRequest()
    {
        // Uses the cached fields, so the retry sends the same check-in as the last call.
        APIforCheckIn(
            tournamentId,
            matchId,
            teamId,
            userId,
            isCheckin,
            isLate,
            carId,
            carType
        );
    }

    // -------------------------------------------------------
    // Handle No Response
    // -------------------------------------------------------

    private void HandleNoResponse()
    {

        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();

    }

    /// <summary>
    /// Shows the timeout popup and points its retry button at ConnectionTimeoutRetryCallBack
    /// through the shared UiManager.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[CheckInAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[CheckInAPI] Retry Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[CheckInAPI] Internet Restored → Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            // Hides the timeout screen for both flag values before resending.
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforCheckIn(
                tournamentId,
                matchId,
                teamId,
                userId,
                isCheckin,
                isLate,
                carId,
                carType
            );
        }
        else
        {
            Debug.LogWarning("[CheckInAPI] Internet Still Not Available");

            // Still offline: the popup stays up for another manual retry.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    // -------------------------------------------------------
    // NO INTERNET
    // -------------------------------------------------------
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[CheckInAPI] NoInternetConnectCallBack triggered");

        // A restored connection resends at once; otherwise the loading screen covers a 0.4 second
        // wait before one more check.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[CheckInAPI] Internet Available → Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforCheckIn(
                tournamentId,
                matchId,
                teamId,
                userId,
                isCheckin,
                isLate,
                carId,
                carType
            );
        }
        else
        {
            Debug.LogWarning("[CheckInAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    // -------------------------------------------------------
    // Delay Check Before Final Callback
    // -------------------------------------------------------
    public void CheckInternetWithDelay()
    {
        Debug.Log("[CheckInAPI] Checking Internet after delay (0.4s)");
        // Pending until it fires or OnDisable cancels it by name.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[CheckInAPI] Delay Callback");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[CheckInAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforCheckIn(
                tournamentId,
                matchId,
                teamId,
                userId,
                isCheckin,
                isLate,
                carId,
                carType
            );
        }
        else
        {
            Debug.LogWarning("[CheckInAPI] Internet Still Not Available");
            // Second failed check: the no-internet screen returns and the loading screen is
            // hidden; nothing further is scheduled.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // -------------------------------------------------------
    // Cancel Retry on Screen Exit
    // -------------------------------------------------------
    protected override void OnDisable()
    {
        // Disabling stops any scheduled retry and delayed internet check and drops both UiManager
        // callbacks, so a later button press cannot call into this disabled object.
        base.OnDisable();
        CancelInvoke(nameof(SendRequest));
        CancelInvoke(nameof(CheckInternetWithDelayCallBack));

        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }
}
