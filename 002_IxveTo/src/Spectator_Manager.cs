/*
 * Runs the spectator view of a race when the session marks the user as a spectator; otherwise it
 * hides its UI and disables itself. RefreshPlayerList rebuilds realPlayersList and the dropdown in
 * the same order from Race_Manager.positions, skipping bots, so a dropdown index equals a list
 * index. OnPlayerSelected points the follow camera at that entry. Update reasserts the spectator
 * objects every frame, maps keys 1–6 to the first six entries, and about once a second moves off a
 * target whose match is completed. GenerateSpectatorJson serializes the refreshed list with
 * per-player camera names.
 */
using IxveTo;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The class is serializable with public fields so that JsonUtility.ToJson can write players and
/// track.
/// </summary>
[System.Serializable]
public class SpectatorJson
{
    public List<PlayerData> players = new List<PlayerData>();
    public TrackData track = new TrackData();
}

[System.Serializable]
public class TrackData
{
    public string trackId;
    public string trackName;
    public List<string> trackCameras = new List<string>();
}

[System.Serializable]
public class PlayerData
{
    public string userId;
    public string playerName;
    public List<string> playerCameras = new List<string>();
}

public class SpectatorManager : MonoBehaviour
{
    [Header("UI References")]
    public GameObject spectatorPanel;
    public TMP_Dropdown playerListDropdown;

    [Header("Camera References")]
    public GameObject spectatorCameraObject;
    public SpectatorCameraFollow specFollowScript;

    public GameObject mainCam;

    [Header("Game Reference")]
    public Race_Manager raceManager;

    public List<Transform> realPlayersList = new List<Transform>();

    private SpectatorCameraSwitch spectatorCameraSwitch;

    /// <summary>
    /// Starting at 0.5 puts the first finished-player check half a second in; Update then resets it
    /// to 1 s.
    /// </summary>
    private float autoSwitchCheckTimer = 0.5f;

    void Start()
    {
        if (GameSessionManager.Instance.isSpectator)
        {
            spectatorPanel.SetActive(true);
            spectatorCameraObject.SetActive(true);

            // The camera stays disabled until OnPlayerSelected enables it, so it renders nothing
            // before a target exists.
            spectatorCameraObject.GetComponent<Camera>().enabled = false;

            raceManager.respawnButton.gameObject.SetActive(false);

            if (Camera.main)
                Camera.main.gameObject.SetActive(false);

            spectatorCameraObject.GetComponent<Camera>().fieldOfView = 69.99f;

            Debug.Log("SpectatorDropdown");
            // Setting the dropdown value from code also raises this event when the value changes.
            // Those paths also call OnPlayerSelected directly, and the repeat call only re-targets
            // the same transform.
            playerListDropdown.onValueChanged.AddListener(OnPlayerSelected);

            mainCam.SetActive(false);
            // Default selection waits for the player list to be filled.
            StartCoroutine(SelectDefaultPlayerWhenReady());
        }
        else
        {
            spectatorPanel.SetActive(false);
            spectatorCameraObject.SetActive(false);
            raceManager.respawnButton.gameObject.SetActive(true);
            // Disabling the component stops Update for non-spectators.
            this.enabled = false;
        }
    }

    public void SetDefaultPlayerCamera()
    {
        string defaultPlayer = "00000000-0000-0000-0000-000000000001";
        string defaultCamera = "player_cam_1";

        // The switch is looked up once and cached. If none exists in the scene, the method does
        // nothing.
        if (spectatorCameraSwitch == null)
            spectatorCameraSwitch = FindFirstObjectByType<SpectatorCameraSwitch>();

        if (spectatorCameraSwitch != null)
        {
            spectatorCameraSwitch.SwitchToPlayerCamera(defaultPlayer, defaultCamera);
            Debug.Log("Default Player Camera Loaded: " + defaultPlayer + " | " + defaultCamera);
        }
    }

    public void HandleReconnectSelection()
    {
        Debug.Log("?? Reconnect detected - waiting for players");


        // Just refresh player list, no camera locking
        RefreshPlayerList();
    }

    public IEnumerator GenerateJsonAfterDelay()
    {
        yield return new WaitForSeconds(2f);

        RefreshPlayerList();

        // The result is logged, not returned or sent.
        string jsonData = GenerateSpectatorJson();
        Debug.Log("Spectator JSON Sent: " + jsonData);
    }
    void Update()
    {
        if (GameSessionManager.Instance.isSpectator)
        {
            autoSwitchCheckTimer -= Time.deltaTime;
            if (autoSwitchCheckTimer <= 0f)
            {
                CheckAndAutoSwitchFinishedPlayer();
                autoSwitchCheckTimer = 1.0f;
            }


            // Reasserting these states every frame undoes anything else that toggles the panel or
            // cameras.
            spectatorPanel.SetActive(true);
            spectatorCameraObject.SetActive(true);
            mainCam.SetActive(false);
            // An open popup blocks only key selection. The auto-switch check and the state
            // reassertion above still run.
            if (UIBlocker.IsPopupOpen)
                return;
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                SelectPlayerByIndex(0);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                SelectPlayerByIndex(1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                SelectPlayerByIndex(2);
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                SelectPlayerByIndex(3);
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                SelectPlayerByIndex(4);
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                SelectPlayerByIndex(5);
            }
        }
    }

    private void CheckAndAutoSwitchFinishedPlayer()
    {
        if (specFollowScript.target == null) return;

        // Current Target ka name / status pata karo
        Car_Position currentTargetCar = specFollowScript.target.GetComponent<Car_Position>();
        if (currentTargetCar == null) return;

        // Race_Manager se check karo kya ye car ab complete ho chuki hai
        bool isCurrentFinished = raceManager.positions.Any(x => x.PhotonViewID == currentTargetCar.photonView.ViewID && x.matchCompleted);

        if (isCurrentFinished)
        {
            Debug.Log($"[Spectator] Current target {currentTargetCar.RacerName} finished. Looking for next player...");
            SwitchToNextActivePlayer();
        }
    }

    /// <summary>
    /// Picks the first unfinished player from the top of the list, not the one after the current
    /// target. For example, with [A finished, B racing, C finished and watched], B is chosen.
    /// Entries with no matching race entry are skipped.
    /// </summary>
    public void SwitchToNextActivePlayer()
    {
        int nextIndex = -1;

        // Apni list mein agla valid, active player dhundo
        for (int i = 0; i < realPlayersList.Count; i++)
        {
            Transform t = realPlayersList[i];
            if (t == null) continue;

            PhotonView pv = t.GetComponent<PhotonView>();

            // Race_Manager list mein us player ka completed status check karo
            var stats = raceManager.positions.FirstOrDefault(x => x.PhotonViewID == pv.ViewID);

            // Agar player valid hai aur finished nahi hai, toh yahi index chuno
            if (stats != null && !stats.matchCompleted)
            {
                nextIndex = i;
                break;
            }
        }

        // Agar dropdown mein koi active player mil jaye
        if (nextIndex != -1)
        {
            // 1. Dropdown UI ki value update karo
            playerListDropdown.value = nextIndex;
            playerListDropdown.RefreshShownValue();

            // 2. Seedha camera parameter pass karo
            OnPlayerSelected(nextIndex);

            Debug.Log($"[Spectator] Auto-switched to active player: {realPlayersList[nextIndex].name}");
        }
        else
        {
            Debug.Log("[Spectator] All players have finished. No one left to switch to.");
        }
    }

    void SelectPlayerByIndex(int index)
    {
        if (index < 0 || index >= realPlayersList.Count)
        {
            Debug.Log("No player at index: " + index);
            return;
        }

        playerListDropdown.value = index;
        playerListDropdown.RefreshShownValue();

        OnPlayerSelected(index);

        Debug.Log("Player switched using key: " + (index + 1));
    }

    public void RefreshPlayerList()
    {
        // Both are cleared and then filled in the same loop, which keeps list and dropdown indices
        // aligned.
        realPlayersList.Clear();
        playerListDropdown.ClearOptions();

        List<string> names = new List<string>();

        foreach (Race_Manager.Racer_Position racer in raceManager.positions)
        {
            if (racer.isBot)
                continue;

            // Racers whose view cannot be found are left out of both the list and the dropdown.
            PhotonView pv = PhotonView.Find(racer.PhotonViewID);

            if (pv != null)
            {
                realPlayersList.Add(pv.transform);
                names.Add(racer.Name);
            }
        }

        playerListDropdown.AddOptions(names);

        if (realPlayersList.Count > 0)
        {
            // Every refresh resets selection to index 0, so a spectator watching a later player is
            // moved back to the first one.
            SelectDefaultPlayer();
        }
    }


    IEnumerator SelectDefaultPlayerWhenReady()
    {
        // Waits for the list to be filled, then after 0.3 s selects index 0 again, even if a
        // refresh has already done so.
        yield return new WaitUntil(() => realPlayersList.Count > 0);

        yield return new WaitForSeconds(0.3f);

        SelectDefaultPlayer();
    }

    public void OnPlayerSelected(int index)
    {
        Debug.Log("OnPlayerSelected : " + index);
        // Indices that are out of range or point at destroyed entries are ignored.
        if (index >= 0 && index < realPlayersList.Count)
        {
            if (realPlayersList[index] != null)
            {
                Debug.Log("OnPlayerSelected After: " + index);
                specFollowScript.SetTarget(realPlayersList[index]);

                SpectatorCameraSwitch currentCamScript =
                    spectatorCameraObject.GetComponent<SpectatorCameraSwitch>();

                if (currentCamScript != null)
                {
                    // The order matters: tracking cameras are disabled first, then the spectator
                    // camera and follow script are enabled, and then the current camera choice is
                    // applied to the new target.
                    currentCamScript.trackingCameraSwitch.DisableAll();
                    spectatorCameraObject.GetComponent<Camera>().enabled = true;
                    specFollowScript.enabled = true;
                    currentCamScript.ApplyCurrentPlayerCamera();
                }

                Debug.Log("Switched player but kept same camera index");
            }
        }
    }
    void SelectDefaultPlayer()
    {
        if (realPlayersList.Count == 0)
        {
            Debug.Log("No players available yet for default selection");
            return;
        }

        playerListDropdown.value = 0;
        playerListDropdown.RefreshShownValue();

        OnPlayerSelected(0);

        Debug.Log("? Default Player (0) Selected");
    }

    public string GenerateSpectatorJson()
    {
        // As a side effect of this refresh, the spectator's selection is reset to the first
        // player.
        RefreshPlayerList();

        SpectatorJson sJson = new SpectatorJson();

        foreach (Transform playerTransform in realPlayersList)
        {
            if (playerTransform == null) continue;

            PlayerData pData = new PlayerData();

            Car_Position cp = playerTransform.GetComponent<Car_Position>();
            if (cp != null)
            {
                pData.userId = cp.userID;
                pData.playerName = cp.RacerName;
            }

            CameraSwitch cam = playerTransform.GetComponent<CameraSwitch>();
            if (cam != null)
            {
                // Names are 1-based, so a car with three camera views lists player_cam_1 through
                // player_cam_3.
                for (int i = 0; i < cam.cameraView.Length; i++)
                {
                    pData.playerCameras.Add("player_cam_" + (i + 1));
                }
            }

            sJson.players.Add(pData);
        }

        // Passing true pretty-prints the JSON.
        string json = JsonUtility.ToJson(sJson, true);
        Debug.Log("Spectator JSON: " + json);
        return json;
    }
}
