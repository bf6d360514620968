/*
 * Shows a tournament's stages as a vertical list built from
 * GameData.Instance.tournamentViewResponse. Enabling the object clears old rows, shows the loader
 * and asks ViewStagesAPIController for stages using the tournament, user and team IDs from
 * GameSessionManager. ViewStagesAPICallBackSuccess then renders either the stages or the no-data
 * panel from the stored response, and hides the loader. Rendering sorts the stages, adds a header
 * per stage, one item per round (or a single item for a stage without rounds), and a spacer
 * between stages. Every state change sets the loader, content list and no-data panel together, and
 * CloseButton turns all three off.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewStagesUIScript : MonoBehaviour
{
    #region Inspector Variables

    [Header("Stage Listing")]
    public Transform contentParent;

    [Header("Prefabs")]
    public GameObject stageHeaderPrefab;
    public GameObject stageItemPrefab;
    /// <summary>
    /// Item prefab for stage types other than window or group. Only stageItemPrefab, used for those
    /// two types, has its RoundInfo child filled in.
    /// </summary>
    public GameObject stageItemPrefab1;
    /// <summary>
    /// Instantiated between consecutive stages, never after the last one. Leave it empty to add no
    /// spacing.
    /// </summary>
    public GameObject spacePrefab;

    [Header("Loading")]
    public GameObject loadingScreen;

    [Header("No Data")]
    public GameObject noStages;

    [Header("Buttons")]
    public Button backButton;

    #endregion

    #region Unity Methods

    /// <summary>
    /// Runs each time the screen is shown, so reopening starts from an empty list with the loader
    /// visible and sends a fresh request. GameSessionManager.Instance must exist at this point.
    /// </summary>
    private void OnEnable()
    {
        ClearStages();

        if (contentParent != null)
            contentParent.gameObject.SetActive(false);

        if (loadingScreen != null)
            loadingScreen.SetActive(true);

        if (noStages != null)
            noStages.SetActive(false);

        if (ViewStagesAPIController.Instance != null)
        {
            ViewStagesAPIController.Instance.APIViewStages(GameSessionManager.Instance.tournamentID, GameSessionManager.Instance.userID, GameSessionManager.Instance.teamID);
        }
        else
        {
            Debug.LogError("ViewStagesAPIController Instance NULL");
        }
    }

    private void Start()
    {
        if (backButton != null)
        {
            // Clearing first leaves CloseButton as the only listener added from script.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(CloseButton);
        }
    }

    #endregion

    #region Clear

    /// <summary>
    /// Walks the children from last to first and destroys each one. Unity removes destroyed objects
    /// at the end of the frame, so old rows are still counted as children until then.
    /// </summary>
    private void ClearStages()
    {
        if (contentParent == null)
            return;

        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }
    }

    #endregion

    #region API Call Back

    /// <summary>
    /// Rebuilds the list from the response already stored in GameData. Null data, or a null or
    /// empty stages list, shows the no-data panel instead. The loader is hidden in both branches.
    /// </summary>
    public void ViewStagesAPICallBackSuccess()
    {
        ClearStages();

        var data = GameData.Instance.tournamentViewResponse.data;

        if (data != null && data.stages != null && data.stages.Count > 0)
        {
            InitializeStages();

            if (contentParent != null)
                contentParent.gameObject.SetActive(true);

            if (noStages != null)
                noStages.SetActive(false);
        }
        else
        {
            if (contentParent != null)
                contentParent.gameObject.SetActive(false);

            if (noStages != null)
            {
                noStages.SetActive(true);
            }

            Debug.Log("NO STAGES FOUND");
        }

        if (loadingScreen != null)
            loadingScreen.SetActive(false);
    }

    /// <summary>
    /// Returns the screen to the same loading state that OnEnable sets up, but sends no request.
    /// </summary>
    public void ShowTableLoader()
    {
        ClearStages();

        if (contentParent != null)
            contentParent.gameObject.SetActive(false);

        if (loadingScreen != null)
            loadingScreen.SetActive(true);

        if (noStages != null)
            noStages.SetActive(false);
    }

    /// <summary>
    /// Hides only the loader; the content list and the no-data panel keep their current state.
    /// </summary>
    public void HideTableLoader()
    {
        if (loadingScreen != null)
            loadingScreen.SetActive(false);
    }

    #endregion

    #region INIT Stage Layout

    /// <summary>
    /// Appends rows under contentParent without clearing it. ViewStagesAPICallBackSuccess clears
    /// before calling this.
    /// </summary>
    public void InitializeStages()
    {
        if (contentParent == null)
        {
            Debug.LogError("Content Parent NULL");
            return;
        }

        var tournamentData = GameData.Instance.tournamentViewResponse.data;

        if (tournamentData == null || tournamentData.stages == null)
        {
            Debug.LogWarning("View Stages Data NULL");
            return;
        }

        // 🔥 Sort stages by stage_order
        List<GameData.TournamentViewStageData> sortedStages =
            new List<GameData.TournamentViewStageData>(tournamentData.stages);

        // Stages without stage_order sort as 9999, which puts them after ordered stages below that
        // value. Example: orders 2, null, 1 become 1, 2, null. List.Sort is not stable, so stages
        // with equal order may swap.
        sortedStages.Sort((a, b) =>
        {
            int aOrder = a.stage_order.HasValue ? a.stage_order.Value : 9999;
            int bOrder = b.stage_order.HasValue ? b.stage_order.Value : 9999;
            return aOrder.CompareTo(bOrder);
        });

        for (int i = 0; i < sortedStages.Count; i++)
        {
            var stage = sortedStages[i];

            // 🔹 Create Stage Header
            GameObject stageHeaderSection =
                Instantiate(stageHeaderPrefab, contentParent);

            var countText =
                stageHeaderSection.transform.Find("CountBG/Count")?
                .GetComponent<TextMeshProUGUI>();

            var stageNameText =
                stageHeaderSection.transform.Find("StageName")?
                .GetComponent<TextMeshProUGUI>();

            // The badge shows stage_order when it is present, otherwise the 1-based position after
            // sorting. In the example above, the unordered stage shows 3.
            if (countText != null)
                countText.text = stage.stage_order.HasValue
                    ? stage.stage_order.Value.ToString()
                    : (i + 1).ToString();
            else
                Debug.LogError("Count Text not found in Stage Header Prefab!");

            if (stageNameText != null)
                stageNameText.text = FormatText(stage.stage_name);
            else
                Debug.LogError("StageName Text not found in Stage Header Prefab!");

            // 🔥 If stage has rounds
            if (stage.rounds != null && stage.rounds.Count > 0)
            {
                // Each round becomes its own item with the round's track and laps but the parent
                // stage's type, and round info is shown.
                for (int r = 0; r < stage.rounds.Count; r++)
                {
                    var round = stage.rounds[r];

                    CreateStageItem(
                        stage.stage_type,
                        round.track != null ? round.track.name : "",
                        round.no_of_laps,
                        round.round_no,
                        true
                    );
                }
            }
            else
            {
                // A stage without rounds gets one item built from its own track and laps, with no
                // round number and round info hidden.
                CreateStageItem(
                    stage.stage_type,
                    stage.track != null ? stage.track.name : "",
                    stage.no_of_laps,
                    null,
                    false
                );
            }

            // 🔹 Add Space Prefab After Each Stage (except last)
            if (spacePrefab != null && i < sortedStages.Count - 1)
            {
                Instantiate(spacePrefab, contentParent);
            }
        }
    }

    #endregion

    #region Create Stage Item

    private void CreateStageItem(string stageType, string trackName, int? noOfLaps, int? roundNo, bool showRoundInfo)
    {
        // Window or group, matched case-insensitively, selects stageItemPrefab. A null or empty
        // type falls to stageItemPrefab1.
        bool isPrefabWindowOrType2 = !string.IsNullOrEmpty(stageType) &&
            (stageType.Equals("window", System.StringComparison.OrdinalIgnoreCase) ||
             stageType.Equals("group", System.StringComparison.OrdinalIgnoreCase));

        GameObject prefab = isPrefabWindowOrType2 ? stageItemPrefab : stageItemPrefab1;

        GameObject stageSection = Instantiate(prefab, contentParent);

        // Children are looked up by path. If a path is missing in the chosen prefab, that field is
        // simply left as authored.
        var typeText =
            stageSection.transform.Find("TypeSec/ValueSections/Value")?
            .GetComponent<TextMeshProUGUI>();

        var trackText =
            stageSection.transform.Find("TrackSec/ValueSections/Value")?
            .GetComponent<TextMeshProUGUI>();

        var lapsText =
            stageSection.transform.Find("LapSec/ValueSections/Value")?
            .GetComponent<TextMeshProUGUI>();

        if (typeText != null)
        {
            typeText.text = FormatStageType(stageType);
        }

        if (trackText != null)
        {
            // Empty track names show a dash, including the empty string passed in for a null
            // track.
            trackText.text = string.IsNullOrEmpty(trackName) ? "-" : FormatText(trackName);
        }

        if (lapsText != null)
        {
            lapsText.text = noOfLaps.HasValue ? noOfLaps.Value.ToString() : "-";
        }

        // RoundInfo is touched only on the window/group prefab. It is visible only for per-round
        // items, and a null round number shows a dash.
        if (isPrefabWindowOrType2)
        {
            var roundSection = stageSection.transform.Find("RoundInfo")?.gameObject;

            if (roundSection != null)
            {
                roundSection.SetActive(showRoundInfo);

                var roundNoText =
                    roundSection.transform.Find("RoundNo")?
                    .GetComponent<TextMeshProUGUI>();

                if (roundNoText != null)
                {
                    roundNoText.text = roundNo.HasValue
                        ? roundNo.Value.ToString()
                        : "-";
                }
            }
        }
    }

    #endregion

    #region Formatter

    /// <summary>
    /// Turns underscores into spaces before title-casing, so round_robin becomes Round Robin. Null
    /// or empty input gives a dash.
    /// </summary>
    private string FormatStageType(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "-";

        value = value.Replace("_", " ");
        return FormatText(value);
    }

    /// <summary>
    /// Title-cases each word: the first character goes upper and the rest lower, both in the
    /// current culture. Splitting on single spaces keeps empty entries, so runs of spaces survive
    /// the join. Example: "GROUP  stage" becomes "Group  Stage".
    /// </summary>
    private string FormatText(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "-";

        string[] words = value.Split(' ');

        for (int i = 0; i < words.Length; i++)
        {
            if (!string.IsNullOrEmpty(words[i]))
                words[i] =
                    char.ToUpper(words[i][0]) +
                    words[i].Substring(1).ToLower();
        }

        return string.Join(" ", words);
    }

    #endregion

    #region Close

    /// <summary>
    /// Resets the list and all three panels, then deactivates the screen. The next enable runs
    /// OnEnable, which requests the stages again.
    /// </summary>
    public void CloseButton()
    {
        ClearStages();

        if (contentParent != null)
            contentParent.gameObject.SetActive(false);

        if (loadingScreen != null)
            loadingScreen.SetActive(false);

        if (noStages != null)
            noStages.SetActive(false);

        gameObject.SetActive(false);
    }

    #endregion
}
