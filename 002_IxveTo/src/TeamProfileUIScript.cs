/*
 * Renders a team profile screen from the response stored in GameData.Instance.teamProfileResponse:
 * header details, up to three players, overall stats, top players, top wins and last wins. Each
 * list section instantiates prefabs under a content parent and finds their children by name.
 * OnEnable shows the loading screen and then takes one of two paths. When
 * GameSessionManager.Instance.isTeamProfileClicked holds one of two marker values, it re-renders
 * the stored response after a one-second delay. Otherwise it asks TeamProfileAPIController to
 * fetch the team named by GameSessionManager.Instance.teamID. TeamProfileAPICallBackSuccess hides
 * the loader, runs the Initialize methods in a fixed order and scrolls back to the top, while item
 * clicks store an id in GameSessionManager and push a screen through NavigationDirector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every Initialize method reads GameData.Instance.teamProfileResponse.data, so that response must
/// be stored before TeamProfileAPICallBackSuccess runs. Each list section clears its old items,
/// shows or hides its section object depending on whether data exists, and forces layout rebuilds
/// so the section and its parent resize in the same frame.
/// </summary>
public class TeamProfileUIScript : MonoBehaviour
{
    [Header("Team Profile")]
    public Image teamBannerImage;
    public Image teamLogoImage;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI teamRankText;
    public TextMeshProUGUI teamStateText;
    public GameObject noBanner;
    public GameObject noLogo;

    [Header("Team Country")]
    public Image teamCountryFlagImage;
    public TextMeshProUGUI teamAbbreviationText;

    [Header("Country Flags")]
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();

    [Header("Players")]
    public GameObject playerProfilePrefab;
    public Transform playerContentParent;
    public GameObject playersSection;
    /// <summary>
    /// InitializePlayers overwrites its height with the tallest instantiated player item, so any
    /// height set in the Inspector is replaced once players load.
    /// </summary>
    public RectTransform playersScrollViewRect;

    [Header("Overall Stats")]
    public TextMeshProUGUI matchesText;
    public TextMeshProUGUI cleanRaceText;
    public TextMeshProUGUI cleanRacePercentageText;
    public TextMeshProUGUI firstPosText;
    public TextMeshProUGUI secondPosText;
    public TextMeshProUGUI thirdPosText;

    [Header("Top Players")]
    public GameObject topPlayersPrefab;
    public Transform topPlayersContentParent;
    public GameObject topPlayersSection;
    /// <summary>
    /// InitializeTopPlayers resizes it to the height computed from the prefab, the row count, the
    /// spacing and the padding.
    /// </summary>
    public RectTransform topPlayersScrollViewRect;

    [Header("Top Wins")]
    public GameObject topWinsPrefab;
    public Transform topWinsContentParent;
    public GameObject topWinsSection;
    /// <summary>
    /// Sized by InitializeTopWins from the tallest item it instantiates.
    /// </summary>
    public RectTransform topWinsScrollViewRect;

    [Header("Last Wins")]
    public GameObject lastWinsPrefab;
    public Transform lastWinsContentParent;
    public GameObject lastWinsSection;
    /// <summary>
    /// RefreshLastWinsSectionLayout sets its height from the rebuilt content height.
    /// </summary>
    public RectTransform lastWinsScrollViewRect;

    [Header("Team Players Popup")]
    public GameObject teamPlayersPopup;
    public Button teamPlayersViewAllButton;
    public Button teamPlayersPopupCloseButton;

    [Header("Top Players Popup")]
    public GameObject topPlayersPopup;
    public Button topPlayersViewAllButton;
    public Button topPlayersPopupCloseButton;

    [Header("Top Wins Popup")]
    public GameObject topWinsPopup;
    public Button topWinsViewAllButton;
    public Button topWinsPopupCloseButton;

    [Header("Last Wins Popup")]
    public GameObject lastWinsPopup;
    public Button lastWinsViewAllButton;
    public Button lastWinsPopupCloseButton;

    [Header("Loading")]
    public GameObject loadingScreen;

    [Header("Scroll View")]
    public ScrollRect mainScrollRect;

    [Header("Buttons")]
    public Button backButton;

    /// <summary>
    /// Runs every time the screen object is activated, so each visit either replays the stored
    /// response or starts a new fetch. The back button is rebound here as well as in Start.
    /// RemoveAllListeners stops repeated activations from stacking click handlers, though it clears
    /// only listeners added from code, not persistent ones set in the Inspector.
    /// </summary>
    void OnEnable()
    {
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(CloseButton);
        }
        if (loadingScreen != null)
    {
        // The loader stays visible until TeamProfileAPICallBackSuccess hides it, on either path
        // below.
        loadingScreen.SetActive(true);
    }

    // These two marker values mean the response is already held in GameData, so no request is
    // sent. The flag is left unchanged on this path, so it keeps selecting the replay path on
    // later activations until something else resets it.
    if (GameSessionManager.Instance.isTeamProfileClicked == "IsTeamProfileClickedFromLeaderboard" ||
        GameSessionManager.Instance.isTeamProfileClicked == "IsTeamProfileClickedFromFinalResult")
    {
        // The return skips the API request below. Rendering happens when the coroutine finishes
        // its wait.
        StartCoroutine(LoadExistingTeamProfileWithDelay());
        return;
    }
    else
    {
        // Any other value is cleared, so a later activation fetches again unless the flag is set
        // once more.
        GameSessionManager.Instance.isTeamProfileClicked = "";
    }
    if (TeamProfileAPIController.Instance != null)
        {
            // Without a team id no request is made, and the loader shown above stays visible.
            if (GameSessionManager.Instance != null &&
                !string.IsNullOrEmpty(GameSessionManager.Instance.teamID))
            {
                TeamProfileAPIController.Instance.APITeamProfile(
                    GameSessionManager.Instance.teamID
                );
            }
            else
            {
                Debug.LogError("Team ID NULL");
            }
        }
        else
        {
            Debug.LogError("TeamProfileAPIController Instance NULL");
        }
    }

    /// <summary>
    /// Renders the stored response after a single frame instead of a fixed delay.
    /// </summary>
    IEnumerator LoadExistingTeamProfileNextFrame()
    {
        yield return null;
        TeamProfileAPICallBackSuccess();
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so the render happens after one second at normal speed
    /// and does not happen while Time.timeScale is zero.
    /// </summary>
    IEnumerator LoadExistingTeamProfileWithDelay()
{
    yield return new WaitForSeconds(1.0f);
    TeamProfileAPICallBackSuccess();
}

    /// <summary>
    /// Binds each View All and popup close button once, skipping any that is unassigned. Clearing
    /// code-added listeners first keeps handlers from doubling if these bindings ever run again.
    /// </summary>
    void Start()
    {
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(CloseButton);
        }

        if (teamPlayersViewAllButton != null)
        {
            teamPlayersViewAllButton.onClick.RemoveAllListeners();
            teamPlayersViewAllButton.onClick.AddListener(OnClickTeamPlayersViewAll);
        }

        if (teamPlayersPopupCloseButton != null)
        {
            teamPlayersPopupCloseButton.onClick.RemoveAllListeners();
            teamPlayersPopupCloseButton.onClick.AddListener(CloseTeamPlayersPopup);
        }

        if (topPlayersViewAllButton != null)
        {
            topPlayersViewAllButton.onClick.RemoveAllListeners();
            topPlayersViewAllButton.onClick.AddListener(OnClickTopPlayersViewAll);
        }

        if (topPlayersPopupCloseButton != null)
        {
            topPlayersPopupCloseButton.onClick.RemoveAllListeners();
            topPlayersPopupCloseButton.onClick.AddListener(CloseTopPlayersPopup);
        }

        if (topWinsViewAllButton != null)
        {
            topWinsViewAllButton.onClick.RemoveAllListeners();
            topWinsViewAllButton.onClick.AddListener(OnClickTopWinsViewAll);
        }

        if (topWinsPopupCloseButton != null)
        {
            topWinsPopupCloseButton.onClick.RemoveAllListeners();
            topWinsPopupCloseButton.onClick.AddListener(CloseTopWinsPopup);
        }

        if (lastWinsViewAllButton != null)
        {
            lastWinsViewAllButton.onClick.RemoveAllListeners();
            lastWinsViewAllButton.onClick.AddListener(OnClickLastWinsViewAll);
        }

        if (lastWinsPopupCloseButton != null)
        {
            lastWinsPopupCloseButton.onClick.RemoveAllListeners();
            lastWinsPopupCloseButton.onClick.AddListener(CloseLastWinsPopup);
        }
    }

    /// <summary>
    /// This is the single render entry point. It is public so it can be called once the team
    /// profile response has been stored in GameData. The order is header, players, stats, top
    /// players, top wins and last wins. The scroll reset comes last so it measures the content
    /// after every section has been rebuilt and resized.
    /// </summary>
    public void TeamProfileAPICallBackSuccess()
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(false);
        }

        InitializeTeamProfile();
        InitializePlayers();
        InitializeOverallStats();
        InitializeTopPlayers();
        InitializeTopWins();
        InitializeLastWins();
        ResetScrollToTop();

    }

    /// <summary>
    /// Returns early without a scroll rect. ForceUpdateCanvases applies pending layout first, so
    /// the content height includes the new items before the position is set. For a vertical
    /// ScrollRect a normalized position of 1 is the top, and StopMovement drops any leftover
    /// inertia that would drift it away.
    /// </summary>
    void ResetScrollToTop()
    {
    if (mainScrollRect == null)
        return;

    Canvas.ForceUpdateCanvases();

    mainScrollRect.verticalNormalizedPosition = 1f;
    mainScrollRect.StopMovement();
    }
    /// <summary>
    /// These two loader helpers only toggle loadingScreen and do not touch any section content.
    /// </summary>
    public void ShowTableLoader()
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(true);
        }
    }

    public void HideTableLoader()
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(false);
        }
    }

    /// <summary>
    /// Each View All handler passes itself to UiManager.Instance.GuardInternetConnection and opens
    /// nothing when the guard returns false. This handler logs after the guard, while the other
    /// three log before it.
    /// </summary>
    public void OnClickTeamPlayersViewAll()
    {

        if(!UiManager.Instance.GuardInternetConnection(OnClickTeamPlayersViewAll))
        return;
        Debug.Log("TEAM PLAYERS VIEW ALL CLICKED");
        if (teamPlayersPopup != null)
        {
            teamPlayersPopup.SetActive(true);
        }

        // This is null when the popup is unassigned or has no TeamPlayerInfoUIScript component.
        TeamPlayerInfoUIScript infoUIScript =
            teamPlayersPopup != null ? teamPlayersPopup.GetComponent<TeamPlayerInfoUIScript>() : null;

        if (infoUIScript != null)
        {
            // Turning the component off and on runs its OnDisable and OnEnable again, so it
            // reloads even if the popup was already open. When SetActive has just activated the
            // popup, its OnEnable therefore runs twice.
            infoUIScript.enabled = false;
            infoUIScript.enabled = true;
        }
    }

    /// <summary>
    /// The close handlers only deactivate their popup, and the popup's content is not cleared here.
    /// </summary>
    public void CloseTeamPlayersPopup()
    {
        if (teamPlayersPopup != null)
        {
            teamPlayersPopup.SetActive(false);
        }
    }

    public void OnClickTopPlayersViewAll()
    {
        Debug.Log("TOP PLAYERS VIEW ALL CLICKED");
        if(!UiManager.Instance.GuardInternetConnection(OnClickTopPlayersViewAll))
        return;

        if (topPlayersPopup != null)
        {
            topPlayersPopup.SetActive(true);
        }

        TeamTopPlayersUIScript topPlayersUIScript =
            topPlayersPopup != null ? topPlayersPopup.GetComponent<TeamTopPlayersUIScript>() : null;

        // Uses the same off-and-on toggle as the team players popup, forcing
        // TeamTopPlayersUIScript through OnEnable again.
        if (topPlayersUIScript != null)
        {
            topPlayersUIScript.enabled = false;
            topPlayersUIScript.enabled = true;
        }
    }

    public void CloseTopPlayersPopup()
    {
        if (topPlayersPopup != null)
        {
            topPlayersPopup.SetActive(false);
        }
    }

    public void OnClickTopWinsViewAll()
    {
        Debug.Log("TOP WINS VIEW ALL CLICKED");
        if(!UiManager.Instance.GuardInternetConnection(OnClickTopWinsViewAll))
        return;

        if (topWinsPopup != null)
        {
            topWinsPopup.SetActive(true);
        }
        TeamTopWinningsUIScript topWinningsUIScript =
            topWinsPopup != null ? topWinsPopup.GetComponent<TeamTopWinningsUIScript>() : null;

        // Forces TeamTopWinningsUIScript through OnEnable again in the same way.
        if (topWinningsUIScript != null)
    {
        topWinningsUIScript.enabled = false;
        topWinningsUIScript.enabled = true;
    }
    }

    public void CloseTopWinsPopup()
    {
        if (topWinsPopup != null)
        {
            topWinsPopup.SetActive(false);
        }
    }

    public void OnClickLastWinsViewAll()
    {
        Debug.Log("LAST WINS VIEW ALL CLICKED");
        if(!UiManager.Instance.GuardInternetConnection(OnClickLastWinsViewAll))
        return;
        // Unlike the other View All handlers, no script on this popup is toggled, so only the
        // popup's own activation runs.
        if (lastWinsPopup != null)
        {
            lastWinsPopup.SetActive(true);
        }
    }

    public void CloseLastWinsPopup()
    {
        if (lastWinsPopup != null)
        {
            lastWinsPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the header from profileData.team. It returns early without changing anything when data
    /// or team is null, which leaves the previous values on screen.
    /// </summary>
    public void InitializeTeamProfile()
{
    GameData.TeamProfileData profileData =
        GameData.Instance.teamProfileResponse.data;

    if (profileData == null || profileData.team == null)
        return;

    // ---------------- NAME ----------------
    if (teamNameText != null)
    {
        // A null or empty name shows "-".
        teamNameText.text =
            string.IsNullOrEmpty(profileData.team.name)
                ? "-"
                : profileData.team.name;
    }

    // ---------------- RANK ----------------
    if (teamRankText != null)
    {
        // A rank of 4 shows "(#4)", and a missing rank shows "(#-)".
        teamRankText.text =
            profileData.team.rank_position.HasValue
                ? "(#" + profileData.team.rank_position.Value + ")"
                : "(#-)";
    }

    // ---------------- STATE + ABBREVIATION ----------------
    bool hasAbbreviation =
        !string.IsNullOrWhiteSpace(profileData.team.abbreviation);

    // The state text and the abbreviation are shown or hidden together, depending on whether the
    // abbreviation has any non-whitespace content. The state text's own string is never changed
    // here.
    if (teamStateText != null)
    {
        teamStateText.gameObject.SetActive(hasAbbreviation);
    }

    if (teamAbbreviationText != null)
    {
        teamAbbreviationText.gameObject.SetActive(hasAbbreviation);

        if (hasAbbreviation)
        {
            teamAbbreviationText.text = profileData.team.abbreviation;
        }
    }

    // ---------------- COUNTRY FLAG ----------------
    if (teamCountryFlagImage != null)
    {
        // The flag needs both an abbreviation and a country name. The sprite is looked up by name
        // in countryFlagList, and an unmatched name hides the image rather than leaving an earlier
        // team's sprite visible.
        if (!hasAbbreviation ||
            string.IsNullOrWhiteSpace(profileData.team.country_name))
        {
            teamCountryFlagImage.enabled = false;
        }
        else
        {
            Sprite countryFlagSprite =
                GetCountryFlag(profileData.team.country_name);

            if (countryFlagSprite != null)
            {
                teamCountryFlagImage.sprite = countryFlagSprite;
                // The color is set to white so the sprite renders without a tint.
                teamCountryFlagImage.color = Color.white;
                teamCountryFlagImage.enabled = true;
            }
            else
            {
                teamCountryFlagImage.enabled = false;
            }
        }
    }

    // ---------------- BANNER IMAGE ----------------
    if (teamBannerImage != null)
    {
        // A non-empty URL shows the banner image, hides the placeholder and starts a download into
        // the image. If ImageDownloader.Instance is null, the image stays active with whatever
        // sprite it already had. An empty URL hides the image and shows the placeholder instead.
        if (!string.IsNullOrEmpty(profileData.team.banner_image))
        {
            teamBannerImage.gameObject.SetActive(true);

            if (noBanner != null)
                noBanner.SetActive(false);

            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    profileData.team.banner_image,
                    teamBannerImage
                );
            }
        }
        else
        {
            teamBannerImage.gameObject.SetActive(false);

            if (noBanner != null)
                noBanner.SetActive(true);
        }
    }

    // ---------------- LOGO IMAGE ----------------
    if (teamLogoImage != null)
    {
        // The logo follows the same image-or-placeholder rule as the banner.
        if (!string.IsNullOrEmpty(profileData.team.logo_image))
        {
            teamLogoImage.gameObject.SetActive(true);

            if (noLogo != null)
                noLogo.SetActive(false);

            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    profileData.team.logo_image,
                    teamLogoImage
                );
            }
        }
        else
        {
            teamLogoImage.gameObject.SetActive(false);

            if (noLogo != null)
                noLogo.SetActive(true);
        }
    }
}

    /// <summary>
    /// Performs a linear, case-insensitive, whitespace-trimmed match, so " spain " and "Spain" both
    /// become "spain" and match. ToLower uses the current culture. Returns null for an empty name
    /// or when nothing matches.
    /// </summary>
    Sprite GetCountryFlag(string countryName)
    {
    if (string.IsNullOrEmpty(countryName))
        return null;

    string incomingCountry = countryName.Trim().ToLower();

    foreach (CountryFlagData item in countryFlagList)
    {
        if (item == null || string.IsNullOrEmpty(item.countryName))
            continue;

        if (item.countryName.Trim().ToLower() == incomingCountry)
        {
            return item.countryFlag;
        }
    }

    return null;
    }

    /// <summary>
    /// Shows at most three players from data.players.list, in the order received. Old items are
    /// cleared first. With no players the section is hidden and the layout is still refreshed, so
    /// the parent closes the gap.
    /// </summary>
    public void InitializePlayers()
    {
        ClearParent(playerContentParent);

        GameData.TeamProfilePlayersData playersData =
            GameData.Instance.teamProfileResponse.data.players;

        bool hasPlayers =
            playersData != null &&
            playersData.list != null &&
            playersData.list.Count > 0;

        if (playersSection != null)
        {
            playersSection.SetActive(hasPlayers);
        }

        if (!hasPlayers)
        {
            RefreshPlayersSectionLayout();
            return;
        }

        float itemHeight = 0f;
        // Five players give min(3, 5) = 3 items, and two players give 2.
        int maxShowCount = Mathf.Min(3, playersData.list.Count);

        for (int i = 0; i < maxShowCount; i++)
        {
            GameData.TeamProfilePlayerListData player =
                playersData.list[i];

            GameObject item =
                Instantiate(playerProfilePrefab, playerContentParent);

            RectTransform itemRect =
                item.GetComponent<RectTransform>();

            if (itemRect != null)
            {
                // Tracks the tallest item so the scroll view and content can both be sized to a
                // single row.
                itemHeight = Mathf.Max(itemHeight, itemRect.rect.height);
            }

            // Child paths are fixed prefab names. A renamed child makes the lookup return null,
            // and that part of the item is simply skipped.
            Transform outlineTransform =
                item.transform.Find("PlayerProfileOuterline/FillImage/ProfileImage");

            Image photoImage = outlineTransform != null
                ? outlineTransform.GetComponent<Image>()
                : null;

            Transform nameTransform =
                item.transform.Find("Name");

            TextMeshProUGUI nameText = nameTransform != null
                ? nameTransform.GetComponent<TextMeshProUGUI>()
                : null;

            if (nameText != null)
            {
                // FormatText capitalizes each word, so "fast LANE" becomes "Fast Lane".
                nameText.text = string.IsNullOrEmpty(player.player_name)
                    ? "-"
                    : FormatText(player.player_name);
            }

            if (photoImage != null &&
                !string.IsNullOrEmpty(player.avatar_url) &&
                ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    player.avatar_url,
                    photoImage
                );
            }

            Transform outlineBtnTransform =
                item.transform.Find("PlayerProfileOuterline");

            Button itemButton = null;

            if (outlineBtnTransform != null)
            {
                Image outlineImg =
                    outlineBtnTransform.GetComponent<Image>();

                if (outlineImg != null)
                {
                    // The outline image must be a raycast target for the Button on the same object
                    // to receive clicks. A Button is added at runtime when the prefab has none.
                    outlineImg.raycastTarget = true;
                }

                itemButton =
                    outlineBtnTransform.GetComponent<Button>();

                if (itemButton == null)
                {
                    itemButton =
                        outlineBtnTransform.gameObject.AddComponent<Button>();
                }
            }

            if (itemButton != null)
            {
                // The id is copied into a local so each lambda keeps its own row's id.
                // RemoveAllListeners clears any code-added handlers on a reused Button.
                string userId = player.user_id;
                itemButton.onClick.RemoveAllListeners();

                itemButton.onClick.AddListener(() =>
                {
                    OpenOtherPlayerProfile(userId);
                });
            }
        }

        // Sizing happens only when some item reported a height. For example, items of 180 and 200
        // set both the scroll view and the content to 200.
        if (itemHeight > 0f)
        {
            if (playersScrollViewRect != null)
            {
                playersScrollViewRect.sizeDelta =
                    new Vector2(playersScrollViewRect.sizeDelta.x, itemHeight);
            }

            RectTransform contentRect =
                playerContentParent as RectTransform;

            if (contentRect != null)
            {
                contentRect.sizeDelta =
                    new Vector2(contentRect.sizeDelta.x, itemHeight);
            }
        }

        // Runs after the resizing so the rebuilt layouts see the new heights.
        RefreshPlayersSectionLayout();
    }

    /// <summary>
    /// Rebuilds the scroll view, the section, the content and the section's parent immediately, so
    /// nested layout groups and size fitters update this frame rather than the next. Does nothing
    /// without a section.
    /// </summary>
    void RefreshPlayersSectionLayout()
    {
        if (playersSection == null)
            return;

        Canvas.ForceUpdateCanvases();

        if (playersScrollViewRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(playersScrollViewRect);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(
            playersSection.GetComponent<RectTransform>()
        );

        RectTransform contentRect =
            playerContentParent as RectTransform;

        if (contentRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        }

        RectTransform parentRect =
            playersSection.transform.parent as RectTransform;

        if (parentRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
        }
    }

    /// <summary>
    /// Null stat values show "0". When stats itself is null the method returns early and the old
    /// text remains.
    /// </summary>
    public void InitializeOverallStats()
    {
        GameData.TeamProfileOverallStats stats =
            GameData.Instance.teamProfileResponse.data.overall_stats;

        if (stats == null)
            return;

        matchesText.text =
            stats.total_matches.HasValue ? stats.total_matches.Value.ToString() : "0";

        cleanRaceText.text =
            stats.clean_races.HasValue ? stats.clean_races.Value.ToString() : "0";

        // The format keeps two decimals, so 66.666 shows "66.67%" and a missing value shows "0%".
        // ToString uses the current culture, so the decimal separator can differ by device.
        cleanRacePercentageText.text =
            stats.clean_race_percentage.HasValue
                ? stats.clean_race_percentage.Value.ToString("0.00") + "%"
                : "0%";

        firstPosText.text =
            stats.podium_gold.HasValue ? stats.podium_gold.Value.ToString() : "0";

        secondPosText.text =
            stats.podium_silver.HasValue ? stats.podium_silver.Value.ToString() : "0";

        thirdPosText.text =
            stats.podium_bronze.HasValue ? stats.podium_bronze.Value.ToString() : "0";
    }

    /// <summary>
    /// Shows up to three top players. Item lookups fall back to the item root when there is no
    /// "Cell1" child.
    /// </summary>
    public void InitializeTopPlayers()
    {
        ClearParent(topPlayersContentParent);

        List<GameData.TeamProfileTopPlayerData> topPlayersList =
            GameData.Instance.teamProfileResponse.data.top_players;

        bool hasData =
            topPlayersList != null &&
            topPlayersList.Count > 0;

        if (topPlayersSection != null)
        {
            topPlayersSection.SetActive(hasData);
        }

        if (!hasData)
        {
            RefreshTopPlayersSectionLayout();
            return;
        }

        int showCount = Mathf.Min(3, topPlayersList.Count);
        float itemHeight = 0f;

        for (int i = 0; i < showCount; i++)
        {
            GameData.TeamProfileTopPlayerData data = topPlayersList[i];

            GameObject item = Instantiate(topPlayersPrefab, topPlayersContentParent);
            // Forces the instance active whatever the prefab's saved active state.
            item.SetActive(true);

            RectTransform itemRect = item.GetComponent<RectTransform>();
            if (itemRect != null)
            {
                itemHeight = Mathf.Max(itemHeight, itemRect.rect.height);
            }

            Transform cell1 = item.transform.Find("Cell1");

            if (cell1 == null)
            {
                cell1 = item.transform;
            }

            Transform playerBtnTransform =
                cell1.Find("PlayerTopSection/ProfileParentBG");

            Transform tournamentBtnTransform =
                cell1.Find("PlayerTopSection/TournamentParentBG");

            // The null-conditional lookups yield null for any missing path, and each label or
            // image below is filled only when found.
            GameObject position1 =
                cell1.Find("PlayerTopSection/ProfileParentBG/Position1")?.gameObject;

            GameObject position2 =
                cell1.Find("PlayerTopSection/ProfileParentBG/Position2")?.gameObject;

            Image playerImage =
                cell1.Find("PlayerTopSection/ProfileParentBG/ProfileBG/Mask/PlayerProfileIcon")?.GetComponent<Image>();

            TextMeshProUGUI playerNameText =
                cell1.Find("PlayerTopSection/PlayerName")?.GetComponent<TextMeshProUGUI>();

            Image tournamentLogo =
                cell1.Find("TournamentParentBG/TournamentLogo/Mask/LogoImage")?.GetComponent<Image>();

            TextMeshProUGUI tournamentNameText =
                cell1.Find("PlayerTopSection/TournamentParentBG/PlayerName")?.GetComponent<TextMeshProUGUI>();

            TextMeshProUGUI stageText =
                cell1.Find("PlayerTopSection/Stage/Value")?.GetComponent<TextMeshProUGUI>();

            TextMeshProUGUI lapText =
                cell1.Find("PlayerTopSection/Lap/Value")?.GetComponent<TextMeshProUGUI>();

            if (playerNameText != null)
            {
                playerNameText.text =
                    string.IsNullOrEmpty(data.player_name)
                        ? "-"
                        : FormatText(data.player_name);
            }

            if (tournamentNameText != null)
            {
                tournamentNameText.text =
                    string.IsNullOrEmpty(data.tournament_name)
                        ? "-"
                        : data.tournament_name;
            }

            if (stageText != null)
            {
                stageText.text =
                    string.IsNullOrEmpty(data.stage_name)
                        ? "-"
                        : data.stage_name;
            }

            if (lapText != null)
            {
                // The fastest lap is passed through RaceTimeFormatter.ToMmSsFff, with "-" as the
                // fallback text argument.
                lapText.text =
                    RaceTimeFormatter.ToMmSsFff(data.fastest_lap, "-");
            }

            // The first row shows the Position1 badge, the second row shows Position2, and the
            // third row shows neither.
            if (position1 != null)
                position1.SetActive(i == 0);

            if (position2 != null)
                position2.SetActive(i == 1);

            if (playerImage != null &&
                !string.IsNullOrEmpty(data.avatar_url) &&
                ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    data.avatar_url,
                    playerImage
                );
            }

            if (tournamentLogo != null &&
                !string.IsNullOrEmpty(data.tournament_logo) &&
                ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    data.tournament_logo,
                    tournamentLogo
                );
            }

            if (playerBtnTransform != null)
            {
                Button playerBtn =
                    playerBtnTransform.GetComponent<Button>();

                if (playerBtn == null)
                {
                    playerBtn =
                        playerBtnTransform.gameObject.AddComponent<Button>();
                }

                // Ids are copied per row. Clicking the profile area opens that player's profile,
                // and clicking the tournament area goes through OpenTournamentInfo.
                string playerId = data.player_id;
                playerBtn.onClick.RemoveAllListeners();

                playerBtn.onClick.AddListener(() =>
                {
                    OpenOtherPlayerProfile(playerId);
                });
            }

            if (tournamentBtnTransform != null)
            {
                Button tournamentBtn =
                    tournamentBtnTransform.GetComponent<Button>();

                if (tournamentBtn == null)
                {
                    tournamentBtn =
                        tournamentBtnTransform.gameObject.AddComponent<Button>();
                }

                string tournamentId = data.tournament_id;
                tournamentBtn.onClick.RemoveAllListeners();

                tournamentBtn.onClick.AddListener(() =>
                {
                    OpenTournamentInfo(tournamentId);
                });
            }
        }

        RectTransform contentRect =
            topPlayersContentParent as RectTransform;

        if (contentRect != null)
        {
            // The height is computed from the prefab rather than from the instances. It is the row
            // count times the prefab height, plus spacing between rows, plus the layout group's
            // top and bottom padding.
            RectTransform prefabRect = topPlayersPrefab.GetComponent<RectTransform>();

            if (prefabRect != null)
            {
                float prefabHeight = prefabRect.rect.height;

                VerticalLayoutGroup vLayout =
                    topPlayersContentParent.GetComponent<VerticalLayoutGroup>();

                // The layout group's spacing is forced to the same 15 used in this formula, so the
                // computed height matches the real layout.
                float spacing = 15f;
                float topPadding = 0f;
                float bottomPadding = 0f;

                if (vLayout != null)
                {
                    vLayout.spacing = 15f;
                    topPadding = vLayout.padding.top;
                    bottomPadding = vLayout.padding.bottom;
                }

                // For 3 rows of 200 with padding 10 and 10, the height is 600 + 15 × 2 + 20 = 650.
                // With one row, Max(0, 0) adds no spacing.
                float totalHeight =
                    (prefabHeight * showCount) +
                    (spacing * Mathf.Max(0, showCount - 1)) +
                    topPadding +
                    bottomPadding;

                contentRect.sizeDelta =
                    new Vector2(contentRect.sizeDelta.x, totalHeight);

                if (topPlayersScrollViewRect != null)
                {
                    topPlayersScrollViewRect.sizeDelta =
                        new Vector2(topPlayersScrollViewRect.sizeDelta.x, totalHeight);
                }
            }
        }

        RefreshTopPlayersSectionLayout();
    }

    /// <summary>
    /// Works like the players refresh but does not rebuild the content rect, whose size
    /// InitializeTopPlayers sets directly.
    /// </summary>
    void RefreshTopPlayersSectionLayout()
    {
        if (topPlayersSection == null)
            return;

        Canvas.ForceUpdateCanvases();

        if (topPlayersScrollViewRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(topPlayersScrollViewRect);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(
            topPlayersSection.GetComponent<RectTransform>()
        );

        RectTransform parentRect =
            topPlayersSection.transform.parent as RectTransform;

        if (parentRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
        }
    }

    /// <summary>
    /// Builds one item for every entry in top_winnings, with no cap on the count. Each item shows
    /// the tournament name and logo, the gold, silver and bronze counts, and their sum. With no
    /// data the section is hidden.
    /// </summary>
    public void InitializeTopWins()
    {
   ClearParent(topWinsContentParent);

    List<GameData.TeamProfileTopWinningData> topWinsList =
        GameData.Instance.teamProfileResponse.data.top_winnings;

    bool hasData =
        topWinsList != null &&
        topWinsList.Count > 0;

    if (topWinsSection != null)
    {
        topWinsSection.SetActive(hasData);
    }

    if (!hasData)
    {
        return;
    }

    int showCount = topWinsList.Count;
    float itemHeight = 0f;

    for (int i = 0; i < showCount; i++)
    {
        GameData.TeamProfileTopWinningData data = topWinsList[i];

        GameObject item = Instantiate(topWinsPrefab, topWinsContentParent);
        item.SetActive(true);

        RectTransform itemRect = item.GetComponent<RectTransform>();

        if (itemRect != null)
        {
            itemHeight = Mathf.Max(itemHeight, itemRect.rect.height);
        }

        Transform cell1 = item.transform.Find("Cell1");

        if (cell1 == null)
        {
            // Without a "Cell1" child, all paths below are resolved from the item root.
            cell1 = item.transform;
        }

        Transform topParent = cell1.Find("TopParent");

        TextMeshProUGUI tournamentNameText =
            cell1.Find("TopParent/TournamentName")?.GetComponent<TextMeshProUGUI>();

        if (tournamentNameText != null)
        {
            tournamentNameText.text =
                string.IsNullOrEmpty(data.tournament_name)
                    ? "-"
                    : data.tournament_name;
        }

        Image tournamentLogo =
            cell1.Find("TopParent/ProfileBG/Mask/PlayerProfileIcon")?.GetComponent<Image>();

        if (tournamentLogo != null &&
            !string.IsNullOrEmpty(data.tournament_logo) &&
            ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(
                data.tournament_logo,
                tournamentLogo
            );
        }

        // Clicking the top area opens the result screen for this item's tournament. A Button is
        // added if the object has none.
        if (topParent != null)
        {
            Button topParentBtn = topParent.GetComponent<Button>();

            if (topParentBtn == null)
            {
                topParentBtn = topParent.gameObject.AddComponent<Button>();
            }

            string tournamentId = data.tournament_id;

            topParentBtn.onClick.RemoveAllListeners();

            topParentBtn.onClick.AddListener(() =>
            {
                OpenViewResultScreen(tournamentId);
            });
        }

        // The three cells are matched by their fixed object names and receive titles plus the
        // gold, silver and bronze counts, in that order.
        Transform posCellParent = cell1.Find("PosCellParent");

        if (posCellParent != null)
        {
            SetPosCell(
                posCellParent.Find("PosCell"),
                "#1 Pos",
                data.no_of_gold
            );

            SetPosCell(
                posCellParent.Find("PosCell (1)"),
                "#2 Pos",
                data.no_of_silver
            );

            SetPosCell(
                posCellParent.Find("PosCell (2)"),
                "#3 Pos",
                data.no_of_bronze
            );
        }

        // A missing count is treated as zero, so gold 2, silver null and bronze 1 give a total of
        // 3.
        int totalWins =
            (data.no_of_gold.HasValue ? data.no_of_gold.Value : 0) +
            (data.no_of_silver.HasValue ? data.no_of_silver.Value : 0) +
            (data.no_of_bronze.HasValue ? data.no_of_bronze.Value : 0);

        // Passing true as includeInactive makes the search cover texts under inactive children
        // too.
        TextMeshProUGUI[] allTexts =
            item.GetComponentsInChildren<TextMeshProUGUI>(true);

        for (int t = 0; t < allTexts.Length; t++)
        {
            if (allTexts[t].text == "18" ||
                allTexts[t].gameObject.name == "TotalWins")
            {
                allTexts[t].text = totalWins.ToString();
                break;
            }

            if (itemHeight > 0f)
            {
                if (topWinsScrollViewRect != null)
                {
                    topWinsScrollViewRect.sizeDelta =
                        new Vector2(topWinsScrollViewRect.sizeDelta.x, itemHeight);
                }

                RectTransform contentRect =
                    topWinsContentParent as RectTransform;

                if (contentRect != null)
                {
                    contentRect.sizeDelta =
                        new Vector2(contentRect.sizeDelta.x, itemHeight);
                }
            }

            RefreshTopWinsSectionLayout();
        }
    }
    }

    /// <summary>
    /// Rebuilds the scroll view, the section and its parent, in the same way as the top players
    /// refresh.
    /// </summary>
    void RefreshTopWinsSectionLayout()
    {
        if (topWinsSection == null)
            return;

        Canvas.ForceUpdateCanvases();

        if (topWinsScrollViewRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(topWinsScrollViewRect);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(
            topWinsSection.GetComponent<RectTransform>()
        );

        RectTransform parentRect =
            topWinsSection.transform.parent as RectTransform;

        if (parentRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
        }
    }

    /// <summary>
    /// Builds one item for each last_wins entry and shows them all. Lookups use FindDeepChild, so
    /// the named objects can sit at any depth under "BG", or under the item root when "BG" is
    /// absent. The method ends with a layout refresh on both the empty and the filled path.
    /// </summary>
    public void InitializeLastWins()
{
    ClearParent(lastWinsContentParent);

    List<GameData.TeamProfileLastWinData> lastWinsList =
        GameData.Instance.teamProfileResponse.data.last_wins;

    bool hasData =
        lastWinsList != null &&
        lastWinsList.Count > 0;

    if (lastWinsSection != null)
    {
        lastWinsSection.SetActive(hasData);
    }

    if (!hasData)
    {
        RefreshLastWinsSectionLayout();
        return;
    }

    for (int i = 0; i < lastWinsList.Count; i++)
    {
        GameData.TeamProfileLastWinData data = lastWinsList[i];

        GameObject item = Instantiate(lastWinsPrefab, lastWinsContentParent);
        item.SetActive(true);

        Transform bg = FindDeepChild(item.transform, "BG");

        if (bg == null)
        {
            bg = item.transform;
        }

        // FindDeepChild returns the first match in depth-first order, so a name used twice under
        // BG resolves to the earlier one.
        Image bannerImage = FindDeepChild(bg, "Banner")?.GetComponent<Image>();

        TextMeshProUGUI tournamentNameText =
            FindDeepChild(bg, "TournamentName")?.GetComponent<TextMeshProUGUI>();

        Transform winImgTrans =
            FindDeepChild(bg, "WinImg");

        TextMeshProUGUI dateText =
            FindDeepChild(bg, "DateTimeText")?.GetComponent<TextMeshProUGUI>();

        Transform stageContainer =
            FindDeepChild(bg, "Stage");

        Transform bestLapContainer =
            FindDeepChild(bg, "BestLap");

        Transform positionContainer =
            FindDeepChild(bg, "Position");

        // "Value" is searched inside each container separately, so the three value labels that
        // share this name do not resolve to the same object.
        TextMeshProUGUI stageValueText =
            stageContainer != null
                ? FindDeepChild(stageContainer, "Value")?.GetComponent<TextMeshProUGUI>()
                : null;

        TextMeshProUGUI bestLapValueText =
            bestLapContainer != null
                ? FindDeepChild(bestLapContainer, "Value")?.GetComponent<TextMeshProUGUI>()
                : null;

        TextMeshProUGUI positionValueText =
            positionContainer != null
                ? FindDeepChild(positionContainer, "Value")?.GetComponent<TextMeshProUGUI>()
                : null;

        if (tournamentNameText != null)
        {
            tournamentNameText.text =
                string.IsNullOrEmpty(data.tournament_name)
                    ? "-"
                    : data.tournament_name;
        }

        if (dateText != null)
        {
            // Shows the local date as day, abbreviated month and four-digit year, or "-" when the
            // value is missing or cannot be parsed.
            dateText.text = GetSingleDateText(data.start_datetime);
        }

        if (stageValueText != null)
        {
            stageValueText.text =
                string.IsNullOrEmpty(data.stage_name)
                    ? "-"
                    : data.stage_name;
        }

        if (bestLapValueText != null)
        {
            bestLapValueText.text =
                RaceTimeFormatter.ToMmSsFff(data.best_lap, "-");
        }

        if (positionValueText != null)
        {
            // Position 2 shows "#2", and a null position shows "-".
            positionValueText.text =
                data.result_position.HasValue
                    ? "#" + data.result_position.Value
                    : "-";
        }

        if (winImgTrans != null)
        {
            // The win marker shows only when is_win is true. A false or null value hides it.
            winImgTrans.gameObject.SetActive(
                data.is_win.HasValue && data.is_win.Value
            );
        }

        if (bannerImage != null &&
            !string.IsNullOrEmpty(data.banner_image) &&
            ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(
                data.banner_image,
                bannerImage
            );
        }

        Transform topSectionTransform =
            FindDeepChild(bg, "TopSection");

        if (topSectionTransform != null)
        {
            Button topSectionBtn =
                topSectionTransform.GetComponent<Button>();

            if (topSectionBtn == null)
            {
                topSectionBtn =
                    topSectionTransform.gameObject.AddComponent<Button>();
            }

            // The id is copied per row so each click opens that row's tournament results.
            string tournamentId = data.tournament_id;

            topSectionBtn.onClick.RemoveAllListeners();

            topSectionBtn.onClick.AddListener(() =>
            {
                OpenViewResultScreen(tournamentId);
            });
        }

        // Logs each filled row. A null field is concatenated as empty text.
        Debug.Log(
            "[LAST WINS FILLED] " +
            data.tournament_name + " | " +
            data.stage_name + " | " +
            data.best_lap + " | " +
            data.result_position
        );
    }

    RefreshLastWinsSectionLayout();
}

    /// <summary>
    /// Makes sure the section has a ContentSizeFitter set to preferred vertical size, adding one if
    /// missing, so the section grows with its content. The content is rebuilt first so its height
    /// is current. The scroll view is then set to that height, and finally the scroll view, the
    /// section and the parent are rebuilt in that inner-to-outer order.
    /// </summary>
    void RefreshLastWinsSectionLayout()
{
    if (lastWinsSection == null)
        return;

    ContentSizeFitter lastWinsFitter =
        lastWinsSection.GetComponent<ContentSizeFitter>();

    if (lastWinsFitter == null)
    {
        lastWinsFitter = lastWinsSection.AddComponent<ContentSizeFitter>();
    }

    lastWinsFitter.horizontalFit =
        ContentSizeFitter.FitMode.Unconstrained;

    lastWinsFitter.verticalFit =
        ContentSizeFitter.FitMode.PreferredSize;

    // Pending canvas updates are applied before measuring, so the content rect reflects the items
    // just added or removed.
    Canvas.ForceUpdateCanvases();

    RectTransform contentRect =
        lastWinsContentParent as RectTransform;

    if (contentRect != null)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
    }

    if (lastWinsScrollViewRect != null && contentRect != null)
    {
        // A content height of exactly zero falls back to a fixed 960. Any other height is copied,
        // so content of 1240 sets the scroll view to 1240.
        lastWinsScrollViewRect.sizeDelta =
            new Vector2(
                lastWinsScrollViewRect.sizeDelta.x,
                contentRect.rect.height == 0
                    ? 960f
                    : contentRect.rect.height
            );
    }

    if (lastWinsScrollViewRect != null)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(lastWinsScrollViewRect);
    }

    LayoutRebuilder.ForceRebuildLayoutImmediate(
        lastWinsSection.GetComponent<RectTransform>()
    );

    RectTransform parentRect =
        lastWinsSection.transform.parent as RectTransform;

    if (parentRect != null)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
    }
}

    /// <summary>
    /// RoundtripKind keeps the time kind written in the string. A trailing "Z" yields UTC, which is
    /// converted to local time. A string with no zone yields Unspecified, which ToLocalTime treats
    /// as UTC. The "dd MMM yyyy" format uses the current culture for the month abbreviation.
    /// </summary>
    string GetSingleDateText(string dateValue)
    {
        if (string.IsNullOrEmpty(dateValue))
            return "-";

        DateTime date;

        if (!DateTime.TryParse(
                dateValue,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out date))
        {
            return "-";
        }

        date = date.ToLocalTime();

        return date.ToString("dd MMM yyyy");
    }

    /// <summary>
    /// Performs a depth-first search of all descendants, testing each child before its own children
    /// and before later siblings. Inactive children are included, the parent itself is never
    /// tested, and a null parent returns null.
    /// </summary>
    Transform FindDeepChild(Transform parent, string childName)
    {
        if (parent == null)
            return null;

        foreach (Transform child in parent)
        {
            if (child.name == childName)
            {
                return child;
            }

            Transform found = FindDeepChild(child, childName);

            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Both dates must be present and parse, otherwise it returns "-". Each date is converted to
    /// local time and the two are joined with " - ", using the same format as GetSingleDateText.
    /// </summary>
    string GetDateRangeText(string startDate, string endDate)
    {
        if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            return "-";

        DateTime start;
        DateTime end;

        bool startParsed = DateTime.TryParse(
            startDate,
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out start
        );

        bool endParsed = DateTime.TryParse(
            endDate,
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out end
        );

        if (!startParsed || !endParsed)
            return "-";

        start = start.ToLocalTime();
        end = end.ToLocalTime();

        return start.ToString("dd MMM yyyy") + " - " + end.ToString("dd MMM yyyy");
    }

    /// <summary>
    /// A null count displays "0". The title and value labels are filled only when found directly
    /// under posCell.
    /// </summary>
    void SetPosCell(Transform posCell, string title, int? value)
    {
        TextMeshProUGUI titleText =
            posCell.Find("Title")?.GetComponent<TextMeshProUGUI>();

        TextMeshProUGUI valueText =
            posCell.Find("Value")?.GetComponent<TextMeshProUGUI>();

        if (titleText != null)
        {
            titleText.text = title;
        }

        if (valueText != null)
        {
            valueText.text =
                value.HasValue ? value.Value.ToString() : "0";
        }
    }

    /// <summary>
    /// An empty id logs an error and does nothing. Otherwise the id is stored in
    /// GameSessionManager.Instance.otherPlayerProfileId before otherPlayerProfileScreen is pushed.
    /// </summary>
    void OpenOtherPlayerProfile(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        Debug.Log("OPEN OTHER PROFILE user_id => " + userId);

        GameSessionManager.Instance.otherPlayerProfileId = userId;

        NavigationDirector.Instance.PushScreen(
            NavigationDirector.UIScreen.otherPlayerProfileScreen
        );
    }
    
    /// <summary>
    /// Stores the id in GameSessionManager.Instance.tournamentID and pushes viewResultScreen, the
    /// same screen that OpenViewResultScreen pushes. Without a NavigationDirector no screen opens,
    /// but the id is still stored.
    /// </summary>
    void OpenTournamentInfo(string tournamentId)
    {
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }
        Debug.Log("OPEN TOURNAMENT INFO tournament_id => " + tournamentId);
        GameSessionManager.Instance.tournamentID = tournamentId;
    if (NavigationDirector.Instance != null)
    {
        NavigationDirector.Instance.PushScreen(
            NavigationDirector.UIScreen.viewResultScreen
        );
    }
    }

    /// <summary>
    /// Used by the top wins and last wins items. An empty id logs an error and leaves tournamentID
    /// unchanged.
    /// </summary>
    void OpenViewResultScreen(string tournamentId)
    {
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }

        Debug.Log("OPEN VIEW RESULT tournament_id => " + tournamentId);
        GameSessionManager.Instance.tournamentID = tournamentId;

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(
                NavigationDirector.UIScreen.viewResultScreen
            );
        }
    }

    /// <summary>
    /// Destroy takes effect only at the end of the frame, so each child is also deactivated at
    /// once. Layout groups skip inactive children, which keeps the old items out of the rebuilds
    /// done later in this same frame. Does nothing for a null parent.
    /// </summary>
    void ClearParent(Transform parent)
    {
        if (parent == null)
            return;

        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject child = parent.GetChild(i).gameObject;
            child.SetActive(false);
            Destroy(child);
        }
    }

    string FormatText(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "-";

        // Splitting on single spaces keeps empty parts for repeated spaces, so "a  b" keeps both
        // spaces when joined back. Each non-empty word gets its first character upper-cased and
        // the rest lower-cased, using the current culture.
        string[] parts = value.Split(' ');

        for (int i = 0; i < parts.Length; i++)
        {
            if (!string.IsNullOrEmpty(parts[i]))
            {
                parts[i] =
                    char.ToUpper(parts[i][0]) +
                    parts[i].Substring(1).ToLower();
            }
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Goes back one screen through NavigationDirector when present, then deactivates this object.
    /// The next activation therefore runs OnEnable again and reloads the profile.
    /// </summary>
    public void CloseButton()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }

        gameObject.SetActive(false);
    }
}
