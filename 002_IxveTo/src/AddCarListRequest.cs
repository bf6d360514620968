//********************************************************//
//                    CarKiPayload
//********************************************************//


using System;
using System.IO;
using System.Text;
using Best.HTTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Serialized by Newtonsoft as the nested car_kit object, with these field names as its JSON keys.
/// </summary>
[Serializable]
public class CarKiPayload
{
    public int selectedTextureIndex;
    public int selectedSpoilerIndex;
    public int selectedTyreIndex;
    public int selectedRimsIndex;
}

//********************************************************//
//                    AddCarListPayload
//********************************************************//
[Serializable]
public class AddCarListPayload
{
    /// <summary>
    /// Field names are sent as-is as JSON keys, so renaming one changes the request body the server
    /// reads.
    /// </summary>
    public string player_id;
    public string make_id;
    public string car_id;
    public CarKiPayload car_kit;
}

//********************************************************//
//                    AddCarListAPI
//********************************************************//
public class AddCarListAPI : BaseApiManager
{
    /// <summary>
    /// Set by the first instance to run Awake; later copies destroy their GameObject.
    /// </summary>
    public static AddCarListAPI Instance { get; private set; }

    private string addCarListURL = "garage/player-car-create";
    /// <summary>
    /// Last payload passed to APIforAddCarList; every retry path resends it unchanged.
    /// </summary>
    private AddCarListPayload carList_payload;

    private const string TAG = "[AddCarListAPI]";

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
    public void APIforAddCarList(AddCarListPayload payload)
    {
        // Cached before the internet check, so a retry after the no-internet screen still has the
        // payload to send.
        carList_payload = payload;
        
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} ? No Internet");
            // Returns without showing the loading screen; the request is not sent and no response
            // callback fires.
            UiManager.Instance.SetNoInternetScreen(true, true);
            return;
        }

        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            // The URL is the active environment's root plus "v1/" plus the endpoint path, joined
            // by GetApiUrl with no separator added.
            HTTPRequest request = HTTPRequest.CreatePost(
                GetApiUrl("v1/",addCarListURL),
                ResponseForAPIforAddCarList
            );

            Debug.Log("payload" + payload);

            // ✅ Convert payload to JSON
            string plainJson = JsonConvert.SerializeObject(payload);

            // ✅ Encrypt
            string encryptedPayload = AESCrypto.EncryptJson(plainJson);

            Debug.Log($"{TAG} Payload (Plain): {plainJson}");
            Debug.Log($"{TAG} Payload (Encrypted): {encryptedPayload}");

            // ✅ Send encrypted payload
            request.UploadSettings.UploadStream =
                new MemoryStream(Encoding.UTF8.GetBytes(encryptedPayload));

            // Send returns at once; ResponseForAPIforAddCarList runs when the request reaches a
            // final state, and that is where the loading screen is hidden.
            request.Send();
        }
        catch (Exception ex)
        {
            // Any exception while building or sending is only logged; hiding the loading screen
            // keeps the UI from staying blocked, and no retry is scheduled.
            Debug.LogError($"{TAG} ? Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    // -------------------------------------------------------
    // RESPONSE CALLBACK
    // -------------------------------------------------------
    void ResponseForAPIforAddCarList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[AddCarListAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // Finished means a response arrived; IsSuccess still separates an accepted HTTP
                // status from an error status.
                if (response.IsSuccess)
                {
                    Debug.Log("[AddCarListAPI] HTTP SUCCESS. Decrypting response...");

                    // The body is expected to be encrypted text; an empty result from decryption
                    // counts as failure and ends the callback after hiding the loading screen.
                    string decryptedJson = AESCrypto.DecryptToJson(response.DataAsText);

                    if (string.IsNullOrEmpty(decryptedJson))
                    {
                        Debug.LogError("[AddCarListAPI] ? Decryption Failed");
                        UiManager.Instance.SetLoadingScreen(false);
                        return;
                    }

                    Debug.Log($"[AddCarListAPI] ?? Decrypted JSON: {decryptedJson}");

                    JObject resObj = JObject.Parse(decryptedJson);
                    // A missing key yields null through ?., which never equals SUCCESS and so
                    // takes the failure branch.
                    string responseCode = resObj["response_code"]?.ToString();
                    string activeSceneName = SceneManager.GetActiveScene().name;

                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        Debug.Log("[AddCarListAPI] ? API SUCCESS");
                        // Success is routed by active scene name; in any other scene the call
                        // succeeds with only a log line.
                        if (activeSceneName == "CarCustomizeScene")
                        {
                            CarCustomizeScreenScript.Instance.UpdateCustomizeCarModelCallBack();
                        }
                        else if(activeSceneName == "CarShowRoomScene")
                        {
                            CarShowroomUIScript.Instance.AddCarListAPICallBack();
                        }
                    }
                    else
                    {
                        // --- Server's human-readable message ---
                        string message = resObj["message"]?.ToString();

                        Debug.LogWarning($"[AddCarListAPI] ? API FAILED ? {responseCode} | {message}");
                    }
                }
                else
                {
                    Debug.LogWarning(
                        $"{TAG} ? HTTP Failed ? {response.StatusCode}"
                    );
                }

                // Reached for every Finished outcome except a failed decryption, which hid the
                // screen and returned earlier.
                UiManager.Instance.SetLoadingScreen(false);
                break;

            // All four network failure states share one path: the loading screen is hidden and the
            // timeout popup offers a manual retry.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:

                Debug.LogError(
                    $"{TAG} ? Network Error ? {request.State}"
                );

                HandleNoResponse();
                break;
        }
    }

    // -------------------------------------------------------
    // Handle No Response
    // -------------------------------------------------------

    private void HandleNoResponse()
    {

        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();

    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[AddCarListAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Registers the retry on the shared UiManager; BaseApiManager.OnDisable sets it back to
        // null when this object is disabled.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[AddCarListAPI] Retry Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[AddCarListAPI] Internet Restored ? Retrying API");

            // Hides the timeout screen with both flag values before resending the cached payload.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforAddCarList(carList_payload);

        }
        else
        {
            Debug.LogWarning("[AddCarListAPI] Internet Still Not Available");

            // Without internet the popup is shown again, so the user can press retry once more.
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);

        }
    }
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[AddCarListAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[AddCarListAPI] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            // APIforAddCarList checks the connection again and shows the loading screen itself.
            APIforAddCarList(carList_payload);
        }
        else
        {
            Debug.LogWarning("[AddCarListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            // The loading screen covers the 0.4 second wait before one more connection check.
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }
    public void CheckInternetWithDelay()
    {
        Debug.Log("[AddCarListAPI] Checking Internet after delay (0.4s)");
        // Invoke runs on this behaviour; BaseApiManager.OnDisable calls CancelInvoke, so disabling
        // the object drops a pending check.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[AddCarListAPI] Delay Callback");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[AddCarListAPI] Internet Restored");
            // The delayed check updates the screens and resends the request.
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforAddCarList(carList_payload);
        }
        else
        {
            Debug.LogWarning("[AddCarListAPI] Internet Still Not Available");
            // After this second failed check the no-internet screen stays up and the loading
            // screen is removed; no further automatic check is scheduled.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
