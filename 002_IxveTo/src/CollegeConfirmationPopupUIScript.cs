/*
 * Asks the player to confirm being a student of the session's college: the confirm button works
 * only while the toggle is ticked, and confirming closes this popup and opens tournament
 * registration.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollegeConfirmationPopupUIScript : MonoBehaviour
{
    public TextMeshProUGUI messageText;
    public Toggle studentConfirmToggle;
    public Button confirmButton;
    public Button closeButton;

    void OnEnable()
    {
        // Reset on every enable, so an untick from an earlier showing does not carry over to the
        // next one.
        studentConfirmToggle.isOn = true;
        confirmButton.interactable = true;
        string collegeName = GameSessionManager.Instance.collegeName;
        messageText.text = "I am a student of the " + collegeName + ".";
    }

    void Start()
    {
        studentConfirmToggle.onValueChanged.AddListener(OnToggleValueChanged);
        confirmButton.onClick.AddListener(OnConfirmClicked);

        if (closeButton != null)
        {
            closeButton.onClick.AddListener(OnCloseClicked);
        }
    }

    void OnToggleValueChanged(bool isOn)
    {
        confirmButton.interactable = isOn;
    }

    void OnConfirmClicked()
    {
        // Rejects a click that arrives while the toggle is unticked.
        if (!studentConfirmToggle.isOn) return;

        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.collegeConfirmationPopup);
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
    }

    void OnCloseClicked()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.collegeConfirmationPopup);
    }

}
