/*
 * Builds the race leaderboard from the race manager's sorted positions and keeps the local
 * player's row in view. RefreshLeaderboard ranks entries through GetRankedDisplayList and fills a
 * reusable pool of rows. It then calls the scroll resizer and schedules ScrollToMyPosition for the
 * next frame. Finish state and times come first from the racer data or a local cache, then from
 * Photon player custom properties. Positive finish times read from Photon are cached by user ID,
 * so a player's time stays fixed once read.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using IxveTo;
using Photon.Pun;

public class LeaderboardManager : MonoBehaviour
{
    public ScrollRect scrollRect;
    public RectTransform viewport;
    public Race_Manager raceManager;

    public Transform contentParent; // The Content object in the ScrollRect
    public GameObject itemPrefab;
    public DynamicScrollParentResizer scrollResizer;

    // Internal pool of items
    private List<LeaderboardItem> pool = new List<LeaderboardItem>();

    // Local logic
    private Coroutine scrollRoutine;

    void Start()
    {
        if (raceManager == null)
            raceManager = FindFirstObjectByType<Race_Manager>();

        RefreshLeaderboard();
    }

    System.Collections.IEnumerator ScrollNextFrame()
    {
        // Waits one frame so that rows activated in this refresh are laid out before their
        // positions are read.
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentParent as RectTransform);
        ScrollToMyPosition();
    }

    public void RefreshLeaderboard()
    {
        // Starting a coroutine on an inactive object is not allowed, so refreshes while it is
        // hidden are dropped.
        if (!gameObject.activeInHierarchy) return;          // don't refresh if the object is deactivated
        if (itemPrefab == null || contentParent == null) return;

        if (raceManager == null || raceManager.sortedPositions == null)
        {
            return;
        }

        List<RankedEntry> displayList = GetRankedDisplayList(raceManager.sortedPositions);

        while (pool.Count < displayList.Count)
        {
            GameObject newItem = Instantiate(itemPrefab, contentParent);
            pool.Add(newItem.GetComponent<LeaderboardItem>());
        }

        for (int i = 0; i < pool.Count; i++)
        {
            if (i < displayList.Count)
            {
                pool[i].gameObject.SetActive(true);
                RankedEntry entry = displayList[i];

                var pos = entry.originalData;
                bool isMe = (raceManager.playerPosition != null && pos.UserID == raceManager.playerPosition.userID);
                string statusStr = "racing";

                // Completed takes priority over disconnected. The disconnect check runs only in
                // multiplayer, and every other player shows as racing.
                if (CheckServerFinishStatus(pos))
                {
                    statusStr = "completed";
                }
                else if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
                {
                    // Only check this for Multiplayer
                    if (IsPlayerDisconnected(pos.UserID))
                    {
                        statusStr = "disconnected";
                    }
                }

                pool[i].Setup(
                    entry.officialRank,
                    pos.Name,
                    isMe,
                    statusStr
                );

                // Keeps the hierarchy order equal to the rank order, so the layout lists rows by
                // rank whatever order the pool items were created in.
                pool[i].transform.SetSiblingIndex(i);
            }
            else
            {
                pool[i].gameObject.SetActive(false);
            }
        }

        if (scrollResizer != null)
        {
            scrollResizer.AdjustParentHeight();
        }

        if (scrollResizer != null)
        {
            scrollResizer.AdjustParentHeight();
        }

        if (scrollRoutine != null) StopCoroutine(scrollRoutine);
        scrollRoutine = StartCoroutine(ScrollNextFrame());

    }

    private void ScrollToMyPosition()
    {
        if (scrollRect == null) return;

        LeaderboardItem myItem = pool.Find(x => x.gameObject.activeSelf && x.isMe == true);

        if (myItem == null) return;

        RectTransform content = scrollRect.content;
        RectTransform itemRect = myItem.GetComponent<RectTransform>();

        LayoutRebuilder.ForceRebuildLayoutImmediate(content);

        float contentHeight = content.rect.height;
        float viewportHeight = scrollRect.viewport.rect.height;

        // When all rows fit in the viewport there is nothing to scroll.
        if (contentHeight <= viewportHeight) return;

        // Take content 1000 high, viewport 400, and a row at anchored y -500 that is 50 high. Its
        // centre is 525 and the offset is 525-200 = 325. Dividing by the 600 scrollable range
        // gives about 0.54. Since 1 means the top, the position is set to about 0.46.
        float itemPos = -itemRect.anchoredPosition.y;
        float itemCenter = itemPos + (itemRect.rect.height / 2f);
        float viewportCenterOffset = viewportHeight / 2f;

        float normalized = (itemCenter - viewportCenterOffset) / (contentHeight - viewportHeight);
        normalized = Mathf.Clamp01(normalized);

        scrollRect.verticalNormalizedPosition = 1f - normalized;
    }

    // ----- Player Status and Ranking ---------

    System.Collections.Generic.List<RankedEntry> GetRankedDisplayList(System.Collections.Generic.List<Race_Manager.Racer_Position> originalList)
    {
        // Finished racers rank first, ascending by finish time. Those whose time cannot be read
        // get float.MaxValue and sort after the timed finishers, and OrderBy keeps ties in input
        // order. Racers still going follow in the order given, so two finishers and three racers
        // get ranks 1, 2, then 3, 4, 5.
        System.Collections.Generic.List<TempSorter> finishedPlayers = new System.Collections.Generic.List<TempSorter>();
        System.Collections.Generic.List<Race_Manager.Racer_Position> activePlayers = new System.Collections.Generic.List<Race_Manager.Racer_Position>();

        // 1. Separate finished players from those still racing
        foreach (var pos in originalList)
        {
            if (CheckServerFinishStatus(pos))
            {
                float finalTime = GetServerFinishTime(pos.UserID);
                finishedPlayers.Add(new TempSorter { originalData = pos, time = finalTime });
            }
            else
            {
                activePlayers.Add(pos);
            }
        }

        // 2. Sort Finished Players by THEIR OFFICIAL TIME
        var sortedFinishers = finishedPlayers.OrderBy(x => x.time).ToList();

        // 3. Build Final Rank List
        System.Collections.Generic.List<RankedEntry> result = new System.Collections.Generic.List<RankedEntry>();

        // Add Finishers (Ranked 1 to N)
        for (int i = 0; i < sortedFinishers.Count; i++)
        {
            result.Add(new RankedEntry
            {
                originalData = sortedFinishers[i].originalData,
                officialRank = i + 1
            });
        }

        // Add Racers (Ranked N+1 to End) - respecting Offline Logic ranks
        int offset = sortedFinishers.Count;
        for (int i = 0; i < activePlayers.Count; i++)
        {
            result.Add(new RankedEntry
            {
                originalData = activePlayers[i],
                officialRank = offset + i + 1
            });
        }

        return result;
    }

    private struct RankedEntry
    {
        public Race_Manager.Racer_Position originalData;
        public int officialRank;
    }

    private struct TempSorter
    {
        public Race_Manager.Racer_Position originalData;
        public float time;
    }

    /// <summary>
    /// Maps user IDs to finish times. It only stores positive times read from Photon, and an entry
    /// here also marks that player as finished.
    /// </summary>
    private Dictionary<string, float> lockedFinishTimes = new Dictionary<string, float>();

    bool CheckServerFinishStatus(Race_Manager.Racer_Position racer)
    {
        // Check Local Cache first
        if (racer.matchCompleted || lockedFinishTimes.ContainsKey(racer.UserID))
        {
            return true;
        }

        // Fallback: Check Network
        Photon.Realtime.Player photonPlayer = GetPhotonPlayerByUserID(racer.UserID);
        // A racer with no matching Photon player counts as not finished.
        if (photonPlayer != null && photonPlayer.CustomProperties.ContainsKey("FinishedStatus"))
        {
            if ((string)photonPlayer.CustomProperties["FinishedStatus"] == "completed") return true;
        }

        return false;
    }

    float GetServerFinishTime(string userId)
    {
        // 1. Check Cache
        if (lockedFinishTimes.ContainsKey(userId))
        {
            return lockedFinishTimes[userId];
        }

        // 2. Fallback
        Photon.Realtime.Player photonPlayer = GetPhotonPlayerByUserID(userId);

        if (photonPlayer != null && photonPlayer.CustomProperties.ContainsKey("FinishedTime"))
        {
            object timeObj = photonPlayer.CustomProperties["FinishedTime"];
            float parsed = 0f;

            if (timeObj is float) { parsed = (float)timeObj; }
            else if (timeObj is int) { parsed = (int)timeObj; }
            else if (timeObj is string) {  float.TryParse((string)timeObj, out parsed); }

            // Zero, negative or unparsable times are not cached, so the property is read again on
            // the next refresh.
            if (parsed > 0)
            {
                lockedFinishTimes[userId] = parsed; // Cache it for next time
                return parsed;
            }
        }

        // 3. Final Fallback
        return float.MaxValue;
    }

    Photon.Realtime.Player GetPhotonPlayerByUserID(string userId)
    {
        if (string.IsNullOrEmpty(userId)) return null;
        // Runs a linear search of the room's player list, and a null or empty ID never matches.
        foreach (var p in PhotonNetwork.PlayerList)
        {
            if (p.UserId == userId)
            {
                return p;
            }
        }
        return null;
    }

    bool IsPlayerDisconnected(string targetUserId)
    {
        if (string.IsNullOrEmpty(targetUserId)) return false;

        foreach (var p in PhotonNetwork.PlayerList)
        {
            if (p.UserId == targetUserId)
            {
                // A player who is still listed but marked inactive by Photon counts as
                // disconnected.
                return p.IsInactive;
            }
        }
        // A user ID missing from the player list counts as disconnected, while an empty ID counts
        // as connected.
        return true;
    }
}
