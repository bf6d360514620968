/*
 * Button handlers for the team invite player screen: back calls GoBack and invite opens the team
 * invite popup, each skipped when NavigationDirector.Instance is null.
 */
using UnityEngine;

public class TeamInvitePlayerScreenUIScript : MonoBehaviour
{
    public void OnClickBack()
    {
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.GoBack();
    }

    public void OnInivitePlayerClick()
    {
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.teamInvitePopup);
    }
}
