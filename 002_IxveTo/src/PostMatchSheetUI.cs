/*
 * Fills the post-match results sheet from one of three response types: a time-trial response, a
 * windows response, or a knockout/group response whose data has a solo, team or mixed mode. A
 * caller assigns one response field and then calls GenerateFastestLapDetails and GeneratePlayers.
 * Both check the time-trial field first, then the windows field, then the knockout/group field, so
 * a set time-trial response wins over the others. Leaderboard rows are spawned from rowPrefab
 * under contentParent, then coroutines rebuild the layout and hide the shared loading screen.
 * ResetPostMatchUI clears the knockout/group and time-trial responses and puts the fastest-lap
 * header back to "-".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchSheetUI : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; a later instance destroys its whole GameObject, so a
    /// second sheet does not stay alive beside it.
    /// </summary>
    public static PostMatchSheetUI Instance;
 [Header("Main Scroll View")]
public ScrollRect mainScrollRect;
public RectTransform mainContentRect;
public ContentSizeFitter mainContentSizeFitter;
public VerticalLayoutGroup mainContentVerticalLayoutGroup;
    [Header("Fastest Lap Section")]
    public TextMeshProUGUI driverNameText;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI timeText;
    public TextMeshProUGUI stateText;
    /// <summary>
    /// Shown instead of the leaderboard when the chosen response, its data or its solo list is
    /// null, or the knockout/group response code is NOT_FOUND; hidden again on reset and whenever
    /// rows are built.
    /// </summary>
    public GameObject noDataObject;

    [Header("Leaderboard")]
    public Transform contentParent;
    public GameObject rowPrefab;

    private string matchID;
    private string userID;
    public GameData.PostMatchknockoutAndGroupResultResponse postMatchknockoutAndGroupResultResponse;
public GameData.PostMatchResultTimeTrialResponse postMatchTimeTrialResponse;

public GameData.WindowsMatchResultResponse windowsMatchResultResponse;
public GameData.TournamentDataItem selectedTournament;
public GameData.MatchListingData fixtureData;
public bool isTimeTrial;
public bool isWindowMode;
    [Header("ERROR UI")]
    public GameObject errorObject;
    public TextMeshProUGUI errorText;
    public Image avatarImage;
    public Image defaultAvatarImage;

    private bool isLoading = false;
    [Header("Time Trial Popup")]
    public GameObject timeTrialInfoPopup;
    public PostMatchInfoPopupUI postMatchInfoPopupUI;
    void Start()
    {
        ResetPostMatchUI();
        HideError();
    }
    private void Awake()
    {
        if (Instance == null) // checking if Instance is empty
            Instance = this;
        else
            Destroy(gameObject); // destroy when Instance is not empty
    }
    void OnEnable()
    {
    }
    public void ForceReload()
    {
        ResetPostMatchUI();
        HideError();
    }

    public void OnClickBackButton()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    /// <summary>
    /// Trims the text and upper-cases only its first character, leaving the rest as sent: "  rider
    /// one " becomes "Rider one". Null, empty or whitespace-only input returns an empty string.
    /// </summary>
    private string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        text = text.Trim();

        if (text.Length == 1)
            return char.ToUpper(text[0]).ToString();

        return char.ToUpper(text[0]) + text.Substring(1);
    }

    /// <summary>
    /// For knockout/group data it writes the formatted lap time, then looks for the player whose
    /// user_id equals fastest_lap_user_id: in the solo list when mode is solo, then in every team's
    /// participants, then in the solo list again when mode is mixed. It stops at the first match;
    /// if nobody matches, name, state and avatar keep their previous values.
    /// </summary>
    public void GenerateFastestLapDetails()
    {

        if (postMatchTimeTrialResponse != null)
        {
            Debug.Log("GENERATING TIME TRIAL fast lap details");
            GenerateTimeTrialFastestLap();
            return;
        }

        if (windowsMatchResultResponse != null)
        {
            GenerateWindowsFastestLap();
            return;
        }


        if (postMatchknockoutAndGroupResultResponse == null ||
                       postMatchknockoutAndGroupResultResponse.data == null)
        {
            return;
        }

        var matchData = postMatchknockoutAndGroupResultResponse.data;

        // ---------- Fastest Lap Time using RaceTimeFormatter ----------
        string lapTime = matchData.fastest_lap;
        // The time is written before the player search, so it shows even when no player matches
        // the fastest-lap id.
        timeText.text = FormatLapTimes(lapTime);
        // ---------- SOLO ----------
        if (matchData.mode == "solo")
        {
            // Set before the search, so a solo match with no player found still shows " - " as the
            // team.
            teamNameText.text = " - ";

            foreach (var player in matchData.solo)
            {
                if (player.user_id == matchData.fastest_lap_user_id)
                {
                    driverNameText.text = CapitalizeFirstLetter(player.player_name);
                    stateText.text = string.IsNullOrEmpty(player.state) ? "-" : player.state;

                    // With an avatar URL the real image is shown and filled by the downloader;
                    // otherwise the placeholder is shown. Every fastest-lap branch repeats this
                    // switch.
                    if (!string.IsNullOrEmpty(player.avatar_url))
                    {
                        avatarImage.gameObject.SetActive(true);
                        defaultAvatarImage.gameObject.SetActive(false);

                        ImageDownloader.Instance.DownloadImage(
                            player.avatar_url,
                            avatarImage);
                    }
                    else
                    {
                        avatarImage.gameObject.SetActive(false);
                        defaultAvatarImage.gameObject.SetActive(true);
                    }

                    return;
                }
            }
        }

        // ---------- TEAM ----------
        if (matchData.teams != null)
        {
            // Runs for any mode whenever teams is non-null, so in mixed mode team members are
            // checked before the solo list below; teams without participants are skipped.
            foreach (var team in matchData.teams)
            {
                if (team.participants == null) continue;

                foreach (var player in team.participants)
                {
                    if (player.user_id == matchData.fastest_lap_user_id)
                    {
                        driverNameText.text = CapitalizeFirstLetter(player.player_name);
                        teamNameText.text = team.team_name;
                        stateText.text = string.IsNullOrEmpty(player.state) ? "-" : player.state;

                        if (!string.IsNullOrEmpty(player.avatar_url))
                        {
                            avatarImage.gameObject.SetActive(true);
                            defaultAvatarImage.gameObject.SetActive(false);

                            ImageDownloader.Instance.DownloadImage(
                                player.avatar_url,
                                avatarImage);
                        }
                        else
                        {
                            avatarImage.gameObject.SetActive(false);
                            defaultAvatarImage.gameObject.SetActive(true);
                        }

                        return;
                    }
                }
            }
        }

        // ---------- MIXED ----------
        if (matchData.mode == "mixed" && matchData.solo != null)
        {
            // Reached only when no team member matched; mixed-mode solo players show " - " as
            // their team.
            foreach (var player in matchData.solo)
            {
                if (player.user_id == matchData.fastest_lap_user_id)
                {
                    driverNameText.text = CapitalizeFirstLetter(player.player_name);
                    stateText.text = string.IsNullOrEmpty(player.state) ? "-" : player.state;
                    teamNameText.text = " - ";

                    if (!string.IsNullOrEmpty(player.avatar_url))
                    {
                        avatarImage.gameObject.SetActive(true);
                        defaultAvatarImage.gameObject.SetActive(false);

                        ImageDownloader.Instance.DownloadImage(
                            player.avatar_url,
                            avatarImage);
                    }
                    else
                    {
                        avatarImage.gameObject.SetActive(false);
                        defaultAvatarImage.gameObject.SetActive(true);
                    }

                    return;
                }
            }
        }
    }

    /// <summary>
    /// Knockout/group lap times go through RaceTimeFormatter.ToMmSsFff with "--", the same call the
    /// time-trial and windows paths make directly.
    /// </summary>
    private string FormatLapTimes(string lapTime)
    {
        return RaceTimeFormatter.ToMmSsFff(lapTime, "--");
    }

    public void OpenTimeTrialPopup(GameData.SoloResult player)
    {
        Debug.Log(">>>>>>>> OpenTimeTrialPopup ENTERED <<<<<<<<");
        Debug.Log($"{player.player_name}");

        var info = timeTrialInfoPopup.GetComponent<PostMatchInfoPopupUI>();

        Debug.Log($"Popup = {info}");

        info.ShowPopup(player);
    }
    /// <summary>
    /// Time-trial and windows builders clear rows and handle their own no-data case. The
    /// knockout/group path clears rows here, shows noDataObject and hides the loading screen when
    /// the response is missing, NOT_FOUND or without data, and otherwise picks the builder by
    /// data.mode; an unrecognised mode builds no rows. RefreshScrollLayoutRuntime then runs on top
    /// of the builder's own ForceRebuildMainContent.
    /// </summary>
    public void GeneratePlayers()
    {
        Debug.Log("GeneratePlayers CALLED");

        if (postMatchTimeTrialResponse != null)
        {
            Debug.Log("GENERATING TIME TRIAL PLAYERS");
            GenerateTimeTrialPlayers();
            return;
        }


        if (windowsMatchResultResponse != null)
        {
            GenerateWindowPlayers();
            return;
        }

        // Clear old rows
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            // Destroy is deferred until after the current Update, so these rows stay children for
            // the rest of this frame; the rebuild coroutines wait until end of frame, when they
            // are gone.
            Destroy(contentParent.GetChild(i).gameObject);
        }

        if (postMatchknockoutAndGroupResultResponse == null ||
            postMatchknockoutAndGroupResultResponse.response_code == "NOT_FOUND" ||
            postMatchknockoutAndGroupResultResponse.data == null)
        {
            noDataObject.SetActive(true);
            UiManager.Instance.SetLoadingScreen(false);
            return;
        }

        noDataObject.SetActive(false);

        var matchData = postMatchknockoutAndGroupResultResponse.data;

        if (matchData.mode == "solo")
        {
            GenerateSoloPlayers();
        }
        else if (matchData.mode == "team")
        {
            GenerateTeamPlayers();
        }
        else if (matchData.mode == "mixed")
        {
            GenerateMixedPlayers();
        }

        Debug.Log("SortPlayersByPosition : StartCoroutine");

        StartCoroutine(RefreshScrollLayoutRuntime());
      
    }


    /// <summary>
    /// Orders by position.position ascending; a player with a null position object gets
    /// int.MaxValue and sorts last. OrderBy is stable, so positions 3, null, 1, 3 become 1, 3, 3,
    /// null with the two 3s in their original order. A new list is returned.
    /// </summary>
    private List<GameData.PlayerResultData> SortPlayersByPosition(List<GameData.PlayerResultData> players)
    {
        Debug.Log("SortPlayersByPosition : " + players.Count );
        if (players == null || players.Count == 0)
            return new List<GameData.PlayerResultData>();

        return players
            .OrderBy(p => p.position?.position ?? int.MaxValue)
            .ToList();
    }

    /// <summary>
    /// Rows are passed "solo" with an empty team name, and each row's team label is hidden.
    /// </summary>
    public void GenerateSoloPlayers()
    {
        Debug.Log("SortPlayersByPosition : GenerateSoloPlayers");
        Debug.Log("SortPlayersByPosition Count : " + postMatchknockoutAndGroupResultResponse.data.solo.Count);
        var soloList =
            SortPlayersByPosition(postMatchknockoutAndGroupResultResponse.data.solo);

        Debug.Log("SortPlayersByPosition soloList : " + soloList);

        foreach (var player in soloList)
        {
            GameObject obj = Instantiate(rowPrefab, contentParent);
            PostMatchPlayerItemUI item = obj.GetComponent<PostMatchPlayerItemUI>();

            item.SetData(player, "solo", "");
            item.teamNameText.gameObject.SetActive(false);
        }
        StartCoroutine(ForceRebuildMainContent());
    }
  /// <summary>
  /// Shared last step of every row builder; the loading screen is hidden only after the new rows
  /// have been laid out.
  /// </summary>
  public IEnumerator ForceRebuildMainContent()
{
// Wait until the end of the frame so the new rows are laid out before rebuilding
yield return new WaitForEndOfFrame();
    LayoutRebuilder.ForceRebuildLayoutImmediate(mainContentRect);
UiManager.Instance.SetLoadingScreen(false);
}

    /// <summary>
    /// Flattens every team into (team, player) pairs, so players from different teams mix by
    /// position. For example, positions 2 and 1 from team A and 3 from team B give the order A1,
    /// A2, B3. A null teams list or null participants list is skipped, like in the fastest-lap search.
    /// </summary>
    private List<TeamPlayerData> GetSortedTeamPlayers(
    List<GameData.TeamResultData> teams)
    {
        // OrderBy is stable, so players sharing a position, or all lacking one, keep team order
        // and then participant order.
        return (teams ?? new List<GameData.TeamResultData>())
            .Where(team => team != null && team.participants != null)
            .SelectMany(team =>
                team.participants.Select(player => new TeamPlayerData
                {
                    team = team,
                    player = player
                }))
            .OrderBy(x => x.player?.position?.position ?? int.MaxValue)
            .ToList();
    }

    /// <summary>
    /// Each row gets "team" and its team's name, and the row's team label is shown with that name.
    /// </summary>
    public void GenerateTeamPlayers()
    {
        var sortedPlayers =
            GetSortedTeamPlayers(postMatchknockoutAndGroupResultResponse.data.teams);

        foreach (var entry in sortedPlayers)
        {
            GameObject obj = Instantiate(rowPrefab, contentParent);
            PostMatchPlayerItemUI item =
                obj.GetComponent<PostMatchPlayerItemUI>();

            item.SetData(entry.player, "team", entry.team.team_name);

            item.teamNameText.gameObject.SetActive(true);
            item.teamNameText.text = entry.team.team_name;
        }
        StartCoroutine(ForceRebuildMainContent());
    }

    /// <summary>
    /// Team members are added first and solo players after, each solo entry with team left null,
    /// then all are sorted by position with missing positions last. Because the sort is stable, a
    /// team member and a solo player on the same position appear team member first. A null teams or
    /// solo list adds nothing.
    /// </summary>
    private List<TeamPlayerData> GetSortedMixedPlayers(
    List<GameData.TeamResultData> teams,
    List<GameData.PlayerResultData> soloPlayers)
    {
        var players = new List<TeamPlayerData>();

        // Team players
        if (teams != null)
        {
            players.AddRange(
                teams.Where(team => team != null && team.participants != null).SelectMany(team =>
                    team.participants.Select(player => new TeamPlayerData
                    {
                        team = team,
                        player = player
                    })));
        }

        // Solo players
        if (soloPlayers != null)
        {
            players.AddRange(
                soloPlayers.Select(player => new TeamPlayerData
                {
                    team = null,
                    player = player
                }));
        }

        return players
            .OrderBy(x => x.player?.position?.position ?? int.MaxValue)
            .ToList();
    }

    public void GenerateMixedPlayers()
    {
        var data = postMatchknockoutAndGroupResultResponse.data;

        var sortedPlayers =
            GetSortedMixedPlayers(data.teams, data.solo);

        foreach (var entry in sortedPlayers)
        {
            GameObject obj = Instantiate(rowPrefab, contentParent);
            PostMatchPlayerItemUI item =
                obj.GetComponent<PostMatchPlayerItemUI>();

            // A null team is the only marker of a solo entry; it selects the "solo" call and hides
            // the team label.
            if (entry.team != null)
            {
                item.SetData(entry.player, "team", entry.team.team_name);
                item.teamNameText.gameObject.SetActive(true);
                item.teamNameText.text = entry.team.team_name;
            }
            else
            {
                item.SetData(entry.player, "solo", "");
                item.teamNameText.gameObject.SetActive(false);
            }
        }
        StartCoroutine(ForceRebuildMainContent());
    }
    /// <summary>
    /// Drops the knockout/group and time-trial responses, sets the header to "-" with the default
    /// avatar, clears the avatar sprite, destroys every row and hides noDataObject.
    /// </summary>
    public void ResetPostMatchUI()
    {
        postMatchknockoutAndGroupResultResponse = null;
        postMatchTimeTrialResponse = null;
        driverNameText.text = "-";
        teamNameText.text = "-";
        timeText.text = "-";
        stateText.text = "-";

        avatarImage.sprite = null;
        avatarImage.gameObject.SetActive(false);
        defaultAvatarImage.gameObject.SetActive(true);

        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }

        noDataObject.SetActive(false);
    }

    //Show Error popup
    public void ShowError(string message)
    {
        errorObject.SetActive(true);
        errorText.text = message;
    }
    //Hide Error popup
    public void HideError()
    {
        errorObject.SetActive(false);
        errorText.text = "";
    }

    /// <summary>
    /// Rows follow the time-trial solo list in received order, with no position sort. The no-data
    /// case hides the loading screen here because no rebuild coroutine is started.
    /// </summary>
    public void GenerateTimeTrialPlayers()
    {
        for (int i = contentParent.childCount - 1; i >= 0; i--)
            Destroy(contentParent.GetChild(i).gameObject);

        if (postMatchTimeTrialResponse == null || postMatchTimeTrialResponse.data == null || postMatchTimeTrialResponse.data.solo == null)
        {
            noDataObject.SetActive(true);
            UiManager.Instance.SetLoadingScreen(false);
            return;
        }

        noDataObject.SetActive(false);

        foreach (var player in postMatchTimeTrialResponse.data.solo)
        {
            GameObject obj = Instantiate(rowPrefab, contentParent);
            PostMatchPlayerItemUI item = obj.GetComponent<PostMatchPlayerItemUI>();

            // Unlimited attempts are passed as 50, otherwise no_of_attempts; the value is the same
            // for every row.
            int attempts = postMatchTimeTrialResponse.data.unlimited_attempts ? 50 : postMatchTimeTrialResponse.data.no_of_attempts;

            item.SetTimeTrialData(player, attempts);
            // The foreach variable is fresh on each iteration, so each button's lambda captures
            // its own row's player.
            item.ConfigureTimeTrialButton(() => OpenTimeTrialPopup(player));
            item.teamNameText.gameObject.SetActive(false);
        }
        StartCoroutine(ForceRebuildMainContent());
    }

    /// <summary>
    /// With no data or an empty fastest_lap it returns before touching any text. Otherwise it
    /// writes the formatted time, then fills the header from the first solo player whose user_id
    /// matches fastest_lap_user_id, with "-" as team; no match leaves name and avatar unchanged and
    /// logs a warning.
    /// </summary>
    public void GenerateTimeTrialFastestLap()
    {
        if (postMatchTimeTrialResponse == null || postMatchTimeTrialResponse.data == null)
            return;

        string fastestLap = postMatchTimeTrialResponse.data.fastest_lap;

        if (string.IsNullOrEmpty(fastestLap))
            return;

        timeText.text = RaceTimeFormatter.ToMmSsFff(fastestLap, "--");

        foreach (var player in postMatchTimeTrialResponse.data.solo)
        {
            if (player.user_id == postMatchTimeTrialResponse.data.fastest_lap_user_id)
            {
                driverNameText.text = string.IsNullOrEmpty(player.player_name) ? "-" : CapitalizeFirstLetter(player.player_name);
                stateText.text = string.IsNullOrEmpty(player.state) ? "-" : player.state;
                teamNameText.text = "-";

                if (!string.IsNullOrEmpty(player.avatar_url))
                {
                    avatarImage.gameObject.SetActive(true);
                    defaultAvatarImage.gameObject.SetActive(false);
                    ImageDownloader.Instance.DownloadImage(player.avatar_url, avatarImage);
                }
                else
                {
                    avatarImage.gameObject.SetActive(false);
                    defaultAvatarImage.gameObject.SetActive(true);
                }
                Debug.Log($"FASTEST LAP PLAYER : {player.player_name}");
                Debug.Log($"FASTEST LAP : {fastestLap}");
                return;
            }
        }

        Debug.LogWarning("NO PLAYER FOUND FOR FASTEST LAP");
    }

    /// <summary>
    /// Same flow as GenerateTimeTrialPlayers for windows results, in received order, but rows are
    /// filled only by SetWindowData with no button or team-label change.
    /// </summary>
    public void GenerateWindowPlayers()
    {
        for (int i = contentParent.childCount - 1; i >= 0; i--)
            Destroy(contentParent.GetChild(i).gameObject);

        if (windowsMatchResultResponse == null || windowsMatchResultResponse.data == null || windowsMatchResultResponse.data.solo == null)
        {
            noDataObject.SetActive(true);
            UiManager.Instance.SetLoadingScreen(false);
            return;
        }

        noDataObject.SetActive(false);

        foreach (var player in windowsMatchResultResponse.data.solo)
        {
            GameObject obj = Instantiate(rowPrefab, contentParent);
            PostMatchPlayerItemUI item = obj.GetComponent<PostMatchPlayerItemUI>();

            item.SetWindowData(player);
        }
        StartCoroutine(ForceRebuildMainContent());
    }

    /// <summary>
    /// Windows counterpart of GenerateTimeTrialFastestLap, with the same early returns, matching
    /// rule and "-" team label.
    /// </summary>
    public void GenerateWindowsFastestLap()
    {
        if (windowsMatchResultResponse == null || windowsMatchResultResponse.data == null)
            return;

        string fastestLap = windowsMatchResultResponse.data.fastest_lap;

        if (string.IsNullOrEmpty(fastestLap))
            return;

        timeText.text = RaceTimeFormatter.ToMmSsFff(fastestLap, "--");

        foreach (var player in windowsMatchResultResponse.data.solo)
        {
            if (player.user_id == windowsMatchResultResponse.data.fastest_lap_user_id)
            {
                driverNameText.text = string.IsNullOrEmpty(player.player_name) ? "-" : CapitalizeFirstLetter(player.player_name);
                stateText.text = string.IsNullOrEmpty(player.state) ? "-" : player.state;
                teamNameText.text = "-";

                if (!string.IsNullOrEmpty(player.avatar_url))
                {
                    avatarImage.gameObject.SetActive(true);
                    defaultAvatarImage.gameObject.SetActive(false);
                    ImageDownloader.Instance.DownloadImage(player.avatar_url, avatarImage);
                }
                else
                {
                    avatarImage.gameObject.SetActive(false);
                    defaultAvatarImage.gameObject.SetActive(true);
                }
                Debug.Log($"FASTEST LAP PLAYER : {player.player_name}");
                Debug.Log($"FASTEST LAP : {fastestLap}");
                return;
            }
        }

        Debug.LogWarning("NO PLAYER FOUND FOR FASTEST LAP");
    }

    /// <summary>
    /// Spread over several frames; each missing reference just skips its step. Disabling and
    /// re-enabling a layout component, or changing sizeDelta, marks the layout dirty so Unity
    /// recalculates it.
    /// </summary>
    private IEnumerator RefreshScrollLayoutRuntime()
{
    // wait for full UI activation
    yield return null;
    yield return new WaitForEndOfFrame();

    // Refresh inner content
    if (mainContentSizeFitter != null)
    {
        // The frame with the fitter off lets the change register before it is turned back on; the
        // layout group below is handled the same way.
        mainContentSizeFitter.enabled = false;
        yield return null;
        mainContentSizeFitter.enabled = true;
    }

    if (mainContentVerticalLayoutGroup != null)
    {
        mainContentVerticalLayoutGroup.enabled = false;
        yield return null;
        mainContentVerticalLayoutGroup.enabled = true;
    }

    // Runtime equivalent of height +1 then revert
    if (mainContentRect != null)
    {
        Vector2 size = mainContentRect.sizeDelta;

        // The size is captured first so the exact original height is restored after one frame at
        // height + 1.
        mainContentRect.sizeDelta = new Vector2(size.x, size.y + 1);
        yield return null;

        mainContentRect.sizeDelta = size;
    }

    Canvas.ForceUpdateCanvases();

    // Rebuild layout
    if (mainContentRect != null)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(mainContentRect);
    }

    Canvas.ForceUpdateCanvases();

    // Reset scrollbar
    if (mainScrollRect != null)
    {
        // 1 is the top of a vertical ScrollRect; StopMovement cancels leftover inertia so the view
        // stays there.
        mainScrollRect.verticalNormalizedPosition = 1f;
        mainScrollRect.StopMovement();
    }

    Debug.Log("✅ Runtime scroll layout refreshed");
}


}

/// <summary>
/// Pairs a player with its team so sorting across teams keeps the team name; a null team marks a
/// solo player in mixed lists.
/// </summary>
public class TeamPlayerData
{
    public GameData.TeamResultData team;
    public GameData.PlayerResultData player;
}
