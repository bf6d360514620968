/*
 * Fills one tournament card on the dashboard from a listing entry and wires its buttons to the
 * dashboard controller passed in. Populate writes text, banner, prize and date, and guards each
 * reference so that an unassigned Inspector field is skipped. The download button starts a
 * coroutine only when IsAvailableForDownload allows it. That coroutine picks a track id and
 * version, asks DatabaseManager whether the local copy is current, and then shows or hides the
 * button. A click copies the tournament and track values into GameSessionManager and pushes the
 * download screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollegeTournamentBannerCardUI : MonoBehaviour
{
    [Header("Explicit Element Reference Fields")]
    [SerializeField] TextMeshProUGUI tournamentNameText;
    [SerializeField] TextMeshProUGUI descriptionText;
    [SerializeField] Image bannerImage;
    [SerializeField] Image dateImage;
    [SerializeField] TextMeshProUGUI dateMonthText;
    [SerializeField] TextMeshProUGUI dateDayText;
    [SerializeField] TextMeshProUGUI dateText;

    [Header("Functional Layout Interaction Buttons")]
    [SerializeField] Button viewDetailsButton;
    [SerializeField] Button downloadAssetButton;
    [SerializeField] Button cardSelectButton;
    [SerializeField] TextMeshProUGUI prizeText;
    /// <summary>
    /// Applied to prizeText in UpdatePrize. When it is null, the prize keeps the font it already
    /// had and an error is logged.
    /// </summary>
    public TMP_FontAsset notoSansFont;
    /// <summary>
    /// Stored as a field because the click lambdas read it when a click happens, not when Populate
    /// runs.
    /// </summary>
    private DashBoardUIScript controller;

    /// <summary>
    /// Populates the tournament card UI using a standard array-based detail item model structure.
    /// </summary>
    public void Populate(GameData.CollegeTournamentsListData detail, DashBoardUIScript dashboardController)
    {
        // Set first, because the listeners added below and ParseServerDate further down both go
        // through this field.
        controller = dashboardController;

        // 1. Programmatic Safety Checks: Update Textual Content Fields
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
            // A reused card can be populated more than once. Without this clear, each call would
            // stack another listener and one click would open the detail view several times.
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

        // 2. Action Button Matrix: Sync Event States and Availability Visibility
        if (downloadAssetButton != null)
        {
            // Hide or show button based on programmatic logic constraint models
            bool availableForDownload = IsAvailableForDownload(detail);
            // The version-check coroutine runs only when the gate passes. Otherwise the button is
            // hidden right away and the database is never queried.
            if (availableForDownload)
            {
                StartCoroutine(CheckTournamentVersionAsync(detail, downloadAssetButton));
            }
            else
            {
                downloadAssetButton.gameObject.SetActive(false);
            }
        }

        // 3. Banner Image Processing
        if (bannerImage != null)
        {
            bannerImage.enabled = true;
            // Assumes the banner has at least one child. GetChild(0) throws if there is none.
            bannerImage.transform.GetChild(0).gameObject.SetActive(false);
            if (!string.IsNullOrEmpty(detail.banner_image))
            {
                if (ImageDownloader.Instance != null)
                {
                    // The download is skipped when no ImageDownloader instance exists. The image
                    // then stays enabled and shows whatever sprite it already had.
                    ImageDownloader.Instance.DownloadImage(detail.banner_image, bannerImage, null);
                }
            }
            else
            {
                // With no banner URL, the image component is disabled rather than left showing a
                // previous or default sprite.
                bannerImage.enabled = false;
                bannerImage.transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        if (prizeText != null)
        {
            // Called only after the null check above, because UpdatePrize uses prizeText without
            // checking it.
            UpdatePrize(detail.first_prize);
        }

        // 4. Date Logic
        if (dateImage != null)
        {
            dateImage.enabled = false;
            // ParseServerDate signals failure by returning DateTime.MinValue, which the next line
            // tests for.
            System.DateTime parsedTime = controller.ParseServerDate(detail.start_datetime);

            if (parsedTime != System.DateTime.MinValue)
            {
                if (dateMonthText != null)
                {
                    // MMM gives the culture's abbreviated month name, upper-cased here. The dd
                    // format pads day 7 to "07".
                    dateMonthText.text = parsedTime.ToString("MMM").ToUpper();
                }

                if (dateDayText != null)
                {
                    dateDayText.text = parsedTime.ToString("dd");
                }

                if (dateText != null)
                {
                    dateText.text = parsedTime.ToString("MMM dd yyyy").ToUpper();
                }
            }
            else
            {
                // On a failed parse, the month and day labels are hidden but dateText is not, so
                // it keeps its earlier text.
                Debug.LogError("Failed to parse date: " + detail.start_datetime);
                dateImage.enabled = false;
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
    public void UpdatePrize(string prize)
    {
        if (notoSansFont != null)
        {
            prizeText.font = notoSansFont;
            // The material is assigned along with the font so the text renders with this font's
            // atlas and not the old one.
            prizeText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
        }

        prizeText.text = prize;
        // Rebuilds the text mesh now, so layout reads the new size in this frame.
        prizeText.ForceMeshUpdate();
    }

    /// <summary>
    /// Business rule gate for asset downloads. Currently always returns false, so the
    /// download button stays hidden.
    /// </summary>
    private bool IsAvailableForDownload(GameData.CollegeTournamentsListData tournamentData)
    {
        return false;
    }

    /// <summary>
    /// Per-card track resolution priority order, applied per-tournament here since the
    /// Dashboard list contains multiple tournaments, each with its own track_id+version pair.
    ///
    /// 1. Dashboard live_tournament_matches entry for this tournament — the freshly-
    ///    fetched caller-PRESENT match list. Also feeds TournamentLiveMatchCache.
    /// 2. TournamentLiveMatchCache — fallback for tournaments that don't appear
    ///    in this payload.
    /// 3. The tournament's own `track` field from the listing payload —
    ///    last resort.
    /// </summary>
    private (string trackID, string trackVersion) ResolveTrackIdAndVersion(GameData.CollegeTournamentsListData tournamentData)
    {
        GameData.DashboardLiveTournamentMatchData liveMatch = null;
        // The null-conditional chain treats a missing listing, a missing data object or a missing
        // match list all as "no live match".
        if (GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null)
        {
            // Find returns the first entry whose tournament_id equals this card's id, skipping
            // null entries. Later duplicates are ignored.
            liveMatch = GameData.Instance.getDashboardListingDetails.data.live_tournament_matches
                .Find(x => x != null && x.tournament_id == tournamentData.id);
        }

        if (liveMatch != null)
        {
            // Refresh the shared cache with the live match's values.
            if (!string.IsNullOrEmpty(liveMatch.end_at))
            {
                TournamentLiveMatchCache.Remember(tournamentData.id, liveMatch.track_id, liveMatch.track_version, TournamentTimeFormatter.ParseIsoToUtc(liveMatch.end_at));
            }
            return (liveMatch.track_id, liveMatch.track_version);
        }

        if (TournamentLiveMatchCache.TryGetTrack(tournamentData.id, out string cachedTrackID, out string cachedTrackVersion))
        {
            return (cachedTrackID, cachedTrackVersion);
        }

        // Both values come back null when the listing entry has no track object.
        return (tournamentData.track?.id, tournamentData.track?.version);
    }
    /// <summary>
    /// Runs once per card as a Unity coroutine. Its result only changes the button's visibility and
    /// its click listener.
    /// </summary>
    private System.Collections.IEnumerator CheckTournamentVersionAsync(GameData.CollegeTournamentsListData tournamentData, Button downloadBtn)
    {
        bool isUpToDate = false;

        string tournamentID = tournamentData.id;
        string serverVersion = tournamentData.tournament_version;

        var (trackID, trackVersion) = ResolveTrackIdAndVersion(tournamentData);

        // Yielding the returned enumerator suspends this coroutine until the database check
        // finishes. isUpToDate stays false unless the callback sets it.
        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(tournamentID, serverVersion, trackID, trackVersion, (result) =>
        {
            isUpToDate = result;
        });
        // Make sure the button is assigned in the Inspector
        if (downloadBtn != null)
        {
            // Cleared before the decision, so a hidden button keeps no old download listener
            // either.
            downloadBtn.onClick.RemoveAllListeners();

            // Checked again after the wait so the gate decides the outcome even if the card was
            // visible for a while.
            bool availableForDownload = IsAvailableForDownload(tournamentData);

            if (isUpToDate || !availableForDownload)
            {
                downloadBtn.gameObject.SetActive(false);
                yield break;
            }
            else
            {
                downloadBtn.gameObject.SetActive(true);

                // Capture the current values so the listener closure doesn't reference
                // mutating local variables from the enclosing coroutine.
                downloadBtn.onClick.AddListener(() => OnDownloadAssetButtonClicked(tournamentID, serverVersion, trackID, trackVersion));
            }
        }
    }

    private void OnDownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        // Records that the download was started from the Dashboard, alongside the target ids
        // below.
        GameSessionManager.Instance.downloadAssetNavigationSource = "Dashboard";

        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;

        // Free-play fields are blanked so values left over from an earlier free-play download are
        // not combined with this tournament download.
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";

        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;

        GameSessionManager.Instance.tournamentID = tournamentID;

        // Session fields are written before the push, so when the screen changes they already hold
        // this card's values. Without a NavigationDirector, they are set but no screen opens.
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }
}
