/*
 * Builds the tournament results list. When the screen is enabled, it shows a loader and requests
 * the winner list. LoadWinnerData then rebuilds the rows under mainParent from GameData's winner
 * response. Entries whose title parses as an integer are placed winners and are drawn first under
 * a winner header; the rest are titled participants drawn after a title header. Team entries get a
 * group container with one row per member. Each row is added to playerList for SearchPlayer, and
 * RefreshWinnerLayout rebuilds the layout and hides the loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentWinnersScreenUIScript : MonoBehaviour
{
    [Header("Search")]
    public TMP_InputField searchInputField;

    #region Leaderboard
    [Header("Player List")]
    public List<PlayerWinnerItem> playerList = new List<PlayerWinnerItem>();
    #endregion

    [Header("Parents")]
    public Transform mainParent;

    [Header("Title Prefabs")]
    public GameObject titleTeamPrefab;
    public GameObject titlePlayerPrefab;

    [Header("Winner Prefabs")]
    public GameObject winnerTeamPrefab;
    public GameObject winnerPlayerPrefab;

    [Header("Group Prefab")]
    public GameObject teamGroupPrefab;

    [Header("Header Prefabs")]
    public GameObject titleHeaderPrefab;
    public GameObject winnerHeaderPrefab;

    [Header("Winner Medals")]
    public Sprite goldMedal;
    public Sprite silverMedal;
    public Sprite bronzeMedal;

    [Header("Default Icons")]
    public Sprite defaultPlayerIcon;
    public Sprite defaultTeamIcon;

    public GameObject nodataObj;

    public ViewResultScript viewResultScript;
    public TMP_FontAsset notoSansFont;

    public void OnEnable()
    {
        Debug.Log("TournamentWinners Enable");

        // Which loader is shown depends on the active screen, and RefreshWinnerLayout hides the
        // matching one after the rows are built.
        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
        {
            viewResultScript.loader.SetActive(true);
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
        {
            UiManager.Instance.SetLoadingScreen(true);
        }

        // Only requests the list for the current tournament ID; the rows are drawn later by
        // LoadWinnerData.
        GetTournamentWinnersAPI.Instance.APIforGetTournamentWinnerListing(GameSessionManager.Instance.tournamentID);
    }

    #region SEARCH_PLAYER
    /// <summary>
    /// Does a case-insensitive substring match against each row's name text and ID text. These hold
    /// the full labelled strings set in LoadWinnerData, so a query such as "player" matches every
    /// row.
    /// </summary>
    public void SearchPlayer(string searchText)
    {
        searchText = searchText.ToLower().Trim();

        for (int i = 0; i < playerList.Count; i++)
        {
            bool isMatch = false;

            if (playerList[i].playerName.text.ToLower().Contains(searchText))
            {
                isMatch = true;
            }

            if (playerList[i].playerID.text.ToLower().Contains(searchText))
            {
                isMatch = true;
            }

            // An empty query shows every row. Matching rows are moved to the top of their own
            // parent in loop order, so a later match ends up above an earlier one: matches at
            // indexes 2 and 5 end with 5 first.
            playerList[i].gameObject.SetActive(isMatch || string.IsNullOrEmpty(searchText));

            if (isMatch)
            {
                playerList[i].gameObject.transform.SetAsFirstSibling();
            }
        }
    }
    #endregion

    #region NAVIGATION BUTTONS
    public void OnClickBackButton()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    public void OnClickHome()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
    }

    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }

    public void OnOtherPlayerProfileClicked()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
        }
    }
    #endregion

    /// <summary>
    /// Waiting one frame lets the new rows exist and the deferred Destroy calls finish before the
    /// forced layout rebuild. The canvas update on each side of the rebuild makes sizes settle in
    /// this frame.
    /// </summary>
    IEnumerator RefreshWinnerLayout()
    {
        yield return null;

        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(mainParent.GetComponent<RectTransform>());
        Canvas.ForceUpdateCanvases();

        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
        {
            viewResultScript.loader.SetActive(false);
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
        {
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch. It destroys every child of mainParent except the first,
    /// which is kept. Destroy takes effect at the end of the frame.
    /// </summary>
    public void LoadWinnerData()
    {
        Debug.Log("LoadWinnerData Called");
        // Hides the global loading screen at once. RefreshWinnerLayout also hides whichever loader
        // matches the active screen.
        UiManager.Instance.SetLoadingScreen(false);

        // Clear old UI
        for (int i = mainParent.childCount - 1; i > 0; i--)
            Destroy(mainParent.GetChild(i).gameObject);

        // With no response, or with an empty list, the no-data object is shown, the share button
        // is hidden, and the layout is still refreshed so the loader goes away.
        if (GameData.Instance.singleTournamentWinnerListResponse == null)
        {
            Debug.LogError("singleTournamentWinnerListResponse is null");
            nodataObj.SetActive(true);
            viewResultScript.shareResultsButton.gameObject.SetActive(false);
            StartCoroutine(RefreshWinnerLayout());
            return;
        }

        var singleWinners = GameData.Instance.singleTournamentWinnerListResponse.data;

        if (singleWinners == null || singleWinners.Count == 0)
        {
            nodataObj.SetActive(true);
            viewResultScript.shareResultsButton.gameObject.SetActive(false);
            StartCoroutine(RefreshWinnerLayout());
            return;
        }
        else
        {
            nodataObj.SetActive(false);
            viewResultScript.shareResultsButton.gameObject.SetActive(true);
        }

        // ---------- Check Winner Availability ----------
        bool hasWinner = false;
        // The winner header is added only if at least one entry has a numeric title. It is
        // instantiated before any rows, so it sits above them.
        foreach (var d in singleWinners)
        {
            if (int.TryParse(d.title, out int _))
            {
                hasWinner = true;
                break;
            }
        }

        if (hasWinner)
        {
            Instantiate(winnerHeaderPrefab, mainParent);
        }

        // ---------- Winner Cards ----------
        string winner1 = "";
        string winner2 = "";
        string winner3 = "";

        // The share text is cleared so a response with no numeric titles leaves it empty.
        GameSessionManager.Instance.shareWinnerName = "";

        for (int i = 0; i < singleWinners.Count; i++)
        {
            var d = singleWinners[i];

            // Entries whose title is not an integer are skipped here and drawn in the
            // titled-participants pass. The parsed number drives the heading and the medal.
            if (!int.TryParse(d.title, out int position))
                continue;

            bool isTeam = d.is_team;

            // Group parent handling
            Transform parentTransform = mainParent;

            // Team entries get their own group prefab, and the member rows go under its
            // playersParent rather than mainParent.
            if (isTeam)
            {
                GameObject teamGroup = Instantiate(teamGroupPrefab, mainParent);
                TeamGroupUI groupUI = teamGroup.GetComponent<TeamGroupUI>();
                parentTransform = groupUI.playersParent;
            }

            GameObject prefabToUse = isTeam ? winnerTeamPrefab : winnerPlayerPrefab;
            // A solo entry uses only udata[0]. A team uses every member, and a team with empty
            // udata leaves an empty group.
            int count = isTeam ? d.udata.Count : 1;

            for (int j = 0; j < count; j++)
            {
                var user = d.udata[j];
                GameObject row = Instantiate(prefabToUse, parentTransform);
                var ui = row.GetComponent<TournamentWinnerItemUI>();
                // playerID uses the team-name text when the prefab has one, otherwise the
                // player-name text, so search always has two texts to check.
                playerList.Add(new PlayerWinnerItem { gameObject = row, playerName = ui.playerNameText, playerID = ui.teamNameText != null ? ui.teamNameText : ui.playerNameText });

                ui.SetProfileData(user.uid, d.tmid);

                string tournamentName = d.tname;

                // CAPTURE CORRECT WINNERS
                if (d.title == "1") winner1 = user.uname;
                else if (d.title == "2") winner2 = user.uname;
                else if (d.title == "3") winner3 = user.uname;

                // Set Share Text AFTER update
                string shareTxt =
                    "DORRILIX RACE RESULTS \n\n" +
                    $"Tournament : {tournamentName}\n\n" +
                    $"1. {winner1}\n" +
                    $"2. {winner2}\n" +
                    $"3. {winner3}";

                // The share text is rebuilt on every row, so the final value holds the last name
                // seen for each of positions 1 to 3 and the tournament name of the last numeric
                // entry. For a first-place team with members A then B, winner1 ends as B.
                GameSessionManager.Instance.shareWinnerName = shareTxt;

                // ---------- Description ----------
                if (ui.descriptionText != null)
                {
                    if (notoSansFont != null)
                    {
                        ui.descriptionText.font = notoSansFont;
                        ui.descriptionText.fontSharedMaterial = notoSansFont.material;
                    }
                    else
                    {
                        Debug.LogError($"NotificationItemUI: notoSansFont is not assigned in the Inspector.");
                    }

                    ui.descriptionText.text =
                        string.IsNullOrEmpty(d.description) ? "--" : d.description;

                    ui.descriptionText.ForceMeshUpdate();
                }

                // ---------- Title ----------
                switch (position)
                {
                    // The first three positions get named headings; any other number shows as
                    // "Position : 4".
                    case 1: ui.headingText.text = "Winner"; break;
                    case 2: ui.headingText.text = "Runner Up"; break;
                    case 3: ui.headingText.text = "2nd Runner Up"; break;
                    default: ui.headingText.text = "Position : " + position; break;
                }

                if (notoSansFont != null)
                {
                    ui.prizeText.font = notoSansFont;
                    ui.prizeText.fontSharedMaterial = notoSansFont.material;
                }
                else
                {
                    Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
                }

                Debug.Log("PLAYER NAME : " + user.uname);

                ui.playerNameText.text =
                    "Player Name : <color=#F38807>" +
                    (string.IsNullOrEmpty(user.uname) ? "-" : user.uname) +
                    "</color>";

                ui.prizeText.text =
                    "Prize : <color=#F38807>" +
                    (string.IsNullOrEmpty(d.prize) ? "-" : d.prize) +
                    "</color>";

                // ---------- Team Name ----------
                if (ui.teamNameText != null)
                {
                    Debug.Log("TEAM NAME : " + d.tmname);
                    ui.teamNameText.gameObject.SetActive(isTeam);
                    if (isTeam)
                    {
                        Debug.Log("TEAM NAME : " + d.tmname);
                        ui.teamNameText.text =
                            "Team Name : <color=#F38807>" +
                            d.tmname + "</color>";
                    }
                }

                // ---------- Medals ----------
                ui.goldCountText.text = user.ugold.ToString();
                ui.silverCountText.text = user.usilver.ToString();
                ui.bronzeCountText.text = user.ubronze.ToString();

                // Positions 1 to 3 get the gold, silver or bronze sprite. Any other position hides
                // the medal image and shows rank text such as "#4" instead.
                if (position == 1) ui.medalImage.sprite = goldMedal;
                else if (position == 2) ui.medalImage.sprite = silverMedal;
                else if (position == 3) ui.medalImage.sprite = bronzeMedal;
                else
                {
                    ui.medalImage.gameObject.SetActive(false);
                    ui.medalRankText.gameObject.SetActive(true);
                    ui.medalRankText.text = "#" + position;
                }

                // ---------- Image ----------
                string imageUrl = null;
                // A team row prefers the team logo and falls back to the member's avatar. A solo
                // row uses the avatar only.
                if (isTeam)
                {
                    imageUrl = !string.IsNullOrEmpty(d.tmlogo)
                        ? d.tmlogo
                        : user.uavatar;
                }
                else
                {
                    imageUrl = user.uavatar;
                }

                Debug.Log("WINNER IMAGE URL : " + imageUrl);
                Debug.Log("WINNER IMAGE URL : " + imageUrl);

                // An empty URL falls back to the default team or player icon, so every row gets an
                // image.
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    ImageDownloader.Instance.DownloadImage(imageUrl, ui.profileImage);
                }
                else
                {
                    ui.profileImage.sprite = isTeam ? defaultTeamIcon : defaultPlayerIcon;
                }
            }
        }

        // ---------- Check Title Availability ----------
        bool hasParticipant = false;

        // The title header is added after all winner rows, so titled participants always appear
        // below the placed winners.
        foreach (var d in singleWinners)
        {
            if (!int.TryParse(d.title, out int _))
            {
                hasParticipant = true;
                break;
            }
        }

        if (hasParticipant)
        {
            Instantiate(titleHeaderPrefab, mainParent);
        }

        // ---------- Title Participants ----------
        for (int i = 0; i < singleWinners.Count; i++)
        {
            var d = singleWinners[i];

            // Numeric titles were drawn in the winner pass, so this pass skips them and draws only
            // the non-numeric titles, with the raw title text as the heading.
            if (int.TryParse(d.title, out int _))
                continue;

            bool isTeam = d.is_team;
            Transform parent = mainParent;
            int count = isTeam ? d.udata.Count : 1;

            if (isTeam)
            {
                GameObject teamGroup = Instantiate(teamGroupPrefab, mainParent);
                TeamGroupUI groupUI = teamGroup.GetComponent<TeamGroupUI>();
                parent = groupUI.playersParent;
            }

            GameObject titlePrefabToUse = isTeam ? titleTeamPrefab : titlePlayerPrefab;

            for (int j = 0; j < count; j++)
            {
                var user = d.udata[j];

                GameObject titleRow = Instantiate(titlePrefabToUse, parent);
                var tui = titleRow.GetComponent<TournamentWinnerItemUI>();
                playerList.Add(new PlayerWinnerItem { gameObject = titleRow, playerName = tui.playerNameText, playerID = tui.teamNameText != null ? tui.teamNameText : tui.playerNameText });
                tui.SetProfileData(user.uid, d.tmid);

                // Description
                if (tui.descriptionText != null)
                {
                    if (notoSansFont != null)
                    {
                        tui.descriptionText.font = notoSansFont;
                        tui.descriptionText.fontSharedMaterial = notoSansFont.material;
                    }
                    else
                    {
                        Debug.LogError("NotificationItemUI: notoSansFont is not assigned in the Inspector.");
                    }

                    tui.descriptionText.text =
                        string.IsNullOrEmpty(d.description) ? "--" : d.description;

                    tui.descriptionText.ForceMeshUpdate();
                }

                // Title heading
                tui.headingText.text = d.title;

                if (notoSansFont != null)
                {
                    tui.prizeText.font = notoSansFont;
                    tui.prizeText.fontSharedMaterial = notoSansFont.material;
                }
                else
                {
                    Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
                }

                Debug.Log("PLAYER NAME : " + user.uname);

                tui.playerNameText.text =
                    "Player Name : <color=#F38807>" +
                    (string.IsNullOrEmpty(user.uname) ? "-" : user.uname) +
                    "</color>";

                tui.prizeText.text =
                    "Prize : <color=#F38807>" +
                    (string.IsNullOrEmpty(d.prize) ? "-" : d.prize) +
                    "</color>";

                if (tui.teamNameText != null)
                {
                    Debug.Log("TEAM NAME : " + d.tmname);
                    tui.teamNameText.gameObject.SetActive(isTeam);
                    if (isTeam)
                    {
                        tui.teamNameText.text =
                            "Team Name : <color=#F38807>" + d.tmname + "</color>";
                    }
                }

                tui.goldCountText.text = user.ugold.ToString();
                tui.silverCountText.text = user.usilver.ToString();
                tui.bronzeCountText.text = user.ubronze.ToString();

                // Titled rows show no placement, so both the medal image and the rank text are
                // hidden when present.
                if (tui.medalImage != null)
                    tui.medalImage.gameObject.SetActive(false);

                if (tui.medalRankText != null)
                    tui.medalRankText.gameObject.SetActive(false);

                // Image
                string imageUrl = null;

                if (isTeam)
                {
                    imageUrl = !string.IsNullOrEmpty(d.tmlogo)
                        ? d.tmlogo
                        : user.uavatar;
                }
                else
                {
                    imageUrl = user.uavatar;
                }

                Debug.Log("WINNER IMAGE URL : " + imageUrl);
                Debug.Log("TITLE IMAGE URL : " + imageUrl);

                if (!string.IsNullOrEmpty(imageUrl))
                {
                    ImageDownloader.Instance.DownloadImage(imageUrl, tui.profileImage);
                }
                else
                {
                    tui.profileImage.sprite = isTeam ? defaultTeamIcon : defaultPlayerIcon;
                }
            }
        }

        // Started only after both passes, so the layout rebuild and loader hiding happen once the
        // rows have been created.
        StartCoroutine(RefreshWinnerLayout());
    }

    /// <summary>
    /// Clearing playerList and destroying every child except the first gives the next OnEnable and
    /// LoadWinnerData the same starting state.
    /// </summary>
    private void OnDisable()
    {
        playerList.Clear();

        for (int i = mainParent.childCount - 1; i > 0; i--)
            Destroy(mainParent.GetChild(i).gameObject);
    }
}

/// <summary>
/// Pairs a created row with the two texts SearchPlayer checks, so filtering can toggle and reorder
/// the row's GameObject.
/// </summary>
[Serializable]
public class PlayerWinnerItem
{
    public GameObject gameObject;
    public TMP_Text playerName;
    public TMP_Text playerID;
}
