/*
 * Shows and hides one confirmation panel, and confirming it hides the panel and then calls
 * ProfileScreenController.performLogout. Awake must run first, because it sets the static
 * Instance, hides the panel and attaches both button listeners; Show then only makes the panel
 * visible.
 */
using Best.HTTP;
using Best.HTTP.Request;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SixLabors.ImageSharp.Processing;

public class DeleteAccountPopup : MonoBehaviour
{
    public static DeleteAccountPopup Instance;

    [SerializeField] private GameObject panel;  // drag panel here in Inspector
    [SerializeField] private Button deleteButton;     // drag Delete button here
    [SerializeField] private Button closeButton;      // drag Cancel/X button here

    
    /// <summary>
    /// The last instance to run Awake replaces the static Instance reference.
    /// </summary>
    void Awake()
    {
        Debug.Log("NotificationPopup Awake");
        Instance = this;

      
        panel.SetActive(false);

        // Wire up button listeners
        deleteButton.onClick.AddListener(OnDeleteClicked);
        closeButton.onClick.AddListener(Hide);
    }

    
    /// <summary>
    /// The three parameters are ignored here; the signature matches DeleteNotificationPopup.Show.
    /// </summary>
    public void Show(GameData.NotificationListData data = null, NotificationItemUI card = null, bool deleteEnalbled = false)
    {
        Debug.Log("SHOW METHOD CALLED");
        panel.SetActive(true);
    }
    void OnDeleteClicked()
    {
        // The panel is closed before the logout call starts.
        Hide();
        ProfileScreenController.Instance.performLogout();
    }
    void Hide()
    {
        panel.SetActive(false);
    }
}
