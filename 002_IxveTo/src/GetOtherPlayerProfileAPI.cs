/*
 * Loads another player's profile with a GET to the v2 general/profile endpoint, passing the player
 * id as the user_id query parameter. On a success response code it stores the profile in GameData
 * and asks an OtherPlayerProfileController, if one is found, to refresh. The id is kept so the
 * timeout retry and no-internet handlers can repeat the request. The global loading screen is
 * shown while the request runs, and each outcome the response callback reaches hides it.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GetOtherPlayerProfileAPI : BaseApiManager
{
    public static GetOtherPlayerProfileAPI Instance { get; private set; }

    private const string TAG = "[GetOtherPlayerProfileAPI]";

    /// <summary>
    /// Id of the last requested player, reused by both retry paths.
    /// </summary>
    private string currentPlayerId;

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

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    // ================= API CALL =================

    public void APIforGetOtherPlayerProfile(string playerId)
    {
        currentPlayerId = playerId;

        Debug.Log("[GetOtherPlayerProfileAPI] USER ID : " + playerId);

        // When offline, hides the loader, shows the no-internet screen and registers
        // NoInternetConnectCallBack to resend once the connection is back.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            // The id is appended to the query string exactly as passed in.
            string fullUrl = GetApiUrl("v2/", "general/profile?user_id=" + playerId);

            Debug.Log("[GetOtherPlayerProfileAPI] URL : " + fullUrl);

            HTTPRequest request = new HTTPRequest(new Uri(fullUrl), HTTPMethods.Get, ResponseForGetOtherPlayerProfile);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception : {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // ================= RESPONSE =================

    private void ResponseForGetOtherPlayerProfile(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetOtherPlayerProfileAPI] Response Callback Triggered");

        // Only Finished reads the response. Error, Aborted and both timeouts all go to the timeout
        // popup.
        switch (request.State)
        {
            case HTTPRequestStates.Error:
                Debug.LogError("[GetOtherPlayerProfileAPI] ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogError("[GetOtherPlayerProfileAPI] ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetOtherPlayerProfileAPI] CONNECTION TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetOtherPlayerProfileAPI] TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Finished:
                {
                    if (!response.IsSuccess)
                    {
                        Debug.LogError("[GetOtherPlayerProfileAPI] HTTP Failed");
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                        return;
                    }

                    Debug.Log("[GetOtherPlayerProfileAPI] RESPONSE : " + response.DataAsText);

                    JObject json = JObject.Parse(response.DataAsText);
                    string responseCode = json["response_code"]?.ToString();

                    // An HTTP success carrying any other response_code is handled like a failed
                    // request.
                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        Debug.Log("[GetOtherPlayerProfileAPI] SUCCESS");

                        // Replaces the previously stored profile; the controller is refreshed only
                        // after this assignment.
                        GameData.Instance.getPlayerProfileDetails =
                            json.ToObject<GameData.GetPlayerProfileResponse>();

                        // Refresh any active OtherPlayerProfileController
                        var ctrl = UnityEngine.Object.FindObjectOfType<OtherPlayerProfileController>(true);
                        // Passing true to FindObjectOfType also finds inactive objects, so a
                        // hidden controller is refreshed as well. With none in the scene, the data
                        // is only stored.
                        if (ctrl != null)
                            ctrl.GetProfileDetailsAPICallBack();

                        UiManager.Instance.SetLoadingScreen(false);
                    }
                    else
                    {
                        Debug.LogError("[GetOtherPlayerProfileAPI] API FAILED");
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }

                    break;
                }
        }
    }

    // ================= ERROR HANDLING =================

    private void HandleNoResponse()
    {
        // Hides the loader, then shows the timeout popup with this class's retry handler placed in
        // the shared slot.
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    private void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    private void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetOtherPlayerProfile(currentPlayerId);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Acts only when the connection is back. If the device is still offline, it does nothing and
    /// the no-internet screen stays as it is.
    /// </summary>
    private void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetOtherPlayerProfile(currentPlayerId);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the registered instance clears the static, so a destroyed duplicate leaves it
        // alone.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
