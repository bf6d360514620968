/*
 * Posts tournament, user and team IDs as JSON to the tournament-view endpoint and passes the
 * result to the stages screen. The entry method drops calls while a request is in flight, stores
 * the IDs in fields, and either shows the no-internet screen or sends the request. While sending,
 * it shows the table loader of the first ViewStagesUIScript found. The callback clears the busy
 * flag, validates and stores a TournamentViewResponse on GameData, and tells the UI script it
 * succeeded. Every other outcome hides the loaders and opens the connection-timeout popup, and its
 * retry, like the no-internet retries, calls the entry method again with the stored IDs.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable so JsonUtility can print it; the snake_case field names appear as the keys in the
/// logged JSON.
/// </summary>
[System.Serializable]
public class ViewStagesPayload
{
    public string tournament_id;
    public string user_id;
    public string team_id;
}
public class ViewStagesAPIController : BaseApiManager
{
    /// <summary>
    /// Awake overwrites this without a check, so the most recently woken instance is the one
    /// reachable here.
    /// </summary>
    public static ViewStagesAPIController Instance { get; private set; }

    /// <summary>
    /// Busy flag: set just before sending and cleared in the callback, the catch block and
    /// HandleNoResponse. While it is true, new calls, including retries, are silently dropped.
    /// </summary>
    private bool isLoading = false;
    private const string TAG = "[ViewStagesAPIController]";
    private const string VIEW_STAGES_URL_PATH = "player/tournament-view";

    private string tournamentID;
    private string userID;
    private string teamID;

    private void Awake()
    {
        Instance = this;
    }

    public void APIViewStages(string tournamentID, string userID, string teamID)
    {
        UnityEngine.Debug.Log("APIViewStages CALLED");

        // Checked before the IDs are stored, so a dropped call cannot change the IDs a pending
        // retry will use.
        if (isLoading) return;

        this.tournamentID = tournamentID;
        this.userID = userID;
        this.teamID = teamID;

        // The offline branch never sets the busy flag, so the later retry is not blocked.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            var ui = UnityEngine.Object.FindFirstObjectByType<ViewStagesUIScript>();
            if (ui != null)
                ui.HideTableLoader();

            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.noInternetConnectAction =
                () => APIViewStages(this.tournamentID, this.userID, this.teamID);

            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // Set before anything that can throw, which is why the catch below has to reset it.
            isLoading = true;

            // Show ViewStages loader
            ViewStagesUIScript ui = UnityEngine.Object.FindFirstObjectByType<ViewStagesUIScript>();
            if (ui != null)
                ui.ShowTableLoader();

            string url = GetApiUrl("v1/", VIEW_STAGES_URL_PATH);
            UnityEngine.Debug.Log("[ViewStagesAPIController] URL => " + url);

            var request = HTTPRequest.CreatePost(url, ResponseForAPIViewStages);

            ViewStagesPayload payload = new ViewStagesPayload
            {
                tournament_id = tournamentID,
                user_id = userID,
                team_id = teamID
            };

            UnityEngine.Debug.Log("VIEW STAGES PAYLOAD:\n" + JsonUtility.ToJson(payload, true));

            request.UploadSettings.UploadStream =
                new JSonDataStream<ViewStagesPayload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            isLoading = false;

            UnityEngine.Debug.LogError("[ViewStagesAPIController] Exception: " + ex.Message);

            var ui = UnityEngine.Object.FindFirstObjectByType<ViewStagesUIScript>();
            if (ui != null)
                ui.HideTableLoader();

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIViewStages(HTTPRequest request, HTTPResponse response)
    {
        UnityEngine.Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // Cleared first, so every branch below, including the early returns, leaves the controller
        // able to send again.
        isLoading = false;

        if (response == null)
        {
            UnityEngine.Debug.LogError("[ViewStagesAPIController] Response NULL");
            HandleNoResponse();
            return;
        }

        UnityEngine.Debug.Log("[ViewStagesAPIController] Raw Response Body: " + response.DataAsText);

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                var raw = response.DataAsText;
                JObject json = JObject.Parse(raw);

                string code = json["response_code"]?.ToString();

                if (response.IsSuccess && code == APIResponseCode.SUCCESS)
                {
                    UnityEngine.Debug.Log("VIEW STAGES API SUCCESS");


                    var ui = UnityEngine.Object.FindFirstObjectByType<ViewStagesUIScript>();
                    if (ui != null)
                        ui.HideTableLoader();

                    UiManager.Instance.SetLoadingScreen(false);

                    // Second parse of the same text into the typed model; a null object or null
                    // data logs and returns with the loaders hidden and no popup.
                    GameData.TournamentViewResponse tournamentResponse =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<GameData.TournamentViewResponse>(response.DataAsText);

                    if (tournamentResponse == null || tournamentResponse.data == null)
                    {
                        UnityEngine.Debug.LogError("View stages response/data null");
                        return;
                    }

                    // Stored only after validation, so GameData keeps its previous response when
                    // the new one has no data.
                    GameData.Instance.tournamentViewResponse = tournamentResponse;

                    if (ui == null)
                    {
                        UnityEngine.Debug.LogError("ViewStagesUIScript NULL");
                        return;
                    }

                    // Called after GameData is updated, so the UI script sees the new response.
                    ui.ViewStagesAPICallBackSuccess();
                }
                else
                {
                    var ui = UnityEngine.Object.FindFirstObjectByType<ViewStagesUIScript>();
                    if (ui != null)
                        ui.HideTableLoader();

                    UiManager.Instance.SetLoadingScreen(false);

                    UnityEngine.Debug.LogWarning("[ViewStagesAPIController] API Error: " + code);
                    // Every non-success code, whatever its value, goes to the timeout popup;
                    // nothing is handled per code here.
                    HandleNoResponse();
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                UnityEngine.Debug.LogError($"{TAG} Full Exception:\n{ex}");
                HandleNoResponse();
            }
        }
        else
        {
            UnityEngine.Debug.LogError($"{TAG} Request Failed State: {request.State}");
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Resets the busy flag again so the popup's retry can send, even when this runs straight after
    /// the callback cleared it.
    /// </summary>
    private void HandleNoResponse()
    {
        isLoading = false;

        var ui = UnityEngine.Object.FindFirstObjectByType<ViewStagesUIScript>();
        if (ui != null)
            ui.HideTableLoader();

        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true);

        UiManager.Instance.connectionTimeoutRetryAction =
            () => APIViewStages(tournamentID, userID, teamID);
    }

    /// <summary>
    /// Resends when the connection is back; otherwise it closes the popup and re-checks once after
    /// 0.4 s.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIViewStages(tournamentID, userID, teamID);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Toggles the popup and resends the request when the connection is back.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIViewStages(tournamentID, userID, teamID);
        }
        else
            UiManager.Instance.SetNoInternetScreen(true, true);
    }

    /// <summary>
    /// Clears the static reference only if it still points here, so destroying an older instance
    /// leaves a newer one registered.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
            Instance = null;
    }
}
