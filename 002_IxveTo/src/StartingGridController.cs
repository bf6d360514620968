/*
 * Runs the starting-grid presentation before a race. WaitForRaceManagerAndPlay builds
 * gridPositions from one of three sources: generated test racers, the Race_Manager's positions in
 * non-online modes, or the Photon room's players filtered against the participant details.
 * PlayPresentation then walks that list two racers at a time; ShowPair fills the left and right
 * panels with ordinals, names and downloaded images, and adds both positions to a scrolling center
 * list whose names fade in afterwards. After the last pair, or at once when the list is empty, it
 * waits raceStartDelay and starts the race through Race_Manager. Start must run first, because the
 * scroll targets use the row height and content offset it caches.
 */
using IxveTo;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static IxveTo.Race_Manager;

public class StartingGridController : MonoBehaviour
{
    /// <summary>
    /// Looked up in Start and again in the single-player branch if still null; every race start
    /// call is skipped while it is null.
    /// </summary>
    IxveTo.Race_Manager raceManager;
    [Header("LEFT PANEL")]
    public TMP_Text leftPosText;
    public TMP_Text leftNameText;
    public Image leftDriverImage;
    public Image leftPlayerProfile;
    public CanvasGroup leftCanvas;

    [Header("RIGHT PANEL")]
    public TMP_Text rightPosText;
    public TMP_Text rightNameText;
    public Image rightDriverImage;
    public Image rightPlayerProfile;
    public CanvasGroup rightCanvas;

    [Header("Default Profiles")]
    public GameObject defaultProfileLeft;
    public GameObject defaultProfileRight;

    [Header("Default Images (Single Player / Bot Grid)")]
    public Sprite defaultDriverImageSprite;
    public Sprite defaultRealPlayerDriverImageSprite;
    public Sprite defaultProfileSprite;

    /// <summary>
    /// Set at the start of each WaitForRaceManagerAndPlay run and read by SetupPlayerUI to decide
    /// bot handling and which URL lookups to use.
    /// </summary>
    bool isSinglePlayerMode;

    [Header("Timing")]
    public float showTime = 3.5f;
    public float fadeTime = 0.6f;
    public float profileFadeTime = 0.8f;
    public float profileSlideDistance = 120f;
    /// <summary>
    /// Seconds waited after the last pair's hold, or straight away for an empty grid, before the
    /// race start call.
    /// </summary>
    private float raceStartDelay = 6f;
    /// <summary>
    /// Cleared and refilled on each run; index i is grid position i + 1, which ShowPair,
    /// UpdateCenterSlot and GetPlayerNameByPosition all rely on.
    /// </summary>
    List<IxveTo.Race_Manager.Racer_Position> gridPositions = new List<IxveTo.Race_Manager.Racer_Position>();

    // ---------------------------------------------------------
    // CENTER ANIMATION SETTINGS
    // ---------------------------------------------------------
    [Header("CENTER GRID")]
    public RectTransform centerContent;
    /// <summary>
    /// Row at index i shows position i + 1; there must be at least one row, since Start reads
    /// centerRows[0].
    /// </summary>
    public List<CenterGridRow> centerRows;
    public float centerFadeTime = 0.4f;
    public float centerScrollStep = 60f;

    // DEFAULT POSITION STORAGE
    float rowHeight = 0;
    /// <summary>
    /// Y offset of the content captured in Start before InitializeCenterGridBase moves it to zero;
    /// scroll targets are measured from this value.
    /// </summary>
    private float defaultContentY;

    [Header("DEBUG / TESTING")]
    public bool useTestPlayers = false;
    /// <summary>
    /// Number of generated racers; zero or less gives an empty grid, which waits raceStartDelay and
    /// then skips the race start because test mode is on.
    /// </summary>
    public int testPlayerCount = 20;

    [Header("Sync Settings")]
    public bool waitForImages = true;

    /// <summary>
    /// Reads the content offset and row height before InitializeCenterGridBase resets the list, so
    /// both values describe the list as laid out in the scene.
    /// </summary>
    void Start()
    {
        raceManager = FindFirstObjectByType<Race_Manager>();

        // SAVE DEFAULT POSITION
        defaultContentY = centerContent.anchoredPosition.y;
        // One row's height is used for every scroll step, so rows are expected to share this
        // height.
        rowHeight = centerRows[0].GetComponent<RectTransform>().rect.height;

        InitializeCenterGridBase();
    }
    /// <summary>
    /// Entry point for the presentation; each call starts a new run of WaitForRaceManagerAndPlay.
    /// </summary>
    public void InitializeDataForStartingGrid()
    {
        Debug.Log($"InitializeDataForStartingGrid");
        StartCoroutine(WaitForRaceManagerAndPlay());
    }
    // ---------------------------------------------------------
    #region DEBUG / TEST MODE
    // ---------------------------------------------------------

    private List<Racer_Position> GenerateTestPlayers()
    {
        List<Racer_Position> testGrid = new List<Racer_Position>();

        // Produces Racer_1 … Racer_N with an empty UserID; isSinglePlayerMode is false in test
        // mode, so these go through the participant URL lookups, which return nothing for an empty
        // ID.
        for (int i = 1; i <= testPlayerCount; i++)
        {
            Racer_Position rp = new Racer_Position();
            rp.Name = "Racer_" + i;
            rp.UserID = "";
            testGrid.Add(rp);
        }
        return testGrid;
    }

    // ---------------------------------------------------------
    #endregion

    IEnumerator WaitForRaceManagerAndPlay()
    {
        gridPositions.Clear();
        // Only the online branch fills this, so one UserID cannot take two grid slots.
        HashSet<string> addedUserIds = new HashSet<string>(); // Track added users to prevent duplicates
        // A missing GameSessionManager makes this false, which sends the run down the online
        // branch.
        isSinglePlayerMode =
            !useTestPlayers &&
            GameSessionManager.Instance != null &&
            GameSessionManager.Instance.currentGameMode != GameMode.PlayOnline;
        if (useTestPlayers)
        {
            gridPositions.AddRange(GenerateTestPlayers());
        }
        else if (isSinglePlayerMode)
        {
            // Single-player: use grid from RaceManager
            if (raceManager == null)
            {
                raceManager = FindFirstObjectByType<Race_Manager>();
            }

            // Polls every frame until the manager has finished its setup, so positions are
            // complete before they are copied.
            yield return new WaitUntil(() =>
                raceManager != null &&
                raceManager.isSetupComplete
            );

            // Grid order is the order of raceManager.positions at this moment.
            gridPositions.AddRange(raceManager.positions);
        }
        else
        {
            // Online Multiplayer: Construct grid from Photon Room properly
            yield return new WaitUntil(() => PhotonNetwork.InRoom);
            // Sorting by ActorNumber gives every client the same grid order regardless of how
            // PlayerList happens to be ordered.
            Player[] photonPlayers = PhotonNetwork.PlayerList;
            Array.Sort(photonPlayers, (p1, p2) => p1.ActorNumber.CompareTo(p2.ActorNumber));

            foreach (Player p in photonPlayers)
            {
                // 1. Check if Spectator via CustomProperties
                if (p.CustomProperties.ContainsKey("isSpectator") && (bool)p.CustomProperties["isSpectator"])
                {
                    continue; // Skip spectators
                }

                // With no GameData every player is skipped, which leaves an empty grid.
                if (GameData.Instance == null) continue;

                // 2. Check if Player exists in Participant Details AND get correct Name
                if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                {
                    // Only players whose UserId matches a participant's player_id get a slot; when
                    // the participant list itself is null, no branch adds the player, so the grid
                    // stays empty.
                    GameData.ParticipantData pData = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == p.UserId);

                    if (pData == null)
                    {
                        Debug.Log($"Skipping Photon Player (Not in participant list): {p.UserId}");
                        continue; // Skip players with mismatched IDs
                    }

                    if (addedUserIds.Contains(p.UserId))
                    {
                        Debug.LogWarning($"Detected duplicate player in Photon list, skipping: {p.UserId}");
                        continue;
                    }

                    addedUserIds.Add(p.UserId);

                    Racer_Position rp = new Racer_Position();
                    rp.UserID = p.UserId;

                    // Use the Display Name from Game Details (Spectator/Team List)
                    string validName = pData.player_name;
                    // For example, an empty player_name for actor 3 gives "Player 3".
                    if (string.IsNullOrEmpty(validName))
                    {
                        validName = "Player " + p.ActorNumber; // Fallback
                    }

                    rp.Name = validName;
                    gridPositions.Add(rp);
                }
            }
        }

        Debug.Log($"Starting Grid Initialized with {gridPositions.Count} unique players.");
        // An empty grid makes PlayPresentation skip the pairs and go straight to the race start.
        StartCoroutine(PlayPresentation());

    }

    /// <summary>
    /// Plays the pairs one after another; each ShowPair is awaited, so only one pair is on screen
    /// at a time.
    /// </summary>
    IEnumerator PlayPresentation()
    {
        // With no racers there are no pairs, so only the race start delay and the race start call
        // remain.
        if (gridPositions.Count == 0)
        {
            yield return new WaitForSeconds(raceStartDelay);
            if (!useTestPlayers && raceManager != null)
            {
                // Compete mode goes through the race start UI coroutine; every other mode,
                // including a null session manager, calls StartRaceSession directly.
                if (GameSessionManager.Instance != null && GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                {
                    raceManager.RaceStartUICouroutine();
                }
                else
                {
                    raceManager.StartRaceSession();
                }
            }
            yield break;
        }

        // Steps by two: five racers give pairs (1,2), (3,4) and (5, none), the last shown with the
        // right panel left as it was.
        for (int i = 0; i < gridPositions.Count; i += 2)
        {
            Racer_Position left = gridPositions[i];
            Racer_Position right = (i + 1 < gridPositions.Count)
                                    ? gridPositions[i + 1]
                                    : null;

            yield return StartCoroutine(ShowPair(left, right, i));
        }
    }

    /// <summary>
    /// baseIndex is the left racer's index in gridPositions, so the pair shows positions baseIndex
    /// + 1 and baseIndex + 2.
    /// </summary>
    IEnumerator ShowPair(
        Racer_Position leftPlayer,
        Racer_Position rightPlayer,
        int baseIndex)
    {

        // -------- Setup UI --------
        SetupPlayerUI(
            leftPlayer,
            leftPosText,
            leftNameText,
            leftDriverImage,
            leftPlayerProfile,
            defaultProfileLeft,
            baseIndex + 1,
            true
        );

        if (rightPlayer != null)
        {
            SetupPlayerUI(
                rightPlayer,
                rightPosText,
                rightNameText,
                rightDriverImage,
                rightPlayerProfile,
                defaultProfileRight,
                baseIndex + 2,
                false
            );
        }

        // -------- Center add row with number, but HIDE NAME --------

        UpdateCenterSlot(baseIndex + 1, leftPlayer.Name);

        if (rightPlayer != null)
        {
            // Both rows are activated with blank names here; the names only appear at the
            // FadeCenterName step further down.
            UpdateCenterSlot(baseIndex + 2, rightPlayer.Name);
        }

        // -------- Animate Entry --------
        StartCoroutine(FadeCanvasIn(leftCanvas));

        if (rightPlayer != null)
            StartCoroutine(FadeCanvasIn(rightCanvas));

        // The panel fades run on their own; this short wait only delays the start of the image
        // fades.
        yield return new WaitForSeconds(0.2f);

        // -------- Profile animation --------
        StartCoroutine(AnimateProfile(leftDriverImage));

        if (rightPlayer != null)
            StartCoroutine(AnimateProfile(rightDriverImage));

        // -------- Wait for Assets (Timeout: 2.0s) --------
        if (waitForImages)
        {
            // Waits frame by frame for up to two seconds for the driver sprites; after that the
            // pair carries on even without images.
            float imageWaitTimeout = 2.0f;
            while (imageWaitTimeout > 0f &&
                  (leftDriverImage.sprite == null || (rightPlayer != null && rightDriverImage.sprite == null)))
            {
                imageWaitTimeout -= Time.deltaTime;
                yield return null;
            }
        }

        // Small pause for visual comfort
        yield return new WaitForSeconds(0.2f);

        // -------- Fade NAME into center grid --------
        FadeCenterName(baseIndex + 1);

        // Names are re-read from gridPositions when they fade in, not taken from the value given
        // to UpdateCenterSlot.
        if (rightPlayer != null)
            FadeCenterName(baseIndex + 2);

        // Hold time with both panels and center names fully shown.
        yield return new WaitForSeconds(showTime);


        // -------- If last pair → start race early --------
        if (baseIndex + 2 >= gridPositions.Count)
        {
            // This is the last pair once baseIndex + 2 reaches the count: six racers end at
            // baseIndex 4 (6 ≥ 6), five at baseIndex 4 (6 ≥ 5). The method returns before the hide
            // step, so the last pair stays on screen until the race starts.
            yield return new WaitForSeconds(raceStartDelay);
            if (!useTestPlayers && raceManager != null)
            {
                if (GameSessionManager.Instance != null && GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                {
                    raceManager.RaceStartUICouroutine();
                }
                else
                {
                    raceManager.StartRaceSession();
                }
            }
            yield break;
        }

        // -------- Hide panels --------
        StartCoroutine(FadeCanvas(leftCanvas));

        // Only the right panel in use is faded; with no right racer it keeps whatever alpha it
        // already had.
        if (rightPlayer != null)
            StartCoroutine(FadeCanvas(rightCanvas));

        // Waits one fade time so the panels reach zero before the next pair's SetupPlayerUI resets
        // them.
        yield return new WaitForSeconds(fadeTime);
    }
    // ---------------------------------------------------------
    private void SetupPlayerUI(
    IxveTo.Race_Manager.Racer_Position rp,
    TMP_Text posT,
    TMP_Text nameT,
    Image driverImg,
    Image avatarImg,
    GameObject defaultAvatar,
    int pos,
    bool isLeft)
    {
        // Panel shows an ordinal such as "3rd", while the center row shows the bare number.
        posT.text = GetOrdinal(pos);
        nameT.text = rp.Name;

        // reset driver image
        driverImg.sprite = null;
        // Driver image is cleared and hidden so AnimateProfile can fade in whatever sprite
        // arrives; a missing CanvasGroup is added there instead.
        CanvasGroup driverCG = driverImg.GetComponent<CanvasGroup>();
        if (driverCG != null) driverCG.alpha = 0f;

        // isBot is only honoured in single-player mode; online every racer is treated as a real
        // user.
        bool isBotPlayer = isSinglePlayerMode && rp.isBot;

        // Check for Default Asset Setting (TrackBuilder Mode)
        bool isDefaultAsset = (DefaultAssetManager.Instance != null && DefaultAssetManager.Instance.LoadDefalutAsset);

        // ---------------- SINGLE PLAYER BOT ----------------
        if (isBotPlayer)
        {
            // Bots get the fixed sprites at once and no download; the avatar image is hidden when
            // no default profile sprite is set.
            driverImg.sprite = defaultDriverImageSprite;
            defaultAvatar.SetActive(false);
            avatarImg.sprite = defaultProfileSprite;
            avatarImg.enabled = defaultProfileSprite != null;
            return;
        }


        // ---------------- NORMAL USERS ----------------
        if (ImageDownloader.Instance != null)
        {
            // 1. Driver Image
            if (isDefaultAsset)
            {
                // With the default-asset flag on, real players also skip the driver download.
                driverImg.sprite = defaultRealPlayerDriverImageSprite;
            }
            else
            {
                // Single-player mode uses the training-aware lookup; online uses the participant's
                // driver preview.
                string driverUrl = isSinglePlayerMode
                    ? GetSinglePlayerDriverUrl(rp.UserID)
                    : GetDriverProfileUrl(rp.UserID);

                // An empty URL falls back to the default driver sprite so the image wait in
                // ShowPair is not held up.
                if (!string.IsNullOrEmpty(driverUrl))
                    ImageDownloader.Instance.DownloadImage(driverUrl, driverImg);
                else
                    driverImg.sprite = defaultDriverImageSprite;
            }

            // 2. Avatar Profile (Circle)
            string avatarUrl = isSinglePlayerMode
                ? GetPlayerProfileAvatarUrl()
                : GetDriverProfileAvatarUrl(rp.UserID);

            // A found avatar URL hides the default avatar object and downloads into the avatar
            // image.
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                defaultAvatar.SetActive(false);
                avatarImg.enabled = true;
                ImageDownloader.Instance.DownloadImage(avatarUrl, avatarImg);
                return;
            }

            // fallback
            if (isSinglePlayerMode)
            {
                // Single-player without an avatar URL uses the default profile sprite rather than
                // the default avatar object.
                defaultAvatar.SetActive(false);
                avatarImg.sprite = defaultProfileSprite;
                avatarImg.enabled =
                    defaultProfileSprite != null;
                return;
            }

            // fallback
            defaultAvatar.SetActive(true);
            // Online without an avatar URL shows the default avatar object and hides the image and
            // its first child. If ImageDownloader is missing, none of the non-bot setup runs, so
            // the driver sprite stays null until the waits time out.
            avatarImg.enabled = false;

            avatarImg.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    // ---------------------------------------------------------

    private void UpdateCenterSlot(int position, string name)
    {
        // Positions outside centerRows are ignored, so racers beyond the row count get no center
        // row.
        int rowIndex = position - 1;
        if (rowIndex < 0 || rowIndex >= centerRows.Count)
            return;

        CenterGridRow row = centerRows[rowIndex];

        row.gameObject.SetActive(true);
        // Blanks the name and marks it hidden; only the number stays visible.
        row.SetPendingName(name);
        // position number visible instantly
        // name will appear only when FadeCenterName() is called

        // UI scrolling for rows 7 and beyond
        if (position > 6 && position % 2 != 0)
        {
            // Only odd positions from 7 on scroll, which is once per pair from the fourth pair:
            // position 7 gives step 1 and a target two row heights below the default, and position
            // 9 gives step 2, four row heights.
            int step = (position - 7) / 2 + 1;
            float targetY = defaultContentY + step * (rowHeight * 2);
            StartCoroutine(SmoothScroll(targetY));
        }
    }


    // ---------------------------------------------------------
    private IEnumerator SmoothScroll(float targetY)
    {
        // Each scroll starts from wherever the content currently is, so a new scroll picks up from
        // the last one's end point.
        float duration = 0.35f;
        float time = 0f;

        Vector2 startPos = centerContent.anchoredPosition;
        Vector2 targetPos = new Vector2(startPos.x, targetY);

        while (time < duration)
        {
            time += Time.deltaTime;
            float t = time / duration;

            // smooth-step interpolation
            t = t * t * (3f - 2f * t);

            // On the last frame t can pass 1, where t*t*(3-2t) drops below 1 (1.1 gives 0.968);
            // the snap after the loop is what puts the content exactly on target.
            centerContent.anchoredPosition = Vector2.Lerp(startPos, targetPos, t);
            yield return null;
        }

        centerContent.anchoredPosition = targetPos; // snap to final
    }
    // ---------------------------------------------------------
    private void InitializeCenterGridBase()
    {
        // Only the first six rows start active, matching the scroll rule that begins at position
        // 7; later rows are activated one by one by UpdateCenterSlot.
        for (int i = 0; i < centerRows.Count; i++)
        {
            // position number always visible
            centerRows[i].positionText.text = (i + 1).ToString();

            if (i < 6)
            {
                centerRows[i].gameObject.SetActive(true);
                centerRows[i].nameText.text = ""; // names will appear later
            }
            else
            {
                centerRows[i].gameObject.SetActive(false);
            }
        }

        // scroll back to top
        centerContent.anchoredPosition = Vector2.zero;
    }
    // ---------------------------------------------------------
    private void FadeCenterName(int position)
    {
        int rowIndex = position - 1;
        if (rowIndex < 0 || rowIndex >= centerRows.Count)
            return;

        // Skips positions with no row, just as UpdateCenterSlot does.
        CenterGridRow row = centerRows[rowIndex];

        // ENSURE the pending name is set (even if SetData was never called)
        row.SetPendingName(GetPlayerNameByPosition(position));

        // SetPendingName has just reset nameVisible, so this fade always runs, unless the name
        // read from gridPositions is empty.
        row.FadeInName(0.6f);
    }
    private string GetPlayerNameByPosition(int position)
    {
        // Out-of-range positions give an empty string, which makes FadeInName return and leaves
        // the row's name blank.
        int index = position - 1;
        if (index >= 0 && index < gridPositions.Count)
            return gridPositions[index].Name;

        return "";
    }
    // ---------------------------------------------------------
    private IEnumerator AnimateProfile(Image img)
    {
        if (img == null) yield break;

        // SetupPlayerUI only zeroes an existing CanvasGroup; adding one here makes sure the fade
        // has something to drive.
        CanvasGroup cg = img.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = img.gameObject.AddComponent<CanvasGroup>();

        cg.alpha = 0f;
        img.enabled = true;

        // Wait for sprite to be available (Timeout: 3.0s)
        float timeout = 3f;
        // Allows up to three seconds for the download, a little longer than ShowPair's two-second
        // image wait.
        while (img.sprite == null && timeout > 0)
        {
            timeout -= Time.deltaTime;
            yield return null;
        }

        // With no sprite the group stays at alpha 0, so the image is enabled but invisible.
        if (img.sprite == null) yield break; // Skip animation if no image

        float t = 0f;
        while (t < profileFadeTime)
        {
            t += Time.deltaTime;
            cg.alpha = Mathf.Lerp(0f, 1f, t / profileFadeTime);

            yield return null;
        }

        cg.alpha = 1f;
    }

    // ---------------------------------------------------------
    private IEnumerator FadeCanvasIn(CanvasGroup canvas)
    {
        // Always starts from fully hidden, whatever alpha the panel had.
        float t = 0f;
        canvas.alpha = 0f;

        while (t < fadeTime)
        {
            t += Time.deltaTime;
            canvas.alpha = Mathf.Lerp(0f, 1f, t / fadeTime);
            yield return null;
        }

        canvas.alpha = 1f;
    }

    // ---------------------------------------------------------
    private IEnumerator FadeCanvas(CanvasGroup canvas)
    {
        // Fades from the current alpha rather than from 1; Mathf.Lerp clamps, so the last frame,
        // where t reaches fadeTime, lands on 0.
        float t = 0f;
        float start = canvas.alpha;

        while (t < fadeTime)
        {
            t += Time.deltaTime;
            canvas.alpha = Mathf.Lerp(start, 0f, t / fadeTime);
            yield return null;
        }
    }

    // ---------------------------------------------------------
    private string GetOrdinal(int number)
    {
        // 11, 12 and 13 (and 111, 212 …) take "th" before the last-digit rule, so 12 → "12th" but
        // 22 → "22nd" and 103 → "103rd".
        if (number % 100 >= 11 && number % 100 <= 13)
            return number + "th";

        switch (number % 10)
        {
            case 1: return number + "st";
            case 2: return number + "nd";
            case 3: return number + "rd";
            default: return number + "th";
        }
    }

    /// <summary>
    /// Looks the user up in the participant details by player_id; an empty string means no match or
    /// no preview image.
    /// </summary>
    private string GetDriverProfileUrl(string userId)
    {
        if (GameData.Instance != null)
        {
            if (GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                GameData.ParticipantData p = GameData.Instance.getParticipantDetails.data.participants
                    .Find(x => x.player_id == userId);

                if (p != null && !string.IsNullOrEmpty(p.driver.preview_image))
                {
                    return p.driver.preview_image;
                }
            }
        }
        return "";
    }

    /// <summary>
    /// Same participant lookup as GetDriverProfileUrl, returning the avatar URL instead, or an
    /// empty string.
    /// </summary>
    private string GetDriverProfileAvatarUrl(string userId)
    {
        if (GameData.Instance != null)
        {
            if (GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                GameData.ParticipantData p = GameData.Instance.getParticipantDetails.data.participants
                    .Find(x => x.player_id == userId);

                if (p != null && !string.IsNullOrEmpty(p.avatar_url))
                {
                    return p.avatar_url;
                }
            }
        }
        return "";
    }

    /// <summary>
    /// Uses the logged-in player's dashboard avatar, so every non-bot single-player row asks for
    /// the same image.
    /// </summary>
    private string GetPlayerProfileAvatarUrl()
    {
        return GameData.Instance?.getDashboardListingDetails?.data?.player?.avatar_url
            ?? "";
    }
    private string GetSinglePlayerDriverUrl(string userId)
    {
        // Outside training modes the driver comes from the participant details
        if (!(GameSessionManager.Instance != null && (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap)))
            return GetDriverProfileUrl(userId);

        // In training modes the first driver in the game details is used and userId is not read;
        // its driver's preview_image wins over the wrapper's own preview_image, and an empty
        // string means neither is set.
        List<GameData.DriverWrapper> drivers = GameData.Instance?.gameDetailsResponse?.data?.drivers;

        if (drivers != null && drivers.Count > 0)
        {
            var d = drivers[0];

            if (!string.IsNullOrEmpty(d.driver?.preview_image))
                return d.driver.preview_image;
            if (!string.IsNullOrEmpty(d.preview_image))
                return d.preview_image;
        }
        return "";
    }
}
