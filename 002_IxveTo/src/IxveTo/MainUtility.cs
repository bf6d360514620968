/*
 * Runs the main menu scene of a racing game. It seeds first-run preferences, then Start reads the
 * shared GameSessionManager singleton to decide which popup or flow to open. From there it walks
 * the player through the offline-match, spectator, single-window tournament and training selection
 * popups. These flows end in one of two places: InitializeLobbySequence, which fetches
 * participants and loads a local car preview, or StartGameSession, which leads to LoadTrackScene
 * using the mode, laps, track and time already stored in the session. Participant cars go into
 * BundlePrefabPool under a car-name plus player-id key, loaded from Resources or from asset
 * bundles depending on isAssetBundleMode. The public ...CallBack methods read their input from
 * GameData.Instance, so each must run only after the matching request has filled that data.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.SceneManagement;
using System.Resources;
namespace IxveTo
{
    /// <summary>
    /// Every coroutine here (lobby start, car pooling, track loading, quitting) runs on this
    /// MonoBehaviour, so deactivating or destroying its GameObject stops any of them partway
    /// through.
    /// </summary>
    public class MainUtility : MonoBehaviour
    {
        public int targetFPS = 60;
        public Quality_Level defaultQualityLevel = Quality_Level.Low;
        /// <summary>
        /// Written to the TotalScores preference only during the first-run setup in Awake; changing
        /// it later has no effect on an existing install.
        /// </summary>
        public int startingScore = 1400;
        /// <summary>
        /// Seconds that SetTrue, SetFalse and ToggleObject wait before changing a target's active
        /// state; with zero the change still happens one frame later, after the coroutine's first
        /// yield.
        /// </summary>
        public float fadeDelay;
        public CarSelect carSelect;
        public AudioSource clickSound;
        /// <summary>
        /// Overlay shown by LoadLevel and LoadTrackScene. It is hidden again here only when an
        /// asset-bundle track load reports failure in RunTrackLoadThenClearFlag.
        /// </summary>
        public GameObject Loading;
        public GameObject exitMenu;
        public TMP_InputField playerName;
        public TMP_InputField roomName;

        public TMP_InputField trackName;
        public TMP_InputField lapName;
        public TMP_InputField tournamentId;
        public TMP_InputField matchId;
        public TMP_InputField teamId;
        public TMP_InputField userId;

        [SerializeField]
        public GameObject exitButton;

        /// <summary>
        /// The two steps of the offline join flow: the match-id popup opens first, and the
        /// player-id popup replaces it once the tournament lookup callback runs.
        /// </summary>
        public GameObject offlineMatchIdPopup;
        public GameObject offlinePlayerIdPopup;

        public TMP_InputField offlineMatchId;
        public TMP_InputField offlinePlayerDisplayId;
        public TextMeshProUGUI offlineMatchIdErrorTxt;
        public TextMeshProUGUI offlinePlayerDisplayIdErrorTxt;
        public TextMeshProUGUI offlineTournamentTitle;
        public TextMeshProUGUI offlineStageNameTitle;

        [Header("Spectator Mode")]
        public GameObject spectatorModeMatchIdPopup;
        public TMP_InputField spectatorModeMatchId;
        public TextMeshProUGUI spectatorModeMatchIdErrorTxt;

        public GameObject trainingPopup;

        private string defaultTrack = "spacircuit";

        [Header("Quick Play UI")]
        public GameObject quickPlayPopup;
        /// <summary>
        /// Hidden while the quick play or training popups are open;
        /// TrainingModeScreenBackButtonClicked turns it back on.
        /// </summary>
        public GameObject mainScene;
        public GameObject lapSelectionPopup;
        public GameObject trackSelectionPopup;
        public GameObject timeSelectionPopup;

        [Header("Button Parents")]
        public Transform lapButtonsParent;
        public Transform trackButtonsParent;
        public Transform timerButtonsParent;

        [Header("Continue Buttons")]
        public GameObject continueBtnForHotTrack;
        public GameObject continueBtnForTimeTrailTrack;

        public ScrollRect trackScrollRect; // Assign your HorizontalScrollRect
        public Button trackPrevButton;    // Optional: Prev button
        public Button trackNextButton;    // Optional: Next button
        public float scrollSpeed = 0.2f; // Normalized scroll amount per click
        /// <summary>
        /// Time of day that SelectDefaultTrack writes into the session whenever the track popup
        /// opens from the lap popup.
        /// </summary>
        private string defaultSeason = "sunny";


        [SerializeField]
        private List<GameObject> lapButtons;

        [SerializeField]
        private List<GameObject> trackButtons;

        [SerializeField]
        private List<GameObject> timerButtons;

        /// <summary>
        /// Zero-based page of the track list. ContinueBtnForLap resets it to 0, and the
        /// Next/Previous methods keep it within 0 to totalPages - 1.
        /// </summary>
        private int currentPage = 0;

        /// <summary>
        /// Number of track buttons shown at once. For example, 5 tracks at 2 per page give pages
        /// {0,1}, {2,3} and {4}.
        /// </summary>
        private int itemsPerPage = 2;



        public TMP_Dropdown tournamentDropdown;
        public GameObject tournamentPopup;
        public GameObject singleWindowPopup;
        public TMP_InputField displayIdInput;
        [SerializeField] private ScrollRect scrollRect;


        [Header("References")]
        public PhotonLobbyManager photonLobbyManager;
        public GameObject participantBG;
        public GameObject waitingScreenStartGameDisableBtn;
        public GameObject waitingScreenStartGameEnableBtn;
        public GameObject waitingScreenPopup;
        public TextMeshProUGUI waitingScreenPopupContentText;
        public List<GameObject> dotImages;
        private int currentStartIndex;
        public GameObject spectatorImage;
        public void PauseAllSounds()
        {
            AudioListener.pause = true;
        }
        public void UnpauseAllSounds()
        {
            AudioListener.pause = false;
        }

        void Awake()
        {
            // GetInt returns 0 for a missing key, so this block runs on a fresh install and again
            // after preferences are cleared. It then stores the marker value so later launches
            // skip it.
            if (PlayerPrefs.GetInt("FirstRun") != 3)
            {

                //We can put more default stuff's here like video quality low , etc

                defaultQualityLevel = Quality_Level.High;
                PlayerPrefs.SetInt("Difficulty Level", 1);
                PlayerPrefs.SetInt("ControlType", 0);
                //The higher it is the faster you want the car accel
                PlayerPrefs.SetFloat("accelSensibility", 100);
                //The higher it is the SteeringWheel gets less sensitive to touch
                PlayerPrefs.SetFloat("SteeringWheelSens", 250);
                PlayerPrefs.SetInt("CarColor1", 2);
                PlayerPrefs.SetInt("CarColor2", 3);
                PlayerPrefs.SetFloat("Music", 0.7f);
                PlayerPrefs.SetInt("ShowPositionUI", 3);
                PlayerPrefs.SetInt("RenderTrees", 3);
                PlayerPrefs.SetInt("Car0", 3);
                PlayerPrefs.SetInt("Level0", 3);

                //The Below Value Set is For Defalut Lock Level
                PlayerPrefs.SetInt("Award_Level_0", 3);
                PlayerPrefs.SetInt("Award_Level_1", 3);
                PlayerPrefs.SetInt("Award_Level_2", 3);
                PlayerPrefs.SetInt("Award_Level_3", 3);

                // Seeds the score total from the inspector's startingScore, which is 1400 unless
                // changed on the component.
                PlayerPrefs.SetInt("TotalScores", startingScore);
                PlayerPrefs.SetInt("Dynamic Camera", 3);
                PlayerPrefs.SetInt("Show FPS", 0);
                PlayerPrefs.SetInt("TerrainQuality", 2);
                PlayerPrefs.SetInt("MotionBlur", 0);
                PlayerPrefs.SetInt("DepthOfField", 0);
                PlayerPrefs.SetInt("SSR", 0);
                // Written after every default above, so the marker is stored only once the rest of
                // the setup has been written.
                PlayerPrefs.SetInt("FirstRun", 3);
            }
        }

        void Start()
        {
            if (GameSessionManager.Instance != null)
            {
                // 🔥 LOAD SPECIFIC SETUP
                string savedCar = PlayerPrefs.GetString("SelectedCarName", "F1-75-V 0.1");
                string savedDriver = PlayerPrefs.GetString("SelectedDriverName", "Rowan Hale");

                // GetString's fallback applies only when the key is missing; a stored empty string
                // would get past it, so it is replaced here with the same default.
                if (string.IsNullOrEmpty(savedCar)) savedCar = "F1-75-V 0.1";
                if (string.IsNullOrEmpty(savedDriver)) savedDriver = "Rowan Hale";

                GameSessionManager.Instance.trainingCar = savedCar;
                GameSessionManager.Instance.trainingDriver = savedDriver;

                Debug.Log($"🏁 Session Setup Loaded: Car='{savedCar}', Driver='{savedDriver}'");
            }
            // Offline mode always starts on the match-id step, with its error text cleared and the
            // player-id step hidden.
            if (GameSessionManager.Instance.isOfflineMode)
            {
                Debug.Log("True");
                offlineMatchIdPopup.SetActive(true);
                offlineMatchIdErrorTxt.text = "";
                offlinePlayerIdPopup.SetActive(false);
            }
            // ✅ Handle Spectator Mode Popup
            if (GameSessionManager.Instance.isSpectatorLocal)
            {
                Debug.Log("True");
                spectatorModeMatchIdPopup.SetActive(true);
                spectatorModeMatchIdErrorTxt.text = "";
            }
            // When the host drives the session, the four ID fields are hidden and the exit button
            // is shown; in standalone use the fields stay visible for manual entry and the exit
            // button is hidden.
            if (CommunicationManager.Instance != null)
            {
                if (CommunicationManager.Instance.isCommunicate)
                {
                    userId.gameObject.SetActive(false);
                    teamId.gameObject.SetActive(false);
                    matchId.gameObject.SetActive(false);
                    tournamentId.gameObject.SetActive(false);
                    exitButton.SetActive(true);
                }
                else
                {
                    // The textboxes will just show the default text set in the Unity Inspector.
                    userId.gameObject.SetActive(true);
                    teamId.gameObject.SetActive(true);
                    matchId.gameObject.SetActive(true);
                    tournamentId.gameObject.SetActive(true);
                    exitButton.SetActive(false);
                }
            }

            // The host's mode string picks the flow: "Compete" goes straight to the lobby preview,
            // "Training" opens the training popup, and "Time Trial" and "Windowed" start quick
            // races. Any other value does nothing.
            if (CommunicationManager.Instance != null && CommunicationManager.Instance.isCommunicate)
            {
                Debug.Log("Flutter Mode : " + GameSessionManager.Instance.flutterMode);
                if (GameSessionManager.Instance.flutterMode == "Compete")
                {
                    StartCoroutine(InitializeLobbySequence());
                }
                else if (GameSessionManager.Instance.flutterMode == "Training")
                {
                    TrainingButtonClicked();
                }
                else if (GameSessionManager.Instance.flutterMode == "Time Trial")
                {
                    QuickPlayTimeTrialButtonClicked();
                }

                else if (GameSessionManager.Instance.flutterMode == "Windowed")
                {
                    QuickPlayHotLapButtonClicked();
                }
            }
            // A spectator that is not local joins the lobby preview directly. Local spectators
            // instead wait for a match id from their popup.
            if (GameSessionManager.Instance.isSpectator && !GameSessionManager.Instance.isSpectatorLocal)
            {
                StartCoroutine(InitializeLobbySequence());
            }
            if (GameSessionManager.Instance.isOfflineMode)
            {
                Debug.Log("InOfflineModeFailed" + PlayerPrefs.GetString("InOfflineModeFailed"));
                // The failure reason is read from preferences stored before this scene loaded, and
                // each matching branch maps one reason to its own message on the match-id popup.
                if (PlayerPrefs.GetString("InOfflineModeFailed") == "FailedToJoinRoom")
                {
                    Debug.Log("FailedToJoinRoom");
                    offlineMatchIdErrorTxt.text = "Player Already Exist.Try Another Player ID";
                    // Clearing the stored reason makes the message appear on only one menu load,
                    // instead of every time the scene returns.
                    PlayerPrefs.SetString("InOfflineModeFailed", "");
                }
                else if (PlayerPrefs.GetString("InOfflineModeFailed") == "UserDisqualified")
                {
                    Debug.Log("UserDisqualified");
                    offlineMatchIdErrorTxt.text = "Cannot Able To Join User Disqualified";
                    PlayerPrefs.SetString("InOfflineModeFailed", "");
                }
                else if (PlayerPrefs.GetString("InOfflineModeFailed") == "MatchCompleted")
                {
                    Debug.Log("MatchCompleted");
                    offlineMatchIdErrorTxt.text = "Cannot Able To Join Completed Match";
                    PlayerPrefs.SetString("InOfflineModeFailed", "");
                }
            }
        }

        public void SpectatorModeMatchIDContinueBtn()
        {
            // When the guard returns false, nothing else runs; the method hands itself to the
            // guard as the argument.
            if (!UiManager.Instance.GuardInternetConnection(SpectatorModeMatchIDContinueBtn))
            {
                return;
            }
            string roomCode = spectatorModeMatchId.text;
            Debug.Log("APICallForGetTournamentPartForPC");

            Debug.Log("Roomcode" + roomCode);
            // An empty match id only shows a prompt. A non-empty one clears the old error and
            // sends the id to the tournament lookup.
            if (string.IsNullOrEmpty(spectatorModeMatchId.text))
            {
                spectatorModeMatchIdErrorTxt.text = $"Please Enter Match Id...";
                return;
            }
            else
            {
                spectatorModeMatchIdErrorTxt.text = "";
            }
            GetTournamentDetailForOfflineMode.Instance.APIforGetTournamentListForOfflineMode(roomCode);
        }

        public void SpectatorModeTournamentListCallBack()
        {
            // Reads the tournament lookup result, so it must run only after that request has
            // stored its data in GameData.
            GameData.TournamentListData tournamentData = GameData.Instance.getTournamentListDetails.data;
            GameSessionManager.Instance.matchID = tournamentData.match_id;
            GameSessionManager.Instance.tournamentID = tournamentData.t_id;

            // A fresh random ID each time means the spectator will not match any participant's
            // player_id, so InitializeLobbySequence's ready-status check finds no entry and goes
            // on to the preview step.
            string spectatorUserID = System.Guid.NewGuid().ToString();

            // Assign it to the session manager
            GameSessionManager.Instance.userID = spectatorUserID;

            Debug.Log("Match Id :" + GameSessionManager.Instance.matchID);
            Debug.Log("User Id :" + GameSessionManager.Instance.userID);
            Debug.Log("Generated Spectator UserID: " + spectatorUserID);
            StartCoroutine(InitializeLobbySequence());

        }
        public void SpectateButtonClicked()
        {
            // Does nothing unless the session is already flagged as spectator; the four typed IDs
            // then replace the session's values before the lobby starts.
            if (GameSessionManager.Instance.isSpectator)
            {
                GameSessionManager.Instance.userID = userId.text;
                GameSessionManager.Instance.teamID = teamId.text;
                GameSessionManager.Instance.matchID = matchId.text;
                GameSessionManager.Instance.tournamentID = tournamentId.text;

                StartCoroutine(InitializeLobbySequence());
            }
        }
        public void OfflineModeMatchIDContinueBtn()
        {
            // 🔥 Internet guard
            if (!UiManager.Instance.GuardInternetConnection(OfflineModeMatchIDContinueBtn))
            {
                return;
            }
            // Same validation as the spectator path: an empty match id stops with a prompt,
            // otherwise the id goes to the same tournament lookup request.
            string roomCode = offlineMatchId.text;
            Debug.Log("APICallForGetTournamentPartForPC");

            Debug.Log("Roomcode" + roomCode);
            if (string.IsNullOrEmpty(offlineMatchId.text))
            {
                offlineMatchIdErrorTxt.text = $"Please Enter Match Id...";
                return;
            }
            else
            {
                offlineMatchIdErrorTxt.text = "";
            }
            GetTournamentDetailForOfflineMode.Instance.APIforGetTournamentListForOfflineMode(roomCode);
        }
        public void OnValueChangedForMatchIdField()
        {
            // Wired to the input field's value-changed event, so any edit clears the error from
            // the previous attempt.
            offlineMatchIdErrorTxt.text = "";
        }
        public void OnValueChangedForPlayerIdField()
        {
            offlinePlayerDisplayIdErrorTxt.text = "";
        }
        public void QuickPlayModeOfflineGetTournamentListCallBack()
        {
            // Moves the offline flow to its second step, showing the tournament name and stage
            // name in upper case on the player-id popup, and hides the loading screen.
            GameData.TournamentListData tournamentData = GameData.Instance.getTournamentListDetails.data;
            Debug.Log("CallBackforAPICallForPatictpantForPC");
            offlineMatchIdPopup.SetActive(false);
            offlinePlayerIdPopup.SetActive(true);
            offlinePlayerDisplayIdErrorTxt.text = "";
            offlineTournamentTitle.text = tournamentData.name.ToUpper();
            offlineStageNameTitle.text = tournamentData.stage_name.ToUpper();
            UiManager.Instance.SetLoadingScreen(false);
        }

        // WAITING POPUP START GAME BUTTON SHOW
        public void WaitingPopupStartGameBtn()
        {
            // Starts the lobby sequence after a 4-second delay. Invoke finds the callback by its
            // name as a string, so renaming WaitingPopupStartGameBtnCallBack would stop this
            // without a compile error.
            Invoke("WaitingPopupStartGameBtnCallBack", 4f);
        }
        public void WaitingPopupStartGameBtnCallBack()
        {
            StartCoroutine(InitializeLobbySequence());
        }
        public void ErrorMessageForWrongMatchID(string message)
        {
            offlineMatchIdErrorTxt.text = message;
        }
        public void ErrorMessageForWrongPlayerID(string message)
        {
            offlinePlayerDisplayIdErrorTxt.text = message;
        }
        public void OfflinePlayerDisplayIDContinueBtn()
        {
            // 🔥 Internet guard
            if (!UiManager.Instance.GuardInternetConnection(OfflinePlayerDisplayIDContinueBtn))
            {
                return;
            }
            // The display id is stored in the session before the empty check, so an empty entry
            // still replaces the session value while showing the prompt.
            GameSessionManager.Instance.player_DisplayId = offlinePlayerDisplayId.text;
            string roomCode = offlineMatchId.text;
            Debug.Log("APICallForGetPartForPC");
            if (string.IsNullOrEmpty(offlinePlayerDisplayId.text))
            {
                offlinePlayerDisplayIdErrorTxt.text = $"Please Enter Player Id...";
                return;
            }
            else
            {
                offlinePlayerDisplayIdErrorTxt.text = "";
            }
            Debug.Log("Roomcode" + roomCode);
            Debug.Log("PlayerDisplayId" + offlinePlayerDisplayId.text);

            // Sends both the match id from the first step and the typed display id; the reply is
            // handled in QuickPlayModeOfflineGetParticipantCallBack.
            GetParticipantAPIListForOfflineMode.Instance.APIforGetParticipantsForPC(roomCode, offlinePlayerDisplayId.text);
        }

        public void QuickPlayModeOfflineGetParticipantCallBack()
        {
            Debug.Log("CallBackforAPICallForPatictpantForPC");
            GameData.MatchData matchData = GameData.Instance.getParticipantDetails.data;

            // Acts only in offline mode. With no matching participant it does nothing, so the
            // player-id popup stays open with no message.
            if (GameSessionManager.Instance.isOfflineMode)
            {
                // 🔥 Normalize and compare player_display_id
                GameData.ParticipantData matchedPlayer = matchData.participants.Find(p =>
                    string.Equals(p.player_display_id.Trim(), GameSessionManager.Instance.player_DisplayId.Trim(), StringComparison.OrdinalIgnoreCase)
                );

                if (matchedPlayer != null)
                {
                    Debug.Log("ParticipantUSeId" + matchedPlayer.player_id);
                    GameSessionManager.Instance.userID = matchedPlayer.player_id;
                    GameSessionManager.Instance.teamID = matchedPlayer.team_id;
                    GameSessionManager.Instance.tournamentID = matchData.tournament_id;
                    GameSessionManager.Instance.matchID = matchData.match_id;
                    // The matched participant's ids fill the session before the waiting popup
                    // opens, because the lobby sequence started from that popup reads them.
                    waitingScreenPopup.SetActive(true);
                }
            }
        }
        //TOURNAMENT POPUP BUTTON-FOR SINGLEWINDOW MODE
        public void OnTournamentButtonClick()
        {
            if (!UiManager.Instance.GuardInternetConnection(OnTournamentButtonClick))
            {
                return;
            }
            // Shows the popup, resets the dropdown to its placeholder and starts a fresh
            // tournament list request.
            tournamentPopup.SetActive(true);
            OnTournamentPanelOpen();
        }
        // TOURNAMENT POPUP ON OPEN
        public void OnTournamentPanelOpen()
        {
            currentStartIndex = 0;
            OpenTournamentPopup();
            GetTournamentsListAPI.Instance.APIforGetTournamentList();
        }
        public void OpenTournamentPopup()
        {
            // Index 0 is the placeholder entry. RefreshShownValue updates the caption so it
            // matches the value set in code.
            tournamentDropdown.value = 0;
            tournamentDropdown.RefreshShownValue();
            tournamentPopup.SetActive(true);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape toggles the exit menu, so a second press closes it.
                exitMenu.SetActive(!exitMenu.activeSelf);
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                //Give coins if you input (E)
                PlayerPrefs.SetInt("Coins", PlayerPrefs.GetInt("Coins") + 14000);
            }
        }



        public void Exit()
        {
            // The click sound is started before quitting; Application.Quit has no effect inside
            // the editor.
            SoundManager.Instance.PlayClick();
            Application.Quit();
        }

        public void SetTrue(GameObject target)
        {
            //Turns the target GameObject on
            //The GameObject with the script (Or it's parent) must be on for the Coroutine call to work
            StartCoroutine(Delay_True(target));

        }

        public void SetFalse(GameObject target)
        {
            //Turns the target GameObject off - The GameObject with the script (Or it's parent) must be on for the Coroutine call to work
            StartCoroutine(Delay_False(target));
        }


        public void ToggleObject(GameObject target)
        {
            //This function toggles the target GameObject. It also accounts for fade mode and delay 
            StartCoroutine(Delay_Toggle(target));
        }


        IEnumerator Delay_False(GameObject target)
        {
            // Unlike the other two delays, hiding does not start a fade; it only waits fadeDelay
            // seconds.
            yield return new WaitForSeconds(fadeDelay);
            target.SetActive(false);
        }

        IEnumerator Delay_True(GameObject target)
        {
            //Fade Mode
            if (FindFirstObjectByType<FadeMode>())
            {
                FindFirstObjectByType<FadeMode>().Do_Fade();
            }

            yield return new WaitForSeconds(fadeDelay);
            target.SetActive(true);

        }

        IEnumerator Delay_Toggle(GameObject target)
        {
            //Fade Mode
            if (FindFirstObjectByType<FadeMode>())
            {
                FindFirstObjectByType<FadeMode>().Do_Fade();
            }

            yield return new WaitForSeconds(fadeDelay);
            // The active state is read after the wait, so two quick toggles both flip whatever
            // state exists when each one ends.
            target.SetActive(!target.activeSelf);

        }

        public void LoadLevel(string name)
        {
            // The overlay is turned on before the scene load, so it shows while the new scene is
            // loading.
            Loading.SetActive(true);
            SceneManager.LoadScene(name);
        }

        public void OpenURL(string val)
        {
            Application.OpenURL(val);
        }


        public void Click_Sound()
        {
            if (clickSound)
            {

                // PlayOneShot lets quick repeated clicks overlap instead of cutting each other
                // off; nothing plays when no AudioSource is assigned.
                clickSound.PlayOneShot(clickSound.clip);
            }
        }


        public void OnToggleAllowAI(bool enabled)
        {
            GameSessionManager.Instance.allowAI = enabled;
        }


        public void OnToggleIsSpectator(bool enabled)
        {
            GameSessionManager.Instance.isSpectator = enabled;
        }


        public void QuitApplication()
        {
            // Quitting waits for the car preview cleanup first, then goes one of three ways: the
            // host quits the app, offline mode returns to MainMenuScene, and everything else goes
            // to Launcher.
            StartCoroutine(QuitSequence());
        }
        private IEnumerator QuitSequence()
        {
            if (CarPreviewManager.Instance != null)
            {
                Debug.Log("🧹 Starting Memory Cleanup...");
                // Nesting the cleanup coroutine makes this sequence wait until cleanup has
                // finished before any scene change or host quit.
                yield return StartCoroutine(CarPreviewManager.Instance.CleanUpMemory());
                Debug.Log("✅ Cleanup Complete.");
            }
            if (CommunicationManager.Instance.isCommunicate)
            {
                CommunicationManager.Instance.QuitApplication("QuitApplication");
            }
            else if (GameSessionManager.Instance.isOfflineMode)
            {
                SceneManager.LoadScene("MainMenuScene");
            }
            else
            {
                SceneManager.LoadScene("Launcher");
            }
        }

        /// <summary>
        /// Starts the game: Sets data and initiates the Network/Car loading sequence.
        /// </summary>
        public void StartGame()
        {
            // Unlike StartGameSession, this always overwrites the session IDs with the input
            // fields, even when the host supplied them.
            GameSessionManager.Instance.userID = userId.text;
            GameSessionManager.Instance.teamID = teamId.text;
            GameSessionManager.Instance.matchID = matchId.text;
            GameSessionManager.Instance.tournamentID = tournamentId.text;

            Debug.Log("🚀 [MainUtility] Start: Loading Local Preview Only.");
            StartCoroutine(InitializeLobbySequence());
        }
        private IEnumerator InitializeLobbySequence()
        {
            // The mode is forced to Compete before anything else, so any later check of
            // currentGameMode sees the lobby flow even if the sequence stops early.
            GameSessionManager.Instance.currentGameMode = GameMode.Compete;
            Debug.Log("🚀 [MainUtility] Initializing Lobby...");


            bool apiDone = false;
            bool apiSuccess = false;

            string currentMatchId = GameSessionManager.Instance.matchID;

            // Without a match id there is nothing to request, so the sequence stops before
            // contacting the server.
            if (string.IsNullOrEmpty(currentMatchId))
            {
                Debug.LogError("❌ Match ID is missing in GameSessionManager!");
                yield break;
            }

            // The lambda sets flags that the following WaitUntil polls each frame; there is no
            // timeout, so the coroutine waits until the callback runs.
            GetParticipantsAPI.Instance.APIforGetParticipants(currentMatchId, (success) =>
            {
                apiDone = true;
                apiSuccess = success;
            }, true);

            // Wait until API finishes
            yield return new WaitUntil(() => apiDone);

            // 🔥 VALIDATION: Participant Data Must Exist
            if (!apiSuccess || GameData.Instance.getParticipantDetails?.data?.participants == null)
            {
                Debug.LogError("❌ Failed to fetch Participant Data at start. Cannot show preview.");
                yield break;
            }

            // 🔥 STATUS CHECK LOGIC
            string myID = GameSessionManager.Instance.userID;
            // The user is matched by exact player_id. When no entry matches, me is null and the
            // preview load goes ahead.
            var me = GameData.Instance.getParticipantDetails.data.participants
                            .Find(p => p.player_id == myID);

            // A player already "checked_in" or "late" is rejoining, so the garage preview is
            // skipped; any other status falls through to the load.
            if (me != null)
            {
                // If status is NOT Pending (so they are Checked In/Late), SKIP the load.
                // This prevents the "Jump to Game" picture change on rejoin.
                if (me.ready_status == "checked_in" || me.ready_status == "late")
                {
                    Debug.Log($"⚠️ [MainUtility] User status is '{me.ready_status}'. Skipping Garage Preview for faster Rejoin.");
                    yield break;
                }
            }

            Debug.Log("✅ [MainUtility] User is Pending. Loading Local Preview...");

            // Load ONLY the selected participant car
            if (!GameSessionManager.Instance.isSpectator)
            {
                // Non-spectators get their own car loaded into the preview and the spectator image
                // hidden. Spectators only get the image, and no car is loaded.
                if (CarPreviewManager.Instance != null)
                {
                    yield return CarPreviewManager.Instance.LoadParticipantCar();
                    spectatorImage.SetActive(false);
                }

            }
            else spectatorImage.SetActive(true);
        }

        /// <summary>
        /// Loads every participant's race car into BundlePrefabPool before a race. It calls
        /// onSuccess only when every car with a selection ends up in the pool, and onFailure on a
        /// missing pool, a failed or timed-out request, or the first car that fails to load.
        /// </summary>
        public IEnumerator RefreshParticipantsAndLoadCars(Action onSuccess, Action onFailure)
        {
            Debug.Log("🚀 [MainUtility] RefreshParticipantsAndLoadCars STARTED.");

            // Ensure Pool is clean
            if (BundlePrefabPool.Instance != null)
            {
                // The pool is emptied first, so every key checked below must come from this run's
                // loads.
                BundlePrefabPool.Instance.pool.Clear();
                Debug.Log("🧹 [MainUtility] BundlePrefabPool cleared.");
            }
            else
            {
                onFailure?.Invoke();
                yield break;
            }

            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(true);
            }


            // --- Check if official preview already exists ---
            bool shouldCallAPI = true;

            // If the user's cached status is already "checked_in" or "late", the participant data
            // already in GameData is reused and the request is skipped.
            if (GameData.Instance != null && GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                string myID = GameSessionManager.Instance.userID;
                var me = GameData.Instance.getParticipantDetails.data.participants.Find(p => p.player_id == myID);

                if (me != null && (me.ready_status == "checked_in" || me.ready_status == "late"))
                {
                    // Official preview already loaded, skip API refresh
                    shouldCallAPI = false;
                }
            }

            if (shouldCallAPI)
            {
                bool apiDone = false;
                bool apiSuccess = false;

                // The final false argument differs from the lobby sequence's call, which passes
                // true.
                GetParticipantsAPI.Instance.APIforGetParticipants(GameSessionManager.Instance.matchID, (success) =>
                {
                    apiDone = true;
                    apiSuccess = success;
                }, false);

                // The timeout counts down by frame time; at 60 fps it allows about 600 frames,
                // about ten seconds.
                float timeout = 10f;
                while (!apiDone && timeout > 0)
                {
                    timeout -= Time.deltaTime;
                    yield return null;
                }

                if (!apiDone || !apiSuccess)
                {
                    // The loading screen is hidden only on this early failure; the later success
                    // and failure paths leave it as it is.
                    if (UiManager.Instance != null) UiManager.Instance.SetLoadingScreen(false);
                    onFailure?.Invoke();
                    yield break;
                }
            }


            List<GameData.ParticipantData> participants = GameData.Instance.getParticipantDetails.data.participants;

            bool criticalError = false;
            string myUserID = GameSessionManager.Instance.userID;



            // Participants without a selected car are skipped and do not count as a failure.
            foreach (var p in participants)
            {
                if (p.selected_car != null)
                {
                    string carName = p.selected_car.car_name;
                    string bundleName = p.selected_car.bundle_name;
                    string pID = p.player_id;
                    bool isOpponent = pID != myUserID;

                    // Unique Key construction
                    string poolKey = carName + "_" + pID;

                    // Check if already loaded
                    if (BundlePrefabPool.Instance.HasPrefab(poolKey))
                    {
                        Debug.Log($"⏩ {poolKey} already in pool, skipping load.");
                        continue;
                    }

                    // --- LOAD LOGIC ---
                    if (GameSessionManager.Instance.isAssetBundleMode)
                    {
                        // Asset-bundle mode also passes the participant's driver name, which is
                        // used to load driver textures.
                        yield return LoadCarFromDiskToPool(bundleName, carName, isOpponent, pID, p.driver.driver_name);
                    }
                    else
                    {
                        yield return LoadCarFromResourcesToPool(bundleName, carName, isOpponent, pID);
                    }

                    // Verify Load Success (Using Unique Key)
                    if (!BundlePrefabPool.Instance.HasPrefab(poolKey))
                    {
                        Debug.LogError($"❌ [Check] {poolKey} NOT found after load!");
                        criticalError = true;
                        break;
                    }
                }
            }

            if (criticalError)
            {
                onFailure?.Invoke();
            }

            else
            {
                // 🔥 DISABLE CAR ROTATION FOR ASSET BUNDLE
                if (CarPreviewManager.Instance != null)
                {
                    // Before reporting success, the preview manager is told the game is starting.
                    CarPreviewManager.Instance.SetGameStarting();
                }

                onSuccess?.Invoke();
            }
        }

        /// <summary>
        /// Builds a Resources path for one participant's car and registers the loaded prefab under
        /// the same car-name plus player-id key that RefreshParticipantsAndLoadCars checks.
        /// </summary>
        private IEnumerator LoadCarFromResourcesToPool(string bundleName, string carName, bool isOpponent, string pID)
        {
            string poolKey = carName + "_" + pID;
            // The quality folder depends on whether the car is an opponent's.
            string q = GetResourceQualitySuffix(isOpponent);

            string coreName;
            // Spectator takes precedence: in a spectator session every car, including the user's
            // own, uses the spectator variant.
            if (GameSessionManager.Instance.isSpectator)
            {
                coreName = "Core_" + bundleName + "_Car_Spectator";
            }
            else if (isOpponent)
            {
                coreName = "Core_" + bundleName + "_Opponent_Car";
            }
            else
            {
                coreName = "Core_" + bundleName + "_Car";
            }

            string resourcePath;
            // When the default-asset switch is on, the path comes from DefaultAssetManager, and
            // bundle name, car name and role are not used.
            if (DefaultAssetManager.Instance != null && DefaultAssetManager.Instance.LoadDefalutAsset)
            {
                resourcePath = DefaultAssetManager.Instance.GetDefaultCarResourcePath(q);
                Debug.Log($"🔄 [Resources Pool] Loading from Defaults: {resourcePath}");
            }
            else
            {
                // For example, bundle "B" with quality folder "Q" gives
                // "Cars/Core_B_Car/Q/Core_B_Car/Game_Car".
                resourcePath = "Cars/" + coreName + "/" + q + "/" + coreName + "/Game_Car";
                Debug.Log($"🚀 [Resources Pool] Attempting Load: {resourcePath}");
            }

            ResourceRequest request = Resources.LoadAsync<GameObject>(resourcePath);
            yield return request;

            if (request.asset == null)
            {
                Debug.LogWarning("⚠️ [Resources Pool] Path failed, trying fallback...");
                // The fallback uses the car name, not the bundle name: "Cars/<carName>/Game_Car".
                string fallbackPath = "Cars/" + carName + "/Game_Car";
                request = Resources.LoadAsync<GameObject>(fallbackPath);
                yield return request;
            }

            if (request.asset != null)
            {
                BundlePrefabPool.Instance.RegisterPrefab(poolKey, request.asset as GameObject);
                Debug.Log($"✅ [Resources Pool] Registered: {poolKey}");
            }
            else
            {
                // The logged path is the first one tried, even when the fallback also failed.
                Debug.LogError($"❌ [Resources Pool] CRITICAL: Could not find car in Resources. Ensure it is in a folder named 'Resources' and path matches: {resourcePath}");
            }
        }

        /// <summary>
        /// Loads the car and driver texture bundles and then the core mesh bundle for one
        /// participant, and registers the car prefab in the pool. On every failure it only logs,
        /// leaving the caller to detect the missing key.
        /// </summary>
        private IEnumerator LoadCarFromDiskToPool(string carIdentifier, string prefabName, bool isOpponent, string pID, string driverName)
        {
            Debug.Log($"🔄 [DiskToPool] Syncing Car: {prefabName} (Using Core Mesh) for Player: {pID}");
            string poolKey = prefabName + "_" + pID;

            // This check repeats the caller's check, so calling this coroutine on its own also
            // skips cars already pooled.
            if (BundlePrefabPool.Instance.HasPrefab(poolKey))
            {
                Debug.Log($"✅ [DiskToPool] {poolKey} already in Pool. Skipping logic.");
                yield break;
            }

            // The texture asset name is the car name in lower case with spaces and dots turned
            // into underscores; for example "Comet GT 2.0" becomes "comet_gt_2_0".
            string carTextureName = prefabName.ToLower().Replace(" ", "_").Replace(".", "_");
            GetQualitySuffix();

            // Core mesh bundle depends on the viewer role
            string hardcodedCoreBundle = "Core_" + carIdentifier;
            // Core bundle names follow the viewer role: "Core_X" for the user's own car,
            // "Core_X_Opponent" for others, and "Core_X_Spectator" for every car when spectating.
            if (!GameSessionManager.Instance.isSpectator)
            {
                if (isOpponent)
                    hardcodedCoreBundle += "_Opponent";
            }
            else
            {
                hardcodedCoreBundle += "_Spectator";
            }

            string tourneyID = null;
            string freePlayID = null;
            // Tournament modes look up assets by tournament ID, while the two training modes use
            // the active free-play asset ID instead. Exactly one of the two is non-null.
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial && GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
            {
                tourneyID = GameSessionManager.Instance.tournamentID;
            }
            else
            {
                freePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }

            // Car textures
            string carTexturePath = DatabaseManager.Instance.GetGameAssetPath(carTextureName, DatabaseManager.CAT_ID_TEXTURES, tourneyID, freePlayID);
            // The car texture bundle is loaded before the core mesh bundle; an unresolved path
            // skips it without error.
            if (!string.IsNullOrEmpty(carTexturePath))
            {
                AssetBundle texBundle = null;
                yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(carTexturePath, (bundle) =>
                {
                    texBundle = bundle;
                });
            }

            // Driver textures
            string driverTexturePath = DatabaseManager.Instance.GetGameAssetPath(driverName, DatabaseManager.CAT_ID_DRIVER_TEXTURES, tourneyID, freePlayID);
            // Driver textures are looked up by the participant's driver name, and likewise skipped
            // when no path resolves.
            if (!string.IsNullOrEmpty(driverTexturePath))
            {
                AssetBundle drvTexBundle = null;
                yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(driverTexturePath, (bundle) =>
                {
                    drvTexBundle = bundle;
                });
            }

            // The core mesh bundle lookup never uses the tournament ID, only the free-play ID. A
            // missing path ends the load before any mesh is read.
            string carBundlePath = DatabaseManager.Instance.GetGameAssetPath(hardcodedCoreBundle, DatabaseManager.CAT_ID_CARS, null, freePlayID);
            if (string.IsNullOrEmpty(carBundlePath))
            {
                Debug.LogError($"❌ [DiskToPool] Failed to resolve paths for: {prefabName}");
                yield break;
            }

            // Used only in the error message when the bundle fails to load.
            string carBundleFileName = Path.GetFileName(carBundlePath).ToLower();
            AssetBundle carBundle = null;
            yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(carBundlePath, (bundle) =>
            {
                carBundle = bundle;
            });

            if (carBundle != null)
            {
                string gameAssetName = "Game_" + prefabName;
                // Asset names are tried in order: "Game_" plus the prefab name, then the bare
                // prefab name, then "Game_Car". The first one found is registered.
                AssetBundleRequest assetReq = carBundle.LoadAssetAsync<GameObject>(gameAssetName);
                yield return assetReq;

                if (assetReq.asset == null)
                {
                    assetReq = carBundle.LoadAssetAsync<GameObject>(prefabName);
                    yield return assetReq;
                }

                if (assetReq.asset == null)
                {
                    assetReq = carBundle.LoadAssetAsync<GameObject>("Game_Car");
                    yield return assetReq;
                }

                if (assetReq.asset != null)
                {
                    BundlePrefabPool.Instance.RegisterPrefab(poolKey, assetReq.asset as GameObject);
                    Debug.Log($"✅ [Pool] Registered Prefab with Unique ID: {poolKey}");
                }
                else
                {
                    Debug.LogError($"❌ [Pool] Could not find asset '{prefabName}' inside bundle!");
                }
            }
            else
            {
                Debug.LogError($"❌ [CarBundle] Critical failure: carBundle is null for {carBundleFileName}");
            }
        }

        public void CarCustomize()
        {
            SoundManager.Instance.PlayClick();
            // The typed user ID is used only if the session has none, so an ID set by the host or
            // a lobby flow is kept when moving to the customization scene.
            if (string.IsNullOrEmpty(GameSessionManager.Instance.userID))
                GameSessionManager.Instance.userID = userId.text;

            SceneManager.LoadScene("CarCustomization");
        }

        public void DriverCustomize()
        {
            SoundManager.Instance.PlayClick();
            // Same rule as CarCustomize: an existing session user ID is kept.
            if (string.IsNullOrEmpty(GameSessionManager.Instance.userID))
                GameSessionManager.Instance.userID = userId.text;

            SceneManager.LoadScene("DriverCustomize");
        }

        public void StartGameSession()
        {
            // Only force-update from UI for legacy standalone modes.
            // In Flutter mode, uid/match_id/tournament_id are authoritative from URL params.
            if (!CommunicationManager.Instance.isCommunicate)
            {
                GameSessionManager.Instance.userID = userId.text;
                GameSessionManager.Instance.teamID = teamId.text;
                GameSessionManager.Instance.matchID = matchId.text;
                GameSessionManager.Instance.tournamentID = tournamentId.text;
            }
            GameMode currentMode = GameSessionManager.Instance.currentGameMode;

            Debug.Log($"🚀 [MainUtility] Starting Game Session. Mode: {currentMode}");

            // Training modes run offline
            if (currentMode == GameMode.Training_TimeTrial || currentMode == GameMode.Training_HotLap)
            {
                Debug.Log($"✅ [MainUtility] Training Mode Detected. Skipping API.");

                // Training shows the loading screen and loads the track after 4 seconds, using the
                // track, laps and time already stored by the selection popups.
                UiManager.Instance.SetLoadingScreen(true);
                Invoke("LoadTrackScene", 4f);
                return; // 🛑 Stop here. Do NOT call API.
            }

            // 1. ONLINE MODE: Normal Flow (Compete Mode)
            Debug.Log($"📡 [MainUtility] Online Mode ({currentMode}). Fetching API Data...");

            // The final true argument matches the lobby sequence's call.
            GetParticipantsAPI.Instance.APIforGetParticipants(
                GameSessionManager.Instance.matchID,
                (isSuccess) =>
                {
                    if (isSuccess)
                    {
                        Debug.Log("✅ [MainUtility] API Success. Loading Game Scene...");

                        if (GameData.Instance.getParticipantDetails?.data != null)
                        {
                            // The track comes from the match data and replaces any track chosen in
                            // the menu before the scene loads. On failure or null data only an
                            // error is logged, and no scene loads.
                            string track = GameData.Instance.getParticipantDetails.data.track_name;

                            GameSessionManager.Instance.track = track;


                            LoadTrackScene();
                        }

                        else
                        {
                            Debug.LogError("❌ [MainUtility] API Data is null! Cannot load track.");
                        }
                    }
                    else
                    {
                        Debug.LogError("❌ [MainUtility] Failed to get participant list or No Internet.");
                    }
                },true
            );
        }

        public void LoadTrackScene()
        {
            // Dashboard images are evicted before the duplicate-call guard, so a repeated call
            // still evicts them.
            if (DashBoardUIScript.Instance != null)
            {
                DashBoardUIScript.Instance.EvictDashboardOnlyImages();
            }
            // The guard stops a second call, for example from the 4-second Invoke and a button
            // press together, from starting a second load while one is running.
            if (isLoadingTrack)
            {
                Debug.LogWarning("⚠️ [MainUtility] LoadTrackScene called while a track load is already in progress. Ignoring duplicate call.");
                return;
            }
            isLoadingTrack = true;
            string trackIdentifier = "";
            string tournamentID = null;
            string freePlayID = null;

            // Without a session no track can be chosen, so the guard is reset and nothing loads.
            if (GameSessionManager.Instance == null)
            {
                // 🛑 Safety: REFUSE to write defaults if no session / invalid state
                isLoadingTrack = false;
                return;
            }
            // Free Play with default assets: DefaultAssetManager handles its own scene load directly.
            if ((GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
                 GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
                 GameSessionManager.Instance.currentGameMode == GameMode.Practice) &&
                DefaultAssetManager.Instance != null &&
                DefaultAssetManager.Instance.LoadDefalutAsset)
            {
                GameData.Instance?.ClearPreGameplayData();
                DefaultAssetManager.Instance.LoadDefaultAssetsForFreePlay();
                DefaultAssetManager.Instance.LoadDefaultTrackScene();
                isLoadingTrack = false;
                return;
            }

            // Respect the session's current track selection.
            trackIdentifier = GameSessionManager.Instance.track;
            // Spaces are removed, so "Spa Circuit" becomes "SpaCircuit", which the alias check
            // below then turns into "spacircuit".
            trackIdentifier = trackIdentifier?.Replace(" ", "");

            // Non-training modes take time of day and weather from the match's track settings,
            // using "Sunset" and "Clear / Sunny" for any missing value. Training modes keep the
            // popup choices.
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap && GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial)
            {
                // ONLINE MODE: Standard synchronization
                var trackTypeData = (GameData.Instance != null && GameData.Instance.getParticipantDetails != null && GameData.Instance.getParticipantDetails.data != null)
                                    ? GameData.Instance.getParticipantDetails.data.track_settings
                                    : null;
                if (trackTypeData == null || string.IsNullOrEmpty(trackTypeData.track_type) || string.IsNullOrEmpty(trackTypeData.weather))
                {
                    Debug.LogWarning("⚠️ [MainUtility] Weather/time-of-day data null or missing. Defaulting.");
                }
                GameSessionManager.Instance.selectedTimeOfDay = !string.IsNullOrEmpty(trackTypeData?.track_type) ? trackTypeData.track_type : "Sunset";
                
                string weatherType = !string.IsNullOrEmpty(trackTypeData?.weather) ? trackTypeData.weather : "Clear / Sunny";
                GameSessionManager.Instance.selectedWeather = weatherType;
            }
            else
            {
                // OFFLINE MODE: Preserve selections made in UI (Time of Day / Weather) 
                if (string.IsNullOrEmpty(GameSessionManager.Instance.selectedTimeOfDay)) GameSessionManager.Instance.selectedTimeOfDay = "Sunset";
                // Training only fills in a blank choice, so a value set in the selection popups is
                // kept.
                if (string.IsNullOrEmpty(GameSessionManager.Instance.selectedWeather)) GameSessionManager.Instance.selectedWeather = "Clear / Sunny";
            }

            // Pre-gameplay data is cleared only after the track settings above have been read from
            // it.
            GameData.Instance?.ClearPreGameplayData();
            // SpaCircuit ID correction
            if (string.IsNullOrEmpty(trackIdentifier) || trackIdentifier == "F_Track_1" || trackIdentifier.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
            {
                trackIdentifier = "spacircuit";
            }

            // Tournament modes pass the tournament ID, and training passes the free-play asset ID,
            // for the asset path lookups.
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap && GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial)
            {
                tournamentID = GameSessionManager.Instance.tournamentID;
            }
            else
            {
                freePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }
            Debug.Log("🚀 [MainUtility] Requesting Load. ID: " + trackIdentifier + " | Season: " + GameSessionManager.Instance.selectedTimeOfDay);

            if (Loading != null)
            {
                //if you want to use a loading screen for your game Scene
                Loading.SetActive(true);
            }

            // In bundle mode the guard stays set until the load coroutine ends. In scene mode it
            // is cleared right after LoadScene, which switches scenes at the end of the frame.
            if (GameSessionManager.Instance.isAssetBundleMode)
            {
                StartCoroutine(RunTrackLoadThenClearFlag(trackIdentifier, tournamentID, freePlayID));
            }
            else
            {
                SceneManager.LoadScene(trackIdentifier);
                isLoadingTrack = false;
            }
        }

        private bool isLoadingTrack = false;

        /// <summary>
        /// Runs the track load, then clears the isLoadingTrack guard and hides the
        /// loading screen when the load did not succeed.
        /// </summary>
        private System.Collections.IEnumerator RunTrackLoadThenClearFlag(string identifier, string tournamentID, string freePlayID)
        {
            // The track load runs to completion here; the flag and overlay handling below wait
            // until it finishes.
            yield return PreLoadCleanup(identifier, tournamentID, freePlayID);

            // Always clear the in-flight guard
            isLoadingTrack = false;

            // If the download failed/was cancelled, hide the loading overlay so the user
            // is not permanently trapped behind a spinner with no way forward.
            if (GameSessionManager.Instance != null && !GameSessionManager.Instance.lastTrackLoadSucceeded)
            {
                if (Loading != null)
                    Loading.SetActive(false);
            }
        }

        private IEnumerator PreLoadCleanup(string identifier, string tournamentID, string freePlayID)
        {
            // Only forwards to LoadTrackFromBundleSequence.
            yield return LoadTrackFromBundleSequence(identifier, tournamentID, freePlayID);
        }

        private IEnumerator LoadTrackFromBundleSequence(string identifier,string tournamentID, string freePlayID)
        {
            // Force 'SpaCircuit' back to 'spacircuit', the name of the actual Scene Bundle.
            string sceneIdentifier = identifier;
            string hdrIdentifier = identifier;

            // Only the "SpaCircuit" spelling, ignoring case, is lowered here; any other identifier
            // is used as it is.
            if (identifier.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
            {
                sceneIdentifier = "spacircuit";
                hdrIdentifier = "spacircuit";
            }
            // Track textures are looked up with the tournament or free-play ID. The track bundle
            // and scene bundle paths below use neither.
            string tournamentPath =
              DatabaseManager.Instance.GetGameAssetPath(sceneIdentifier, DatabaseManager.CAT_ID_TRACK_TEXTURES, tournamentID, freePlayID);

            string offlineTrackPath = DatabaseManager.Instance.GetGameAssetPath(sceneIdentifier, DatabaseManager.CAT_ID_TRACKS, null, null);

            string offlineTrackHdrPath = DatabaseManager.Instance.GetGameAssetPath(hdrIdentifier, DatabaseManager.CAT_ID_TRACK_SCENES, null, null);

            // The original identifier, not the lowered one, goes to the session's loader along
            // with the three resolved paths.
            yield return GameSessionManager.Instance.StartTrackLoad(
                identifier,
                tournamentPath,
                offlineTrackPath,
                offlineTrackHdrPath
            );
        }
        public void QuickPlayButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            quickPlayPopup.SetActive(true);
            mainScene.SetActive(false);
        }
        public void TrainingButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            trainingPopup.SetActive(true);
            mainScene.SetActive(false);
        }
        public void TraningTimeTrialButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            // Sets the mode first, because SelectDefaultTrack later uses it to choose the continue
            // button. The lap popup then opens with 1 lap selected.
            GameSessionManager.Instance.currentGameMode = GameMode.Training_TimeTrial;
            trainingPopup.SetActive(false);
            lapSelectionPopup.SetActive(true);
            SelectLap(1);
        }
        public void TraningHotLapButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            // Same as the time-trial entry, except for the mode, which makes the track popup show
            // the hot-lap continue button.
            GameSessionManager.Instance.currentGameMode = GameMode.Training_HotLap;
            trainingPopup.SetActive(false);
            lapSelectionPopup.SetActive(true);
            SelectLap(1);
        }
        public void LapSelectionCancelBtn()
        {
            SoundManager.Instance.PlayClick();
            // Going back from laps returns to the training popup; the chosen lap count stays in
            // the session.
            trainingPopup.SetActive(true);
            lapSelectionPopup.SetActive(false);
        }
        public void TrackSelectionCancelBtn()
        {
            SoundManager.Instance.PlayClick();
            // Going back from tracks resets laps to 1, the track to index 0 and the time of day to
            // "sunny" before showing the lap popup.
            lapSelectionPopup.SetActive(true);
            trackSelectionPopup.SetActive(false);
            //Default handling
            SelectLap(1);
            SelectTrack(0);
            selectedTimeOfDayTrack("sunny");
        }
        public void TimerSelectionCancelBtn()
        {
            SoundManager.Instance.PlayClick();
            // Going back from the timer resets laps to 1, the track to index 0 and the time to 1
            // minute, then shows the track popup again.
            trackSelectionPopup.SetActive(true);
            timeSelectionPopup.SetActive(false);
            //Default handling
            SelectLap(1);
            SelectTrack(0);
            SelectTime(1);
        }



        public void QuickPlayTimeTrialButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            // Quick races set their mode and start a session at once. Because they are not
            // training modes, StartGameSession fetches the track from the server.
            GameSessionManager.Instance.currentGameMode = GameMode.QuickRace_TimeTrial;
            StartGameSession();
        }
        public void QuickPlayHotLapButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            GameSessionManager.Instance.currentGameMode = GameMode.QuickRace_HotLap;
            StartGameSession();
        }


        public void SelectLap(int lapValue)
        {
            SoundManager.Instance.PlayClick();

            Debug.Log("lapvalue" + lapValue);
            // The lap count is stored even when no button matches it.
            GameSessionManager.Instance.lapCount = lapValue;
            DisableAllLapHighlights();

            // Buttons are indexed from zero, so lapValue 3 highlights lapButtons[2]; values below
            // 1 or above the list size clear every highlight without setting a new one.
            int index = lapValue - 1;
            if (index >= 0 && index < lapButtons.Count)
            {
                lapButtons[index].transform.GetChild(0).gameObject.SetActive(true);
            }
        }
        private void DisableAllLapHighlights()
        {
            // Highlights are cleared through the parent's children rather than the lapButtons
            // list, so both must refer to the same buttons, each with its highlight as first
            // child.
            foreach (Transform buttonTransform in lapButtonsParent)
            {
                buttonTransform.GetChild(0).gameObject.SetActive(false);
            }
        }
        public void ContinueBtnForLap()
        {
            SoundManager.Instance.PlayClick();

            print("currentLap" + GameSessionManager.Instance.lapCount);
            lapSelectionPopup.SetActive(false);
            trackSelectionPopup.SetActive(true);
            // The track list always reopens on its first page, and track 0 with its default season
            // is preselected.
            currentPage = 0;
            UpdateTrackBatch();
            SelectDefaultTrack();
        }
        private void SelectDefaultTrack()
        {
            SoundManager.Instance.PlayClick();
            // Replaces any time of day chosen earlier with defaultSeason each time the track popup
            // opens from the lap popup.
            GameSessionManager.Instance.selectedTimeOfDay = defaultSeason;

            SelectTrack(0);

            // Enable default continue button based on mode
            if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial)
            {
                continueBtnForHotTrack.SetActive(false);
                continueBtnForTimeTrailTrack.SetActive(true);
            }
            else
            {
                continueBtnForHotTrack.SetActive(true);
                continueBtnForTimeTrailTrack.SetActive(false);
            }
        }
        public void selectedTimeOfDayTrack(string selectedTimeOfDay)
        {
            SoundManager.Instance.PlayClick();
            // Stores the caller's string in the session unchanged; the offline branch of
            // LoadTrackScene then keeps it as long as it is not empty.
            GameSessionManager.Instance.selectedTimeOfDay = selectedTimeOfDay;
            Debug.Log("selectedTimeOfDay" + GameSessionManager.Instance.selectedTimeOfDay);
        }

       

        public void SelectTrack(int index)
        {
            SoundManager.Instance.PlayClick();
            Debug.Log("trackIndex" + index);
            // Both mode branches store the same index and track name and move the highlight; the
            // time-trial branch also logs the chosen track. Out-of-range indices are ignored.
            if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial)
            {
                if (index < 0 || index >= trackButtons.Count) return;

                GameSessionManager.Instance.selectedTrackIndex = index;
                GameSessionManager.Instance.track = trackButtons[index].name;

                // Turn off all highlights
                DisableAllTrackHighlights();

                // Turn on only the selected one
                trackButtons[index].transform.GetChild(0).gameObject.SetActive(true);

                Debug.Log("Selected Track: " + GameSessionManager.Instance.track);
            }
            else
            {
                if (index < 0 || index >= trackButtons.Count) return;

                GameSessionManager.Instance.selectedTrackIndex = index;
                GameSessionManager.Instance.track = trackButtons[index].name;

                // Turn off all highlights
                DisableAllTrackHighlights();

                // Turn on only the selected one
                trackButtons[index].transform.GetChild(0).gameObject.SetActive(true);
            }
        }

        private void DisableAllTrackHighlights()
        {
            // As with laps, highlights are cleared through the parent's children, so trackButtons
            // and trackButtonsParent must hold the same buttons.
            foreach (Transform buttonTransform in trackButtonsParent)
            {
                buttonTransform.GetChild(0).gameObject.SetActive(false);
            }
        }
        public void TrackSelectionNext()
        {
            SoundManager.Instance.PlayClick();
            // For example, 5 tracks at 2 per page give ceil(2.5) = 3 pages, so Next stops moving
            // once currentPage reaches 2.
            int totalPages = Mathf.CeilToInt((float)trackButtons.Count / itemsPerPage);
            if (currentPage < totalPages - 1)
            {
                currentPage++;
                UpdateTrackBatch();
            }
        }

        private string GetSeasonForTrackIndex(int index)
        {
            SoundManager.Instance.PlayClick();
            switch (index)
            {
                case 0: return "sunny";
                case 1: return "night";
                case 2: return "cloudy";
                case 3: return "fog";
                case 4: return "rain";
                default: return "sunny";
            }
        }
        public void ScrollPrev()
        {
            SoundManager.Instance.PlayClick();
            // Moves by scrollSpeed and clamps to the 0..1 range; with 0.2, a position of 0.1 goes
            // to 0.
            trackScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(trackScrollRect.horizontalNormalizedPosition - scrollSpeed);
        }

        public void ScrollNext()
        {
            SoundManager.Instance.PlayClick();
            // For example, 0.9 plus 0.2 clamps to 1, the far right end.
            trackScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(trackScrollRect.horizontalNormalizedPosition + scrollSpeed);
        }
        public void TrackSelectionPrevious()
        {
            SoundManager.Instance.PlayClick();
            // Does nothing on the first page, so the page index never goes below 0.
            if (currentPage > 0)
            {
                currentPage--;
                UpdateTrackBatch();
            }
        }

        private void UpdateTrackBatch()
        {
            // For example, page 1 with 2 per page shows indices 2 and 3; the last page shows fewer
            // when the count does not divide evenly.
            int totalTracks = trackButtons.Count;
            int startIndex = currentPage * itemsPerPage;
            int endIndex = startIndex + itemsPerPage;

            // Disable ALL track buttons
            for (int i = 0; i < totalTracks; i++)
            {
                trackButtons[i].SetActive(false);
            }

            // Enable only needed batch
            for (int i = startIndex; i < endIndex && i < totalTracks; i++)
            {
                trackButtons[i].SetActive(true);
            }

            // Forces the layout group to recompute now, so the buttons just switched on are
            // positioned in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(trackButtonsParent as RectTransform);

            // 🔥 Navigation buttons enable/disable on page
            int totalPages = Mathf.CeilToInt((float)totalTracks / itemsPerPage);

            // Prev shows only after the first page and Next only before the last. With no tracks,
            // totalPages is 0 and both stay hidden.
            if (trackPrevButton != null)
                trackPrevButton.gameObject.SetActive(currentPage > 0);

            if (trackNextButton != null)
                trackNextButton.gameObject.SetActive(currentPage < totalPages - 1);

            Debug.Log($"Showing items from {startIndex} to {endIndex - 1}");
        }
        // Update SelectTrack to sync index with button clicks
        private void SelectTrackByIndex(int index)
        {
            SoundManager.Instance.PlayClick();
            if (index < 0 || index >= trackButtons.Count) return;

            GameSessionManager.Instance.selectedTrackIndex = index;
            GameSessionManager.Instance.track = trackButtons[index].name;
            GameSessionManager.Instance.selectedTimeOfDay = GetSeasonForTrackIndex(index);

            // 🔥 Scroll or visibility update
            UpdateTrackNavigationUI(index);

            DisableAllTrackHighlights();
            trackButtons[index].transform.GetChild(0).gameObject.SetActive(true);

            Debug.Log($"Selected Track: {GameSessionManager.Instance.track}, Season: {GameSessionManager.Instance.selectedTimeOfDay}");
        }
        private void UpdateTrackNavigationUI(int index)
        {
            SoundManager.Instance.PlayClick();
            if (trackScrollRect == null || trackButtons.Count == 0) return;

            //Enable or disable Prev/Next buttons based on current index
            int visibleCount = 3;
            int totalCount = trackButtons.Count;
            // 🔥 Enable/disable buttons
            if (trackPrevButton != null)
                trackPrevButton.interactable = index > 0;

            if (trackNextButton != null)
                trackNextButton.interactable = index < totalCount - 1;

            // --- Part 2: Calculate and set the scroll position ---
            // 1. Determine the best start index for the 3-item window
            int startIndex = index - 1;
            startIndex = Mathf.Clamp(startIndex, 0, totalCount - visibleCount);

            // 2. Calculate the normalized position
            // Avoid division by zero
            float normalizedPosition = (totalCount <= visibleCount) ? 0f : (float)startIndex / (totalCount - visibleCount);

            // 3. Apply the calculated position
            trackScrollRect.horizontalNormalizedPosition = normalizedPosition;
        }

        // Add a method to connect continue button from 2D track selection
        public void ContinueBtnForHotTrack()
        {
            // 🔥 Internet guard
            if (!UiManager.Instance.GuardInternetConnection(ContinueBtnForHotTrack))
            {
                return;
            }
            // Hot lap skips the timer popup and starts the session straight from track selection.
            SoundManager.Instance.PlayClick();
            TrainingHotLap();
        }

        public void ContinueBtnForTimeTrailTrack()
        {
            SoundManager.Instance.PlayClick();


            // Time trial adds one more step: the timer popup opens with 2 minutes preselected.
            print("TrackName111" + GameSessionManager.Instance.track);
            trackSelectionPopup.SetActive(false);
            timeSelectionPopup.SetActive(true);

            SelectTime(2);
        }
        public void SelectTime(int minutes)
        {
            SoundManager.Instance.PlayClick();
            // The minutes value is stored even when no button is named after it.
            GameSessionManager.Instance.time = minutes;
            DisableAllTimerHighlights();

            // FindIndex returns -1 when no name matches; for example SelectTime(2) highlights the
            // button named "2", and an unnamed value leaves every timer unhighlighted.
            int index = timerButtons.FindIndex(b => b.name == minutes.ToString());
            if (index >= 0 && index < timerButtons.Count)
            {
                timerButtons[index].transform.GetChild(0).gameObject.SetActive(true);
            }
        }

        private void DisableAllTimerHighlights()
        {
            foreach (Transform buttonTransform in timerButtonsParent)
            {
                buttonTransform.GetChild(0).gameObject.SetActive(false);
            }
        }
        public void ContinueBtnForTiming()
        {
            // 🔥 Internet guard
            if (!UiManager.Instance.GuardInternetConnection(ContinueBtnForTiming))
            {
                return;
            }
            // Starts the session with the mode, laps, track and minutes already stored by the
            // earlier popups.
            SoundManager.Instance.PlayClick();
            TrainingTimeTrial();
        }
        public void TrainingHotLap()
        {
            SoundManager.Instance.PlayClick();
            // Both training starters only play the click and call StartGameSession, which reads
            // the mode already in the session.
            StartGameSession();
        }
        public void TrainingTimeTrial()
        {
            SoundManager.Instance.PlayClick();
            StartGameSession();
        }
        public void TrainingModeScreenBackButtonClicked()
        {
            SoundManager.Instance.PlayClick();
            // When the host drives the session, Back quits through the host instead of returning
            // to the menu.
            if (CommunicationManager.Instance.isCommunicate)
            {
                CommunicationManager.Instance.QuitApplication("QuitApplication");
                return;
            }
            mainScene.SetActive(true);
            trainingPopup.SetActive(false);
        }
        private string GetQualitySuffix()
        {
            return DeviceQualityAdvisor.GetBundleSuffix();
        }
        private string GetResourceQualitySuffix(bool opponent = false)
        {
            // Opponent cars can use a different quality folder from the user's own car, chosen by
            // DeviceQualityAdvisor.
            return DeviceQualityAdvisor.GetRacePolyFolder(opponent);
        }

        public void OnTournamentSelected(int index)
        {
            // Index 0 is the dropdown's placeholder, so choosing it does nothing.
            if (index == 0)
            {
                // Ignore first item placeholder
                return;
            }

            // The placeholder shifts the list by one, so dropdown index 3 is tournament 2. The
            // value is only logged before the display-id popup opens.
            int selectedIndex = index - 1;
            Debug.Log("Selected Tournament Index: " + selectedIndex);

            // Open Single Window Popup
            singleWindowPopup.SetActive(true);

            // Close Tournament Popup
            tournamentPopup.SetActive(false);
        }
        public void OnTournamentcloseBtnClicked()
        {
            tournamentPopup.SetActive(false);
        }
        public void OnDisplayIDcloseBtnClicked()
        {
            // Reset Dropdown to first option
            ResetTournamentDropdown();

            // Open Tournament Popup again
            tournamentPopup.SetActive(true);
            singleWindowPopup.SetActive(false);
        }
        public void ResetTournamentDropdown()
        {
            tournamentDropdown.value = 0;
            tournamentDropdown.RefreshShownValue();
        }
        public void OncontinueBtnClicked()
        {
            // 🔥 Internet guard
            if (!UiManager.Instance.GuardInternetConnection(OncontinueBtnClicked))
            {
                return;
            }
            string enteredDisplayID = displayIdInput.text;

            // An empty display id only logs an error and shows nothing in the popup.
            if (string.IsNullOrEmpty(enteredDisplayID))
            {
                Debug.LogError("ID or Display ID is empty!");
                return;
            }
            // Api call
            SingleWindowAPIPayload data = new SingleWindowAPIPayload
            {
                display_id = enteredDisplayID,
            };

            // Only the display id is sent; a successful login leads to
            // OnLoginSingleWindowSuccessCallBack.
            LoginSingleWindowPlayerAPI.Instance.APIforLoginSingleWindowPlayer(data);
        }
        public void OnLoginSingleWindowSuccessCallBack()
        {
            // The popup closes first; the session's stage type then chooses the flow.
            singleWindowPopup.SetActive(false);

            // "knockout" and "group" go to the lobby preview, "time_trial" to a quick time trial,
            // and "window" to a quick hot lap. Any other stage type leaves only the popup closed.
            if (GameSessionManager.Instance.stageType == "knockout" || GameSessionManager.Instance.stageType == "group")
            {
                StartCoroutine(InitializeLobbySequence());
            }
            else if (GameSessionManager.Instance.stageType == "time_trial")
            {
                QuickPlayTimeTrialButtonClicked();
            }
            else if (GameSessionManager.Instance.stageType == "window")
            {
                QuickPlayHotLapButtonClicked();
            }
        }
    }
}
