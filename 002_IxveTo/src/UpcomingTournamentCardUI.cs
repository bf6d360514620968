/*
 * Fills an upcoming-tournament card from a DashboardUpcomingtournamentsListData record: name,
 * description, registration count, banner, prize and start date. The details button and the card
 * button both open the tournament detail through the stored dashboard controller. The download
 * button is shown only after a coroutine confirms two things: the player may download, and the
 * local database is not up to date with the server's tournament and track versions. Track identity
 * comes from the dashboard's live matches first, then TournamentLiveMatchCache, then the record
 * itself. A dashboard hit is also recorded in that cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static GameData;

public class UpcomingTournamentCardUI : MonoBehaviour
{
    [Header("Explicit Element Reference Fields")]
    [SerializeField] private TextMeshProUGUI tournamentNameText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI registeredCountText;
    [SerializeField] private Image bannerImage;

    [SerializeField] private Image dateImage;
    [SerializeField] private TextMeshProUGUI dateMonthText;
    [SerializeField] private TextMeshProUGUI dateDayText;
    [SerializeField] private TextMeshProUGUI dateText;

    [Header("Functional Layout Interaction Buttons")]
    [SerializeField] private Button viewDetailsButton;
    [SerializeField] private Button downloadAssetButton;
    [SerializeField] private Button cardSelectButton;
    [SerializeField] private TextMeshProUGUI prizeText; // For first prize
    public TMP_FontAsset notoSansFont;

    /// <summary>
    /// Kept after Populate because IsAvailableForDownload, which the download coroutine also runs
    /// after Populate returns, calls its ParseServerDate.
    /// </summary>
    private DashBoardUIScript controller;

    public void Populate(DashboardUpcomingtournamentsListData detail, DashBoardUIScript dashboardController)
    {
        // Stored first, because IsAvailableForDownload and the date block below both dereference
        // it.
        controller = dashboardController;

        if (tournamentNameText != null)
        {
            tournamentNameText.text = detail.name;
        }
        if (descriptionText != null)
        {
            descriptionText.text = detail.short_description;
        }

        if (viewDetailsButton != null)
        {
            // Listeners are cleared before adding, so a reused card does not keep handlers bound
            // to an earlier record.
            viewDetailsButton.onClick.RemoveAllListeners();
            viewDetailsButton.onClick.AddListener(() =>
            {
                controller.ViewTournamentDetail(detail.id, detail.banner_image, detail.format_type);
            });
        }

        if (cardSelectButton != null)
        {
            cardSelectButton.onClick.RemoveAllListeners();
            cardSelectButton.onClick.AddListener(() =>
            {
                controller.ViewTournamentDetail(detail.id, detail.banner_image, detail.format_type);
            });
        }

        if (downloadAssetButton != null)
        {
            // When this synchronous check passes, the button keeps its current visibility until
            // the coroutine decides; otherwise it is hidden at once.
            if (IsAvailableForDownload(detail))
            {
                StartCoroutine(CheckTournamentVersionAsync(detail, downloadAssetButton));
            }
            else
            {
                downloadAssetButton.gameObject.SetActive(false);
            }
        }

        if (registeredCountText != null)
        {
            // Priority to register_count from API payload!
            int count = detail.register_count;
            // Any format_type other than exactly "solo" gets team wording, and only counts above
            // one are plural. For example, 1 or 0 solo gives "Player", while 3 in any other format
            // gives "Teams".
            string suffix = detail.format_type == "solo" ? (count > 1 ? "Players" : "Player") : (count > 1 ? "Teams" : "Team");
            registeredCountText.text = $"<color=#FFFFFF>{count}</color> " + $"<color=#00FF66>{suffix}</color> " + $"<color=#808080>Registered</color>";
        }

        // Banner Image Downloading (Async)
        if (bannerImage != null)
        {
            bannerImage.enabled = true;
            // GetChild(0) requires the banner to have at least one child; that child is hidden in
            // both branches.
            bannerImage.transform.GetChild(0).gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(detail.banner_image))
            {
                if (ImageDownloader.Instance != null)
                {
                    // The image is already enabled at this point, even when no downloader exists
                    // and nothing is fetched.
                    ImageDownloader.Instance.DownloadImage(detail.banner_image, bannerImage, null);
                    
                }
            }
            else
            {
                // Hide banner properly if empty URL string passed
                bannerImage.enabled = false;
                bannerImage.transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        if (prizeText != null)
        {
            // UpdatePrize writes to prizeText without its own null check, so this guard is its
            // precondition.
            UpdatePrize(detail.first_prize);
        }

        if (dateImage != null)
        {
            // Disable the date image
            dateImage.enabled = false;

            // A null start time becomes an empty string, so ParseServerDate receives "" rather
            // than null.
            string rawDate = detail.start_datetime != null ? detail.start_datetime.Trim() : "";
            DateTime localDate = controller.ParseServerDate(rawDate);
            // DateTime.MinValue is taken as the failure marker from ParseServerDate.
            if (localDate != DateTime.MinValue)
            {
                if (dateMonthText != null)
                {
                    // Formats use the current culture. The month is upper-cased, the day has two
                    // digits, and dateText combines month, day and year.
                    dateMonthText.text = localDate.ToString("MMM").ToUpper();
                }
                if (dateDayText != null)
                {
                    dateDayText.text = localDate.ToString("dd");
                }
                if (dateText != null)
                {
                    dateText.text = localDate.ToString("MMM dd yyyy").ToUpper();
                }
            }
            else
            {
                Debug.LogError("Failed to parse date: " + rawDate);

                // Hide date image properly if date parsing fails
                dateImage.enabled = false;
                // On failure, the month and day texts and the image's first child are hidden,
                // while dateText keeps whatever it showed before.
                dateImage.transform.GetChild(0).gameObject.SetActive(false);

                if (dateMonthText != null)
                {
                    dateMonthText.gameObject.SetActive(false);
                }
                if (dateDayText != null)
                {
                    dateDayText.gameObject.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Can be called on its own to replace the prize text; it assumes prizeText is assigned.
    /// </summary>
    public void UpdatePrize(string prize)
    {
        if (notoSansFont != null)
        {
            prizeText.font = notoSansFont;
            prizeText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");

        }
        prizeText.text = prize;
        // ForceMeshUpdate regenerates the text mesh immediately, so the new font and text apply
        // without waiting for TextMeshPro's own update.
        prizeText.ForceMeshUpdate();
    }

    /// <summary>
    /// Returns true only when all three conditions hold: the tournament is in the dashboard's live
    /// matches or has a TournamentLiveMatchCache record, the registration status is approved, and
    /// the end time is still ahead. A null record returns false.
    /// </summary>
    private bool IsAvailableForDownload(DashboardUpcomingtournamentsListData tournamentData)
    {
        if (tournamentData == null)
        {
            return false;
        }
        // The status is trimmed and lower-cased, so " Approved " counts; null or empty becomes ""
        // and fails.
        bool isApproved = (string.IsNullOrEmpty(tournamentData.player_register_status) ? "" : tournamentData.player_register_status.Trim().ToLower()) == "approved";

        bool hasNotEnded = false;
        // An empty end_datetime leaves hasNotEnded false, which makes the tournament unavailable.
        if (!string.IsNullOrEmpty(tournamentData.end_datetime))
        {
            DateTime endUtc = controller.ParseServerDate(tournamentData.end_datetime);
            hasNotEnded = DateTime.Now < endUtc;
        }

        bool onDashboard = GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null
            && GameData.Instance.getDashboardListingDetails.data.live_tournament_matches.Exists(
                x => x != null && x.tournament_id == tournamentData.id);

        bool onMultiplayerSchedule = TournamentLiveMatchCache.HasAnyRecord(tournamentData.id);

        return (onDashboard || onMultiplayerSchedule) && isApproved && hasNotEnded;
    }

    /// <summary>
    /// Dashboard live_tournament_matches uses track_id/track_version; tournament-details
    /// may send track.id/track.version — merge both so DB checks match GameSessionManager.
    /// </summary>
    private (string trackId, string trackVersion) ResolveTrackIdAndVersion(DashboardUpcomingtournamentsListData tournamentData)
    {
        DashboardLiveTournamentMatchData dashboardMatch = null;
        if (GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null)
        {
            dashboardMatch = GameData.Instance.getDashboardListingDetails.data.live_tournament_matches.Find(
                x => x != null && x.tournament_id == tournamentData.id);
        }

        if (dashboardMatch != null)
        {
            if (!string.IsNullOrEmpty(dashboardMatch.end_at))
            {
                // The cache entry is refreshed only when the dashboard match carries an end_at,
                // which is parsed to UTC.
                TournamentLiveMatchCache.Remember(
                    tournamentData.id,
                    dashboardMatch.track_id,
                    dashboardMatch.track_version,
                    TournamentTimeFormatter.ParseIsoToUtc(dashboardMatch.end_at));
            }

            return (dashboardMatch.track_id, dashboardMatch.track_version);
        }

        // With no dashboard match, a cached track takes precedence over the record's own track
        // fields. If the record's track is null, both values come back null.
        if (TournamentLiveMatchCache.TryGetTrack(tournamentData.id, out string cachedId, out string cachedVersion))
        {
            return (cachedId, cachedVersion);
        }

        return (tournamentData.track?.id, tournamentData.track?.version);
    }

    private IEnumerator CheckTournamentVersionAsync(DashboardUpcomingtournamentsListData tournamentData, Button downloadBtn)
    {
        // Starts as false, so unless the callback reports true, the tournament is treated as not
        // up to date.
        bool isUpToDate = false;
        string tournamentID = tournamentData.id;
        string serverVersion = tournamentData.tournament_version;
        (string trackID, string trackVersion) = ResolveTrackIdAndVersion(tournamentData);

        // Waits for the database check to finish; its callback supplies isUpToDate.
        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(tournamentID, serverVersion, trackID, trackVersion, (result) =>
        {
            isUpToDate = result;
        });

        if (downloadBtn != null)
        {
            downloadBtn.onClick.RemoveAllListeners();

            // Availability is checked again after the wait, because dashboard data, the cache or
            // the clock may have changed while the check ran.
            bool isAvailable = IsAvailableForDownload(tournamentData);

            if (isUpToDate || !isAvailable)
            {
                // DB node matches server version (or not available to download) -> Hide button
                downloadBtn.gameObject.SetActive(false);
            }
            else
            {
                // Outdated -> Show button and clear listeners
                downloadBtn.gameObject.SetActive(true);

                downloadBtn.onClick.AddListener(() =>
                {
                    // The handler uses the ids and versions captured before the wait, not values
                    // re-read at click time.
                    OnDownloadAssetButtonClicked(tournamentID, serverVersion, trackID, trackVersion);
                });
            }
        }
    }

    private void OnDownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        // Session fields are filled before the download screen is pushed. The free-play id and
        // version are blanked, so only the tournament and track identify the download.
        GameSessionManager.Instance.downloadAssetNavigationSource = "Dashboard";
        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;
        
        GameSessionManager.Instance.tournamentID = tournamentID;

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }
}
