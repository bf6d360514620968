/*
 * Drives an email sign-in form. Any edit to either field re-runs ValidateInputs, which shows at
 * most one validation message and enables Sign In only when both fields are filled and match their
 * patterns. Sign In passes the trimmed email and the raw password to LoginUserAPI after an
 * internet-connection guard. Server errors come back through ShowErrorMessage, and every time the
 * form is enabled it is cleared and the button disabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Text.RegularExpressions; // Required for Regex validation

public class LoginEmailController : MonoBehaviour
{
    [Header("UI Input Fields")]
    public TMP_InputField emailInput;
    public TMP_InputField passwordInput;

    [Header("Buttons")]
    public Button signInBtn;
    public Button backBtn;

    [Header("Error Handling")]
    public GameObject errorTextObject;
    public TextMeshProUGUI errorText;

    [Header("Navigation")]
    public GameObject dashboardScreen;

    /// <summary>
    /// Listeners are added here, after the first OnEnable has already run ResetUI.
    /// </summary>
    void Start()
    {
        // --- Bindings ---
        signInBtn.onClick.AddListener(OnSignInClicked);
        backBtn.onClick.AddListener(OnBackClicked);

        // --- Real-time Validation Listeners ---
        emailInput.onValueChanged.AddListener(delegate { ValidateInputs(); });
        passwordInput.onValueChanged.AddListener(delegate { ValidateInputs(); });

        ValidateInputs(); // Initial check

        if (errorTextObject != null) errorTextObject.SetActive(false);
    }

    void OnEnable()
    {
        ResetUI();
    }

    /// <summary>
    /// Clears inputs and resets error state.
    /// </summary>
    public void ResetUI()
    {
        emailInput.text = "";
        passwordInput.text = "";
        if (errorText != null) errorText.text = "";
        if (errorTextObject != null) errorTextObject.SetActive(false);

        signInBtn.interactable = false; // Reset submit state
    }

    /// <summary>
    /// Validates inputs in real-time and toggles the Sign-In button's interactable state.
    /// </summary>
    void ValidateInputs()
    {
        // Only the email is trimmed. A space in the password fails the pattern because space is
        // not in its allowed character set.
        string email = emailInput.text.Trim();
        string password = passwordInput.text;

        // Both fields empty means an untouched form, so no error is shown and the button stays
        // off.
        if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(password))
        {
            signInBtn.interactable = false;
            if (errorTextObject != null) errorTextObject.SetActive(false);
            return;
        }

        // 1. Regex Email Validation
        string emailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        if (!string.IsNullOrEmpty(email) && !Regex.IsMatch(email, emailPattern))
        {
            ShowValidationError("Invalid email format.");
            signInBtn.interactable = false;
            return;
        }

        // 2. Regex Password Validation (At least 8 characters, uppercase, lowercase, number, and symbol)
        string passwordPattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&])[A-Za-z\d@$!%*?&]{8,}$";
        // The password needs 8 or more characters drawn only from letters, digits and @$!%*?&,
        // with at least one of each class. Abcdef1! passes, while Abcdef1# fails because # is not
        // allowed.
        if (!string.IsNullOrEmpty(password) && !Regex.IsMatch(password, passwordPattern))
        {
            ShowValidationError("Password must be 8+ chars with Uppercase, Lowercase, Number, and Symbol.");
            signInBtn.interactable = false;
            return;
        }

        // 3. Empty Check
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            // Reached when one field is valid and the other is still empty. No message is shown
            // and the button stays off.
            if (errorTextObject != null) errorTextObject.SetActive(false);
            signInBtn.interactable = false;
            return;
        }

        // Success - all inputs are valid
        if (errorTextObject != null) errorTextObject.SetActive(false);
        signInBtn.interactable = true;
    }

    private void ShowValidationError(string message)
    {
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            if (errorText != null) errorText.text = message;
        }
    }

    // --- Button Actions ---

    public void OnSignInClicked()
    {
        // When the guard returns false, the method stops without sending anything. The guard
        // receives this method itself as its argument.
        if (!UiManager.Instance.GuardInternetConnection(OnSignInClicked))
        {
            return;
        }

        // The values are read again here instead of being cached from validation.
        string email = emailInput.text.Trim();
        string password = passwordInput.text;

        Debug.Log($"[LoginEmail] Attempting Login for: {email}");

        // Call the LoginUserAPI singleton
        LoginUserAPI.Instance.APIforLoginUser(email, password);
    }

    /// <summary>
    /// Called on successful authentication.
    /// </summary>
    public void OnLoginSuccess()
    {
        Debug.Log("[LoginEmail] Login successful, moving to dashboard.");

    }

    private void OnBackClicked()
    {
        NavigationDirector.Instance.GoBack();
    }

    /// <summary>
    /// Shows an authentication error reported by the server.
    /// </summary>
    public void ShowErrorMessage(string message)
    {
        // The message is logged only when the text component is assigned.
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            if (errorText != null)
            {
                errorText.text = message;
                Debug.Log($"[LoginEmail] Server Error: {message}");
            }
        }
    }
}
