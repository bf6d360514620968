/*
 * Fills the popup with one row per upcoming tournament, then shows it; closing clears the rows and
 * hides it. ShowPopup rebinds the close button, rebuilds the rows under contentParent from the
 * prefab, then activates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DashboardTournamentRegistrationPopupUIScript : MonoBehaviour
{
    [Header("Listing")]
    public RectTransform contentParent;

    [Header("Prefab")]
    public GameObject registerFlowTournamentListPrefab;

    [Header("Buttons")]
    public Button closeButton;

    public void ShowPopup(List<GameData.DashboardUpcomingtournamentsListData> tournaments, DashBoardUIScript controller)
    {
        if (closeButton != null)
        {
            // Removing existing listeners first keeps ClosePopup from being added again each time
            // the popup is reopened.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(ClosePopup);
        }
        else
        {
            Debug.LogWarning("[DashboardTournamentRegistrationPopupUIScript] closeButton is not assigned in the Inspector - the close (X) button will not close the popup.");
        }

        PopulateList(tournaments, controller);
        gameObject.SetActive(true);
    }

    private void PopulateList(List<GameData.DashboardUpcomingtournamentsListData> tournaments, DashBoardUIScript controller)
    {
        ClearList();

        // Old rows are cleared before this check, so a missing parent or prefab leaves the list
        // empty rather than stale.
        if (contentParent == null || registerFlowTournamentListPrefab == null) return;

        foreach (var data in tournaments)
        {
            GameObject itemGO = Instantiate(registerFlowTournamentListPrefab, contentParent);
            RegisterFlowTournamentListItemUI item = itemGO.GetComponent<RegisterFlowTournamentListItemUI>();
            if (item == null)
            {
                // A prefab without the row component still works, because the component is added
                // at runtime before populating.
                item = itemGO.AddComponent<RegisterFlowTournamentListItemUI>();
            }
            item.Populate(data, controller, this);
        }
    }

    private void ClearList()
    {
        if (contentParent == null) return;

        // Destroy only takes effect at frame end, so childCount stays stable during this loop.
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }
    }

    public void ClosePopup()
    {
        ClearList();
        gameObject.SetActive(false);
    }
}
