/*
 * Shows one attempt's number and a scrollable row of lap cards for that attempt. SetAttempt stores
 * the attempt, writes its label and count, then walks the shared lap list and keeps only laps
 * whose attempt equals the attempt's count, creating a LapItemUI card for each. When none match,
 * noLapDetailsObj is shown instead. The scroll content is cached in Awake from lapContainer, with
 * a child search as a fallback when the cards are loaded.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AttemptItemUI : MonoBehaviour
{
    [Header("Attempt")]
    public TextMeshProUGUI attemptText;
    public TextMeshProUGUI attemptValue;

    [Header("Lap Details")]
    public RectTransform lapContainer;   
    public GameObject lapItemPrefab;

    public float lapCardSpacing = 30f;

    /// <summary>
    /// Set by SetAttempt; its count is both the number displayed and the key that filters laps.
    /// </summary>
    GameData.AttemptData currentAttempt;

    Transform lapContent;
    ScrollRect lapScrollRect;

    [Header("No Data")]
    public GameObject noLapDetailsObj;

    void Awake()
    {
        if (lapContainer != null)
        {
            var scroll = lapContainer.GetComponent<ScrollRect>();
            if (scroll != null)
            {
                lapScrollRect = scroll;
                // Cards are parented to the ScrollRect's content, not to lapContainer itself.
                lapContent = scroll.content;
            }
        }
    }

    /* -----------------------------------------------------
     SET ATTEMPT
    ------------------------------------------------------ */
    public void SetAttempt(
        GameData.AttemptData attempt, List<GameData.TimeTrialPostMatchPointsLapDetailData> playerLapDetails)
    {
        // Stored before both loads because each reads it.
        currentAttempt = attempt;

        LoadAttemptInfo();
        LoadLapDetails(playerLapDetails);
    }

    /* -----------------------------------------------------
     ATTEMPT INFO
    ------------------------------------------------------ */
    void LoadAttemptInfo()
    {
        if (currentAttempt == null) return;

        if (attemptText != null)
            attemptText.text = "Attempt";

        if (attemptValue != null)
            attemptValue.text = currentAttempt.count.ToString();
    }

    /* -----------------------------------------------------
     LAP DETAILS
    ------------------------------------------------------ */
    void LoadLapDetails(List<GameData.TimeTrialPostMatchPointsLapDetailData> allLapDetails)
    {
        if (lapContent == null && lapContainer != null)
        {
            // Covers a ScrollRect placed on a child of the container, searching inactive children
            // too.
            var sr = lapContainer.GetComponentInChildren<ScrollRect>(true);
            if (sr != null)
            {
                lapScrollRect = sr;
                lapContent = sr.content;
            }
        }

        if (lapContent == null)
        {
            Debug.LogError("[AttemptItemUI] Lap Content is NULL. Cannot instantiate lap items.");
            return;
        }

        // Old cards are removed so a reused item shows only the new attempt's laps.
        ClearLaps();
        if(noLapDetailsObj != null) noLapDetailsObj.SetActive(false);

        bool isData = false;

        if (allLapDetails != null)
        {
            foreach (var lap in allLapDetails)
            {
                // With a count of 2, only laps whose attempt is 2 become cards; all others are
                // skipped.
                if (lap.attempt != currentAttempt.count)
                    continue;

                isData = true;
                // Passing false keeps the prefab's local layout values under the new parent.
                var obj = Instantiate(lapItemPrefab, lapContent, false);
                var ui = obj.GetComponent<LapItemUI>();

                if (ui != null)
                    ui.SetLapData(lap);
            }
        }

        if(!isData && noLapDetailsObj != null)
        {
            noLapDetailsObj.SetActive(true);
        }

        if (lapScrollRect != null)
            lapScrollRect.horizontalNormalizedPosition = 0f;
    }

    /* -----------------------------------------------------
     CLEAR LAPS
    ------------------------------------------------------ */
    void ClearLaps()
    {
        if (lapContent == null) return;

        // Destroy takes effect at the end of the frame, so the old cards remain children until
        // then.
        foreach (Transform child in lapContent)
            Destroy(child.gameObject);
    }
}
