/*
 * Requests one page of the free-play listing for a mode, stores the parsed response in GameData
 * and passes it to FreePlayController. APIFreeplayData saves the start index and mode in fields,
 * so the no-internet screen, the connection-timeout screen and the delayed recheck all resend the
 * same page. A new send aborts the request held in activeRequest, disabling the component aborts
 * it too, and the callback ignores aborted requests. A missing, unfinished or unreadable response
 * opens the connection-timeout screen, while a server error code is only logged, except
 * USER_NOT_FOUND, which clears saved preferences and loads the Login scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Best.HTTP;
using Best.HTTP.Request.Upload;

/// <summary>
/// Field names match the JSON keys; the object is serialized both for the log and for the request
/// body.
/// </summary>
[System.Serializable]
public class FreePlayListingPayload
{
    public int start_index;
    public int length;
    public string mode;
}

public class FreePlayListingAPI : BaseApiManager
{
    [Header("API")]
    private const string freeplayURLPath = "organizer/list-free-play";
    /// <summary>
    /// Sent as the page length; the caller chooses the start index.
    /// </summary>
    private int pageLength = 10;

    private const string TAG = "[FreePlayListingAPI]";

    [Header("Reference")]
    public ViewResultScript ViewResultScript;

    public static FreePlayListingAPI Instance { get; private set; }

    private int startIndex;
    private string mode = "";

    /// <summary>
    /// Held so a newer request or OnDisable can abort the one still in flight.
    /// </summary>
    private HTTPRequest activeRequest;

    private void Awake()
    {
        // The first instance wins; any later copy destroys its GameObject.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The aborted request's callback sees the Aborted state and returns without touching the
        // UI.
        activeRequest?.Abort();
        activeRequest = null;
    }

    public void APIFreeplayData(int startIndex, string mode)
    {
        Debug.Log("response APIFreeplayData : " + startIndex);
        Debug.Log("response APIFreeplayData : " + mode);

        this.startIndex = startIndex;
        this.mode = mode;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true);

            // The lambda reads the fields when the screen calls it, so it resends the values
            // stored just above.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APIFreeplayData(this.startIndex, this.mode);
            };

            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // Aborting first keeps the older request's response from overwriting the newer page.
            activeRequest?.Abort();
            activeRequest = null;

            string url = GetApiUrl("v2/", freeplayURLPath);

            Debug.Log($"response FREE PLAY API URL : {url}");

            HTTPRequest request =
                HTTPRequest.CreatePost(url, ResponseForAPIFreeplayData);

            activeRequest = request;

            FreePlayListingPayload payload = new FreePlayListingPayload
            {
                start_index = startIndex,
                length = pageLength,
                mode = mode
            };

            Debug.Log("response FREE PLAY PAYLOAD : \n" +
                JsonUtility.ToJson(payload, true));

            request.UploadSettings.UploadStream =
                new JSonDataStream<FreePlayListingPayload>(payload);

            request.Send();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"{TAG} Exception : {e.Message}");

            if (ViewResultScript != null)
                ViewResultScript.loader.SetActive(false);

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIFreeplayData(
        HTTPRequest request,
        HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback");

        // Checked before the null response test, because an aborted request would otherwise open
        // the connection-timeout screen.
        if (request.State == HTTPRequestStates.Aborted)
        {
            Debug.Log($"{TAG} Request Aborted (superseded/cancelled). Ignoring response.");
            return;
        }

        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} RAW RESPONSE : {response.DataAsText}");

        // Any state other than Finished, such as an error or a timeout, is treated like a missing
        // response.
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject jsonObject =
                    JObject.Parse(response.DataAsText);

                string responseCode =
                    jsonObject["response_code"]?.ToString();

                if (response.IsSuccess &&
                    responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} API SUCCESS");

                    GameData.Instance.freePlayResponse =
                        JsonConvert.DeserializeObject<GameData.FreePlayResponse>(
                            response.DataAsText);

                    // The data is stored in GameData even when no controller is present to receive
                    // it.
                    if (FreePlayController.Instance != null)
                    {
                        FreePlayController.Instance
                            .OnFreePlayListSuccess(GameData.Instance.freePlayResponse);
                    }
                }
                else
                {
                    HandleAPIError(jsonObject, responseCode);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"{TAG} JSON Parse Error : {e.Message}");
                Debug.LogError("Response: " + response.DataAsText);

                HandleNoResponse();
            }
        }
        else
        {
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Hides loaders and maps known codes to a message; the chosen text is written to the log.
    /// </summary>
    private void HandleAPIError(JObject jsonObject, string responseCode)
    {
        if (ViewResultScript != null)
            ViewResultScript.loader.SetActive(false);

        UiManager.Instance.SetLoadingScreen(false);

        string apiMessage =
            jsonObject["message"]?.ToString() ?? "Something went wrong.";

        Debug.LogWarning($"{TAG} API Error : {responseCode}");

        string userMessage = "";

        switch (responseCode)
        {
            case "MATCH_LOCKED":
                userMessage = "Profile update is locked.";
                break;

            case "USER_NOT_FOUND":
                userMessage = "User not found. Please login again.";

                // All saved PlayerPrefs are erased before going back to the Login scene.
                PlayerPrefs.DeleteAll();
                SceneManager.LoadScene("Login");

                break;

            case "INPUT_VALIDATION_ERROR":
                userMessage = "Invalid input.";
                break;

            case "INTERNAL_SERVER_ERROR":
                userMessage = "Server error. Please try again later.";
                break;

            // Unknown codes use the server's message, or "Something went wrong." when it has none.
            default:
                userMessage = apiMessage;
                break;
        }

        Debug.LogWarning($"{TAG} USER MESSAGE : {userMessage}");
    }

    private void HandleNoResponse()
    {
        if (ViewResultScript != null)
            ViewResultScript.loader.SetActive(false);

        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    /// <summary>
    /// The retry action resends the same stored start index and mode.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true);

        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APIFreeplayData(startIndex, mode);
        };
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false);

            APIFreeplayData(startIndex, mode);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");

            // The screen stays open so the user can retry again.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// When still offline, it hides the screen and checks again once after a delay, which resends
    /// if the connection is back.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available");

            if (ViewResultScript != null)
                ViewResultScript.loader.SetActive(false);

            UiManager.Instance.SetNoInternetScreen(false);

            APIFreeplayData(startIndex, mode);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");

            if (ViewResultScript != null)
                ViewResultScript.loader.SetActive(false);

            UiManager.Instance.SetNoInternetScreen(false);

            // The recheck runs once after 0.4 seconds; see CheckInternetWithDelayCallBack.
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log($"{TAG} Checking Internet After Delay");

        // Invoke finds the callback by its name string, so the method name must stay as it is.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// When the connection is back, this path hides the screen and resends the same page.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false);
            APIFreeplayData(startIndex, mode);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");

            // On a second failure the screen is shown again and no further check is scheduled.
            UiManager.Instance.SetNoInternetScreen(true);

            if (ViewResultScript != null)
                ViewResultScript.loader.SetActive(false);
        }
    }
}
