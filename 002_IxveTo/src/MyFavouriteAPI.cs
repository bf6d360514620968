/*
 * Sends a user's choice to mark or unmark a tournament as a favourite to the server as a JSON
 * POST, and reports any failure through the shared UiManager screens. The arguments of the latest
 * call are kept in fields so that each retry handler can resend the same request unchanged. When
 * the device is offline, the no-internet screen's action is set to NoInternetConnectCallBack,
 * which resends at once or schedules a 0.4 second recheck. A failed or rejected response instead
 * opens the timeout popup, whose retry action is ConnectionTimeoutRetryCallBack. Every retry goes
 * back through APIforMyFavouriteTournament, so the connection check runs again each time.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class MyFavouriteAPI : BaseApiManager
{
    private const string TAG = "[MyFavouriteAPI]";

    /// <summary>
    /// Relative endpoint path, passed to GetApiUrl together with "v2/" to form the request URL.
    /// </summary>
    private string myFavouriteAPIUrl = "organizer/create-favorite-tournament";  

    /// <summary>
    /// Arguments of the latest call, kept so the retry callbacks can resend the same request; each
    /// new call overwrites them.
    /// </summary>
    private string User_ID;
    private string Tournament_ID;
    private bool is_Favourite;

    /// <summary>
    /// Set by the first instance's Awake, and cleared in OnDestroy only by that same instance.
    /// </summary>
    public static MyFavouriteAPI Instance { get; private set; }

    void Awake()
    {
        // The first component to wake becomes the shared instance; any later copy destroys its
        // whole GameObject, not just this component.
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

        // Clears all three UiManager action slots, including the image-downloader one this class
        // does not assign, so prompts still on screen no longer call into this disabled component;
        // the null check covers UiManager being destroyed first during teardown.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// Stores the arguments first so a retry can reuse them. It then either shows the no-internet
    /// screen and returns, or builds and starts the POST, whose result arrives later in
    /// ResponseForAPIforMyFavouriteTournament.
    /// </summary>
    public void APIforMyFavouriteTournament(string userId, string tournamentId, bool isFavourite)
    {
        User_ID = userId;
        Tournament_ID = tournamentId;
        is_Favourite = isFavourite;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Pressing the no-internet screen's button now runs NoInternetConnectCallBack, which
            // resends with the stored arguments.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            string url = GetApiUrl("v2/", myFavouriteAPIUrl);

            Debug.Log("URL : " + url);

            FavouriteTournamentPayload payloadObj =
                new FavouriteTournamentPayload
                {
                    user_id = userId,
                    tournament_id = tournamentId,
                    is_favorite = isFavourite
                };

            // This string only feeds the log; the body that is uploaded comes from payloadObj
            // through the JSonDataStream below.
            string jsonPayload = JsonConvert.SerializeObject(payloadObj);

            Debug.Log("Payload : " + jsonPayload);

            HTTPRequest request =
                HTTPRequest.CreatePost(
                    url,
                    ResponseForAPIforMyFavouriteTournament
                );

            request.AddHeader("Content-Type", "application/json");

            request.UploadSettings.UploadStream =
                new JSonDataStream<FavouriteTournamentPayload>(payloadObj);

            // Send does not wait for the reply; the callback passed to CreatePost runs once the
            // request ends.
            request.Send();
        }
        catch (Exception ex)
        {
            // Only exceptions raised while building or starting the request end up here; the
            // loading screen is hidden, but no retry popup is shown.
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    void ResponseForAPIforMyFavouriteTournament(
        HTTPRequest request,
        HTTPResponse response)
    {
        Debug.Log("[MyFavouriteAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        // Every state listed below except a fully successful Finished ends in HandleNoResponse;
        // any state not listed falls through with no UI change.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[MyFavouriteAPI] Request Finished");

                // A non-success HTTP status is logged together with its body and handled like a
                // network failure.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[MyFavouriteAPI] ? HTTP Failed");

                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning("[MyFavouriteAPI] Message ? " + response.Message);
                    Debug.LogWarning("[MyFavouriteAPI] Body ? " + response.DataAsText);

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[MyFavouriteAPI] ? HTTP Success");
                Debug.Log("[MyFavouriteAPI] Raw Response ? " + response.DataAsText);

                // The server reports its own outcome in response_code. A missing key yields null
                // through ?. and, like any other value that differs from SUCCESS, takes the error
                // branch; for example, the body {"response_code":"X"} gives "X" and opens the
                // popup.
                string responseCode =
                    JObject.Parse(response.DataAsText)["response_code"]?.ToString();

                Debug.Log("[MyFavouriteAPI] Response Code ? " + responseCode);

                // On success this handler only logs and leaves the loading screen untouched.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[MyFavouriteAPI] ?? API SUCCESS");
                }
                else
                {
                    Debug.LogWarning("[MyFavouriteAPI] ? API Error Code ? " + responseCode);

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:

                Debug.LogError("[MyFavouriteAPI] ? Request ERROR");

                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:

                Debug.LogWarning("[MyFavouriteAPI] ? Request ABORTED");

                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:

                Debug.LogError("[MyFavouriteAPI] ? Connection TIMEOUT");

                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:

                Debug.LogError("[MyFavouriteAPI] ? Processing TIMEOUT");

                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Shared failure path: it hides the loading screen, then opens the timeout popup that is wired
    /// to retry.
    /// </summary>
    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[MyFavouriteAPI] Showing Connection Timeout Popup");

        // After this, the popup's retry button runs ConnectionTimeoutRetryCallBack.
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        UiManager.Instance.connectionTimeoutRetryAction =
            ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retry from the timeout popup. When online, it hides the popup with both values of the second
    /// flag and resends the stored request; when offline, it shows the popup again with the second
    /// flag set and waits for another press.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[MyFavouriteAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[MyFavouriteAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforMyFavouriteTournament(
                User_ID,
                Tournament_ID,
                is_Favourite
            );
        }
        else
        {
            Debug.LogWarning("[MyFavouriteAPI] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Button handler for the no-internet screen. When online, it hides that screen and resends;
    /// when offline, it replaces the screen with the loading screen and rechecks after 0.4 seconds.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[MyFavouriteAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[MyFavouriteAPI] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIforMyFavouriteTournament(
                User_ID,
                Tournament_ID,
                is_Favourite
            );
        }
        else
        {
            Debug.LogWarning("[MyFavouriteAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// This check updates the prompts and resends the request once the connection is back;
    /// CancelInvoke in OnDisable drops a pending one.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[MyFavouriteAPI] Checking Internet after delay (0.4s)");

        // Invoke finds the callback by name, so nameof keeps this call tied to the method if it is
        // renamed.
        Invoke(
            nameof(CheckInternetWithDelayCallBack),
            0.4f
        );
    }

    /// <summary>
    /// Result of the delayed recheck. When online, it hides both screens and resends the stored
    /// request; when offline, it brings back the no-internet screen with the loading screen off, so
    /// the user can press again.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[MyFavouriteAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[MyFavouriteAPI] Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);

            APIforMyFavouriteTournament(
                User_ID,
                Tournament_ID,
                is_Favourite
            );
        }
        else
        {
            Debug.LogWarning("[MyFavouriteAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Only the live singleton clears Instance, so destroying a rejected duplicate leaves the
    /// surviving instance registered.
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
