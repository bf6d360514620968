/*
 * Handles the entry screen's buttons. Sign-up, sign-in and guest success only log, while the guest
 * button must pass UiManager's internet check, with itself passed as the callback, before
 * GuestLoginAPI starts the guest login request.
 */
using UnityEngine;

public class AuthEntryController : MonoBehaviour
{
    [Header("Screen References")]
    [SerializeField] private GameObject screenSignUpMethods;
    [SerializeField] private GameObject screenSignInMethods;
    [SerializeField] private GameObject screenDashboard;

    public void OnSignUpClicked()
    {
        Debug.Log("Navigating to Sign Up Methods...");
    }
    public void OnSignInClicked()
    {
        Debug.Log("Navigating to Sign In Methods...");
    }

    public void OnGuestClicked()
    {
        if ( !UiManager.Instance.GuardInternetConnection(OnGuestClicked) ) return;
        Debug.Log("Attempting Guest Login...");
        GuestLoginAPI.Instance.APIforGuestLogin(); 
    }

    public void OnGuestLoginSuccess()
    {
        Debug.Log("Entering Dashboard as Guest...");
    }

}
