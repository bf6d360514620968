/*
 * Drives one row of the dashboard check-in popup for a live tournament match. Populate stores the
 * match, dashboard controller and popup, fills in the texts and banner, derives the countdown
 * inputs, and wires the check-in button. It also starts a coroutine that asks DatabaseManager
 * whether the tournament and track assets are current. Update then calls RefreshTimerText every
 * frame to choose among the check-in button, the match-started object and the download button, and
 * to paint the countdown. The coroutine writes isDownloadAssetButtonEnabled and each refresh reads
 * it, so the download button can replace check-in once the version check finishes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static TournamentFeatureLogic;

public class CheckInFlowMatchListItemUI : MonoBehaviour
{
    [SerializeField] private Image bannerImage;
    [SerializeField] private TextMeshProUGUI tournamentNameText;
    [SerializeField] private TextMeshProUGUI trackNameText;
    [SerializeField] private TextMeshProUGUI timerText; // text under CheckInButton

    [SerializeField] private Button checkInButton;

    [SerializeField] private Button downloadAssetButton;
    [SerializeField] private GameObject matchStartedObject;

    [SerializeField] private GameObject[] elementsToHide;

    private GameData.DashboardLiveTournamentMatchData match;
    private DashBoardUIScript controller;
    private DashboardCheckInPopupUIScript popup; 

    private DateTime matchStartUtc;
    private int countdownSeconds;
    private int bufferSeconds;
    private StageType stageType;
    private bool isDownloadAssetButtonEnabled = false;

    public void Populate(GameData.DashboardLiveTournamentMatchData detail, DashBoardUIScript ctrl, DashboardCheckInPopupUIScript popupScript)
    {
        match = detail;
        controller = ctrl;
        popup = popupScript;

        // Cleared on every Populate, so a reused row does not show the previous match's download
        // state before the new check completes.
        isDownloadAssetButtonEnabled = false;

        if (elementsToHide != null )
        {
            foreach (var element in elementsToHide)
            {
                if (element != null) element.SetActive(false);
            }
        }

        if (bannerImage != null) bannerImage.gameObject.SetActive(true);
        if (tournamentNameText != null) tournamentNameText.gameObject.SetActive(true);
        if (trackNameText != null) trackNameText.gameObject.SetActive(true);
        if (timerText != null) timerText.gameObject.SetActive(true);
        if (checkInButton != null) checkInButton.gameObject.SetActive(true);

        // Hide download asset button for dashboard check-in popup.
        if (downloadAssetButton != null) downloadAssetButton.gameObject.SetActive(false);


        if (tournamentNameText != null)
        {
            tournamentNameText.text = detail.tournament_name;
        }

        if (trackNameText != null && controller != null)
        {
            trackNameText.text = detail.track_name;
        }

        // Banner
        if (bannerImage != null && !string.IsNullOrEmpty(detail.tournament_logo) && ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(detail.tournament_logo, bannerImage, null);
        }

        // Match countdown calculations
        matchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(detail.start_at);
        // A missing or non-positive value falls back to a default, for example countdown_start_at
        // 0 gives 5 seconds and check_in_buffer -1 gives 2 seconds.
        countdownSeconds = detail.countdown_start_at > 0 ? detail.countdown_start_at : 5;
        bufferSeconds = detail.check_in_buffer > 0 ? detail.check_in_buffer : 2;
        stageType = TournamentStatusParser.ParseStageType(detail.stage_type, false, false);

        RefreshTimerText();

        if (checkInButton != null)
        {
            // Clearing the listeners first keeps repeated Populate calls from stacking several
            // check-in handlers on one button.
            checkInButton.onClick.RemoveAllListeners();
            checkInButton.onClick.AddListener(() =>
            {
                // The popup is closed before the controller handles the check-in.
                if (popup != null) popup.ClosePopup();
                controller.CheckInButtonClicked(match);
            });
        }

        if (downloadAssetButton != null)
        {
            // Without a download button the check never runs, so isDownloadAssetButtonEnabled
            // stays false and the row stays in check-in mode.
            StartCoroutine(CheckAssetVersionAsync(detail));
        }
    }

    private IEnumerator CheckAssetVersionAsync(GameData.DashboardLiveTournamentMatchData detail)
    {
        // Live match realtime payload may omit version fields.
        // Resolve version from full dashboard tournament data so asset check matches selection flow.
        string tournamentVersion = controller.ResolveTournamentVersionForLiveMatch(detail);
        // Starts false, so the assets count as outdated unless the callback reports true.
        bool isUpToDate = false;
        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(
            detail.tournament_id,
            tournamentVersion,
            detail.track_id,
            detail.track_version,
            (result) =>
            {
                isUpToDate = result;
            });

        bool isOffline = TournamentStatusParser.IsOffline(detail.mode);
        // Download is offered only when the assets are outdated and the match mode is not offline;
        // an offline match keeps check-in even with stale assets.
        isDownloadAssetButtonEnabled = !isUpToDate && !isOffline;
        
        if (downloadAssetButton != null)
        {
            downloadAssetButton.onClick.RemoveAllListeners();
            if (isDownloadAssetButtonEnabled)
            {
                downloadAssetButton.onClick.AddListener(() =>
                {
                    if (popup != null) popup.ClosePopup();
                    controller.DownloadAssetButtonClicked(detail.tournament_id, tournamentVersion, detail.track_id, detail.track_version);
                });
            }
        }
        
        RefreshTimerText();
    }

    void Update()
    {
        // Before Populate has run there is no match, so the row shows nothing time-based.
        if (match == null) return;

        RefreshTimerText();
    }

    private void RefreshTimerText()
    {
        bool matchStarted;
        bool lessThan5Sec;
        TimeSpan remaining;

        // Window and TimeTrial stages skip the knockout timer: they never count as started, the
        // countdown is hidden, and remaining stays zero.
        if (stageType == StageType.Window || stageType == StageType.TimeTrial)
        {
            matchStarted = false;
            lessThan5Sec = false;
            remaining = TimeSpan.Zero;
        }
        else
        {
            (bool gt5, bool gt3, bool lte5, TimeSpan rem) = TournamentFeatureLogic.EvaluateKnockoutGroupTimer(DateTime.UtcNow, matchStartUtc, countdownSeconds, bufferSeconds);
            matchStarted = lte5;
            lessThan5Sec = gt3;
            remaining = rem;
        }

        // Visibility rules:
        // - Not started: check-in button + countdown text
        // - Started for check-in: match-started object only
        // - Started for download when outdated: download asset button only
        if (downloadAssetButton != null) downloadAssetButton.gameObject.SetActive(isDownloadAssetButtonEnabled);

        // Download mode wins over the timer and hides both the check-in button and the
        // match-started object.
        if (isDownloadAssetButtonEnabled)
        {
            if (checkInButton != null) checkInButton.gameObject.SetActive(false);
            if (matchStartedObject != null) matchStartedObject.SetActive(false);
        }
        else
        {
            if (checkInButton != null) 
            {
                checkInButton.gameObject.SetActive(!matchStarted);
                // Once the match has started, the button is both hidden and made non-interactable.
                checkInButton.interactable = !matchStarted;
            }
            if (matchStartedObject != null) matchStartedObject.SetActive(matchStarted);
        }

        if (timerText != null)
        {
            bool showCountdown = !matchStarted && stageType != StageType.Window && stageType != StageType.TimeTrial;
            timerText.gameObject.SetActive(showCountdown);
            timerText.color = lessThan5Sec ? Color.red : Color.white;
            // The clock text is written every frame even while the timer is hidden, so it is
            // already current when the timer shows again.
            timerText.text = TournamentTimeFormatter.FormatClock(remaining);
        }
    }
}
