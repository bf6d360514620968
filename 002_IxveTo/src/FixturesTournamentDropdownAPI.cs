/*
 * Fetches pages of tournaments for a fixtures dropdown by posting a search-and-filter payload, and
 * keeps the merged result in GameData. APIForTournamentDropdown starts a fresh search at index 0.
 * APINextTournamentDropdown reads next_index from the stored response and requests the following
 * page, which the response callback appends to the stored list instead of replacing it. The fields
 * isLoading, hasMoreData and isPagination carry state from the request to its callback. When
 * offline, the payload is still built and the no-internet screen gets a callback that rebuilds and
 * resends it; results reach listeners through OnTournamentDropdownFetched as true or false.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Best.HTTP;
using Best.HTTP.Request.Upload;

public class FixturesTournamentDropdownAPI : BaseApiManager
{
    // ================= SHARED URL =================
    private string tournamentListURL = "organizer/tournaments/list";
    /// <summary>
    /// Sent as the page length and also used as the stop threshold: a page with fewer than 15 items
    /// ends pagination.
    /// </summary>
    private int pageLength = 15;
    /// <summary>
    /// Kept in a field so that later pages repeat the same search text as the first page.
    /// </summary>
    private string searchKey = "";

    private const string TAG = "[FixturesTournamentDropdownAPI]";

    // ================= SINGLETON =================
    public static FixturesTournamentDropdownAPI Instance { get; private set; }

    /// <summary>
    /// Invoked with true after a successful parse and merge, and with false when offline, on a send
    /// exception, on a null response, on a non-success code or on a parse failure.
    /// </summary>
    public System.Action<bool> OnTournamentDropdownFetched;

    /// <summary>
    /// Rebuilt on every call to Internal_CreatePayloadAndRequest from the current paging fields and
    /// session ids, then serialized as the request body.
    /// </summary>
    private FixturesTournamentDropdownPayload cachedPayload;

    private int startIndex = 0;
    /// <summary>
    /// Tells the callback whether to replace the stored response (fresh search) or append to it
    /// (next page).
    /// </summary>
    private bool isPagination = false;

    /// <summary>
    /// Set just before sending and cleared in the callback or on a send exception; only
    /// APINextTournamentDropdown checks it, so a fresh search can start while a page is loading.
    /// </summary>
    public bool isLoading = false;
    public bool hasMoreData = true;

    private void Awake()
    {
        // The first instance wins; any later copy destroys its whole GameObject.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    public void APIForTournamentDropdown(string searchText)
    {
        Debug.Log("search: " + searchText);
        startIndex = 0;
        // A null search becomes an empty string so the payload always carries a string.
        searchKey = searchText ?? "";
        isPagination = false;
        // Reset so that a new search can page again even after the previous search ran out of
        // data.
        hasMoreData = true;

        Internal_CreatePayloadAndRequest();
    }

    public void APINextTournamentDropdown()
    {
        if (isLoading) return;
        if (!hasMoreData)
        {
            Debug.Log("[FixturesTournamentDropdownAPI] No more tournaments to load");
            return;
        }

        // next_index is nullable; a missing stored response or a null next_index means the server
        // offered no further page.
        if (GameData.Instance.fixturesTournamentDropdownResponse == null ||
            GameData.Instance.fixturesTournamentDropdownResponse.next_index == null)
        {
            hasMoreData = false;
            Debug.Log("[FixturesTournamentDropdownAPI] next_index null, pagination stopped");
            return;
        }

        // Example: if the first page answered with next_index 15, this request asks for
        // start_index 15 with length 15.
        startIndex = GameData.Instance.fixturesTournamentDropdownResponse.next_index.Value;
        isPagination = true;

        Internal_CreatePayloadAndRequest();
    }

    private void Internal_CreatePayloadAndRequest()
    {
        // Asks for published, completed tournaments, newest first, limited by the session's player
        // and team; team_id is sent as null rather than an empty string when the session has no
        // team.
        cachedPayload = new FixturesTournamentDropdownPayload
        {
            start_index = startIndex,
            length = pageLength,
            search = searchKey,
            sort_by = "created_at",
            sort_order = "desc",
            is_completed = true,
            filters = new FixturesTournamentFilters
            {
                player_id = GameSessionManager.Instance.userID,
                status = "published",
                user_registered_tournament = true,
                my_matches = true,
                team_id = string.IsNullOrEmpty(GameSessionManager.Instance.teamID) ? null : GameSessionManager.Instance.teamID
            }
        };

        // The payload is built before this check so the retry callbacks can call this method again
        // and rebuild it from the current fields.
        if (UiManager.Instance.IsInternetAvailable() == false)
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            OnTournamentDropdownFetched?.Invoke(false);
            return;
        }

        Internal_PerformRequest();
    }

    /// <summary>
    /// Hooked to the no-internet screen; if the connection is still down it shows the loader and
    /// checks once more after 0.4 seconds.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable() == true)
        {
            UiManager.Instance.SetNoInternetScreen(false);
            Internal_CreatePayloadAndRequest();
            return;
        }
        UiManager.Instance.SetNoInternetScreen(false);
        UiManager.Instance.SetLoadingScreen(true);
        CheckInternetWithDelay();
    }

    public void CheckInternetWithDelay()
    {
        // Invoke looks the method up by name, so renaming the callback breaks this call without a
        // compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable() == true)
        {
            UiManager.Instance.SetNoInternetScreen(false);
            Internal_CreatePayloadAndRequest();
            return;
        }
        // A second failed check shows the screen again and schedules no further automatic check.
        UiManager.Instance.SetNoInternetScreen(true);
        UiManager.Instance.SetLoadingScreen(false);
    }

    private void Internal_PerformRequest()
    {
        try
        {
            isLoading = true;

            // The version prefix and path are joined into a full URL by the base class.
            string url = GetApiUrl("v1/", tournamentListURL);
            Debug.Log($"[FixturesTournamentDropdownAPI] URL => {url}");

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseCallback);

            string pretty = JsonConvert.SerializeObject(cachedPayload, Formatting.Indented);
            Debug.Log($"[FixturesTournamentDropdownAPI] PAYLOAD => \n{pretty}");

            // The payload object is written as JSON into the request body by the upload stream.
            request.UploadSettings.UploadStream = new JSonDataStream<FixturesTournamentDropdownPayload>(cachedPayload);
            request.Send();
        }
        catch (System.Exception ex)
        {
            // Cleared here as well, otherwise a failed send would block all later pagination.
            isLoading = false;
            Debug.LogError($"{TAG} Exception => {ex}");
            UiManager.Instance.SetLoadingScreen(false);
            OnTournamentDropdownFetched?.Invoke(false);
        }
    }

    private void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        // Cleared before any branch so every path below leaves loading off and the loader hidden.
        isLoading = false;
        UiManager.Instance.SetLoadingScreen(false);

        if (response == null)
        {
            Debug.LogError("[FixturesTournamentDropdownAPI] RESPONSE NULL");
            OnTournamentDropdownFetched?.Invoke(false);
            return;
        }

        Debug.Log($"[FixturesTournamentDropdownAPI] RESPONSE => {response.DataAsText}");

        try
        {
            JObject json = JObject.Parse(response.DataAsText);

            string responseCode = json["response_code"]?.ToString();

            // Both the HTTP status and the response_code field must report success.
            if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
            {
                Debug.Log("[FixturesTournamentDropdownAPI] SUCCESS");

                var parsed = json.ToObject<GameData.FixturesTournamentDropdownResponse>();

                // Replace on a fresh search, and also on a page request when nothing is stored
                // yet.
                if (!isPagination || GameData.Instance.fixturesTournamentDropdownResponse == null)
                {
                    GameData.Instance.fixturesTournamentDropdownResponse = parsed;
                }
                else
                {
                    if (GameData.Instance.fixturesTournamentDropdownResponse.data == null)
                    {
                        GameData.Instance.fixturesTournamentDropdownResponse.data =
                            new List<GameData.FixturesTournamentDropdownItem>();
                    }

                    if (parsed.data != null && parsed.data.Count > 0)
                    {
                        GameData.Instance.fixturesTournamentDropdownResponse.data.AddRange(parsed.data);
                    }

                    // Paging fields take the latest page's values so the next call continues after
                    // the appended items.
                    GameData.Instance.fixturesTournamentDropdownResponse.next_index = parsed.next_index;
                    GameData.Instance.fixturesTournamentDropdownResponse.total_count = parsed.total_count;
                    GameData.Instance.fixturesTournamentDropdownResponse.start_index = parsed.start_index;
                    GameData.Instance.fixturesTournamentDropdownResponse.length = parsed.length;
                }

                // Example: a full page of 15 with a next_index keeps paging on; a page of 7 stops
                // it even if next_index is set.
                if (parsed.next_index == null ||
                    parsed.data == null ||
                    parsed.data.Count < pageLength)
                {
                    hasMoreData = false;
                }
                else
                {
                    hasMoreData = true;
                }

                int totalLoaded = GameData.Instance.fixturesTournamentDropdownResponse.data != null ?
                    GameData.Instance.fixturesTournamentDropdownResponse.data.Count : 0;

                Debug.Log($"{TAG} TOTAL LOADED TOURNAMENTS = {totalLoaded}");
                Debug.Log($"{TAG} NEXT INDEX = {GameData.Instance.fixturesTournamentDropdownResponse.next_index}");

                OnTournamentDropdownFetched?.Invoke(true);
            }
            else
            {
                Debug.LogWarning("[FixturesTournamentDropdownAPI] FAILED => " + responseCode);
                OnTournamentDropdownFetched?.Invoke(false);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[FixturesTournamentDropdownAPI] JSON CRASH CAUGHT EARLY IN SCRIPT PIPELINE => " + ex.Message + "\nStack Trace: " + ex.StackTrace);
            OnTournamentDropdownFetched?.Invoke(false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the static reference only if it still points at this object.
        if (Instance == this) Instance = null;
    }
}
