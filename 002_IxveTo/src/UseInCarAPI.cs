/*
 * Sends a request to apply or remove a car for the current player and handles the reply, with
 * retry loops for lost connections. APIforUseInCarAPI caches the car id and flag, serializes a
 * payload, encrypts it with AESCrypto and posts it as plain text. ResponseForAPIforUseInCar
 * decrypts the reply and notifies MyCarListUIScript on a success code. Offline or failed attempts
 * show UiManager's no-internet or timeout screens and give them a callback that resends the cached
 * values.
 */
using System;
using System.IO;
using System.Text;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
public class UseInCarAPI : BaseApiManager
{
    private const string TAG = "[UseInCarAPI]";
    /// <summary>
    /// Passed with the "v1/" prefix to GetApiUrl to build the endpoint.
    /// </summary>
    private string useInCarURL = "garage/player-apply-car";

    // Singleton Instance
    public static UseInCarAPI Instance { get; private set; }

    // CarID cached for retries
    private string CarID;

    // Apply status cached for retries
    private bool Apply;
    #region APIMethods

    private void Awake()
    {
        // Later copies destroy their whole GameObject, so only the first instance handles
        // requests.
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

    public void APIforUseInCarAPI(string carId, bool apply)
    {
        // Select/Deselect car
        CarID = carId;
        // Both values are stored before the internet check, so every retry path below resends
        // exactly this request.
        Apply = apply;

        // Nothing is sent while offline. The no-internet screen gets NoInternetConnectCallBack as
        // its action, which retries with the cached values.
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
            // Stays up until the response handler or the catch hides it; on a success code this
            // class does not hide it itself.
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", useInCarURL);

            UseInAPIPayload requestPayload = new UseInAPIPayload
            {
                player_id = GameSessionManager.Instance.userID,
                player_car_id = carId,
                apply = apply,
            };

            string json = JsonConvert.SerializeObject(requestPayload);

            Debug.Log($"{TAG} Payload (Plain) ? {json}");

            // The body is the encrypted string, not JSON, which is why the headers below declare
            // text/plain.
            string encryptedPayload = AESCrypto.EncryptJson(json);

            Debug.Log($"{TAG} Payload (Encrypted) ? {encryptedPayload}");

            var request = HTTPRequest.CreatePost(url, ResponseForAPIforUseInCar);

            // The encrypted text is sent as UTF-8 bytes through an upload stream.
            request.UploadSettings.UploadStream =
                new MemoryStream(Encoding.UTF8.GetBytes(encryptedPayload));

            request.SetHeader("Content-Type", "text/plain");
            request.SetHeader("Accept", "text/plain");

            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} ? Exception while sending request ? {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIforUseInCar(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered. State ? {request.State}");

        switch (request.State)
        {
            // Finished only means a reply arrived. The HTTP status is checked first, then the
            // response_code inside the decrypted body.
            case HTTPRequestStates.Finished:

                if (!response.IsSuccess)
                {
                    Debug.LogWarning(
                        $"{TAG} ? HTTP Failed ? {response.StatusCode} {response.Message}");

                    HandleNoResponse();
                    return;
                }

                try
                {
                    Debug.Log($"{TAG} ? HTTP Success. Raw Response ? {response.DataAsText}");

                    // The reply is encrypted as well. An empty result hides the loader without
                    // offering a retry.
                    string decryptedJson =
                        AESCrypto.DecryptToJson(response.DataAsText);

                    Debug.Log($"{TAG} Decrypted Response ? {decryptedJson}");

                    if (string.IsNullOrEmpty(decryptedJson))
                    {
                        Debug.LogError($"{TAG} ? Decryption failed or empty response");
                        UiManager.Instance.SetLoadingScreen(false);
                        return;
                    }

                    JObject json = JObject.Parse(decryptedJson);

                    string responseCode =
                        json["response_code"]?.ToString();

                    Debug.Log($"{TAG} Response Code ? {responseCode}");

                    // A missing response_code gives null, which lands in the error branch; that
                    // branch only hides the loader.
                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        Debug.Log($"{TAG} ?? API SUCCESS");

                        if (MyCarListUIScript.Instance != null)
                        {
                            MyCarListUIScript.Instance.UseInCarSuccessCallBack();
                        }
                    }
                    else
                    {
                        Debug.LogWarning(
                            $"{TAG} ? API Error Code ? {responseCode}");

                        UiManager.Instance.SetLoadingScreen(false);
                    }
                }
                catch (Exception ex)
                {
                    // A decrypt or parse exception is handled like a lost reply: the loader is
                    // hidden and the timeout popup offers a retry.
                    Debug.LogError(
                        $"{TAG} ? Exception while processing response ? {ex}");

                    UiManager.Instance.SetLoadingScreen(false);
                    EnableNoResponsePopup();
                }
                break;

            // Every transport failure goes through HandleNoResponse. States not listed here do
            // nothing, so the loader is left as it is.
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:

                Debug.LogWarning(
                    $"{TAG} ? Network Error ? {request.State}");

                HandleNoResponse();
                break;
        }
    }

    // Helper to reduce duplicate timeout handling logic
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"{TAG} Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Set each time the popup opens, so its retry button resends the cached request.
        UiManager.Instance.connectionTimeoutRetryAction =
            ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // Starts a fresh request. If it fails again the popup returns, so retries can repeat
            // without limit.
            APIforUseInCarAPI(CarID, Apply);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");

            // The popup stays open and its retry action remains set.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUseInCarAPI(CarID, Apply);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");

            // Hides the no-internet screen and shows the loader during the 0.4 s wait.
            // CheckInternetWithDelayCallBack then decides which screen to show.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log($"{TAG} Checking Internet after delay (0.4s)");
        // Invoke runs the named method once on this component after 0.4 seconds; CancelInvoke in
        // OnDisable drops it if the object is disabled first.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Resends the cached request if the connection is back; otherwise shows the no-internet screen
    /// again.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUseInCarAPI(CarID, Apply);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");

            // Nothing in this class cleared the screen's action, so it is still
            // NoInternetConnectCallBack from the first offline attempt and the next tap repeats
            // the check.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    #region Cleanup

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops a pending delayed check from firing after the object is disabled.
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            // Clears both retry actions so UiManager buttons no longer call into this object once
            // it is disabled.
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
