/*
 * Update opens the store page for the running platform, falling back to a web page elsewhere, and
 * Cancel dismisses the popup. Both then close the soft-update popup and resume the startup flow.
 */
using UnityEngine;

public class ForceUpdatePopupUIScript : MonoBehaviour {
    public void UpdateButtonClick() {
        // Read before opening the store, so when the soft popup isn't active, Update leaves popups
        // and the startup flow alone.
        bool wasSoftUpdate = NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.forceUpdatePopupForSoft);

        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.zenlemex.player");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL("https://apps.apple.com/app/idYOUR_APP_STORE_ID");
        }
        else
        {
            Application.OpenURL("https://zenlemex.example/index.php/home-default-3/");
        }

        // Close the soft update popup and release waiters after opening the store
        if (wasSoftUpdate) 
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.forceUpdatePopupForSoft);
            StartupFlowController.ResumeAfterUpdatePopupClosed();
        }
    }

    public void CancelButtonClick() {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.forceUpdatePopupForSoft);
        StartupFlowController.ResumeAfterUpdatePopupClosed();
    }
}
