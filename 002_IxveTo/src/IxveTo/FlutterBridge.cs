/*
 * Receives string messages from the host page and acts on them, and logs the outgoing signals.
 * Match identity JSON is parsed into GameSessionManager only in website mode. Camera messages go
 * to a SpectatorCameraSwitch, which is looked up again whenever it is still missing. Audio
 * messages pause the AudioListener or set its volume. The first instance survives scene loads and
 * any later copy destroys itself.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace IxveTo
{
    public class FlutterBridge : MonoBehaviour
    {
        /// <summary>
        /// Found in Start and searched for again by the camera handlers while still null, so a
        /// switch that appears after Start is still reached.
        /// </summary>
        private SpectatorCameraSwitch spectatorCameraSwitch;

        /// <summary>
        /// JsonUtility maps JSON keys to these field names, so the payload has to use userId,
        /// matchId and tourId; a missing key leaves its field null.
        /// </summary>
        [System.Serializable]
        public class MatchData
        {
            public string userId;
            public string matchId;
            public string tourId;
        }

        public static FlutterBridge Instance { get; private set; }

        private void Awake()
        {
            // A second bridge destroys its own object and returns before touching Instance, so the
            // first one remains the only receiver.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("🔷 FlutterBridge Ready");
        }

        private void Start()
        {
            spectatorCameraSwitch = FindFirstObjectByType<SpectatorCameraSwitch>();

            // The ready signal is sent only in website mode.
            if (!GameSessionManager.Instance.isWebsiteMode)
                return;

            SendUnityReady();
        }

        public void SendUnityReady()
        {
            Debug.Log("Sending Unity Ready to Flutter");
        }

        public void GetMatchID(string message)
        {
            Debug.Log("Received JSON: " + message);

            // Outside website mode the message is only logged and the session IDs stay as they
            // were.
            if (!GameSessionManager.Instance.isWebsiteMode)
                return;

            MatchData data = JsonUtility.FromJson<MatchData>(message);

            GameSessionManager.Instance.userID = data.userId;
            GameSessionManager.Instance.matchID = data.matchId;
            // tourId is stored under tournamentID.
            GameSessionManager.Instance.tournamentID = data.tourId;

            Debug.Log("Stored User ID: " + GameSessionManager.Instance.userID);
            Debug.Log("Stored Match ID: " + GameSessionManager.Instance.matchID);
            Debug.Log("Stored Tour ID: " + GameSessionManager.Instance.tournamentID);
        }

        public void SendJsonToFlutter(string json)
        {
            Debug.Log("Sending JSON to Flutter: " + json);
        }

        [System.Serializable]
        public class PlayerCamData
        {
            public string userID;
            public string camera;
        }

        /// <summary>
        /// Expects JSON with userID and camera keys, which are passed on as the player to follow
        /// and the camera name, such as "player_cam_2".
        /// </summary>
        public void GetPlayerCam(string playerCamJson)
        {
            Debug.Log("PlayerCam JSON: " + playerCamJson);

            // Convert JSON to data object
            PlayerCamData camData = JsonUtility.FromJson<PlayerCamData>(playerCamJson);

            if (spectatorCameraSwitch == null)
                spectatorCameraSwitch = FindFirstObjectByType<SpectatorCameraSwitch>();

            // If no switch exists in the scene, the request is dropped after logging.
            if (spectatorCameraSwitch != null)
            {
                // Switch camera logic inside spectator
                spectatorCameraSwitch.SwitchToPlayerCamera(camData.userID, camData.camera);
            }
        }

        public void GetTrackCam(string trackCam)
        {
            Debug.Log("TrackCam Received: " + trackCam);

            if (spectatorCameraSwitch == null)
                spectatorCameraSwitch = FindFirstObjectByType<SpectatorCameraSwitch>();

            if (spectatorCameraSwitch != null)
            {
                // switch camera
                spectatorCameraSwitch.LoadTrackCamera(trackCam);
            }

            Debug.Log("Track Camera Loaded: " + trackCam);
        }    

        public void SendDefaultPlayerCam()
        {
            Debug.Log("Sending Unity Ready to Flutter");
        }

  
        public void QuitApplication()
        {
            Debug.Log("QuitApplication");
            Application.Quit();
        }

        /// <summary>
        /// Only the exact string "true" pauses audio; "True", "false", an empty string or anything
        /// else resumes it.
        /// </summary>
        public void GamePlaySoundOnAndOff(string status)
        {
            Debug.Log("GamePlaySoundOnAndOff : " + status);

            // Flutter pe 'true' ya 'false' aayega string mein
            if (status == "true")
            {
                AudioListener.pause = true;  // Sound band kar do
                Debug.Log("🔇 Audio Paused");
            }
            else
            {
                AudioListener.pause = false; // Sound chalu kar do
                Debug.Log("🔊 Audio Resumed");
            }
        }

        public void SetGameVolume(string volumeValue)
        {
            Debug.Log("SetGameVolume : " + volumeValue);

            // Flutter se aafi string value (e.g., "0.5") ko convert karke float mein badlenge
            if (float.TryParse(volumeValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float volume))
            {
                // Parsing uses the invariant culture, so a decimal point is expected on every
                // device. Out-of-range values are clamped to between 0 and 1.
                AudioListener.volume = Mathf.Clamp01(volume); // Value 0 se 1 ke beech rahegi
                // For example, "1.5" gives 1, "-0.2" gives 0 and "0.5" gives 0.5; text that does
                // not parse leaves the volume unchanged.
                Debug.Log("🔊 Game Volume Set to: " + AudioListener.volume);
            }
            else
            {
                Debug.LogError("❌ Invalid volume value received from Flutter: " + volumeValue);
            }
        }
    }
}
