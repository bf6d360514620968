using System;
using System.IO;
using Best.HTTP;
using Best.HTTP.Request.Upload; // For JsonDataUpload
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

/// <summary>
/// Request body for the main fixtures screen. Field names match the backend JSON keys, so do not
/// rename them.
/// </summary>
[Serializable]
public class FixturesListingPayload
{
    public string user_id;
    public int start_index;
    public int length;
    public string tournament_id;
    public bool filter_by_user;
    public string search_key;

}

/// <summary>
/// Request body for the compact screen; it has no filter or search fields, so those are never sent.
/// </summary>
[Serializable]
public class FixturesListingSmallPayload
{
    public string user_id;
    public int start_index;
    public int length;
    public string tournament_id;
}

/// <summary>
/// Singleton that pages fixtures for two screens: the main fixtures list and the compact scorecard
/// view. They share the paging state but keep separate request ids.
/// </summary>
public class FixturesListingAPIController : BaseApiManager
{
    [Header("View Result Script Reference")]
    [Tooltip("Assign the ViewResultScript component from the active screen")]
    
    public ViewResultScript viewResult;
    
    /// <summary>
    /// Cleared when a page comes back short or with no next_index; APINextFixturesListing stops
    /// while it is false.
    /// </summary>
    public bool hasMoreData = true;

    public System.Action OnSmallFixturesListingSuccess;

    public static FixturesListingAPIController Instance { get; private set; }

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

    /// <summary>
    /// Page size sent as length. A page with fewer rows than this means the end of the list.
    /// </summary>
    private int pageLength = 10;

    private string searchKey = "";
    private int startIndex;
    private string tournamentID;
    private bool filterByUser;

    private const string TAG = "[FixturesListingAPIController]";
    private const string FIXTURES_URL_PATH = "organizer/fixtures";

    // ── Main / Normal fixtures screen flag (scorecard screen is 0 so default must be FALSE) ──
    private bool isSmallFixturesScreen = false;

    // ── Small / multi-match screen: kill switch ───────────────────────────────
    private bool cancelSmallFixturesResponse = false;

    // Generation counters — bumped on every new small/all fixtures request; echoed in the
    // callback (captured in the anonymous Action) and checked before consuming a response.
    // SMALL = "SCORECARD CONTROLLER" tournament screen; FIXTURES = "FIXTURES SCREEN" (MatchList).
    private int smallFixturesRequestId = 0;
    private int fixturesRequestId = 0;


    protected override void Start()
    {
        base.Start();
    }

    #region Main Fixtures Screen API
    /// <summary>
    /// Main / normal fixtures listing — called from FixturesListingController (0 in view result).
    /// Sets isSmallFixturesScreen = FALSE.
    /// </summary>
    /// Re-entrancy guard: while a MatchList request is in flight (until finish/timeout/error),
    /// pagination requests (startIndex > 0) are ignored.
    public bool isLoading;

    /// <summary>
    /// A first page (startIndex 0) may always interrupt an in-flight request; later pages are
    /// dropped while one is loading, so a scroll cannot send duplicates.
    /// </summary>
    public void APIFixturesListing(int startIndex, string tournamentID, bool filterByUser, string searchKey)
    {
        Debug.Log("APIFixturesListing CALLED");
        if (isLoading && startIndex != 0) { return; }

        isSmallFixturesScreen = false;
        // Bumped before any early return, so even an offline call makes older responses stale.
        fixturesRequestId++;

        // Kept in fields because the retry callbacks rebuild the request from them.
        this.startIndex = startIndex;
        this.tournamentID = tournamentID;
        this.filterByUser = filterByUser;
        this.searchKey = searchKey;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // Fixtures screen has no LoadingScreenParent — do NOT call SetLoadingScreen(true) here.
            // It would call turnLoaderOnOFF(false) immediately after, making the flash invisible.

            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;

            // Stop SCORECARD CONTROLLER (small) loader since main fixtures is taking over
            var ctrl = FindFirstObjectByType<FixturesListingController>();
            if (ctrl != null)
                ctrl.ForceStopSmallFixturesLoader();

            // Stop VIEW RESULT loader as well
            if (viewResult != null && viewResult.loader != null)
                viewResult.loader.SetActive(false);

            return;
        }

        Internal_PerformRequest();
    }
    #endregion

    #region Small / Multi-Match Fixtures Screen API
    /// <summary>
    /// Small / multi-match fixtures listing.
    /// Sets isSmallFixturesScreen = TRUE so that when the response arrives:
    ///   • tableLoader  is NOT touched
    ///   • viewResult   IS  called (to rebuild the scroll rect)
    /// </summary>
    public void APIFixturesListingForSmallScreen(int startIndex, string tournamentID)
    {
        Debug.Log("APIFixturesListingForSmallScreen CALLED");
        // Blocked by any in-flight request, including a main-screen one, since isLoading is
        // shared.
        if (isLoading) { return; }

        isSmallFixturesScreen = true;
        cancelSmallFixturesResponse = false; // reset kill switch for this new request
        smallFixturesRequestId++;

        this.startIndex = startIndex;
        this.tournamentID = tournamentID;
        // Filter and search are reset so a later retry cannot carry main-screen values into a
        // compact request.
        filterByUser = false;
        searchKey = "";

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // Scorecard tournament screen turns on the "new LoadingScreenParent". With no connection,
            // waiting for the timeout replaces the loader with the connection-timeout popup.
            // -> hide the loader immediately + show the No Internet popup.
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;

            // Stop SCORECARD CONTROLLER (small) loader immediately on offline start
            var ctrl = FindFirstObjectByType<FixturesListingController>();
            if (ctrl != null)
                ctrl.ForceStopSmallFixturesLoader();

            // Stop VIEW RESULT loader as well
            if (viewResult != null && viewResult.loader != null)
                viewResult.loader.SetActive(false);

            return;
        }

        Internal_PerformRequest();
    }
    #endregion

    // ── Initial Fixtures Listing API ─────────────────
    public void APIInitialFixturesListing()
    {
        // Resetting here lets a fresh tournament page again after a previous one ran out.
        hasMoreData = true;

        APIFixturesListing(
            0,
            GameSessionManager.Instance.tournamentID,
            false,
            ""
        );
    }

    // ── Next Page API ────────────────────────────────
    public void APINextFixturesListing()
    {
        if (!hasMoreData)
        {
            Debug.Log("No more fixtures to load");
            return;
        }

        // Paging continues from next_index in the stored response, so it needs an earlier
        // successful load.
        if (GameData.Instance.getFixturesResponse == null)
        {
            Debug.LogWarning("Previous fixtures response null");
            return;
        }

        // Example: a stored next_index of 10 requests rows 10 to 19 with length 10. Null means the
        // server has no more rows.
        int? nextIndex =
            GameData.Instance.getFixturesResponse.next_index;

        if (!nextIndex.HasValue)
        {
            hasMoreData = false;
            Debug.Log("next_index null, pagination stopped");
            return;
        }

        APIFixturesListing(
            nextIndex.Value,
            GameSessionManager.Instance.tournamentID,
            filterByUser,
            searchKey
        );
    }
    #region Request Internal
    private void Internal_PerformRequest()
    {
        Debug.Log("Fixture Listing Internal_PerformRequest");
        try
        {
            // Set before the send and cleared in the callback or in the catch; HandleNoResponse
            // also clears it.
            isLoading = true;
            var controller = FindFirstObjectByType<FixturesListingController>();
            // The table loader is only for the first page of the main screen; paging keeps the
            // existing rows visible.
            if (!isSmallFixturesScreen && controller != null && !controller.isPagination)
                controller.ShowTableLoader();

            string _url = GetApiUrl("v21/", FIXTURES_URL_PATH);
            Debug.Log($"[FixturesListingAPIController] URL => {_url}");

            // The screen kind and id are captured now, because the fields may change before the
            // response arrives.
            bool requestIsSmallScreen = isSmallFixturesScreen;
            int requestId = requestIsSmallScreen ? smallFixturesRequestId : fixturesRequestId;
            HTTPRequest request = HTTPRequest.CreatePost(_url, (req, res) =>
            {
                ResponseForAPIFixturesListing(req, res, requestIsSmallScreen, requestId);
            });

            // ── Choose payload based on screen ────────────────────────────────
            if (isSmallFixturesScreen)
            {
                FixturesListingSmallPayload smallPayload = new FixturesListingSmallPayload
                {
                    user_id = GameSessionManager.Instance.userID,
                    start_index = startIndex,
                    length = pageLength,
                    tournament_id = tournamentID,
                };

                string _data_small = JsonConvert.SerializeObject(smallPayload, Formatting.Indented);
                Debug.Log($"[FixturesListingAPIController] SMALL SCREEN PAYLOAD SENDING => \n{_data_small}");

                request.UploadSettings.UploadStream = new JSonDataStream<FixturesListingSmallPayload>(smallPayload);
            }
            else
            {
                FixturesListingPayload payload = new FixturesListingPayload
                {
                    user_id = GameSessionManager.Instance.userID,
                    start_index = startIndex,
                    length = pageLength,
                    tournament_id = tournamentID,
                    filter_by_user = filterByUser,
                    search_key = searchKey ?? "",
                };

                string _data = JsonConvert.SerializeObject(payload, Formatting.Indented);
                Debug.Log($"[FixturesListingAPIController] STANDARD SCREEN PAYLOAD SENDING => \n{_data}");

                request.UploadSettings.UploadStream = new JSonDataStream<FixturesListingPayload>(payload);
            }

            request.Send();
        }
        catch (Exception e)
        {
            isLoading = false;
            Debug.LogError($"[FixturesListingAPIController] Exception: {e.Message}");
            if (!isSmallFixturesScreen)
            {
                var ctrl = FindFirstObjectByType<FixturesListingController>();
                if (ctrl != null)
                    ctrl.HideTableLoader();
            }
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    #endregion

    #region Response Handlers
    /// <summary>
    /// Handles the API response.
    ///
    /// SMALL SCREEN  (isSmallFixturesScreen = true):
    ///   • Parses data and stores in GameData.
    ///   • Does NOT touch tableLoader; hides the UiManager loading screen.
    ///   • Calls viewResult.StartCoroutine(viewResult.RebuildAndEnableScrollCoroutine())
    ///     so the ScrollRect can rebuild after the small fixtures list is populated.
    /// NORMAL SCREEN (isSmallFixturesScreen = false):
    ///   • Same as above, but calls FindFirstObjectByType<FixturesListingController>() instead.
    /// </summary>

    void ResponseForAPIFixturesListing(HTTPRequest request, HTTPResponse response, bool requestIsSmallScreen, int requestId)
    {
        // Cleared before the stale check, so a discarded response still releases the loading
        // guard.
        isLoading = false;

        // Discard stale responses from superseded requests (e.g. the "Show All" companion
        // request clobbering the user's normal tournament).
        // SMALL and FIXTURES screens track independent ids so a late scorecard-screen response
        // can never clobber the MatchList (show all) context, and vice versa.
        if (requestIsSmallScreen)
        {
            // A compact response is dropped if the screen was closed (kill switch) or a newer
            // compact request was sent.
            if (cancelSmallFixturesResponse || requestId != smallFixturesRequestId)
            {
                UiManager.Instance.SetLoadingScreen(false);
                return;
            }
        }
        else if (requestId != fixturesRequestId)
        {
            Debug.Log($"{TAG} Discarding stale fixtures response (id {requestId}, current {fixturesRequestId})");
            UiManager.Instance.SetLoadingScreen(false);
            return;
        }

        // The handler uses the current isSmallFixturesScreen field, not the captured flag, to
        // decide which screen's UI to update.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                var react = JObject.Parse(response.DataAsText);
                string responseCode = react["response_code"]?.ToString();

                Debug.Log($"Fixture Listing : {response.DataAsText}");

                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    // ✅ Success — always hide tableLoader if we're on normal screen
                    if (!isSmallFixturesScreen)
                    {
                        var ctrl = FindFirstObjectByType<FixturesListingController>();
                        if (ctrl != null)
                            ctrl.HideTableLoader();
                    }
                    UiManager.Instance.SetLoadingScreen(false);

                    // Parse response
                    var fixturesResponse = JsonConvert.DeserializeObject<GameData.GetFixturesListingResponse>(response.DataAsText);

                    // A success with no data hides the loaders but leaves the stored list and
                    // hasMoreData unchanged.
                    if (fixturesResponse == null || fixturesResponse.data == null)
                        return;

                    // The first page replaces the stored list; later pages are appended and take
                    // the newest paging fields.
                    if (startIndex == 0 || GameData.Instance.getFixturesResponse == null)
                    {
                        GameData.Instance.getFixturesResponse = fixturesResponse;
                    }
                    else
                    {
                        GameData.Instance.getFixturesResponse.data.AddRange(
                            fixturesResponse.data
                        );

                        GameData.Instance.getFixturesResponse.next_index =
                            fixturesResponse.next_index;

                        GameData.Instance.getFixturesResponse.total_length =
                            fixturesResponse.total_length;

                        GameData.Instance.getFixturesResponse.start_index =
                            fixturesResponse.start_index;

                        GameData.Instance.getFixturesResponse.limit =
                            fixturesResponse.limit;
                    }

                    // ✅ SET UPCOMING MATCH ID

                    if (fixturesResponse.data != null && fixturesResponse.data.Count > 0)
                    {
                        // Picks the first scheduled, non-"window" match in this page that includes
                        // the current user. Earlier pages are not searched.
                        var upcomingMatch = fixturesResponse.data.Find(m =>
                            m.status != null &&
                            (m.status.ToLower().Trim() == "scheduled") &&
                            m.type != null &&
                            (m.type.ToLower().Trim() != "window") &&
                            m.match_participants != null &&
                            m.match_participants.Exists(p =>
                                p.player_id == GameSessionManager.Instance.userID));

                        if (upcomingMatch != null)
                        {
                            GameSessionManager.Instance.matchID = upcomingMatch.id;
                        }

                        // The match timer is stopped whenever the page has any rows, even if no
                        // upcoming match was found.
                        if (MatchTimerManager.Instance != null)
                        {
                            MatchTimerManager.Instance.StopTimer();
                        }
                    }

                    // Example: length 10 and 7 rows returned ends paging even when next_index is
                    // present.
                    if (!fixturesResponse.next_index.HasValue ||
                        fixturesResponse.data.Count < pageLength)
                    {
                        hasMoreData = false;
                    }
                    else
                    {
                        hasMoreData = true;
                    }

                    // ✅ Path 2 — Scorecard Controller screen: hide LoadingScreenParent
                    if (isSmallFixturesScreen)
                    {
                        // Searched by name in the scene, so renaming that object silently leaves
                        // the loader showing.
                        GameObject smallLoadingParent = GameObject.Find("LoadingScreenParent");
                        if (smallLoadingParent != null)
                            smallLoadingParent.SetActive(false);

                        // ✅ Always call callback — SCORECARD CONTROLLER instance die ho toh bhi
                        // FixturesListingController static subscriber loader turn off kar do
                        try
                        {
                            // The subscriber is isolated so one that throws cannot skip the scroll
                            // rebuild below.
                            OnSmallFixturesListingSuccess?.Invoke();
                        }
                        catch (System.Exception cbEx)
                        {
                            Debug.LogError($"[FixturesListingAPIController] Small Fixtures Callback Error: {cbEx.Message}");
                        }

                        // ✅ Rebuild VIEW RESULT ScrollRect
                        if (viewResult != null && viewResult.gameObject.activeInHierarchy)
                        {
                            Debug.Log("View result found for small screen");
                            viewResult.StartCoroutine(
                                viewResult.RebuildAndEnableScrollCoroutine()
                            );
                        }
                        else if (viewResult != null)
                        {
                            Debug.LogWarning("[API] ViewResultScript found but GameObject is inactive, skipping coroutine");
                        }
                        else
                        {
                            Debug.LogError("[API] ViewResultScript could not be found in the current scene hierarchy!");
                        }

                        // The compact path returns here so the main-screen controller callback
                        // below never runs for it.
                        return;
                    }

                    // ✅ Path 1 — Normal/Main screen
                    // Path 1 Fixtures Listing Screen only (isSmallFixturesScreen == false)
                    var fixturesController = FindFirstObjectByType<FixturesListingController>();
                    if (fixturesController != null)
                    {
                        fixturesController.FixturesListingAPICallBackSuccess();
                    }

                    // ✅ Rebuild VIEW RESULT ScrollRect
                    if (viewResult != null && viewResult.gameObject.activeInHierarchy)
                    {
                        Debug.Log("View result found for normal screen");
                        viewResult.StartCoroutine(
                            viewResult.RebuildAndEnableScrollCoroutine()
                        );
                    }
                    else if (viewResult != null)
                    {
                        Debug.LogWarning("[API] ViewResultScript found but GameObject is inactive, skipping coroutine");
                    }
                    else
                    {
                        Debug.LogError("[API] ViewResultScript could not be found in the current scene hierarchy!");
                    }
                }
                else
                {
                    // API returned error response code
                    if (!isSmallFixturesScreen)
                    {
                        var ctrl = FindFirstObjectByType<FixturesListingController>();
                        if (ctrl != null)
                            ctrl.HideTableLoader();
                    }
                    UiManager.Instance.SetLoadingScreen(false);
                    // An error response_code is shown as the timeout popup, so Retry re-sends the
                    // same request.
                    HandleNoResponse();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[FixturesListingAPIController] JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            HandleNoResponse();
        }
    }

    #endregion

    #region No Response Handling

    /// <summary>
    /// Common failure cleanup; it stops every loader either screen may have shown before the popup.
    /// </summary>
    void HandleNoResponse()
    {
        isLoading = false;
        // Stop SCORECARD CONTROLLER (small) loader — limit used on retry may equal
        // current page size, meaning hasMoreData would stay true leaving it spinning.
        var ctrl = FindFirstObjectByType<FixturesListingController>();
        if (ctrl != null)
            ctrl.ForceStopSmallFixturesLoader();

        // Stop VIEW RESULT loader — done here (not in EnableNoResponsePopup) because
        // EnableNoResponsePopup may be called directly by the VIEW RESULT's own timeout
        // retry action; if the loader were stopped there it would be left spinning.
        if (viewResult != null && viewResult.loader != null)
            viewResult.loader.SetActive(false);

        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Public because other code may raise the popup directly; it only wires retry and does not
    /// stop loaders.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        if (isSmallFixturesScreen)
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true,false);
            UiManager.Instance.connectionTimeoutRetryAction = () =>
            {
                APIFixturesListingForSmallScreen(startIndex, tournamentID);
            };
            return;
        }

        // Normal fixtures screen retry
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            var ctrl = FindFirstObjectByType<FixturesListingController>();
            if (ctrl != null)
                ctrl.LoadFixturesForSelectedTournament();
            else
                APIFixturesListing(startIndex, tournamentID, filterByUser, searchKey);
        };
    }
    #endregion

    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (isSmallFixturesScreen)
            {
                APIFixturesListingForSmallScreen(startIndex, tournamentID);
                return;
            }

            var ctrl = FindFirstObjectByType<FixturesListingController>();
            if (ctrl != null)
                ctrl.LoadFixturesForSelectedTournament();
            else
                APIFixturesListing(startIndex, tournamentID, filterByUser, searchKey);
        }
        else
        {
            // Still offline: a loader shows for 0.4 s before the check runs again once.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }
    public void CheckInternetWithDelay()
    {
        // Invoke uses the method name, so renaming the callback breaks this silently.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);
            if (isSmallFixturesScreen)
            {
                APIFixturesListingForSmallScreen(startIndex, tournamentID);
                return;
            }
            var ctrl = FindFirstObjectByType<FixturesListingController>();
            if (ctrl != null)
                ctrl.LoadFixturesForSelectedTournament();
            else
                APIFixturesListing(startIndex, tournamentID, filterByUser, searchKey);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }//ADDED TO RESOLVE INTERNET ISSUE

    #region Small Screen Data Management

    /// <summary>
    /// Small screen close hone pe call karo:
    /// - next_index reset karo
    /// - GameData clear karo
    /// - Loading screen band karo
    /// </summary>
    public void ClearSmallFixturesDataOnClose()
    {
        // The id bump also makes any in-flight compact response stale even after a later request
        // resets the kill switch.
        cancelSmallFixturesResponse = true; // ✅ kill switch — in-flight response discard karo
        smallFixturesRequestId++;
        // Cleared so reopening the compact screen is not blocked by a request it will never
        // consume.
        isLoading = false;                  // in-flight guard reset — close phir reopen ke liye
        hasMoreData = true;
        isSmallFixturesScreen = false;

        if (GameData.Instance != null)
            GameData.Instance.getFixturesResponse = null;

        if (UiManager.Instance != null)
            UiManager.Instance.SetLoadingScreen(false);
    }

    #endregion
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
            Instance = null;
    }
}
