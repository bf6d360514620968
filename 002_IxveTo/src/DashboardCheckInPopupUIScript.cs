using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the Dashboard "Check-In" popup. When opened with the caller-PRESENT
/// dashboard listing's `live_tournament_matches` array, renders one row per matched
/// tournament via CheckInFlowMatchListItemUI so the user can pick which one they want.
/// </summary>
public class DashboardCheckInPopupUIScript : MonoBehaviour
{
    [Header("Listing")]
    public RectTransform contentParent;

    [Header("Prefab")]
    public GameObject checkInFlowMatchListPrefab;

    [Header("Buttons")]
    public Button closeButton;

    /// <summary>
    /// Shows the popup with a multi-match list. The UI itself only renders/hides.
    /// </summary>
    public void ShowPopup(List<GameData.DashboardLiveTournamentMatchData> matches, DashBoardUIScript controller)
    {
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(ClosePopup);
        }
        else
        {
            Debug.LogWarning("[DashboardCheckInPopupUIScript] closeButton is not assigned " +
                "in the Inspector - the close (X) button will not close the popup.");
        }

        // The popup is activated before rows are built so the new items start under an active
        // parent.
        gameObject.SetActive(true);
        PopulateList(matches, controller);
    }

    /// <summary>
    /// Rebuilds the rows each time; a null matches list throws in the foreach after the old rows
    /// are cleared.
    /// </summary>
    private void PopulateList(List<GameData.DashboardLiveTournamentMatchData> matches, DashBoardUIScript controller)
    {
        ClearList();

        if (contentParent == null || checkInFlowMatchListPrefab == null)
        {
            return;
        }

        foreach (GameData.DashboardLiveTournamentMatchData liveMatch in matches)
        {
            GameObject itemObject = Instantiate(checkInFlowMatchListPrefab, contentParent);
            // Rows still work if the prefab lacks the item component, because one is added at
            // runtime.
            CheckInFlowMatchListItemUI item = itemObject.GetComponent<CheckInFlowMatchListItemUI>();
            if (item == null)
            {
                item = itemObject.AddComponent<CheckInFlowMatchListItemUI>();
            }
            item.Populate(liveMatch, controller, this);
        }
    }

    private void ClearList()
    {
        if (contentParent == null)
        {
            return;
        }

        // Iterates backwards so removing children does not shift the indices still to be visited;
        // Destroy is deferred to the end of the frame.
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }
    }

    public void ClosePopup()
    {
        // Rows are destroyed on close so that no stale matches remain when the popup is next
        // opened.
        ClearList();
        gameObject.SetActive(false);
    }
}
