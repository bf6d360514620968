/*
 * Shows a team's top players as a list of cells that can be filtered locally through a search box.
 * On enable it clears earlier state, rewires the search field and cancel button, and asks
 * TeamTopPlayersAPIController for the players of the team id held in GameData. When
 * TeamTopPlayersAPICallBackSuccess is called, it copies GameData's top-players response into
 * allTopPlayers and builds the cells through ApplyLocalSearch. Each search edit or cancel rebuilds
 * the cells from that cached list without a new request. Tapping a player's avatar or name, or a
 * tournament location, stores the id on GameSessionManager, hides this screen and pushes another
 * one.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamTopPlayersUIScript : MonoBehaviour
{
    [Header("Search")]
    public TMP_InputField searchInputField;
    public Button searchCancelButton;
    public TextMeshProUGUI searchPlaceholderText;
    public RectTransform searchBarRect;
    /// <summary>
    /// Anchored x of the search bar at full width; UpdateSearchBarWidth places the bar relative to
    /// this value instead of reading its current position, so repeated calls do not drift.
    /// </summary>
    public float normalSearchBarX;
    public float normalSearchWidth = 850f;
    /// <summary>
    /// Width used while the cancel button is visible; with the defaults the bar shrinks by 100
    /// units.
    /// </summary>
    public float reducedSearchWidth = 750f;

    [Header("Instantiation")]
    public GameObject topPlayersPrefab;
    public Transform topPlayersContentParent;

    [Header("Scroll")]
    public ScrollRect topPlayersScrollRect;

    [Header("Loading")]
    public GameObject loadingScreenParent;

    [Header("No Data")]
    public GameObject noDataObject;

    /// <summary>
    /// Trimmed, lowercased filter text; an empty key lets every cached player through.
    /// </summary>
    private string searchKey = "";
    /// <summary>
    /// Cache of the last response, kept so searches filter locally instead of requesting again.
    /// </summary>
    private List<GameData.TeamTopPlayerData> allTopPlayers = new List<GameData.TeamTopPlayerData>();

    private void OnEnable()
    {
        // Clears the cache and destroys the cells from an earlier visit before new data is
        // requested, so stale rows never mix with fresh ones.
        ResetState();

        if (noDataObject != null)
            noDataObject.SetActive(false);

        if (searchInputField != null)
        {
            // Listeners are removed before being added, so enabling the screen again does not
            // stack duplicate handlers.
            searchInputField.onValueChanged.RemoveAllListeners();
            searchInputField.onSelect.RemoveAllListeners();
            searchInputField.onDeselect.RemoveAllListeners();

            // Clears leftover text without raising onValueChanged, whose handler is attached only
            // afterwards.
            searchInputField.SetTextWithoutNotify("");
            searchInputField.onValueChanged.AddListener(OnSearchValueChanged);
            searchInputField.onSelect.AddListener(OnSearchSelected);
            searchInputField.onDeselect.AddListener(OnSearchDeselected);
        }

        if (searchCancelButton != null)
        {
            searchCancelButton.onClick.RemoveAllListeners();
            searchCancelButton.onClick.AddListener(OnClickSearchCancel);
            searchCancelButton.gameObject.SetActive(false);
        }

        UpdateSearchBarWidth(false);

        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(true);

        LoadTopPlayers();
    }

    private void LoadTopPlayers()
    {
        // ShowTableLoader also hides the no-data object while the request is pending.
        ShowTableLoader();

        if (TeamTopPlayersAPIController.Instance == null)
        {
            Debug.LogError("TeamTopPlayersAPIController Instance NULL");
            HideTableLoader();

            if (noDataObject != null)
                noDataObject.SetActive(true);

            return;
        }

        // Both early exits hide the loader and show the no-data object, so the screen is not left
        // on the loader.
        if (GameSessionManager.Instance == null || string.IsNullOrEmpty(GameData.Instance.teamProfileResponse.data.team.id))
        {
            Debug.LogError("Team ID NULL");
            HideTableLoader();

            if (noDataObject != null)
                noDataObject.SetActive(true);

            return;
        }

        // No result comes back here; the list is filled only when TeamTopPlayersAPICallBackSuccess
        // runs.
        TeamTopPlayersAPIController.Instance.APITeamTopPlayers(GameData.Instance.teamProfileResponse.data.team.id);
    }

    public void TeamTopPlayersAPICallBackSuccess()
    {
        LoadPlayersFromGameData();
    }

    private void LoadPlayersFromGameData()
    {
        // The data is read from GameData rather than passed in, so the response must be stored
        // there before the callback is invoked.
        GameData.TeamTopPlayersResponse response = GameData.Instance.teamTopPlayersResponse;

        // A missing or empty response clears both the cache and any cells, then shows the no-data
        // object.
        if (response == null || response.data == null || response.data.Count == 0)
        {
            allTopPlayers.Clear();
            ClearPlayers();

            if (noDataObject != null)
                noDataObject.SetActive(true);

            HideTableLoader();
            return;
        }

        if (noDataObject != null)
            noDataObject.SetActive(false);

        allTopPlayers.Clear();

        for (int i = 0; i < response.data.Count; i++)
        {
            allTopPlayers.Add(response.data[i]);
        }

        // Filters with the current searchKey, so text typed while the request was pending is
        // applied to the arriving data.
        ApplyLocalSearch();
        HideTableLoader();
    }

    private void OnSearchValueChanged(string value)
    {
        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(string.IsNullOrWhiteSpace(value) && !searchInputField.isFocused);

        // Whitespace-only text counts as empty, so it neither shows the cancel button nor shrinks
        // the bar.
        bool showCancel = !string.IsNullOrWhiteSpace(value);

        if (searchCancelButton != null)
            searchCancelButton.gameObject.SetActive(showCancel);

        UpdateSearchBarWidth(showCancel);

        // Normalised to match the lowercased fields in ApplyLocalSearch; "  Monza " becomes
        // "monza", and "   " becomes "", which shows every player.
        searchKey = string.IsNullOrEmpty(value) ? "" : value.Trim().ToLower();
        ApplyLocalSearch();
    }

    private void OnSearchSelected(string value)
    {
        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(false);
    }

    private void OnSearchDeselected(string value)
    {
        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(string.IsNullOrWhiteSpace(searchInputField.text));
    }

    public void OnClickSearchCancel()
    {
        if (searchInputField != null)
        {
            // Assigning text raises onValueChanged, so OnSearchValueChanged also runs here; the
            // steps below then force the placeholder visible once the field is deactivated,
            // whatever its focus was at that moment.
            searchInputField.text = "";
            searchInputField.DeactivateInputField();
            searchInputField.ForceLabelUpdate();
        }

        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(true);

        if (searchCancelButton != null)
            searchCancelButton.gameObject.SetActive(false);

        UpdateSearchBarWidth(false);

        searchKey = "";
        ApplyLocalSearch();

        Debug.Log("SEARCH CANCEL CLICKED");
    }

    private void UpdateSearchBarWidth(bool showCancel)
    {
        if (searchBarRect == null)
            return;

        float targetWidth = showCancel ? reducedSearchWidth : normalSearchWidth;
        // Half the width reduction is subtracted from x; with 850 and 750, xDiff is 50 and x
        // becomes normalSearchBarX - 50, while at full width xDiff is 0 and the bar returns to
        // normalSearchBarX.
        float xDiff = (normalSearchWidth - targetWidth) * 0.5f;

        Vector2 size = searchBarRect.sizeDelta;
        size.x = targetWidth;
        searchBarRect.sizeDelta = size;

        Vector2 pos = searchBarRect.anchoredPosition;
        pos.x = normalSearchBarX - xDiff;
        searchBarRect.anchoredPosition = pos;
    }

    private void ApplyLocalSearch()
    {
        // Every call destroys and recreates all cells rather than toggling existing ones.
        ClearPlayers();

        int showedCount = 0;

        for (int i = 0; i < allTopPlayers.Count; i++)
        {
            GameData.TeamTopPlayerData player = allTopPlayers[i];

            // Null or empty fields become "" so Contains cannot throw and never matches a
            // non-empty key.
            string playerName = string.IsNullOrEmpty(player.player_name) ? "" : player.player_name.ToLower();
            string tournamentName = string.IsNullOrEmpty(player.tournament_name) ? "" : player.tournament_name.ToLower();
            string stageName = string.IsNullOrEmpty(player.stage_name) ? "" : player.stage_name.ToLower();
            string fastestLap = string.IsNullOrEmpty(player.fastest_lap) ? "" : player.fastest_lap.ToLower();

            // A player is shown when the key is a substring of any of the four lowercased fields;
            // "mon" matches both a player named "Simon" and a stage named "Monza".
            bool result =
                string.IsNullOrEmpty(searchKey) ||
                playerName.Contains(searchKey) ||
                tournamentName.Contains(searchKey) ||
                stageName.Contains(searchKey) ||
                fastestLap.Contains(searchKey);

            if (result)
            {
                CreatePlayerCell(player);
                showedCount++;
            }
        }

        // Shown when nothing matches, which includes an empty cache.
        if (noDataObject != null)
            noDataObject.SetActive(showedCount == 0);
    }

    private void CreatePlayerCell(GameData.TeamTopPlayerData player)
    {
        // Child objects are found by fixed paths inside the prefab; a path that does not resolve
        // gives null, and that element is simply left unset.
        GameObject cellObj = Instantiate(topPlayersPrefab, topPlayersContentParent);
        // Activated explicitly so the cell is visible even if the prefab asset itself is inactive.
        cellObj.SetActive(true);

        Image playerAvatar = cellObj.transform.Find("Profile/Mask/PlayerAvatarImage")?.GetComponent<Image>();
        Image tournamentLogo = cellObj.transform.Find("Details/LocationParent/TournamentLogo/Mask/LogoImage")?.GetComponent<Image>();

        TextMeshProUGUI playerNameText = cellObj.transform.Find("Details/playerDetails/PlayerName")?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI tournamentNameText = cellObj.transform.Find("Details/playerDetails/LocationParent/Location")?.GetComponent<TextMeshProUGUI>();

        // Stage and FastestLap are located by name anywhere under RightDetails rather than by a
        // fixed path.
        TextMeshProUGUI stageText = GetChildValueText(cellObj.transform.Find("Details/RightDetails"), "Stage");
        TextMeshProUGUI fastestLapText = GetChildValueText(cellObj.transform.Find("Details/RightDetails"), "FastestLap");

        if (playerNameText != null)
            playerNameText.text = string.IsNullOrEmpty(player.player_name) ? "-" : FormatText(player.player_name);

        if (tournamentNameText != null)
            tournamentNameText.text = string.IsNullOrEmpty(player.tournament_name) ? "-" : player.tournament_name;

        if (stageText != null)
            stageText.text = string.IsNullOrEmpty(player.stage_name) ? "-" : player.stage_name;

        if (fastestLapText != null)
            fastestLapText.text = string.IsNullOrEmpty(player.fastest_lap) ? "-" : player.fastest_lap;

        // Images are only requested when the target, the URL and the downloader all exist.
        if (playerAvatar != null && !string.IsNullOrEmpty(player.avatar_url) && ImageDownloader.Instance != null)
            ImageDownloader.Instance.DownloadImage(player.avatar_url, playerAvatar);

        if (tournamentLogo != null && !string.IsNullOrEmpty(player.tournament_logo) && ImageDownloader.Instance != null)
            ImageDownloader.Instance.DownloadImage(player.tournament_logo, tournamentLogo);

        Transform profileClickArea = cellObj.transform.Find("Profile");
        Transform tournamentClickArea = cellObj.transform.Find("Details/playerDetails/PlayerName");

        // Both the profile area and the name text open the same player's profile.
        AddPlayerClick(profileClickArea, player.player_id);
        AddPlayerClick(tournamentClickArea, player.player_id);

        Transform locationArea = cellObj.transform.Find("Details/playerDetails/LocationParent");
        AddTournamentClick(locationArea, player.tournament_id);
    }

    private TextMeshProUGUI GetChildValueText(Transform root, string parentName)
    {
        // Returns a text named "Value" under the named child, including inactive ones; otherwise
        // falls back to the second text found, and logs and returns null when neither exists.
        Transform targetParent = FindDeepChild(root, parentName);

        if (targetParent == null)
        {
            Debug.LogError(parentName + " parent not found");
            return null;
        }

        TextMeshProUGUI[] texts = targetParent.GetComponentsInChildren<TextMeshProUGUI>(true);

        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i].gameObject.name == "Value")
                return texts[i];
        }

        if (texts.Length > 1)
            return texts[1];

        Debug.LogError(parentName + " Value text not found");
        return null;
    }

    /// <summary>
    /// Depth-first search that checks each child before its descendants and returns the first match
    /// in child order.
    /// </summary>
    private Transform FindDeepChild(Transform parent, string childName)
    {
        if (parent == null)
            return null;

        foreach (Transform child in parent)
        {
            if (child.name == childName)
                return child;

            Transform found = FindDeepChild(child, childName);

            if (found != null)
                return found;
        }

        return null;
    }

    private void AddPlayerClick(Transform target, string playerId)
    {
        if (target == null)
            return;

        // Reuses a Button on the target or adds one, then clears its listeners so one tap opens
        // exactly one profile for the captured playerId.
        Button btn = target.GetComponent<Button>();

        if (btn == null)
            btn = target.gameObject.AddComponent<Button>();

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            OpenOtherPlayerProfile(playerId);
        });
    }

    private void AddTournamentClick(Transform target, string tournamentId)
    {
        if (target == null)
            return;

        // Same pattern as AddPlayerClick, bound to the captured tournamentId.
        Button btn = target.GetComponent<Button>();

        if (btn == null)
            btn = target.gameObject.AddComponent<Button>();

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            OpenTournamentViewInfo(tournamentId);
        });
    }

    private void OpenOtherPlayerProfile(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        // The id is stored before the push so the next screen can read it from GameSessionManager.
        GameSessionManager.Instance.otherPlayerProfileId = userId;

        // Hiding this object means the list is cleared and requested again when it is enabled
        // next.
        gameObject.SetActive(false);
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    private void OpenTournamentViewInfo(string tournamentId)
    {
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }

        GameSessionManager.Instance.tournamentID = tournamentId;

        gameObject.SetActive(false);
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
    }

    public void ShowTableLoader()
    {
        if (loadingScreenParent != null)
            loadingScreenParent.SetActive(true);

        if (noDataObject != null)
            noDataObject.SetActive(false);
    }

    public void HideTableLoader()
    {
        if (loadingScreenParent != null)
            loadingScreenParent.SetActive(false);
    }

    private void ResetState()
    {
        searchKey = "";

        allTopPlayers.Clear();
        ClearPlayers();

        if (noDataObject != null)
            noDataObject.SetActive(false);
    }

    private void ClearPlayers()
    {
        if (topPlayersContentParent == null)
            return;

        // Destroy takes effect at the end of the frame, so childCount does not change inside this
        // loop, and old cells remain in the hierarchy until then, even after new ones are created
        // in the same frame.
        for (int i = topPlayersContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(topPlayersContentParent.GetChild(i).gameObject);
        }
    }

    private string FormatText(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "-";

        // Splits on single spaces, so empty pieces from double spaces are kept and rejoined
        // unchanged; "jOHN  smith" becomes "John  Smith".
        string[] words = value.Split(' ');

        for (int i = 0; i < words.Length; i++)
        {
            if (!string.IsNullOrEmpty(words[i]))
            {
                words[i] = char.ToUpper(words[i][0]) + words[i].Substring(1).ToLower();
            }
        }

        return string.Join(" ", words);
    }
}
