/*
 * Declares the serializable record types and the fields that the race manager's other parts share,
 * covering racer standings, per-player checkpoint progress, combined result rows and live match
 * data. Each nested class is marked [System.Serializable] so Unity can serialize it and show it in
 * the inspector. The collections here keep player-keyed state: some are keyed by Photon view ID
 * (int) and some by user ID (string).
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Runtime.CompilerServices;
using Best.HTTP;
using System;
using UnityEngine.Networking;
using ExitGames.Client.Photon;
using Unity.Cinemachine;
namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {

        /// <summary>
        /// One participant's standing, with both a Photon view ID and a string user ID, a bot flag
        /// and disconnect and completion flags next to the timing and rank values.
        /// </summary>
        [System.Serializable]
        public class Racer_Position
        {
            public int ID;
            public string Name;
            public float Position;
            public float CurrentTime;
            public float BestTime;
            public int PhotonViewID;
            public bool isBot;
            public bool isDisconnected;
            public bool matchCompleted;
            public string UserID;
            public int OfficialRank;
            public int Points;
        }
        /// <summary>
        /// One player's saved progress as lap, checkpoint and spawn point indices, keyed by userId.
        /// </summary>
        [System.Serializable]
        public class PlayerCheckpointData
        {
            public string userId;
            public int lap;
            public int checkpoint;
            public int spawnpoint;
        }
        /// <summary>
        /// Every field except position is a string, so finish times, points and percentages arrive
        /// already formatted as text.
        /// </summary>
        [System.Serializable]
        public class CombinedUserResult
        {
            public string userId;
            public int position;
            public string playerName;
            public string finishTime;
            public string status;
            public string cleanRace;
            public string points;
            public string penaltyPercentage;
            public string penaltyPoints;
            public string totalPoints;
            public string fastestLap;
            public string damagePercentage;
        }
        /// <summary>
        /// Wrapping the list in a class gives it an object root, which Unity's JSON serializer
        /// needs in order to handle a list.
        /// </summary>
        [System.Serializable]
        public class CombinedResultWrapper
        {
            public List<CombinedUserResult> results;
        }
        public string trackName = "Level 1"; // Name of the track
        public float timeScale = 1f;
        int counterNumbers = 3;
        public float yOffset = 10f;       // float height above terrain
        public float scale = 10f; // how big the circle dots appear
        public Color botColor = Color.gray;
        public List<Racer_Position> positions = new List<Racer_Position>();  // List of participants
        public List<Racer_Position> sortedPositions = new List<Racer_Position>();  // List of participants sorted by rank
        /// <summary>
        /// A HashSet ignores a repeated Add, so each view ID can appear only once.
        /// </summary>
        private HashSet<int> registeredViewIDs = new HashSet<int>();
        /// <summary>
        /// Maps a Photon view ID to that car's Car_Position component.
        /// </summary>
        private Dictionary<int, Car_Position> viewIdToCarPos = new Dictionary<int, Car_Position>();
        private List<GameObject> spawnedBots = new List<GameObject>();
        /// <summary>
        /// Same single-list wrapper shape as CombinedResultWrapper, here for racer positions.
        /// </summary>
        [System.Serializable]
        public class RacerPositionWrapper { public List<Racer_Position> list; }


        public enum PreRaceState { None, TournamentCard, WeatherCard, RacerList, StartingGrid, RaceLive }

        public enum ResultMode { Racing, MatchSummary, Congratulation }

        private string playerName = "Player";
        private KeyCode startKey = KeyCode.F;
        private Queue<string> notificationQueue = new Queue<string>();
        [Header("--- LIVE DATA TRACKING ---")]
        public IndividualMatchResult myLiveProgress = new IndividualMatchResult();
        /// <summary>
        /// Live results keyed by user ID; assigning to an existing key replaces that player's
        /// entry.
        /// </summary>
        private Dictionary<string, IndividualMatchResult> hostLiveStorage = new Dictionary<string, IndividualMatchResult>();
        public Dictionary<string, PlayerCheckpointData> globalCheckpointStorage = new Dictionary<string, PlayerCheckpointData>();
        /// <summary>
        /// Points per user ID, stored as whole numbers.
        /// </summary>
        public Dictionary<string , int> sharedPlayerPoints = new Dictionary<string, int>();
        [Header("--- DEBUG: HOST PAYLOAD ---")]
        public HostFinalSummaryPayload hostPayloadDebug = new HostFinalSummaryPayload();
        // Debug list visible in a separate field
        public List<PlayerCheckpointData> debugCheckpointList = new List<PlayerCheckpointData>();
        /// <summary>
        /// Finish rank per user ID.
        /// </summary>
        private Dictionary<string, int> hostFinishedPlayerRanks = new Dictionary<string, int>();
        /// <summary>
        /// Set of int IDs; adding the same ID again leaves the set unchanged.
        /// </summary>
        private HashSet<int> readyPlayers = new HashSet<int>();
        /// <summary>
        /// String keys in a set, so each report key is recorded at most once.
        /// </summary>
        private HashSet<string> processedApiReports = new HashSet<string>();
        /// <summary>
        /// Ping limit in milliseconds, editable in the inspector while the field stays private.
        /// </summary>
        [SerializeField] private int slowInternetPingThresholdMs = 250;

        public List<string> playerUserIDs = new List<string>();
        /// <summary>
        /// Starts at -1, a value that differs from any non-negative time scale.
        /// </summary>
        float lastTimeScale = -1f;
        Queue<string> lowInternetRemoteQueue = new Queue<string>();

        public float fadeTime = 1.2f;

    }
}
