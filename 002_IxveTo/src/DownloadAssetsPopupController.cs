/*
 * Handles the download-assets popup's two buttons. Download closes this popup and the tournament
 * registration success popup, records the dashboard's Home tab as the return point, and pushes the
 * download screen. Cancel only closes this popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadAssetsPopupController : MonoBehaviour
{
    [Header("Popup UI References")]
    [SerializeField] private Button downloadButton;
    [SerializeField] private Button cancelButton;

    private void OnEnable()
    {
        if (downloadButton != null)
        {
            // Listeners are rebound on every OnEnable. Clearing first stops repeated openings from
            // stacking duplicate handlers, and it also drops any listeners set in the inspector.
            downloadButton.onClick.RemoveAllListeners();
            downloadButton.onClick.AddListener(OnDownloadButtonClicked);
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(OnCancelButtonClicked);
        }
    }

    private void OnDownloadButtonClicked()
    {
        Debug.Log("[DownloadAssetsPopupController] Download button clicked");
        
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.downloadAssetsPopup);
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterSuccess);
        }

        if (NavigationDirector.Instance != null && GameSessionManager.Instance != null)
        {
            // The return screen and tab are stored in the session before the download screen is
            // pushed.
            GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.dashBoardScreen;
            GameSessionManager.Instance.previousTab = BottomNavigationController.NavigationTab.Home;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }

    private void OnCancelButtonClicked()
    {
        Debug.Log("[DownloadAssetsPopupController] Cancel button clicked");
        
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.downloadAssetsPopup);
        }
    }
}
