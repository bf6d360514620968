/*
 * Drives the window-mode rounds popup. Enabling it, switching tabs or clicking a round each show
 * the loader and ask WindowModeAPIForTournamentListing for data, using the IDs in
 * GameSessionManager.Instance and the current tab flag. InitializeParticipantListing hides the
 * loader and rebuilds the round cards and player rows from
 * GameData.Instance.windowsMatchDetailsResponseForTournamentList. The tab flag and selected round
 * id carry across these rebuilds. Starting a match passes a low-memory guard, then calls
 * MainUtility_Script and closes the popup. Going back closes it too and may reopen the dashboard
 * check-in popup.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class WindowPopUpController : MonoBehaviour
{
    [Header("LeftsideRound")]
    public RectTransform roundObjectContent;
    public GameObject roundObjectPrefab;

    [Header("RightsideRound")]
    public RectTransform playerListContent;
    public GameObject playerPrefab;

    public Sprite roundPrefabUnselectedImage;
    public Sprite roundPrefabSelectedImage;
    public Sprite roundPrefabPlayedImage;

    [Header("Start Match Button")]
    public Button startMatchButton;

    [Header("Stage/Match Tabs")]
    public Button stageTabButton;
    public Button matchTabButton;
    public GameObject stageSelectedIndicator;
    public GameObject matchSelectedIndicator;

    [Header("Loading")]
    public GameObject loadingScreenParent;

    /// <summary>
    /// True while the stage tab is active. It is sent as the last argument of every listing request
    /// and hides each player row's total-lap column when set.
    /// </summary>
    private bool isStageSelected = false;
    /// <summary>
    /// Id of the highlighted round card. It lasts across rebuilds so InitializeParticipantListing
    /// can restore the highlight, and OnEnable clears it.
    /// </summary>
    private string selectedRoundId = null;
    private TournamentListingController tournamentListingController;
    private MainUtility_Script mainUtility_Script;
    /// <summary>
    /// Parallel to roundCardDefaultSprites: index i in both lists refers to the same card, in
    /// sorted round order, so a click can dim and restore every card.
    /// </summary>
    private readonly List<Image> roundCardImages = new List<Image>();
    private readonly List<Sprite> roundCardDefaultSprites = new List<Sprite>();
    /// <summary>
    /// About 0.39 opacity for unselected cards. The selected card uses full opacity.
    /// </summary>
    private const float DimCardAlpha = 100f / 255f;
    private const float SelectedCardAlpha = 1f;

    /// <summary>
    /// Both scene lookups happen once here. The start button stays disabled until a rebuild selects
    /// the playable round.
    /// </summary>
    void Start()
    {
        tournamentListingController = FindAnyObjectByType<TournamentListingController>();
        mainUtility_Script = FindAnyObjectByType<MainUtility_Script>();
        if (startMatchButton != null)
        {
            startMatchButton.interactable = false;
        }
    }

    /// <summary>
    /// Color is a struct, so it is copied, its alpha changed and the copy assigned back. A null
    /// image is ignored.
    /// </summary>
    private static void SetCardAlpha(Image cardImage, float alpha)
    {
        if (cardImage == null) return;
        Color c = cardImage.color;
        c.a = alpha;
        cardImage.color = c;
    }

    private void OnEnable()
    {
        string tourId = GameSessionManager.Instance.tournamentID;
        string stageId = GameSessionManager.Instance.stageID;
        string userId = GameSessionManager.Instance.userID;
        string matchId = GameSessionManager.Instance.matchID;

        Debug.Log("TourId" + tourId);
        Debug.Log("stageId" + stageId);
        Debug.Log("stageId" + stageId);

        // Each time the popup opens it starts on the match tab with no remembered round, so the
        // first rebuild falls back to the first unplayed round.
        isStageSelected = false;
        selectedRoundId = null;
        UpdateTabVisuals();

        // Without the API instance no loader is shown and the lists keep whatever they last held.
        if (WindowModeAPIForTournamentListing.Instance != null)
        {
            ShowLoading();
            WindowModeAPIForTournamentListing.Instance.APIforWindowModeForTournamentList(
                tourId, userId, stageId, matchId, isStageSelected);
        }
    }

    public void ShowLoading()
    {
        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
        }
    }

    public void HideLoading()
    {
        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(false);
        }
    }

    /// <summary>
    /// Exactly one indicator is active: the stage indicator when isStageSelected is true, otherwise
    /// the match indicator.
    /// </summary>
    private void UpdateTabVisuals()
    {
        if (stageSelectedIndicator != null)
        {
            stageSelectedIndicator.SetActive(isStageSelected);
        }
        if (matchSelectedIndicator != null)
        {
            matchSelectedIndicator.SetActive(!isStageSelected);
        }
    }

    public void OnClickStageTab()
    {
        SwitchTab(true);
    }

    public void OnClickMatchTab()
    {
        SwitchTab(false);
    }

    private void SwitchTab(bool toStage)
    {
        // Tapping the tab that is already active returns here, so it neither sends a request nor
        // shows the loader.
        if (isStageSelected == toStage) return;
        isStageSelected = toStage;
        UpdateTabVisuals();

        string tourId = GameSessionManager.Instance.tournamentID;
        string stageId = GameSessionManager.Instance.stageID;
        string userId = GameSessionManager.Instance.userID;
        string matchId = GameSessionManager.Instance.matchID;

        if (WindowModeAPIForTournamentListing.Instance != null)
        {
            ShowLoading();
            WindowModeAPIForTournamentListing.Instance.APIforWindowModeForTournamentList(
                tourId, userId, stageId, matchId, isStageSelected);
        }
    }

    public void BackButtonClick()
    {
        if ( tournamentListingController != null )
        {
            tournamentListingController.roundsPopupForWindowMode.SetActive(false);
        }
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.windowModePopup);

        // The flag is read before it is cleared below. The reopen decision therefore uses the
        // value set for this opening, and a later close won't reopen the check-in popup.
        bool openedFromCheckIn =
            GameSessionManager.Instance != null &&
            GameSessionManager.Instance.windowPopupOpenedFromDashboardCheckIn;

        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.windowPopupOpenedFromDashboardCheckIn = false;
        }

        if (openedFromCheckIn &&
            DashBoardUIScript.Instance != null)
        {
            DashBoardUIScript.Instance.ReopenCheckInPopupIfEligible();
        }
    }

    // This function will initialize the whole participant listing for the popup
    public void InitializeParticipantListing()
    {
        // The loader is hidden first, so it also goes away when the response carries no data.
        HideLoading();

        GameData.WindowsMatchDetailsData data =
            GameData.Instance.windowsMatchDetailsResponseForTournamentList.data;
        if (data == null) return;

        // Old cards and rows are removed before new ones are built, and both caches are cleared so
        // their indices match only the new cards.
        foreach (Transform child in roundObjectContent) Destroy(child.gameObject);
        foreach (Transform child in playerListContent) Destroy(child.gameObject);
        roundCardImages.Clear();
        roundCardDefaultSprites.Clear();

        // The start button is disabled again so it is enabled only if the selection below lands on
        // the playable round.
        if (startMatchButton != null)
        {
            startMatchButton.interactable = false;
        }

        if (data.round_details != null && data.round_details.Count > 0)
        {
            Color32 playableColorRGBA = new Color32(213, 106, 0, 255);
            // Rounds are sorted by their numeric value, and non-numeric values go last. For
            // example "2","10","x","1" becomes 1,2,10,x, where a plain string sort would give
            // "1","10","2".
            List<GameData.WindowsRoundDetails> sortedRounds = data.round_details
                .OrderBy(r => int.TryParse(r.rounds, out int n) ? n : int.MaxValue)
                .ToList();

            // Only the first round with is_played 0 is playable. The result is -1 when every round
            // is played.
            int firstUnplayedIndex = sortedRounds.FindIndex(r => r.is_played == 0);
            // A previously selected round is kept if its id is still in the list. Otherwise the
            // default is the first unplayed round, which may be -1 and then leaves nothing
            // highlighted.
            int existingSelectionIndex = string.IsNullOrEmpty(selectedRoundId)
                ? -1
                : sortedRounds.FindIndex(r => r.id == selectedRoundId);
            int defaultSelectionIndex = existingSelectionIndex >= 0
                ? existingSelectionIndex
                : firstUnplayedIndex;

            for (int index = 0; index < sortedRounds.Count; index++)
            {
                GameData.WindowsRoundDetails info = sortedRounds[index];
                // With is_played flags [1,1,0,0], indexes 0 and 1 show as played, 2 is playable
                // and 3 is locked. If every flag is 1, firstUnplayedIndex is -1 and all cards take
                // the played style.
                bool isLocked = firstUnplayedIndex >= 0 && index > firstUnplayedIndex;
                bool isCurrentPlayable = index == firstUnplayedIndex;

                GameObject roundObject = Instantiate(roundObjectPrefab, roundObjectContent);
                // Child 1 holds the label and child 0 an icon tinted with the state colour. Child
                // 2 is shown only on locked cards, whose button is disabled.
                roundObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Match " + info.rounds;

                if (isLocked)
                {
                    roundObject.GetComponent<Image>().sprite = roundPrefabUnselectedImage;
                    roundObject.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    roundObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.white;
                    roundObject.transform.GetChild(2).gameObject.SetActive(true);
                    roundObject.GetComponent<Button>().interactable = false;
                }
                else if (isCurrentPlayable)
                {
                    roundObject.GetComponent<Image>().sprite = roundPrefabSelectedImage;
                    roundObject.transform.GetChild(0).GetComponent<Image>().color = playableColorRGBA;
                    roundObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = playableColorRGBA;
                    roundObject.transform.GetChild(2).gameObject.SetActive(false);
                    roundObject.GetComponent<Button>().interactable = true;
                }
                else
                {
                    roundObject.GetComponent<Image>().sprite = roundPrefabPlayedImage;
                    roundObject.transform.GetChild(0).GetComponent<Image>().color = Color.white;
                    roundObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.white;
                    roundObject.transform.GetChild(2).gameObject.SetActive(false);
                    roundObject.GetComponent<Button>().interactable = true;
                }

                // The sprite is recorded after the state styling, so restoring it returns a card
                // to its locked, playable or played look. Every card starts dimmed.
                Image roundCardImage = roundObject.GetComponent<Image>();
                Sprite defaultSprite = roundCardImage.sprite;
                SetCardAlpha(roundCardImage, DimCardAlpha);
                roundCardImages.Add(roundCardImage);
                roundCardDefaultSprites.Add(defaultSprite);

                roundObject.GetComponent<Button>().onClick.RemoveAllListeners();
                // Copied into locals so each click handler captures the values of its own round.
                string selectedRoundNumber = info.rounds;
                string roundId = info.id;
                roundObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // A repeat click on the selected round is ignored on the match tab. From the
                    // stage tab it re-selects the round and switches back.
                    if (selectedRoundId == roundId && !isStageSelected) return;

                    selectedRoundId = roundId;
                    GameSessionManager.Instance.matchID = roundId;
                    Debug.Log("Selected Round : " + selectedRoundNumber + " | MatchID stored : " + roundId);

                    // Every card is first dimmed and reset to its stored sprite, then only the
                    // clicked card is brightened.
                    for (int i = 0; i < roundCardImages.Count; i++)
                    {
                        SetCardAlpha(roundCardImages[i], DimCardAlpha);
                        roundCardImages[i].sprite = roundCardDefaultSprites[i];
                    }

                    SetCardAlpha(roundCardImage, SelectedCardAlpha);
                    roundCardImage.sprite = roundPrefabSelectedImage;

                    if (startMatchButton != null)
                    {
                        // Played rounds can be selected to view results, but the start button is
                        // enabled only for the current playable round.
                        startMatchButton.interactable = isCurrentPlayable;
                    }

                    // Selecting a round always returns to the match tab and requests data for that
                    // round's id.
                    isStageSelected = false;
                    UpdateTabVisuals();

                    if (WindowModeAPIForTournamentListing.Instance != null)
                    {
                        ShowLoading();
                        WindowModeAPIForTournamentListing.Instance.APIforWindowModeForTournamentList(
                            GameSessionManager.Instance.tournamentID,
                            GameSessionManager.Instance.userID,
                            GameSessionManager.Instance.stageID,
                            roundId,
                            isStageSelected);
                    }
                });
            }

            // The range check skips the -1 case. The default selection is applied directly,
            // without a click and without a new request, and is written to the session matchID.
            if (defaultSelectionIndex >= 0 && defaultSelectionIndex < roundCardImages.Count)
            {
                SetCardAlpha(roundCardImages[defaultSelectionIndex], SelectedCardAlpha);
                roundCardImages[defaultSelectionIndex].sprite = roundPrefabSelectedImage;
                selectedRoundId = sortedRounds[defaultSelectionIndex].id;
                GameSessionManager.Instance.matchID = selectedRoundId;
                if (startMatchButton != null)
                {
                    startMatchButton.interactable = (defaultSelectionIndex == firstUnplayedIndex);
                }
            }
        }

        if (data.user_details != null)
        {
            for (int i = 0; i < data.user_details.Count; i++)
            {
                GameData.WindowsUserDetails info = data.user_details[i];

                GameObject playerObject = Instantiate(playerPrefab, playerListContent);
   
                // Child 3 holds the total-lap time and is hidden while the stage tab is active.
                playerObject.transform.GetChild(3).gameObject.SetActive(!isStageSelected);
                playerObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = info.player_name;
                // An empty or "0" lap shows "--". Any other value is formatted by
                // RaceTimeFormatter.ToMmSsFff, with "--" as its fallback argument.
                if (info.lap == "0" || string.IsNullOrEmpty(info.lap))
                {
                    playerObject.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>().text = "--";
                }
                else
                {
                    if (playerObject.transform.GetChild(2).GetChild(1) != null)
                    {
                        Debug.Log("Lap Text Component Found");
                    }
                    if (playerObject.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>() != null)
                    {
                        Debug.Log("Lap Text Component Found");
                    }
                    playerObject.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>().text = RaceTimeFormatter.ToMmSsFff(info.lap.ToString(), "--");
                }

                if (info.total_lap == "0" || string.IsNullOrEmpty(info.total_lap))
                {
                    playerObject.transform.GetChild(3).GetChild(1).GetComponent<TextMeshProUGUI>().text = "--";
                }
                else
                {
                    playerObject.transform.GetChild(3).GetChild(1).GetComponent<TextMeshProUGUI>().text = RaceTimeFormatter.ToMmSsFff(info.total_lap.ToString(), "--");
                }

                // Zero points also display as "--" instead of 0.
                if (info.points == 0)
                {
                    playerObject.transform.GetChild(4).GetChild(1).GetComponent<TextMeshProUGUI>().text = "--";
                }
                else
                {
                    playerObject.transform.GetChild(4).GetChild(1).GetComponent<TextMeshProUGUI>().text = info.points.ToString();
                }

                // The avatar image sits three levels under child 0. It is downloaded only when a
                // URL is present, otherwise the prefab's image stays.
                Image avatarImage = playerObject.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>();
                if (!string.IsNullOrEmpty(info.avatar_url))
                {
                    ImageDownloader.Instance.DownloadImage(info.avatar_url, avatarImage, null);
                }
            }
        }
    }

    public void OnClickStartMatch()
    {
        // When UiManager exists and its guard returns false, this click stops and
        // ProceedWithStartMatch is handed to the guard as the callback. With no UiManager the
        // match starts directly.
        if ( UiManager.Instance != null && !UiManager.Instance.GuardLowMemory(ProceedWithStartMatch) ) return;
        ProceedWithStartMatch();
    }

    private void ProceedWithStartMatch()
    {
        if (GameSessionManager.Instance != null)
        {
            // The check-in flag is cleared so closing the popup here won't reopen the dashboard
            // check-in popup.
            GameSessionManager.Instance.windowPopupOpenedFromDashboardCheckIn = false;
        }
        Debug.Log("Selected Round : ");

        // mainUtility_Script is the instance found in Start, and the popup is closed after the
        // match starts.
        mainUtility_Script.QuickPlayHotLapButtonClicked();

        if ( tournamentListingController != null )
        {
            tournamentListingController.roundsPopupForWindowMode.SetActive(false);
        }
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.windowModePopup);
    }
}
