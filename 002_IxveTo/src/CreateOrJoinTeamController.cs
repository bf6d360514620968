/*
 * Button handlers for a team hub screen. Each one forwards a click to the NavigationDirector
 * singleton: back pops the history, menu opens a popup, and the three team actions push the
 * create-team, invite-player or team-listing screen.
 */
using UnityEngine;

public class CreateOrJoinTeamController : MonoBehaviour
{
    [Header("Navigation Settings")]
    const NavigationDirector.UIPopup MENU_POPUP = NavigationDirector.UIPopup.menuPopup;

    public void OnClickBack()
    {
        // Every handler checks the singleton first, so a click with no director present does
        // nothing instead of throwing.
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    public void OnClickMenu()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
        }
    }

    // --- Team Actions ---

    public void OnCreateTeamClick()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.createTeamScreenParent);
        }
    }

    public void OnJoinTeamClick()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.teamInivitePlayerScreen);
        }
    }

    public void OnDummyMyTeamListClick()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.myTeamInfoListingScreen);
        }
    }


}
