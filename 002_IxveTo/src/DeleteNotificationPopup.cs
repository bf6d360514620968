/*
 * Confirmation popup for deleting either one notification or all of them. Show stores the
 * notification data, its UI card and the delete-all flag in public fields and sets the title and
 * description text to match. Confirming passes those stored values to
 * NotificationListingScreenController.RefreshDeletedItem and then hides the panel. Awake must run
 * before any Show call, since it sets the static Instance, hides the panel and attaches the button
 * listeners.
 */
using Best.HTTP;
using Best.HTTP.Request;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SixLabors.ImageSharp.Processing;

public class DeleteNotificationPopup : MonoBehaviour
{
    public static DeleteNotificationPopup Instance;

    [SerializeField] private GameObject panel;  // drag panel here in Inspector
    [SerializeField] private Button deleteButton;     // drag Delete button here
    [SerializeField] private Button closeButton;      // drag Cancel/X button here
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI description;

    /// <summary>
    /// These three fields are overwritten by each Show call and read back on confirm, so they stay
    /// null or false when Show is called with its defaults.
    /// </summary>
    public GameData.NotificationListData notiData;
    public NotificationItemUI notiCard;
    public bool isDeleteAll;

    void Awake()
    {
        Debug.Log("NotificationPopup Awake");
        Instance = this;

        // Hide on start — never visible in scene by default
        panel.SetActive(false);

        // Wire up button listeners
        deleteButton.onClick.AddListener(OnDeleteClicked);
        closeButton.onClick.AddListener(Hide);
    }

    // Shows the popup for deleting a single notification or all of them
    public void Show(GameData.NotificationListData data = null, NotificationItemUI card = null, bool deleteEnalbled = false)
    {
        Debug.Log("SHOW METHOD CALLED");
        notiData = data;
        notiCard = card;
        isDeleteAll = deleteEnalbled;
       
       panel.SetActive(true);
        // A missing title or description reference is skipped, so the popup still opens with the
        // prefab's existing text; only a missing title in the delete-all case logs an error.
        if (isDeleteAll)
        {
            if (title != null)
            {
                title.text = "DELETE ALL";
            }
            else
            {
                Debug.LogError("[DeleteNotificationPopup] title is not assigned in Inspector");
            }

            if (description != null)
            {
                description.text = "Are you sure you want to delete all the notification?";
            }
          
        }
        else
        {
            if (title != null)
            {
                title.text = "DELETE";
            }
            if (description != null)
            {
                description.text = "Are you sure you want to delete this notification?";
            }
        }
    }




    void OnDeleteClicked()
    {
        // If GuardInternetConnection returns false, nothing is deleted and the panel stays open;
        // this method is passed in as its argument.
        if (!UiManager.Instance.GuardInternetConnection(OnDeleteClicked)) return;
        NotificationListingScreenController.Instance.RefreshDeletedItem(notiData, notiCard, isDeleteAll);
        // Hide runs after the refresh call, which has already read the stored fields.
        Hide();
    }

    void Hide()
    {
        panel.SetActive(false);
    }
}
