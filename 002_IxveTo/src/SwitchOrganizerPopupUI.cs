/*
 * Fills a popup with the user's organizers. When the popup is enabled, it clears old rows, hides
 * the empty state, shows the loading overlay and asks GetUserOrganizerListingAPI for data.
 * InitializeOrganizerListing reads GameData.Instance.organizerListingResponse, so it must run
 * after that response is stored. It hides the loading overlay and creates one row per organizer
 * whose role is not admin, finding the name, role, avatar and checkmark children by name. Clicking
 * a row logs the organizer and closes the popup by deactivating this object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SwitchOrganizerPopupUI : MonoBehaviour
{
    [Header("Prefab")]
    public GameObject organizerPrefab;
    public Transform contentParent;

    [Header("Loading")]
    public GameObject loadingScreen;

    [Header("No Data")]
    public GameObject noDataObject;

    void OnEnable()
    {
        // Safety Reset
        ClearList();
        if (noDataObject != null) noDataObject.SetActive(false);
        // If GetUserOrganizerListingAPI.Instance is null, no request is made and the loading
        // overlay stays on.
        SetLoading(true);

        // Trigger API
        if (GetUserOrganizerListingAPI.Instance != null)
        {
            GetUserOrganizerListingAPI.Instance.APIForGetUserOrganizerListing();
        }
    }

    public void InitializeOrganizerListing()
    {
        ClearList();
        var response = GameData.Instance.organizerListingResponse;
        SetLoading(false);

        // A null response, null data or an empty array all show the empty state, with loading
        // already hidden.
        if (response == null || response.data == null || response.data.Length == 0)
        {
            if (noDataObject != null) noDataObject.SetActive(true);
            return;
        }

        if (noDataObject != null) noDataObject.SetActive(false);

        foreach (var organizer in response.data)
        {
            // The role comparison uses ToLower, so "Admin" and "ADMIN" are skipped too.
            if (!string.IsNullOrEmpty(organizer.role) && organizer.role.ToLower() == "admin")
            {
                continue;
            }

            GameObject item = Instantiate(organizerPrefab, contentParent, false);

            // Locate Layout branch
            Transform layout = FindDeepChild(item.transform, "Layout");
            // Prefabs without a child named Layout use the row root for lookups and the click
            // button.
            if (layout == null) layout = item.transform;

            TextMeshProUGUI nameText = FindDeepChild(layout, "PlayerName")?.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI roleText = FindDeepChild(layout, "Location")?.GetComponent<TextMeshProUGUI>();
            Image avatarImg = FindDeepChild(layout, "PlayerAvatarImage")?.GetComponent<Image>();
            Transform checkmarkObj = FindDeepChild(layout, "Checkmark");

            if (nameText != null) nameText.text = string.IsNullOrEmpty(organizer.name) ? "-" : organizer.name;
            if (roleText != null) roleText.text = string.IsNullOrEmpty(organizer.role) ? "-" : organizer.role;

            if (checkmarkObj != null)
            {
                // The checkmark shows only for status "active", in any letter case; a null or
                // empty status hides it.
                checkmarkObj.gameObject.SetActive(!string.IsNullOrEmpty(organizer.status) && organizer.status.ToLower() == "active");
            }

            if (avatarImg != null && !string.IsNullOrEmpty(organizer.logo) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(organizer.logo, avatarImg);
            }

            // Setup click listener attaching to Layout element to catch clicks properly
            Button button = layout.GetComponent<Button>();
            if (button == null)
            {
                button = layout.gameObject.AddComponent<Button>();
            }
            // Existing listeners are removed so a Button already on the prefab runs only this
            // handler. Each lambda captures that iteration's organizer.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnOrganizerClicked(organizer));
        }

        // Show empty state if no items were successfully rendered
        if (contentParent.childCount == 0 && noDataObject != null)
        {
            // contentParent.childCount is checked rather than the response length, because admin
            // entries are skipped without creating rows.
            noDataObject.SetActive(true);
        }
    }

    private void OnOrganizerClicked(GameData.OrganizerListingData organizer)
    {
        Debug.Log($"Organizer Selected : {organizer.name}");
        Debug.Log($"Organizer ID : {organizer.id}");

        ClosePopup();
    }

    void ClearList()
    {
        if (contentParent == null) return;

        // Iterates from the last child down to index 0, removing every row under contentParent.
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }
    }

    public void SetLoading(bool value)
    {
        if (loadingScreen != null) loadingScreen.SetActive(value);
    }

    public void ClosePopup()
    {
        gameObject.SetActive(false);
    }

    /// <summary>Recursively find a child transform by name in the entire hierarchy.</summary>
    Transform FindDeepChild(Transform parent, string childName)
    {
        // Depth-first: each child's name is checked before its own subtree is searched. So a match
        // inside an earlier sibling's subtree wins over a later sibling with the same name.
        if (parent == null) return null;
        foreach (Transform child in parent)
        {
            if (child.name == childName)
                return child;
            Transform found = FindDeepChild(child, childName);
            if (found != null) return found;
        }
        return null;
    }
}
