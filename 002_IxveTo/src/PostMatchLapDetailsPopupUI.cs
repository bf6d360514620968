/*
 * Shows a post-match lap breakdown for either a PlayerResultData with an optional team name or a
 * WindowsSoloResult. Both ShowPopup overloads follow the same sequence: activate popupRoot, clear
 * old lap rows, fill name, avatar, points, best lap, total time and finish time, then add one
 * PostMatchLapDetailsPrefab row per lap entry. The paired Populate methods differ only in input
 * type and team-name handling. Child 0 of lapContent survives every clear, and new rows go after
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PostMatchLapDetailsPopupUI : MonoBehaviour
{
    [Header("Popup")]
    [SerializeField] private GameObject popupRoot;

    [Header("Player Info")]
    [SerializeField] private Image profileImage;
    /// <summary>
    /// A separate fallback object: the avatar display switches between this object and profileImage
    /// instead of swapping sprites.
    /// </summary>
    [SerializeField] private Image defaultProfileImage;
    [SerializeField] private TMP_Text playerNameText;
    [SerializeField] private TMP_Text teamNameText;
    [SerializeField] private TMP_Text pointsText;
    [SerializeField] private TMP_Text bestLapText;
    [SerializeField] private TMP_Text totalLapText;
    [SerializeField] private TMP_Text finishTimeText;

    [Header("Lap List")]
    [SerializeField] private Transform lapContent;
    [SerializeField] private GameObject lapPrefab;

    // =========================
    // SHOW POPUP
    // =========================

    public void ShowPopup(GameData.PlayerResultData player, string teamName = "")
    {
        popupRoot.SetActive(true);

        // Clearing comes before population so rows from an earlier player do not pile up.
        ClearLapList();

        PopulatePlayerInfo(player, teamName);

        PopulateLapList(player);
    }


    // =========================
    // WINDOWS STANDALONE VERSION
    // =========================

    public void ShowPopup(GameData.WindowsSoloResult player)
    {
        popupRoot.SetActive(true);

        ClearLapList();

        PopulatePlayerInfo(player);

        PopulateLapList(player);
    }


    // =========================
    // CLOSE POPUP
    // =========================

    public void ClosePopup()
    {
        popupRoot.SetActive(false);
    }


    // =========================
    // CLEAR OLD DATA
    // =========================

    private void ClearLapList()
    {
        if (lapContent == null)
            return;

        // Stopping at index 1 keeps child 0 in place. Destroy is deferred to the end of the frame,
        // so old rows still exist while the new ones are inserted.
        for (int i = lapContent.childCount - 1; i >= 1; i--)
        {
            Destroy(lapContent.GetChild(i).gameObject);
        }
    }


    // =========================
    // FILL PLAYER DETAILS
    // =========================

    private void PopulatePlayerInfo(
        GameData.PlayerResultData player,
        string teamName = "")
    {
        playerNameText.text =
            string.IsNullOrEmpty(player.player_name)
            ? "-"
            : player.player_name;

        // ✅ OPTIONAL TEAM NAME
        if (string.IsNullOrEmpty(teamName))
        {
            // An empty team name hides the text object instead of showing a placeholder.
            teamNameText.gameObject.SetActive(false);
        }
        else
        {
            teamNameText.gameObject.SetActive(true);
            teamNameText.text = teamName;
        }

        if (!string.IsNullOrEmpty(player.avatar_url))
        {
            profileImage.gameObject.SetActive(true);

            defaultProfileImage.gameObject.SetActive(false);

            // ImageDownloader.Instance is used here without a null check, so it must exist
            // whenever an avatar URL is present.
            ImageDownloader.Instance.DownloadImage(
                player.avatar_url,
                profileImage);
        }
        else
        {
            profileImage.gameObject.SetActive(false);

            defaultProfileImage.gameObject.SetActive(true);
        }

        // Missing points show a single "-", while the formatter calls below receive "--" as their
        // second argument.
        pointsText.text =
            player.points != null
            ? player.points.total_points.ToString()
            : "-";

        if (player.position != null &&
            !string.IsNullOrEmpty(player.position.best_lap))
        {
            bestLapText.text =
                RaceTimeFormatter.ToMmSsFff(player.position.best_lap, "--");
        }
        else
        {
            bestLapText.text = "-";
        }

        if (!string.IsNullOrEmpty(player.total_time))
        {
            totalLapText.text =
                RaceTimeFormatter.ToMmSsFff(player.total_time, "--");
        }
        else
        {
            totalLapText.text = "-";
        }

        if (player.position != null &&
            !string.IsNullOrEmpty(player.position.finish_time))
        {
            // TryParse uses the current culture. A zone-less string comes back Unspecified, and
            // ToLocalTime treats that as UTC. The newline in the format puts the time under the
            // date.
            if (DateTime.TryParse(
                    player.position.finish_time,
                    out DateTime finishTime))
            {
                DateTime localTime = finishTime.ToLocalTime();

                finishTimeText.text =
                    localTime.ToString(
                        "dd MMM yyyy\nhh:mm tt");
            }
            else
            {
                // When parsing fails, the raw finish_time string is shown as is.
                finishTimeText.text =
                    player.position.finish_time;
            }
        }
        else
        {
            finishTimeText.text = "-";
        }
    }


    // =========================
    // FILL LAP LIST
    // =========================

    private void PopulateLapList(
        GameData.PlayerResultData player)
    {
        if (player.lap_times == null)
            return;

        // Starting at 1 puts each new row right after child 0 in lap_times order: three laps land
        // at indices 1, 2 and 3, ahead of any old rows still awaiting destruction.
        int siblingIndex = 1;

        foreach (var lap in player.lap_times)
        {
            GameObject row =
                Instantiate(lapPrefab);

            // worldPositionStays false keeps the prefab's local position, scale and anchors
            // relative to lapContent instead of preserving its world placement.
            row.transform.SetParent(
                lapContent,
                false);

            row.transform.SetSiblingIndex(
                siblingIndex++);

            PostMatchLapDetailsPrefab lapUI =
                row.GetComponent<
                    PostMatchLapDetailsPrefab>();

            // A row without the component keeps the prefab's own text.
            if (lapUI != null)
            {
                lapUI.SetData(
                    lap.lap,
                    lap.time);
            }
        }
    }
    // =========================
    // WINDOWS STANDALONE VERSION
    // =========================

    private void PopulatePlayerInfo(
    GameData.WindowsSoloResult player)
    {
        playerNameText.text =
            string.IsNullOrEmpty(player.player_name)
            ? "-"
            : player.player_name;

        // This overload takes no team name, so the team text is always hidden.
        teamNameText.gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(player.avatar_url))
        {
            profileImage.gameObject.SetActive(true);
            defaultProfileImage.gameObject.SetActive(false);

            ImageDownloader.Instance.DownloadImage(
                player.avatar_url,
                profileImage);
        }
        else
        {
            profileImage.gameObject.SetActive(false);
            defaultProfileImage.gameObject.SetActive(true);
        }

        pointsText.text =
            player.points != null
            ? player.points.total_points.ToString()
            : "-";

        if (player.position != null &&
            !string.IsNullOrEmpty(player.position.best_lap))
        {
            bestLapText.text =
                RaceTimeFormatter.ToMmSsFff(player.position.best_lap, "--");
        }
        else
        {
            bestLapText.text = "-";
        }

        if (!string.IsNullOrEmpty(player.total_time))
        {
            totalLapText.text =
                RaceTimeFormatter.ToMmSsFff(player.total_time, "--");
        }
        else
        {
            totalLapText.text = "-";
        }

        if (player.position != null &&
            !string.IsNullOrEmpty(player.position.finish_time))
        {
            if (DateTime.TryParse(
                    player.position.finish_time,
                    out DateTime finishTime))
            {
                DateTime localTime = finishTime.ToLocalTime();

                finishTimeText.text =
                    localTime.ToString(
                        "dd MMM yyyy\nhh:mm tt");
            }
            else
            {
                finishTimeText.text =
                    player.position.finish_time;
            }
        }
        else
        {
            finishTimeText.text = "-";
        }
    }
    private void PopulateLapList(
    GameData.WindowsSoloResult player)
    {
        if (player.lap_times == null)
            return;

        // Same placement rule as the PlayerResultData overload: rows start at sibling index 1.
        int siblingIndex = 1;

        foreach (var lap in player.lap_times)
        {
            GameObject row =
                Instantiate(lapPrefab);

            row.transform.SetParent(
                lapContent,
                false);

            row.transform.SetSiblingIndex(
                siblingIndex++);

            PostMatchLapDetailsPrefab lapUI =
                row.GetComponent<
                    PostMatchLapDetailsPrefab>();

            if (lapUI != null)
            {
                lapUI.SetData(
                    lap.lap,
                    lap.time);
            }
        }
    }
}
