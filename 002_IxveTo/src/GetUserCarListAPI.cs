/*
 * Fetches the session user's car list with an encrypted request and passes the result to whichever
 * car screen is open. APIforGetUserCarList checks connectivity, shows the loading screen and POSTs
 * the user id as JSON encrypted by AESCrypto in a text/plain body. The callback decrypts the
 * reply, checks response_code, stores the list in GameData and calls a refresh method chosen by
 * the active scene. HTTP, decryption and transport failures open the connection-timeout popup with
 * ConnectionTimeoutRetryCallBack as its retry action. A missing connection at the start goes
 * through NoInternetConnectCallBack and a recheck after 0.4 seconds. The shared UiManager
 * singleton holds the loading and error screens and the retry delegates.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GetUserCarListAPI : BaseApiManager
{
    /// <summary>
    /// GetApiUrl joins this relative path with the "v1/" version prefix.
    /// </summary>
    private string getCarListURL = "garage/user-car-listing";

    private const string TAG = "[GetCarListAPI]";
    public static GetUserCarListAPI Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes Instance. Any later copy destroys its whole GameObject.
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
    public void APIforGetUserCarList()
    {
        // When offline, nothing is sent. NoInternetConnectCallBack is registered so the
        // no-internet screen can start the retry flow.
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
            // The response callback and the catch below are what hide this again.
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", getCarListURL);

            // Read at send time, so every retry uses whatever user id the session holds at that
            // moment.
            string userId = GameSessionManager.Instance.userID;

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIforGetUserCarList);

            // Build JSON string
            string jsonPayload = JsonConvert.SerializeObject(new { user_id = userId });
            Debug.Log($"{TAG} Payload (Plain) ? " + jsonPayload);

            // Encrypt (Base64 string)
            string encryptedPayload = AESCrypto.EncryptJson(jsonPayload);
            Debug.Log($"{TAG} Payload (Encrypted) ? " + encryptedPayload);

            // Attach as text/plain body
            request.UploadSettings.UploadStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(encryptedPayload));
            request.SetHeader("Content-Type", "text/plain");
            request.SetHeader("Accept", "text/plain");

            Debug.Log($"{TAG} Sending HTTP Request...");
            request.Send();
        }
        catch (Exception ex)
        {
            // If an exception is thrown before Send completes, no callback will arrive, so the
            // loading screen is hidden here. No popup is shown in this case.
            Debug.LogError($"{TAG} ? Exception while sending request ? {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // ================= RESPONSE =================
    private void ResponseForAPIforGetUserCarList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetCarListAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        // ================== TIMEOUT ==================
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                // An HTTP error status still reaches the Finished state and is sent to the timeout
                // popup.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ? HTTP Failed ? {response.StatusCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"{TAG} ? HTTP Success");

                // ================= DECRYPT =================
                string decryptedJson = AESCrypto.DecryptToJson(response.DataAsText);
                // A null or empty result from DecryptToJson is treated like an HTTP failure and
                // opens the timeout popup.
                if (string.IsNullOrEmpty(decryptedJson))
                {
                    Debug.LogError($"{TAG} ? Decryption Failed");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"{TAG} ?? Decrypted JSON ? {decryptedJson}");

                // =============== PARSE JSON =================
                JObject json = JObject.Parse(decryptedJson);

                // =============== CHECK RESPONSE CODE ================
                string responseCode = json["response_code"]?.ToString();
                Debug.Log($"{TAG} Response Code ? {responseCode}");

                // Any code other than APIResponseCode.SUCCESS only logs a warning. The car list in
                // GameData keeps its previous value.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} ?? API SUCCESS");

                    // Deserialize into your class
                     
                    GameData.Instance.getUserCarListDetails = json.ToObject<GameData.GetUserCarListDetails>();
                    // Scene names must match exactly. In any other scene the list is stored in
                    // GameData but no screen method is called.
                    string currentScene = SceneManager.GetActiveScene().name;

                    if(currentScene == "CarCustomizeScene")
                    {
                        CarCustomizeScreenScript.Instance.CustomizeCarListCallBack();
                    }
                    else if (currentScene == "MyCarListScene")
                    {
                        MyCarListUIScript.Instance.InitializeCarList();
                    }
                }
                else
                {
                    Debug.LogWarning($"[GetCarListAPI] ? API Error Code ? {responseCode}");
                }
                // Reached for both the success and the error-code outcomes, so the loading screen
                // closes either way.
                UiManager.Instance.SetLoadingScreen(false);

                break;

            // Transport-level failures rely on HandleNoResponse to hide the loading screen before
            // the popup opens.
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
        Debug.Log("[GetCarListAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces whatever retry action was last registered on the shared UiManager.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetCarListAPI] Retry Button Clicked");
        // The request is resent only after a connection is detected. Otherwise the timeout screen
        // is shown again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetCarListAPI] Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);

            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetUserCarList();
        }
        else
        {
            Debug.LogWarning("[GetCarListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetCarListAPI] NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetCarListAPI] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetUserCarList();
        }
        else
        {
            Debug.LogWarning("[GetCarListAPI] Internet Still Not Available");
            // When still offline, the no-internet screen is replaced by the loading screen during
            // the 0.4-second wait before the next check.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetCarListAPI] Checking Internet after delay (0.4s)");
        // Invoke returns at once, and CheckInternetWithDelayCallBack runs on a later frame.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Restored internet hides the no-internet screen and re-sends the car list request.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetCarListAPI] Delay Callback");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetCarListAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetUserCarList();
        }
        else
        {
            Debug.LogWarning("[GetCarListAPI] Internet Still Not Available");
            // A second failed check ends this round: the no-internet screen returns and loading is
            // hidden, so the user can try again.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
