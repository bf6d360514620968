/*
 * Switches region tabs so that only the clicked index shows its selected image, and opens the menu
 * popup from this screen.
 */
using UnityEngine;

public class MyTeamInfoListScreenUIScript : MonoBehaviour
{
    [Header("Region Tabs")]
    public GameObject[] selectedRegionImages;
    public GameObject[] unSelectedRegionImages;

    void SetRegionTab(int index)
    {
        // unSelectedRegionImages needs at least as many entries as selectedRegionImages. An index
        // outside the array leaves every tab showing its unselected image.
        for (int i = 0; i < selectedRegionImages.Length; i++)
        {
            bool isSelected = (i == index);
            selectedRegionImages[i].SetActive(isSelected);
            unSelectedRegionImages[i].SetActive(!isSelected);
        }
    }
    public void OnOverViewClick() => SetRegionTab(0);

    public void OnMemberClick() => SetRegionTab(1);

    public void OnTournamentClick() => SetRegionTab(2);
    public void OnLeaderboardClick() => SetRegionTab(3);

    public void OnSettingClick() => SetRegionTab(4);

    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }
}
