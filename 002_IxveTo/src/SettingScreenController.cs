/*
 * Runs a settings screen that, on each enable, copies stored PlayerPrefs values into its toggles
 * and dropdowns and then reattaches handlers that write each player change back. Sound and music
 * also update the session manager, and music starts or stops the background track. Quality picks
 * are applied at once while frame-rate picks are only stored, and both are compared with the
 * device's suggested values to show a timed lag warning. Notification changes pass an internet
 * check, and push also needs OS permission, before the full set of methods goes to the
 * notification API.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class SettingScreenController : MonoBehaviour
{
    [Header("Notification Toggles")]
    public Toggle pushNotificationToggle;
    public Toggle smsNotificationToggle;
    public Toggle emailNotificationToggle;
    public Toggle soundOnAndOff;
    public Toggle musicOnAndOff;
    public Toggle rearMirrorToggle;
    public Toggle mapToggle;
    public Toggle speedometerToggle;
    public Toggle leaderboardToggle;

    [Header("Graphics & Frame Rate")]
    public TMP_Dropdown graphicsQualityDropdown;
    public TMP_Dropdown frameRateDropdown;

    /// <summary>
    /// Guards SetupGraphicsAndFrameRateDropdowns, which runs on every enable, so each dropdown
    /// handler is attached only once for this component's lifetime.
    /// </summary>
    private bool dropdownListenersInitialized = false;
    /// <summary>
    /// Raised while code sets toggles itself; every change handler returns early while it is true,
    /// so loading or reverting values never writes them back or calls the notification API.
    /// </summary>
    private bool _isInitializing = false;
    public static SettingScreenController Instance { get; private set; }

    /// <summary>
    /// The first instance becomes Instance; any later instance destroys its own GameObject, so only
    /// one settings screen survives.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private const string SOUND_KEY = "GameSound";
    private const string MUSIC_KEY = "GameMusic";
    private const string QUALITY_KEY = "QualityLevel";
    private const string FPS_KEY = "TargetFPS";

    void OnEnable()
    {
        // Hides a warning left visible when a display coroutine was cut short, since disabling the
        // object stops coroutines before they can hide the text.
        if (performanceWarningText != null)
        {
            performanceWarningText.gameObject.SetActive(false);
        }

        // Runs before the handlers are reattached; on a second or later enable the old handlers
        // are still attached at this point, and _isInitializing is what keeps them from saving the
        // loaded values.
        LoadSavedPreferences();

        // SOUND TOGGLE
        soundOnAndOff.onValueChanged.RemoveAllListeners();
        // RemoveAllListeners before AddListener keeps repeated enables from stacking duplicate
        // handlers; it clears only listeners added from script. The push, SMS and email toggles
        // are not wired here.
        soundOnAndOff.onValueChanged.AddListener(OnSoundToggleChanged);
 
        // MUSIC TOGGLE
        musicOnAndOff.onValueChanged.RemoveAllListeners();
        musicOnAndOff.onValueChanged.AddListener(OnMusicToggleChanged);

        // MAP TOGGLE
        mapToggle.onValueChanged.RemoveAllListeners();
        mapToggle.onValueChanged.AddListener(OnMapToggleChanged);
      
        // REAR MIRROR TOGGLE
        rearMirrorToggle.onValueChanged.RemoveAllListeners();
        rearMirrorToggle.onValueChanged.AddListener(OnRearMirrorChanged);

        // SPEEDOMETER TOGGLE
        speedometerToggle.onValueChanged.RemoveAllListeners();
        speedometerToggle.onValueChanged.AddListener(OnSpeedometerChanged);

        //LEADERBOARD TOGGLE
        leaderboardToggle.onValueChanged.RemoveAllListeners();
        leaderboardToggle.onValueChanged.AddListener(OnLeaderboardChanged);

        // Called last, after preferences are loaded, so the dropdowns are rebuilt from the current
        // stored values.
        SetupGraphicsAndFrameRateDropdowns();
    }
    private void LoadSavedPreferences()
    {
        _isInitializing = true; // Flag to prevent saving back identical values during init

        // 1. Notification Prefs
        bool hasSystemPermission = FirebaseNotificationManager.Instance == null || FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();
        bool userWantsPush = PlayerPrefs.GetInt("notif_push", 1) == 1;

        // When the OS has denied permission, a stored push preference of 1 is overwritten with 0
        // and saved, so push stays off until the player turns it on again.
        if (!hasSystemPermission && userWantsPush)
        {
            userWantsPush = false;
            PlayerPrefs.SetInt("notif_push", 0);
            PlayerPrefs.Save();
        }

        pushNotificationToggle.isOn = userWantsPush;
        smsNotificationToggle.isOn = PlayerPrefs.GetInt("notif_sms", 1) == 1;
        emailNotificationToggle.isOn = PlayerPrefs.GetInt("notif_email", 1) == 1;

        // 2. Load UI Toggles from PlayerPrefs
        rearMirrorToggle.isOn = PlayerPrefs.GetInt("Opt_Mirror", 1) == 1;
        speedometerToggle.isOn = PlayerPrefs.GetInt("Opt_Speedo", 1) == 1;
        leaderboardToggle.isOn = PlayerPrefs.GetInt("Opt_Leaderboard", 1) == 1;

        // 3. Map Pref Logic
        bool isFullMap = PlayerPrefs.GetInt("Opt_FullMap", 0) == 1;
        mapToggle.isOn = isFullMap;

       
        // 4. Sound & Music Toggles
        int soundVal = PlayerPrefs.GetInt(SOUND_KEY, 1);
        int musicVal = PlayerPrefs.GetInt(MUSIC_KEY, 1);

        // A toggle shows on only for a stored value of exactly 1, while the raw stored int,
        // whatever it is, is what goes to the session manager below.
        soundOnAndOff.isOn = (soundVal == 1);
        musicOnAndOff.isOn = (musicVal == 1);
        Debug.Log("Sound : " +soundVal.ToString());
        Debug.Log("Music : " + musicVal.ToString());
        // Update Manager variables (1/0 mapping from PlayerPrefs)
        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.gameSound = soundVal;
            GameSessionManager.Instance.gameMusic = musicVal;
        }

       
        _isInitializing = false;
    }
    /// <summary>
    /// Rebuilds the option lists of both dropdowns on every call and selects the saved entries with
    /// SetValueWithoutNotify, so OnGraphicsQualityChanged and OnFrameRateChanged do not fire during
    /// setup.
    /// </summary>
    public void SetupGraphicsAndFrameRateDropdowns()
    {
        
        if (!dropdownListenersInitialized)
        {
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

        // 1. GRAPHICS QUALITY DROPDOWN
        if (graphicsQualityDropdown != null)
        {
            graphicsQualityDropdown.ClearOptions();
            graphicsQualityDropdown.AddOptions(new List<string>(GraphicsQualityOptions));

            // Restore the saved setting
            int qualityIndex = PlayerPrefs.GetInt(QUALITY_KEY, 0);

            // Map the saved QualitySettings index back to this screen's dropdown
            // position. Falls back to position 1 if the saved value is not mapped.
            int savedDropdownPosition = System.Array.IndexOf(DropdownPositionToQualityIndex, qualityIndex);
            // Example: a saved QualitySettings index 4 is found at position 0 (Very Low); the
            // default 0 is at position 1 (Low); an unmapped index such as 7 gives -1 and falls
            // back to position 1.
            if (savedDropdownPosition < 0) savedDropdownPosition = 1;
            
            graphicsQualityDropdown.SetValueWithoutNotify(savedDropdownPosition);
            graphicsQualityDropdown.RefreshShownValue();
        }

        // 2. FRAME RATE (FPS) DROPDOWN
        if (frameRateDropdown != null)
        {
            // Determine safe UI options based on actual hardware frame rate
            availableFrameRates.Clear();
            availableFrameRates.Add(30);
            availableFrameRates.Add(60);

            // Check device native frames to expose optional 90/120 modes directly
            double nativeRate = Screen.currentResolution.refreshRateRatio.value;
            // Thresholds sit just under 90 and 120 so displays reporting fractional rates such as
            // 119.88 Hz still qualify. A 60 Hz screen gets [30, 60]; a 120 Hz screen gets [30, 60,
            // 90, 120].
            if (nativeRate >= 89) availableFrameRates.Add(90);
            if (nativeRate >= 119) availableFrameRates.Add(120);

            List<string> displayOptions = new List<string>();
            foreach (int fpsVal in availableFrameRates)
            {
                displayOptions.Add(fpsVal + " FPS");
            }

            frameRateDropdown.ClearOptions();
            frameRateDropdown.AddOptions(displayOptions);

            // Load saved setting (defaults to 60)
            int savedFPS = PlayerPrefs.GetInt(FPS_KEY, 60);
            // Example: 120 was saved earlier but the current screen is 60 Hz, so 120 is not in the
            // list and the selection falls back to the index of 60, which is 1.
            int savedOptionIndex = availableFrameRates.IndexOf(savedFPS);
            if (savedOptionIndex < 0) savedOptionIndex = availableFrameRates.IndexOf(60);
            if (savedOptionIndex < 0) savedOptionIndex = 0;

            frameRateDropdown.SetValueWithoutNotify(savedOptionIndex);
            frameRateDropdown.RefreshShownValue();
        }
    }

    // ==========================================
    // LOGIC: SETTINGS UI DROPDOWN CHANGES (TRIGGERED BY USER)
    // ==========================================

    // Dropdown position -> quality: Very Low(0) Low(1) Medium(2) High(3) Ultra(4).
    private static readonly int[] DropdownPositionToQualityIndex = { 4, 0, 1, 2, 3 };
    /// <summary>
    /// Indexed by the same dropdown position as DropdownPositionToQualityIndex and used as the
    /// dropdown's option list, so the two arrays must keep the same length and order.
    /// </summary>
    private static readonly string[] GraphicsQualityOptions = { "Very Low", "Low", "Medium", "High", "Ultra" };

    /// <summary>
    /// Translates the picked position to a QualitySettings index, stores and applies it, then
    /// checks it against the device suggestion. Example: position 2 (Medium) maps to index 1, which
    /// is saved under QUALITY_KEY and applied.
    /// </summary>
    public void OnGraphicsQualityChanged(int dropdownPosition)
    {
        if (_isInitializing) return;

        // A position outside the table is used as the quality index unchanged.
        int qualityIndex = (dropdownPosition >= 0 && dropdownPosition < DropdownPositionToQualityIndex.Length)
            ? DropdownPositionToQualityIndex[dropdownPosition]
            : dropdownPosition;

        string selectedOptionName = (dropdownPosition >= 0 && dropdownPosition < GraphicsQualityOptions.Length)
            ? GraphicsQualityOptions[dropdownPosition]
            : "Unknown";

        Debug.Log($"[GraphicsSettings] App settings dropdown changed -> Graphics Quality = {selectedOptionName} (dropdown position {dropdownPosition}, QualitySettings index {qualityIndex})");

        // Save configuration
        PlayerPrefs.SetInt(QUALITY_KEY, qualityIndex);
        PlayerPrefs.Save();

        DeviceQualityAdvisor.MarkManualQualityOverride();

        // Passing false for applyExpensiveChanges lets Unity skip expensive changes such as
        // anti-aliasing at this point.
        QualitySettings.SetQualityLevel(qualityIndex, false);
        DeviceQualityAdvisor.ApplyContentDeviceTier(qualityIndex);
        // Set after the level because each quality level carries its own vSync count; setting 0
        // afterwards turns vSync off whatever level was chosen.
        QualitySettings.vSyncCount = 0;

        // Read back rather than reusing qualityIndex, so the log shows the level Unity actually
        // holds.
        int appliedLevel = QualitySettings.GetQualityLevel();
        string appliedName = (appliedLevel >= 0 && appliedLevel < QualitySettings.names.Length)
            ? QualitySettings.names[appliedLevel]
            : "Unknown";
        Debug.Log($"[GraphicsSettings] Applied QualitySettings level = {appliedLevel} ({appliedName})");

        CheckPerformanceWarning();
    }

    /// <summary>
    /// Stores the picked FPS value itself, not the option index, so the saved setting keeps its
    /// meaning when the option list differs between screens; no frame rate is applied here.
    /// Example: option 2 on a 120 Hz screen stores 90.
    /// </summary>
    public void OnFrameRateChanged(int index)
    {
        if (_isInitializing) return;

        // The index must be valid for availableFrameRates, whose order matches the dropdown
        // options built in SetupGraphicsAndFrameRateDropdowns.
        if (index < 0 || index >= availableFrameRates.Count) return;

        int selectedFPS = availableFrameRates[index];
        Debug.Log($"[GraphicsSettings] App settings dropdown changed -> Frame Rate = {selectedFPS} FPS, stored only");

        // Save configuration
        PlayerPrefs.SetInt(FPS_KEY, selectedFPS);
        PlayerPrefs.Save();

        DeviceQualityAdvisor.MarkManualQualityOverride();

        CheckPerformanceWarning();
    }

    /// <summary>
    /// Compares what the player just picked against this device's suggested values.
    /// If they picked something heavier (Quality or FPS is higher than suggested),
    /// logs a warning and shows it on screen when a TMP Text is assigned.
    /// </summary>
    private void CheckPerformanceWarning()
    {
        // GetSuggestedQuality returns a QualitySettings index and, through the out parameter, an
        // FPS value that is compared directly with the stored FPS.
        int suggestedQuality = DeviceQualityAdvisor.GetSuggestedQuality(out int suggestedFpsStep);

        // Falling back to the suggested values means a setting never saved can never count as
        // heavier than suggested.
        int selectedQuality = PlayerPrefs.GetInt(QUALITY_KEY, suggestedQuality);
        int selectedFpsStep = PlayerPrefs.GetInt(FPS_KEY, suggestedFpsStep);

        // The Graphics Quality dropdown is ordered Very Low(0) - Ultra(4) and does
        // NOT match QualitySettings indices, so compare in dropdown-position space,
        // where a larger position is heavier.
        int selectedQualityPosition = System.Array.IndexOf(DropdownPositionToQualityIndex, selectedQuality);
        int suggestedQualityPosition = System.Array.IndexOf(DropdownPositionToQualityIndex, suggestedQuality);

        // Example: suggested index 1 (position 2, Medium) with selected index 3 (position 4,
        // Ultra) gives 4 > 2, a lag risk; selected index 4 is position 0 (Very Low), so it is not.
        // An unmapped index on either side skips the quality check, and a stored 90 FPS against a
        // suggested 60 is a risk on its own.
        bool lagRisk =
            (selectedQualityPosition >= 0 && suggestedQualityPosition >= 0 && selectedQualityPosition > suggestedQualityPosition) ||
            (selectedFpsStep > suggestedFpsStep);

        // Choices at or below the suggestion return without touching the text, so a warning
        // already showing stays until its timer ends.
        if (!lagRisk)
        {
            return;
        }

        string selectedQualityName = (selectedQualityPosition >= 0 && selectedQualityPosition < GraphicsQualityOptions.Length) ? GraphicsQualityOptions[selectedQualityPosition] : "Unknown";
        string suggestedQualityName = (suggestedQualityPosition >= 0 && suggestedQualityPosition < GraphicsQualityOptions.Length) ? GraphicsQualityOptions[suggestedQualityPosition] : "Unknown";

        Debug.LogWarning($"[PerformanceWarning] Selected Quality={selectedQualityName}/FPS={selectedFpsStep} is above this device's suggested Quality={suggestedQualityName}/FPS={suggestedFpsStep} - gameplay may lag on this device.");

        ShowPerformanceWarning($"This may lag on your device - suggested: {suggestedQualityName} / {suggestedFpsStep} FPS");
    }

    /// <summary>
    /// Optional in-UI warning text. Left unassigned -> the log warning above is the only output.
    /// </summary>
    [Header("Performance Warning UI")]
    [Tooltip("Assign a TMP_Text in this screen's Canvas. Shown for a few seconds when the player picks Quality/FPS above what this device is suggested to handle; hidden the rest of the time.")]
    public TMP_Text performanceWarningText;

    /// <summary>
    /// How long the warning stays visible, counted in real time.
    /// </summary>
    [SerializeField]
    private float performanceWarningDisplaySeconds = 5f;

    /// <summary>
    /// Handle of the running display coroutine, cleared when it finishes; used to stop an earlier
    /// display when a new warning arrives.
    /// </summary>
    private Coroutine _performanceWarningRoutine;

    private void ShowPerformanceWarning(string message)
    {
        if (performanceWarningText == null)
        {
            return;
        }

        // Stopping the earlier routine keeps it from hiding the new message early, so each warning
        // gets the full display time.
        if (_performanceWarningRoutine != null)
        {
            StopCoroutine(_performanceWarningRoutine);
        }
        _performanceWarningRoutine = StartCoroutine(ShowPerformanceWarningRoutine(message));
    }

    private IEnumerator ShowPerformanceWarningRoutine(string message)
    {
        performanceWarningText.text = message;
        performanceWarningText.gameObject.SetActive(true);

        // WaitForSecondsRealtime ignores Time.timeScale, so the warning still hides on time while
        // the game is paused or slowed.
        yield return new WaitForSecondsRealtime(performanceWarningDisplaySeconds);

        performanceWarningText.gameObject.SetActive(false);
        _performanceWarningRoutine = null;
    }

    /// <summary>
    /// Rebuilt on each setup; element i is the FPS value of dropdown option i.
    /// </summary>
    private List<int> availableFrameRates = new List<int>();

    // ==========================================
    // LOGIC: PUSH NOTIFICATION TOGGLE
    // ==========================================
    public void OnPushToggleChanged(bool value)
    {
        if (_isInitializing) return;

        // The guard gets a lambda that re-runs this handler with the same value; when it returns
        // false nothing is saved or sent.
        if (!UiManager.Instance.GuardInternetConnection(() => { OnPushToggleChanged(value); })) return;
     
        if (value)
        {
            bool hasSystemPermission = FirebaseNotificationManager.Instance == null
                || FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();

            // Turning push on without OS permission reverts the toggle and opens the device's app
            // settings instead of saving.
            if (!hasSystemPermission)
            {
                // OS permission denied/disabled; restore previous state and deep link to settings.
                _isInitializing = true;
                // The flag is raised around the revert so any change handler it triggers returns
                // at once instead of saving 0 and calling the API.
                pushNotificationToggle.isOn = false;
                _isInitializing = false;
                FirebaseNotificationManager.Instance?.OpenDeviceAppSettings();
                return;
            }
        }

        // Reached only after the guard passes and, when turning on, permission is present.
        PlayerPrefs.SetInt("notif_push", value ? 1 : 0);
        PlayerPrefs.Save();
        
        CallNotificationAPI();
    }

    // ==========================================
    // LOGIC: SMS NOTIFICATION TOGGLE
    // ==========================================
    public void OnSmsToggleChanged(bool value)
    {
        if (_isInitializing) return;

        if (!UiManager.Instance.GuardInternetConnection(() => { OnSmsToggleChanged(value); })) return;

        // Only the preference is set here; the payload sent next is built from the toggles'
        // current states, not from PlayerPrefs.
        PlayerPrefs.SetInt("notif_sms", value ? 1 : 0);
        CallNotificationAPI();
    }

    // ==========================================
    // LOGIC: EMAIL NOTIFICATION TOGGLE
    // ==========================================
    public void OnEmailToggleChanged(bool value)
    {
        if (_isInitializing) return;

        if (!UiManager.Instance.GuardInternetConnection(() => { OnEmailToggleChanged(value); })) return;

        PlayerPrefs.SetInt("notif_email", value ? 1 : 0);

        CallNotificationAPI();
    }

    /// <summary>
    /// Sends the complete set of enabled methods, not just the one that changed. Example: push on,
    /// SMS off, email on sends [inapp, push, email]; with all three off it sends [inapp].
    /// </summary>
    private void CallNotificationAPI()
    {
        List<string> notificationMethods = new List<string> { "inapp" };

        if (pushNotificationToggle.isOn) notificationMethods.Add("push");
        if (smsNotificationToggle.isOn) notificationMethods.Add("sms");
        if (emailNotificationToggle.isOn) notificationMethods.Add("email");
       
        if (UpdateNotificationAPI.Instance != null)
        {
            UpdateNotificationAPI.Instance.APIforUpdateNotification(notificationMethods);
        }
        else
        {
            Debug.LogWarning("[SettingScreenController] UpdateNotificationAPI instance not found");
        }
    }

    /// <summary>
    /// Updates the session manager's value, then persists 1 or 0 under SOUND_KEY; no audio source
    /// is touched by this handler.
    /// </summary>
    public void OnSoundToggleChanged(bool value)
    {
        if (_isInitializing) return;

        int soundIntValue = value ? 1 : 0;

        // Update active session properties instantly
        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.gameSound = soundIntValue;
        }

        // Save to PlayerPrefs
        PlayerPrefs.SetInt(SOUND_KEY, soundIntValue);
        PlayerPrefs.Save();
        Debug.Log("Game Sound : " + (value ? "ON" : "OFF"));
    }

    /// <summary>
    /// Besides storing 1 or 0, starts background music through SoundManager when turned on and
    /// stops its bgmSource when turned off.
    /// </summary>
    public void OnMusicToggleChanged(bool value)
    {
        if (_isInitializing) return;

        int musicIntValue = value ? 1 : 0;

        // Update active session properties instantly
        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.gameMusic = musicIntValue;
        }

        // Save to PlayerPrefs
        PlayerPrefs.SetInt(MUSIC_KEY, musicIntValue);
        PlayerPrefs.Save();

        // Play or stop background music instantly
        if (SoundManager.Instance != null)
        {
            if (value) SoundManager.Instance.PlayBGM();
            else if(SoundManager.Instance.bgmSource != null) SoundManager.Instance.bgmSource.Stop();
        }
        Debug.Log("Music : " + (value ? "ON" : "OFF"));
    }

    // ==========================================
    // LOGIC: REAR MIRROR TOGGLE
    // ==========================================
    public void OnRearMirrorChanged(bool value)
    {
        if (_isInitializing) return;

        PlayerPrefs.SetInt("Opt_Mirror", value ? 1 : 0);
       
        Debug.Log("MirrorEnbleorDisbale" + PlayerPrefs.GetInt("Opt_Mirror").ToString());
    }

    // ==========================================
    // LOGIC: MAP TOGGLE
    // ==========================================
    public void OnMapToggleChanged(bool value)
    {
        // The two map keys are always written as opposites. Example: ticking stores Opt_FullMap 1
        // and Opt_SmallIcons 0; unticking stores 0 and 1. LoadSavedPreferences reads only
        // Opt_FullMap.
        if (_isInitializing) return;

        // ✅ Checkmark ON = Full Map = Opt_FullMap 1
        // ✅ Checkmark OFF = Mini Map = Opt_SmallIcons 1

        if (value == true)
        {
            PlayerPrefs.SetInt("Opt_FullMap", 1);
            PlayerPrefs.SetInt("Opt_SmallIcons", 0);
            Debug.Log("Map Setting : Full Map Enabled" + PlayerPrefs.GetInt("Opt_FullMap").ToString());
            Debug.Log("Map Setting : Mini Map Enabled" + PlayerPrefs.GetInt("Opt_SmallIcons").ToString());

        }
        else
        {
            PlayerPrefs.SetInt("Opt_FullMap", 0);
            PlayerPrefs.SetInt("Opt_SmallIcons", 1);
            Debug.Log("Map Setting : Full Map Enabled" + PlayerPrefs.GetInt("Opt_FullMap").ToString());
            Debug.Log("Map Setting : Mini Map Enabled" + PlayerPrefs.GetInt("Opt_SmallIcons").ToString());
        }
        PlayerPrefs.Save();
    }

    // ==========================================
    // LOGIC: SPEEDOMETER TOGGLE
    // ==========================================
    public void OnSpeedometerChanged(bool value)
    {
        if (_isInitializing) return;

        PlayerPrefs.SetInt("Opt_Speedo", value ? 1 : 0);
        Debug.Log("SpeedometerEnbaled" + PlayerPrefs.GetInt("Opt_Speedo").ToString());
    }

    // ==========================================
    // LOGIC: LEADERBOARD TOGGLE
    // ==========================================
    public void OnLeaderboardChanged(bool value)
    {
        if (_isInitializing) return;

        PlayerPrefs.SetInt("Opt_Leaderboard", value ? 1 : 0);
        
    }
      /// <summary>
      /// Recomputes the push toggle as permission and stored preference without rewriting the
      /// preference, unlike LoadSavedPreferences; the flag keeps the resulting change from being
      /// saved or sent. Example: preference 1 with permission revoked shows off while 1 stays
      /// stored.
      /// </summary>
      public void RefreshPushToggle()
    {
        bool hasSystemPermission = FirebaseNotificationManager.Instance == null || FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();
        bool userWantsPush = PlayerPrefs.GetInt("notif_push", 1) == 1;
       
        _isInitializing = true;
        pushNotificationToggle.isOn = hasSystemPermission && userWantsPush;
        _isInitializing = false;
    }

    // ==========================================
    // LOGIC: BACK BUTTON
    // ==========================================
    public void OnClickBackButton()
    {
        // Nothing is saved here, since each handler has already stored its change when the toggle
        // or dropdown moved.
        NavigationDirector.Instance.GoBack();
    }
}
