using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The destination screen fields are serialized, but the method handlers shown here do not use
/// them.
/// </summary>
public class SignInMethodsController : MonoBehaviour
{
    [Header("Destination Screens")]
    [SerializeField] private GameObject screenEmailSignIn;
    [SerializeField] private GameObject screenPhoneSignIn;

    /// <summary>Called by the Email button's OnClick().</summary>
    public void OnEmailMethodClicked() {
    }

    /// <summary>Called by the Phone button's OnClick().</summary>
    public void OnPhoneMethodClicked() {
    }

    /// <summary>Called by the Back button's OnClick().</summary>
    public void OnBackClicked()
    {
        // Back navigation is handled by the shared NavigationDirector singleton.
        NavigationDirector.Instance.GoBack();
    }
}
