/*
 * Posts a match ID and a user ID as multipart form fields to the validate-structure endpoint and
 * notifies a fixture cell when the server reports success. The entry method stores the IDs and the
 * invoking FixtureCellUI, then either shows the no-internet screen or sends the form. An overload
 * without a cell uses any FixtureCellUI found in the scene. The callback branches on request
 * state: a Finished, HTTP-successful response whose response_code is SUCCESS fills GameData and
 * runs the stored cell's callback, and every listed failure state opens the connection-timeout
 * popup. Retry handlers resend with the stored IDs and cell, and OnDisable cancels pending Invokes
 * and clears the shared UiManager actions.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
public class WindowModeAPIForFixtureScreen : BaseApiManager
{
    public static WindowModeAPIForFixtureScreen Instance { get; private set; }

    private const string TAG = "[WindowModeAPIForFixtureScreen]";

    /// <summary>
    /// Relative path that GetApiUrl joins with the "v1/" version segment.
    /// </summary>
    private string windowModeFixtureListURL = "organizer/validate-structure";
    /// <summary>
    /// Match_ID, User_ID and fixtureCellUI are stored on every call so retries can resend the same
    /// request and return the result to the same cell.
    /// </summary>
    private string Match_ID;
    private string User_ID;
    private FixtureCellUI fixtureCellUI;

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
    /// Cancels any pending delayed internet check and nulls all three UiManager actions, whichever
    /// object set them, so popup buttons pressed after this object is disabled do not call back
    /// into it.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// There is no busy flag here, so each call sends a new request and replaces the stored cell
    /// whose callback the next success will run.
    /// </summary>
    public void APIforWindowModeForFixtureList(string matchID, string userID, FixtureCellUI invokingCell)
    {
        Match_ID = matchID;
        User_ID = userID;
        fixtureCellUI = invokingCell;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // A method group rather than a lambda, so it reads Match_ID, User_ID and fixtureCellUI
            // when the button is pressed, not when this line runs.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            var url = GetApiUrl("v1/", windowModeFixtureListURL);
            Debug.Log("URL : " + url);

            var request = HTTPRequest.CreatePost(
                url, ResponseForAPIforWindowModeForFixtureList);

            // Sent as multipart form fields rather than a JSON body.
            var form = new MultipartFormDataStream();
            form.AddField("match_id", matchID);
            form.AddField("user_id", userID);

            request.UploadSettings.UploadStream = form;
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// FindAnyObjectByType returns an arbitrary active FixtureCellUI, not necessarily the one
    /// showing matchID, and returns null when none exists; in that case the success path only logs
    /// an error.
    /// </summary>
    public void APIforWindowModeForFixtureList(string matchID, string userID)
    {
        FixtureCellUI nearestCell = UnityEngine.Object.FindAnyObjectByType<FixtureCellUI>();
        APIforWindowModeForFixtureList(matchID, userID, nearestCell);
    }

    private void ResponseForAPIforWindowModeForFixtureList(
        HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[WindowModeAPIForFixtureScreen] Response Callback Triggered");

        Debug.Log($"{TAG} Request State → {request.State}");

        // There is no default case, so any state not listed is logged and otherwise ignored.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                {
                    Debug.Log("[WindowModeAPIForFixtureScreen] Request Finished");

                    // An HTTP-level failure is logged with its status, message and body before the
                    // popup opens; response_code is never read in that case.
                    if (!response.IsSuccess)
                    {
                        Debug.LogWarning("[WindowModeAPIForFixtureScreen] ❌ HTTP Failed");
                        Debug.LogWarning($"{TAG} StatusCode → {response.StatusCode}");
                        Debug.LogWarning($"[WindowModeAPIForFixtureScreen] Message → {response.Message}");
                        Debug.LogWarning($"[WindowModeAPIForFixtureScreen] Body → {response.DataAsText}");
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                        break;
                    }

                    Debug.Log("[WindowModeAPIForFixtureScreen] ✅ HTTP Success");
                    Debug.Log($"[WindowModeAPIForFixtureScreen] Raw Response → {response.DataAsText}");

                    JObject json = JObject.Parse(response.DataAsText);

                    string code = json["response_code"]?.ToString();

                    Debug.Log($"[WindowModeAPIForFixtureScreen] Response Code → {code}");
                    Debug.Log($"[WindowModeAPIForFixtureScreen] Response → {response.DataAsText}");


                    // Only the application code is checked here, because HTTP success was
                    // confirmed above.
                    if (code == APIResponseCode.SUCCESS)
                    {
                        Debug.Log("[WindowModeAPIForFixtureScreen]  API SUCCESS");

                        // Converts the JObject that was already parsed instead of parsing the text
                        // again; it is stored before the cell callback, which runs next.
                        GameData.Instance.windowsMatchDetailsResponseForFixtureList =
                            json.ToObject<GameData.WindowsMatchDetailsResponseForFixtureList>();

                        if (fixtureCellUI != null)
                        {
                            fixtureCellUI.WindowModeAPIForFixtureCallback();
                        }
                        else
                        {
                            Debug.LogError("[WindowModeAPIForFixtureScreen] Active tracking structural cell reference is null! Missing execution pipeline pathway map context.");
                        }
                        break;
                    }

                    Debug.LogWarning($"[WindowModeAPIForFixtureScreen]  API Error Code → {code}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    break;
                }

            // Error, Aborted and both timeout states all end in the same popup; only the log level
            // and text differ.
            case HTTPRequestStates.Error:
                Debug.LogError("[WindowModeAPIForFixtureScreen]  Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[WindowModeAPIForFixtureScreen]  Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[WindowModeAPIForFixtureScreen]  Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[WindowModeAPIForFixtureScreen]  Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Opens the timeout popup and points its retry at ConnectionTimeoutRetryCallBack, which
    /// resends with the stored fields.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[WindowModeAPIForFixtureScreen] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true);
        UiManager.Instance.connectionTimeoutRetryAction =
            ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Resends only if connectivity is back; otherwise it keeps the timeout popup open and waits
    /// for another press.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[WindowModeAPIForFixtureScreen] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[WindowModeAPIForFixtureScreen] Internet Restored → Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false);

            // Uses the stored cell when it still exists; otherwise the overload looks one up in
            // the scene.
            if (fixtureCellUI != null)
            {
                APIforWindowModeForFixtureList(Match_ID, User_ID, fixtureCellUI);
            }
            else
            {
                APIforWindowModeForFixtureList(Match_ID, User_ID);
            }
        }
        else
        {
            Debug.LogWarning("[WindowModeAPIForFixtureScreen] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// When still offline, it swaps the popup for the loading screen during the 0.4 s wait, and the
    /// delayed callback then decides whether to resend or reopen the popup.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[WindowModeAPIForFixtureScreen] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[WindowModeAPIForFixtureScreen] Internet Available → Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            if (fixtureCellUI != null)
            {
                APIforWindowModeForFixtureList(Match_ID, User_ID, fixtureCellUI);
            }
            else
            {
                APIforWindowModeForFixtureList(Match_ID, User_ID);
            }
        }
        else
        {
            Debug.LogWarning("[WindowModeAPIForFixtureScreen] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(false, true);
            //Start loader after popup close
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[WindowModeAPIForFixtureScreen] Checking Internet after delay (0.4s)");
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// If still offline, it reopens the popup and hides the loading screen that
    /// NoInternetConnectCallBack turned on; no further check is scheduled.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[WindowModeAPIForFixtureScreen] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[WindowModeAPIForFixtureScreen] Internet Restored");
            // When the connection comes back, the popup is closed and the request is resent.
            UiManager.Instance.SetNoInternetScreen(false, true);

            if (fixtureCellUI != null)
            {
                APIforWindowModeForFixtureList(Match_ID, User_ID, fixtureCellUI);
            }
            else
            {
                APIforWindowModeForFixtureList(Match_ID, User_ID);
            }
        }
        else
        {
            Debug.LogWarning("[WindowModeAPIForFixtureScreen] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Clears the static reference only if it still points here, so a destroyed duplicate does not
    /// unregister the live instance.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
