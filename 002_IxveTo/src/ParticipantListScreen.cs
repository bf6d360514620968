/*
 * Drives the pre-match participant screen. It fills the tournament card and player rows from
 * GameData's participant details, and it enables check-in according to MatchTimerManager's phases.
 * Checking in runs a chain: an internet guard, an asset refresh coroutine on the lobby manager's
 * utility, then the check-in API call, or a direct Photon connect for spectators. Failed loads
 * retry every three seconds until the match starts. Lost connectivity goes through the no-internet
 * screen, whose callback resumes the chain. The flags hasCheckedIn and isAttemptingLoad stop the
 * chain from starting twice.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ParticipantListScreen : MonoBehaviour
{
    [Header("UI References")]
    public Transform playerListParent;   // Content
    public GameObject playerItemPrefab;  // Prefab

    public PhotonLobbyManager photonLobbyManager;

    // Check-In Button Reference
    public Button checkInButton;
    
    // Tournament Card UI References
    public TextMeshProUGUI tournamentName;
    public TextMeshProUGUI stageName;
    public TextMeshProUGUI trackName;
    public TextMeshProUGUI weatherTemperature;
    public TextMeshProUGUI weather;
    public TextMeshProUGUI trackDescription;

    public GameObject checkInEnableBtn;
    public GameObject checkInDisableBtn;

    public Sprite trackSprite;
    public Sprite spaCircuit;
    public Sprite starLightCityCircuit;
    public Image trackIcon;
    public GameObject backButton;

    /// <summary>
    /// Reset on every enable, so reopening the screen allows a new check-in.
    /// </summary>
    private bool hasCheckedIn = false; // Flag to prevent double-click
    /// <summary>
    /// True while an asset refresh coroutine is running. It is cleared by that coroutine's
    /// callbacks or on disable, which blocks overlapping loads.
    /// </summary>
    private bool isAttemptingLoad = false;

    void OnEnable()
    {
        // Spectators never see either check-in button; Update hides them again every frame.
        if (GameSessionManager.Instance.isSpectator)
        {
            if (checkInEnableBtn.gameObject.activeInHierarchy)
            {
                checkInEnableBtn.gameObject.SetActive(false);
            }

            if (checkInDisableBtn.gameObject.activeInHierarchy)
            {
                checkInDisableBtn.gameObject.SetActive(false);
            }
        }

        Debug.Log("[ParticipantListScreen] Enabled");

        if (GameSessionManager.Instance.isSpectator)
        {
            backButton.SetActive(false);
        }

        // Reset State
        hasCheckedIn = false;

        // Without a timer manager the method stops here, so neither the check-in state nor the
        // participant list is set up.
        if (MatchTimerManager.Instance == null) return;
        MatchTimerManager.Instance.OnCountdownStarted += EnableCheckIn;
        
        MatchTimerManager.Instance.OnBufferStarted += OnBufferStartedHandler; 

        MatchTimerManager.Instance.OnMatchStarted += DisableCheckIn;
        
        // The current phase is applied immediately because each phase event fires only once, and a
        // screen opened late would otherwise miss it.
        if (MatchTimerManager.Instance.IsMatchStarted)
        {
            DisableCheckIn();
        }
        else if (MatchTimerManager.Instance.IsBufferRunning)
        {
            DisableCheckIn();

            if (!hasCheckedIn)
            {
                Debug.Log("🔥 Entered during Buffer → Auto Check-In");
                CheckInButtonClicked();
            }
        }
        else if (MatchTimerManager.Instance.IsCountdownStarted)
        {
            EnableCheckIn();
        }
        else
        {
            DisableCheckIn();
        }

        LoadParticipantList();
    }

    void OnDisable()
    {
        isAttemptingLoad = false;
        if (MatchTimerManager.Instance == null) return;
        MatchTimerManager.Instance.OnCountdownStarted -= EnableCheckIn;
        MatchTimerManager.Instance.OnMatchStarted -= DisableCheckIn;
        MatchTimerManager.Instance.OnTimerTick -= HandleTimerTick;
        
        MatchTimerManager.Instance.OnBufferStarted -= OnBufferStartedHandler; // ✅ Unsubscribe
    }

    private void OnBufferStartedHandler()
    {
        Debug.Log("🔴 Buffer Started");

        DisableCheckIn();

        if (!hasCheckedIn)
        {
            Debug.Log("🔥 Auto Check-In triggered on Buffer Start");
            CheckInButtonClicked();
        }
    }

    private void Update()
    {
        if (GameSessionManager.Instance.isSpectator)
        {
            if(checkInEnableBtn.gameObject.activeInHierarchy == true)
            {
                checkInEnableBtn.gameObject.SetActive(false);
            }
            
            if(checkInDisableBtn.gameObject.activeInHierarchy == true)
            {
                checkInDisableBtn.gameObject.SetActive(false);
            }
        }
    }

    private void HandleTimerTick(System.TimeSpan remainingTime, bool isBuffer)
    {
        if (hasCheckedIn) return; // Already done

        // Check if in buffer and close to end
        if (isBuffer && remainingTime.TotalSeconds <= 40.0 && remainingTime.TotalSeconds > 0)
        {
            if (UiManager.Instance.IsInternetAvailable())
            {
                Debug.Log("⚡ Auto Check-In Triggered (< 20s remaining in Buffer)");
            }
            else
            {
                Debug.LogWarning(" Participant List ❌ No Internet");
                UiManager.Instance.SetNoInternetScreen(true,true);
                UiManager.Instance.SetLoadingScreen(false);
                UiManager.Instance.noInternetConnectAction =  NoInternetConnectCallBack;
            }
            
        }
    }

    /// <summary>
    /// Timer handler that shows the enabled button only before match start and only if the user has
    /// not checked in. Spectators are checked in straight away.
    /// </summary>
    private void EnableCheckIn()
    {
        SoundManager.Instance.PlayClick();
        
        if (MatchTimerManager.Instance.IsMatchStarted)
        {
            return;
        }

        // Only show button if we haven't checked in yet
        if (!hasCheckedIn)
        {
            checkInDisableBtn.SetActive(false);
            checkInEnableBtn.SetActive(true);

            if (GameSessionManager.Instance.isSpectator)
            {
                Debug.Log("IF SPectator Mode StartGame Button Clicked Called");
                CheckInButtonClicked();
            }
        }
    }

    private void DisableCheckIn()
    {
        // If either button reference is unset, nothing changes.
        if (checkInDisableBtn != null && checkInEnableBtn != null)
        {
            checkInDisableBtn.SetActive(true);
            checkInEnableBtn.SetActive(false);
        }
        // User cannot click. They must wait for server to merge them into buffer.
    }

    // ---------------- PARTICIPANT UI LOADING ----------------

    void LoadParticipantList()
    {
        // Each missing layer of GameData ends the load early with a log. The old rows stay because
        // clearing happens only after these checks.
        if (GameData.Instance == null)
        {
            Debug.LogError("[ParticipantListScreen] GameData Instance is NULL");
            return;
        }

        if (GameData.Instance.getParticipantDetails == null)
        {
            Debug.LogError("[ParticipantListScreen] Participant details is NULL");
            return;
        }

        // Null check to prevent crash if data is missing
        if (GameData.Instance.getParticipantDetails.data == null || 
            GameData.Instance.getParticipantDetails.data.participants == null)
        {
            Debug.LogWarning("[ParticipantListScreen] No participant data available");
            return;
        }

        // Old rows are destroyed before new ones are added, so a reload does not stack duplicate
        // players.
        ClearPlayerList();

        int parsedCount = 0; // Accurate count of successful parses
        int counter = 1;

        tournamentName.text = GameData.Instance.getParticipantDetails.data.tournament_name.ToUpper();
        trackName.text = GameData.Instance.getParticipantDetails.data.track_name.ToUpper();
        stageName.text = GameData.Instance.getParticipantDetails.data.stage_name.ToUpper();
        trackDescription.text = GameData.Instance.getParticipantDetails.data.description;

        if (GameData.Instance.getParticipantDetails.data.track_settings != null)
        {
            GameData.TrackType t = GameData.Instance.getParticipantDetails.data.track_settings;

            // Empty or zero fields fall back to fixed defaults. For example, an empty track_type,
            // temperature 0 and weather "Rain" show "Clear (Dry) 110° C" and "Rain".
            string weatherType = string.IsNullOrEmpty(t.track_type) ? "Clear (Dry)" : t.track_type;
            int temp = t.temperature != 0 ? t.temperature : 110;
            string weatherValue = string.IsNullOrEmpty(t.weather) ? "Sunny" : t.weather;

            weatherTemperature.text = weatherType + " " + temp + "° C";
            weather.text = weatherValue;
        }
        else
        {
            weatherTemperature.text = "Clear (Dry) 110° C";
            weather.text = "Sunny";
        }

        string trackURL = GameData.Instance.getParticipantDetails.data.thumbnail_url;

        Image image = trackIcon.GetComponent<Image>();
        image.enabled = true;

        // The icon's first child is hidden on every load. The sprite changes only for the two
        // track names matched below; otherwise the previous sprite stays.
        image.transform.GetChild(0).gameObject.SetActive(false);

        if (GameSessionManager.Instance.track == "spacircuit")
        {
            image.sprite = spaCircuit;
        }
        else if (GameSessionManager.Instance.track == "Starlight City Circuit")
        {
            image.sprite = starLightCityCircuit;
        }

        foreach (GameData.ParticipantData participant in GameData.Instance.getParticipantDetails.data.participants)
        {
            parsedCount++;

            GameObject playerItem = Instantiate(playerItemPrefab, playerListParent);
            
            // Child 0 of each row is a marker, shown only on the row whose player_id equals the
            // session userID.
            if (GameSessionManager.Instance.userID == participant.player_id)
            {
                playerItem.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                playerItem.transform.GetChild(0).gameObject.SetActive(false);
            }

            // Child 1 holds the position number
            TextMeshProUGUI count = null;
            // The childCount checks allow prefabs with fewer children: a missing position text is
            // skipped silently, while a missing name only logs. Positions read 1, 2, 3 in the
            // order of the participants list.
            if (playerItem.transform.childCount > 1)
            {
                count = playerItem.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
            }

            if (count != null)
            {
                count.text = counter.ToString();
            }

            TextMeshProUGUI name = null;
            if (playerItem.transform.childCount > 2)
            {
                name = playerItem.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            }

            if (name != null)
            {
                name.text = participant.player_name;
            }
            else
            {
                Debug.LogWarning("[ParticipantListScreen] Name Text not found in prefab (Child index 1)");
            }

            counter++;
        }
        
        UiManager.Instance.SetLoadingScreen(false);

        Debug.Log($"[ParticipantListScreen] Total Active Players Loaded : {parsedCount}");
    }


    void ClearPlayerList()
    {
        for (int i = playerListParent.childCount - 1; i >= 0; i--)
        {
            Destroy(playerListParent.GetChild(i).gameObject);
        }
    }

    // ---------------- CHECK-IN LOGIC ----------------

    public void CheckInButtonClicked()
    {
        // The guard receives this method as its argument; a false result ends the call here.
        if (!UiManager.Instance.GuardInternetConnection(CheckInButtonClicked))
        {
            // No internet → popup shown
            return;
        }

        SoundManager.Instance.PlayClick();

        // When offline, the no-internet screen is shown and NoInternetConnectCallBack is
        // registered so a retry can resume check-in.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning(" Participant List ❌ No Internet");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }
        
        // Overlays are cleared before the duplicate check, so a repeated call still dismisses
        // them.
        UiManager.Instance.SetNoInternetScreen(false,true);
        UiManager.Instance.SetLoadingScreen(false);
        
        if (hasCheckedIn) return;

        Debug.Log("[UI] Check-In Clicked. Starting Auto-Load Sequence...");
        // The flag is set before loading starts, so automatic check-ins from timer events that
        // arrive meanwhile do nothing.
        hasCheckedIn = true;

        // Disable Button immediately
        checkInDisableBtn.SetActive(true);
        checkInEnableBtn.SetActive(false);

        AttemptLoadAndCheckIn();
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("NoInternetConnectCallBack triggered");

        // A restored connection resumes loading only if check-in was already started; otherwise it
        // just closes the overlay. If still offline, it shows the loading screen and checks again
        // after 0.4 seconds.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("Internet Available → Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (hasCheckedIn) AttemptLoadAndCheckIn();
        }
        else
        {
            Debug.LogWarning("Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("Checking Internet after delay (0.4s)");
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("Delay Callback");

        // A second failure shows the no-internet screen again, and no further delayed check is
        // scheduled here.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (hasCheckedIn) AttemptLoadAndCheckIn();
        }
        else
        {
            Debug.LogWarning("Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    public void AttemptLoadAndCheckIn()
    {
        // Guards run in order: duplicate load, then connectivity, then match start. The flag is
        // set and the loading screen shown only after all three pass.
        if (isAttemptingLoad)
        {
            Debug.LogWarning("⏳ [UI] Load attempt already in progress. Blocking duplicate call.");
            return;
        }

        // Check Internet
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning(" Participant List ❌ No Internet");

            UiManager.Instance.SetNoInternetScreen(true,true);
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.noInternetConnectAction =
            NoInternetConnectCallBack;
            return;
        }
        
        UiManager.Instance.SetNoInternetScreen(false,true);
        UiManager.Instance.SetLoadingScreen(false);
        
        // Once the match has started, no load is attempted, which also ends the retry loop.
        if (MatchTimerManager.Instance != null && MatchTimerManager.Instance.IsMatchStarted)
        {
            Debug.LogError("❌ [UI] Match has started! Stopping asset load retries.");
            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
            return;
        }

        isAttemptingLoad = true;
        Debug.Log("🔄 [UI] Attempting to Load Participants & Assets...");

        if (UiManager.Instance != null)
            UiManager.Instance.SetLoadingScreen(true);

        if (photonLobbyManager != null && photonLobbyManager.mainUtility != null)
        {
            // Both callbacks clear the flag. Success connects spectators directly and sends
            // everyone else to the check-in API. Failure schedules AutoRetryRoutine, so attempts
            // repeat every three seconds until one succeeds, the match starts, or connectivity is
            // lost.
            StartCoroutine(photonLobbyManager.mainUtility.RefreshParticipantsAndLoadCars(
                onSuccess: () => {
                    isAttemptingLoad = false;
                    Debug.Log("✅ [UI] Assets Loaded Successfully. Proceeding to API Check-In...");

                    if (GameSessionManager.Instance.isSpectator)
                    {
                        if (photonLobbyManager != null)
                        {
                            photonLobbyManager.Connect();
                        }
                    }
                    else
                    {
                        // Step 2: Now that assets are ready, send Check-In to Backend
                        PerformCheckInAPICall();
                    }
                },
                onFailure: () => {
                    isAttemptingLoad = false;
                    Debug.LogWarning("⚠️ [UI] Asset Load Failed. Scheduling Auto-Retry...");
                    StartCoroutine(AutoRetryRoutine());
                }
            ));
        }
        else
        {
            // A missing lobby manager or utility enters the same three-second retry loop.
            isAttemptingLoad = false;
            Debug.LogError("❌ [UI] MainUtility Missing! Retrying...");
            StartCoroutine(AutoRetryRoutine());
        }
    }

    private System.Collections.IEnumerator AutoRetryRoutine()
    {
        Debug.Log($"⏳ [UI] Waiting 3 seconds before retrying...");
        yield return new WaitForSeconds(3.0f); // Wait 3s to not spam backend
        
        // Do not retry if match has started
        if (MatchTimerManager.Instance != null && MatchTimerManager.Instance.IsMatchStarted)
        {
            Debug.LogError("❌ [UI] Match started during retry wait. Aborting.");
            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
            yield break;
        }

        // Check Internet BEFORE retry
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning(" Participant List ❌ No Internet");

            UiManager.Instance.SetNoInternetScreen(true,true);
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.noInternetConnectAction =
            NoInternetConnectCallBack;
            yield break;
        }
        
        UiManager.Instance.SetNoInternetScreen(false,true);
        UiManager.Instance.SetLoadingScreen(false);

        Debug.Log("🔄 [UI] Retrying Asset Load now...");
        AttemptLoadAndCheckIn();
    }

    private void PerformCheckInAPICall()
    {
        Debug.Log("[UI] Assets Ready. Step 2: Calling Check-In API...");

        // Gather Data
        string tId = GameSessionManager.Instance.tournamentID;
        string mId = GameSessionManager.Instance.matchID;
        // Team ID comes from the local GameData cache
        string teamID = null;

        // The team ID comes from the participant entry matching this user. It stays null if the
        // user is not listed or the details are missing, and is passed to the API as it is.
        string userID = GameSessionManager.Instance.userID;
        if (GameData.Instance != null)
        {
            if (GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                var me = GameData.Instance.getParticipantDetails.data.participants.Find(p => p.player_id == userID);
                if (me != null) teamID = me.team_id;
            }
        }

        Debug.Log($"[CheckIn] User: {userID} | TeamID: {teamID}");
        // Read at call time, so the API learns whether this check-in happened during the buffer.
        bool isBuffer = false;
        if (MatchTimerManager.Instance != null)
        {
            isBuffer = MatchTimerManager.Instance.IsBufferRunning;
        }

        // Spectators skip the API and go straight to the success callback.
        if (!GameSessionManager.Instance.isSpectator)
        {
            CheckInAPI.Instance.APIforCheckIn(tId, mId, teamID, userID, true, isBuffer, "car-uuid-123", "customized");
        }
        else
        {
            CheckInAPISuccessCallBack();
        }
    }

    // Called by CheckInAPI when successful
    public void CheckInAPISuccessCallBack()
    {
        // Keeps the button in its checked-in state, then connects the lobby if one is assigned.
        Debug.Log("[UI] Check-In API Successful. Step 3: Connecting to Photon...");
        checkInDisableBtn.SetActive(true);
        checkInEnableBtn.SetActive(false);

        if (photonLobbyManager != null)
        {
            // Photon Connect happens ONLY after Assets are loaded
            photonLobbyManager.Connect();
        }
    }
}
