/*
 * Requests a player's recent tournaments for one user id and passes the result to a
 * TopRaceResultsUIScript in the scene. Awake keeps the first instance, and OnDestroy clears the
 * reference. The user id is held in a field so the no-internet and timeout retries resend it. On
 * success the deserialized list goes into GameData and the UI script's success callback runs. API
 * error codes are turned into user messages that are only logged, except USER_NOT_FOUND, which
 * also clears PlayerPrefs and loads the Login scene. Null responses, unfinished requests and parse
 * errors hide the table loader and open the timeout screen.
 */
using System;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class TopRaceResultsListingAPIPayload
{
    /// <summary>
    /// Sent as the JSON key user_id.
    /// </summary>
    public string user_id;
}

public class TopRaceResultsListingAPI : BaseApiManager
{
    private string topRaceResultsListingURL = "recent-player-tournaments";
    private const string TAG = "[TopRaceResultsListingAPI]";
    /// <summary>
    /// Last requested user id, empty until the first call; retry lambdas read it when they run.
    /// </summary>
    string UserID = "";

    // Singleton instance
    public static TopRaceResultsListingAPI Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            // The first instance wins; a later copy destroys its whole GameObject.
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


    /// <summary>
    /// There is no in-flight guard, so repeated calls each send a request.
    /// </summary>
    public void APITopRaceResultsListing(
                string userID)
    {

        Debug.Log("APITopRaceResultsListing");

        this.UserID = userID;
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Reads UserID when the retry runs.
            UiManager.Instance.noInternetConnectAction = () => this.APITopRaceResultsListing(UserID);
            return;
        }
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        print("APITopRaceResultsListing");
        try
        {
            // The full URL comes from the "v2/" prefix and the literal path passed here.
            string url = GetApiUrl("v2/", "player/recent-player-tournaments");
            Debug.Log("url" + url);
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPITopRaceResultsListing);
            TopRaceResultsListingAPIPayload Data = new TopRaceResultsListingAPIPayload
            {
                user_id = UserID
            };
            Debug.Log("TOP RACE RESULTS PAYLOAD:\n" + JsonUtility.ToJson(Data, true));
            // The payload is uploaded as a JSON stream body.
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TopRaceResultsListingAPIPayload>(Data);
            request.Send();
        }
        catch (Exception ex)
        {
            // Send failures hide both loaders but show no retry screen.
            Debug.LogError($"{TAG} Exception: {ex.Message}");
            UiManager.Instance.SetLoadingScreen(false);

            // Find TopRaceResultsUIScript in active scenes
            TopRaceResultsUIScript uiScript = FindFirstObjectByType<TopRaceResultsUIScript>();
            if (uiScript != null)
            {
                uiScript.HideTableLoader();
            }
        }
    }

    void ResponseForAPITopRaceResultsListing(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // ---- PREPARE UI SCRIPT ----
        TopRaceResultsUIScript uiScript = FindFirstObjectByType<TopRaceResultsUIScript>();
        // A null response means nothing arrived; the table loader is hidden and the timeout screen
        // opens.
        if (response == null)
        {
            if (uiScript != null)
            {
                uiScript.HideTableLoader();
            }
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
                // Both checks are required. For example, IsSuccess false with a SUCCESS code falls
                // into the error branch and reaches the switch default.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    // Assigned before the null checks, which only log, so a null result still
                    // replaces the stored value.
                    GameData.Instance.recentPlayerTournamentResponse =
                        JsonConvert.DeserializeObject<GameData.RecentPlayerTournamentResponse>(response.DataAsText);

                    Debug.Log("Top Race Results Deserialize Success");

                    // ---- DESERIALIZE CHECK ----
                    if (GameData.Instance.recentPlayerTournamentResponse == null)
                    {
                        Debug.LogError("Top Race Results Response Object NULL");
                    }
                    else if (GameData.Instance.recentPlayerTournamentResponse.data == null)
                    {
                        Debug.LogError("Top Race Results DATA NULL");
                    }
                    else
                    {
                        Debug.Log("Top Race Results DATA COUNT : " +
                                  GameData.Instance.recentPlayerTournamentResponse.data.Count.ToString());
                    }

                    // ---- CALL UI SCRIPT ----
                    UiManager.Instance.SetLoadingScreen(false);
                    // Runs even when the checks above logged null data or a null object.
                    if (uiScript != null)
                    {
                        uiScript.TopRaceResultsAPICallBackSuccess();
                    }
                    else
                    {
                        Debug.LogError("TopRaceResultsUIScript NULL");
                    }
                }
                else
                {
                    UiManager.Instance.SetLoadingScreen(false);
                    if (uiScript != null)
                    {
                        uiScript.HideTableLoader();
                    }

                    // Used only in the default case; a missing "message" key gives "Something went
                    // wrong.".
                    string apiMessage = jsonResponse?["message"]?.ToString() ?? "Something went wrong.";

                    Debug.LogWarning($"[TopRaceResultsListingAPI] API Error: {responseCode}");

                    // The chosen message is only logged; nothing in this method shows it to the
                    // user.
                    string finalMessage = "";

                    switch (responseCode)
                    {
                        case "MATCH_LOCKED":
                            finalMessage = "Profile update is locked 30 minutes before the tournament starts.";
                            break;

                        case "USER_NOT_FOUND":
                            finalMessage = "User not found. Please login again.";
                            // Deletes every PlayerPrefs key, then loads the scene named "Login",
                            // which must be in the build settings for LoadScene by name to work.
                            PlayerPrefs.DeleteAll();
                            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                            break;

                        case "INPUT_VALIDATION_ERROR":
                            finalMessage = "Invalid input. Please check your details.";
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            finalMessage = "Server error. Please try again later.";
                            break;

                        // Any other code, including a missing response_code (null), uses the
                        // server message. For example, code NOT_FOUND with message "No races" logs
                        // "No races".
                        default:
                            finalMessage = apiMessage; // fallback to backend message
                            break;

                    }

                    Debug.LogWarning($"[TopRaceResultsListingAPI] User Message: {finalMessage}");
                }
            }
            catch (System.Exception ex)
            {
                // Covers JSON parse errors and exceptions from the UI success callback.
                Debug.LogError($"{TAG} ❌ JSON Parse Error: {ex.Message}");

                if (uiScript != null)
                {
                    uiScript.HideTableLoader();
                }
                HandleNoResponse();
            }
        }
        else
        {
            // Error, abort and timeout states; the loader is hidden here because HandleNoResponse
            // does not hide it.
            if (uiScript != null)
            {
                uiScript.HideTableLoader();
            }
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Closes only the loading screen and opens the retry popup; callers hide the table loader
    /// themselves.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }
    public void EnableNoResponsePopup()
    {

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces any earlier retry action and resends UserID when pressed.
        UiManager.Instance.connectionTimeoutRetryAction = () => this.APITopRaceResultsListing(UserID);
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[TopRaceResultsListingAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[TopRaceResultsListingAPI] Internet Restored - Retrying API");
            // Hides the timeout screen with both values of the second argument before resending.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APITopRaceResultsListing(UserID);
        }
        else
        {
            Debug.LogWarning("[TopRaceResultsListingAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[TopRaceResultsListingAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[TopRaceResultsListingAPI] Internet Available - Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITopRaceResultsListing(UserID);
        }
        else
        {
            Debug.LogWarning("[TopRaceResultsListingAPI] Internet Still Not Available");
            // The screen is hidden now and reopened only if the 0.4 s re-check still finds no
            // connection.
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[TopRaceResultsListingAPI] Checking Internet after delay (0.4s)");
        // Invoke locates CheckInternetWithDelayCallBack by its name string.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[TopRaceResultsListingAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[TopRaceResultsListingAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITopRaceResultsListing(UserID);
        }
        else
        {
            Debug.LogWarning("[TopRaceResultsListingAPI] Internet Still Not Available");
            // Still offline: the screen is shown again for another try.
            UiManager.Instance.SetNoInternetScreen(true, true);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clears the static reference only if this object still owns it.
        if (Instance == this)
            Instance = null;
    }
}
