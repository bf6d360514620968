/*
 * Fills a tournament check-in screen from the participant details held in GameData: the current
 * player's profile, car, driver and country flag, the tournament's dates and counts, and a
 * scrolling list of participant cells. OnEnable requests the participant listing and subscribes to
 * the match-start event. The three public Load methods each read
 * GameData.Instance.getParticipantDetailsV2.data, so that data must already be filled when they
 * run. After the list is built, a coroutine forces the scroll layout to recompute. For a player
 * who is not a spectator, a second participants request is made, and its callback waits eight
 * seconds and then starts the Photon connection. Date strings from the data are parsed as UTC and
 * shown in the device's local time.
 */
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentCheckInController : MonoBehaviour
{
    [Header("Navigation Settings")]
    private const NavigationDirector.UIPopup MENU_POPUP = NavigationDirector.UIPopup.menuPopup;
    /// <summary>
    /// Sprite put into playerProfileImage when the current participant has no avatar URL.
    /// </summary>
    public Sprite defaultProfileImage;

    [Header("Country Flags")]
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();
    [Header("Profile Cell")]
    public Image playerProfileImage;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI playerTeamNameText;
    public Image carImage;
    public TextMeshProUGUI carNameText;
    public TextMeshProUGUI carYearText;
    public Image driverImage;
    public TextMeshProUGUI driverNameText;
    public TextMeshProUGUI driverAgeText;

    [Header("Copy Player ID")]
    public TextMeshProUGUI playerDisplayIdText;
    public GameObject copyToastObject;

    [Header("Country")]
    public Image countryFlagImage;
    /// <summary>
    /// Receives the country abbreviation; the full country name is used only to find the flag
    /// sprite.
    /// </summary>
    public TextMeshProUGUI countryNameText;

    [Header("Participant List")]
    public Transform participantContentParent;
    public GameObject participantCellPrefab;

    [Header("Tournament Cell")]
    public Image tournamentImage;
    public TextMeshProUGUI tournamentNameText;
    public TextMeshProUGUI startDateText;
    public TextMeshProUGUI endDateText;
    public TextMeshProUGUI startTimeText;
    public TextMeshProUGUI participantsCountText;
    public TextMeshProUGUI checkInCloseTimeText;
    /// <summary>
    /// Its preferredHeight is computed in LoadParticipantsFromGameData from the row height, header
    /// height and spacing fields below.
    /// </summary>
    public LayoutElement playersScrollLayoutElement;

    [Header("Check In Button")]
    public Button checkInButton;
    public GameObject checkInButtonObject;

    [Header("Timer Section")]
    public TextMeshProUGUI timerStatusText;

    [Header("Runtime Layout Refresh Fix")]
    public ScrollRect mainScrollRect;
    public RectTransform mainContentRect;
    public ContentSizeFitter mainContentSizeFitter;
    public VerticalLayoutGroup mainContentVerticalLayoutGroup;

    /// <summary>
    /// These feed the list height, calculated as header + count × row + (count − 1) × spacing.
    /// </summary>
    public float playerRowHeight = 80f;
    public float playersHeaderHeight = 35f;
    public float playerSpacing = 8f;
    /// <summary>
    /// Turned on or off depending on whether the current participant's team name is blank.
    /// </summary>
    public GameObject teamNameParent;
    /// <summary>
    /// StartPhotonConnectDelay calls Connect on this after its wait.
    /// </summary>
    public PhotonLobbyManager photonLobbyManager;

    private void OnEnable()
    {
        // Hides and clears the flag on every enable, so a flag from an earlier visit does not show
        // before the profile data is loaded again.
        if (countryFlagImage != null)
        {
            countryFlagImage.enabled = false;
            countryFlagImage.sprite = null;
        }

        if (copyToastObject != null)
        {
            copyToastObject.SetActive(false);
        }

        // Requests the participant listing each time the screen opens; the Load methods below read
        // the GameData that this listing is expected to fill.
        GetParticipantsListAPIController.Instance.APIforGetParticipantsListing(null, true, false);
        if (MatchTimerManager.Instance != null)
        {
            // Removing the handler before adding it keeps exactly one subscription, even if the
            // screen is enabled several times without OnDisable running between them.
            MatchTimerManager.Instance.OnMatchStarted -= OnMatchStarted;
            MatchTimerManager.Instance.OnMatchStarted += OnMatchStarted;
        }
    }

    private void OnDisable()
    {
        if (MatchTimerManager.Instance != null)
        {
            // Unsubscribing here stops the timer manager from calling back into a hidden screen.
            MatchTimerManager.Instance.OnMatchStarted -= OnMatchStarted;
        }
    }

    /// <summary>
    /// Runs from the timer event and also from LoadTournamentCellFromGameData when the match has
    /// already started. Nothing in this class resets the text after it has been set.
    /// </summary>
    private void OnMatchStarted()
    {
        Debug.Log("Match Started → Showing MATCH STARTED text");

        if (timerStatusText != null)
        {
            timerStatusText.text = "MATCH STARTED";
        }
    }

    /// <summary>
    /// Finds the logged-in player among the participants and fills the name, ID, team, country,
    /// avatar, car and driver widgets. Each missing nested object or empty value blanks or disables
    /// only its own widget.
    /// </summary>
    public void LoadProfileCellFromGameData()
    {
        var participantData = GameData.Instance.getParticipantDetailsV2?.data;

        if (participantData == null || participantData.participants == null || participantData.participants.Count == 0)
        {
            Debug.Log("No participants found for profile cell");
            return;
        }

        // The first participant whose player_id equals this session user ID is used; any later
        // duplicate is ignored.
        string currentPlayerID = GameSessionManager.Instance.userID;

        GameData.GetParticipantList currentParticipant = null;

        for (int i = 0; i < participantData.participants.Count; i++)
        {
            if (participantData.participants[i] != null && participantData.participants[i].player_id == currentPlayerID)
            {
                currentParticipant = participantData.participants[i];
                break;
            }
        }

        // When the user is not in the list, the method returns early and every profile widget
        // keeps what it showed before.
        if (currentParticipant == null)
        {
            Debug.Log("Current user participant not found");
            return;
        }

        if (playerNameText != null)
        {
            playerNameText.text = currentParticipant.player_name ?? "";
        }

        if (playerDisplayIdText != null)
        {
            playerDisplayIdText.text = currentParticipant.player_display_id ?? "";
        }
       string teamName = currentParticipant.team_name ?? "";

        // Whitespace-only team names count as no team, so the whole team row is hidden instead of
        // showing an empty label.
        if (string.IsNullOrWhiteSpace(teamName))
        {
            teamNameParent.SetActive(false);
        }
        else
        {
            teamNameParent.SetActive(true);
            playerTeamNameText.text = teamName;
        }

        // Null and empty both become "", so the blank check below handles a missing country the
        // same way as an empty one.
        string countryName = !string.IsNullOrEmpty(currentParticipant.country_name)
        ? currentParticipant.country_name
        : "";

        string countryAcronym = !string.IsNullOrEmpty(currentParticipant.abbreviation)
        ? currentParticipant.abbreviation
        : "";

        Debug.Log("UI COUNTRY NAME FROM GAMEDATA => " + countryName);
        Debug.Log("COUNTRY FLAG LIST COUNT => " + countryFlagList.Count);

        if (countryNameText != null)
        {
            countryNameText.text = countryAcronym; // Set country name text
        }
        if (countryFlagImage != null)
        {
            if (string.IsNullOrWhiteSpace(countryName))
            {
                countryFlagImage.enabled = false; // Disable image if country name is empty
            }
            else
            {
                // The lookup uses the full country name, so the name in the data must match a
                // countryFlagList entry apart from case and surrounding spaces.
                Sprite flag = GetCountryFlag(countryName); // Get the flag

                if (flag != null)
                {
                    countryFlagImage.sprite = flag;
                    countryFlagImage.color = Color.white;   // Force visible color
                    countryFlagImage.enabled = true;
                    Debug.Log("COUNTRY FLAG LOADED => " + countryName);
                }
                else
                {
                    countryFlagImage.enabled = false;
                    Debug.LogError("COUNTRY FLAG NOT FOUND => " + countryName);
                }
            }
        }

        // Profile Image
        if (playerProfileImage != null)
        {
            // With a URL, the Image is enabled and the download is handed to ImageDownloader if
            // one exists; without a downloader, the Image keeps its current sprite.
            if (!string.IsNullOrEmpty(currentParticipant.avatar_url))
            {
                playerProfileImage.enabled = true;
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(
                        currentParticipant.avatar_url,
                        playerProfileImage
                    );
                }
            }
            else
            {
                // This branch swaps the sprite but does not change the Image's enabled state.
                playerProfileImage.sprite = defaultProfileImage;
            }
        }

        // Car Details
        if (currentParticipant.selected_car != null)
        {
            if (carNameText != null)
            {
                carNameText.text =
                    currentParticipant.selected_car.car_name ?? "";
            }

            if (carYearText != null)
            {
                // A year with no value shows an empty label instead of a placeholder number.
                carYearText.text =
                    currentParticipant.selected_car.year.HasValue
                    ? currentParticipant.selected_car.year.ToString()
                    : "";
            }

            if (carImage != null)
            {
                if (!string.IsNullOrEmpty(
                    currentParticipant.selected_car.thumbnail))
                {
                    carImage.enabled = true;
                    if (ImageDownloader.Instance != null)
                    {
                        ImageDownloader.Instance.DownloadImage(
                            currentParticipant.selected_car.thumbnail,
                            carImage
                        );
                    }
                }
                else
                {
                    carImage.enabled = false;
                }
            }
        }
        else
        {
            if (carNameText != null)
            {
                carNameText.text = "";
            }

            if (carYearText != null)
            {
                carYearText.text = "";
            }

            if (carImage != null)
            {
                carImage.enabled = false;
            }
        }

        // Driver Details
        if (currentParticipant.driver != null)
        {
            if (driverNameText != null)
            {
                driverNameText.text =
                    currentParticipant.driver.driver_name ?? "";
            }

            if (driverAgeText != null)
            {
                // For example, an age of 27 is shown as "AGE : 27".
                driverAgeText.text =
                    currentParticipant.driver.age.HasValue
                    ? "AGE : " + currentParticipant.driver.age.ToString()
                    : "";
            }

            if (driverImage != null)
            {
                if (!string.IsNullOrEmpty(
                    currentParticipant.driver.preview_image))
                {
                    driverImage.enabled = true;
                    if (ImageDownloader.Instance != null)
                    {
                        ImageDownloader.Instance.DownloadImage(
                            currentParticipant.driver.preview_image,
                            driverImage
                        );
                    }
                }
                else
                {
                    driverImage.enabled = false;
                }

            }
        }
        else
        {
            if (driverNameText != null)
            {
                driverNameText.text = "";
            }

            if (driverAgeText != null)
            {
                driverAgeText.text = "";
            }

            if (driverImage != null)
            {
                driverImage.enabled = false;
            }
        }
    }

    /// <summary>
    /// Ignores the click when the label is blank or whitespace, so no empty copy and no toast
    /// happen.
    /// </summary>
    public void OnClickCopyPlayerID()
    {
        if (playerDisplayIdText == null ||
            string.IsNullOrWhiteSpace(playerDisplayIdText.text))
        {
            return;
        }

        Debug.Log("Copy button clicked");

        // Writes to the system clipboard through Unity's GUIUtility.
        GUIUtility.systemCopyBuffer = playerDisplayIdText.text;

        Debug.Log("Player ID Copied : " + playerDisplayIdText.text);

        StartCoroutine(ShowCopyToast());
    }

    bool ShouldShowCustomToast()
    {
        RuntimePlatform platform = Application.platform;

        return true;
    
    }

    /// <summary>
    /// Shows the toast for two seconds of scaled game time and then hides it; it stops at once when
    /// no toast object is assigned.
    /// </summary>
    IEnumerator ShowCopyToast()
    {
        if (copyToastObject == null)
            yield break;

        copyToastObject.SetActive(true);

        yield return new WaitForSeconds(2f);

        copyToastObject.SetActive(false);
    }
   
    /// <summary>
    /// Forces the scroll content to recompute its size after the participant cells change, then
    /// scrolls back to the top. The order is: wait, toggle the layout components, nudge the size,
    /// rebuild, snap.
    /// </summary>
    IEnumerator RefreshScrollLayoutRuntime()
    {
        // Wait for Unity UI calculations first
        yield return null;
        // Waiting past this frame lets Unity remove the old cells, since Destroy only takes effect
        // at the end of the frame, before any sizes are measured.
        yield return new WaitForEndOfFrame();

        // Disable ContentSizeFitter if assigned
        if (mainContentSizeFitter != null)
        {
            // Turning the fitter off for one frame and back on makes it calculate the content size
            // again from the new children.
            mainContentSizeFitter.enabled = false;
            yield return null;
            mainContentSizeFitter.enabled = true;
        }

        // Disable Vertical Layout Group if assigned
        if (mainContentVerticalLayoutGroup != null)
        {
            mainContentVerticalLayoutGroup.enabled = false;
            yield return null;
            mainContentVerticalLayoutGroup.enabled = true;
        }

        // Tiny RectTransform refresh
        if (mainContentRect != null)
        {
            // Growing the height by one unit for a frame and then restoring it marks the rect as
            // changed, so its layout is rebuilt.
            Vector2 size = mainContentRect.sizeDelta;

            mainContentRect.sizeDelta =
                new Vector2(size.x, size.y + 1f);

            yield return null;

            mainContentRect.sizeDelta = size;
        }

        // Force Canvas updates
        Canvas.ForceUpdateCanvases();

        // Rebuild layout
        if (mainContentRect != null)
        {
            // Rebuilds the content and its child layouts at once, between two canvas updates, so
            // the scroll rect reads final sizes.
            LayoutRebuilder.ForceRebuildLayoutImmediate(mainContentRect);
        }

        Canvas.ForceUpdateCanvases();

        // Snap scroll to top
        if (mainScrollRect != null)
        {
            // In a ScrollRect, a vertical normalized position of 1 is the top; StopMovement clears
            // any leftover scrolling speed so the view stays there.
            mainScrollRect.verticalNormalizedPosition = 1f;
            mainScrollRect.StopMovement();
        }

        Debug.Log("✅ Runtime scroll layout refreshed");
    }
    /// <summary>
    /// Returns null for an empty name or when no entry matches; the caller then hides the flag.
    /// </summary>
    private Sprite GetCountryFlag(string countryName)
    {
        if (string.IsNullOrEmpty(countryName))
        {
            return null;
        }

        // The name is trimmed and lowercased on both sides, so " India " and "india" find the same
        // entry.
        string cleanCountry = countryName.Trim().ToLower();

        foreach (var item in countryFlagList)
        {
            Debug.Log("CHECK FLAG LIST COUNTRY => " + item.countryName);

            if (
                item != null &&
                !string.IsNullOrEmpty(item.countryName) &&
                item.countryName.Trim().ToLower() == cleanCountry
            )
            {
                return item.countryFlag;
            }
        }

        return null;
    }
    /// <summary>
    /// Fills the tournament card from the same GameData object as the profile and list. Start and
    /// end dates are handled separately, and each can fail on its own.
    /// </summary>
    public void LoadTournamentCellFromGameData()
    {
        var tournamentData = GameData.Instance.getParticipantDetailsV2?.data;

        if (tournamentData == null)
        {
            Debug.Log("Tournament data is null");
            return;
        }

        if (tournamentNameText != null)
            tournamentNameText.text = tournamentData.tournament_name ?? "";

        // START DATE
        DateTime startLocal;
        // This call only produces a log line; the conversion is run again in the if below, which
        // is what sets startLocal.
        Debug.Log("TryConvertUtcToLocal : " + TryConvertUtcToLocal(
            tournamentData.start_at,
            out startLocal
        ));
        Debug.Log("data.start_at : " + tournamentData.start_at);
        if (
            TryConvertUtcToLocal(tournamentData.start_at, out startLocal)
        )
        {
            Debug.Log("data.start_at : " + tournamentData.start_at);
            Debug.Log("startLocal : " + startLocal.ToString("dd MMM, yyyy"));
            if (startDateText != null)
            {
                startDateText.text =
                    startLocal.ToString("dd MMM, yyyy");
            }

            if (startTimeText != null)
            {
                startTimeText.text =
                    startLocal.ToString("hh:mm tt");
            }

            // CHECK-IN CLOSE TIME
            if (checkInCloseTimeText != null)
            {
                // The close time is the start time plus the buffer in minutes. For example, a
                // 10:00 AM start with a buffer of 15 shows 10:15 AM; with no buffer it shows the
                // start time itself.
                int buffer =
                    tournamentData.check_in_buffer.HasValue
                    ? tournamentData.check_in_buffer.Value
                    : 0;

                DateTime checkInClose =
                    startLocal.AddMinutes(buffer);

                checkInCloseTimeText.text =
                    checkInClose.ToString("hh:mm tt");
            }

            // Catches up on a start that happened before this card loaded, since the event
            // subscription only reports starts that happen after OnEnable.
            if (MatchTimerManager.Instance != null && MatchTimerManager.Instance.IsMatchStarted)
            {
                OnMatchStarted();
            }
        }
        else
        {
            Debug.Log("Start Date Else Part");

            if (startDateText != null)
            {
                startDateText.text = "";
            }

            if (startTimeText != null)
            {
                startTimeText.text = "";
            }
        }

        // END DATE
        DateTime endLocal;

        Debug.Log("END_AT RAW VALUE => " + tournamentData.end_at);

        // If the end date can't be parsed, the raw end_at string is shown instead of a blank; this
        // differs from the start date, which is cleared.
        if (
            TryConvertUtcToLocal(tournamentData.end_at, out endLocal)
        )
        {
            Debug.Log(
                "END DATE PARSED => " +
                endLocal.ToString("dd MMM, yyyy")
            );

            if (endDateText != null)
            {
                endDateText.text =
                    endLocal.ToString("dd MMM, yyyy");
            }
        }
        else
        {
            Debug.LogError(
                "END DATE PARSE FAILED => " +
                tournamentData.end_at
            );

            if (endDateText != null)
            {
                endDateText.text =
                    tournamentData.end_at ?? "";
            }
        }
        // PARTICIPANTS COUNT
        if (participantsCountText != null)
        {
            // Shows the number of participants from the data, not the number of cells built in the
            // list.
            participantsCountText.text =
                tournamentData.no_of_participants.HasValue
                ? tournamentData.no_of_participants.ToString()
                : "";
        }

        // THUMBNAIL
        if (tournamentImage != null)
        {
            // An empty thumbnail URL hides the image, so no old or default picture is shown in its
            // place.
            if (!string.IsNullOrEmpty(tournamentData.thumbnail_url))
            {
                tournamentImage.enabled = true;
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(
                        tournamentData.thumbnail_url,
                        tournamentImage
                    );
                }
            }
            else
            {
                tournamentImage.enabled = false;
            }

        }

    }
    /// <summary>
    /// Returns true and a local time when the string parses; otherwise it returns false and
    /// localDateTime stays DateTime.MinValue. A value with no zone marker is treated as UTC.
    /// </summary>
    bool TryConvertUtcToLocal(
    string utcDateTime,
    out DateTime localDateTime
)
    {
        localDateTime = DateTime.MinValue;

        if (string.IsNullOrEmpty(utcDateTime))
            return false;

        // TryParseExact tries these patterns in the order they are listed, so an ambiguous value
        // such as 03/04 with a time matches the month-first pattern before the day-first one.
        string[] formats =
        {
        "yyyy-MM-ddTHH:mm:ss.fffZ",
        "yyyy-MM-ddTHH:mm:ssZ",

        // US Format
        "MM/dd/yyyy HH:mm:ss",
        "M/d/yyyy HH:mm:ss",

        // Indian Format
        "dd/MM/yyyy HH:mm:ss",
        "d/M/yyyy HH:mm:ss"
    };

        DateTime utcParsed;

        // Exact format parse
        if (
            DateTime.TryParseExact(
                utcDateTime,
                formats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal |
                DateTimeStyles.AdjustToUniversal,
                out utcParsed
            )
        )
        {
            // AdjustToUniversal gives a UTC-kind value, so ToLocalTime shifts it by the device's
            // offset; for example, 14:30 UTC becomes 08:00 PM on a device at UTC+5:30.
            localDateTime = utcParsed.ToLocalTime();
            return true;
        }

        // Fallback parser
        if (
            DateTime.TryParse(
                utcDateTime,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal |
                DateTimeStyles.AdjustToUniversal,
                out utcParsed
            )
        )
        {
            // The looser invariant-culture parse accepts other layouts, such as ISO strings with a
            // different number of fraction digits, under the same UTC rules.
            localDateTime = utcParsed.ToLocalTime();
            return true;
        }

        return false;
    }
    public void OnClickBack()
    {
        if (NavigationDirector.Instance != null)
        {
            // Does nothing when no NavigationDirector exists.
            NavigationDirector.Instance.GoBack();
        }
    }

    /// <summary>
    /// Logs and goes back through NavigationDirector, the same navigation as OnClickBack.
    /// </summary>
    public void OnClickCheckIn()
    {
        Debug.Log("Player Checked In Successfully!");

        // After check-in → go back
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    public void OnClickMenu()
    {
        if (NavigationDirector.Instance != null)
        {
            // Opens the same popup value that MENU_POPUP holds.
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
        }
    }
    /// <summary>
    /// Rebuilds the participant cells, stores the track and lap count for the session, sizes the
    /// list, and for non-spectators starts the request, delay and Photon connect chain.
    /// </summary>
    public void LoadParticipantsFromGameData()
    {
        // CLEAR OLD CELLS
        foreach (Transform child in participantContentParent)
        {
            // Destroy takes effect at the end of the frame, so the old cells stay as children
            // while the new ones are added after them; RefreshScrollLayoutRuntime waits for them
            // to be removed.
            Destroy(child.gameObject);
        }

        var participantData =
            GameData.Instance.getParticipantDetailsV2?.data;

        if (participantData == null ||
            participantData.participants == null ||
            participantData.participants.Count == 0)
        {
            Debug.Log("No participants found");
            return;
        }

        for (int i = 0; i < participantData.participants.Count; i++)
        {
            var participant = participantData.participants[i];

            GameObject cell =
                Instantiate(
                    participantCellPrefab,
                    participantContentParent
                );

            ParticipantCellUI cellUI =
                cell.GetComponent<ParticipantCellUI>();

            if (cellUI != null)
            {
                // Cells get 1-based positions in data order; for example, the third participant is
                // shown as 3.
                cellUI.SetData(participant, i + 1);
            }
        }
        GameSessionManager.Instance.track = GameData.Instance.getParticipantDetailsV2.data.track_name;
        // A null lap count becomes 1.
        GameSessionManager.Instance.lapCount = GameData.Instance.getParticipantDetailsV2.data.no_of_laps ?? 1; // Set lap count, default to 1

        // ===============================
        // DYNAMIC PLAYERS SCROLLVIEW HEIGHT
        // ===============================

        if (playersScrollLayoutElement != null)
        {
            int participantCount =
                participantData.participants.Count;

            // For example, 5 participants give 35 + 5 × 80 + 4 × 8 = 467. An empty list returned
            // earlier, so the spacing count never goes negative.
            float dynamicHeight =

                // Header Height
                playersHeaderHeight

                +

                // All Cell Heights
                (participantCount * playerRowHeight)

                +

                // Total Spacing
                ((participantCount - 1) * playerSpacing);

            playersScrollLayoutElement.preferredHeight =
                dynamicHeight;
        }
        StartCoroutine(RefreshScrollLayoutRuntime());

        if (!GameSessionManager.Instance.isSpectator)
        {
            // Spectators skip this request, so they never reach the Photon connect below.
            GetParticipantsAPI.Instance.APIforGetParticipants(GameSessionManager.Instance.matchID, (success) =>
            {
                Debug.Log($"[API Callback] API Finished. Result: {success}. Calling CheckAndForceStartAPI...");
                // The callback may arrive after the screen is destroyed or hidden; the checks stop
                // StartCoroutine from being called on an object that can't run it.
                if (this != null && isActiveAndEnabled)
                {
                    StartCoroutine(StartPhotonConnectDelay());
                }

            }, false);
        }
    }
    /// <summary>
    /// Waits eight seconds of scaled time, turns on the loading indicators, then connects.
    /// Deactivating this GameObject during the wait stops the coroutine, and Connect is never
    /// called.
    /// </summary>
    IEnumerator StartPhotonConnectDelay()
    {
        Debug.Log("⏳ Waiting 8 Seconds Before Photon Connect");

        yield return new WaitForSeconds(8f);

        Debug.Log("🌐 Connecting To Photon");
        // The loading flag and bar are set before Connect, so the loading state is visible while
        // the connection starts.
        GameSessionManager.Instance.isLoadingTextOn = true;
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetRejoinLoadingBar(true);
        }
        // START CONNECTION
        photonLobbyManager.Connect();
    }
}
