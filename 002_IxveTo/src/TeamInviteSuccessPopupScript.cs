/*
 * Back handler for the invite success popup: it closes the popup, then pushes the team invite
 * player screen, and does nothing when NavigationDirector.Instance is null.
 */
using UnityEngine;

public class TeamInviteSuccessPopupScript : MonoBehaviour
{
    public void OnBackButtonClickInInviteSuccessPopup()
    {
        if (NavigationDirector.Instance != null)
        {
            // Close Success Popup
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.teamInviteSuccessPopup);

            // Navigate to Team Invite Screen
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.teamInivitePlayerScreen);
        }
    }
}
