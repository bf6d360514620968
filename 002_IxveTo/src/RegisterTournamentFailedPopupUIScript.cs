/*
 * Shows a fixed registration-failed message and hides its own object when closed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegisterTournamentFailedPopupUIScript : MonoBehaviour
{
    [Header("Popup UI")]
    public GameObject popupBG;

    [Header("Texts")]
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI subHeadingText;

    [Header("Buttons")]
    public Button closeBtn;

    void Start()
    {
        if (closeBtn != null)
        {
            // RemoveAllListeners drops only listeners added from code; any set in the Inspector
            // still run.
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(OnClickCloseBtn);
        }
    }

    /// <summary>
    /// The text is set again on each activation, and closing only deactivates the object, so every
    /// reopening shows the same message.
    /// </summary>
    private void OnEnable()
    {
        InitializePopup();
    }

    public void InitializePopup()
    {
        if (headingText != null)
        {
            headingText.text = "Registration Failed";
        }
        if (subHeadingText != null)
        {
            subHeadingText.text = "Please try again later.";
        }
    }


    public void OnClickCloseBtn()
    {
        Debug.Log("Register Tournament Failed Popup Closed");
        gameObject.SetActive(false);
    }

}
