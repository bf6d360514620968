/*
 * Shows one collapsible tournament group whose inner scroll list is filled with qualifier rows.
 * Start puts the group in its collapsed state and hooks the dropdown button to ToggleGroup.
 * ToggleGroup flips the shared isExpanded flag, updates the visuals, and defers a layout rebuild
 * of the surrounding lists to the end of the frame. GeneratePlayers clears the inner scroll
 * content and rebuilds it from a qualifier list. It picks solo rows, team headers followed by
 * member rows, or a mix of both, based on the session's format type. Small helpers format lap
 * times, set rank text and status chips, and bind each row's profile button to its player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static GameData;

/// <summary>
/// isExpanded is the only state that survives between calls, and only ToggleGroup changes it after
/// Start.
/// </summary>
public class TournamentGroupItem : MonoBehaviour
{
    [Header("HEADER")]
    public TextMeshProUGUI groupNameText;
    public TextMeshProUGUI noDataText;

    public Button dropdownButton;
    /// <summary>
    /// Optional: ToggleGroup checks it for null and skips the rotation when it is unassigned.
    /// </summary>
    public RectTransform arrow;

    [Header("GROUP BG")]
    public Image groupBGImage;
    public Sprite normalSprite;
    public Sprite expandedSprite;

    [Header("EXPAND AREA")]
    public GameObject midContentParent;
    [Header("INNER SCROLL")]
    public ScrollRect innerScroll;

    [Header("PLAYER PREFAB")]
    public GameObject playerRowPrefab;
    /// <summary>
    /// Expected to carry a RoundSummaryTeamHeaderUI component; used for team headers in both the
    /// team and mixed formats.
    /// </summary>
    public GameObject teamHeaderPrefab;

    [Header("SETTINGS")]
    bool isExpanded;
    /// <summary>
    /// Each call to Start adds another listener to the button, so it relies on Unity calling Start
    /// once per component.
    /// </summary>
    public void Start()
    {
        midContentParent.SetActive(false);
        groupBGImage.sprite = normalSprite;
        dropdownButton.onClick.AddListener(ToggleGroup);
    }
    /// <summary>
    /// Every click inverts isExpanded, so two clicks return the group to exactly the state Start
    /// set.
    /// </summary>
    void ToggleGroup()
    {
        isExpanded = !isExpanded;
        midContentParent.SetActive(isExpanded);
        groupBGImage.sprite = isExpanded ? expandedSprite : normalSprite;

        if (arrow != null)
        {
            // Expanded turns the arrow 180 degrees around Z so it points the other way; collapsed
            // restores the identity rotation.
            arrow.localRotation = isExpanded
                ? Quaternion.Euler(0, 0, 180)
                : Quaternion.identity;
        }
        // The rebuild runs later, not here, so that the content activated above is already part of
        // the hierarchy when the layouts are measured.
        StartCoroutine(WaitForEnd());
    }

    /// <summary>
    /// Waits for the end of the frame, then rebuilds the parent before the grandparent, so the
    /// outer list sizes itself from the parent's new height. It needs both ancestors to exist and
    /// to carry a RectTransform.
    /// </summary>
    IEnumerator WaitForEnd()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            transform.parent.GetComponent<RectTransform>()
        );
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            transform.parent.parent.GetComponent<RectTransform>()
        );
    }

    /// <summary>
    /// Each guard logs an error and returns before anything is cleared, so a missing reference
    /// leaves the old rows in place. Clearing happens before the empty check, so an empty list
    /// leaves the content with no rows.
    /// </summary>
    public void GeneratePlayers(List<QualifierItem> qualifiers)
    {
        Debug.Log("GeneratePlayers CALLED");

        if (innerScroll == null)
        {
            Debug.LogError("Inner Scroll NULL");
            return;
        }

        if (playerRowPrefab == null)
        {
            Debug.LogError("Player Row Prefab NULL");
            return;
        }

        if (qualifiers == null)
        {
            Debug.LogError("Qualifiers NULL");
            return;
        }

        Transform content = innerScroll.content;

        if (content == null)
        {
            Debug.LogError("Scroll Content NULL");
            return;
        }

        // CLEAR
        for (int i = content.childCount - 1; i >= 0; i--)
            Destroy(content.GetChild(i).gameObject);

        // This early return also skips the layout rebuild at the end of the method.
        if (qualifiers.Count == 0)
        {
            Debug.LogWarning("No Qualifiers Found");
            return;
        }

        foreach (var player in qualifiers)
        {
            // A null entry is logged and skipped without creating a row, and the remaining items
            // still render.
            if (player == null)
            {
                Debug.LogWarning("Player Item NULL");
                continue;
            }
            // Read again for every item and normalised, so " Team " becomes "team". Any value
            // other than solo, team or mixed creates no row for that item.
            var format = GameSessionManager.Instance.formatType.Trim().ToLower();
            // Solo: each qualifier becomes one player row, with the team name hidden.
            if(format=="solo") {

                var go = Instantiate(playerRowPrefab, content, false);

                RoundSummaryPlayerItemUI ui =
                    go.GetComponent<RoundSummaryPlayerItemUI>();

                WireProfileButton(ui, player.user_id);

                if (player.is_qualifier)
                {
                    ui.backgroundImage.sprite = ui.qualifiedBG;
                }
                else
                {
                    ui.backgroundImage.sprite = ui.normalBG;
                }

                ui.teamNameText.gameObject.SetActive(false);
                // An empty or null name shows "-" instead of a blank label.
                if (ui.playerNameText != null)
                    ui.playerNameText.text =
                        string.IsNullOrEmpty(player.player_name)
                        ? "-"
                        : player.player_name;

                SetRankAndStatusChips(ui, player);

                if (ui.pointsText != null)
                    ui.pointsText.text =
                        player.score.ToString();

                // The car name, car year and lap labels are each filled only when both the label
                // and its source data are present.
                if (ui.carNameText != null && player.car_details != null)
                    ui.carNameText.text =
                        player.car_details.name;

                if (ui.carYearText != null && player.car_details != null)
                    ui.carYearText.text =
                        player.car_details.year.ToString();

                if (ui.fastestLapText != null && player.stage_stats != null)
                    ui.fastestLapText.text =
                        FormatLapTime(player.stage_stats.fastest_lap);

                // Solo rows always show the player avatar slot and hide both team avatar objects.
                ui.playeravatarImage.gameObject.SetActive(true);
                ui.teamavatarImage.gameObject.SetActive(false);
                ui.teamDefaultAvatar.gameObject.SetActive(false);
                // A non-empty URL hides the default avatar and starts a download into the image;
                // otherwise the default avatar is shown.
                if (!string.IsNullOrEmpty(player.avatar_url))
                {
                    ui.playerDefaultAvatar.SetActive(false);

                    ImageDownloader.Instance.DownloadImage(
                        player.avatar_url,
                        ui.playeravatarImage
                    );
                }
                else
                {
                    ui.playerDefaultAvatar.SetActive(true);
                }

                // The thumbnail is downloaded only when car details exist and the thumbnail URL is
                // non-empty; every other case shows the default car avatar.
                if (player.car_details != null &&
                    !string.IsNullOrEmpty(player.car_details.thumbnail))
                {
                    ui.defaultCarAvatar.SetActive(false);

                    ImageDownloader.Instance.DownloadImage(
                        player.car_details.thumbnail,
                        ui.carAvatarImage
                    );
                }
                else
                {
                    ui.defaultCarAvatar.SetActive(true);
                }
            }
            else if(format == "team")
            {
                // Team: the header is instantiated first and the member rows follow it as siblings
                // in the same content, so each team's members appear directly below its header.
                var go = Instantiate(teamHeaderPrefab, content, false);

                RoundSummaryTeamHeaderUI ui =
                    go.GetComponent<RoundSummaryTeamHeaderUI>();

                // Unlike SetRankAndStatusChips, this path has no waiting-list case, so a rank of
                // -1 shows as "#-1".
                ui.rankText.text = "#" + player.rank;
                ui.teamNameText.text = player.team_name;
                ui.pointsText.text = player.score.ToString();
                if (player.stage_stats != null)
                    ui.timeText.text = FormatLapTime(player.stage_stats.fastest_lap);

                ui.backgroundImage.sprite = player.is_qualifier
                    ? ui.qualifiedBG
                    : ui.normalBG;

                // The header above is created even when participants is null; only the logo and
                // the member rows depend on it.
                if (player.participants != null)
                {
                    if (!string.IsNullOrEmpty(player.team_logo))
                    {
                        ui.defaultTeamLogo.SetActive(false);
                        ImageDownloader.Instance.DownloadImage(player.team_logo, ui.teamLogoImage);
                    }
                    else
                    {
                        ui.defaultTeamLogo.SetActive(true);

                    }
                    foreach (var p in player.participants)
                    {
                        

                        // Members that are null or have no name produce no row.
                        if (p == null) continue;
                        if (string.IsNullOrEmpty(p.player_name)) continue;

                        var playerGO =
                            Instantiate(playerRowPrefab, content, false);

                        RoundSummaryPlayerItemUI playerUI =
                            playerGO.GetComponent<RoundSummaryPlayerItemUI>();

                        WireProfileButton(playerUI, p.user_id);

                        // team member rows: hide team name, hide rank
                        playerUI.rankText.gameObject.SetActive(false);
                        playerUI.teamNameText.gameObject.SetActive(false);

                        playerUI.playerNameText.text = p.player_name;
                        if (!string.IsNullOrEmpty(p.avatar_url))
                        {
                            playerUI.playerDefaultAvatar.SetActive(false);
                            ImageDownloader.Instance.DownloadImage(p.avatar_url, playerUI.playeravatarImage);

                        }
                        // Member points and lap time come from the participant's own fields, not
                        // from the team's stage_stats.
                        playerUI.pointsText.text = p.points.ToString();
                        playerUI.fastestLapText.text =
                            FormatLapTime(p.fastest_lap);

                        // Without car details, the member row keeps whatever car texts and images
                        // the prefab shipped with.
                        if (p.car_details != null)
                        {
                            playerUI.carNameText.text = p.car_details.name;
                            playerUI.carYearText.text =
                                p.car_details.year.ToString();
                            
                            if (!string.IsNullOrEmpty(p.car_details.thumbnail))
                            {
                                playerUI.defaultCarAvatar.SetActive(false);
                                ImageDownloader.Instance.DownloadImage(p.car_details.thumbnail, playerUI.carAvatarImage);
                            }
                            else
                            {
                                playerUI.defaultCarAvatar.SetActive(true);
                            }
                        }

                    }
                }
            }
            else if(format == "mixed")
            {
                // Mixed: an entry with no team_id is rendered like a solo player, with the team
                // name shown as "-". Any other entry is rendered as a team.
                if (string.IsNullOrEmpty(player.team_id))
                {
                    var go =
                        Instantiate(playerRowPrefab, content, false);

                    RoundSummaryPlayerItemUI ui =
                        go.GetComponent<RoundSummaryPlayerItemUI>();

                    WireProfileButton(ui, player.user_id);

                    if (player.is_qualifier)
                    {
                        ui.backgroundImage.sprite = ui.qualifiedBG;
                    }
                    else
                    {
                        ui.backgroundImage.sprite = ui.normalBG;
                    }

                    ui.playeravatarImage.gameObject.SetActive(true);
                    ui.teamavatarImage.gameObject.SetActive(false);

                    ui.playerNameText.text = player.player_name;
                    ui.teamNameText.text = "-";

                    SetRankAndStatusChips(ui, player);

                    ui.pointsText.text =
                        player.score.ToString();

                    if (player.stage_stats != null)
                        ui.fastestLapText.text =
                            FormatLapTime(player.stage_stats.fastest_lap);

                    if (player.car_details != null)
                    {
                        ui.carNameText.text =
                            player.car_details.name;

                        ui.carYearText.text =
                            player.car_details.year.ToString();

                        if (!string.IsNullOrEmpty(player.car_details.thumbnail))
                        {
                            ui.defaultCarAvatar.SetActive(false);

                            ImageDownloader.Instance.DownloadImage(
                                player.car_details.thumbnail,
                                ui.carAvatarImage
                            );
                        }
                        else
                        {
                            ui.defaultCarAvatar.SetActive(true);
                        }
                    }

                    if (!string.IsNullOrEmpty(player.avatar_url))
                    {
                        ui.playerDefaultAvatar.SetActive(false);

                        ImageDownloader.Instance.DownloadImage(
                        player.avatar_url,
                        ui.playeravatarImage
                        );
                    }
                    else
                    {
                        ui.playerDefaultAvatar.SetActive(true);
                    }
                }

                else
                {
                    // Unlike the team format, a team without participants is skipped entirely,
                    // with no header.
                    if (player.participants == null)
                    continue;

                    var teamGO =
                        Instantiate(teamHeaderPrefab, content, false);

                    RoundSummaryTeamHeaderUI teamUI =
                        teamGO.GetComponent<RoundSummaryTeamHeaderUI>();

                    teamUI.rankText.text = "#" + player.rank;
                    teamUI.teamNameText.text = player.team_name;
                    teamUI.pointsText.text = player.score.ToString();
                    if (player.stage_stats != null)
                        teamUI.timeText.text = FormatLapTime(player.stage_stats.fastest_lap);

                    teamUI.backgroundImage.sprite = player.is_qualifier
                        ? teamUI.qualifiedBG
                        : teamUI.normalBG;

                    // Unlike the team format, member entries are not checked for null or an empty
                    // name before a row is created.
                    foreach (var p in player.participants)
                    {

                        var playerGO =
                            Instantiate(playerRowPrefab, content, false);

                        RoundSummaryPlayerItemUI playerUI =
                            playerGO.GetComponent<RoundSummaryPlayerItemUI>();

                        WireProfileButton(playerUI, p.user_id);

                        // Mixed-format member rows hide rank, points, lap time and team name,
                        // leaving only the name, avatar and car.
                        playerUI.rankText.gameObject.SetActive(false);
                        playerUI.pointsText.gameObject.SetActive(false);
                        playerUI.fastestLapText.gameObject.SetActive(false);
                        playerUI.teamNameText.gameObject.SetActive(false);

                        playerUI.playerNameText.text =
                            p.player_name;
                        if (!string.IsNullOrEmpty(p.avatar_url))
                        {
                            playerUI.playerDefaultAvatar.SetActive(false);
                            ImageDownloader.Instance.DownloadImage(p.avatar_url, playerUI.playeravatarImage);
                        }
                        else
                        {
                            playerUI.playerDefaultAvatar.SetActive(true);
                        }

                        if (p.car_details != null)
                        {
                            playerUI.carNameText.text =
                                p.car_details.name;

                            playerUI.carYearText.text =
                                p.car_details.year.ToString();

                            if (!string.IsNullOrEmpty(p.car_details.thumbnail))
                            {
                                playerUI.defaultCarAvatar.SetActive(false);
                                ImageDownloader.Instance.DownloadImage(p.car_details.thumbnail, playerUI.carAvatarImage);
                            }
                            else
                            {
                                playerUI.defaultCarAvatar.SetActive(true);
                            }
                        }
                    }
                }
            }
        }

        // The content is rebuilt once after all rows are added, so its size reflects the new row
        // count.
        RectTransform rt = content.GetComponent<RectTransform>();
        if (rt != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
    }
    /// <summary>
    /// Every lap label in this class goes through here, so they all share one format and the same
    /// "00:00:000" fallback argument.
    /// </summary>
    string FormatLapTime(string lapTime)
    {
        return RaceTimeFormatter.ToMmSsFff(lapTime, fallback: "00:00:000");
    }

    /// <summary>Rank text shows "--" when in waiting list (rank -1), otherwise "#N".</summary>
    void SetRankAndStatusChips(RoundSummaryPlayerItemUI ui, QualifierItem player)
    {
        // For example, rank -1 with is_qualifier true shows "--" and the waiting chip, and no
        // qualified chip. Rank 3 with is_qualifier true shows "#3" and the qualified chip.
        bool isWaiting = player.rank == -1;

        if (ui.rankText != null)
            ui.rankText.text = isWaiting ? "--" : "#" + player.rank;

        if (ui.waitingChipObject != null)
            ui.waitingChipObject.SetActive(isWaiting);
        if (ui.qualifiedChipObject != null)
            ui.qualifiedChipObject.SetActive(!isWaiting && player.is_qualifier);
    }

    /// <summary>Opens the profile screen for this row's specific player.</summary>
    void WireProfileButton(RoundSummaryPlayerItemUI ui, string userId)
    {
        // Rows without a profile button are left untouched.
        if (ui.profileButton == null) return;
        // Listeners already on the button are cleared first, so a click opens only this row's
        // profile.
        ui.profileButton.onClick.RemoveAllListeners();
        // The lambda captures this call's ui and userId, so each row opens the profile of its own
        // player rather than the last one in the loop.
        ui.profileButton.onClick.AddListener(() => ui.OnOpenProfileScreen(userId));
    }
}
