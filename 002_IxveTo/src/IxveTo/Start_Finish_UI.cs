using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The race's list panel, used twice: on startUI it lists the match's participants and marks
    /// each one as checked in once they are in the race; on winnerUI it is the finish menu whose
    /// rows, mode items (window, knockout, rounds, attempts) and buttons Race_Manager fills, and
    /// it hands out the award for the finishing rank. Rows are WinnerboardRowUI instances of
    /// rowPrefab under contentParent.
    /// </summary>
    public class Start_Finish_UI : MonoBehaviour
    {
        [Header("Panels")]
        public GameObject startButton;
        public GameObject raceUI;
        public GameObject finishRaceMenu;
        public GameObject exitButton;
        public GameObject finalResultExitButton;
        public GameObject viewCurrentStandingsBtn;

        [Header("Rows")]
        public Transform contentParent;
        public GameObject rowPrefab;
        public GameObject trainingrowPrefab;

        [Header("Stage Mode Items")]
        public GameObject windowModeItems;
        public GameObject knockoutModeItems;
        public GameObject roundsItems;
        public TextMeshProUGUI roundsText;
        public GameObject attemptsItems;
        public TextMeshProUGUI attemptsText;
        public GameObject currentPosItems;
        public TextMeshProUGUI currentPosText;
        public GameObject completedMatchesItems;
        public TextMeshProUGUI completedMatchesText;
        public TextMeshProUGUI showingTextforUser;
        public TextMeshProUGUI totalScores;

        /// <summary>The award shown for ranks 1, 2 and 3, in that order.</summary>
        [Header("Awards")]
        public GameObject[] awards;
        /// <summary>Coins added to the wallet (PlayerPrefs "TotalScores") for ranks 1, 2 and 3.</summary>
        public int[] rankRewards = { 300, 200, 100 };

        public string checkedInText = "Checked In";
        public string waitingText = "Waiting";

        readonly Dictionary<string, WinnerboardRowUI> participantRows = new Dictionary<string, WinnerboardRowUI>();
        readonly HashSet<string> checkedInPlayers = new HashSet<string>();

        /// <summary>
        /// Rebuilds the participant rows from the match's participant list. Players already
        /// marked as checked in keep their mark.
        /// </summary>
        public void InitializeParticipantList()
        {
            participantRows.Clear();
            if (contentParent == null || rowPrefab == null) return;

            foreach (Transform child in contentParent)
                Destroy(child.gameObject);

            List<GameData.ParticipantData> participants = GameData.Instance != null
                ? GameData.Instance.getParticipantDetails?.data?.participants
                : null;
            if (participants == null) return;

            int serial = 0;
            foreach (GameData.ParticipantData participant in participants)
            {
                if (participant == null || string.IsNullOrEmpty(participant.player_id)) continue;
                serial++;

                WinnerboardRowUI row = Instantiate(rowPrefab, contentParent).GetComponent<WinnerboardRowUI>();
                if (row == null) continue;

                if (row.posText) row.posText.text = serial.ToString();
                if (row.nameText) row.nameText.text = string.IsNullOrEmpty(participant.player_name) ? "-" : participant.player_name;
                if (row.timeText) row.timeText.gameObject.SetActive(false);
                if (row.pointsText) row.pointsText.gameObject.SetActive(false);
                if (row.menuBtn) row.menuBtn.SetActive(false);

                participantRows[participant.player_id] = row;
                ShowCheckIn(row, checkedInPlayers.Contains(participant.player_id));
            }
        }

        /// <summary>
        /// Marks everyone who has already checked in: participants whose ready status says so
        /// (even when their device has since gone away) and every player now in the room.
        /// </summary>
        public void CheckInExistingPlayers()
        {
            List<GameData.ParticipantData> participants = GameData.Instance != null
                ? GameData.Instance.getParticipantDetails?.data?.participants
                : null;
            if (participants != null)
            {
                foreach (GameData.ParticipantData participant in participants)
                {
                    if (participant != null && (participant.ready_status == "checked_in" || participant.ready_status == "late"))
                        SetPlayerCheckedIn(participant.player_id);
                }
            }

            if (PhotonNetwork.InRoom && PhotonNetwork.PlayerList != null)
            {
                foreach (Player player in PhotonNetwork.PlayerList)
                {
                    if (player != null) SetPlayerCheckedIn(player.UserId);
                }
            }
        }

        public void SetPlayerCheckedIn(string playerId)
        {
            if (string.IsNullOrEmpty(playerId)) return;
            checkedInPlayers.Add(playerId);
            if (participantRows.TryGetValue(playerId, out WinnerboardRowUI row) && row != null)
                ShowCheckIn(row, true);
        }

        void ShowCheckIn(WinnerboardRowUI row, bool checkedIn)
        {
            if (row.highlightImg) row.highlightImg.SetActive(checkedIn);
            if (row.statusText) row.statusText.text = checkedIn ? checkedInText : waitingText;
        }

        /// <summary>
        /// Gives the award for a finishing rank on a level: the rank's coins go to the wallet,
        /// the level keeps its best rank ("Award_Level_" + level), and the rank's award is shown.
        /// </summary>
        public void Update_Award(int rank, int levelID)
        {
            if (rank >= 1 && rank <= rankRewards.Length)
            {
                PlayerPrefs.SetInt("TotalScores", PlayerPrefs.GetInt("TotalScores") + rankRewards[rank - 1]);
            }

            if (rank >= 1)
            {
                string key = "Award_Level_" + levelID;
                if (!PlayerPrefs.HasKey(key) || rank < PlayerPrefs.GetInt(key))
                    PlayerPrefs.SetInt(key, rank);
            }
            PlayerPrefs.Save();

            if (awards != null)
            {
                for (int i = 0; i < awards.Length; i++)
                {
                    if (awards[i] != null) awards[i].SetActive(i == rank - 1);
                }
            }

            if (totalScores != null)
                totalScores.text = "Total Coins : " + PlayerPrefs.GetInt("TotalScores");
        }

        /// <summary>
        /// Leaves the race: a player in a Photon room leaves it and goes back through the room's
        /// leave handling; otherwise the race is cleaned up and the menu (or the desktop host)
        /// takes over.
        /// </summary>
        public void ExitButtonClicked()
        {
            if (SoundManager.Instance != null) SoundManager.Instance.PlayClick();

            Race_Manager raceManager = FindFirstObjectByType<Race_Manager>();
            if (raceManager == null) return;

            if (PhotonNetwork.InRoom)
                raceManager.ReturnToGarageAfterFinalResult();
            else
                raceManager.GracefulCleanupAndQuitDelay();
        }
    }
}
