/*
 * Runs the in-race pause and settings menu. Pause freezes time (except in Compete mode), mutes the
 * AudioListener and shows a desktop or mobile layout. Resume restores the volume and takes the
 * time scale from the scene's Race_Manager. The sound and music toggles mirror their state into
 * GameSessionManager.Instance and PlayerPrefs ("GameSound", "GameMusic"). Turning sound off stops
 * car audio sources at once, while turning it on sets pendingCarAudioReEnable, which Resume uses
 * to restart car audio. The quality and frame-rate dropdowns save "QualityLevel" and "TargetFPS"
 * and mark a manual override, then compare the choice with DeviceQualityAdvisor's suggestion to
 * show a short warning.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;
using System.Collections.Generic; // Essential for using List<>
using System.Collections;

namespace IxveTo
{
    /// <summary>
    /// Nearly every handler calls SoundManager.Instance.PlayClick() and reads
    /// GameSessionManager.Instance without a null check first, so both singletons must exist before
    /// any button here is pressed.
    /// </summary>
    public class Pause_Menu : MonoBehaviourPunCallbacks
    {
        public string GarageScene = "Garage"; // Inspector    

        #region UI Variables
        /// <summary>
        /// Root object that Pause shows and Resume hides; its first child also becomes the parent
        /// of the performance warning text.
        /// </summary>
        public GameObject pauseMenu;
        /// <summary>
        /// Restart writes this text without a null check, while Exit checks it first.
        /// </summary>
        public TextMeshProUGUI Loading;
        /// <summary>
        /// Resume sets canControl back to true, and SelectInputControls forwards the chosen control
        /// type when this is assigned.
        /// </summary>
        public InputSystem inputSystem;
        
        /// <summary>
        /// Pause() does nothing while this is false; nothing in this class sets it.
        /// </summary>
        [HideInInspector]
        public bool raceIsStarted;

        /// <summary>
        /// Indexed by control type minus one; each button's child at index 1 is its highlight
        /// object.
        /// </summary>
        [SerializeField] private List<GameObject> controlsButtons;
        /// <summary>
        /// Each direct child must have at least two children, because DisableAllLapHighlights reads
        /// GetChild(1) on every one.
        /// </summary>
        public Transform controlsButtonsParent;
        public GameObject pausePopupParent;
        public GameObject settingsPopupParent;

        /// <summary>
        /// The setting* images are driven on mobile and other non-desktop platforms, the pause*
        /// images on desktop and in the editor; each On/Off pair is always set to opposite states.
        /// </summary>
        [Header("Sound UI Buttons")]
        public GameObject settingSoundOnImage;
        public GameObject settingSoundOffImage;
        public GameObject settingMusicOnImage;
        public GameObject settingMusicOffImage;

        /// <summary>
        /// Same On/Off pairs for the pause popup, used by the Pause* and InitPause* handlers.
        /// </summary>
        public GameObject pauseSoundOnImage;
        public GameObject pauseSoundOffImage;
        public GameObject pauseMusicOnImage;
        public GameObject pauseMusicOffImage;

        public GameObject soundAndMusicParent; // Group containing sound/music to toggle visibility
        public GameObject settingBtn;          // The specific button for Mobile/Trackpad
        /// <summary>
        /// Pause overwrites only the y coordinate: -120 on desktop and editor, +40 elsewhere; x is
        /// kept.
        /// </summary>
        public RectTransform resumeBtnRect;    // Used to adjust position depending on platform
        [Header("Graphics & Frame Rate")]
        public TMP_Dropdown graphicsQualityDropdown;
        /// <summary>
        /// Its options are rebuilt from availableFrameRates each time settings open, so a selected
        /// index always maps into that list.
        /// </summary>
        public TMP_Dropdown frameRateDropdown;

        // Maps dropdown UI position -> QualitySettings level.
        private static readonly int[] DropdownPositionToQualityIndex = new int[] { 4, 0, 1, 2, 3 };
        /// <summary>
        /// Labels by dropdown position, parallel to DropdownPositionToQualityIndex: position 0
        /// "Very Low" is quality level 4, position 1 "Low" is level 0, and position 4 "Ultra" is
        /// level 3. Comparisons of "higher" quality in CheckPerformanceWarning use these positions,
        /// not the raw levels.
        /// </summary>
        private static readonly string[] GraphicsQualityOptions = new string[] { "Very Low", "Low", "Medium", "High", "Ultra" };

        /// <summary>
        /// Rebuilt by SetupGraphicsAndFrameRateDropdowns; OnFrameRateChanged reads it by dropdown
        /// index, so it must match the options currently shown.
        /// </summary>
        private List<int> availableFrameRates = new List<int>();
        /// <summary>
        /// Stops listeners from being added again on every settings open, which would make a single
        /// dropdown change save and apply several times.
        /// </summary>
        private bool dropdownListenersInitialized;
        /// <summary>
        /// Set by ApplySoundSettingToAllCars to the latest sound state and cleared by Resume after
        /// it restarts car audio, so the last toggle before resuming decides.
        /// </summary>
        private bool pendingCarAudioReEnable;

        [Header("Performance Warning UI")]
        [Tooltip("Resources-folder path (no extension, no leading/trailing slash) to a prefab containing a TMP_Text component - matches Assets/Resources/GamePlayPerformanceSuggestionText.prefab. Instantiated once on first use per scene session, then reused/toggled for the rest of that session; shown for a few seconds when the player picks Quality/FPS above what this device is suggested to handle.")]
        [SerializeField] private string performanceWarningPrefabResourcePath = "GamePlayPerformanceSuggestionText";
        /// <summary>
        /// Counted in realtime seconds, so the warning still expires while Time.timeScale is 0
        /// during pause.
        /// </summary>
        [SerializeField] private float performanceWarningDisplaySeconds = 5f;

        /// <summary>
        /// Non-null while a warning is on screen; kept so a new warning can stop the old one's
        /// pending hide.
        /// </summary>
        private Coroutine _performanceWarningRoutine;
        /// <summary>
        /// Stays null until the first warning is needed, and stays null after any failed attempt to
        /// create it.
        /// </summary>
        private TMP_Text _performanceWarningTextInstance;
        #endregion

        /// <summary>
        /// Sound settings load first, then the saved or auto-detected graphics and frame rate are
        /// applied.
        /// </summary>
        void Start()
        {
            LoadSoundAndMusicSettings();
            ApplySavedGraphicsAndFrameRate();
        }

        /// <summary>
        /// Unity reports -1 when no frame cap is set, so any value of 0 or below falls back to the
        /// saved "TargetFPS", or 60 if nothing is saved. For example, -1 with no saved value gives
        /// 60, while a live cap of 90 is returned as is.
        /// </summary>
        int LiveTargetFps()
        {
            int live = Application.targetFrameRate;
            if (live <= 0) return PlayerPrefs.GetInt("TargetFPS", 60);
            return live;
        }

        // -------------------------------------------------------------------------
        // PERFORMANCE SUGGESTION WARNING - on-screen message shown only when the
        // player picks a Quality/FPS above what DeviceQualityAdvisor suggests
        // for this device (see CheckPerformanceWarning). Nothing is blocked.
        // -------------------------------------------------------------------------
        void ShowPerformanceWarning(string message)
        {
            // If the prefab cannot be loaded or has no text component, the warning is skipped and
            // only the console log remains.
            if (!EnsurePerformanceWarningTextInstance()) return;

            if (_performanceWarningRoutine != null)
            {
                // Without stopping it, the earlier routine's timer would hide the new message
                // before its full display time.
                StopCoroutine(_performanceWarningRoutine);
            }
            _performanceWarningRoutine = StartCoroutine(ShowPerformanceWarningRoutine(message));
        }

        // Lazily Resources.Load()s + instantiates the prefab once, then reuses that same instance.
        bool EnsurePerformanceWarningTextInstance()
        {
            // Returns at once once cached. A failed load leaves the field null, so the Resources
            // lookup is tried again on every later call.
            if (_performanceWarningTextInstance != null) return true;

            // Resources.Load returns null when nothing exists at that path, which is handled just
            // below.
            GameObject prefab = Resources.Load<GameObject>(performanceWarningPrefabResourcePath);
            if (prefab == null)
            {
                Debug.LogWarning($"[PerformanceWarning] No prefab found at Resources/{performanceWarningPrefabResourcePath} - skipping on-screen warning (console log above still covers it).");
                return false;
            }

            // Parent under pauseMenu's first child; falls back to this component's own transform
            // if that child is missing.
            Transform parentForPrefab = (pauseMenu != null && pauseMenu.transform.childCount > 0)
                                         ? pauseMenu.transform.GetChild(0)
                                         : transform;
            GameObject instance = Instantiate(prefab, parentForPrefab);
            // Searches the instantiated root and its children, so the text can sit anywhere in the
            // prefab's hierarchy.
            _performanceWarningTextInstance = instance.GetComponentInChildren<TMP_Text>();
            if (_performanceWarningTextInstance == null)
            {
                Debug.LogWarning($"[PerformanceWarning] Instantiated prefab at Resources/{performanceWarningPrefabResourcePath} has no TMP_Text component.");
                // Removes the useless copy so that later retries do not pile up instances under
                // the parent.
                Destroy(instance);
                return false;
            }

            // Starts hidden; only ShowPerformanceWarningRoutine makes it visible.
            _performanceWarningTextInstance.gameObject.SetActive(false);
            return true;
        }

        IEnumerator ShowPerformanceWarningRoutine(string message)
        {
            _performanceWarningTextInstance.text = message;
            _performanceWarningTextInstance.gameObject.SetActive(true);
            // A realtime wait keeps counting while the game is paused at timeScale 0, where a
            // scaled wait would not finish until time runs again.
            yield return new WaitForSecondsRealtime(performanceWarningDisplaySeconds);
            _performanceWarningTextInstance.gameObject.SetActive(false);
            // Clears the handle so ShowPerformanceWarning sees no routine left to stop.
            _performanceWarningRoutine = null;
        }

        /// <summary>
        /// Called from Start. Pause_Menu applies the resolved quality level and frame cap and
        /// refreshes the systems that depend on the quality level.
        /// </summary>
        public void ApplySavedGraphicsAndFrameRate()
        {
            // Without a manual override the resolved values are auto-detected and written to
            // PlayerPrefs so the dropdowns reflect them; a manual choice always wins.
            int qualityLevel, targetFps;
            DeviceQualityAdvisor.ResolveQualityAndFps(out qualityLevel, out targetFps);

            // On the auto-detected path, the resolved pair is saved so the dropdowns and
            // CheckPerformanceWarning later read the same values.
            if (!DeviceQualityAdvisor.HasManualQualityOverride)
            {
                PlayerPrefs.SetInt("QualityLevel", qualityLevel);
                PlayerPrefs.SetInt("TargetFPS", targetFps);
                PlayerPrefs.Save();
                Debug.Log($"[GraphicsSettings] Pause_Menu.Start() - auto-detected -> QualityLevel={qualityLevel}, TargetFPS={targetFps}");
            }
            else
            {
                Debug.Log($"[GraphicsSettings] Pause_Menu.Start() - using manual override -> QualityLevel={qualityLevel}, TargetFPS={targetFps}");
            }

            QualitySettings.SetQualityLevel(qualityLevel, true); // true = force re-apply the full preset
            // These follow-up calls after setting the quality level also run in
            // OnGraphicsQualityChanged, so both paths apply the same side effects.
            DeviceQualityAdvisor.ApplyContentDeviceTier(qualityLevel);
            // vSync OFF so the targetFrameRate cap below actually applies.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = targetFps;
            Car_Position.RefreshAllLocalMirrors();
            GameSessionManager.ApplyPhotonRatesForCurrentBand();
            DeviceQualityAdvisor.UpdateDynamicGIIfUltra();

            // Confirm what actually took effect, not just what we asked for.
            int actualLevel = QualitySettings.GetQualityLevel();
            // The index is checked against QualitySettings.names so that an out-of-range level
            // logs "Unknown" instead of throwing.
            string actualLevelName = (actualLevel >= 0 && actualLevel < QualitySettings.names.Length) ? QualitySettings.names[actualLevel] : "Unknown";
            Debug.Log($"[GraphicsSettings] Pause_Menu applied -> QualitySettings level={actualLevel} ({actualLevelName}), Application.targetFrameRate={Application.targetFrameRate}");
        }

        // Function to Load Both Sound and Music
        public void LoadSoundAndMusicSettings()
        {
            //-------------- Sound And Music Save/Load -------------------------/

            GameSessionManager.Instance.gameSound = PlayerPrefs.GetInt("GameSound", 1); // 1 Default
            GameSessionManager.Instance.gameMusic = PlayerPrefs.GetInt("GameMusic", 1); // 1 Default

            // Initialize UI for Settings
            //----------------- PC/Mac/Windows/Editor ------------------/        
            if ((Application.platform == RuntimePlatform.OSXPlayer) || (Application.platform == RuntimePlatform.WindowsPlayer) || Application.isEditor)
            {
                // The InitPause* calls do more than draw the buttons: they also write the value
                // back to PlayerPrefs and, for sound, update every car's audio and the listener
                // volume.
                InitPauseSoundOnOffButtonClick(GameSessionManager.Instance.gameSound);
                InitPauseMusicOnOffButtonClick(GameSessionManager.Instance.gameMusic);
            }
            else //----------------- Mobile (Android/WebGL/iOS) ------------------/
            {

                // Same as the desktop branch, but it drives the setting* image pairs.
                InitSettingSoundOnOffButtonClick(GameSessionManager.Instance.gameSound); // 1
                InitSettingMusicOnOffButtonClick(GameSessionManager.Instance.gameMusic); // 1
            }

            // Apply AudioListener Volume   
            if (AudioListener.volume != (GameSessionManager.Instance.gameSound == 1 ? 1 : 0))
            {
                // Any stored sound value other than 1 means muted, so the volume is 1 only for
                // exactly 1.
                AudioListener.volume = GameSessionManager.Instance.gameSound == 1 ? 1 : 0;
            }

            // Control BGM play state 
            if (SoundManager.Instance != null) 
            {
                // gameMusic has already been set from PlayerPrefs by this point.
                SoundManager.Instance.PlayBGM();
            }

            Debug.Log($"Loaded Settings -> Sound: {GameSessionManager.Instance.gameSound}, Music: {GameSessionManager.Instance.gameMusic}");
        }

        // Function to pause the game
        public void Pause()
        {
            // Runs before the raceIsStarted check, so a click plays even when the pause is
            // ignored.
            SoundManager.Instance.PlayClick();

            // Hide any warning left over from the last settings change.
            if (_performanceWarningTextInstance != null)
            {
                // Hidden directly, while any running warning routine is left to end on its own
                // timer.
                _performanceWarningTextInstance.gameObject.SetActive(false);
            }

            if (raceIsStarted)
            {
                // Time is not frozen in a standard race.
                if (GameSessionManager.Instance.currentGameMode != GameMode.Compete)
                {
                    // Compete mode keeps time running; every other mode freezes it to 0.
                    Time.timeScale = 0;
                }

                // Condition for Sound/Music visibility based on platform
                if ((Application.platform == RuntimePlatform.OSXPlayer) || (Application.platform == RuntimePlatform.WindowsPlayer) || Application.isEditor)
                {
                    soundAndMusicParent.SetActive(true); // Show on PC
                    settingBtn.SetActive(false);
                    // PC position adjustment
                    resumeBtnRect.anchoredPosition = new Vector2(resumeBtnRect.anchoredPosition.x, -120f);
                }
                else //--- Mobile (Android/WebGL/iOS) and any other Platform ---/
                {
                    soundAndMusicParent.SetActive(false); // Hide sound/music on mobile/others
                    settingBtn.SetActive(true);
                    // Mobile position adjustment
                    resumeBtnRect.anchoredPosition = new Vector2(resumeBtnRect.anchoredPosition.x, +40f);
                }

                // Global Sound Control ( Instantly Mute Background Sounds )
                AudioListener.volume = 0;

                // Activate Pause Objects
                pauseMenu.SetActive(true);
                // Both the menu root and the pause popup must be active for the popup to show.
                pausePopupParent.SetActive(true);
            }
        }

        // Function to resume the game
        public void Resume()
        {
            // Control is given back before anything else, even if a later step fails.
            inputSystem.canControl = true;
            SoundManager.Instance.PlayClick();

            // Undoes the mute from Pause using the current sound setting, which may have been
            // changed while paused.
            AudioListener.volume = GameSessionManager.Instance.gameSound == 1 ? 1 : 0;

            // Restores the race's own time scale instead of 1, which requires a Race_Manager in
            // the scene.
            Time.timeScale = FindFirstObjectByType<Race_Manager>().timeScale;

            pauseMenu.SetActive(false);

            // Turn car race audio back on if sound was switched on meanwhile
            if (pendingCarAudioReEnable)
            {
                // Cleared first, so the audio is restarted only once even if Resume is called
                // again.
                pendingCarAudioReEnable = false;
                // Covers every EasyCarAudio in the loaded scenes, local and remote cars alike.
                EasyCarAudio[] carSounds = FindObjectsByType<EasyCarAudio>(FindObjectsSortMode.None);
                foreach (EasyCarAudio script in carSounds)
                {
                    if (script != null)
                    {
                        script.EnableRaceAudio();
                    }
                }
            }
        }

        // Function to Restart
        public void Restart()
        {
            // Time.timeScale is global and survives scene loads, so it is reset below; otherwise a
            // restart from pause would load a frozen scene.
            SoundManager.Instance.PlayClick();

            AudioListener.volume = 0;
            Time.timeScale = FindFirstObjectByType<Race_Manager>().timeScale;
            Loading.text = "Loading...";

            // The pooled race cars are cleared before the same scene is loaded again by name.
            if (GameSessionManager.Instance != null) GameSessionManager.Instance.DestroyRaceCarsAndClearPool();

            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        // Function to Exit
        public void Exit()
        {
            // raceManager may be null, and the offline branch below uses it without checking.
            SoundManager.Instance.PlayClick();

            var raceManager = FindFirstObjectByType<Race_Manager>();

            // ---------------- OFFLINE CHECK -----------------
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete && !UiManager.Instance.IsInternetAvailable())
            {
                // Only Compete mode needs a connection to quit; the retry panel is shown and the
                // exit stops here.
                Debug.LogError("[Quit] No Internet Detected! Showing Retry Panel.");
                raceManager.ShowQuitErrorPanel();
                return;
            }

            // Muted before leaving so no race audio plays during the transition.
            AudioListener.volume = 0;

            if (Loading)
                Loading.text = "Leaving Race...";

            if (raceManager != null)
            {
                // Leaving is handed over entirely to Race_Manager when one exists.
                raceManager.QuitRace();
            }
            // No Race_Manager in this scene: return to the main menu directly.
            else
            {
                if (GameSessionManager.Instance != null)
                {
                    // Without a Race_Manager, the memory purge and the return flag are set here
                    // before loading the main menu.
                    GameSessionManager.Instance.RequestRaceMemoryPurgeAfterLeave();
                }

                GameSessionManager.Instance.returnToSourceScreen = true;
                SceneManager.LoadScene("MainMenuScene");
            }
        }

        /// <summary>
        /// Invoked from the no-internet panel. The message is hidden first and shown again if still
        /// offline, so each retry gives visible feedback.
        /// </summary>
        public void RetryQuit()
        {
            SoundManager.Instance.PlayClick();
            Debug.Log("[Quit] Retrying Quit Process...");

            Race_Manager raceManager = FindFirstObjectByType<Race_Manager>();
            raceManager.quitGameNoInternetPanelMessageText.SetActive(false);

            // DIRECT CHECK - Are we still offline?
            if (!UiManager.Instance.IsInternetAvailable())
            {
                Debug.Log("RPC Failed Retry No Internet");
                raceManager.quitGameNoInternetPanelMessageText.SetActive(true);
                return; // Stop here. Do not turn off the panel.
            }

            // IF WE ARE ONLINE , We are back online! Hide Panel and Proceed with Exit
            raceManager.loader.SetActive(true);
            // The loader is shown and the panel hidden before Exit runs, and Exit checks the
            // connection again.
            if (raceManager.quitGameNoInternetPanel)
            {
                raceManager.quitGameNoInternetPanel.SetActive(false);
            }
            // Exit plays another click and checks the connection again before quitting.
            Exit();
        }

        // Function to handle settings button
        public void SettingsBtnClicked()
        {
            // The sound/music images are resynced from session state because they may have been
            // changed from the pause popup.
            SoundManager.Instance.PlayClick();

            // Activate Pause Objects
            settingsPopupParent.SetActive(true);

            SyncSettingSoundMusicUI();

            // Besides redrawing the highlight, this plays another click, resaves "ControlType"
            // with the same value and calls SetupControlType again.
            SelectInputControls(GameSessionManager.Instance.controlsCount);
            SetupGraphicsAndFrameRateDropdowns();
        }

        // ONLY visual update no logic here
        private void SyncSettingSoundMusicUI()
        {
            // Reads session state only; nothing is saved or applied to audio here.
            bool sound = GameSessionManager.Instance.gameSound == 1;
            settingSoundOnImage.SetActive(sound);
            settingSoundOffImage.SetActive(!sound);

            bool music = GameSessionManager.Instance.gameMusic == 1;
            settingMusicOnImage.SetActive(music);
            settingMusicOffImage.SetActive(!music);
        }

        public void SetupGraphicsAndFrameRateDropdowns()
        {
            // Listeners are attached only the first time; later calls only rebuild the options and
            // the selection.
            if (!dropdownListenersInitialized)
            {
                // Wire up listeners exactly once, so reopening this popup just repopulates options/selection.
                if (graphicsQualityDropdown != null)
                {
                    graphicsQualityDropdown.onValueChanged.AddListener(OnGraphicsQualityChanged);
                }
                if (frameRateDropdown != null)
                {
                    frameRateDropdown.onValueChanged.AddListener(OnFrameRateChanged);
                }
                dropdownListenersInitialized = true;
            }

            if (graphicsQualityDropdown != null)
            {
                // Options are rebuilt on every call, so the labels always match
                // GraphicsQualityOptions.
                graphicsQualityDropdown.ClearOptions();
                graphicsQualityDropdown.AddOptions(new List<string>(GraphicsQualityOptions));

                // Reflect the level that's actually applied right now, without notifying the listener.
                int currentLevel = QualitySettings.GetQualityLevel();
                // Reverse lookup from quality level to dropdown position: level 0 gives position 1
                // ("Low") and level 4 gives position 0. A level missing from the table, such as 5,
                // gives -1 and falls back to position 1.
                int currentPosition = System.Array.IndexOf(DropdownPositionToQualityIndex, currentLevel);
                if (currentPosition < 0) currentPosition = 1; // fallback to "Low"

                // Setting the value without a notification keeps OnGraphicsQualityChanged from
                // firing, which would save the value and mark a manual override just by opening
                // the menu.
                graphicsQualityDropdown.SetValueWithoutNotify(currentPosition);
                graphicsQualityDropdown.RefreshShownValue();
            }

            if (frameRateDropdown != null)
            {
                // 30 and 60 are always offered, whatever the display rate.
                availableFrameRates.Clear();
                availableFrameRates.Add(30);
                availableFrameRates.Add(60);

                // 90/120 are only offered if the display's refresh rate can reach them.
                // Screen.currentResolution.refreshRate was removed in Unity 6 - refreshRateRatio is its replacement.
                double refreshHz = Screen.currentResolution.refreshRateRatio.value;
                // The thresholds allow fractional rates: a 119.88 Hz display offers 90 and 120,
                // while a 59.94 Hz display offers only 30 and 60.
                if (refreshHz >= 89.0) availableFrameRates.Add(90);
                if (refreshHz >= 119.0) availableFrameRates.Add(120);

                List<string> labels = new List<string>();
                foreach (int rate in availableFrameRates)
                {
                    labels.Add(rate.ToString() + " FPS");
                }

                frameRateDropdown.ClearOptions();
                frameRateDropdown.AddOptions(labels);

                // Uses the live cap, or the saved value when no cap is set.
                int currentFps = LiveTargetFps();
                // If the current cap is not listed, for example 75 or 120 on a 60 Hz display, the
                // selection falls back to 60 at index 1, then to index 0.
                int fpsIndex = availableFrameRates.IndexOf(currentFps);
                if (fpsIndex < 0) fpsIndex = availableFrameRates.IndexOf(60);
                if (fpsIndex < 0) fpsIndex = 0;

                frameRateDropdown.SetValueWithoutNotify(fpsIndex);
                frameRateDropdown.RefreshShownValue();
            }
        }

        public void OnGraphicsQualityChanged(int dropdownPosition)
        {
            SoundManager.Instance.PlayClick();

            // The label is only for the log; it falls back to "Unknown" outside the table.
            string label = (dropdownPosition >= 0 && dropdownPosition < GraphicsQualityOptions.Length) ? GraphicsQualityOptions[dropdownPosition] : "Unknown";
            // A position outside the table is used as the quality level unchanged.
            int newQualityLevel = (dropdownPosition >= 0 && dropdownPosition < DropdownPositionToQualityIndex.Length)
                                         ? DropdownPositionToQualityIndex[dropdownPosition]
                                         : dropdownPosition;

            Debug.Log($"[GraphicsSettings] In-game dropdown changed -> Graphics Quality = {label} (dropdown position {dropdownPosition}, QualitySettings index {newQualityLevel})");

            // Saved before CheckPerformanceWarning runs, because that check reads the level back
            // from PlayerPrefs.
            PlayerPrefs.SetInt("QualityLevel", newQualityLevel);
            PlayerPrefs.Save();
            DeviceQualityAdvisor.MarkManualQualityOverride(); // sticky: the player's explicit choice wins on future launches

            QualitySettings.SetQualityLevel(newQualityLevel, false); // false = only change what's actually different
            DeviceQualityAdvisor.ApplyContentDeviceTier(newQualityLevel);
            // Quality presets carry their own vSync setting, so it is forced off again after the
            // level change to keep the frame cap working.
            QualitySettings.vSyncCount = 0;

            int actualLevel = QualitySettings.GetQualityLevel();
            string actualLevelName = (actualLevel >= 0 && actualLevel < QualitySettings.names.Length) ? QualitySettings.names[actualLevel] : "Unknown";
            Debug.Log($"[GraphicsSettings] Applied QualitySettings level = {actualLevel} ({actualLevelName})");

            Car_Position.RefreshAllLocalMirrors();
            GameSessionManager.ApplyPhotonRatesForCurrentBand();
            DeviceQualityAdvisor.UpdateDynamicGIIfUltra();

            // Runs last, after the new level is saved and applied.
            CheckPerformanceWarning();
        }

        public void OnFrameRateChanged(int index)
        {
            SoundManager.Instance.PlayClick();

            // The click has already played, and an out-of-range index is ignored without saving
            // anything.
            if (index < 0 || index >= availableFrameRates.Count) return;
            int newFps = availableFrameRates[index];

            Debug.Log($"[GraphicsSettings] In-game dropdown changed -> Frame Rate = {newFps} FPS");

            // Saved before the warning check below, which reads it back.
            PlayerPrefs.SetInt("TargetFPS", newFps);
            PlayerPrefs.Save();
            DeviceQualityAdvisor.MarkManualQualityOverride(); // sticky: the player's explicit choice wins on future launches

            // Must keep vSync OFF here too so targetFrameRate takes effect.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = newFps;
            Debug.Log($"[GraphicsSettings] Applied Application.targetFrameRate = {Application.targetFrameRate}");

            CheckPerformanceWarning();
        }

        // PERFORMANCE SUGGESTION WARNING - compares the saved Quality/FPS against what
        // DeviceQualityAdvisor suggests for this device and only warns; nothing is re-applied.
        private void CheckPerformanceWarning()
        {
            // The suggestion is used both for the comparison and as the default when nothing is
            // saved, and a saved value equal to the suggestion never warns.
            int suggestedFps;
            int suggestedLevel = DeviceQualityAdvisor.GetSuggestedQuality(out suggestedFps);

            int currentLevel = PlayerPrefs.GetInt("QualityLevel", suggestedLevel);
            int currentFps = PlayerPrefs.GetInt("TargetFPS", suggestedFps);

            // Positions are compared, not levels. With level 3 saved (position 4, "Ultra") and
            // level 4 suggested (position 0, "Very Low"), the level is lower but the position is
            // higher, so it warns.
            int currentDropdownPosition = System.Array.IndexOf(DropdownPositionToQualityIndex, currentLevel);
            int suggestedDropdownPosition = System.Array.IndexOf(DropdownPositionToQualityIndex, suggestedLevel);

            // If either level is missing from the table, the quality part never warns; the
            // frame-rate part still can.
            bool qualityAboveSuggestion = currentDropdownPosition >= 0 && suggestedDropdownPosition >= 0 && currentDropdownPosition > suggestedDropdownPosition;
            // Compares the raw frame rates, so for example 120 saved against 60 suggested warns.
            bool fpsAboveSuggestion = currentFps > suggestedFps;

            if (qualityAboveSuggestion || fpsAboveSuggestion)
            {
                string currentLabel = (currentDropdownPosition >= 0 && currentDropdownPosition < GraphicsQualityOptions.Length) ? GraphicsQualityOptions[currentDropdownPosition] : "Unknown";
                string suggestedLabel = (suggestedDropdownPosition >= 0 && suggestedDropdownPosition < GraphicsQualityOptions.Length) ? GraphicsQualityOptions[suggestedDropdownPosition] : "Unknown";
                Debug.LogWarning($"[PerformanceWarning] Selected Quality={currentLabel}/FPS={currentFps} is above this device's suggested Quality={suggestedLabel}/FPS={suggestedFps} - gameplay may lag on this device.");

                // The message also appears when only the frame rate is too high, with both
                // suggested values shown.
                ShowPerformanceWarning($"This may lag on your device - suggested: {suggestedLabel} / {suggestedFps} FPS");
            }
        }

        // 'X' Close Button Function
        public void SettingsBackBtnClicked()
        {
            // Restores the listener volume that Pause muted, while the pause popup underneath
            // stays open.
            SoundManager.Instance.PlayClick();

            // Restore Sound only for background
            AudioListener.volume = GameSessionManager.Instance.gameSound == 1 ? 1 : 0;

            // Hide Settings and return to Pause Menu
            settingsPopupParent.SetActive(false);
        }

        // Function to Toggle (Alternative to setActive)
        public void ToggleObject(GameObject target)
        {
            SoundManager.Instance.PlayClick();

            // The flip happens after the coroutine's yield, not inside the click handler itself.
            StartCoroutine(Delay_Toggle(target));
        }

        /*# Deactivate after 0 seconds #*/
        IEnumerator Delay_False(GameObject target)
        {
            yield return new WaitForSeconds(0f);
            target.SetActive(false);
        }

        /*# Activate after 0 seconds #*/
        IEnumerator Delay_True(GameObject target)
        {
            yield return new WaitForSeconds(0f);
            target.SetActive(true);
        }

        /*# Toggle after 0 seconds #*/
        IEnumerator Delay_Toggle(GameObject target)
        {
            yield return new WaitForSeconds(0f);
            // Uses activeSelf, the object's own flag, so an object under an inactive parent still
            // flips its own state.
            target.SetActive(!target.activeSelf);
        }

        /// <summary>
        /// inputValue is 1, 2 or 3 from the arrow, steering and tilt buttons, or the session's
        /// controlsCount when settings open.
        /// </summary>
        public void SelectInputControls(int inputValue)
        {
            Debug.Log("SelectedSetting" + inputValue.ToString());
            SoundManager.Instance.PlayClick();

            // The session value and PlayerPrefs are updated before the race input is reconfigured.
            GameSessionManager.Instance.controlsCount = inputValue;

            PlayerPrefs.SetInt("ControlType", inputValue);
            PlayerPrefs.Save(); //   To NOT lose on Exit !!
            Debug.Log("SelectedSetting" + inputValue.ToString());

            //----------------| Sets Control Style in Race |-----------------//
            if (inputSystem != null)
            {
                Debug.Log("Inputcontrol1" + inputValue.ToString());
                // Skipped when no InputSystem is assigned; the highlight is still updated.
                inputSystem.SetupControlType(inputValue);
            }

            // Highlights the selected lap button
            DisableAllLapHighlights();
            // Converts the control type to a button index, so 2 (steering) highlights the second
            // button. Values outside 1..Count leave every highlight off.
            int index = inputValue - 1;
            Debug.Log("Indes" + index.ToString());
            if (index >= 0 && index < controlsButtons.Count)
            {
                controlsButtons[index].transform.GetChild(1).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Iterates only the parent's direct children and turns off the child at index 1 of each.
        /// </summary>
        void DisableAllLapHighlights()
        {
            foreach (Transform btn in controlsButtonsParent)
            {
                btn.GetChild(1).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// SelectInputControls plays its own click as well.
        /// </summary>
        public void ArrowKeyClicked()
        {
            SoundManager.Instance.PlayClick();

            SelectInputControls(1);
        }

        /// <summary>
        /// Steering is control type 2.
        /// </summary>
        public void SteeringClicked()
        {
            SoundManager.Instance.PlayClick();

            SelectInputControls(2);
        }

        /// <summary>
        /// Tilt is control type 3.
        /// </summary>
        public void TiltClicked()
        {
            SoundManager.Instance.PlayClick();

            SelectInputControls(3);
        }


        // New function for INIT button clicks
        public void InitSettingSoundOnOffButtonClick(int isOn)
        {
            // Sets the state directly without inverting it. Any value other than 1 is treated as
            // off for the images and the session, but the raw argument is what gets saved.
            if (isOn == 1) // SOUND ON state
            {
                settingSoundOffImage.SetActive(false);
                settingSoundOnImage.SetActive(true);

                GameSessionManager.Instance.gameSound = 1;
            }
            else // SOUND OFF state
            {
                settingSoundOffImage.SetActive(true);
                settingSoundOnImage.SetActive(false);

                GameSessionManager.Instance.gameSound = 0;
            }

            // Save and Apply
            PlayerPrefs.SetInt("GameSound", isOn);
            PlayerPrefs.Save();

            // Apply to all cars
            ApplySoundSettingToAllCars(isOn);

            // The same argument is also passed to ApplySoundSettingToAllCars, where only 1 counts
            // as on.
            Debug.Log("Global Sound set to: " + isOn);
        }
        /// <summary>
        /// Direct set like InitSettingSoundOnOffButtonClick, but for music: it saves and refreshes
        /// background music and does not touch car audio.
        /// </summary>
        public void InitSettingMusicOnOffButtonClick(int isOn)
        {
            if (isOn == 1) // MUSIC ON state
            {
                settingMusicOnImage.SetActive(true);
                settingMusicOffImage.SetActive(false);

                GameSessionManager.Instance.gameMusic = 1;
            }
            else // MUSIC OFF state
            {
                settingMusicOffImage.SetActive(true);
                settingMusicOnImage.SetActive(false);

                GameSessionManager.Instance.gameMusic = 0;
            }

            // Save and Apply
            PlayerPrefs.SetInt("GameMusic", isOn);
            PlayerPrefs.Save();

            // Control BGM play state 
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlayBGM();
            }
        }

        /// <summary>
        /// Same as InitSettingSoundOnOffButtonClick but drives the pause popup images; used on
        /// desktop and in the editor.
        /// </summary>
        public void InitPauseSoundOnOffButtonClick(int isOn)
        {
            if (isOn == 1) // SOUND ON state
            {
                pauseSoundOnImage.SetActive(true);
                pauseSoundOffImage.SetActive(false);

                GameSessionManager.Instance.gameSound = 1;
            }
            else // SOUND OFF state
            {
                pauseSoundOffImage.SetActive(true);
                pauseSoundOnImage.SetActive(false);

                GameSessionManager.Instance.gameSound = 0;
            }

            // Save and Apply
            PlayerPrefs.SetInt("GameSound", isOn);
            PlayerPrefs.Save();

            // Apply to all cars
            ApplySoundSettingToAllCars(isOn);

            Debug.Log("Global Sound set to: " + isOn);
        }
        /// <summary>
        /// Pause popup version of InitSettingMusicOnOffButtonClick.
        /// </summary>
        public void InitPauseMusicOnOffButtonClick(int isOn)
        {
            if (isOn == 1) // MUSIC ON state
            {
                pauseMusicOnImage.SetActive(true);
                pauseMusicOffImage.SetActive(false);

                GameSessionManager.Instance.gameMusic = 1;
            }
            else // MUSIC OFF state
            {
                pauseMusicOffImage.SetActive(true);
                pauseMusicOnImage.SetActive(false);

                GameSessionManager.Instance.gameMusic = 0;
            }

            // Save and Apply
            PlayerPrefs.SetInt("GameMusic", isOn);
            PlayerPrefs.Save();

            // Control BGM play state 
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.PlayBGM();
            }
        }

        // --------------------- Sound/Music On-Off Button Functions ---------------------//
        public void SettingSoundOnOffButtonClick(int isOn)
        {
            // Play the click sound first (UI feedback)
            SoundManager.Instance.PlayClick();

            // --------------------- Logic ---------------------
            // If isOn is 1, we want to set it to 0 (OFF)
            // If isOn is 0, we want to set it to 1 (ON)
            int newValue = (isOn == 1) ? 0 : 1;

            // Update the visual images to match the NEW value
            if (isOn == 1)
            {
                // isOn is the state before the click: with isOn 1 the Off image shows and 0 is
                // saved, and with 0 the On image shows and 1 is saved.
                settingSoundOffImage.SetActive(true);
                settingSoundOnImage.SetActive(false);
            }
            else
            {
                settingSoundOffImage.SetActive(false);
                settingSoundOnImage.SetActive(true);
            }

            // Update the global session variable
            GameSessionManager.Instance.gameSound = newValue;

            // Save to PlayerPrefs
            PlayerPrefs.SetInt("GameSound", newValue);
            // Saved at once, so the choice persists even if the app closes while paused.
            PlayerPrefs.Save();

            // Apply to all cars
            ApplySoundSettingToAllCars(newValue);

            // newValue is logged here, the state after the toggle.
            Debug.Log("Global Sound set to: " + newValue);
        }

        /// <summary>
        /// Toggle like SettingSoundOnOffButtonClick: with isOn 0, music becomes 1 and the On image
        /// shows.
        /// </summary>
        public void SettingMusicOnOffButtonClick(int isOn)
        {
            SoundManager.Instance.PlayClick();

            int newValue = (isOn == 1) ? 0 : 1;

            if (isOn == 1)
            {
                settingMusicOffImage.SetActive(true);
                settingMusicOnImage.SetActive(false);
            }
            else
            {
                settingMusicOffImage.SetActive(false);
                settingMusicOnImage.SetActive(true);
            }

            // The session value is updated before PlayBGM runs below.
            GameSessionManager.Instance.gameMusic = newValue;
            PlayerPrefs.SetInt("GameMusic", newValue);
            PlayerPrefs.Save();

            // Control BGM play state 
            if (SoundManager.Instance != null)
            {
                // Checked for null here, although PlayClick above already used the same instance.
                SoundManager.Instance.PlayBGM();
            }
        }

        /// <summary>
        /// Pause popup version of the sound toggle; isOn is the state before the click.
        /// </summary>
        public void PauseSoundOnOffButtonClick(int isOn)
        {
            Debug.Log("PauseSoundOnOffButtonClick : " + isOn.ToString());
            SoundManager.Instance.PlayClick();

            // Inverts the state: 1 becomes 0 and any other value becomes 1.
            int newValue = (isOn == 1) ? 0 : 1;

            if (isOn == 1)
            {
                pauseSoundOffImage.SetActive(true);
                pauseSoundOnImage.SetActive(false);
            }
            else
            {
                pauseSoundOffImage.SetActive(false);
                pauseSoundOnImage.SetActive(true);
            }

            // The session value and PlayerPrefs always hold the same new value.
            GameSessionManager.Instance.gameSound = newValue;
            PlayerPrefs.SetInt("GameSound", newValue);
            PlayerPrefs.Save();

            // Apply to all cars
            ApplySoundSettingToAllCars(newValue);

            Debug.Log("Global Sound set to: " + newValue);
        }

        /// <summary>
        /// Turning sound off stops every playing car source at once. Turning it on restarts nothing
        /// here and only sets the flag that Resume uses.
        /// </summary>
        private void ApplySoundSettingToAllCars(int soundState)
        {
            bool soundEnabled = (soundState == 1);

            EasyCarAudio[] carSounds = FindObjectsByType<EasyCarAudio>(FindObjectsSortMode.None);
            foreach (EasyCarAudio script in carSounds)
            {
                if (script == null) continue;

                // Only stop the sounds if we are turning it OFF.
                if (!soundEnabled)
                {
                    // Each source is checked for null and for playing, so cars without some
                    // sources are skipped safely.
                    if (script.engineSource != null && script.engineSource.isPlaying) script.engineSource.Stop();
                    if (script.brakeSource != null && script.brakeSource.isPlaying) script.brakeSource.Stop();
                    if (script.asphaltSkidSource != null && script.asphaltSkidSource.isPlaying) script.asphaltSkidSource.Stop();
                    if (script.startSkidSource != null && script.startSkidSource.isPlaying) script.startSkidSource.Stop();
                    if (script.collisionSource != null && script.collisionSource.isPlaying) script.collisionSource.Stop();
                }
            }

            // Car race audio is re-enabled on Resume() when sound is turned on.
            pendingCarAudioReEnable = soundEnabled;

            // Applies at once, so switching sound on from the pause popup unmutes the listener
            // even though Pause had muted it.
            AudioListener.volume = soundEnabled ? 1f : 0f;
        }
        /// <summary>
        /// Pause popup version of the music toggle; isOn is the state before the click.
        /// </summary>
        public void PauseMusicOnOffButtonClick(int isOn)
        {
            SoundManager.Instance.PlayClick();

            int newValue = (isOn == 1) ? 0 : 1;

            if (isOn == 1)
            {
                pauseMusicOffImage.SetActive(true);
                pauseMusicOnImage.SetActive(false);
            }
            else
            {
                pauseMusicOffImage.SetActive(false);
                pauseMusicOnImage.SetActive(true);
            }

            // Only the music session value and its PlayerPrefs key change; car audio is left
            // alone.
            GameSessionManager.Instance.gameMusic = newValue;
            PlayerPrefs.SetInt("GameMusic", newValue);
            PlayerPrefs.Save();

            // Control BGM play state 
            if (SoundManager.Instance != null)
            {
                // Called after gameMusic is updated, as in the other music handlers.
                SoundManager.Instance.PlayBGM();
            }
        }
    }
}
