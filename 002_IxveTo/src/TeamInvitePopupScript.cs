/*
 * Button handlers for the team invite popup: the success action closes this popup and then opens
 * the success popup, while back only closes it.
 */
using UnityEngine;

public class TeamInvitePopupScript : MonoBehaviour
{
    public void OnInivitePlayerSuccessClick()
    {
        if (NavigationDirector.Instance != null)
        {
            // Close Invite Popup
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.teamInvitePopup);

            // Open Success Popup
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.teamInviteSuccessPopup);
        }
    }

    public void OnBackButtonClickInInvitePopup()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.teamInvitePopup);
    }
}
