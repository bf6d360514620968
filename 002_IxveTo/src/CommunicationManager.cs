/*
 * Drives the startup conversation with the Flutter host and copies what it sends into the session
 * singletons. Once WindowsBridge reports a connection, RequestUserDetails asks for user details.
 * The reply, routed back by WindowsBridge, is parsed into GameSessionManager, restarts background
 * music, loads the language and then asks for scene details. The scene reply stores the screen and
 * mode, keeps the scene name here, and hands off to DatabaseManager. Every outgoing text goes
 * through SendMessageToFlutter, which drops it unless isCommunicate is set and WindowsBridge
 * exists.
 */
using UnityEngine;

/// <summary>
/// Field names are the JSON keys JsonUtility.ToJson writes, so renaming a field changes the message
/// Flutter receives.
/// </summary>
[System.Serializable]
public class TournamentInfoPayload { public string tournament_version; public string tournament_id; }

/// <summary>
/// A flat copy of the six version strings from GameData, serialized as one JSON object by
/// SendAllAssetVersionsToFlutter.
/// </summary>
[System.Serializable]
public class AssetVersionPayload
{
    public string car_version;
    public string car_texture_version;
    public string driver_version;
    public string driver_texture_version;
    public string track_version;
    public string track_texture_version;
}
/// <summary>
/// Shape of the user-details reply. JsonUtility matches keys by field name, and any key missing
/// from the JSON leaves its field at null or 0. The int fields are toggle settings that are copied
/// one by one into GameSessionManager.
/// </summary>
[System.Serializable]
public class UserDetails
{
    public string user_id;
    public string team_id;  
    public string match_id;
    public string tournament_id;
    public string category_id;
    public string name;
    public int sound;
    public int music;
    public int rear_camera;
    public int player_name;
    public int minimap;
    public int fullmap;
    public int speedometer;
    public int leaderboard;
    public string language;
}
/// <summary>
/// Shape of the scene reply. WindowsBridge only routes a message here when it contains scene_name
/// and does not contain user_id.
/// </summary>
[System.Serializable]
public class SceneDetails
{
    public string scene_name;
    public string from_flutter_screen;
    public string game_mode;
}
/// <summary>
/// The low execution order makes this Awake run before default-order scripts in the same scene, so
/// Instance and isCommunicate are ready when WindowsBridge.Start reads them.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class CommunicationManager : MonoBehaviour
{
    public static CommunicationManager Instance { get; private set; }

    /// <summary>
    /// Master switch: when false, SendMessageToFlutter drops every message and WindowsBridge never
    /// opens its pipe.
    /// </summary>
    public bool isCommunicate;

    /// <summary>
    /// Set from scene_name in LoadSceneFromFlutter, just before DatabaseManager is started.
    /// </summary>
    public string currentSceneName;

    void Awake()
    {
        // A second copy, for example when a scene holding this object is loaded again, destroys
        // itself so the first instance keeps the session.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
        // Detaching from the parent is required because DontDestroyOnLoad only works on root
        // objects.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
        Debug.Log("🔷 [CommManager] Awake. Instance Set.");
    }

    void Start()
    {
        Debug.Log($"🔷 [CommManager] Start. isCommunicate = {isCommunicate}");
        if (isCommunicate)
        {
            Debug.Log("💻 [CommManager] Desktop: Waiting for Handshake/Socket...");
        }
    }

    // ------------------------------------------------------------
    // 1️⃣ HANDSHAKE
    // ------------------------------------------------------------
    public void OnFlutterReady(string message)
    {
        // Both handshake entry points lead to the same user-details request, so calling either one
        // twice sends the request twice.
        Debug.Log($"✅ [CommManager] Handshake Received from Flutter! Syncing now : " + message);
        RequestUserDetails();
    }

    /// <summary>
    /// WindowsBridge calls this right after a client connects to the pipe, so every reconnection
    /// restarts the handshake from user details.
    /// </summary>
    public void OnFlutterConnected()
    {
        Debug.Log("✅ [CommManager] OnFlutterConnected() triggered! Requesting User Details now.");
        RequestUserDetails();
    }
    // ------------------------------------------------------------
    // 2️⃣ REQUEST USER DETAILS
    // ------------------------------------------------------------
    public void RequestUserDetails()
    {
        Debug.Log("📤 [CommManager] Sending Request: 'Send User Details'");
        // Flutter answers this exact text, and the reply comes back through
        // WindowsBridge.HandleIncomingMessage.
        SendMessageToFlutter("Send User Details");
    }

    // Called by WindowsBridge
    public void GetUserDetailsFromFlutter(string json)
    {
        Debug.Log("📥 [CommManager] GetUserDetailsFromFlutter called with: " + json);

        // Background music is stopped before the new settings are stored, and PlayBGM below starts
        // it again after they are.
        if(SoundManager.Instance.bgmSource != null)
        {
            SoundManager.Instance.bgmSource.Stop();

        }

        // JsonUtility fills a new object by field name. A reply that lacks some keys still parses
        // and leaves those fields null or 0.
        UserDetails parsed = JsonUtility.FromJson<UserDetails>(json);
        if (parsed != null)
        {
            Debug.Log("✅ [CommManager] JSON Parsed Successfully!");
            Debug.Log("   User ID: " + parsed.user_id);
            Debug.Log("   Team ID: " + parsed.team_id);
            Debug.Log("   Player name: " + parsed.name);

            // The ID strings are copied as received, including null when a key is missing.
            GameSessionManager.Instance.userID = parsed.user_id;
            GameSessionManager.Instance.teamID = parsed.team_id;
            GameSessionManager.Instance.matchID = parsed.match_id;
            GameSessionManager.Instance.tournamentID = parsed.tournament_id;
            GameSessionManager.Instance.categoryID = parsed.category_id;
            GameSessionManager.Instance.playerName = parsed.name;
            // -------------------------------------------------------------
            // SETTINGS SYNCHRONIZATION
            // -------------------------------------------------------------
            // 1️⃣ SOUND
            int result;
            // Every toggle goes through the same int round trip: the value is printed and parsed
            // back. A payload value of 1 stores 1, and a missing key stores 0.
            GameSessionManager.Instance.gameSound =
                int.TryParse(parsed.sound.ToString(), out result) ? result : 0;

            GameSessionManager.Instance.gameMusic =
                int.TryParse(parsed.music.ToString(), out result) ? result : 0;

            // 2️⃣ CAMERA & INFO
            GameSessionManager.Instance.rear_camera =
                int.TryParse(parsed.rear_camera.ToString(), out result) ? result : 0;

            GameSessionManager.Instance.player_name =
                int.TryParse(parsed.player_name.ToString(), out result) ? result : 0;

            // 3️⃣ MAPS & SCREENS
            GameSessionManager.Instance.minimap =
                int.TryParse(parsed.minimap.ToString(), out result) ? result : 0;

            GameSessionManager.Instance.fullmap =
                int.TryParse(parsed.fullmap.ToString(), out result) ? result : 0;

            GameSessionManager.Instance.speedometer =
                int.TryParse(parsed.speedometer.ToString(), out result) ? result : 0;

            GameSessionManager.Instance.leaderboard =
                int.TryParse(parsed.leaderboard.ToString(), out result) ? result : 0;


            Debug.Log($"<color=yellow>---------------------------------------</color>");
            Debug.Log($"<color=cyan>[GameSession Data Loaded]</color>");
            Debug.Log($"🔊 Sound: {GameSessionManager.Instance.gameSound} | 🎵 Music: {GameSessionManager.Instance.gameMusic}");
            Debug.Log($"👤 Player Name Toggle: {GameSessionManager.Instance.player_name} | 🪞 Rear Mirror Toggle: {GameSessionManager.Instance.rear_camera}");
            Debug.Log($"🗺️ Minimap: {GameSessionManager.Instance.minimap} | 🗺️ Fullmap: {GameSessionManager.Instance.fullmap}");
            Debug.Log($"🏎️ Speedometer: {GameSessionManager.Instance.speedometer} | 🏆 Leaderboard: {GameSessionManager.Instance.leaderboard}");
            Debug.Log($"<color=yellow>---------------------------------------</color>");
  
            // The language is stored before PlayBGM and InitLoadLanguage are called below.
            GameSessionManager.Instance.language = parsed.language;

            if (GameSessionManager.Instance != null)
            {
                SoundManager.Instance.PlayBGM();
            }

            LocalizationManager.Instance.InitLoadLanguage();
            // ✅ NEXT STEP: Immediately request the Scene details
            Debug.Log("👉 [CommManager] Details saved. Now Requesting Scene...");
            // The scene request is sent only from here, after a parsed user reply has been stored.
            RequestScene();
        }
        else
        {
            Debug.LogError("❌ [CommManager] Failed to parse UserDetails JSON!");
        }
    }

    // ------------------------------------------------------------
    // 3️⃣ REQUEST SCENE DETAILS
    // ------------------------------------------------------------
    public void RequestScene()
    {
        Debug.Log("📤 [CommManager] Sending Request: 'Send Scene details'");
        // The reply is recognised by its scene_name key and arrives at LoadSceneFromFlutter.
        SendMessageToFlutter("Send Scene details");
    }

    // Called by WindowsBridge when JSON contains "scene_name"
    public void LoadSceneFromFlutter(string json)
    {
        Debug.Log("📥 [CommManager] LoadSceneFromFlutter called with: " + json);
        SceneDetails parsed = JsonUtility.FromJson<SceneDetails>(json);

        if (parsed != null)
        {
            Debug.Log($"✅ [CommManager] Scene Parsed: {parsed.scene_name} (From: {parsed.from_flutter_screen}) (Mode: {parsed.game_mode})");
            // The screen and mode go into GameSessionManager, and the scene name stays on this
            // object in currentSceneName.
            GameSessionManager.Instance.fromFlutterScreen = parsed.from_flutter_screen;
            GameSessionManager.Instance.flutterMode = parsed.game_mode;
            currentSceneName = parsed.scene_name;

                 // 🔥 DIRECTLY INIT DOWNLOAD
            Debug.Log("🚀 [CommManager] Initializing Database Download...");
            // Within this one call, InitDownload is started first and DelayLoadScene is requested
            // right after it.
            DatabaseManager.Instance.InitDownload();
            // Outside asset-bundle mode there is nothing to download, so the chosen scene loads now.
            DatabaseManager.Instance.DelayLoadScene();
       }
        else
        {
            Debug.LogError("❌ [CommManager] Failed to parse SceneDetails JSON!");
        }
    }

    // ------------------------------------------------------------
    // QUIT
    // ------------------------------------------------------------
    public void QuitApplication(string message)
    {
        // Only forwards the given text. WindowsBridge.SendToFlutter calls Application.Quit after
        // it sends QuitApplication or Car Selected.
        SendMessageToFlutter(message);
    }

    // ------------------------------------------------------------
    // SENDER
    // ------------------------------------------------------------
    public void SendMessageToFlutter(string message)
    {
        // With communication off, the message is dropped with a warning and not queued, so nothing
        // sent in this state reaches Flutter later.
        if (!isCommunicate)
        {
            Debug.LogWarning("⚠️ [CommManager] SendMessageToFlutter blocked (isCommunicate = false)");
            return;
        }

        Debug.Log($"💻 [CommManager] Sending to Windows Bridge: {message}");
        if (WindowsBridge.Instance != null)
        {
            // SendToFlutter is async void, so this returns before the write finishes, and write
            // errors are only logged there.
            WindowsBridge.Instance.SendToFlutter(message);
        }
        else
        {
            Debug.LogError("❌ [CommManager] WindowsBridge Instance is NULL!");
        }
    }

    /// <summary>
    /// Sent as a bare JSON object, for example {"tournament_version":"3","tournament_id":"t1"}.
    /// </summary>
    public void SendTournamentInfoToFlutter(string version, string id)
    {
        var payload = new TournamentInfoPayload
        {
            tournament_version = version,
            tournament_id = id
        };

        string json = JsonUtility.ToJson(payload);
        Debug.Log($"📤 Sending Tournament Info: {json}");
        SendMessageToFlutter(json);
    }

    public void SendAllAssetVersionsToFlutter()
    {
        // Needs GameData.masterVersionDetails loaded with all six entries, because each one is
        // read through .version.
        var v = GameData.Instance.masterVersionDetails.data;

        var payload = new AssetVersionPayload
        {
            car_version = v.car.version,
            car_texture_version = v.car_texture.version,
            driver_version = v.driver.version,
            driver_texture_version = v.driver_texture.version,
            track_version = v.track.version,
            track_texture_version = v.track_texture.version
        };

        string json = JsonUtility.ToJson(payload);
        Debug.Log($"📤 Sending Asset Versions: {json}");
        SendMessageToFlutter(json);
    }

    void OnDestroy()
    {
        // Clears Instance only when this object is the registered copy, so a destroyed duplicate
        // leaves the live instance in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }

}
