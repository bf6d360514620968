/*
 * Its one button handler pushes the car downloading screen through the NavigationDirector
 * singleton.
 */
using UnityEngine;

public class CreateProfileScript : MonoBehaviour
{
    private void Start()
    {
         
    }

    private void Update()
    {
         
    }

    public void BtnCLick()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
    }
}
