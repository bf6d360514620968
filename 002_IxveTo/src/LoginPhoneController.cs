using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LoginPhoneController : MonoBehaviour
{
    [Header("UI Input Fields")]
    public TMP_InputField phoneInput;

    [Header("Buttons")]
    public Button signInBtn;
    public Button backBtn;

    [Header("Error Handling")]
    public GameObject errorTextObject;
    public TextMeshProUGUI errorText;

    [Header("Navigation Reference")]
    // Reference to the OTP Verification screen
    public GameObject screenOTPVerification;
    public PhoneOTPVerification otpScript;

    void Start()
    {
        // --- Bindings ---
        signInBtn.onClick.AddListener(OnSignInClicked);
        backBtn.onClick.AddListener(OnBackClicked);

        // --- Real-time Error Clearing ---
        phoneInput.onValueChanged.AddListener(delegate { ValidateInputs(); });

        // Run by hand because the listener is added after the first OnEnable reset.
        ValidateInputs(); // Initial check
    }

    void OnEnable()
    {
        // Ensure the screen always starts in a clean state
        ResetUI();
    }

    /// <summary>
    /// Resets the UI to its initial state. 
    /// Clears input text, hides error messages, and disables the submit button.
    /// </summary>
    public void ResetUI()
    {
        // Clear the input field text
        phoneInput.text = "";

        // Clear the error text content
        if (errorText != null)
            errorText.text = "";

        // Hide the error game object
        if (errorTextObject != null)
            errorTextObject.SetActive(false);

        // Reset button interactability
        signInBtn.interactable = false;

        Debug.Log("[LoginPhone] Screen UI and error states reset.");
    }

    /// <summary>
    /// Logic for Real-time validation. If input is 10+ digits, error disappears.
    /// </summary>
    void ValidateInputs()
    {
        // Only the trimmed length is checked, not whether the characters are digits. For example,
        // " 123456789 " trims to 9 and keeps the button disabled.
        string phone = phoneInput.text.Trim();

        // CHECK: Should we show the error?
        if (string.IsNullOrEmpty(phone))
        {
            // Don't show error if it's just empty (waiting for input)
            if (errorTextObject != null) errorTextObject.SetActive(false);
        }
        else if (phone.Length < 10)
        {
            // One to nine characters show this error. An empty field shows none.
            ShowErrorMessage("Enter at least 10 digits.");
        }
        else
        {
            // CHECK: Should error disappear? Yes, because input is now valid.
            if (errorTextObject != null) errorTextObject.SetActive(false);
        }

        // Handle Button Interactability
        signInBtn.interactable = phone.Length >= 10;
    }

    public void OnSignInClicked()
    {
        // As on the email screen, no code is requested when the guard returns false.
        if (!UiManager.Instance.GuardInternetConnection(OnSignInClicked))
        {
            return;
        }

        string phone = phoneInput.text.Trim();
        Debug.Log($"[LoginPhone] Sign-In Attempt for: {phone}");

        // Call the SendOTPAPI singleton
        if (SendOTPAPI.Instance != null)
        {
            // Without a SendOTPAPI instance the tap only logs an error.
            SendOTPAPI.Instance.APIforSendOTP(phone);
        }
        else
        {
            Debug.LogError("[LoginPhone] SendOTPAPI Instance not found in scene!");
        }
    }

    /// <summary>
    /// Called once the OTP has been sent to the phone.
    /// </summary>
    public void OnOTPSentSuccessfully(string phone)
    {
        // Both references must be assigned. The screen object is only checked here, not shown.
        if (screenOTPVerification != null && otpScript != null)
        {
            otpScript.InitializeOTP(phone);
        }
    }

    private void OnBackClicked()
    {
         NavigationDirector.Instance.GoBack();
    }

    public void ShowErrorMessage(string message)
    {
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            if (errorText != null)
            {
                errorText.text = message;
            }
        }
    }
}
