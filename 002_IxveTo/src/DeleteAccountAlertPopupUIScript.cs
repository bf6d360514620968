/*
 * Closing the delete-account alert logs the user out locally. It clears stored and in-memory
 * session state across several singletons and resets UI left from the old user. It then shows the
 * login screen with an empty history and closes the popup.
 */
using UnityEngine;

public class DeleteAccountAlertPopupUIScript : MonoBehaviour
{
    public void CloseBtnClick()
    {
        PerformLocalLogout();
    }

    public void PerformLocalLogout()
    {
        // Both the saved preference keys and the singleton fields are cleared, so neither a
        // restart nor the next login sees the old user id or search history.
        AppSessionManager.ResetSession();
        PlayerPrefs.DeleteKey("user_id");
        PlayerPrefs.DeleteKey("TournamentSearchHistory");

        GameSessionManager.Instance.userID = string.Empty;
        GameSessionManager.Instance.tournamentID = string.Empty;
        GameSessionManager.Instance.matchID = string.Empty;
        GameSessionManager.Instance.stageID = string.Empty;
        GameSessionManager.Instance.ResetSession();

        if (GameData.Instance != null)
        {
            GameData.Instance.ResetUserSession();
        }
        DashBoardUIScript.ResetShowOncePopupFlagsForNewSession();

        if (GetDashboardListingAPI.Instance != null && GetDashboardListingAPI.Instance.dashboardUIScript != null)
        {
            GetDashboardListingAPI.Instance.dashboardUIScript.ClearPlayerDetailDisplay();
        }

        // The downloader and dashboard are reset only if they exist, so logout still reaches
        // navigation when they were never created.
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.ResetDownloader(true);
        }

        if (LoginScreenScript.instance != null)
        {
            LoginScreenScript.instance.ResetUI();
        }

        // Navigate to login screen and clear all navigation history
        NavigationDirector.Instance.ClearHistoryAndPush(NavigationDirector.UIScreen.loginScreen);

        // Close the delete account popup
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.deleteAccountAlertPopup);
    }
}
