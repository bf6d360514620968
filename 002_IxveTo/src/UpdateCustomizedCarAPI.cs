/*
 * Serializes the customization payload with JsonConvert, encrypts it with AESCrypto and sends it
 * as a text PUT, then decrypts and parses the reply. A SUCCESS code stores the car list before the
 * customize screen's callback runs. Loading is shown through UiManager rather than the showroom.
 * The no-internet and timeout retry paths follow the car-model call and resend the stored payload.
 */
using System;
using System.IO;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhotonPlayer = Photon.Realtime.Player;

/// <summary>
/// Sends paint, spoiler, tyre and rim choices as an encrypted PUT. A successful reply replaces
/// GameData's user car list.
/// </summary>
public class UpdateCustomizedCarAPI : BaseApiManager
{
    private const string TAG = "[UpdateCustomizedCarAPI]";

    /// <summary>
    /// Last payload sent; every retry path resends this value.
    /// </summary>
    private CustomizeCarModelPayload customizeCarModel_payload;

    /// <summary>
    /// Combined with the v1 prefix by GetApiUrl in APIforUpdateCustomizedCar.
    /// </summary>
    private string customizedCarAPIURL = "garage/player-car-update";

    /* ================= Singleton ================= */

    public static UpdateCustomizedCarAPI Instance { get; private set; }

    /// <summary>
    /// The first instance becomes Instance; any later copy destroys its GameObject.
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

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// As in the car-model call, the no-internet path registers NoInternetConnectCallBack as the
    /// retry hook, so retry resends the same payload.
    /// </summary>
    public void APIforUpdateCustomizedCar(CustomizeCarModelPayload payload)
    {
        customizeCarModel_payload = payload;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[UpdateCustomizedCarAPI] ? No Internet");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            // The loading screen goes on before the request. The catch below, the response handler
            // and HandleNoResponse are what turn it off again.
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", customizedCarAPIURL);

            // 🔐 Prepare JSON
            string rawBody = JsonConvert.SerializeObject(payload);
            Debug.Log($"[UpdateCustomizedCarAPI] Payload (Plain): {rawBody}");

            // 🔒 Encrypt
            string encryptedPayload = AESCrypto.EncryptJson(rawBody);
            Debug.Log($"[UpdateCustomizedCarAPI] Payload (Encrypted): {encryptedPayload}");

            HTTPRequest req = HTTPRequest.CreatePut(
                url,
                ResponseForAPIforUpdateCustomizedCar);

            // 📤 Send encrypted raw string
            req.UploadSettings.UploadStream =
                new System.IO.MemoryStream(
                    System.Text.Encoding.UTF8.GetBytes(encryptedPayload));

            // The body is the encrypted string as UTF-8 bytes rather than JSON, so both the sent
            // and accepted types are plain text.
            req.SetHeader("Content-Type", "text/plain");
            req.SetHeader("Accept", "text/plain");

            req.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} ? Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIforUpdateCustomizedCar(
    HTTPRequest request,
    HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered. State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                // Unlike the car-model call, a failed status goes straight to the timeout popup
                // without reading the body.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning(
                        $"{TAG} ? HTTP Failed ? {response.StatusCode} {response.Message}");

                    HandleNoResponse();
                    return;
                }

                try
                {
                    // 🔥 LOG RAW RESPONSE
                    Debug.Log($"[UpdateCustomizedCarAPI] ? HTTP Success. Raw Response ? {response.DataAsText}");

                    // 🔓 Decrypt Response
                    string decryptedJson = AESCrypto.DecryptToJson(response.DataAsText);
                    Debug.Log($"[UpdateCustomizedCarAPI] Decrypted Response ? {decryptedJson}");

                    // An empty decryption result hides the loading screen and returns without a
                    // popup or a retry action.
                    if (string.IsNullOrEmpty(decryptedJson))
                    {
                        Debug.LogError($"[UpdateCustomizedCarAPI] ? Decryption failed or empty response");
                        UiManager.Instance.SetLoadingScreen(false);
                        return;
                    }

                    var json = JObject.Parse(decryptedJson);
                    string code = json["response_code"]?.ToString();
                    Debug.Log($"[UpdateCustomizedCarAPI] Response Code ? {code}");

                    if (code == APIResponseCode.SUCCESS)
                    {
                        Debug.Log("[UpdateCustomizedCarAPI] ?? API SUCCESS");

                        // ✅ PARSE RESPONSE
                        GameData.Instance.getUserCarListDetails =
                            json.ToObject<GameData.GetUserCarListDetails>();

                        // The whole decrypted reply was mapped onto GetUserCarListDetails above,
                        // and that assignment happens before this callback runs.
                        CarCustomizeScreenScript.Instance.UpdateCustomizeCarModelCallBack();
                    }
                    else
                    {
                        // Error codes are only logged; the loading screen is still hidden below,
                        // and no popup appears.
                        string message = json["message"]?.ToString();
                        Debug.LogWarning($"[UpdateCustomizedCarAPI] ? API Error ? {code}, Message ? {message}");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from decryption, parsing or the callback are logged, then fall
                    // through to hiding the loading screen.
                    Debug.LogError($"{TAG} ? Exception while processing response ? {ex}");
                }

                UiManager.Instance.SetLoadingScreen(false);
                break;

            // All four transport failure states share the popup path.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:

                Debug.LogWarning(
                    $"{TAG} ? Network Error ? {request.State}");

                HandleNoResponse();
                break;
        }
    }


    /// <summary>
    /// Hides UiManager's loading screen, then shows the timeout popup with its retry action.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[UpdateCustomizedCarAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// When online, closes the timeout screen and resends the stored payload; otherwise shows the
    /// screen again.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[UpdateCustomizedCarAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateCustomizedCarAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);

            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforUpdateCustomizedCar(customizeCarModel_payload);
        }
        else
        {
            Debug.LogWarning("[UpdateCustomizedCarAPI] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// When still offline, hides the no-internet screen, shows UiManager's loading screen and
    /// rechecks after 0.4 seconds.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[UpdateCustomizedCarAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateCustomizedCarAPI] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIforUpdateCustomizedCar(customizeCarModel_payload);
        }
        else
        {
            Debug.LogWarning("[UpdateCustomizedCarAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(false, true);

            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[UpdateCustomizedCarAPI] Checking Internet after delay (0.4s)");

        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Resends when online. Otherwise it brings back the no-internet screen and hides the loading
    /// screen shown by NoInternetConnectCallBack.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[UpdateCustomizedCarAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateCustomizedCarAPI] Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIforUpdateCustomizedCar(customizeCarModel_payload);
        }
        else
        {
            Debug.LogWarning("[UpdateCustomizedCarAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

}
