/*
 * Drives the e-mail sign-up form. Every change to the three inputs or the agreement toggle reruns
 * ValidateForm, which shows the first rule that fails and enables the send button only when all
 * rules pass. OnSendOtpClicked then checks the connection through UiManager and passes the e-mail
 * and password to RegisterUserAPI. The error label is shared with ShowErrorMessage, so other code
 * can write into it too.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Best.HTTP;

public class EmailSignUpController : MonoBehaviour
{
    [Header("Input Fields")]
    [SerializeField] private TMP_InputField emailInput;
    [SerializeField] private TMP_InputField passwordInput;
    [SerializeField] private TMP_InputField confirmPasswordInput;
    [SerializeField] private Toggle agreementToggle;

    [Header("UI Elements")]
    [SerializeField] private Button sendOtpButton;
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private GameObject errorTextObject;

    [Header("Navigation")]
    [SerializeField] private PhoneOTPVerification otpScript;
    [SerializeField] private GameObject screenOTPVerification;

    private void Start()
    {
        errorText.text = "";
        sendOtpButton.interactable = false;

        // Listeners are added once in Start, which runs after the first OnEnable, so the first
        // ResetUI runs without them.
        emailInput.onValueChanged.AddListener((_) => ValidateForm());
        passwordInput.onValueChanged.AddListener((_) => ValidateForm());
        confirmPasswordInput.onValueChanged.AddListener((_) => ValidateForm());
        agreementToggle.onValueChanged.AddListener((_) => ValidateForm());
    }

    private void OnEnable()
    {
        ResetUI();
    }

    /// <summary>
    /// Setting the inputs' text and the toggle can raise the listeners added in Start, which set
    /// "All fields are required."; the error text is cleared after that step so a reset screen
    /// shows no message.
    /// </summary>
    public void ResetUI()
    {
        // Clear Inputs
        emailInput.text = "";
        passwordInput.text = "";
        confirmPasswordInput.text = "";
        agreementToggle.isOn = false;
        
        // Clear Error Messages
        if (errorText != null) errorText.text = "";
        
        // Disable Submit Button
        sendOtpButton.interactable = false;
        
        Debug.Log("[EmailSignUp] Screen logic and UI reset.");
    }

    public void ValidateForm()
    {
        string email = emailInput.text;
        string password = passwordInput.text;
        string confirmPassword = confirmPasswordInput.text;

        // Empty checks
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(confirmPassword))
        {
            errorText.text = "All fields are required.";
            sendOtpButton.interactable = false;
            return;
        }

        // Email Regex
        bool isEmailValid = Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        if (!isEmailValid)
        {
            errorText.text = "Invalid email format.";
            sendOtpButton.interactable = false;
            return;
        }

        // Password strength
        string passwordPattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&])[A-Za-z\d@$!%*?&]{8,}$";
        // The password needs a lowercase letter, an uppercase letter, a digit and one of @$!%*?&,
        // may use only those kinds of characters, and must be at least 8 long: "Abcdefg1!" passes,
        // and "Abcdefg1#" fails because # is outside the allowed set.
        if (!Regex.IsMatch(password, passwordPattern))
        {
            errorText.text = "Password must be 8+ chars with Uppercase, Lowercase, Number, and Symbol.";
            sendOtpButton.interactable = false;
            return;
        }

        // Match password
        if (password != confirmPassword)
        {
            // The comparison is ordinal and case-sensitive.
            errorText.text = "Passwords do not match.";
            sendOtpButton.interactable = false;
            return;
        }

        // Toggle agreement
        if (!agreementToggle.isOn)
        {
            errorText.text = "You must agree to the Terms.";
            sendOtpButton.interactable = false;
            return;
        }

        errorText.text = "";
        sendOtpButton.interactable = true;
    }

    /// <summary>
    /// The method passes itself to GuardInternetConnection and registers only when that call
    /// returns true; the empty string and false are sent as they stand.
    /// </summary>
    public void OnSendOtpClicked()
    {
        // Check connection directly (no AddListener to avoid pollution)
        if (!UiManager.Instance.GuardInternetConnection(OnSendOtpClicked) ) return;

        // Register the e-mail and password via RegisterUserAPI
        RegisterUserAPI.Instance.APIforRegisterUser("", emailInput.text, false, passwordInput.text);
    }
    
    // -------------------------------------------------------------
    // BACK BUTTON
    // -------------------------------------------------------------
    public void OnBackClicked()
    {
        NavigationDirector.Instance.GoBack();
    }
    
    // -------------------------------------------------------------
    // UI ERROR HANDLER
    // -------------------------------------------------------------

    public void ShowErrorMessage(string message)
    {
        // Nothing is shown unless errorTextObject is assigned, and the next ValidateForm call can
        // overwrite the message.
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            
            if (errorText != null)
            {
                errorText.text = message;
                Debug.Log($"[SignupEmail] Displaying Error: {message}");
            }
        }
    }
}
