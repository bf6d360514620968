/*
 * Sets up a race scene and its HUD, then hands control to a start coroutine chosen by the game
 * mode held in GameSessionManager. Awake builds a shader fixer, caches the PhotonView and, in
 * league mode, resumes Photon's incoming message queue. Start removes localized text components,
 * sets spectator cameras, reads the lap count and participant count, moves map, sponsor and
 * summary panels to mode-specific heights, and starts one start coroutine. League mode also starts
 * a destroyed-car monitor and listens for MatchTimerManager's match-start event, running the
 * handler at once if that event has already fired. OnEnable and OnDisable register and remove the
 * low-memory and Photon callbacks as a pair, and three warning flags decide whether one shared
 * performance warning object is shown.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using SixLabors.ImageSharp.Formats.Webp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace IxveTo
{
    #region Setup

    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {


        [Header("--- CORE SETTINGS ---")]
        public int levelID = 0;
        /// <summary>
        /// Start overwrites this with GameSessionManager.Instance.lapCount, so any value set in the
        /// Inspector is replaced before the start coroutines run.
        /// </summary>
        public int totalLaps = 0;
        public bool startCutscene = false;
        /// <summary>
        /// Chooses the HUD layout in Start: when true, the sponsor objects are shown and panels are
        /// raised to fixed y offsets with their x kept; when false, they are hidden and the same
        /// panels are reset to (0, 0).
        /// </summary>
        public bool isDynamicAdsEnable;

        [HideInInspector]
        public bool showLocalPosition = true;
        [HideInInspector]
        public GameObject startCounter;

        [Header("--- UI REFERENCES ---")]
        public TrackCamera_Manager trackCamera;
        public SpectatorCameraFollow smoothFollow2;

        public GameObject startUI;
        public GameObject countdownTimer;
        public GameObject raceUI;
        public GameObject mobileControls;
        public GameObject winnerUI;
        public GameObject winnerUIHeader;
        public GameObject spectatorMatchSummaryPopup;
        public GameObject spectatorQualifierPopup;
        public GameObject spectatorFinalResultsPopup;
        public GameObject positionUI;
        public GameObject startCharacters;
        public GameObject menuBtn;
        public GameObject menuRoot;
        public GameObject speedoMeterUI;
        public GameObject miniMap;
        public GameObject fullMap;
        public GameObject skipButton;
        public GameObject banner;
        public GameSettingsMenu gameSettingsMenu;
        public LeaderboardManager leaderboardManager;
        [Header("--- HUD TEXT ELEMENTS ---")]
        public TextMeshProUGUI playerInfo;
        public TextMeshProUGUI lapInfo;
        public TextMeshProUGUI currentTimeInfo;
        public TextMeshProUGUI bestTimeInfo;
        public TextMeshProUGUI cutScenenDriverName;
        public TextMeshProUGUI notificationText;
        public TextMeshProUGUI lowMemorytext;
        public TextMeshProUGUI lowInternettext;
        public GameObject performanceWarningObject;
        public GameObject notificationTextParent;
        public TextMeshProUGUI matchTimerText;

        [Header("--- DAMAGE & PENALTY UI ---")]
        public Image damageSlider;
        public TextMeshProUGUI damageText;
        public Image penaltySlider;
        public TextMeshProUGUI penaltyText;

        [Header("--- HOST CONTROL UI ---")]
        public GameObject uiStartButton;
        public GameObject uiExitButton;
        public Button respawnButton;
        public GameObject congratsPopup;
        public GameObject viewResultSummaryPopup;

        public GameObject header_TournamentMode;
        public GameObject header_TrainingMode;
        public GameObject sponsorLogosBG;
        public GameObject winnerUIGameobject;
        public GameObject viewSummaryGameobject;
        public GameObject tournamentGameobject;
        public GameObject weatherGameobject;
        public GameObject tournamentSponsorGameobject;
        public GameObject trackingSpectatorCameras;

        public GameObject bigmapPopup;
        public BigMapWeatherImage bigMapWeatherImage;
        public GameObject racerArrow;

        public Color[] playerColors;

        [Header("--- RACING LOGIC ---")]
        public EasyCarAudio[] racerAudios;
        public Transform[] spawnPositions;
        public GameObject[] racerPrefabs;
        public string[] racerNames;
        public Car_Position[] carPositions;
        public Car_Position playerPosition;

        public BestCurrent_Time playerCurrentBestTime;
        private Checkpoint_Manager _rankingCheckpoints;

        [Header("--- GAME STATE ---")]
        public bool raceStarted;
        public float currentTime;
        public bool isReconnecting;
        public bool trainingRaceEnded = false;

        [Header("--- INTERNAL LOGIC (Debug) ---")]
        public PhotonView raceManagerPhotonView;
        bool dontGetKey = false, canStart;
        private int expectedPlayers = 0;
        private float lastSortTime = 0f;
        private bool isShowingNotification = false;

        public bool isIntentionalLeave = false;

        private bool isReconnectingToRoom = false;
        private Coroutine reconnectCoroutine;
        private int finishersCount = 0;
        private bool localFinishReported = false;
        private bool victoryLapStarted = false; // To prevent double triggering
        private bool isStartSequenceTriggered = false;
        /// <summary>
        /// Filled in Start from the participant list in GameData; it stays 0 when GameData, the
        /// details, their data or the participants list is null.
        /// </summary>
        private int expectedTotalPlayers = 0;
        private bool isEarlyStartCountingDown = false;
        [Header("--- PLAYER SPEED STATS ---")]
        public float topSpeed = 0f;
        public float acceleration = 0f;

        private EasyCarController playerCarController;
        private float _prevSpeedKmh = 0f;
        public float currentLapStartTimeSec = 0f;
        public int totalOvertakes = 0;
        private bool isEndGameTimerRunning = false;
        public bool hostSummarySent = false;
        public bool apiPlayerResultAlreadySent = false;
        public int globalFinishedCount = 0; // Counter to track how many players finished
        private bool localFinishTriggered = false;
        private bool raceStartRpcReceived = false;
        private bool hasTriggeredStartingGrid = false;
        [Header("UI References")]
        public GameObject wrongWayTextObj;
        public bool isSetupComplete = false;

        public RawImage mirrorRawImage;

        public bool apiReportConfirmed = false; // To track if server saved it successfully
        private Coroutine apiReportCoroutine;   // To track the report timer

        public bool waitingForHostConfirmation = false; // For the UI popup logic
        public bool finishConfirmedByServer = false;
        [Header("Match Timer Settings")]
        public bool matchTimerExpired = false;
        /// <summary>
        /// Being static, this flag is shared by every Race_Manager and keeps its value across scene
        /// loads, unless some code sets it again.
        /// </summary>
        public static bool IsWeatherPopupClosed;
        #endregion




        #region showroom presentation
        [Header("--- Start TournamentWeatherCast UI ---")]
        public GameObject tournamentWeatherBG;
        public GameObject sponsorsLogoPreTransitionScreenBG;
        public TournamentAndWeatherCastUI tournamentWeatherCastUI;
        public StartingGridController startingGridController;
        public StartingPlayerDetailScript startingSinglePlayerDetail;
        [Header("Victory Parking")]
        public Transform[] victoryParkingSpots; // Track references/parking spots

        [Header("Reconnection Timeout UI")]
        public GameObject reconnectingPanel;
        public GameObject noInternetPanel;
        public GameObject quitGameNoInternetPanel;
        public GameObject quitGameNoInternetPanelMessageText;
        private int cachedAwardViewID = 0;
        public GameObject commonPanel;
        public GameObject unloadingPanel;
        public TextMeshProUGUI commonPanelMessage;
        public GameObject loader;
        private Coroutine timeoutCoroutine;
        private const float GLOBAL_TIMEOUT_LIMIT = 30f;




        [Header("Internet Timeout Settings")]
        private bool isTimingInternetLoss = false;
        private float internetLossTimer = 0f;
        private const float INTERNET_TIMEOUT_DURATION = 60f;
        private bool isSlowInternetConfirmed = false;
        private float slowInternetConfirmTimer = 0f;
        private const float SLOW_INTERNET_CONFIRM_DURATION = 3f; // 3 seconds to confirm stable slowness

        /// <summary>
        /// The low-memory warning, the local low-internet warning and the remote low-internet
        /// warning below all feed one performance warning object, which is shown while any of them
        /// is true.
        /// </summary>
        private bool isLowMemoryWarningActive = false;
        private bool isLowInternetWarningActive = false;
        /// <summary>
        /// Caches the visibility last applied to performanceWarningObject, so
        /// UpdatePerformanceWarningVisibility only calls SetActive when the combined result
        /// changes.
        /// </summary>
        private bool performanceWarningVisible = false;

        public GameObject lapPanel;
        public GameObject mirrorPanel;
        public GameObject penaltyAndDamagePanel;
        public GameObject menuPanel;
        public GameObject speedometerPanel;

        private bool isSpectatorSequenceActive = false;
        private bool isMatchTimerExpired = false;
        private bool isSpectatorReconnecting = false;

        [Header("Restoration System")]
        public bool canSyncProgress;
        public ResultMode currentMode;

        [Header("Cutscene Settings")]
        public GameObject ShowroomObj;
        [Header("Cutscene Settings")]
        public GameObject trackObj;
        public GameObject startCutsceneObj;

        /// <summary>
        /// Third input to the performance warning, next to the local memory and internet flags, so
        /// the warning also shows while another player's low internet notice is displayed.
        /// </summary>
        private bool isShowingRemoteLowInternet = false;
        private string currentRemoteLowInternetPlayer;
        private Coroutine remoteLowInternetCoroutine;
        private const float MinimapIconHeightBoost = 1f;
        private bool preRacePresentationCancelled = false;
        private const float HOST_FINAL_SUMMARY_DELAY_SECONDS = 10f;
        private bool freePlayResultUpdateSent = false;
        public GameObject victoryStopPoint;



        /// <summary>
        /// ORs the three warning flags and applies the result only when it differs from the cached
        /// state. Example: low memory true and both internet flags false gives true; if the cache
        /// was false, the object is activated and the cache set to true, and later calls with the
        /// same flags do nothing.
        /// </summary>
        void UpdatePerformanceWarningVisibility()
        {
            // Without a warning object the method returns before touching the cache, so
            // performanceWarningVisible keeps its old value.
            if (performanceWarningObject == null)
            {
                return;
            }

            bool shouldShow = isLowMemoryWarningActive || isLowInternetWarningActive || isShowingRemoteLowInternet;
            // Skips the SetActive call when nothing changed, since the method can be called
            // repeatedly with the same flags.
            if (shouldShow == performanceWarningVisible)
            {
                return;
            }

            performanceWarningVisible = shouldShow;
            performanceWarningObject.SetActive(shouldShow);
        }

        /// <summary>
        /// Awake runs before Start on this object, so the shader fix and the resumed Photon queue
        /// are both in place before any start coroutine begins.
        /// </summary>
        void Awake()
        {
            // Each Awake creates a new GameObject named WindowsShaderFixer, adds the fixer
            // component and calls FixShaders right away rather than waiting for that component's
            // own lifecycle.
            GameObject shaderFixerObj = new GameObject("WindowsShaderFixer");
            SceneShaderFixer shaderFixer = shaderFixerObj.AddComponent<SceneShaderFixer>();
            shaderFixer.FixShaders();

            raceManagerPhotonView = GetComponent<PhotonView>();
            // 1. Check if we are still in the Lobby sequence
            if (GameSessionManager.Instance.currentGameMode == GameMode.Online_MultiplayerLeague)
            {
                // Resume sync if we are in a multiplayer scene
                PhotonNetwork.IsMessageQueueRunning = true;
                Debug.Log("✅ [RaceManager] Network Queue Resumed.");
            }
        }


        /// <summary>
        /// The skip button is never shown in Online_MultiplayerLeague mode, and nothing happens
        /// when no button is assigned.
        /// </summary>
        public void EnableSkipButtonIfEligible()
        {
            if (skipButton == null || GameSessionManager.Instance.currentGameMode == GameMode.Online_MultiplayerLeague)
                return;

            skipButton.SetActive(true);
        }


        public void DisableSkipButton()
        {
            if (skipButton != null)
                skipButton.SetActive(false);
        }


        /// <summary>
        /// AudioListener.pause is a global Unity setting, so it also silences audio owned by other
        /// objects, and it stays on until UnpauseAllSounds clears it; sources set to ignore
        /// listener pause keep playing.
        /// </summary>
        public void PauseAllSounds()
        {
            // This stops all Unity Audio sources (Music, Engines, UI)
            AudioListener.pause = true;
        }
        public void UnpauseAllSounds()
        {
            AudioListener.pause = false;
        }

        /// <summary>
        /// Passing true also collects LocalizedText on inactive children, so panels hidden at scene
        /// start lose the component as well. Destroy is deferred to the end of the frame, so the
        /// components still exist for the rest of the current frame.
        /// </summary>
        void RemoveLocalizedTextComponents()
        {
            var localizedTexts = GetComponentsInChildren<LocalizedText>(true); // true includes inactive children

            foreach (var lt in localizedTexts)
            {
                Destroy(lt);
            }
        }

        #endregion

        #region Lifecycle
        /// <summary>
        /// Order matters: the skip button is hidden and localized text removed before any mode
        /// branch starts a coroutine, and lap count and expected players are set before those
        /// coroutines read them.
        /// </summary>
        public void Start()
        {
            DisableSkipButton();
            RemoveLocalizedTextComponents();

            // Both flags are cleared before any start coroutine launches, so those coroutines
            // always begin with them false.
            isSpectatorReconnecting = false;
            isMatchTimerExpired = false;

            // The two branches differ only in the spectator camera rig; both activate the
            // countdown timer.
            if (GameSessionManager.Instance.isSpectator)
            {
                // Spectator Logic: Do not instantiate car
                Debug.Log("Joined as Spectator. Skipping Car Spawn.");

                trackingSpectatorCameras.SetActive(true);

                countdownTimer.SetActive(true);
            }
            else
            {
                trackingSpectatorCameras.SetActive(false);
                countdownTimer.SetActive(true);
                // Normal Player Logic handled in Coroutines
            }



            // Unity's overloaded bool check, so an unassigned or destroyed settings menu is
            // skipped rather than initialized.
            if (gameSettingsMenu)
            {
                gameSettingsMenu.Init();
            }

            DeviceQualityAdvisor.ApplyContentDeviceTier(-1);
            Dorrilix.TrackStudio.Runtime.DorrilixRaceTrackBootstrap.ApplyToActiveScene();

            // Initialize via singleton directly
            totalLaps = GameSessionManager.Instance.lapCount;

            // The null-conditional chain stops at the first missing link, leaving
            // expectedTotalPlayers at 0 instead of throwing.
            if (GameData.Instance != null)
            {
                // Check data presence
                if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                {
                    expectedTotalPlayers = GameData.Instance.getParticipantDetails.data.participants.Count;
                    Debug.Log($"[RaceManager] Expected Total Players: {expectedTotalPlayers}");
                }
            }

            // These RectTransforms are fetched once and reused by every mode branch below, so the
            // five referenced objects must be assigned in the scene or Start throws here before
            // any coroutine starts.
            var MiniMapPosition = miniMap.GetComponent<RectTransform>();
            var fullPosition = fullMap.GetComponent<RectTransform>();
            var WinnerUIPosition = winnerUIGameobject.GetComponent<RectTransform>();
            var viewSummaryGameobjectPosition = viewSummaryGameobject.GetComponent<RectTransform>();
            var SponsorLogosBGPosition = sponsorLogosBG.GetComponent<RectTransform>();


            // Online_MultiplayerLeague and both QuickRace modes use the same panel heights and a
            // minimap at y -174 with the match timer shown; the training modes use y -117 with the
            // timer hidden. Any mode not listed gets no layout change and no start coroutine.
            if (GameSessionManager.Instance.currentGameMode == GameMode.Online_MultiplayerLeague)
            {
                var tournamentSponsorGameobjectposition = tournamentSponsorGameobject.GetComponent<RectTransform>();
                var tournamentGameobjectPosition = tournamentGameobject.GetComponent<RectTransform>();
                var weatherGameobjectPosition = weatherGameobject.GetComponent<RectTransform>();

                // Example with ads on: a summary panel at (40, 0) moves to (40, 95), and the
                // sponsor background goes to y 110, the sponsor object to 132, the tournament
                // header to 100 and the weather object to 120, each keeping its x.
                if (isDynamicAdsEnable)
                {
                    sponsorLogosBG.SetActive(true);
                    tournamentSponsorGameobject.SetActive(true);
                    viewSummaryGameobjectPosition.anchoredPosition = new Vector2(viewSummaryGameobjectPosition.anchoredPosition.x, 95);
                    WinnerUIPosition.anchoredPosition = new Vector2(WinnerUIPosition.anchoredPosition.x, 95);
                    SponsorLogosBGPosition.anchoredPosition = new Vector2(SponsorLogosBGPosition.anchoredPosition.x, 110);
                    tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(tournamentSponsorGameobjectposition.anchoredPosition.x, 132);
                    tournamentGameobjectPosition.anchoredPosition = new Vector2(tournamentGameobjectPosition.anchoredPosition.x, 100);
                    weatherGameobjectPosition.anchoredPosition = new Vector2(weatherGameobjectPosition.anchoredPosition.x, 120);
                }
                else
                {
                    sponsorLogosBG.SetActive(false);
                    tournamentSponsorGameobject.SetActive(false);
                    // With ads off, both x and y are set to zero, not only y, so any horizontal
                    // offset from the scene is also dropped.
                    viewSummaryGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                    WinnerUIPosition.anchoredPosition = new Vector2(0, 0);
                    SponsorLogosBGPosition.anchoredPosition = new Vector2(0, 0);
                    tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(0, 0);
                    tournamentGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                    weatherGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                }

                MiniMapPosition.anchoredPosition = new Vector2(MiniMapPosition.anchoredPosition.x, -174);
                fullPosition.anchoredPosition = new Vector2(fullPosition.anchoredPosition.x, -174);
                // The timer label is turned on through its parent object, so whatever frame or
                // background shares that parent appears with it.
                matchTimerText.transform.parent.gameObject.SetActive(true);




                // Both coroutines run on this MonoBehaviour at the same time and stop if this
                // GameObject is deactivated or destroyed.
                StartCoroutine(StartGameMultiplayer());
                StartCoroutine(MonitorDestroyedCars());
                // The handler is subscribed before IsMatchStarted is checked, so a start signalled
                // between the two steps is still caught; OnDisable removes this subscription.
                if (MatchTimerManager.Instance != null)
                {
                    Debug.Log("Checking for timer completed from host");
                    // Subscribe to the moment the Master Client flips the switch
                    MatchTimerManager.Instance.OnMatchStarted += HandleMatchTimerEnded_Host;

                    // IMPORTANT: If the Singleton already processed the data (Host already got it), 
                    // run the logic immediately because we missed the event.
                    if (MatchTimerManager.Instance.IsMatchStarted)
                    {
                        Debug.Log("timer completed host confirmed");
                        HandleMatchTimerEnded_Host();
                    }
                    else
                    {
                        // Start checking if timer ended early (waiting room was empty)
                        CheckForEarlyStart();
                    }
                }

            }
            else
            {
                // Same layout rules as the league branch, but only the time trial start coroutine
                // runs: no destroyed-car monitor and no match timer subscription.
                if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                {
                    var tournamentSponsorGameobjectposition = tournamentSponsorGameobject.GetComponent<RectTransform>();
                    var tournamentGameobjectPosition = tournamentGameobject.GetComponent<RectTransform>();
                    var weatherGameobjectPosition = weatherGameobject.GetComponent<RectTransform>();

                    if (isDynamicAdsEnable)
                    {
                        sponsorLogosBG.SetActive(true);
                        tournamentSponsorGameobject.SetActive(true);
                        viewSummaryGameobjectPosition.anchoredPosition = new Vector2(viewSummaryGameobjectPosition.anchoredPosition.x, 95);
                        WinnerUIPosition.anchoredPosition = new Vector2(WinnerUIPosition.anchoredPosition.x, 95);
                        SponsorLogosBGPosition.anchoredPosition = new Vector2(SponsorLogosBGPosition.anchoredPosition.x, 110);
                        tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(tournamentSponsorGameobjectposition.anchoredPosition.x, 132);
                        tournamentGameobjectPosition.anchoredPosition = new Vector2(tournamentGameobjectPosition.anchoredPosition.x, 100);
                        weatherGameobjectPosition.anchoredPosition = new Vector2(weatherGameobjectPosition.anchoredPosition.x, 120);
                    }
                    else
                    {
                        sponsorLogosBG.SetActive(false);
                        tournamentSponsorGameobject.SetActive(false);
                        viewSummaryGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                        WinnerUIPosition.anchoredPosition = new Vector2(0, 0);
                        SponsorLogosBGPosition.anchoredPosition = new Vector2(0, 0);
                        tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(0, 0);
                        tournamentGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                        weatherGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                    }

                    MiniMapPosition.anchoredPosition = new Vector2(MiniMapPosition.anchoredPosition.x, -174);
                    fullPosition.anchoredPosition = new Vector2(fullPosition.anchoredPosition.x, -174);

                    Debug.Log("🚀 [RaceManager] Starting Time Trial Mode Practice...");
                    matchTimerText.transform.parent.gameObject.SetActive(true);

                    StartCoroutine(StartGameQuickRaceTimeTrial());
                }
                else if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
                {
                    var tournamentSponsorGameobjectposition = tournamentSponsorGameobject.GetComponent<RectTransform>();
                    var tournamentGameobjectPosition = tournamentGameobject.GetComponent<RectTransform>();
                    var weatherGameobjectPosition = weatherGameobject.GetComponent<RectTransform>();

                    if (isDynamicAdsEnable)
                    {
                        sponsorLogosBG.SetActive(true);
                        tournamentSponsorGameobject.SetActive(true);
                        viewSummaryGameobjectPosition.anchoredPosition = new Vector2(viewSummaryGameobjectPosition.anchoredPosition.x, 95);
                        WinnerUIPosition.anchoredPosition = new Vector2(WinnerUIPosition.anchoredPosition.x, 95);
                        SponsorLogosBGPosition.anchoredPosition = new Vector2(SponsorLogosBGPosition.anchoredPosition.x, 110);
                        tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(tournamentSponsorGameobjectposition.anchoredPosition.x, 132);
                        tournamentGameobjectPosition.anchoredPosition = new Vector2(tournamentGameobjectPosition.anchoredPosition.x, 100);
                        weatherGameobjectPosition.anchoredPosition = new Vector2(weatherGameobjectPosition.anchoredPosition.x, 120);
                    }
                    else
                    {
                        sponsorLogosBG.SetActive(false);
                        tournamentSponsorGameobject.SetActive(false);
                        viewSummaryGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                        WinnerUIPosition.anchoredPosition = new Vector2(0, 0);
                        SponsorLogosBGPosition.anchoredPosition = new Vector2(0, 0);
                        tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(0, 0);
                        tournamentGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                        weatherGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                    }

                    MiniMapPosition.anchoredPosition = new Vector2(MiniMapPosition.anchoredPosition.x, -174);
                    fullPosition.anchoredPosition = new Vector2(fullPosition.anchoredPosition.x, -174);

                    Debug.Log("🚀 [RaceManager] Starting Time Trial Mode Practice...");
                    matchTimerText.transform.parent.gameObject.SetActive(true);

                    StartCoroutine(StartGameQuickRaceHotLap());

                }
                else if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
                GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
                GameSessionManager.Instance.currentGameMode == GameMode.Practice)
                {
                    var tournamentSponsorGameobjectposition = tournamentSponsorGameobject.GetComponent<RectTransform>();
                    var tournamentGameobjectPosition = tournamentGameobject.GetComponent<RectTransform>();
                    var weatherGameobjectPosition = weatherGameobject.GetComponent<RectTransform>();
                    // TRAINING MODE
                    if (isDynamicAdsEnable)
                    {
                        sponsorLogosBG.SetActive(true);
                        tournamentSponsorGameobject.SetActive(true);
                        viewSummaryGameobjectPosition.anchoredPosition = new Vector2(viewSummaryGameobjectPosition.anchoredPosition.x, 95);
                        WinnerUIPosition.anchoredPosition = new Vector2(WinnerUIPosition.anchoredPosition.x, 95);
                        SponsorLogosBGPosition.anchoredPosition = new Vector2(SponsorLogosBGPosition.anchoredPosition.x, 110);
                        tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(tournamentSponsorGameobjectposition.anchoredPosition.x, 132);
                        tournamentGameobjectPosition.anchoredPosition = new Vector2(tournamentGameobjectPosition.anchoredPosition.x, 100);
                        weatherGameobjectPosition.anchoredPosition = new Vector2(weatherGameobjectPosition.anchoredPosition.x, 120);
                    }
                    else
                    {
                        sponsorLogosBG.SetActive(false);
                        tournamentSponsorGameobject.SetActive(false);
                        viewSummaryGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                        WinnerUIPosition.anchoredPosition = new Vector2(0, 0);
                        SponsorLogosBGPosition.anchoredPosition = new Vector2(0, 0);
                        tournamentSponsorGameobjectposition.anchoredPosition = new Vector2(0, 0);
                        tournamentGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                        weatherGameobjectPosition.anchoredPosition = new Vector2(0, 0);
                    }

                    // Training and practice modes place both maps at y -117 instead of -174 and
                    // hide the match timer below.
                    MiniMapPosition.anchoredPosition = new Vector2(MiniMapPosition.anchoredPosition.x, -117);
                    fullPosition.anchoredPosition = new Vector2(fullPosition.anchoredPosition.x, -117);


                    Debug.Log("🚀 [RaceManager] Starting Time Trial Mode Training...");
                    matchTimerText.transform.parent.gameObject.SetActive(false);
                    StartCoroutine(StartGameTraining());
                }
            }
        }

        /// <summary>
        /// base.OnEnable must run first because MonoBehaviourPunCallbacks registers its Photon
        /// callbacks there. Low-memory events are subscribed in every mode, while the extra Photon
        /// callback target is added only in league mode.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            Application.lowMemory += ShowLowMemoryText;

            if (GameSessionManager.Instance.currentGameMode == GameMode.Online_MultiplayerLeague)
            {
                PhotonNetwork.AddCallbackTarget(this);
            }
        }

        /// <summary>
        /// Mirrors OnEnable: the low-memory handler is removed in every mode, CleanupEvents runs,
        /// and Photon and match timer links are removed only when the current mode is league.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            Application.lowMemory -= ShowLowMemoryText;
            CleanupEvents();
            if (GameSessionManager.Instance.currentGameMode == GameMode.Online_MultiplayerLeague)
            {
                PhotonNetwork.RemoveCallbackTarget(this);
                // The null check lets the scene be torn down after the timer singleton has gone
                // without throwing here.
                if (MatchTimerManager.Instance != null)
                {
                    MatchTimerManager.Instance.OnMatchStarted -= HandleMatchTimerEnded_Host;
                }
            }
        }

        /// <summary>
        /// Invoked through Application.lowMemory when the OS reports memory pressure. This method
        /// only ever sets the warning flag to true, and it returns without setting it when no label
        /// is assigned, so the shared warning is not shown in that case.
        /// </summary>
        public void ShowLowMemoryText()
        {
            if (lowMemorytext == null)
            {
                return;
            }

            lowMemorytext.text = "Low memory";
            lowMemorytext.gameObject.SetActive(true);
            isLowMemoryWarningActive = true;
            UpdatePerformanceWarningVisibility();
        }

        #endregion
    }
}
