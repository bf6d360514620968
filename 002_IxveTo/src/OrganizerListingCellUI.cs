using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attached to each organizer row prefab in the listing scroll view.
/// Populates the cell with the organizer's name, active status and logo.
/// </summary>
public class OrganizerListingCellUI : MonoBehaviour
{
    [Header("UI")]
    public Image organizerLogo;
    public TextMeshProUGUI organizerName;
    public GameObject checkMark;

    private GameData.OrganizerListingData organizerData;

    public void Initialize(GameData.OrganizerListingData data)
    {
        organizerData = data;

        if (organizerName != null)
        {
            organizerName.text = string.IsNullOrEmpty(data.name) ? "-" : data.name;
        }

        if (checkMark != null)
        {
            // Only a status of "active", in any letter case, shows the check mark.
            checkMark.SetActive(!string.IsNullOrEmpty(data.status) && data.status.ToLower() == "active");
        }

        // Load organizer logo asynchronously
        if (organizerLogo != null)
        {
            // Without a logo URL the image is hidden, and Initialize returns here since the logo
            // is its last step.
            if (string.IsNullOrEmpty(data.logo))
            {
                organizerLogo.enabled = false;
                return;
            }

            organizerLogo.enabled = true;

            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(data.logo, organizerLogo, null);
            }
        }
    }

    /// <summary>
    /// Returns the organizer data stored by Initialize().
    /// </summary>
    public GameData.OrganizerListingData GetOrganizerData()
    {
        return organizerData;
    }
}
