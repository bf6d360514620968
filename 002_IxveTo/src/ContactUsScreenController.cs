/*
 * Runs the contact-us form. Submitting validates subject and message, builds a ContactUsPayload
 * from the form, the session and PlayerPrefs, and sends it through ContactUsAPI while a loading
 * bar shows. Awake registers handlers, caps the message at 600 characters and routes scroll input
 * from both fields to the outer ScrollRect, while OnEnable clears the form each time it is shown.
 * Backing out goes through a confirmation popup before NavigationDirector closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContactUsScreenController : MonoBehaviour
{
    /// <summary>
    /// Overwritten in every Awake, so with several instances it points at the last one awakened.
    /// </summary>
    public static ContactUsScreenController Instance;
    [Header("Input Fields")]
    public TMP_InputField subjectInput;
    public TMP_InputField messageInput;

    [Header("Validation")]
    public TMP_Text subjectErrorText;
    public TMP_Text messageErrorText;
    public GameObject SubjectErrorParent;
    public GameObject MessageErrorParent;

    [Header("Button")]
    public Button submitButton;

    [Header("Character Count")]
    public TMP_Text messageCharacterCount;

    [Header("Scroll")]
    public ScrollRect overAllScrollRect;

    public GameObject avatarLoadingBar;
    public GameObject confirmMessagePopup;
    /// <summary>
    /// Listeners are added here, once per object, rather than in OnEnable, so showing the screen
    /// again does not duplicate them. RemoveAllListeners on submit also drops any handlers added at
    /// runtime before this point.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        if (submitButton != null)
        {
            submitButton.onClick.RemoveAllListeners();
            submitButton.onClick.AddListener(OnClickSubmit);
        }
        // messageInput ends up with two value-changed handlers: one clears its error and one
        // updates the counter.
        subjectInput.onValueChanged.AddListener(OnSubjectChanged);
        messageInput.onValueChanged.AddListener(OnMessageChanged);

        // Must stay in step with the "/600" suffix written by UpdateMessageCharacterCount.
        messageInput.characterLimit = 600;

        UpdateMessageCharacterCount(messageInput.text);

        messageInput.onValueChanged.AddListener(UpdateMessageCharacterCount);

        // Reuses an existing ScrollInputForwarder on each field or adds one, then points it at the
        // outer ScrollRect; all of this is skipped when no ScrollRect is assigned.
        if (overAllScrollRect != null)
        {
            // attach ScrollInputForwarder if not already present
            var fChild = subjectInput.gameObject.GetComponent<ScrollInputForwarder>();
            if (fChild == null)
                fChild = subjectInput.gameObject.AddComponent<ScrollInputForwarder>();

            fChild.targetScrollRect = overAllScrollRect;

            var mChild = messageInput.gameObject.GetComponent<ScrollInputForwarder>();
            if (mChild == null)
                mChild = messageInput.gameObject.AddComponent<ScrollInputForwarder>();

            mChild.targetScrollRect = overAllScrollRect;            
        }
    }
    private void OnEnable()
    {
        ClearForm();

        confirmMessagePopup.SetActive(false);
    }
    /// <summary>
    /// Validation stops at the first failure, so an empty subject hides any message error until the
    /// next submit, and whitespace-only text counts as empty. Both texts are trimmed into the
    /// payload, and email and phone come from PlayerPrefs with empty defaults. The loading bar
    /// appears only when the API singleton exists.
    /// </summary>
    public void OnClickSubmit()
    {
        Debug.Log("CONTACT US BUTTON CLICKED");

        subjectErrorText.text = "";
        messageErrorText.text = "";

        // =============================
        // VALIDATION
        // =============================

        if (string.IsNullOrWhiteSpace(subjectInput.text))
        {
            subjectErrorText.text = "Subject is required";
            SubjectErrorParent.SetActive(true);
            Debug.Log("Subject Empty");
            return;
        }

        if (string.IsNullOrWhiteSpace(messageInput.text))
        {
            messageErrorText.text = "Message is required";
            MessageErrorParent.SetActive(true);
            Debug.Log("Message Empty");
            return;
        }

        Debug.Log("Validation Success");

        // =============================
        // API LOGIC HERE
        // =============================

        // call API
        ContactUsPayload payload = new ContactUsPayload();

        // user_id
        payload.user_id = GameSessionManager.Instance.userID;

        // title
        payload.title = subjectInput.text.Trim();

        // message
        payload.message = messageInput.text.Trim();

        // release_version
        payload.release_version = Application.version;

        // player_name
        payload.player_name = GameSessionManager.Instance.menuPlayerName;

        // email
        payload.email = PlayerPrefs.GetString("user_email", "");

        // phone_number
        payload.phone_number = PlayerPrefs.GetString("user_phone", "");

        // debug json
        Debug.Log(JsonUtility.ToJson(payload, true));

        // ACTUAL API CALL
        if (ContactUsAPI.Instance != null)
        {
            Debug.Log("Contact API Call");

            if (ContactUsAPI.Instance != null)
            {
                Debug.Log("Contact API Call");

                ScreenLoadingBar(true);

                ContactUsAPI.Instance.ApiForContactUs(payload);
            }
        }
    }

    // =============================
    // OPTIONAL VALIDATION
    // =============================

    private void OnSubjectChanged(string value)
    {
        // The error clears as soon as the field holds non-blank text; typing only spaces keeps it
        // shown.
        if (!string.IsNullOrWhiteSpace(value))
        {
            subjectErrorText.text = "";
            SubjectErrorParent.SetActive(false);
        }
    }

    private void OnMessageChanged(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            messageErrorText.text = "";
            MessageErrorParent.SetActive(false);
        }
    }
    /// <summary>
    /// Clears the inputs and hides the errors. Setting the text fires onValueChanged, which also
    /// resets the counter to 0/600.
    /// </summary>
    public void OnContactUsSuccess()
    {
        subjectInput.text = "";
        messageInput.text = "";
        MessageErrorParent.SetActive(false);
        SubjectErrorParent.SetActive(false);
    }
    public void ScreenLoadingBar(bool status)
    {
        if (avatarLoadingBar != null)
        {
            avatarLoadingBar.SetActive(status);
        }
    }
    /// <summary>
    /// Back only shows the confirmation popup; the form closes from OnOkButtonClick.
    /// </summary>
    public void OnBackClicked()
    {
        Debug.Log("BACK BUTTON CLICKED");

        confirmMessagePopup.SetActive(true);
    }
    public void OnOkButtonClick()
    {
        confirmMessagePopup.SetActive(false);
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.contactusPopup);
    }

    /// <summary>
    /// Resets caret and selection indices so the emptied fields keep no positions past their new
    /// length. It then deactivates both fields and clears the EventSystem selection so neither
    /// keeps focus, and hides the loading bar.
    /// </summary>
    private void ClearForm()
    {
        subjectInput.text = "";
        messageInput.text = "";

        subjectInput.caretPosition = 0;
        subjectInput.stringPosition = 0;
        subjectInput.selectionAnchorPosition = 0;
        subjectInput.selectionFocusPosition = 0;

        messageInput.caretPosition = 0;
        messageInput.stringPosition = 0;
        messageInput.selectionAnchorPosition = 0;
        messageInput.selectionFocusPosition = 0;

        subjectErrorText.text = "";
        messageErrorText.text = "";

        MessageErrorParent.SetActive(false);
        SubjectErrorParent.SetActive(false);

        UpdateMessageCharacterCount("");

        subjectInput.DeactivateInputField(false);
        messageInput.DeactivateInputField(false);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        ScreenLoadingBar(false);
    }

    /// <summary>
    /// Shows the length against the cap: 42 typed characters display as "42/600".
    /// </summary>
    private void UpdateMessageCharacterCount(string text)
    {
        Debug.Log("Message typed" + text.Length);

        messageCharacterCount.text =
            text.Length.ToString() + "/600";
    }
}
