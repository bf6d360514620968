/*
 * Fetches the tournament list from the server and fills a dropdown with the tournament names.
 * APIforGetTournamentList checks connectivity, shows the loading screen and sends a GET request.
 * The response callback stores the parsed list in GameData, rebuilds the dropdown on mainUtility
 * and wires up its selection handler. HTTP, empty-body and transport failures go through
 * HandleNoResponse to a connection-timeout popup whose retry action calls the request again. A
 * missing connection at the start registers NoInternetConnectCallBack, which retries at once or
 * rechecks after 0.4 seconds. The shared UiManager singleton holds the loading and error screens
 * and the retry delegates.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Best.HTTP;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using IxveTo;
using Best.HTTP.Request.Upload.Forms;
using System.Collections.Generic;

public class GetTournamentsListAPI : BaseApiManager
{
    /// <summary>
    /// Provides the dropdown that receives the tournament names and the OnTournamentSelected
    /// handler. It must be assigned before a successful response arrives.
    /// </summary>
    [SerializeField] private MainUtility mainUtility;

    private const string TAG = "[GetTournamentsListAPI]";
    
    /// <summary>
    /// GetApiUrl joins this relative path with the "v1/" version prefix to form the request
    /// address.
    /// </summary>
    private string getTournamentsListURL = "player/tournament";
    public static GetTournamentsListAPI Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes Instance. Any later copy destroys its whole GameObject,
    /// which also removes other components on that object.
    /// </summary>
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
    
    // ================= API CALL =================
    public void APIforGetTournamentList()
    {
        // When offline, no request is sent. NoInternetConnectCallBack is registered as the
        // no-internet screen's action so that screen can start the retry flow.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }
        Debug.Log($"{TAG} ? Internet Available");


        try
        {
            // Shown before the request is built. The response callback and the catch below hide it
            // again.
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", getTournamentsListURL);

            Debug.Log("url" + url);

            HTTPRequest request = HTTPRequest.CreateGet(url, ResponseForAPIGetTournamentList);


            // An empty multipart form stream is attached as the upload body, with no fields added.
            MultipartFormDataStream multipartFormDataStream = new MultipartFormDataStream();
            request.UploadSettings.UploadStream = multipartFormDataStream;
            
            request.Send();
        }
        catch (Exception ex)
        {
            // If an exception is thrown before Send completes, no callback will run to clear the
            // loading screen, so it is hidden here. No popup is shown in this case.
            Debug.LogError($"{TAG} ? Exception while sending request ? {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // ================= RESPONSE =================
    private void ResponseForAPIGetTournamentList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetTournamentsListAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        // ================== TIMEOUT ==================
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                // Finished only means a response arrived; it can still carry an HTTP error status.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ? HTTP Failed ? {response.StatusCode}");
                    Debug.Log("Tournament Count: " + GameData.Instance.tournamentListDetails.data.Count.ToString());
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"{TAG} ? HTTP Success");

                // The body is used as text as it stands. A null or empty body is handled like an
                // HTTP failure.
                string decryptedJson = response.DataAsText;
                if (string.IsNullOrEmpty(decryptedJson))
                {
                    Debug.LogError($"{TAG} ? Decryption Failed");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("Decrypted JSON: " + decryptedJson);
                Debug.Log($"{TAG} ?? Decrypted JSON ? {decryptedJson}");

                // =============== PARSE JSON =================
                JObject json = JObject.Parse(decryptedJson);

                // =============== CHECK RESPONSE CODE ================
                string responseCode = json["response_code"]?.ToString();
                Debug.Log($"{TAG} Response Code ? {responseCode}");

                // Only a response_code equal to APIResponseCode.SUCCESS replaces the GameData list
                // and rebuilds the dropdown. Any other code only logs a warning and leaves the
                // previous list in place.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    // Deserialize into your class  

                    var tournamentListData = json.ToObject<GameData.TournamentListDetails>();
                    GameData.Instance.tournamentListDetails = tournamentListData;
                    mainUtility.tournamentDropdown.ClearOptions();
                    // Option 0 is a placeholder, so dropdown index i+1 shows data[i]. For example,
                    // with three tournaments the dropdown holds four options, and index 2 is
                    // data[1].
                    List<string> options = new List<string>();
                    // Placeholder at index 0
                    options.Add("Select Your Tournament");
                    // Add the actual tournament names
                    foreach (var tournament in tournamentListData.data)
                    {
                        options.Add(tournament.name);
                    }

                    
                    mainUtility.tournamentDropdown.AddOptions(options);

                    // This line ensures the placeholder is shown initially
                    mainUtility.tournamentDropdown.value = 0;

                    mainUtility.tournamentDropdown.RefreshShownValue();
                    
                    // Listeners are cleared first because each successful load would otherwise add
                    // another OnTournamentSelected call to a single selection change.
                    mainUtility.tournamentDropdown.onValueChanged.RemoveAllListeners();
                    mainUtility.tournamentDropdown.onValueChanged.AddListener(mainUtility.OnTournamentSelected);
                }
                else
                {
                    Debug.LogWarning($"[GetTournamentsListAPI] ? API Error Code ? {responseCode}");
                }
                UiManager.Instance.SetLoadingScreen(false);

                break;

            // Transport-level failures skip the explicit loading-screen call because
            // HandleNoResponse hides the loading screen itself.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:

                Debug.LogError($"{TAG} ? Request Failed ({request.State})");
                HandleNoResponse();
                break;
        } 
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    // ================= POPUPS =================
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetTournamentsListAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Overwrites any retry action that another user of the shared UiManager registered
        // earlier.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetTournamentsListAPI] Retry Button Clicked");
        // The request is resent only when a connection is detected. Otherwise the timeout screen
        // is shown again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetTournamentsListAPI] Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);

            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetTournamentList();
        }
        else
        {
            Debug.LogWarning("[GetTournamentsListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetTournamentsListAPI] NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetTournamentsListAPI] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetTournamentList();
        }
        else
        {
            Debug.LogWarning("[GetTournamentsListAPI] Internet Still Not Available");
            // When still offline, the no-internet screen is swapped for the loading screen while
            // CheckInternetWithDelay waits 0.4 seconds before checking again.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetTournamentsListAPI] Checking Internet after delay (0.4s)");
        // Using nameof keeps the scheduled name in step with the method. Invoke returns at once,
        // and the callback runs on a later frame.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Restored internet hides the no-internet screen here and re-sends the request.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetTournamentsListAPI] Delay Callback");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetTournamentsListAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetTournamentList();
        }
        else
        {
            Debug.LogWarning("[GetTournamentsListAPI] Internet Still Not Available");
            // A second failed check ends this round: the no-internet screen returns and loading is
            // hidden, so the user can start another round.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
