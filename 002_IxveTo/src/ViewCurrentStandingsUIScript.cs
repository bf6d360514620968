/*
 * Drives a standings screen with two tabs: a round-wise view that lists the current stage's
 * rounds, the groups (matches) in a round and each group's players, and a stage-wise view that
 * lists the stage's groups and their players. On enable it resets its selection state and requests
 * the stage list. InitializeStageData then builds the stage buttons, settles on the stage held in
 * GameSessionManager.stageID and starts the round-wise request. The response handlers
 * InitializeRoundsData and InitializeStageWiseData read their results from GameData.Instance and
 * rebuild the buttons and player rows. StageListingAPI, RoundWiseAPICall and StageWiseAPICall make
 * the tab buttons non-interactable, and every return path of the two response handlers makes them
 * interactable again. Unless the small view flag is set, a coroutine re-requests the active tab
 * every five seconds for time_trial and window stages, and the handlers then keep the user's
 * chosen round and group where these are still in range.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Selection state lives in private fields: the active tab, the manual round flag, the round and
/// group indices, and the stage name and type. Tab clicks, stage clicks, response handlers and the
/// polling coroutine all read and write these fields, so the order in which a method sets them
/// matters to the methods it calls next.
/// </summary>
public class ViewCurrentStandingsUIScript : MonoBehaviour
{
    [Header("Tabs")]
    public GameObject roundsTab;
    public GameObject stagesTab;



    [Header("Selected / Unselected Images")]
    public Sprite selectedImage;
    /// <summary>
    /// Used only for the highlighted round button in UpdateRoundSelection. Tabs and group buttons
    /// use selectedImage when highlighted, and all of them share unSelectedImage.
    /// </summary>
    public Sprite selectedImageForRounds;
    public Sprite unSelectedImage;

    [Header("Titles")]
    public TextMeshProUGUI stageNameeTextForRounds;

    [Header("Stage Name")]
    public RectTransform stageNameContent;
    /// <summary>
    /// The instantiated root needs a StageItem and a Button. Child 0 and child 1 need Images, which
    /// are coloured for the selection look, and child 2 needs the TextMeshProUGUI that shows the
    /// stage name. InitializeStageData and UpdateStageSelection both read the children by these
    /// positions.
    /// </summary>
    public GameObject stageNamePrefab;

    [Header("Rounds")]
    public RectTransform roundsCountContent;
    /// <summary>
    /// The root supplies the Button and the Image whose sprite marks the selected round. The round
    /// label is read from the first child's first child, and InitializeRoundsData logs an error
    /// when that nesting is absent.
    /// </summary>
    public GameObject roundsCountPrefab;
    /// <summary>
    /// Shown on the round tab and hidden on the stage tab. InitializeRoundsData also hides it,
    /// together with roundParentObj, whenever the stage has only one round.
    /// </summary>
    public GameObject roundCountTabPanel;
    public GameObject roundParentObj;


    [Header("Round Wise Content")]
    public GameObject GroupParentForRoundWise;
    public GameObject GroupAndRacerListParentForRoundWise;
    public RectTransform groupAndRacerListContent;
    public RectTransform groupPrefabContentForRoundWise;

    /// <summary>
    /// groupPrefab needs a root Image for the selected or unselected sprite, a root Button, and a
    /// TextMeshProUGUI somewhere below it for the upper-cased subject name. racerListPrefab needs a
    /// RoundsRacerListItemUI and, optionally, a Button that opens the player's profile.
    /// </summary>
    public GameObject groupPrefab;
    public GameObject racerListPrefab;

    /// <summary>
    /// Activated by ShowRoundMatches only when the selected round has more than one match, so a
    /// single-match round shows its players with no group selector.
    /// </summary>
    public GameObject groupParentObjForRoundWise;

    [Header("Round Wise No Data")]
    public GameObject noDataObjForRoundWise;
    public TextMeshProUGUI noDataObjText;

    [Header("Stage Wise Content")]
    public GameObject GroupParentForStageWise;
    public GameObject GroupAndRacerListParentForStageWise;
    public RectTransform groupAndRacerListContentForStageWise;
    public RectTransform groupPrefabContentForStageWise;

    /// <summary>
    /// Stage-wise counterparts of groupPrefab and racerListPrefab. The player row here needs a
    /// StageWiseRacerListItemUI instead of RoundsRacerListItemUI.
    /// </summary>
    public GameObject groupPrefabForStageWise;
    public GameObject racerListPrefabStageWise;

    /// <summary>
    /// Activated by InitializeStageWiseData only when more than one group has players.
    /// </summary>
    public GameObject groupParentObjForStageWise;

    [Header("Stage Wise No Data")]
    public GameObject noDataObjForStageWise;
    public TextMeshProUGUI noDataObjForStageWiseText;

    [Header("Small View")]
    public bool smallViewCurrentStandingScreen;
    public GameObject smallViewLoader;

    /// <summary>
    /// True while the stage-wise tab is active. The title prefix, the routing of polled requests
    /// and the stale-response checks at the top of both response handlers all read it.
    /// </summary>
    bool isStagesTabSelected = false;

    /// <summary>
    /// Set by a click on a round button. While it is true, later round-wise responses keep
    /// currentRoundIndex, so returning from the stages tab restores the user's round. OnEnable and
    /// a round-tab stage change reset it so that GetDefaultRoundIndex picks the round again.
    /// </summary>
    bool hasUserManuallySelectedRound = false;

    /// <summary>
    /// Everything is reset here because the component can be re-enabled with state left over from
    /// its last showing. The old rows and buttons are cleared before the stage list request starts,
    /// so nothing from the previous stage is visible while the request is in flight.
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("ViewCurrentStandingsUIScript OnEnable");

        this.isStagesTabSelected = false;
        this.currentRoundIndex = 0;
        this.hasUserManuallySelectedRound = false;

        SelectRounds();

        roundCountTabPanel.SetActive(true);

        GroupAndRacerListParentForRoundWise.SetActive(true);
        GroupParentForRoundWise.SetActive(true);

        GroupAndRacerListParentForStageWise.SetActive(false);
        GroupParentForStageWise.SetActive(false);

        HideRoundWiseNoData();
        HideStageWiseNoData();
        ClearGroupButtonsForStageWise();
        ClearGroupButtons();
        ClearRoundWiseContent();
        ClearStageWiseContent();

        // First link of the chain: the stage list comes first, and InitializeStageData then
        // requests the round-wise data for the chosen stage.
        StageListingAPI();

        // Small View IS manual refresh only.
        if (!smallViewCurrentStandingScreen)
        {
            StartAutoRefresh();
        }
    }

    /// <summary>
    /// Stopping the polling here means no request is started while the screen is hidden. The global
    /// loading screen is only touched for the full-size screen, matching the response handlers,
    /// which toggle it only when the small view flag is off.
    /// </summary>
    private void OnDisable()
    {
        StopAutoRefresh();

        if (!smallViewCurrentStandingScreen && UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }

        SetSmallViewLoading(false);
    }

    /// <summary>
    /// Does nothing when no loader is assigned, which lets OnDisable call it whatever view is in
    /// use.
    /// </summary>
    public void SetSmallViewLoading(bool isLoading)
    {
        if (smallViewLoader != null)
        {
            Debug.Log("SetSmallViewLoading: " + isLoading);
            smallViewLoader.SetActive(isLoading);
        }
    }

    /// <summary>
    /// Freezes/unfreezes BOTH Rounds and Stages tab buttons. Call with false
    /// ONLY while an API call is genuinely in flight (so the user sees the
    /// loader and cannot trigger duplicate calls) and with true the moment
    /// the response - or an early bail-out - arrives. Deliberately separate
    /// from SelectRounds()/SelectStages(), which only handle the visual
    /// highlight and never block interaction.
    /// </summary>
    public void SetTabButtonsInteractable(bool interactable)
    {
        // Each tab is handled on its own, so a missing object or Button on one tab does not stop
        // the other from being toggled.
        if (roundsTab != null)
        {
            Button roundsBtn = roundsTab.GetComponent<Button>();
            if (roundsBtn != null)
                roundsBtn.interactable = interactable;
        }

        if (stagesTab != null)
        {
            Button stagesBtn = stagesTab.GetComponent<Button>();
            if (stagesBtn != null)
                stagesBtn.interactable = interactable;
        }
    }

    /// <summary>
    /// Handle of the running polling coroutine, or null. It is kept so that StopAutoRefresh stops
    /// exactly that instance and can tell whether one is running.
    /// </summary>
    Coroutine autoRefreshCoroutine;

    /// <summary>
    /// The wait comes before each request, so the first poll fires one full interval after
    /// StartAutoRefresh, not at once.
    /// </summary>
    const float AUTO_REFRESH_INTERVAL_SECONDS = 5f;

    /// <summary>
    /// Any earlier routine is stopped first, so repeated calls leave a single polling loop running.
    /// </summary>
    private void StartAutoRefresh()
    {
        StopAutoRefresh();
        autoRefreshCoroutine = StartCoroutine(AutoRefreshRoutine());
    }

    private void StopAutoRefresh()
    {
        if (autoRefreshCoroutine != null)
        {
            StopCoroutine(autoRefreshCoroutine);
            autoRefreshCoroutine = null;
        }
    }

    /// <summary>
    /// Letter case and surrounding whitespace are ignored, so " Time_Trial " qualifies. An empty
    /// type, which GetStageTypeById returns for an unknown ID, turns polling off for that stage.
    /// </summary>
    private bool IsCurrentStageAutoRefreshEligible()
    {
        if (string.IsNullOrEmpty(currentStageType))
            return false;

        string type = currentStageType.ToLower().Trim();
        return type == "time_trial" || type == "window";
    }



    /// <summary>
    /// Linear search of the cached tournament stage list. It returns an empty string rather than
    /// null when the list is missing or holds no stage with this ID.
    /// </summary>
    private string GetStageTypeById(string stageId)
    {
        GameData.TournamentStagesResponse tournamentStages =
            GameData.Instance.tournamentStagesResponse;

        if (tournamentStages == null || tournamentStages.data == null)
            return "";

        foreach (GameData.StageData stage in tournamentStages.data)
        {
            if (stage.stage_id == stageId)
                return stage.stage_type;
        }

        return "";
    }

    /// <summary>
    /// Runs until it is stopped. Each pass re-reads the stage ID and the stage type, so a stage
    /// change takes effect on the next tick. The request goes to whichever tab is active at that
    /// moment and passes true for both flags. Unlike manual requests, these neither lock the tab
    /// buttons nor show a loader, so the user can switch tabs while one is pending, and the
    /// stale-response checks in the handlers then discard the late result.
    /// </summary>
    IEnumerator AutoRefreshRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(AUTO_REFRESH_INTERVAL_SECONDS);

            string stageId = GameSessionManager.Instance.stageID;

            if (string.IsNullOrEmpty(stageId))
                continue;

            if (!IsCurrentStageAutoRefreshEligible())
                continue;

            if (isStagesTabSelected)
            {
                if (ViewCurrentStandingForStageWiseAPI.Instance != null)
                {
                    ViewCurrentStandingForStageWiseAPI.Instance
                        .APIForViewCurrentstandingsForStageWise(stageId, true, true, this);
                }
            }
            else
            {
                if (ViewCurrentStandingForRoundWiseAPI.Instance != null)
                {
                    ViewCurrentStandingForRoundWiseAPI.Instance
                        .APIForViewCurrentstandingsForRoundWise(stageId, true, true, this);
                }
            }
        }
    }

    /// <summary>
    /// Name of the selected stage, set from the stage list by InitializeStageData and
    /// OnStageSelected. Tab clicks reuse it to rebuild the title.
    /// </summary>
    private string currentStageName = "";

    /// <summary>
    /// Type of the selected stage, taken from the stage list rather than from the round-wise or
    /// stage-wise responses. It only decides whether polling runs.
    /// </summary>
    private string currentStageType = "";

    /// <summary>
    /// Both wrappers pass the tab's list panel to FitMidContentPanelHeight.
    /// </summary>
    private void FitRoundWisePanelHeight()
    {
        FitMidContentPanelHeight(GroupAndRacerListParentForRoundWise);
    }

    private void FitStageWisePanelHeight()
    {
        FitMidContentPanelHeight(GroupAndRacerListParentForStageWise);
    }

    /// <summary>
    /// Stretches the panel down to the bottom of the screen area. It expects the panel's parent to
    /// be the middle container and the grandparent to be the main container, and returns quietly if
    /// either one, or the panel's RectTransform, is absent.
    /// </summary>
    private void FitMidContentPanelHeight(GameObject panelObject)
    {
        if (panelObject == null)
            return;

        RectTransform panelRect = panelObject.GetComponent<RectTransform>();
        if (panelRect == null)
            return;

        RectTransform middleContentParent = panelRect.parent as RectTransform;
        if (middleContentParent == null)
            return;

        RectTransform mainContentParent = middleContentParent.parent as RectTransform;
        if (mainContentParent == null)
            return;

        // Rebuilding the middle container first brings the panel's anchoredPosition and sizeDelta
        // up to date before they are read.
        LayoutRebuilder.ForceRebuildLayoutImmediate(middleContentParent);

        // Offset of the panel's top edge below its anchor. For example, anchored y -120 with pivot
        // y 1 and height 500 gives -(-120 + 0) = 120. Anchored y -370 with pivot 0.5 and the same
        // height gives -(-370 + 250) = 120 as well.
        float panelTopBelowTabs =
            -(panelRect.anchoredPosition.y + ((1f - panelRect.pivot.y) * panelRect.sizeDelta.y));

        // With a main container 1000 high and an offset of 120, the panel becomes 880 high. The
        // Max keeps the height at zero rather than negative when the offset exceeds the container.
        float availableHeight =
            Mathf.Max(0f, mainContentParent.rect.height - panelTopBelowTabs);

        panelRect.sizeDelta = new Vector2(
            panelRect.sizeDelta.x,
            availableHeight
        );

        // A second rebuild lets the middle container and its children lay out against the new
        // panel height.
        LayoutRebuilder.ForceRebuildLayoutImmediate(middleContentParent);
    }

    /// <summary>
    /// The prefix depends on isStagesTabSelected, so callers must set that flag before calling this
    /// or the title shows the other tab's wording.
    /// </summary>
    private void UpdateStageTitleText(string stageName)
    {
        if (stageNameeTextForRounds == null)
            return;

        if (isStagesTabSelected)
        {
            stageNameeTextForRounds.text =
                "Qualifier standings - " + stageName;
        }
        else
        {
            stageNameeTextForRounds.text =
                "Live Summary - " + stageName;
        }
    }

    public void OnRoundsClicked()
    {
        // Visual: SelectRounds() - only colors, never blocks interaction.
        // Interaction: SetTabButtonsInteractable() freezes Rounds/Stages
        // until the Round-wise API actually returns (in
        // InitializeRoundsData below).
        if (!isStagesTabSelected)
        {
            Debug.Log("Rounds Tab Clicked - already selected, ignoring.");
            return;
        }

        Debug.Log("Rounds Tab Clicked");
        // The flag is flipped before the title update and before the request. The title prefix
        // reads it, and InitializeRoundsData discards any response that arrives while it is still
        // true.
        isStagesTabSelected = false;

        SelectRounds();

        roundCountTabPanel.SetActive(true);

        GroupAndRacerListParentForRoundWise.SetActive(true);
        GroupParentForRoundWise.SetActive(true);

        GroupAndRacerListParentForStageWise.SetActive(false);
        GroupParentForStageWise.SetActive(false);

        // The round buttons are left in place here. InitializeRoundsData clears and rebuilds them
        // once the response arrives.
        HideStageWiseNoData();
        ClearRoundWiseContent();
        ClearStageWiseContent();

        ClearGroupButtons();
        ClearGroupButtonsForStageWise();

        UpdateStageTitleText(currentStageName);

        RoundWiseAPICall();
    }

    public void OnStagesClicked()
    {
        // Visual: SelectStages() - only colors, never blocks interaction.
        // Interaction: SetTabButtonsInteractable() freezes Rounds/Stages
        // until the Stage-wise API actually returns (in
        // InitializeStageWiseData below).
        if (isStagesTabSelected)
        {
            Debug.Log("Stages Tab Clicked - already selected, ignoring.");
            return;
        }

        Debug.Log("Stages Tab Clicked");
        // Set before the title update and the request, for the same reasons as in OnRoundsClicked.
        // InitializeStageWiseData drops any response that arrives while this flag is false.
        isStagesTabSelected = true;

        SelectStages();

        UpdateStageTitleText(currentStageName);

        // The round selector belongs only to the round tab, so it is hidden as soon as the stage
        // tab opens.
        roundCountTabPanel.SetActive(false);

        GroupAndRacerListParentForRoundWise.SetActive(false);
        GroupParentForRoundWise.SetActive(false);

        GroupAndRacerListParentForStageWise.SetActive(true);
        GroupParentForStageWise.SetActive(true);

        HideRoundWiseNoData();
        ClearRoundWiseContent();
        ClearStageWiseContent();

        ClearGroupButtons();
        ClearGroupButtonsForStageWise();

        StageWiseAPICall();
    }

    /// <summary>
    /// Only the tab sprites change here. SelectStages is its mirror, and neither one touches button
    /// interactivity.
    /// </summary>
    private void SelectRounds()
    {
        Image roundsImage = roundsTab.GetComponent<Image>();
        Image stagesImage = stagesTab.GetComponent<Image>();

        if (roundsImage != null)
            roundsImage.sprite = selectedImage;

        if (stagesImage != null)
            stagesImage.sprite = unSelectedImage;
    }

    private void SelectStages()
    {
        Image roundsImage = roundsTab.GetComponent<Image>();
        Image stagesImage = stagesTab.GetComponent<Image>();

        if (roundsImage != null)
            roundsImage.sprite = unSelectedImage;

        if (stagesImage != null)
            stagesImage.sprite = selectedImage;
    }

    /// <summary>
    /// Locks both tabs before the request. InitializeStageData unlocks them again or hands over to
    /// RoundWiseAPICall, which keeps them locked for the next request. When
    /// ViewResultsStageListingAPI.Instance is null, no request is made.
    /// </summary>
    public void StageListingAPI()
    {
        string tournamentId = GameSessionManager.Instance.tournamentID;

        Debug.Log(
            "Calling Stage Listing API. Tournament ID: " +
            tournamentId
        );

        SetTabButtonsInteractable(false);

        if (smallViewCurrentStandingScreen)
        {
            SetSmallViewLoading(true);
        }

        if (
            ViewResultsStageListingAPI.Instance != null
        )
        {
            ViewResultsStageListingAPI.Instance
                .APITournamentStageListing(
                    tournamentId,
                    this
                );
        }
    }

    /// <summary>
    /// Builds one button per stage from GameData.Instance.tournamentStagesResponse and colours the
    /// selected one. It then continues the load chain into the round-wise request, or releases the
    /// tabs and loaders if no selected stage row was built. An empty or missing list releases the
    /// tabs and small loader and leaves the screen as it is.
    /// </summary>
    public void InitializeStageData()
    {
        GameData.TournamentStagesResponse stageData =
            GameData.Instance.tournamentStagesResponse;

        if (
            stageData == null ||
            stageData.data == null ||
            stageData.data.Count == 0
        )
        {
            Debug.LogWarning(
                "Stage list response is empty."
            );

            if (smallViewCurrentStandingScreen)
            {
                SetSmallViewLoading(false);
            }

            SetTabButtonsInteractable(true);

            return;
        }

        // Destroy takes effect only at the end of the frame, so the old rows remain children for
        // the rest of this frame. ForceStageNameContentRebuild waits a frame for this reason.
        ClearStageList();

        // The session's stage is kept if it appears in the list. Otherwise the first stage is
        // chosen and written back to the session, so later requests and polling use it. For
        // example, a stored ID missing from a list of stages A, B and C becomes A's ID.
        string selectedStageID =
            GameSessionManager.Instance.stageID;

        if (
            string.IsNullOrEmpty(selectedStageID) ||
            !stageData.data.Any(
                s => s.stage_id == selectedStageID
            )
        )
        {
            selectedStageID =
                stageData.data[0].stage_id;

            GameSessionManager.Instance.stageID =
                selectedStageID;
        }

        Debug.Log(
            "Current GameSession Stage ID = " +
            selectedStageID
        );

        bool foundSelectedStage = false;

        foreach (
            GameData.StageData stage in stageData.data
        )
        {
            GameObject stageObject =
                Instantiate(
                    stageNamePrefab,
                    stageNameContent
                );

            StageItem stageItem =
                stageObject
                    .GetComponent<StageItem>();

            // A row whose prefab lacks StageItem gets no ID, name, colours or click handler, and
            // its instantiated object stays in the list.
            if (stageItem == null)
            {
                Debug.LogError(
                    "StageItem component is missing on stageNamePrefab. " +
                    "Attach StageItem.cs to the ROOT of stageNamePrefab."
                );

                continue;
            }

            stageItem.stageID =
                stage.stage_id;

            // The label is found by position, as the third child of the prefab root.
            TextMeshProUGUI stageName =
                stageObject
                    .transform
                    .GetChild(2)
                    .GetComponent<TextMeshProUGUI>();

            if (stageName != null)
            {
                stageName.text =
                    stage.stage_name;
            }

            // The transition is turned off because the selected look comes from the child image
            // colours, not from the Button's own tint. RemoveAllListeners clears any runtime
            // listeners before the single click handler below is added.
            Button button =
                stageObject
                    .GetComponent<Button>();

            if (button != null)
            {
                button.transition =
                    Selectable.Transition.None;

                button.onClick
                    .RemoveAllListeners();
            }

            Image bgImage =
                stageObject
                    .transform
                    .GetChild(0)
                    .GetComponent<Image>();

            Image highlightImage =
                stageObject
                    .transform
                    .GetChild(1)
                    .GetComponent<Image>();

            // Two fixed colour pairs are used, one for the selected row and one for the rest.
            // UpdateStageSelection applies the same pairs when the selection changes.
            bool isSelected =
                stage.stage_id == selectedStageID;

            if (bgImage != null)
            {
                bgImage.color =
                    isSelected
                    ? HexToColor("FF9B00")
                    : HexToColor("575656");
            }

            if (highlightImage != null)
            {
                highlightImage.color =
                    isSelected
                    ? HexToColor("975C00")
                    : HexToColor("000000");
            }

            // The stage's type is stored here, because the polling coroutine only runs for
            // time_trial and window stages.
            if (isSelected)
            {
                foundSelectedStage = true;
                currentStageName   = stage.stage_name;
                currentStageType   = stage.stage_type;

                UpdateStageTitleText(currentStageName);

                Debug.Log(
                    "Initial selected Stage = " +
                    currentStageName +
                    " | ID = " +
                    stage.stage_id
                );
            }

            if (button != null)
            {
                // The ID and name are copied into locals so each button's closure keeps its own
                // stage.
                string clickedStageID =
                    stage.stage_id;

                string clickedStageName =
                    stage.stage_name;

                button.onClick.AddListener(() =>
                {
                    OnStageSelected(
                        clickedStageID,
                        clickedStageName
                    );
                });
            }
        }
        // Rebuild the Stages content layout on the next frame so it fits
        // all Stage names.
        StartCoroutine(ForceStageNameContentRebuild());

        // selectedStageID always names a stage that is in the list, so this flag stays false only
        // when that stage's row was skipped for lacking StageItem.
        if (foundSelectedStage)
        {
            Debug.Log(
                "Selected Stage found. Calling Round API."
            );

            RoundWiseAPICall();
        }
        else
        {
            Debug.LogWarning(
                "GameSessionManager.stageID was not found in " +
                "Stage Listing API response."
            );

            SetTabButtonsInteractable(true);

            if (smallViewCurrentStandingScreen)
            {
                SetSmallViewLoading(false);
            }
            else
            {
                // Only the full-size screen uses the global loading screen. In the small view the
                // small loader is hidden instead.
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }

    /// <summary>
    /// Waiting one frame lets the rows destroyed by ClearStageList leave the hierarchy, so the
    /// layout measures only the new stage rows.
    /// </summary>
    private IEnumerator ForceStageNameContentRebuild()
    {
        yield return null;

        if (stageNameContent == null)
            yield break;

        // Force the content and its parent to recompute their layout so
        // the content fits ALL Stage names.
        LayoutRebuilder.ForceRebuildLayoutImmediate(stageNameContent);

        RectTransform stageScrollViewport =
            stageNameContent.parent as RectTransform;

        if (stageScrollViewport != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(stageScrollViewport);
        }

        // ForceUpdateCanvases flushes pending canvas updates before a final rebuild, so the logged
        // height reflects all stage names.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(stageNameContent);

        Debug.Log(
            "Stage Name Content rebuilt. Height = " +
            stageNameContent.rect.height
        );
    }

    /// <summary>
    /// The hash is prepended because ColorUtility.TryParseHtmlString expects HTML notation. A
    /// string that fails to parse yields white.
    /// </summary>
    Color HexToColor(string hex)
    {
        Color color;

        if (
            ColorUtility.TryParseHtmlString(
                "#" + hex,
                out color
            )
        )
        {
            return color;
        }

        return Color.white;
    }

    /// <summary>
    /// Handles a click on a stage row. It makes the clicked stage current in the session and in
    /// this component, recolours the stage list, clears all round and group content, and requests
    /// data for whichever tab is active. The stage list buttons are never locked, so this can run
    /// while another request is pending, and the tab flag then decides which response is kept.
    /// </summary>
    void OnStageSelected(string stageID, string stageName)
    {
        Debug.Log("========================================");
        Debug.Log("STAGE CLICKED");
        Debug.Log("Stage Name = " + stageName);
        Debug.Log("Stage ID = " + stageID);

        GameSessionManager.Instance.stageID =
            stageID;

        currentStageName = stageName;
        // The type is looked up from the cached stage list, because the click closure carries only
        // the stage's ID and name.
        currentStageType =
            GetStageTypeById(stageID);

        UpdateStageTitleText(currentStageName);

        UpdateStageSelection(stageID);

        // Both tabs' content and buttons are cleared, so no rows from the previous stage remain
        // whichever tab is active.
        ClearRoundWiseContent();
        ClearRoundButtons();

        ClearGroupButtons();
        ClearGroupButtonsForStageWise();
        ClearStageWiseContent();

        if (isStagesTabSelected)
        {
            Debug.Log(
                "Stage Tab is selected."
            );

            roundCountTabPanel.SetActive(false);

            GroupAndRacerListParentForRoundWise.SetActive(false);
            GroupParentForRoundWise.SetActive(false);

            GroupAndRacerListParentForStageWise.SetActive(true);
            GroupParentForStageWise.SetActive(true);

            StageWiseAPICall();
        }
        else
        {
            Debug.Log(
                "Round Tab is selected."
            );

            // Resetting the round index and the manual flag makes InitializeRoundsData choose the
            // default round for the new stage instead of clamping the previous stage's index.
            currentRoundIndex = 0;
            hasUserManuallySelectedRound = false;
            roundCountTabPanel.SetActive(true);


            GroupAndRacerListParentForRoundWise.SetActive(true);
            GroupParentForRoundWise.SetActive(true);

            GroupAndRacerListParentForStageWise.SetActive(false);
            GroupParentForStageWise.SetActive(false);

            RoundWiseAPICall();
        }

        Debug.Log("========================================");
    }

    /// <summary>
    /// Rows are matched by StageItem.stageID, not by position, so rows from ClearStageList that are
    /// still waiting to be destroyed do not shift which row gets highlighted.
    /// </summary>
    private void UpdateStageSelection(
        string selectedStageID
    )
    {
        Debug.Log(
            "Updating Stage Selection = " +
            selectedStageID
        );

        for (
            int i = 0;
            i < stageNameContent.childCount;
            i++
        )
        {
            Transform stageObject =
                stageNameContent.GetChild(i);

            StageItem stageItem =
                stageObject
                    .GetComponent<StageItem>();

            if (stageItem == null)
            {
                Debug.LogError(
                    "StageItem missing on: " +
                    stageObject.name
                );

                continue;
            }

            Image bgImage =
                stageObject
                    .GetChild(0)
                    .GetComponent<Image>();

            Image highlightImage =
                stageObject
                    .GetChild(1)
                    .GetComponent<Image>();

            bool isSelected =
                stageItem.stageID ==
                selectedStageID;

            if (bgImage != null)
            {
                bgImage.color =
                    isSelected
                    ? HexToColor("FF9B00")
                    : HexToColor("575656");
            }

            if (highlightImage != null)
            {
                highlightImage.color =
                    isSelected
                    ? HexToColor("975C00")
                    : HexToColor("000000");
            }

            Debug.Log(
                "Stage [" +
                stageItem.stageID +
                "] Selected = " +
                isSelected
            );
        }
    }

    /// <summary>
    /// Locks the tabs and, in the small view, shows the small loader; InitializeRoundsData releases
    /// both. Manual requests pass false as the last flag, while the polling coroutine passes true
    /// for both flags. When the API instance is missing, only an error is logged.
    /// </summary>
    public void RoundWiseAPICall()
    {
        string stageID =
            GameSessionManager.Instance.stageID;

        Debug.Log("Calling Round Wise API");
        Debug.Log("Stage ID = " + stageID);

        SetTabButtonsInteractable(false);

        if (smallViewCurrentStandingScreen)
        {
            SetSmallViewLoading(true);
        }

        if (
            ViewCurrentStandingForRoundWiseAPI.Instance != null
        )
        {
            ViewCurrentStandingForRoundWiseAPI.Instance
                .APIForViewCurrentstandingsForRoundWise(
                    stageID,
                    smallViewCurrentStandingScreen,
                    false,
                    this
                );
        }
        else
        {
            Debug.LogError(
                "ViewCurrentStandingForRoundWiseAPI.Instance is NULL."
            );
        }
    }

    /// <summary>
    /// Shows the round-wise empty state with the given message. Each caller uses it together with a
    /// return, so the message replaces the list rather than appearing beside it.
    /// </summary>
    private void ShowRoundWiseNoData(string message)
    {
        if (noDataObjForRoundWise != null)
            noDataObjForRoundWise.SetActive(true);

        if (noDataObjText != null)
            noDataObjText.text = message;
    }

    /// <summary>
    /// Also blanks the text, so an old message never appears on the next showing.
    /// </summary>
    private void HideRoundWiseNoData()
    {
        if (noDataObjForRoundWise != null)
            noDataObjForRoundWise.SetActive(false);

        if (noDataObjText != null)
            noDataObjText.text = "";
    }

    /// <summary>
    /// The card's ID is compared with the session user. Matching IDs open the user's own profile
    /// screen. Any other ID is first stored in GameSessionManager.otherPlayerProfileId and only
    /// then is the other-player profile screen pushed.
    /// </summary>
    public void OnPlayerCardClick(string playerId)
    {
        Debug.Log("Player Card Clicked");

        if (playerId == GameSessionManager.Instance.userID)
        {
            Debug.Log("My Profile Clicked");

            NavigationDirector.Instance.PushScreen(
                NavigationDirector.UIScreen.profileScreen
            );
        }
        else
        {
            GameSessionManager.Instance.otherPlayerProfileId = playerId;

            Debug.Log("Other Player Selected : " + playerId);

            NavigationDirector.Instance.PushScreen(
                NavigationDirector.UIScreen.otherPlayerProfileScreen
            );
        }
    }

    /// <summary>
    /// Handles a round-wise response. It hides the loader, drops the response if the stage tab
    /// became active meanwhile, shows the empty state for missing data, rebuilds one button per
    /// round when there are two or more, and selects a round. silent suppresses hiding the global
    /// loading screen. isAutoRefresh keeps the current round rather than recomputing the default.
    /// </summary>
    public void InitializeRoundsData(bool silent = false, bool isAutoRefresh = false)
    {
        // The small view always hides its own loader. The full screen hides the global one only
        // for non-silent calls.
        if (smallViewCurrentStandingScreen)
        {
            SetSmallViewLoading(false);
        }
        else if (!silent)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }

        // A response for the round tab that arrives after the user switched to stages is dropped.
        // Only the tabs are released, so the stage tab's content is left alone.
        if (isStagesTabSelected)
        {
            Debug.LogWarning("[Rounds DEBUG] Discarding stale Round-wise response - Stages tab is now active.");
            SetTabButtonsInteractable(true);
            return;
        }

        GameData.GetLiveMatchRoundWiseDetails response =
            GameData.Instance.getLiveMatchRoundWiseDetails;

        Debug.Log("[Rounds DEBUG] InitializeRoundsData called. silent=" + silent);
        Debug.Log("[Rounds DEBUG] response == null ? " + (response == null));
        Debug.Log("[Rounds DEBUG] response.data == null ? " + (response?.data == null));
        Debug.Log("[Rounds DEBUG] response.data.rounds == null ? " + (response?.data?.rounds == null));
        Debug.Log("[Rounds DEBUG] response.data.rounds.Count = " + (response?.data?.rounds?.Count ?? -1));

        // Any missing level of the response, or an empty round list, produces the same "not
        // available" state, and the tabs are unlocked before returning.
        if (
            response == null ||
            response.data == null ||
            response.data.rounds == null ||
            response.data.rounds.Count == 0
        )
        {
            Debug.LogWarning("[Rounds DEBUG] Bailing out early - no rounds to show. Showing 'No round is available'.");
            ShowRoundWiseNoData("Round data is not available");
            SetTabButtonsInteractable(true);
            return;
        }

        HideRoundWiseNoData();

        // DEBUG: verify the round-button infrastructure BEFORE the loop runs.
        // If anything here is null / GameObject-inactive, NO round button can
        // ever be created - regardless of how many rounds the API returned.
        Debug.Log("[Rounds DEBUG] roundsCountPrefab == null ? " + (roundsCountPrefab == null));
        Debug.Log("[Rounds DEBUG] roundsCountContent == null ? " + (roundsCountContent == null));
        if (roundsCountContent != null)
        {
            Debug.Log("[Rounds DEBUG] roundsCountContent GameObject '" + roundsCountContent.name +
                      "' activeInHierarchy = " + roundsCountContent.gameObject.activeInHierarchy);
        }

        GroupAndRacerListParentForRoundWise.SetActive(true);
        GroupParentForRoundWise.SetActive(true);

        GroupAndRacerListParentForStageWise.SetActive(false);
        GroupParentForStageWise.SetActive(false);

        // A single round needs no selector, so with exactly one round no buttons are made and both
        // the panel and roundParentObj stay hidden.
        bool showRoundTabs = response.data.rounds.Count > 1;

        roundCountTabPanel.SetActive(showRoundTabs);

        if (roundParentObj != null)
        {
            roundParentObj.SetActive(showRoundTabs);
        }

        ClearRoundButtons();

        Debug.Log("[Rounds DEBUG] Starting round button creation loop. Total rounds = " + response.data.rounds.Count);

        // showRoundTabs is part of the loop condition, so the loop body runs zero times for a
        // single round and UpdateRoundSelection later finds no buttons to recolour.
        for (int i = 0; showRoundTabs && i < response.data.rounds.Count; i++)
        {
            GameData.LiveMatchRoundCountList roundData =
                response.data.rounds[i];

            Debug.Log("[Rounds DEBUG] Loop i=" + i +
                      " roundData == null ? " + (roundData == null) +
                      " round=" + (roundData == null ? "null" : roundData.round?.ToString() ?? "null"));

            if (roundsCountPrefab == null)
            {
                Debug.LogError("[Rounds DEBUG] roundsCountPrefab is NULL - not assigned in Inspector. Skipping instantiate for i=" + i);
                continue;
            }

            if (roundsCountContent == null)
            {
                Debug.LogError("[Rounds DEBUG] roundsCountContent is NULL - not assigned in Inspector. Skipping instantiate for i=" + i);
                continue;
            }

            GameObject roundObject =
                Instantiate(
                    roundsCountPrefab,
                    roundsCountContent
                );

            Debug.Log("[Rounds DEBUG] Instantiated roundObject for i=" + i + " -> " +
                      (roundObject == null ? "NULL (Instantiate failed)" : roundObject.name) +
                      " | childCount now = " + roundsCountContent.childCount);

            Button button =
                roundObject.GetComponent<Button>();

            Debug.Log("[Rounds DEBUG] i=" + i + " Button component found ? " + (button != null));

            if (button != null)
            {
                button.transition =
                    Selectable.Transition.None;

                button.onClick.RemoveAllListeners();
            }

            Debug.Log("[Rounds DEBUG] i=" + i + " roundObject.transform.childCount = " + roundObject.transform.childCount);

            TextMeshProUGUI roundTexts = null;

            // The nesting is checked before it is read, so a prefab without a grandchild logs an
            // error and the button is left unlabelled instead of the method throwing.
            if (roundObject.transform.childCount > 0 &&
                roundObject.transform.GetChild(0).childCount > 0)
            {
                roundTexts =
                    roundObject.transform
                        .GetChild(0)
                        .GetChild(0)
                        .GetComponent<TextMeshProUGUI>();
            }
            else
            {
                Debug.LogError("[Rounds DEBUG] i=" + i + " roundsCountPrefab hierarchy does not have GetChild(0).GetChild(0) - prefab structure mismatch.");
            }

            if (roundTexts != null)
            {
                roundTexts.text =
                    "ROUND " + roundData.round;

                Debug.Log("[Rounds DEBUG] i=" + i + " set roundText.text = " + roundTexts.text);
            }
            else
            {
                Debug.LogWarning("[Rounds DEBUG] i=" + i + " roundText component (TextMeshProUGUI) not found.");
            }

            Image roundImage =
                roundObject.GetComponent<Image>();

            Debug.Log("[Rounds DEBUG] i=" + i + " Image component found ? " + (roundImage != null) +
                      " | unSelectedImage assigned ? " + (unSelectedImage != null));

            if (roundImage != null)
            {
                roundImage.sprite =
                    unSelectedImage;
            }

            // A per-iteration copy is captured, so each button's closure selects its own round
            // index rather than the loop's final value.
            int roundIndex = i;

            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    // Marked before selecting, so later round-wise responses, including polled
                    // ones, keep this round instead of jumping back to the default.
                    hasUserManuallySelectedRound = true;

                    OnRoundSelected(
                        roundIndex,
                        false
                    );
                });
            }
        }

        Debug.Log("[Rounds DEBUG] Finished round button creation loop. roundsCountContent.childCount = " +
                  (roundsCountContent != null ? roundsCountContent.childCount : -1));

        if (response.data.rounds.Count > 0)
        {
            // On first load the default comes from the user's progress. After a manual pick or
            // during polling, the stored index is clamped to the new list. For example, index 4
            // with three rounds becomes 2.
            int defaultRoundIndex =
                !hasUserManuallySelectedRound && !isAutoRefresh
                    ? GetDefaultRoundIndex(
                        response.data
                    )
                    : Mathf.Clamp(
                        currentRoundIndex,
                        0,
                        response.data.rounds.Count - 1
                    );

            Debug.Log(
                "Round API completed. Selecting round index " +
                defaultRoundIndex
            );

            OnRoundSelected(
                defaultRoundIndex,
                isAutoRefresh
            );
        }

        // Reached after a round has been selected, which releases the tab lock set by
        // RoundWiseAPICall.
        SetTabButtonsInteractable(true);
    }

    /// <summary>
    /// Picks the round that matches the user's completed count. With rounds numbered 1, 2 and 3 and
    /// two completed, it returns index 1 (round 2). With no round numbered 2, it falls back to the
    /// clamped position 2 - 1 = 1. Five completed out of three rounds numbered 1 to 3 gives
    /// Clamp(4, 0, 2) = 2, and zero completed gives 0.
    /// </summary>
    private int GetDefaultRoundIndex(
        GameData.GetLiveMatchRoundWiseData data
    )
    {
        int completedCount =
            GetCurrentUserCompletedRoundCount(data);

        if (completedCount <= 0)
        {
            return 0;
        }

        int roundIndex =
            data.rounds.FindIndex(
                r => r.round == completedCount
            );

        if (roundIndex < 0)
        {
            return Mathf.Clamp(
                completedCount - 1,
                0,
                data.rounds.Count - 1
            );
        }

        return roundIndex;
    }

    /// <summary>
    /// Scans every match of every round for the session user and keeps the highest progress value
    /// found. Rounds or matches that are null, or that do not contain the user, are skipped, and a
    /// user found nowhere yields 0.
    /// </summary>
    private int GetCurrentUserCompletedRoundCount(
        GameData.GetLiveMatchRoundWiseData data
    )
    {
        string currentUserId =
            GameSessionManager.Instance.userID;

        int maxCompleted = 0;

        foreach (
            GameData.LiveMatchRoundCountList round
            in data.rounds
        )
        {
            if (round?.matches == null)
            {
                continue;
            }

            foreach (
                GameData.LiveMatchRoundMatchesDataList match
                in round.matches
            )
            {
                GameData.LiveMatchRoundPlayersDataList currentUser =
                    match?.players?.FirstOrDefault(
                        p => p.user_id == currentUserId
                    );

                if (currentUser == null)
                {
                    continue;
                }

                // The progress field depends on the stage type: attempts for time_trial, matches
                // for knockout and group, and rounds for any other type, including window. A null
                // value counts as 0.
                int completed =
                    data.stage_type switch
                    {
                        "time_trial" =>
                            currentUser.completed_attempts ?? 0,

                        "knockout" or "group" =>
                            currentUser.completed_matches ?? 0,

                        _ =>
                            currentUser.completed_rounds ?? 0
                    };

                if (completed > maxCompleted)
                {
                    maxCompleted = completed;
                }
            }
        }

        return maxCompleted;
    }

    /// <summary>
    /// An index outside the current response is ignored silently, so stale button clicks after a
    /// data change do nothing. The index is stored before the view is rebuilt, so later polls and
    /// manual re-requests clamp from it.
    /// </summary>
    private void OnRoundSelected(int roundIndex, bool isAutoRefresh = false)
    {
        GameData.GetLiveMatchRoundWiseDetails details = GameData.Instance.getLiveMatchRoundWiseDetails;

        if (details == null || details.data == null || details.data.rounds == null || roundIndex < 0 || roundIndex >= details.data.rounds.Count)
            return;

        GameData.LiveMatchRoundCountList selectedRound = details.data.rounds[roundIndex];

        Debug.Log("Selected Round = " + selectedRound.round);

        currentRoundIndex = roundIndex;

        UpdateRoundSelection(roundIndex);

        ClearRoundWiseContent();
        ClearGroupButtons();
        ClearGroupButtonsForStageWise();
        ShowRoundMatches(selectedRound, isAutoRefresh);
    }

    /// <summary>
    /// Buttons are matched to rounds by child position. This works because ClearRoundButtons
    /// detaches old children before new ones are added, so child i is round i.
    /// </summary>
    private void UpdateRoundSelection(int selectedIndex)
    {
        for (int i = 0; i < roundsCountContent.childCount; i++)
        {
            Image roundImage =
                roundsCountContent
                    .GetChild(i)
                    .gameObject
                    .GetComponent<Image>();

            if (roundImage == null)
                continue;

            if (i == selectedIndex)
            {
                roundImage.sprite =
                    selectedImageForRounds;
            }
            else
            {
                roundImage.sprite =
                    unSelectedImage;
            }
        }

        Debug.Log(
            "Round " +
            (selectedIndex + 1) +
            " selected."
        );
    }

    /// <summary>
    /// Builds the group selector for one round and shows the players of one group. On first load
    /// that is the user's own group, else the first group with players. During polling it is the
    /// previously chosen group if still in range. A null round, or a round without matches, shows
    /// the empty state instead.
    /// </summary>
    private void ShowRoundMatches(
        GameData.LiveMatchRoundCountList selectedRound,
        bool isAutoRefresh = false
    )
    {
        if (selectedRound == null)
        {
            Debug.LogWarning("Selected round is null.");
            ShowRoundWiseNoData("Match data is not available");
            return;
        }

        if (
            selectedRound.matches == null ||
            selectedRound.matches.Count == 0
        )
        {
            Debug.LogWarning(
                "No matches available for selected round."
            );
            ShowRoundWiseNoData("Match data is not available");
            return;
        }

        ClearRoundWiseContent();
        HideRoundWiseNoData();

        string currentUserId =
            GameSessionManager.Instance.userID;

        Debug.Log(
            "Current User ID = " +
            currentUserId
        );

        bool hasAnyPlayers = false;
        int currentUserGroupIndex = -1;

        int selectedIndex;

        // The first match whose player list contains the session user wins, and null players are
        // skipped by the Any check.
        for (
            int matchIndex = 0;
            matchIndex < selectedRound.matches.Count;
            matchIndex++
        )
        {
            GameData.LiveMatchRoundMatchesDataList match =
                selectedRound.matches[matchIndex];

            if (
                match == null ||
                match.players == null ||
                match.players.Count == 0
            )
                continue;

            bool containsCurrentUser =
                match.players.Any(
                    player =>
                        player != null &&
                        player.user_id == currentUserId
                );

            if (containsCurrentUser)
            {
                currentUserGroupIndex =
                    matchIndex;

                Debug.Log(
                    "Current user found in Group = " +
                    match.subject_name +
                    " | Group Index = " +
                    matchIndex
                );

                break;
            }
        }

        // If the user plays in none of the matches, the first match with players is chosen. The
        // index stays -1 when every match is empty.
        if (currentUserGroupIndex == -1)
        {
            Debug.LogWarning(
                "Current user was not found in any group. Selecting first group with players."
            );

            for (
                int matchIndex = 0;
                matchIndex < selectedRound.matches.Count;
                matchIndex++
            )
            {
                GameData.LiveMatchRoundMatchesDataList match =
                    selectedRound.matches[matchIndex];

                if (
                    match != null &&
                    match.players != null &&
                    match.players.Count > 0
                )
                {
                    currentUserGroupIndex =
                        matchIndex;

                    break;
                }
            }
        }

        selectedIndex = currentUserGroupIndex;

        // A poll keeps the group the user was looking at. For example, viewing group 2 of 3 stays
        // on group 2 even when the user's own match is group 0.
        if (isAutoRefresh && currentSelectedGroupIndex >= 0 &&
            currentSelectedGroupIndex < selectedRound.matches.Count)
        {
            selectedIndex = currentSelectedGroupIndex;
        }

        // Counts every match, including empty ones, so two matches with only one populated still
        // show the selector. InitializeStageWiseData counts only groups with players instead.
        bool showGroupSelector =
            selectedRound.matches.Count > 1;

        if (
            groupPrefabContentForRoundWise != null
        )
        {
            groupPrefabContentForRoundWise.gameObject.SetActive(
                showGroupSelector
            );
        }

        if (
            groupParentObjForRoundWise != null
        )
        {
            groupParentObjForRoundWise.SetActive(
                showGroupSelector
            );
        }

        for (
            int matchIndex = 0;
            matchIndex < selectedRound.matches.Count;
            matchIndex++
        )
        {
            GameData.LiveMatchRoundMatchesDataList match =
                selectedRound.matches[matchIndex];

            if (match == null)
                continue;

            if (
                match.players != null &&
                match.players.Count > 0
            )
            {
                hasAnyPlayers = true;
            }

            // Every non-null match gets a button, including matches without players, and the
            // selected index receives selectedImage.
            if (showGroupSelector)
            {
                GameObject matchObject =
                    Instantiate(
                        groupPrefab,
                        groupPrefabContentForRoundWise
                    );

                if (matchObject == null)
                {
                    Debug.LogError(
                        "Failed to instantiate groupPrefab."
                    );

                    continue;
                }

                TextMeshProUGUI matchText =
                    matchObject
                        .GetComponentInChildren
                        <TextMeshProUGUI>();

                if (matchText != null)
                {
                    matchText.text =
                        match.subject_name.ToUpper();
                }

                Image bgImage =
                    matchObject
                        .GetComponent<Image>();

                if (bgImage != null)
                {
                    if (matchIndex == selectedIndex)
                    {
                        bgImage.sprite = selectedImage;

                        Debug.Log(
                            "Initial Selected Group = " +
                            match.subject_name
                        );
                    }
                    else
                    {
                        bgImage.sprite = unSelectedImage;
                    }
                }
                else
                {
                    Debug.LogWarning(
                        "Image component not found on groupPrefab: " +
                        matchObject.name
                    );
                }

                Button button =
                    matchObject
                        .GetComponent<Button>();

                if (button != null)
                {
                    button.transition =
                        Selectable.Transition.None;

                    button.onClick.RemoveAllListeners();

                    // The index and the match data are copied for the closure, so a click shows
                    // this match's players as received in this response. A later poll rebuilds the
                    // buttons with fresh data.
                    int clickedGroupIndex =
                        matchIndex;

                    GameData.LiveMatchRoundMatchesDataList clickedMatch =
                        match;

                    button.onClick.AddListener(() =>
                    {
                        Debug.Log("================================");
                        Debug.Log("GROUP / MATCH CLICKED");
                        Debug.Log("Subject Name = " + clickedMatch.subject_name);
                        Debug.Log("Match ID = " + clickedMatch.match_id);
                        Debug.Log("Group Index = " + clickedGroupIndex);
                        Debug.Log("================================");

                        UpdateRoundGroupSelection(clickedGroupIndex);
                        ShowRoundMatchPlayers(clickedMatch);
                    });
                }
                else
                {
                    Debug.LogError(
                        "Button not found on groupPrefab: " +
                        matchObject.name
                    );
                }
            }
        }

        // Checked only after the buttons are built. When no match has players, the rows are
        // cleared and the empty message is shown.
        if (!hasAnyPlayers)
        {
            Debug.LogWarning("No players are available in any match.");
            ClearRoundWiseContent();
            ShowRoundWiseNoData("No Players are available");
            return;
        }

        // Stored so that the next polled refresh can restore this group.
        currentSelectedGroupIndex = selectedIndex;

        if (
            selectedIndex >= 0 &&
            selectedIndex < selectedRound.matches.Count
        )
        {
            GameData.LiveMatchRoundMatchesDataList selectedMatch =
                selectedRound.matches[selectedIndex];

            Debug.Log(
                "Showing selected group = " +
                selectedMatch.subject_name
            );

            ShowRoundMatchPlayers(selectedMatch);
        }
        else
        {
            Debug.LogWarning(
                "Could not find a valid initial group."
            );

            ShowRoundWiseNoData(
                "No Players are available"
            );
        }

        Debug.Log(
            "Round Wise Match Groups created successfully. Matches = " +
            selectedRound.matches.Count
        );
    }

    /// <summary>
    /// Records the clicked group for later polls and recolours the group buttons by child position.
    /// This relies on ClearGroupButtons having detached the previous round's buttons.
    /// </summary>
    private void UpdateRoundGroupSelection(
        int selectedIndex
    )
    {
        currentSelectedGroupIndex =
            selectedIndex;

        Debug.Log(
            "Updating Round Group Selection = " +
            selectedIndex
        );

        for (
            int i = 0;
            i < groupPrefabContentForRoundWise.childCount;
            i++
        )
        {
            Transform groupObject =
                groupPrefabContentForRoundWise.GetChild(i);

            Image bgImage =
                groupObject.GetComponent<Image>();

            if (bgImage == null)
            {
                Debug.LogWarning(
                    "Image component not found on group prefab: " +
                    groupObject.name
                );

                continue;
            }

            if (i == selectedIndex)
            {
                bgImage.sprite = selectedImage;

                Debug.Log(
                    "Group " +
                    i +
                    " = SELECTED"
                );
            }
            else
            {
                bgImage.sprite = unSelectedImage;

                Debug.Log(
                    "Group " +
                    i +
                    " = UNSELECTED"
                );
            }
        }
    }

    /// <summary>
    /// Replaces the round-wise rows with one row per player of the given match. The rows are
    /// cleared first, so a null match or an empty player list leaves only the empty-state message.
    /// </summary>
    private void ShowRoundMatchPlayers(
        GameData.LiveMatchRoundMatchesDataList selectedMatch
    )
    {
        ClearRoundWiseContent();

        if (selectedMatch == null)
        {
            Debug.LogWarning("Selected match is null.");
            ShowRoundWiseNoData("Match data is not available");
            return;
        }

        if (
            selectedMatch.players == null ||
            selectedMatch.players.Count == 0
        )
        {
            Debug.LogWarning(
                "No players available for match: " +
                selectedMatch.subject_name
            );
            ShowRoundWiseNoData("No Players are available");
            return;
        }

        HideRoundWiseNoData();
        string currentUserId =
            GameSessionManager.Instance.userID;

        var players =
            selectedMatch.players;

        // The stage type is read from the round-wise response itself, not from currentStageType,
        // and the comparisons below are exact and case-sensitive.
        string stageType = "";
        if (GameData.Instance.getLiveMatchRoundWiseDetails?.data != null)
            stageType = GameData.Instance.getLiveMatchRoundWiseDetails.data.stage_type;

        foreach (var player in players)
        {
            GameObject playerObject =
                Instantiate(
                    racerListPrefab,
                    groupAndRacerListContent
                );

            if (playerObject == null)
            {
                Debug.LogError("Failed to instantiate racerListPrefab.");
                continue;
            }

            RoundsRacerListItemUI playerUI =
                playerObject.GetComponent<RoundsRacerListItemUI>();

            // ✅ Stage-type aware attempts display
            int? displayAttempts = null;
            int? displayTotalAttempts = null;

            // Progress shown per stage type: attempts for time_trial, rounds for window, and
            // matches for knockout and group. Any other type leaves both values null.
            if (stageType == "time_trial")
            {
                displayAttempts = player.completed_attempts;
                displayTotalAttempts = player.total_attempts;
            }
            else if (stageType == "window")
            {
                displayAttempts = player.completed_rounds;
                displayTotalAttempts = player.total_rounds;
            }
            else if (stageType == "knockout" || stageType == "group")
            {
                displayAttempts = player.completed_matches;
                displayTotalAttempts = player.total_matches;
            }

            if (playerUI != null)
            {
                // Round rows pass points, damage percentage and penalties. The stage-wise rows
                // pass total points and best lap time instead.
                playerUI.SetData(
                    player.user_id,
                    player.player_name,
                    player.rank,
                    player.points,
                    player.avatar_url,
                    currentUserId,
                    displayAttempts,
                    displayTotalAttempts,
                    stageType,
                    player.damage_percentage,
                    player.penalties
                );
            }

            Button button =
                playerObject.GetComponent<Button>();

            if (button != null)
            {
                button.onClick.RemoveAllListeners();

                string clickedUserId =
                    player.user_id;

                button.onClick.AddListener(() =>
                {
                    Debug.Log(
                        "Round Wise Racer Clicked | User ID = " +
                        clickedUserId
                    );

                    OnPlayerCardClick(clickedUserId);
                });
            }
            else
            {
                Debug.Log(
                    "Button not found on racerListPrefab: " +
                    playerObject.name
                );
            }
        }

        Debug.Log(
            "Players created for selected match: " +
            selectedMatch.subject_name
        );

        // Rebuilding the content at once makes it size to the new rows before the next frame is
        // drawn.
        if (groupAndRacerListContent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(
                groupAndRacerListContent
            );
        }
    }

    /// <summary>
    /// Stage-wise twin of RoundWiseAPICall: it locks the tabs, shows the small loader in the small
    /// view, and passes the same flag pattern. InitializeStageWiseData releases the tabs and the
    /// loader.
    /// </summary>
    public void StageWiseAPICall()
    {
        string stageID =
            GameSessionManager.Instance.stageID;

        Debug.Log("Calling Stage Wise API");
        Debug.Log("Stage ID = " + stageID);

        SetTabButtonsInteractable(false);

        if (smallViewCurrentStandingScreen)
        {
            SetSmallViewLoading(true);
        }

        if (
            ViewCurrentStandingForStageWiseAPI.Instance != null
        )
        {
            ViewCurrentStandingForStageWiseAPI.Instance
                .APIForViewCurrentstandingsForStageWise(
                    stageID,
                    smallViewCurrentStandingScreen,
                    false,
                    this
                );
        }
        else
        {
            Debug.LogError(
                "ViewCurrentStandingForStageWiseAPI.Instance is NULL."
            );
        }
    }

    /// <summary>
    /// Shows the stage-wise empty state with the given message and mirrors ShowRoundWiseNoData.
    /// </summary>
    private void ShowStageWiseNoData(string message)
    {
        if (noDataObjForStageWise != null)
            noDataObjForStageWise.SetActive(true);

        if (noDataObjForStageWiseText != null)
            noDataObjForStageWiseText.text = message;
    }

    private void HideStageWiseNoData()
    {
        if (noDataObjForStageWise != null)
            noDataObjForStageWise.SetActive(false);

        if (noDataObjForStageWiseText != null)
            noDataObjForStageWiseText.text = "";
    }

    /// <summary>
    /// Handles a stage-wise response. It hides the loader, drops the response if the round tab
    /// became active meanwhile, and rebuilds a button for each group with players when there are
    /// two or more. It then shows one group's players: the saved group during polling, else the
    /// user's group, else the first group with players. Group positions here count only groups with
    /// players, which keeps button positions and renderedGroups indices aligned.
    /// </summary>
    public void InitializeStageWiseData(bool silent = false, bool isAutoRefresh = false)
    {
        if (smallViewCurrentStandingScreen)
        {
            SetSmallViewLoading(false);
        }
        else if (!silent)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }

        // A response that arrives after the user switched back to rounds is dropped, leaving the
        // round view untouched while the tabs are released.
        if (!isStagesTabSelected)
        {
            Debug.LogWarning("Discarding stale Stage-wise response - Rounds tab is now active.");
            SetTabButtonsInteractable(true);
            return;
        }

        GameData.GetLiveMatchStageWiseDetails response =
            GameData.Instance.getLiveMatchStageWiseDetails;

        // A response with no data and one with no groups both clear the old rows and buttons
        // before showing their messages, so no group from an earlier stage survives.
        if (
            response == null ||
            response.data == null
        )
        {
            Debug.LogWarning(
                "Stage Wise response is null."
            );
            ClearStageWiseContent();
            ClearGroupButtonsForStageWise();
            ShowStageWiseNoData("Data is not available");
            SetTabButtonsInteractable(true);
            return;
        }

        if (
            response.data.groups == null ||
            response.data.groups.Count == 0
        )
        {
            Debug.LogWarning(
                "No Stage Wise groups found."
            );
            ClearStageWiseContent();
            ClearGroupButtonsForStageWise();
            ShowStageWiseNoData("Group Data is not available");
            SetTabButtonsInteractable(true);
            return;
        }

        GroupAndRacerListParentForRoundWise.SetActive(false);
        GroupParentForRoundWise.SetActive(false);

        GroupAndRacerListParentForStageWise.SetActive(true);
        GroupParentForStageWise.SetActive(true);

        ClearStageWiseContent();
        ClearGroupButtonsForStageWise();
        HideStageWiseNoData();

        // The stage name from the response overrides the title set from currentStageName, always
        // with the stage-tab prefix.
        if (stageNameeTextForRounds != null)
        {
            stageNameeTextForRounds.text =
                "Qualifier standings - " +
                response.data.stage_name;
        }

        // Resolve the current user's own group BEFORE building the group
        // button list, mirroring the Rounds tab's ShowRoundMatches logic, so
        // the group the user belongs to can be highlighted (selectedImage) on
        // first load instead of always defaulting to the first group.
        string currentUserId =
            GameSessionManager.Instance.userID;

        Debug.Log("========================================");
        Debug.Log("STAGE WISE CURRENT USER ID = " + currentUserId);

        string currentUserGroupSubjectName = "";
        int currentUserGroupResponseIndex = -1;

        // The user's group is remembered by subject name rather than by index, because the button
        // loop below numbers only groups that have players.
        for (
            int groupIndex = 0;
            groupIndex < response.data.groups.Count;
            groupIndex++
        )
        {
            GameData.LiveMatchStageWiseGroupDataList stageGroup =
                response.data.groups[groupIndex];

            if (
                stageGroup == null ||
                stageGroup.players == null ||
                stageGroup.players.Count == 0
            )
                continue;

            bool containsCurrentUser =
                stageGroup.players.Any(
                    player =>
                        player != null &&
                        player.user_id == currentUserId
                );

            if (containsCurrentUser)
            {
                currentUserGroupResponseIndex = groupIndex;
                currentUserGroupSubjectName = stageGroup.subject_name;

                Debug.Log("CURRENT USER FOUND IN STAGE GROUP");
                Debug.Log("Group Subject Name = " + currentUserGroupSubjectName);
                Debug.Log("Group Response Index = " + currentUserGroupResponseIndex);
                break;
            }
        }

        // Fallback when the user plays in no group. The first group with players supplies the name
        // that gets highlighted.
        if (currentUserGroupResponseIndex == -1)
        {
            Debug.LogWarning(
                "Current user was NOT found in any Stage Wise group. Selecting first group with players."
            );

            for (
                int groupIndex = 0;
                groupIndex < response.data.groups.Count;
                groupIndex++
            )
            {
                GameData.LiveMatchStageWiseGroupDataList stageGroup =
                    response.data.groups[groupIndex];

                if (
                    stageGroup != null &&
                    stageGroup.players != null &&
                    stageGroup.players.Count > 0
                )
                {
                    currentUserGroupResponseIndex = groupIndex;
                    currentUserGroupSubjectName = stageGroup.subject_name;
                    break;
                }
            }
        }

        bool hasAnyPlayers = false;
        int selectedGroupIndex = 0;
        List<GameData.LiveMatchStageWiseGroupDataList> renderedGroups = new List<GameData.LiveMatchStageWiseGroupDataList>();

        // Only groups with players get a view position and a button. For groups [A empty, B, C], B
        // is position 0 and C is position 1.
        int playableGroupCountForButtons =
            response.data.groups.Count(g => g != null && g.players != null && g.players.Count > 0);

        // A poll keeps the saved group only while its position exists among the groups with
        // players. For example, a saved 2 with two groups falls back to matching by subject name.
        bool preserveSavedSelection =
            isAutoRefresh &&
            currentSelectedStageGroupIndex >= 0 &&
            currentSelectedStageGroupIndex < playableGroupCountForButtons;

        // With one group that has players, the selector is hidden and that group's players are
        // shown directly.
        bool showGroupSelector = playableGroupCountForButtons > 1;

        if (
            groupPrefabContentForStageWise != null
        )
        {
            groupPrefabContentForStageWise.gameObject.SetActive(
                showGroupSelector
            );
        }

        if (
            groupParentObjForStageWise != null
        )
        {
            groupParentObjForStageWise.SetActive(
                showGroupSelector
            );
        }

        foreach (
            var group in
            response.data.groups
        )
        {
            if (
                group == null ||
                group.players == null ||
                group.players.Count == 0
            )
            {
                Debug.LogWarning(
                    "No players are available for group: " +
                    (group != null ? group.subject_name : "NULL")
                );

                continue;
            }

            hasAnyPlayers = true;

            // Capture the renderable view index BEFORE increment so we can compare against the saved selection
            int currentGroupViewIndex = selectedGroupIndex;

            renderedGroups.Add(group);

            // Without a selector, each group with players overwrites the saved index with its own
            // position, so the sole such group ends as index 0.
            if (!showGroupSelector)
            {
                currentSelectedStageGroupIndex = selectedGroupIndex;
                selectedGroupIndex++;
                continue;
            }

            if (showGroupSelector)
            {
                GameObject groupObj =
                Instantiate(
                    groupPrefabForStageWise,
                    groupPrefabContentForStageWise
                );

                if (groupObj == null)
                {
                    Debug.LogError(
                        "Failed to instantiate groupPrefabForStageWise."
                    );

                    continue;
                }

                TextMeshProUGUI groupText =
                    groupObj
                        .GetComponentInChildren
                        <TextMeshProUGUI>();

                if (groupText != null)
                {
                    groupText.text =
                        group.subject_name.ToUpper();
                }

                // The comparison trims both names and ignores letter case, so "Group A " matches
                // "group a".
                bool isMatchingCurrentUserGroup =
                    !string.IsNullOrEmpty(currentUserGroupSubjectName) &&
                    string.Equals(
                        group.subject_name.Trim(),
                        currentUserGroupSubjectName.Trim(),
                        System.StringComparison.OrdinalIgnoreCase
                    );

                // During a poll the saved position decides the highlight. Otherwise the group
                // matching the user's subject name is highlighted.
                bool shouldBeInitiallySelected =
                    preserveSavedSelection
                        ? currentGroupViewIndex == currentSelectedStageGroupIndex
                        : isMatchingCurrentUserGroup;

                Image bgImage =
                    groupObj.GetComponent<Image>();

                if (bgImage != null)
                {
                    if (shouldBeInitiallySelected)
                    {
                        bgImage.sprite = selectedImage;
                        // The saved index is updated only on this path, so which group's players
                        // open next also depends on the group prefab having a root Image.
                        currentSelectedStageGroupIndex = currentGroupViewIndex;

                        Debug.Log("STAGE GROUP SELECTED = " + group.subject_name);
                    }
                    else
                    {
                        bgImage.sprite = unSelectedImage;
                    }
                }
                else
                {
                    Debug.LogWarning(
                        "Image component not found on groupPrefabForStageWise: " +
                        groupObj.name
                    );
                }

                Button button =
                    groupObj.GetComponent<Button>();

                if (button != null)
                {
                    button.transition =
                        Selectable.Transition.None;

                    button.onClick.RemoveAllListeners();

                    // The closure captures the group's view position, which equals its button's
                    // child position because empty groups get no button. UpdateStageGroupSelection
                    // relies on this.
                    int clickedGroupIndex =
                        currentGroupViewIndex;

                    string clickedSubjectName =
                        group.subject_name;

                    GameData.LiveMatchStageWiseGroupDataList clickedGroupData =
                        group;

                    button.onClick.AddListener(() =>
                    {
                        Debug.Log("========================================");
                        Debug.Log("STAGE WISE GROUP CLICKED");
                        Debug.Log("Subject Name = " + clickedSubjectName);
                        Debug.Log("Clicked Group Index = " + clickedGroupIndex);
                        Debug.Log("========================================");

                        UpdateStageGroupSelection(clickedGroupIndex);
                        ShowStageGroupPlayers(clickedGroupData);
                    });
                }
                else
                {
                    Debug.LogError(
                        "Button not found on groupPrefabForStageWise: " +
                        groupObj.name
                    );
                }
            }

            selectedGroupIndex++;
        }

        // Every group lacked players, so the content is cleared, the message is shown and the tabs
        // are released.
        if (!hasAnyPlayers)
        {
            Debug.LogWarning(
                "No players are available in any Stage Wise group."
            );
            ClearStageWiseContent();
            ShowStageWiseNoData("No Players are available");
            SetTabButtonsInteractable(true);
            return;
        }

        Debug.Log(
            "Stage Wise UI created successfully. Groups = " +
            selectedGroupIndex +
            " | Selected Group Index = " +
            currentSelectedStageGroupIndex
        );

        HideStageWiseNoData();

        // The saved index addresses renderedGroups, not response.data.groups. With groups [A
        // empty, B, C] and index 0, B's players are shown.
        if (
            currentSelectedStageGroupIndex >= 0 &&
            currentSelectedStageGroupIndex < renderedGroups.Count
        )
        {
            ShowStageGroupPlayers(
                renderedGroups[currentSelectedStageGroupIndex]
            );
        }
        else
        {
            Debug.LogWarning(
                "Could not find a valid initial Stage Wise group."
            );

            ShowStageWiseNoData(
                "No Players are available"
            );
        }

        SetTabButtonsInteractable(true);
    }

    /// <summary>
    /// Replaces the stage-wise rows with the given group's players. Each row's click opens the
    /// player's profile through OnPlayerCardClick, the same as on the round tab.
    /// </summary>
    private void ShowStageGroupPlayers(
        GameData.LiveMatchStageWiseGroupDataList groupData
    )
    {
        ClearStageWiseContent();

        if (
            groupData == null ||
            groupData.players == null ||
            groupData.players.Count == 0
        )
        {
            Debug.LogWarning(
                "No players available for Stage Wise group: " +
                (groupData != null ? groupData.subject_name : "NULL")
            );
            ShowStageWiseNoData("No Players are available");
            return;
        }

        HideStageWiseNoData();
        string currentUserId =
            GameSessionManager.Instance.userID;

        var players =
            groupData.players;

        // The stage type is read from the stage-wise response, using the same exact comparisons as
        // the round-wise rows.
        string stageType = "";
        if (GameData.Instance.getLiveMatchStageWiseDetails?.data != null)
            stageType = GameData.Instance.getLiveMatchStageWiseDetails.data.stage_type;

        foreach (var player in players)
        {
            GameObject playerObject =
                Instantiate(
                    racerListPrefabStageWise,
                    groupAndRacerListContentForStageWise
                );

            if (playerObject == null)
            {
                Debug.LogError(
                    "Failed to instantiate racerListPrefabStageWise."
                );

                continue;
            }

            StageWiseRacerListItemUI playerUI =
                playerObject
                    .GetComponent<StageWiseRacerListItemUI>();

            // ✅ Stage-type aware
            int? displayAttempts = null;
            int? displayTotalAttempts = null;

            if (stageType == "time_trial")
            {
                displayAttempts = player.completed_attempts;
                displayTotalAttempts = player.total_attempts;
            }
            else if (stageType == "window")
            {
                displayAttempts = player.completed_rounds;
                displayTotalAttempts = player.total_rounds;
            }
            else if (stageType == "knockout" || stageType == "group")
            {
                displayAttempts = player.completed_matches;
                displayTotalAttempts = player.total_matches;
            }

            if (playerUI != null)
            {
                Debug.Log("Stage Player User_id = " + player.user_id);
                Debug.Log("Stage Current User ID = " + currentUserId);

                // Unlike the round rows, these rows receive total points and best lap time, and
                // the progress pair is passed before the stage type.
                playerUI.SetData(
                    player.user_id,
                    player.player_name,
                    player.rank,
                    player.total_points,
                    player.avatar_url,
                    currentUserId,
                    player.best_lap_time,
                    displayAttempts,
                    displayTotalAttempts,
                    stageType
                );
            }

            Button button =
                playerObject.GetComponent<Button>();

            if (button != null)
            {
                button.onClick.RemoveAllListeners();

                string clickedUserId =
                    player.user_id;

                button.onClick.AddListener(() =>
                {
                    Debug.Log(
                        "Stage Wise Racer Clicked | User ID = " +
                        clickedUserId
                    );

                    OnPlayerCardClick(clickedUserId);
                });
            }
            else
            {
                Debug.Log(
                    "Button not found on racerListPrefabStageWise: " +
                    playerObject.name
                );
            }
        }
    }

    /// <summary>
    /// Records the clicked group for later polls and recolours the buttons by child position. That
    /// position equals the group's view position because ClearGroupButtonsForStageWise detaches the
    /// old buttons first.
    /// </summary>
    private void UpdateStageGroupSelection(
        int selectedIndex
    )
    {
        currentSelectedStageGroupIndex =
            selectedIndex;

        Debug.Log(
            "Updating Stage Wise Group Selection = " +
            selectedIndex
        );

        if (
            groupPrefabContentForStageWise == null
        )
            return;

        for (
            int i = 0;
            i < groupPrefabContentForStageWise.childCount;
            i++
        )
        {
            Transform groupObject =
                groupPrefabContentForStageWise.GetChild(i);

            Image bgImage =
                groupObject.GetComponent<Image>();

            if (bgImage == null)
            {
                Debug.LogWarning(
                    "Image component not found on Stage Wise group prefab: " +
                    groupObject.name
                );

                continue;
            }

            if (i == selectedIndex)
            {
                bgImage.sprite = selectedImage;

                Debug.Log(
                    "Stage Wise Group " +
                    i +
                    " = SELECTED"
                );
            }
            else
            {
                bgImage.sprite = unSelectedImage;

                Debug.Log(
                    "Stage Wise Group " +
                    i +
                    " = UNSELECTED"
                );
            }
        }
    }

    /// <summary>
    /// Content rows are destroyed without being detached. This is enough here because nothing looks
    /// up rows by position, and the loop runs backwards over the children.
    /// </summary>
    private void ClearRoundWiseContent()
    {
        if (groupAndRacerListContent == null)
            return;

        for (
            int i = groupAndRacerListContent.childCount - 1;
            i >= 0;
            i--
        )
        {
            Destroy(
                groupAndRacerListContent
                    .GetChild(i)
                    .gameObject
            );
        }
    }

    /// <summary>
    /// Stage-wise twin of ClearRoundWiseContent. Rows are destroyed in place and vanish at the end
    /// of the frame.
    /// </summary>
    private void ClearStageWiseContent()
    {
        if (
            groupAndRacerListContentForStageWise == null
        )
            return;

        for (
            int i =
                groupAndRacerListContentForStageWise.childCount - 1;
            i >= 0;
            i--
        )
        {
            Destroy(
                groupAndRacerListContentForStageWise
                    .GetChild(i)
                    .gameObject
            );
        }
    }


    /// <summary>
    /// Iterates backwards so that detaching a child does not shift the positions of children not
    /// yet visited. Detaching matters because UpdateRoundSelection maps child positions to round
    /// indices in the same frame in which the new buttons are built.
    /// </summary>
    private void ClearRoundButtons()
    {
        if (roundsCountContent == null)
            return;

        for (
            int i = roundsCountContent.childCount - 1;
            i >= 0;
            i--
        )
        {
            Transform child = roundsCountContent.GetChild(i);

            // Detach from the hierarchy right away so childCount is updated immediately.
            child.SetParent(null);

            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Same detach-then-destroy pattern, so UpdateRoundGroupSelection sees only the current round's
    /// group buttons at their true positions.
    /// </summary>
    private void ClearGroupButtons()
    {
        if (groupPrefabContentForRoundWise == null)
            return;

        for (
            int i = groupPrefabContentForRoundWise.childCount - 1;
            i >= 0;
            i--
        )
        {
            Transform child =
                groupPrefabContentForRoundWise.GetChild(i);

            child.SetParent(null);

            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Same pattern for the stage-wise group buttons, which UpdateStageGroupSelection indexes by
    /// position.
    /// </summary>
    private void ClearGroupButtonsForStageWise()
    {
        if (
            groupPrefabContentForStageWise == null
        )
            return;

        for (
            int i =
                groupPrefabContentForStageWise.childCount - 1;
            i >= 0;
            i--
        )
        {
            Transform child =
                groupPrefabContentForStageWise.GetChild(i);

            child.SetParent(null);

            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Leaves the standings by pushing the dashboard screen. OnDisable then stops the polling when
    /// this component is deactivated.
    /// </summary>
    public void BackButtonClick()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
    }

    /// <summary>
    /// Rows are destroyed without being detached, so they stay as children until the end of the
    /// frame. ForceStageNameContentRebuild waits one frame, and UpdateStageSelection matches rows
    /// by stage ID rather than by position.
    /// </summary>
    private void ClearStageList()
    {
        if (stageNameContent == null)
            return;

        for (
            int i = stageNameContent.childCount - 1;
            i >= 0;
            i--
        )
        {
            Destroy(
                stageNameContent
                    .GetChild(i)
                    .gameObject
            );
        }
    }
    /// <summary>
    /// Index of the shown round in the current round-wise response. It is reset by OnEnable and by
    /// round-tab stage changes, and is clamped against the new list on later responses.
    /// </summary>
    private int currentRoundIndex = 0;

    /// <summary>
    /// Index of the shown match within the current round, or -1 before any group has been shown.
    /// Only a polled refresh reads it, to keep the user's group.
    /// </summary>
    private int currentSelectedGroupIndex = -1;

    /// <summary>
    /// Position of the shown stage-wise group among the groups with players, or -1 before any has
    /// been shown. It indexes renderedGroups and the group buttons.
    /// </summary>
    private int currentSelectedStageGroupIndex = -1;
}
