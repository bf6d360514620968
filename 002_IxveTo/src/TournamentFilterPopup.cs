using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TournamentFilterPopup : MonoBehaviour
{

    [Serializable]
    public class FilterItem
    {
        public Button filterButton;     // The button element itself
        public GameObject selectedState; // The visual sub-object displaying the selected state
    }

    [Serializable]
    public class FilterCategory
    {
        public string categoryName;      // Just for Inspector organization (e.g., "By Game Mode")
        public List<FilterItem> items;   // List of choices within this category
    }
    [Header("Top & Bottom Buttons")]
    public Button closeButton;
    public Button clearButton;
    public Button applyFiltersButton;
    public Button resetButton;

    [Header("Filter Categories")]
    public List<FilterCategory> filterCategories;

    private void Awake()
    {
        closeButton.onClick.AddListener(ClosePopup);
        clearButton.onClick.AddListener(ClearPopup);
        applyFiltersButton.onClick.AddListener(ApplyAndClose);
        if (resetButton != null)
        {
            resetButton.onClick.AddListener(OnResetClicked);
        }

       

        foreach (FilterCategory category in filterCategories)
        {
            foreach (FilterItem item in category.items)
            {
                // Create a local variable reference to capture the correct state in the closure
                FilterCategory currentCat = category;
                FilterItem currentItem = item;

                // The per-iteration copies are the values the lambda captures, so each button
                // reports its own category and item.
                currentItem.filterButton.onClick.AddListener(() => OnFilterSelected(currentCat, currentItem));
            }
        }
    }

    // Centralized logic to handle category-grouped activation
    private void OnFilterSelected(FilterCategory category, FilterItem selectedItem)
    {
        // Loop through all options belonging to this specific category
        foreach (FilterItem item in category.items)
        {
            // Activate only the target item, deactivate all others in the same category
            if (item.selectedState != null)
            {
                // Each category behaves as a single-choice group: the tapped item is shown
                // selected and its siblings are cleared. Other categories are untouched.
                item.selectedState.SetActive(item == selectedItem);
            }
        }
    }

    public void OnResetClicked()
    {
       
        Debug.Log("Resetting all filters to default...");

        foreach (FilterCategory category in filterCategories)
        {
            for (int i = 0; i < category.items.Count; i++)
            {
                if (category.items[i].selectedState != null)
                {
                    // Set to TRUE only for the first element (index 0), FALSE for all others
                    category.items[i].selectedState.SetActive(i == 0);
                }
            }
        }
    }
    

    /// <summary>
    /// Applying only closes the popup; the selected states are not read here.
    /// </summary>
    void ApplyAndClose()
    {
        ClosePopup();
    }

    void ClosePopup()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentFilterPopup);
        }
    }

    /// <summary>
    /// Clear only closes the popup and does not reset the selections; OnResetClicked is the one
    /// that restores defaults.
    /// </summary>
    void ClearPopup()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentFilterPopup);
        }
    }
}
