/*
 * Runs the single-tournament detail screen. On enable it resets the images and the scroll
 * position, wires the buttons and requests the tournament detail.
 * InitializeSingleTournamentDetails then fills the text, images, rules and prize from the listing
 * stored in GameData. A ServerTimeContext is anchored to the server's current_time and ticked in
 * Update. Each frame Update rebuilds a TournamentFeatureContext and lets TournamentFeatureLogic
 * decide whether the registration, check-in, rejoin, timer or completed UI is shown. Handlers copy
 * tournament, match and download identifiers into GameSessionManager before they push screens or
 * popups through NavigationDirector, so those values must be written before navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SingleTournamentDetailScreenUIScript : MonoBehaviour
{
    // Assign the main ScrollRect content RectTransform in the inspector (e.g. "Overall-ScrollContent").
    public RectTransform overallScrollContent;
    /// <summary>
    /// Cached ScrollRect found above overallScrollContent on the first enable and reused by later
    /// enables and by ResetScrollAfterLayout. It stays null when no parent ScrollRect exists, and
    /// then only the content's anchoredPosition is reset.
    /// </summary>
    private ScrollRect overallScrollRect;

    #region Top Mode
    /// <summary>
    /// Colour of the COMPLETED label set by ApplyCompletedOrCancelledMatchUI.
    /// </summary>
    [SerializeField] private Color trackingTimeColor = Color.white;
    /// <summary>
    /// Used for the CANCELLED label and for the isolated timer while its TimerKind is
    /// BufferCountdown.
    /// </summary>
    [SerializeField] private Color runningBufferColor = Color.red;
    /// <summary>
    /// Timer colour for every timer kind other than the buffer countdown.
    /// </summary>
    private static readonly Color countdownTimeColor = new(255f / 255f, 137f / 255f, 0f / 255f);  // #FF8900 - Orange-Gold
    /// <summary>
    /// Static and cached, so all instances share one half-second wait object for the diagnostic
    /// check at the end of ResetScrollAfterLayout instead of allocating a new one each run.
    /// </summary>
    private static readonly WaitForSeconds ScrollFixPostWindowCheckDelay = new WaitForSeconds(0.5f);
    [Header("Top Mode Tabs")]
    public GameObject[] selectedRegionImages;
    public GameObject[] unSelectedRegionImages;
    #endregion

    #region TournamentDetails
    public TextMeshProUGUI tournamentModeTop;
    public Image tournamentBannerImage;
    public Image tournamentLogo;
    public TextMeshProUGUI tournamentName;
    public TextMeshProUGUI tournamentDescription;
    public TextMeshProUGUI tournamentStartDate;
    public TextMeshProUGUI tournamentStartTime;
    public TextMeshProUGUI playerRegisteredCount;
    /// <summary>
    /// CheckIfTextOverflows wraps the description to this rect's width and compares the result with
    /// this rect's height.
    /// </summary>
    [SerializeField] private RectTransform textContainer;  // Assign your container (the Rect behind text)
    /// <summary>
    /// Activated only when the description's preferred height is greater than textContainer's
    /// height, and deactivated otherwise.
    /// </summary>
    [SerializeField] private Button viewMoreButton;
    #endregion

    #region RegistrationDetails

    /// <summary>
    /// registerCloseDate shows the live countdown to registration close while the chip is RegOpen.
    /// registerStartDate and registerEndDate show fixed IST times parsed once during
    /// initialisation.
    /// </summary>
    public TextMeshProUGUI registerCloseDate, registerStartDate, registerEndDate;
    public TMP_Text prizePoolAmt;
    /// <summary>
    /// UpdatePrize assigns this font and its material to prizePoolAmt before each prize string is
    /// set.
    /// </summary>
    public TMP_FontAsset notoSansFont;

    #endregion
    [Header("TournamentRules")]
    public TextMeshProUGUI fastestLap;
    public TextMeshProUGUI cleanRace;
    public TextMeshProUGUI disQualify;
    public TextMeshProUGUI disQualifyPercentageTxt;

    [Header("Penalty Per Hit")]
    public TextMeshProUGUI softTxt;
    public TextMeshProUGUI mediumTxt;
    public TextMeshProUGUI highTxt;
    public TextMeshProUGUI higherTxt;

    [Header("Penalty Points UI")]
    public List<TextMeshProUGUI> penaltyPointTexts;

    [Header("Bonus Points UI")]
    public GameObject bonusPointPrefab;
    public RectTransform bonusPointParent;

    [Header("Tie Break UI")]
    public GameObject tieBreakPrefab;
    public RectTransform tieBreakParent;
    /// <summary>
    /// Hidden when the tournament has no tie-break order. tournamentRulesParentRect is resized in
    /// the same step so the rules panel matches.
    /// </summary>
    public GameObject tieBreakParentGameObject;
    [SerializeField] private RectTransform tournamentRulesParentRect;
    /// <summary>
    /// These four fields hold IST values parsed in InitializeSingleTournamentDetails for display
    /// only. The live timers and completion checks use the UTC values that BuildContext parses
    /// separately.
    /// </summary>
    DateTime registrationEndDateTime;
    DateTime registrationStartDateTime;
    DateTime tournamentDateTime;
    DateTime tournamentEndDateTime;
    [Header("Description Popup Layout Settings")]
    public CanvasGroup popupCanvasGroup;                // Assign Popup File gameObject with CanvasGroup
    public RectTransform scrollViewContentRect;         // Assign Popup Content RectTransform
    public RectTransform scrollViewRect;                // Assign Popup ScrollView RectTransform
    /// <summary>
    /// Switched by ExecutePopupLayoutClamping. It stays on for short text so the background wraps
    /// the content, and is turned off once the scroll view is clamped to 700 so the fitter does not
    /// resize over that fixed height.
    /// </summary>
    public UnityEngine.UI.ContentSizeFitter popupBGSizeFilter; // Assign Popup BG ContentSizeFitter
    public GameObject descriptionContentPopup;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI descriptionTouranamentText;
    public RectTransform popupBG;
    public GameObject registerBtn;
    public GameObject checkInBtn;
    public GameObject StatusTextGameObject;
    public GameObject registrationClosedBtn;
    public GameObject notifyMeBtn;
    public GameObject registerClosePanel;
    public GameObject tournamentCompletedPanel;
    public ViewResultScript viewResultScript;
    public GameObject teamRegisterRestrictPopup;
    public TextMeshProUGUI nameTouranamentText;
    /// <summary>
    /// Server-side UTC "now" for this screen. Reset anchors it to the payload's current_time, and
    /// Tick advances it by unscaled frame time. Every timer, completion check and lock comparison
    /// here reads NowUtc from it rather than from the device clock.
    /// </summary>
    private readonly ServerTimeContext serverTime = new ServerTimeContext();

    #region ViewStages
    [Header("View Stages")]
    public GameObject viewStagesScreenParent;
    public Button viewStages;
    public Button viewRules;
    public Button viewPrizes;

    // Serialized references to registration status chip gameobjects in the active hierarchy
    [Header("🆕 Registration Status Chips")]
    [SerializeField] private GameObject regOpenChipObject;
    // --- ISOLATED CONTAINER REFERENCES ---
    private string tourID = "";
    [Header("🆕 BRAND NEW EXCLUSIVE INTERFACE REFERENCES")]
    [SerializeField] private Button isolatedCheckInButton;
    [SerializeField] private Button isolatedRejoinButton;
    [SerializeField] private TMPro.TextMeshProUGUI isolatedTimerStatusText;
    [SerializeField] private GameObject isolatedTimerObject;
    
    // Serialized reference to the Download Asset UI component
    [Header("🎯 Download Asset Button")]
    [SerializeField] private Button downloadAssetButton;
    #endregion


    // Penalty Point Texts
    public TextMeshProUGUI txt_0_25, txt_25_50, txt_50_75, txt_75_100;
    /// <summary>
    /// Opened by ProceedWithCheckIn when the match stage_type is "window".
    /// </summary>
    public GameObject roundWindowModePopup;

    [SerializeField]
    private Sprite noImage;
    public WebViewManager webViewManager;
    /// <summary>
    /// Looked up again with FindAnyObjectByType on every enable. The garage and driver handlers use
    /// its loading bars, buttons and download-screen controls, so one must exist in the scene
    /// before those handlers run.
    /// </summary>
    private CarDriverDownloadingUIScript carDriverDownloadingUIScript;
    public GameObject carDriverCustom;
    public GameObject customiseInfo;
    /// <summary>
    /// Threshold, in minutes before the match start, used by the lock check in
    /// UpdateCarDriverVisibility.
    /// </summary>
    private const double CarDriverCustomisationLockMinutes = 5d;
    /// <summary>
    /// Set to true when Rejoin is clicked and cleared on every enable, so a rejoin in progress does
    /// not carry over to the next visit.
    /// </summary>
    private bool isRejoiningMatch = false;

    void OnEnable()
    {
        // The car and driver customisation objects start hidden on every entry to the screen.
        SetCarDriverCustomisationVisible(false);
        isRejoiningMatch = false;
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
        // Read once, so the detail request and the scroll diagnostics below refer to the same
        // tournament id.
        string tourId = GameSessionManager.Instance.tournamentID;
        // Both flags are cleared on entry. OnRegisterClicked sets isRegisterFromViewInfoScreen
        // again only when it opens a solo registration popup.
        GameSessionManager.Instance.isRegisterFromViewInfoScreen = false;
        GameSessionManager.Instance.isNotifymeFromViewInfoScreen = false;

        // Reset layout positional gaps immediately upon entry
        bonusPointParent.anchoredPosition = Vector2.zero;
        tieBreakParent.anchoredPosition = Vector2.zero;

        // Synchronous upward-scroll reset on every enable of this screen, so the very first
        // frame the tournament page is drawn has the scroll at top (1f), before the
        // ResetScrollAfterLayout() coroutine gets a chance to run.
        if (overallScrollContent != null)
        {
            // Zeroing the content position and setting the normalised position to 1 puts the list
            // at its top on the first drawn frame. StopMovement cancels any inertia left from the
            // last visit.
            overallScrollContent.anchoredPosition = Vector2.zero;
            if (overallScrollRect == null)
            {
                overallScrollRect = overallScrollContent.GetComponentInParent<ScrollRect>();
            }

            if (overallScrollRect != null)
            {
                overallScrollRect.verticalNormalizedPosition = 1f;
                overallScrollRect.StopMovement();
            }

            Debug.Log(
                $"[ScrollFix] OnEnable SYNC reset | tourId={tourId} time={Time.realtimeSinceStartup:F3} " +
                $"safeArea={Screen.safeArea} orientation={Screen.orientation} " +
                $"contentHeight={overallScrollContent.rect.height:F1} " +
                $"vNormPos={(overallScrollRect != null ? overallScrollRect.verticalNormalizedPosition.ToString("F4") : "null")}");
        }

        if (tournamentLogo != null)
        {
            // The logo falls back to noImage and the banner is cleared, so the previous
            // tournament's pictures do not stay visible while the new detail request and downloads
            // are pending.
            tournamentLogo.sprite = noImage;
            // Always hide loader text for logo (no async download state)
            tournamentLogo.transform.GetChild(0).gameObject.SetActive(false);
        }
        // Reset the banner image before loading the new one
        // This prevents old image from showing when async download takes time
        if (tournamentBannerImage != null)
        {
            tournamentBannerImage.sprite = null;
            tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);
        }
        if (GetSingleTournamentDetailAPI.Instance != null)
        {
            // The request is skipped when no API instance exists. In that case the screen keeps
            // the reset placeholders until initialisation runs.
            GetSingleTournamentDetailAPI.Instance.APIForGetSingleTournamentDetail(tourId);
        }

        // Register View Stages button click handler
        if (viewStages != null)
        {
            // Each handler is removed before it is added, so repeated enables leave exactly one
            // runtime listener on each button instead of stacking a new one per visit.
            viewStages.onClick.RemoveAllListeners();
            viewStages.onClick.AddListener(OnClickViewStages);
        }

        // Register View Rules button click handler
        if (viewRules != null)
        {
            viewRules.onClick.RemoveAllListeners();
            viewRules.onClick.AddListener(OnClickViewRules);
        }

        // Wire up isolated UI container button handlers
        if (isolatedCheckInButton != null)
        {
            isolatedCheckInButton.onClick.RemoveAllListeners();
            isolatedCheckInButton.onClick.AddListener(OnCheckInBtnClick);
        }

        if (notifyMeBtn != null)
        {
            // notifyMeBtn must carry a Button component, because GetComponent is dereferenced
            // directly.
            notifyMeBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            notifyMeBtn.GetComponent<Button>().onClick.AddListener(OnNotifyMeButtonClicked);
        }

        if (isolatedRejoinButton != null)
        {
            isolatedRejoinButton.onClick.RemoveAllListeners();
            isolatedRejoinButton.onClick.AddListener(OnRejoinBtnClick);
        }

        // Check description overflow
        CheckIfTextOverflows();
    }


    #region ViewStages

    /// <summary>
    /// The internet guard receives this same method as its callback. When it returns false, the
    /// method stops and leaves the popup and any retry to the guard.
    /// </summary>
    public void OnClickViewStages()
    {
        // Guard against low internet — show popup and return if internet is unavailable
        if (!UiManager.Instance.GuardInternetConnection(() => OnClickViewStages()))
        {
            return;
        }

        if (viewStagesScreenParent != null)
        {
            // SetAsLastSibling moves the stages screen to the end of its parent's children, so it
            // draws above its sibling panels.
            viewStagesScreenParent.SetActive(true);
            viewStagesScreenParent.transform.SetAsLastSibling();
        }
    }

    // Method to Load Web View
    public void LoadWebView(string url)
    {
        // Null or empty URLs are ignored. Other URLs open through Application.OpenURL, outside the
        // app, and are logged first.
        if (!string.IsNullOrEmpty(url))
        {
            Debug.Log($"Tournament Rules URL = {url}");
            Application.OpenURL(url);  // Opens the URL externally
        }
    }

    // Method to Load Web View
    public void LoadPrizeWebView(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            Debug.Log($"Prize Info URL = {url}");
            Application.OpenURL(url);  // Opens the URL externally
        }
    }

    // Method to handle the "View Rules" button click
    public void OnClickViewRules()
    {
        // Guard against low internet — show popup and return if internet is unavailable
        if (!UiManager.Instance.GuardInternetConnection(() => OnClickViewRules()))
        {
            return;
        }
        // Reads the listing already stored in GameData. The rules link is opened only when the URL
        // is non-empty; otherwise an error is logged.
        var data = GameData.Instance.getSingleTournamentListingDetails.data;

        if (!string.IsNullOrEmpty(data.tournament_rules_url))
        {
            LoadWebView(data.tournament_rules_url);
        }
        else
        {
            Debug.LogError("Tournament Rules URL is empty or null.");
        }
    }

    // Method to handle the "View ViewPrize" button click
    public void OnClickViewPrize()
    {
        // Guard against low internet — show popup and return if internet is unavailable
        if (!UiManager.Instance.GuardInternetConnection(() => OnClickViewPrize()))
        {
            return;
        }
        // Same flow as the rules button, but opens prize_info_url through LoadPrizeWebView.
        var data = GameData.Instance.getSingleTournamentListingDetails.data;

        if (!string.IsNullOrEmpty(data.prize_info_url))
        {
            LoadPrizeWebView(data.prize_info_url);
        }
        else
        {
            Debug.LogError("Tournament Rules URL is empty or null.");
        }
    }
    #endregion
    /// <summary>
    /// ForceMeshUpdate runs first so that text assigned this frame is laid out before it is
    /// measured. GetPreferredValues with the container width and unlimited height returns the
    /// height of the fully wrapped text. For example, in a 200-unit-high container, a preferred
    /// height of 260 shows View More and 180 hides it.
    /// </summary>
    public void CheckIfTextOverflows()
    {
        // First, update the text mesh to ensure all of the text layout is computed.
        tournamentDescription.ForceMeshUpdate();

        // Get the preferred (i.e. wanted) size of the text given a width (here, the width of the container).
        Vector2 preferredValues = tournamentDescription.GetPreferredValues(tournamentDescription.text, textContainer.rect.width, Mathf.Infinity);

        // Compare preferred height with your container's height.
        float textHeight = preferredValues.y;
        float containerHeight = textContainer.rect.height;

        bool textExceeds = textHeight > containerHeight;

        // Show or hide View More button
        viewMoreButton.gameObject.SetActive(textExceeds);
    }

    /// <summary>
    /// The font is swapped before the text is assigned so the prize string renders with Noto Sans
    /// and its matching material. If no font is assigned, an error is logged, but the text is still
    /// set using the current font.
    /// </summary>
    public void UpdatePrize(string prize)
    {
        // Safety check: ensure the font asset is assigned
        if (notoSansFont != null)
        {
            prizePoolAmt.font = notoSansFont;
            prizePoolAmt.fontSharedMaterial = notoSansFont.material; // Ensures material compatibility
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
        }

        // Set the prize amount text
         prizePoolAmt.text = prize;
        prizePoolAmt.ForceMeshUpdate(); // Ensures text gets rendered immediately
    }

    /// <summary>
    /// Waits two end-of-frame points so layout groups and size fitters can settle after the new
    /// data. It then spends 0.35 s of unscaled time rebuilding the layout and pinning the scroll to
    /// the top every frame; at 60 fps that is about 21 passes. A final log half a second later
    /// records whether the position moved afterwards.
    /// </summary>
    private IEnumerator ResetScrollAfterLayout()
    {
        string tourId = GameSessionManager.Instance.tournamentID;
        Debug.Log(
            $"[ScrollFix] ResetScrollAfterLayout STARTED | tourId={tourId} time={Time.realtimeSinceStartup:F3} " +
            $"safeArea={Screen.safeArea} contentHeight={(overallScrollContent != null ? overallScrollContent.rect.height.ToString("F1") : "null")}");

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        float elapsed = 0f;
        int passCount = 0;
        // The first pass runs before any time is added, and elapsed grows by unscaledDeltaTime
        // after each yield, so a Time.timeScale of 0 does not stop the loop from ending.
        while (elapsed < 0.35f)
        {
            if (overallScrollContent != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(overallScrollContent);
            }
            if (overallScrollRect != null)
            {
                overallScrollRect.verticalNormalizedPosition = 1f;
                overallScrollRect.StopMovement();
            }
            passCount++;
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        Debug.Log(
            $"[ScrollFix] ResetScrollAfterLayout LOOP DONE | tourId={tourId} passes={passCount} " +
            $"time={Time.realtimeSinceStartup:F3} safeArea={Screen.safeArea} " +
            $"contentHeight={(overallScrollContent != null ? overallScrollContent.rect.height.ToString("F1") : "null")} " +
            $"vNormPos={(overallScrollRect != null ? overallScrollRect.verticalNormalizedPosition.ToString("F4") : "null")}");

        // Diagnostic: check state again ~0.5s after the repositioning window closes,
        // to catch anything that moves the scroll AFTER we stop forcing it.
        yield return ScrollFixPostWindowCheckDelay;
        Debug.Log(
            $"[ScrollFix] ResetScrollAfterLayout POST-WINDOW CHECK (+0.5s) | tourId={tourId} " +
            $"time={Time.realtimeSinceStartup:F3} safeArea={Screen.safeArea} " +
            $"contentHeight={(overallScrollContent != null ? overallScrollContent.rect.height.ToString("F1") : "null")} " +
            $"vNormPos={(overallScrollRect != null ? overallScrollRect.verticalNormalizedPosition.ToString("F4") : "null")}");
    }

    /// <summary>
    /// Fills the whole screen from the listing that GameData already holds, so the detail response
    /// must be stored before this runs. It hides the loaders, sets the session fields used by other
    /// screens, fills the text, images and rule sections, runs one UI refresh and starts the scroll
    /// and download-button coroutines.
    /// </summary>
    public void InitializeSingleTournamentDetails()
    {
        UiManager.Instance.SetLoadingScreen(false);
        viewResultScript.loaderViewInfoResults.SetActive(false);
        GameData.GetSingleTournamentListingDetails listingDetails = GameData.Instance.getSingleTournamentListingDetails;
        GameData.GetSingleTournamentData singleTournamentData = listingDetails.data;
        //View Result Loader false
        if (viewResultScript != null && viewResultScript.initialLoader != null)
        {
            viewResultScript.initialLoader.SetActive(false);
        }

        // format_type is lowercased, so "Solo" and "SOLO" both select tab 0. Any value other than
        // solo, team or mixed leaves the tabs unchanged.
        string formatType = singleTournamentData.format_type.ToLower();
        // Anchor server-UTC-now against Unity's monotonic clock for the rest of this screen. The live
        // registration/check-in/match timers are driven purely by the serverTime.* helpers below.
        serverTime.Reset(singleTournamentData.current_time);
        GameSessionManager.Instance.tournamentMode = singleTournamentData.mode;
        if (formatType == "solo")
        {
            SetModeTab(0);
        }
        else if (formatType == "team")
        {
            SetModeTab(1);
        }
        else if (formatType == "mixed")
        {
            SetModeTab(2);
        }

        GameSessionManager.Instance.tournamentName = singleTournamentData.name;
        TournamentFeatureContext context = BuildContext(singleTournamentData);
        // Other screens read this status string. It is "COMPLETED" when the logic reports
        // completion and "PUBLISHED" in every other case, whatever the registration state.
        if (TournamentFeatureLogic.IsTournamentCompleted(context))
        {
            GameSessionManager.Instance.tournamentStatus = "COMPLETED";
        }
        else
        {
            GameSessionManager.Instance.tournamentStatus = "PUBLISHED";
        }
        GameSessionManager.Instance.tournamentStartDate = singleTournamentData.start_datetime;
        GameSessionManager.Instance.tournamentEndDate = singleTournamentData.end_datetime;
        GameSessionManager.Instance.bannerImage = singleTournamentData.banner_image;

        //View Result
        viewResultScript.LoadTournamentData();

        tournamentModeTop.text = singleTournamentData.mode;
        tournamentName.text = CapitalizeFirstLetter(singleTournamentData.name);
        tournamentDescription.text = singleTournamentData.short_description;
        playerRegisteredCount.text = singleTournamentData.registeredCount.ToString();
        Debug.Log(singleTournamentData.first_prize);
        int i = string.IsNullOrEmpty(singleTournamentData.first_prize) ? 0 : singleTournamentData.first_prize[0];
        Debug.Log(i.ToString("X"));
        UpdatePrize(singleTournamentData.first_prize);
        // damage_per_hit maps onto the four labels in order: soft, medium, large to highTxt, and
        // largest to higherTxt.
        softTxt.text = singleTournamentData.damage_per_hit.soft.ToString();
        mediumTxt.text = singleTournamentData.damage_per_hit.medium.ToString();
        highTxt.text = singleTournamentData.damage_per_hit.large.ToString();
        higherTxt.text = singleTournamentData.damage_per_hit.largest.ToString();

        // Always hide loader for banner image initially
        tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);

        // Only attempt download if URL exists and is valid
        if (!string.IsNullOrEmpty(singleTournamentData.banner_image) && ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(singleTournamentData.banner_image, tournamentBannerImage);
        }
        else
        {
            // No URL or no downloader - ensure loader stays hidden
            tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);
        }

        // Initialize Tournament Logo image to show placeholder (noImage)
        if (tournamentLogo != null)
        {
                 // The logo shows noImage first. It is replaced only if tournament_logo has
                 // non-whitespace text and a downloader exists.
                 tournamentLogo.sprite = noImage;
            // Always hide loader text for logo (no async download state)
            tournamentLogo.transform.GetChild(0).gameObject.SetActive(false);
          
                 if (!string.IsNullOrWhiteSpace(singleTournamentData.tournament_logo) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(singleTournamentData.tournament_logo, tournamentLogo);
            }
        }

        // Date and Time
        tournamentDateTime = DateTimeHelper.ParseISOStringToIST(singleTournamentData.start_datetime);
        tournamentEndDateTime = DateTimeHelper.ParseISOStringToIST(singleTournamentData.end_datetime);
        tournamentStartDate.text = tournamentDateTime.ToString("MMM d ddd");
        tournamentStartTime.text = tournamentDateTime.ToString("hh:mm tt").Replace("AM", "AM").Replace("PM", "PM");

        registrationStartDateTime = DateTimeHelper.ParseISOStringToIST(singleTournamentData.registration_start_date);
        registerStartDate.text = registrationStartDateTime.ToString("MMM d ddd hh:mm tt").Replace("AM", "AM").Replace("PM", "PM");

        registrationEndDateTime = DateTimeHelper.ParseISOStringToIST(singleTournamentData.registration_end_date);
        registerEndDate.text = registrationEndDateTime.ToString("MMM d ddd hh:mm tt").Replace("AM", "AM").Replace("PM", "PM");

        // The disqualification value appears twice: with a percent sign in disQualify and bare in
        // disQualifyPercentageTxt. For example, 40 gives "40%" and "40".
        disQualify.text = singleTournamentData.damage_per_hit.disqualification.ToString() + "%";
        disQualifyPercentageTxt.text = singleTournamentData.damage_per_hit.disqualification.ToString();
        // Bonuses are shown with a leading plus sign. For example, a fastest_lap_bonus of 10 gives
        // "+10".
        fastestLap.text = "+" + singleTournamentData.fastest_lap_bonus.ToString();
        cleanRace.text = "+" + singleTournamentData.clean_race_bonus.ToString();

        // These rebuild the rule sections from GameData. Bonus and tie-break rows are destroyed
        // and recreated, so initialising again does not duplicate rows.
        SetPenaltyPoints();
        SetBonusPoints();
        SetTieBreakingPoints();

        // One immediate refresh shows the correct buttons and chips before Update takes over the
        // per-frame refresh.
        RefreshTournamentUI();

        // Force layout coordinates clean to top during first frame/layout pass
        StartCoroutine(ResetScrollAfterLayout());

        // Download Asset Button with version-check — only show when DOWNLOAD is actually needed.
        if (downloadAssetButton != null)
        {
            // The version check is asynchronous, so the button's visibility is decided later by
            // the coroutine, not here.
            StartCoroutine(RefreshDownloadAssetButtonAsync(singleTournamentData));
        }

        // Download Asset Button click — explicitly passes trackID & trackVersion
        if (downloadAssetButton != null)
        {
            // The track is resolved once here and captured by the listener. A click uses the track
            // known at initialisation, together with the captured tournament id and version.
            var (trackID, trackVersion) = ResolveTrackIdAndVersion(singleTournamentData);
            downloadAssetButton.onClick.RemoveAllListeners();
            downloadAssetButton.onClick.AddListener(() =>
            {
                OnDownloadAssetButtonClicked(singleTournamentData.id, singleTournamentData.tournament_version, trackID, trackVersion);
                Debug.Log($"📥 Download Asset Button Clicked - Tournament ID: {singleTournamentData.id}, Version: {singleTournamentData.tournament_version}");
            });
          
        }

        UiManager.Instance.SetLoadingScreen(false);
        viewResultScript.loader.SetActive(false);
        // Measures again now that the new short description has been assigned.
        CheckIfTextOverflows();
    }

    /// <summary>
    /// Picks the track in three steps. First, the live match's track; if that match has an end_at,
    /// the track is also remembered with its UTC end time. Second, whatever
    /// TournamentLiveMatchCache holds for this tournament. Third, the base event track. For
    /// example, a tournament with no match but a cached record returns the cached pair.
    /// </summary>
    private (string, string) ResolveTrackIdAndVersion(GameData.GetSingleTournamentData data)
    {
        // The API only embeds the track (`data.match`) while the online match is active.
        if (data.match != null)
        {
            if (!string.IsNullOrEmpty(data.match.end_at))
            {
                TournamentLiveMatchCache.Remember(
                    data.id,
                    data.match.track_id,
                    data.match.track_version,
                    TournamentTimeFormatter.ParseIsoToUtc(data.match.end_at));
            }

            return (data.match.track_id, data.match.track_version);
        }

        if (TournamentLiveMatchCache.TryGetTrack(data.id, out var cachedTrackId, out var cachedTrackVersion))
        {
            return (cachedTrackId, cachedTrackVersion);
        }

        // IMPORTANT: after an online match ends, fall back to base event track so users can still download practice tracks.
        return (data.track?.id, data.track?.version);
    }

    /// <summary>
    /// Decides whether the download button is shown. It first asks DatabaseManager whether the
    /// stored tournament and track versions are current, then combines that answer with the match,
    /// approval, end-time and mode checks. isUpToDate starts false, so the answer counts only if
    /// the callback reports true.
    /// </summary>
    private IEnumerator RefreshDownloadAssetButtonAsync(GameData.GetSingleTournamentData data)
    {
        if (downloadAssetButton == null) yield break;

        var (trackID, trackVersion) = ResolveTrackIdAndVersion(data);

        bool isUpToDate = false;
        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(
            data.id,
            data.tournament_version,
            trackID,
            trackVersion,
            (result) => isUpToDate = result);

        // The behaviour may be destroyed during the wait. Unity's overloaded equality makes a
        // destroyed object equal null, so the coroutine stops without touching it.
        if (this == null || downloadAssetButton == null) yield break;

        bool isApproved = !string.IsNullOrEmpty(data.joining_status) && data.joining_status.ToLower().Trim() == "approved";
        // All six conditions must hold: a match id exists now or the cache has a record for this
        // tournament; the local assets are not up to date; joining_status equals "approved" after
        // lowercasing and trimming; the tournament has not ended; the match window is not over;
        // and the mode is not offline.
        bool shouldShow =
            ((data.match != null && !string.IsNullOrEmpty(data.match.match_id)) || TournamentLiveMatchCache.HasAnyRecord(data.id))
            && !isUpToDate
            && isApproved
            && !IsTournamentEnded()
            && !IsLiveMatchTimeOver()
            && !IsOfflineTournament();

        downloadAssetButton.gameObject.SetActive(shouldShow);
    }

    /// <summary>
    /// Writes the download target into GameSessionManager before the download screen is pushed. The
    /// FreePlay identifiers are blanked, so only the tournament and track values are set for that
    /// screen. tournamentID is also overwritten with the passed id.
    /// </summary>
    private void OnDownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        GameSessionManager.Instance.downloadAssetNavigationSource = "ViewResult";
        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;
        GameSessionManager.Instance.tournamentID = tournamentID;

        Debug.Log($"📱 [SingleTournamentDetailScreenUIScript] Navigating to download assets screen for tournament {tournamentID}");

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }

    #region Check Offline

    private bool IsOfflineTournament()
    {
        // Resolve naming ambiguity by pointing to GameData.GetSingleTournamentListingDetails
        var details = GameData.Instance.getSingleTournamentListingDetails?.data;
        // Returns false when no listing data is stored. Otherwise the mode string decides, through
        // TournamentStatusParser.IsOffline.
        return details != null && TournamentStatusParser.IsOffline(details.mode);
    }
    #endregion

    // --- REAL-TIME SYNC ENGINE ---

    private TournamentFeatureContext BuildContext(GameData.GetSingleTournamentData data)
    {
        // Converts the raw payload into the context that TournamentFeatureLogic evaluates. All
        // dates are parsed to UTC and NowUtc comes from serverTime. HasLiveMatch needs a match
        // object with a non-empty match_id and a mode that is not offline.
        var ctx = new TournamentFeatureContext
        {
            TournamentId = data.id,
            RegistrationStatus = TournamentStatusParser.ParseRegistrationStatus(data.joining_status),
            RegistrationStartUtc = TournamentTimeFormatter.ParseIsoToUtc(data.registration_start_date),
            RegistrationEndUtc = TournamentTimeFormatter.ParseIsoToUtc(data.registration_end_date),
            TournamentStartUtc = TournamentTimeFormatter.ParseIsoToUtc(data.start_datetime),
            TournamentEndUtc = TournamentTimeFormatter.ParseIsoToUtc(data.end_datetime),
            NowUtc = serverTime.NowUtc,
            // Treat online match payload objects as offline if the tournament mode is strictly offline
            HasLiveMatch = data.match != null && !string.IsNullOrEmpty(data.match.match_id) && !IsOfflineTournament()
        };

        // Match-specific fields are filled only for a live match. Otherwise they keep their
        // default values.
        if (ctx.HasLiveMatch)
        {
            var match = data.match;
            ctx.StageType = TournamentStatusParser.ParseStageType(match.stage_type);
            ctx.MatchStatus = TournamentStatusParser.ParseMatchStatus(match.match_status);
            ctx.ReadyStatus = TournamentStatusParser.ParseReadyStatus(match.user_ready_status);
            ctx.GamePlayStatus = TournamentStatusParser.ParseGamePlayStatus(match.user_game_playing_status);
            ctx.MatchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(match.start_at);
            ctx.MatchEndUtc = TournamentTimeFormatter.ParseIsoToUtc(match.end_at);
            // Values of zero or below fall back to defaults. For example, a countdown_start_at of
            // 0 gives 5 minutes, and a check_in_buffer of -1 gives 2.
            ctx.CountdownMinutes = match.countdown_start_at > 0 ? match.countdown_start_at : 5;
            ctx.BufferMinutes = match.check_in_buffer > 0 ? match.check_in_buffer : 2;

            // Cache track + end time so later rejoin/download flows can still resolve the match track.
            TournamentLiveMatchCache.Remember(data.id, match.track_id, match.track_version, ctx.MatchEndUtc);
        }

        return ctx;
    }

    /// <summary>
    /// Called from Update every frame and once from initialisation. It first clears the UI it
    /// controls, then shows one state: the completed panel, the finished grid-match card, the
    /// isolated check-in panel, or the registration ladder. Each branch returns after it applies
    /// its UI, so later branches cannot override it.
    /// </summary>
    private void RefreshTournamentUI()
    {
        var listingDetails = GameData.Instance.getSingleTournamentListingDetails;
        if (listingDetails?.data == null) return;

        var data = listingDetails.data;
        var context = BuildContext(data);

        // 🆕 Hide the preemptive Download Asset button once a live round (match) is no longer in its window
        bool downloadBtnWasActive = downloadAssetButton != null && downloadAssetButton.gameObject.activeSelf;
        // Once the match window is over, the download button is hidden here even if the
        // version-check coroutine showed it earlier.
        if (downloadBtnWasActive && TournamentFeatureLogic.IsMatchTimeOver(context))
        {
            downloadAssetButton.gameObject.SetActive(false);
            downloadBtnWasActive = false;
        }

        // While the download button is visible, only the registration widgets are hidden. The
        // isolated match controls keep their current state, so live match UI gating still applies.
        if (downloadBtnWasActive)
        {
            // Keep download-only UI simple: close registration panels and any independent action
            // containers while preserving live match UI gating logic.
            if (registerBtn != null) registerBtn.SetActive(false);
            if (notifyMeBtn != null) notifyMeBtn.SetActive(false);
            if (registerClosePanel != null) registerClosePanel.SetActive(false);
            if (registrationClosedBtn != null) registrationClosedBtn.SetActive(false);
            if (regOpenChipObject != null) regOpenChipObject.SetActive(false);
            if (StatusTextGameObject != null) StatusTextGameObject.SetActive(false);
        }
        else
        {
            // Everything is hidden and then one state is re-shown further down. Because this runs
            // every frame, only the final state of the frame is rendered.
            HideAllRegistrationAndStatusUI();
            HideIsolatedMatchUI();
        }

        // A completed tournament shows only the completed panel and hides customisation; nothing
        // else is evaluated.
        if (TournamentFeatureLogic.IsTournamentCompleted(context))
        {
            SetCarDriverCustomisationVisible(false);
            
            if (tournamentCompletedPanel != null) tournamentCompletedPanel.SetActive(true);
            return;
        }

        if (tournamentCompletedPanel != null) tournamentCompletedPanel.SetActive(false);

        // Surgical containment: explicitly pass check-in blocks into the dedicated uncluttered layout sandbox
        bool effectiveMatchContext = context.HasLiveMatch && context.RegistrationStatus == RegistrationStatus.Approved;

        // GROUP/KNOCKOUT: if the match is already finished, lock to the done-state card directly.
        bool isGrid = effectiveMatchContext &&
                      (context.StageType == StageType.Knockout || context.StageType == StageType.Group);
        // Knockout and group matches that are completed or cancelled go straight to the finished
        // card, without calling TournamentFeatureLogic.Evaluate.
        if (isGrid &&
            (context.MatchStatus == MatchStatus.Completed || context.MatchStatus == MatchStatus.Cancelled))
        {
            SetCarDriverCustomisationVisible(false);
            ApplyCompletedOrCancelledMatchUI(context.MatchStatus);
            return;
        }

        TournamentUIState state = TournamentFeatureLogic.Evaluate(context);
        UpdateCarDriverVisibility(context, state);

        // The isolated panel is used only when the evaluated chip is ApprovedNotCheckedIn. Other
        // chips in a match context fall through to the ladder.
        if (effectiveMatchContext && state.Chip == TournamentChip.ApprovedNotCheckedIn)
        {
            ApplyIsolatedMatchState(state);
            return;
        }

        // Suppress secondary ladder paths when download-only for live rounds.
        if (!downloadBtnWasActive)
        {
            ApplyRegistrationLadderState(data, state);
        }
    }

    /// <summary>
    /// Check if the current server time is past the tournament end date+time (end_datetime).
    /// </summary>
    private bool IsTournamentEnded()
    {
        // Returns false when no data is stored or end_datetime is empty.
        var listingDetails = GameData.Instance.getSingleTournamentListingDetails;
        var data = listingDetails?.data;
        if (data == null) return false;
       

        string endDateStr = data.end_datetime;
        if (string.IsNullOrEmpty(endDateStr)) return false;

        DateTime endUtc = TournamentTimeFormatter.ParseIsoToUtc(endDateStr);
        // A parsed value of DateTime.MinValue is treated as an unknown end and counts as not
        // ended.
        return endUtc != DateTime.MinValue && serverTime.NowUtc > endUtc;
    }

    /// <summary>True once the computed match window (tracking time + countdown + buffer) has passed.</summary>
    private bool IsLiveMatchTimeOver()
    {
        var data = GameData.Instance.getSingleTournamentListingDetails?.data;
        if (data == null) return false;

        // Either signal is enough: the computed match window being over, or the live match cache
        // reporting that the match has already ended at the current server time.
        var context = BuildContext(data);
        // Combine server-computed match window with client-side Rejoin trigger cache.
        // This catches races where the API just marked COMPLETED but our timestamp check was a few seconds behind.
        return TournamentFeatureLogic.IsMatchTimeOver(context) || TournamentLiveMatchCache.HasKnownMatchEnded(data.id, serverTime.NowUtc);
    }

    /// <summary>
    /// Shows the rejoin button but keeps it non-interactable, and replaces the timer with a
    /// CANCELLED label in runningBufferColor or a COMPLETED label in trackingTimeColor. The
    /// registration-closed button is hidden so it does not sit beside the card.
    /// </summary>
    private void ApplyCompletedOrCancelledMatchUI(MatchStatus matchStatus)
    {
        if (isolatedRejoinButton != null)
        {
            isolatedRejoinButton.gameObject.SetActive(true);
            isolatedRejoinButton.interactable = false; // Keep disabled for completed games
        }

        if (isolatedTimerStatusText != null)
        {
            if (isolatedTimerObject != null) isolatedTimerObject.gameObject.SetActive(true);
            registrationClosedBtn.SetActive(false);
            isolatedTimerStatusText.text = (matchStatus == MatchStatus.Cancelled) ? "CANCELLED" : "COMPLETED";
           
            isolatedTimerStatusText.color = (matchStatus == MatchStatus.Cancelled) ? runningBufferColor : trackingTimeColor;
        }
    }

    /// <summary>
    /// Copies the evaluated state onto the isolated check-in, rejoin and timer controls. The timer
    /// panel is shown when either the match-started text or the timer text is required, and the
    /// registration-closed button is hidden while it is visible.
    /// </summary>
    private void ApplyIsolatedMatchState(TournamentUIState state)
    {
        // Set CHECK IN Button active states directly based on state
        if (isolatedCheckInButton != null)
        {
            isolatedCheckInButton.gameObject.SetActive(state.ShowCheckIn);
            isolatedCheckInButton.interactable = state.CheckInInteractable;
        }

        // Set REJOIN Button active states directly based on state
        if (isolatedRejoinButton != null)
        {
            isolatedRejoinButton.gameObject.SetActive(state.ShowRejoin);
            isolatedRejoinButton.interactable = state.RejoinInteractable;
        }

        // Show the timer/status panel whenever match-started or timer text is shown.
        // Other branches hide this panel again via HideIsolatedMatchUI.
        bool showTimerPanel = state.ShowMatchStartedText || state.ShowTimerText;
        if (isolatedTimerObject != null)
        {
            isolatedTimerObject.gameObject.SetActive(showTimerPanel);
        }

        if (showTimerPanel)
        {
            registrationClosedBtn.SetActive(false);
        }

        if (isolatedTimerStatusText != null)
        {
            if (state.ShowMatchStartedText)
            {
                isolatedTimerStatusText.fontSize = 38f;
                isolatedTimerStatusText.text = "MATCH STARTED";
                isolatedTimerStatusText.color = Color.green;
            }
            else if (state.ShowTimerText)
            {
                isolatedTimerStatusText.fontSize = 38f;
                TimeSpan remaining = state.TimerRemaining;
                // 86400 seconds is one day. With 2 days 3 hours remaining, the target moment is
                // shown as "dd MMM hh:mm tt". With 1 hour 5 minutes remaining, FormatClock renders
                // the countdown itself.
                if (remaining.TotalSeconds > 86400)
                {
                    // Adding the remaining time to the server NowUtc gives the target in UTC.
                    // ToLocalTime then converts it to the device's time zone for display.
                    DateTime officialTargetTime = serverTime.NowUtc.Add(remaining).ToLocalTime();
                    isolatedTimerStatusText.text = officialTargetTime.ToString("dd MMM hh:mm tt");
                }
                else
                {
                    isolatedTimerStatusText.text = TournamentTimeFormatter.FormatClock(remaining);
                }

                // Red runningBufferColor during the buffer countdown; the orange
                // countdownTimeColor for every other timer kind.
                isolatedTimerStatusText.color = (state.TimerKind == TimerTextKind.BufferCountdown)
                    ? runningBufferColor
                    : countdownTimeColor;
            }
            else
            {
                // With neither flag set, the label is emptied while the panel itself stays hidden.
                isolatedTimerStatusText.text = "";
            }
        }
    }

    /// <summary>
    /// Shows the registration widgets for the evaluated chip. Pending, Approved and Rejected show
    /// the joining_status text. RegOpen shows the register button, the chip and the close
    /// countdown. RegClosed shows the closed button. Every other chip shows Notify Me only when the
    /// primary action asks for it.
    /// </summary>
    private void ApplyRegistrationLadderState(GameData.GetSingleTournamentData data, TournamentUIState state)
    {
        switch (state.Chip)
        {
            default:
                if (state.PrimaryAction == TournamentPrimaryAction.NotifyMe)
                {
                    if (notifyMeBtn != null) notifyMeBtn.SetActive(true);
                }
                break;

            case TournamentChip.Pending:
            case TournamentChip.Approved:
            case TournamentChip.Rejected:
                if (StatusTextGameObject != null)
                {
                    StatusTextGameObject.SetActive(true);
                    TextMeshProUGUI childTextLabel = StatusTextGameObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                    // joining_status is normalised for display. For example, "APPROVED" becomes
                    // "Approved", and an empty status becomes "-".
                    if (childTextLabel != null) childTextLabel.text = CapitalizeFirstLetter(data.joining_status);
                }
                break;

            case TournamentChip.RegOpen:
                if (registerBtn != null)
                {
                    registerBtn.SetActive(true);
                    // The register button's first child must carry a TextMeshProUGUI label,
                    // because it is dereferenced without a null check.
                    TextMeshProUGUI regLabel = registerBtn.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                    regLabel.text = "Register Now";
                }

                if (regOpenChipObject != null) regOpenChipObject.SetActive(true);
                if (registerClosePanel != null) registerClosePanel.SetActive(true);

                if (registerCloseDate != null)
                {
                    // Days are not capped at a maximum. For example, 1 day 2 h 3 m 4 s gives
                    // "1d:02h:03m:04s", and 30 hours gives "1d:06h:00m:00s".
                    TimeSpan timeSpan = state.TimerRemaining;
                    registerCloseDate.text = string.Format("{0}d:{1:00}h:{2:00}m:{3:00}s",
                        timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                break;

            case TournamentChip.RegClosed:
                if (registrationClosedBtn != null)
                {
                    registrationClosedBtn.SetActive(true);
                }
                break;
        }
    }

    #region MAIN / ISOLATED PANEL DISPATCHERS
    /// <summary>
    /// Hides the isolated check-in, rejoin and timer objects and empties the timer text, so stale
    /// timer text cannot reappear when the panel is shown again.
    /// </summary>
    private void HideIsolatedMatchUI()
    {
        if (isolatedCheckInButton != null) isolatedCheckInButton.gameObject.SetActive(false);
        if (isolatedRejoinButton != null) isolatedRejoinButton.gameObject.SetActive(false);
        if (isolatedTimerObject != null) isolatedTimerObject.gameObject.SetActive(false);
        if (isolatedTimerStatusText != null) isolatedTimerStatusText.text = "";
    }

    /// <summary>
    /// Hides every registration-ladder widget. ApplyRegistrationLadderState then re-shows only the
    /// ones that match the chip.
    /// </summary>
    private void HideAllRegistrationAndStatusUI()
    {
        if (registerBtn != null) registerBtn.SetActive(false);
        if (notifyMeBtn != null) notifyMeBtn.SetActive(false);
        if (registerClosePanel != null) registerClosePanel.SetActive(false);
        if (registrationClosedBtn != null) registrationClosedBtn.SetActive(false);
        if (regOpenChipObject != null) regOpenChipObject.SetActive(false);
        if (StatusTextGameObject != null) StatusTextGameObject.SetActive(false);
    }
    #endregion

    #region ActionHandlers
    /// <summary>
    /// Records the popup's source and the current tournament id in GameSessionManager before the
    /// notify-me popup opens.
    /// </summary>
    private void OnNotifyMeButtonClicked()
    {
        GameSessionManager.Instance.fromRegisterSuccessPopup = "NotifyMeFromViewDetails";
        GameSessionManager.Instance.tournamentID = GameData.Instance.getSingleTournamentListingDetails.data.id;

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.notifyMePopup);
        }
    }

    /// <summary>
    /// A null dictionary leaves the four labels untouched. A missing key shows "0". For example,
    /// {"0-25%": 5} gives 5, 0, 0, 0.
    /// </summary>
    public void SetPenaltyPoints()
    {
        var penaltyPoints = GameData.Instance.getSingleTournamentListingDetails.data.penalty_points;
        if (penaltyPoints == null) return;

        txt_0_25.text = penaltyPoints.TryGetValue("0-25%", out int p25) ? p25.ToString() : "0";
        txt_25_50.text = penaltyPoints.TryGetValue("25-50%", out int p50) ? p50.ToString() : "0";
        txt_50_75.text = penaltyPoints.TryGetValue("50-75%", out int p75) ? p75.ToString() : "0";
        txt_75_100.text = penaltyPoints.TryGetValue("75-100%", out int p100) ? p100.ToString() : "0";
    }

    /// <summary>
    /// Rows follow the fixed key order below, not dictionary order, so a key such as "11" is never
    /// shown and an absent key shows "0". Destroy is deferred to the end of the frame, so the old
    /// rows disappear before the new ones are rendered.
    /// </summary>
    public void SetBonusPoints()
    {
        var bonusPoints = GameData.Instance.getSingleTournamentListingDetails.data.base_points;
        if (bonusPoints == null) return;

        foreach (Transform child in bonusPointParent)
        {
            Destroy(child.gameObject);
        }

        string[] keysInOrder = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10+" };

        foreach (var key in keysInOrder)
        {
            GameObject go = Instantiate(bonusPointPrefab, bonusPointParent);

            TextMeshProUGUI flagText = go.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI keyValueText = go.transform.GetChild(3).GetComponent<TextMeshProUGUI>();

            flagText.text = key;

            if (bonusPoints.TryGetValue(key, out int value))
            {
                keyValueText.text = value.ToString();
            }
            else
            {
                keyValueText.text = "0";
            }
        }
    }

    /// <summary>
    /// With no tie-break data, the section is hidden and the rules panel is set to 1110 high.
    /// Otherwise it is set to 1284 and rows are rebuilt. For example, ["points", "wins"] gives rows
    /// numbered 1 and 2.
    /// </summary>
    public void SetTieBreakingPoints()
    {
        var data = GameData.Instance.getSingleTournamentListingDetails.data;

        if (data == null || data.tie_break_order == null || data.tie_break_order.Count == 0)
        {
            if (tieBreakParentGameObject != null) tieBreakParentGameObject.SetActive(false);
            if (tournamentRulesParentRect != null) tournamentRulesParentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1110);
            return;
        }

        if (tieBreakParentGameObject != null) tieBreakParentGameObject.SetActive(true);
        if (tournamentRulesParentRect != null) tournamentRulesParentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1284);

        foreach (Transform child in tieBreakParent)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < data.tie_break_order.Count; i++)
        {
            GameObject go = Instantiate(tieBreakPrefab, tieBreakParent);

            TextMeshProUGUI keyValueText = go.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI keyNumberText = go.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();

            keyValueText.text = data.tie_break_order[i];
            keyNumberText.text = (i + 1).ToString();
        }
    }

    /// <summary>
    /// Tab handlers that only switch the highlighted mode tab; they do not filter the data.
    /// </summary>
    public void OnSoloClick() => SetModeTab(0);
    public void OnTeamClick() => SetModeTab(1);
    public void OnMixedClick() => SetModeTab(2);

    /// <summary>
    /// Activates the selected image and deactivates the unselected one at the given index, and does
    /// the opposite at every other index. An index outside the array leaves every tab unselected.
    /// </summary>
    private void SetModeTab(int index)
    {
        for (int i = 0; i < selectedRegionImages.Length; i++)
        {
            bool isActive = (i == index);
            selectedRegionImages[i].SetActive(isActive);
            unSelectedRegionImages[i].SetActive(!isActive);
        }
    }

    /// <summary>
    /// Does nothing until listing data exists. The clock is ticked before the refresh so this
    /// frame's context uses the advanced server time.
    /// </summary>
    private void Update()
    {
        if (GameData.Instance.getSingleTournamentListingDetails?.data == null)
        {
            return;
        }

        // Drives the live registration / check-in / match timers every frame.
        serverTime.Tick(Time.unscaledDeltaTime);
        RefreshTournamentUI();
    }
    #endregion

    #region Check In Button
    /// <summary>
    /// The low-memory guard receives ProceedWithCheckIn as its continuation. When the guard returns
    /// false, check-in stops here.
    /// </summary>
    private void OnCheckInBtnClick()
    {
        // Guard against low memory before any CheckIn navigation logic
        if (!UiManager.Instance.GuardLowMemory(() => ProceedWithCheckIn()))
        {
            return;
        }
        ProceedWithCheckIn();
    }

    #region Proceed With CheckIn
    /// <summary>
    /// Continues the check-in navigation logic after memory guard has passed.
    /// Extracted into a separate method so CheckIn-ReDownload popup's "Continue" button can call it directly.
    /// </summary>
    private void ProceedWithCheckIn()
    {
        // The ids are saved before the log and the routing below, so both read the current
        // tournament, match and stage. Nothing happens after this when the listing has no match.
        SaveSessionContextData();

        var listingDetails = GameData.Instance.getSingleTournamentListingDetails;
        Debug.Log("Check In Clicked : " + GameSessionManager.Instance.matchID);

        if (listingDetails?.data?.match == null) return;

        var match = listingDetails.data.match;
        GameSessionManager.Instance.gameSourceScreen = "TournamentDetailScreen";

        // stage_type is compared exactly. Values other than window, time_trial, knockout and group
        // do nothing after the session ids are saved.
        if (match.stage_type == "window")
        {
            // Sync global cross-scene context directly BEFORE scene deployments to prevent stale session coordinates/nulls
            SaveSessionContextData();

            roundWindowModePopup.SetActive(true);
        }
        else if (match.stage_type == "time_trial")
        {
            // Sync global cross-scene context directly BEFORE scene deployments to prevent stale session coordinates/nulls
            SaveSessionContextData();

            // Route time_trial through the Quick Download Gate
            MainUtility_Script.Instance.QuickPlayTimeTrialButtonClicked();
        }
        else if (match.stage_type == "knockout" || match.stage_type == "group")
        {
            Debug.Log("Check In Clicked : " + GameSessionManager.Instance.matchID);
            // Only knockout and group check-ins set the game mode to Compete before the check-in
            // screen is pushed.
            GameSessionManager.Instance.currentGameMode = GameMode.Compete;
            // Sync global cross-scene context directly BEFORE scene deployments to prevent stale session coordinates/nulls
            SaveSessionContextData();
            if (NavigationDirector.Instance != null)
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);
            }
        }
    }
    #endregion
    #endregion

    #region Re-Join Button
    /// <summary>
    /// Marks the rejoin, hides customisation, records the source screen and session ids, and then
    /// starts TournamentRejoinService.RejoinFlow on this behaviour. The flow therefore stops if
    /// this object is disabled.
    /// </summary>
    private void OnRejoinBtnClick()
    {
        // Guard against low internet — show popup and return if internet is unavailable
        if (!UiManager.Instance.GuardInternetConnection(() => OnRejoinBtnClick()))
        {
            return;
        }

        isRejoiningMatch = true;
        SetCarDriverCustomisationVisible(false);

        // Set the source screen for 2D/3D quick-switch button
        GameSessionManager.Instance.gameSourceScreen = "TournamentDetailScreen";

        SaveSessionContextData();
        Debug.Log("Rejoin Clicked : " + GameSessionManager.Instance.matchID);

        StartCoroutine(TournamentRejoinService.RejoinFlow(this));
    }
    /// <summary>
    /// Copies the tournament, match and stage ids into GameSessionManager. Without a match it
    /// returns and leaves the earlier values in place; teamID is never written here.
    /// </summary>
    private void SaveSessionContextData()
    {
        var listingDetails = GameData.Instance.getSingleTournamentListingDetails;
        if (listingDetails?.data?.match == null) return;

        var match = listingDetails.data.match;

        GameSessionManager.Instance.tournamentID = listingDetails.data.id;
        GameSessionManager.Instance.matchID = match.match_id;
        GameSessionManager.Instance.stageID = match.stage_id;
        // teamID is stored elsewhere — do NOT override it here

        Debug.Log($"[Session Sync] TournamentID={GameSessionManager.Instance.tournamentID}, MatchID={GameSessionManager.Instance.matchID}, TeamID={GameSessionManager.Instance.teamID}");
    }
    #endregion

    #region Button More Clicked
    public void MoreButtonclick()
    {
        var description = GameData.Instance.getSingleTournamentListingDetails.data;
       
        // StopAllCoroutines also halts any scroll reset, download-button check or earlier popup
        // sizing still running on this component before the new sizing starts.
        StopAllCoroutines();

        // Start the robust two-step layout clamping execution
        StartCoroutine(ExecutePopupLayoutClamping(description.short_description, description.name));
    }


    /// <summary>
    /// Forces an immediate 2-frame layout recalculation sequence ensuring perfect height clamping
    /// without visual blink artifacts or clipping 3 rows of descriptions.
    /// </summary>
    private IEnumerator ExecutePopupLayoutClamping(string description, string tournamentName)
    {
        // 1. Hide visually immediately so the user never observes un-calculated stretching
        if (popupCanvasGroup != null) popupCanvasGroup.alpha = 0f;

        // 2. Activate GameObject and inject content
        descriptionContentPopup.SetActive(true);
        // The popup is active but transparent at this point, so the text can be laid out and
        // measured without being seen.
        descriptionText.text = description;
        descriptionTouranamentText.text = CapitalizeFirstLetter(tournamentName);

        // 3. Force update canvas before layout solving to ensure TMPro meshing is up to date
        Canvas.ForceUpdateCanvases();

        // 4. Temporarily re-enable ContentSizeFitter to calculate correct vertical layout coordinate space
        if (popupBGSizeFilter != null) popupBGSizeFilter.enabled = true;

        // Force rebuild layout for the scrollable elements first
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollViewContentRect);
        // The content is rebuilt before the background because the background's fitter sizes
        // itself around the content.
        LayoutRebuilder.ForceRebuildLayoutImmediate(popupBG);

        // Protect computing calculation by waiting for the end of the current frame
        yield return new WaitForEndOfFrame();

        // 5. Read the true rendered text height dimension  
        float renderedHeight = scrollViewContentRect.rect.height;
        Debug.Log($"[Popup Layout] Calculated ScrollContent Height Bound: {renderedHeight}px");

        // For example, content 950 high clamps the scroll view to 700 and turns the fitter off
        // after a frame. Content 420 high sets the scroll view to 420 and keeps the fitter on.
        if (renderedHeight > 700f)
        {
            Debug.Log("Rect greater then 700");
            // Enforce strict height restriction if content overflows
            scrollViewRect.sizeDelta = new Vector2(scrollViewRect.sizeDelta.x, 700f);
            yield return new WaitForEndOfFrame();

            // Disable the ContentSizeFitter so it doesn't override our fixed 700px height
            if (popupBGSizeFilter != null) popupBGSizeFilter.enabled = false;
        }
        else
        {
            Debug.Log("Else");
            // Small text: Re-assert fitting height exactly around content size
            scrollViewRect.sizeDelta = new Vector2(scrollViewRect.sizeDelta.x, renderedHeight);

            // MUST keep it ON so the popup BG wraps tightly around the 3-rows of text
            if (popupBGSizeFilter != null) popupBGSizeFilter.enabled = true;
        }

        // 6. Force a final layout rebuild to ensure the popup center coordinates push the popup to the middle
        Canvas.ForceUpdateCanvases();
        // A final canvas update and rebuild apply the chosen height to the background before the
        // popup becomes visible.
        LayoutRebuilder.ForceRebuildLayoutImmediate(popupBG);

        // 7. Reveal the fully sized popup instantly with crystal clarity
        if (popupCanvasGroup != null) popupCanvasGroup.alpha = 1f;
    }

    public void BackButtonClickInDescriptionPopup()
    {
        descriptionContentPopup.SetActive(false);
    }
    #endregion

    #region Back Button OnClick
    public void OnClickBack()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }
    #endregion

    #region Register Button
    /// <summary>
    /// Only the exact format_type "solo" continues to registration. "team" and every other value
    /// show the team restriction popup with the tournament name instead.
    /// </summary>
    public void OnRegisterClicked()
    {
        GameData.GetSingleTournamentData data = GameData.Instance.getSingleTournamentListingDetails.data;
        // Set to true for every format and cleared again on the solo path.
        GameSessionManager.Instance.isCarsAndDriverListInitial = true;
        if (data.format_type == "team")
        {
            Debug.Log("If Block");
            nameTouranamentText.text = data.name;
            teamRegisterRestrictPopup.SetActive(true);
            
        }
        
        else if (data.format_type == "solo")
        {
            Debug.Log("else If Block solo");
            teamRegisterRestrictPopup.SetActive(false);
            nameTouranamentText.text = data.name;
           
            GameSessionManager.Instance.isCarsAndDriverListInitial = false;

            // Capture and save session data so TournamentInfoDataHolder accurately populates differentiators
            SaveSessionContextData();

            // Store tournament data in GameSessionManager BEFORE opening popup, so register button can access it
            GameSessionManager.Instance.downloadAssetNavigationSource = "ViewResult";
            GameSessionManager.Instance.downloadAssetTournamentID = data.id;
            GameSessionManager.Instance.downloadAssetTournamentVersion = data.tournament_version;
            GameSessionManager.Instance.downloadAssetFreePlayID = "";
            GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
            GameSessionManager.Instance.tournamentID = data.id;
            Debug.Log($"[SingleTournamentDetailScreenUI] Register button clicked - Stored tournament data for ID: {data.id}, Version: {data.tournament_version}");

            // College ids are stored for college tournaments and cleared otherwise, so values from
            // an earlier college tournament do not carry over.
            if (data.is_college == true)
            {
                GameSessionManager.Instance.collegeID = data.college_id;
                GameSessionManager.Instance.collegeName = data.college_name;
            }
            else
            {
                GameSessionManager.Instance.collegeID = null;
                GameSessionManager.Instance.collegeName = null;
            }

            if (NavigationDirector.Instance != null)
            {
                Debug.Log(" If Block solo");
                // The flag is raised before the popup opens. A college tournament opens the
                // college confirmation popup; any other tournament opens the normal registration
                // popup.
                GameSessionManager.Instance.isRegisterFromViewInfoScreen = true;
                
                if ( data.is_college == true)
                {
                    NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.collegeConfirmationPopup);
                }
                else
                {
                    NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
                }
            }

            return;
        }
        else
        {
            Debug.Log("else  Block ");
            nameTouranamentText.text = data.name;
            teamRegisterRestrictPopup.SetActive(true);
            
            return;
        }

    }
    public void OnBackTeamRegisterRestrictPopup()
    {
        teamRegisterRestrictPopup.SetActive(false);
    }

    #endregion
    /// <summary>
    /// Returns "-" for null, empty or whitespace text. Otherwise it trims, upper-cases the first
    /// character and lower-cases the rest. For example, "  PENDING " becomes "Pending".
    /// </summary>
    private string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "-";

        text = text.Trim();
        return char.ToUpper(text[0]) + text.Substring(1).ToLower();
    }

    #region Garage / Driver Redirect
    /// <summary>
    /// Relies on the CarDriverDownloadingUIScript found in OnEnable. When the car needs an update,
    /// the downloading screen opens with the back button shown and the skip button hidden.
    /// Otherwise the garage screen is pushed if it is not already active, its loading bar is shown,
    /// its button is disabled and the car list is requested.
    /// </summary>
    public void GoToGarageBtnClick()
    {
        // Guard against low internet — show popup and return if internet is unavailable
        if (!UiManager.Instance.GuardInternetConnection(() => GoToGarageBtnClick()))
        {
            return;
        }
        GameSessionManager.Instance.isCarsAndDriverListInitial = true;
        GameSessionManager.Instance.toCarOrDriverGarage = "VIEWTOURNAMENTSCREENCAR";

        if (GameSessionManager.Instance.isCarUpdateNeeded)
        {
            Debug.Log("🔴 Car Not Downloaded");
            Debug.Log("🟢 FLOW : Opening Car Downloading Screen");
            carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
        }
        else
        {
            // Checked first so the garage screen is not pushed a second time when it is already
            // active.
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
            }
            carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.goToGarageButton.interactable = false;
            if (GetDefaultCarListAPI.Instance != null)
            {
                GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
            }
        }
    }

   
    /// <summary>
    /// Same flow as the garage button for drivers. It first closes the registration popup, then
    /// opens either the driver downloading screen or the driver selection screen with the list
    /// request.
    /// </summary>
    public void DriverSelectionBtnClick()
    {
        // Guard against low internet — show popup and return if internet is unavailable
        if (!UiManager.Instance.GuardInternetConnection(() => DriverSelectionBtnClick()))
        {
            return;
        }
        GameSessionManager.Instance.isCarsAndDriverListInitial = true;
        GameSessionManager.Instance.toCarOrDriverGarage = "VIEWTOURNAMENTSCREENDRIVER";
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterPopup);

        if (GameSessionManager.Instance.isDriverUpdateNeeded)
        {
            Debug.Log("🔴 Driver Not Downloaded");
            Debug.Log("🟢 FLOW : Opening Driver Downloading Screen");
            carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
        }
        else
        {
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
            }
            carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.driverSelectionButton.interactable = false;
            if (GetDriverListAPI.Instance != null)
            {
                GetDriverListAPI.Instance.APIforGetDriverList();
            }
        }
    }


    #endregion

    #region Show/Hide CarDriver LastMinutes MatchPage
    private void UpdateCarDriverVisibility(TournamentFeatureContext ctx, TournamentUIState state)
    {
        bool lockedBeforeMatch = ctx.HasLiveMatch
            && (ctx.MatchStartUtc == DateTime.MinValue
                || (ctx.MatchStartUtc - serverTime.NowUtc).TotalMinutes <= CarDriverCustomisationLockMinutes);

        bool visible = !lockedBeforeMatch && !state.ShowRejoin && !isRejoiningMatch;
    }
    /// <summary>
    /// Shows or hides both customisation objects together.
    /// </summary>
    private void SetCarDriverCustomisationVisible(bool visible)
    {
        carDriverCustom?.SetActive(visible);
        customiseInfo?.SetActive(visible);
    }
    #endregion
}
