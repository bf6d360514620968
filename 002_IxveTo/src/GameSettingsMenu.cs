using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using IxveTo;

/// <summary>
/// Overlay that drives HUD visibility from toggles and mirrors each choice into PlayerPrefs so it
/// survives sessions. Init must run before use; Update and SetMenuVisible assume raceManager and
/// GameSessionManager.Instance exist.
/// </summary>
public class GameSettingsMenu : MonoBehaviour
{

    [Header("UI Container")]
    public GameObject menuPanel;       // The large panel containing your buttons/toggles
    public Button openMenuButton;      // The small button at top corner
    public Button closeMenuButton;     // Button inside the panel to close it

    [Header("Toggles")]
    public Toggle toggleRearMirror;
    public Toggle togglePlayerNames;
    public Toggle toggleMinimapIcons;
    public Toggle toggleFullMinimap;
    public Toggle toggleSpeedometer;
    public Toggle toggleLeaderboard;
    Race_Manager raceManager;

    [Header("Object Names")]
    public string minimapIconName = "MinimapIcon";

    public GameObject storedSpeedometer;
    public GameObject storedSmallMinimapUI;
    public Camera storedSmallMinimapCam;
    public GameObject storedFullMinimapUI;
    public Camera storedFullMinimapCam;
    public GameObject storedLeaderboard;
    public bool isUpdatingUI = false;
    const float PlayerNamesToggleDefaultAnchoredX = 514.9999f;
    RectTransform rearMirrorToggleRect;
    RectTransform playerNamesToggleRect;
    bool rearMirrorHiddenForQuality;

    /// <summary>
    /// Order matters: listeners are attached before LoadSettings so its replay reaches them, and
    /// the toggle rects must be cached before ApplyRearMirrorAvailability reads them.
    /// </summary>
    public void Init()
    {
        raceManager = FindFirstObjectByType<Race_Manager>();

        ResolveMinimapCameraReferences();

        // 1. Setup Open Button
        if (openMenuButton)
            openMenuButton.onClick.AddListener(() => { SetMenuVisible(true); });

        // 2. Setup Close Button
        if (closeMenuButton)
            closeMenuButton.onClick.AddListener(() => { SetMenuVisible(false); });

        // 3. Setup Listeners
        toggleRearMirror.onValueChanged.AddListener(OnToggleRearMirror);
        togglePlayerNames.onValueChanged.AddListener(OnTogglePlayerNames);
        toggleSpeedometer.onValueChanged.AddListener(OnToggleSpeedometer);
        toggleLeaderboard.onValueChanged.AddListener(OnToggleLeaderboard);
        toggleMinimapIcons.onValueChanged.AddListener(OnToggleSmallMinimap);
        toggleFullMinimap.onValueChanged.AddListener(OnToggleFullMinimap);

        rearMirrorToggleRect = toggleRearMirror.GetComponent<RectTransform>();
        playerNamesToggleRect = togglePlayerNames.GetComponent<RectTransform>();

        // 4. Load Saved Settings & Apply Defaults
        LoadSettings();

        // Hide mirror on weak devices and move Player Names into its place
        rearMirrorHiddenForQuality = DeviceQualityAdvisor.GetBand() < Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.High;
        // Runs after LoadSettings so the saved mirror choice is already applied before the quality
        // band may hide the toggle.
        ApplyRearMirrorAvailability(rearMirrorHiddenForQuality);

        // 5. Start Closed
        SetMenuVisible(false);

        // 6. Handle Mode Specific UI (Leaderboard)
        HandleModeSpecificUI();
    }

    /// <summary>
    /// Only fills references left unassigned in the inspector; inactive objects are included
    /// because the minimap cameras may start disabled. The full map camera is matched by exact
    /// object name, so renaming it breaks the lookup.
    /// </summary>
    void ResolveMinimapCameraReferences()
    {
        if (!storedSmallMinimapCam)
        {
            Minimap_Camera smallMinimapCamera = FindFirstObjectByType<Minimap_Camera>(FindObjectsInactive.Include);
            if (smallMinimapCamera)
            {
                storedSmallMinimapCam = smallMinimapCamera.GetComponent<Camera>();
            }
        }

        if (!storedFullMinimapCam)
        {
            Camera[] cameras = FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (Camera cam in cameras)
            {
                if (cam.gameObject.name == "Full_Minimap_Camera")
                {
                    storedFullMinimapCam = cam;
                    return;
                }
            }
        }
    }

    void HandleModeSpecificUI()
    {
        GameMode mode = GameSessionManager.Instance.currentGameMode;

        // 1. Leaderboard: Load preference
        bool savedState = PlayerPrefs.GetInt("Opt_Leaderboard", 1) == 1;

        // Apply it
        if (storedLeaderboard) storedLeaderboard.gameObject.SetActive(savedState);

    }

    /// <summary>
    /// Polls the quality band every frame and relayouts only when it crosses the High threshold, so
    /// the mirror toggle appears or disappears at runtime without redoing the layout each frame.
    /// </summary>
    void Update()
    {
        if (GameSessionManager.Instance.isSpectator) return;

        UpdatePlayerNamesToggleState();

        bool hideMirrorForQuality = DeviceQualityAdvisor.GetBand() < Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.High;
        if (hideMirrorForQuality != rearMirrorHiddenForQuality)
        {
            rearMirrorHiddenForQuality = hideMirrorForQuality;
            ApplyRearMirrorAvailability(hideMirrorForQuality);
        }
    }

    // Called by open button in UI
    public void SetMenuVisible(bool status)
    {
        Debug.Log("RaceMnagerRaceStarted" + raceManager.raceStarted);
        // Before the race starts this does nothing at all, including the close call from Init, so
        // the panel keeps its scene state until then.
        if (!raceManager.raceStarted) return;

        Debug.Log("status : " + status);

        if (menuPanel)
            menuPanel.SetActive(status);

        InputSystem input = FindFirstObjectByType<InputSystem>();

        if (status == true)
        {
            // Opening blocks driving input and pauses; closing restores both. The two branches
            // must stay symmetric or the car stays frozen after the menu closes.
            input.canControl = false;
            closeMenuButton.gameObject.SetActive(true);
            Pause_Menu p = FindFirstObjectByType<Pause_Menu>();
            p.Pause();
            p.SetupGraphicsAndFrameRateDropdowns();
            UpdatePlayerNamesToggleState();
        }
        else
        {
            input.canControl = true;
            Pause_Menu p = FindFirstObjectByType<Pause_Menu>();
            p.Resume();
            // Make sure the open button is visible
            openMenuButton.gameObject.SetActive(true);
            closeMenuButton.gameObject.SetActive(false);
        }
    }

    // --- Toggle Logic ---

    public void OnToggleRearMirror(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();

        PlayerPrefs.SetInt("Opt_Mirror", enabled ? 1 : 0);

        // Keep mirrors in sync with the player's saved choice
        Car_Position.RefreshAllLocalMirrors();

        if (raceManager != null && raceManager.playerPosition != null && raceManager.playerPosition.rearCamera != null)
        {
            // The rear camera renders only when the band is High or above and the player wants it,
            // so a saved "on" never forces the mirror on weak devices.
            raceManager.playerPosition.rearCamera.enabled = DeviceQualityAdvisor.GetBand() >= Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.High && enabled;
        }
    }

    public void OnTogglePlayerNames(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();
        // While isUpdatingUI is set the handler exits before saving, so programmatic syncs from
        // UpdatePlayerNamesToggleState never overwrite the stored preference or touch the name
        // labels.
        if (isUpdatingUI)
            return;

        PlayerPrefs.SetInt("Opt_Names", enabled ? 1 : 0);
        string Name = "OPtName";
        int PosValue = PlayerPrefs.GetInt("Opt_Names");
        Debug.Log(Name + PosValue);
        //Now activating and deactivating names list and not the list item itself
        if (raceManager != null)
        {
            Car_Position[] cars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var car in cars)
            {
                if (car.playerName != null)
                {
                    // Toggles the parent of each name label, so every car's label container is
                    // hidden or shown at once.
                    car.playerName.transform.parent.gameObject.SetActive(enabled); // Activates or Deactivates the LeaderboardPlayerName Parent object
                }
            }
        }

    }

    public void OnTogglePlayerPositions(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();

        // Save Preference
        PlayerPrefs.SetInt("Opt_Pos", enabled ? 1 : 0);

        // 1. Find ALL cars in the scene (Bots + Player)
        Car_Position[] cars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (var car in cars)
        {
            // Only index 0 is acted on; other entries in localPositions are left unchanged.
            for (int i = 0; i < car.localPositions.Length; i++)
            {
                if (i == 0) //Player Position text
                {
                    car.localPositions[i].transform.parent.gameObject.SetActive(enabled); // Activates or Deactivates the list item itself
                }
            }
        }
    }

    public void OnToggleSmallMinimap(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();

        // 1. Prop
        if (enabled && toggleFullMinimap.isOn) toggleFullMinimap.isOn = false;

        // 2. Save just in case they hit play, refreer pref
        PlayerPrefs.SetInt("Opt_SmallIcons", enabled ? 1 : 0);

        // 3. Update StoredSmallMinimapUI
        if (storedSmallMinimapUI) storedSmallMinimapUI.SetActive(enabled);


        // 4. Update Camera StoredSmallMinimapCam
        if (storedSmallMinimapCam)
        {
            if (enabled)
            {
                // Enabling goes through a one frame off and on cycle instead of a plain
                // SetActive(true).
                StartCoroutine(RefreshCameraRenderTarget(storedSmallMinimapCam.gameObject));
            }
            else
            {
                storedSmallMinimapCam.gameObject.SetActive(false);
            }
        }
    }

    public void OnToggleFullMinimap(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();

        // 1. Prop
        if (enabled && toggleMinimapIcons.isOn) toggleMinimapIcons.isOn = false;

        // 2. Save just in case they play, refrers pref
        PlayerPrefs.SetInt("Opt_FullMap", enabled ? 1 : 0);

        // 3. Update StoredFullMinimapUI
        if (storedFullMinimapUI) storedFullMinimapUI.SetActive(enabled);

        // 4. Update Camera StoredFullMinimapCam
        if (storedFullMinimapCam)
        {
            if (enabled)
            {
                // Toggling the GameObject might not be enough to restore the Render Texture in some setups.
                // We will force a re-enable of the GameObject after a short delay.
                StartCoroutine(RefreshCameraRenderTarget(storedFullMinimapCam.gameObject));
            }
            else
            {
                storedFullMinimapCam.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The deactivate, wait one frame, reactivate sequence makes the camera re-enable in a later
    /// frame; the coroutine stops if this component is disabled before that frame.
    /// </summary>
    IEnumerator RefreshCameraRenderTarget(GameObject camObj)
    {
        camObj.SetActive(false);
        yield return null; // Wait one frame
        camObj.SetActive(true);
    }

    public void OnToggleSpeedometer(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();

        // 2. ALWAYS Save to Prefs (so main game remembers)
        PlayerPrefs.SetInt("Opt_Speedo", enabled ? 1 : 0);

        // 3. Update Object
        if (storedSpeedometer)
            storedSpeedometer.SetActive(enabled);
    }

    public void OnToggleLeaderboard(bool enabled)
    {
        if (!isUpdatingUI) SoundManager.Instance.PlayClick();

        PlayerPrefs.SetInt("Opt_Leaderboard", enabled ? 1 : 0);
        if (storedLeaderboard) storedLeaderboard.SetActive(enabled);
    }

    // --- Persistence ---

    void LoadSettings()
    {
        // Suppresses click sounds for every handler replayed below and stops the names handler
        // from doing anything during the load.
        isUpdatingUI = true;

        // Load preferences and update UI toggles
        toggleRearMirror.isOn = PlayerPrefs.GetInt("Opt_Mirror", 1) == 1;
        togglePlayerNames.isOn = PlayerPrefs.GetInt("Opt_Names", 1) == 1;


        bool wantsSmall = PlayerPrefs.GetInt("Opt_SmallIcons", 1) == 1;

        bool wantsFull = PlayerPrefs.GetInt("Opt_FullMap", 0) == 1;


        // CONFLICT RESOLUTION:
        // If "Small" was wanted, it takes precedence. Force "Full" off.
        if (wantsSmall && wantsFull)
        {
            // With defaults small is 1 and full is 0; if both were saved as 1, small wins and full
            // is forced off.
            wantsFull = false;
        }

        // Apply to toggles WITHOUT triggering the listeners
        toggleMinimapIcons.SetIsOnWithoutNotify(wantsSmall);
        // Set without notify so the exclusivity logic in the minimap handlers does not flip the
        // other toggle mid-load; the explicit calls below apply both states instead.
        toggleFullMinimap.SetIsOnWithoutNotify(wantsFull);

        toggleSpeedometer.isOn = PlayerPrefs.GetInt("Opt_Speedo", 1) == 1;
        toggleLeaderboard.isOn = PlayerPrefs.GetInt("Opt_Leaderboard", 1) == 1;

        // Handlers are invoked directly because setting isOn to its current value raises no event,
        // so a saved value equal to the inspector default would never apply.
        OnToggleRearMirror(toggleRearMirror.isOn);
        // This call returns early because isUpdatingUI is still set, so name labels are not
        // changed from prefs here.
        OnTogglePlayerNames(togglePlayerNames.isOn);
        OnToggleSmallMinimap(toggleMinimapIcons.isOn);
        OnToggleFullMinimap(toggleFullMinimap.isOn);
        OnToggleSpeedometer(toggleSpeedometer.isOn);
        OnToggleLeaderboard(toggleLeaderboard.isOn);

        isUpdatingUI = false;
    }

    void UpdatePlayerNamesToggleState()
    {
        if (GameSessionManager.Instance.isSpectator) return; // Spectator Check
        // 1. Check the currently viewed car
        GameObject viewedCar = CarFinder.GetMyCar();

        if (viewedCar != null && togglePlayerNames != null)
        {
            CameraSwitch cameraScript = viewedCar.GetComponentInChildren<IxveTo.CameraSwitch>();

            if (cameraScript != null)
            {
                // If Spec (2) or Chase (5), DISABLE
                if (cameraScript.currentCamera == 2 || cameraScript.currentCamera == 5)
                {
                    togglePlayerNames.interactable = false;

                    isUpdatingUI = true;
                    togglePlayerNames.isOn = false;
                    isUpdatingUI = false;
                    return;
                }
            }

            // 2. SAFETY: If we didn't return above (Valid car + Cockpit), we ensure it's ENABLED.
            togglePlayerNames.interactable = true;

            // Note: Removed "PlayerPrefs.SetInt" here to avoid infinite event loops. 
            // We just visually update the toggle to match the saved pref.
            bool shouldBeOn = PlayerPrefs.GetInt("Opt_Names", 1) == 1;
            isUpdatingUI = true;
            // Restores the saved choice once the camera leaves modes 2 or 5, without writing prefs
            // or changing the labels.
            togglePlayerNames.isOn = shouldBeOn;
            isUpdatingUI = false;
        }
    }

    void ApplyRearMirrorAvailability(bool hideMirror)
    {
        if (toggleRearMirror == null || togglePlayerNames == null) return;

        toggleRearMirror.gameObject.SetActive(!hideMirror);

        Vector2 anchoredPosition = playerNamesToggleRect.anchoredPosition;
        // With the mirror hidden the names toggle takes the mirror toggle's x; otherwise it
        // returns to the fixed default x, which must match the scene layout.
        anchoredPosition.x = hideMirror ? rearMirrorToggleRect.anchoredPosition.x : PlayerNamesToggleDefaultAnchoredX;
        playerNamesToggleRect.anchoredPosition = anchoredPosition;

        Car_Position.RefreshAllLocalMirrors();
    }
}
