/*
 * Drives a sign-in screen whose single input accepts either a phone number or an email address.
 * Each edit lowercases the text, caps all-digit input at 15 characters and revalidates. The
 * sign-in button is enabled only for 6–15 digits or an email-shaped address; otherwise the screen
 * shows a hint that matches what was typed. Enter or the button hands the value to RegisterUserAPI
 * after disabling the button and showing a loading bar, and ResetContinueLoadingState is the
 * public way to undo that lock once a response arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using System.Linq;


public class LoginScreenScript : MonoBehaviour
{
    /// <summary>
    /// Static reference assigned in Awake; if several instances awake, the last one to do so is
    /// kept.
    /// </summary>
    public static LoginScreenScript instance;

    //UI Declaration
    [Header("UI Input Fields")]
    public TMP_InputField phoneInput;

    [Header("Buttons")]
    public Button signInBtn;

    [Header("Error Handling")]
    public GameObject errorTextObject;
    public TextMeshProUGUI errorText;
    public GameObject otpLoadingBar;
    private void Awake()
    {
        instance = this;
    }


    void Start()
    {
        Debug.Log("start login");

        Debug.Log("ContentType : " + phoneInput.contentType);
        Debug.Log("KeyboardType: " + phoneInput.keyboardType);
        Debug.Log("CharacterValidation: " + phoneInput.characterValidation);
        phoneInput.onValueChanged.AddListener(OnInputChanged);
        // Submit listeners are cleared so the Enter key is handled only in Update. There it is
        // gated by the button's interactable state, so the keyboard cannot skip validation.
        phoneInput.onSubmit.RemoveAllListeners();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (signInBtn != null && signInBtn.interactable)
            {
                OnSignInClicked();
            }
        }
    }

    private bool isRunning = true;

    void OnEnable()
    {
        errorTextObject.SetActive(false);

        // The button starts disabled on every enable, because nothing typed has been validated
        // yet.
        signInBtn.interactable = false;
        OTPScreenLoadingBar(false);
    }

    void OnInputChanged(string input)
    {
        string loweredInput = input.ToLower();
        if (loweredInput != input)
        {
            int caretPos = phoneInput.caretPosition;
            // SetTextWithoutNotify writes the lowered text without raising onValueChanged, so this
            // handler is not re-entered.
            phoneInput.SetTextWithoutNotify(loweredInput);
            input = loweredInput;
        }
        if (Regex.IsMatch(input, @"^\d*$"))
        {
            // This cap applies only to all-digit text: 16 digits are cut to the first 15. Mixed
            // text, such as an email, is not length-capped.
            if (input.Length > 15)
            {
                phoneInput.text = input.Substring(0, 15);
                phoneInput.caretPosition = phoneInput.text.Length;
            }
        }

        ValidateInputs();
    }


    public void ValidateInputs()
    {
        string input = phoneInput.text.Trim();

        // 🔹 Check ONLY based on entered value
        if (string.IsNullOrEmpty(input))
        {
            errorTextObject.SetActive(false);
            signInBtn.interactable = false;
            return;
        }

        if (IsPhone(input))
        {
            errorTextObject.SetActive(false);
            signInBtn.interactable = true;
        }
        else if (IsEmail(input))
        {
            errorTextObject.SetActive(false);
            signInBtn.interactable = true;
        }
        else
        {
            // 🔥 Dynamic message based on what user is typing
            if (Regex.IsMatch(input, @"^\d+$"))
                ShowErrorMessage("Enter a valid phone number.");
            else
                ShowErrorMessage("Enter a valid email address.");

            signInBtn.interactable = false;
        }
    }




    public void OnSignInClicked()
    {
        // This method itself is passed to the connectivity guard. When the guard returns false,
        // the click ends here and no state is changed.
        if (!UiManager.Instance.GuardInternetConnection(OnSignInClicked))
            return;
        if (signInBtn != null && !signInBtn.interactable)
        {
            Debug.LogWarning("[Login] Click blocked: Input values are not completely validated yet.");
            return;
        }

        // Show loading and lock input
        signInBtn.interactable = false;
        // The button is locked before the request, so another Enter press or click cannot send a
        // second request while the first is pending.
        OTPScreenLoadingBar(true);
        string input = phoneInput.text.Trim();
        Debug.Log($"[Login] Continue clicked with: {input}");

        if (RegisterUserAPI.Instance == null)
        {
            Debug.LogError("RegisterUserAPI not found!");
            // Reset re-checks the current text, so the button returns only if the input is still
            // valid.
            ResetContinueLoadingState();
            return;
        }

        // 🔹 PHONE
        if (IsPhone(input))
        {
            // Exactly one of the phone or email arguments is set; the other is null.
            RegisterUserAPI.Instance.APIforRegisterUser(input, null, false);
        }
        // 🔹 EMAIL
        else if (IsEmail(input))
        {
            RegisterUserAPI.Instance.APIforRegisterUser(null, input, false);
        }
        // 🔹 INVALID
        else
        {
            ShowErrorMessage("Enter valid phone number or email.");
            ResetContinueLoadingState();
        }
    }


    void OnBackClicked()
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



    private bool IsPhone(string input)
    {
        return Regex.IsMatch(input, @"^\d{6,15}$");
    }


    private bool IsEmail(string input)
    {
        if (string.IsNullOrEmpty(input)) return false;

        string pattern = @"^[a-zA-Z0-9._%+-]+@(?:[a-zA-Z0-9-]+\.)+[a-zA-Z]{1,}$";
        return Regex.IsMatch(input, pattern);
    }

    public void ShowErrorMessages(string message)
    {
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            if (errorText != null)
            {
                errorText.text = message;
                Debug.Log("[SignupEmail] Displaying Error: " + message);
            }
        }
    }

    public void OpenLink(string url)
    {
        Application.OpenURL(url);
    }

    public void OTPScreenLoadingBar(bool status)
    {
        if (otpLoadingBar != null)
        {
            otpLoadingBar.SetActive(status);
        }
    }

    // Call this from API response callbacks to unblock continue and stop loading
    public void ResetContinueLoadingState()
    {
        OTPScreenLoadingBar(false);
        if (signInBtn != null)
        {
            string input = phoneInput != null ? phoneInput.text.Trim() : "";
            // The button state is recomputed from the current text rather than set back to true,
            // so edits made during the request still count.
            signInBtn.interactable = IsPhone(input) || IsEmail(input);
        }
    }

    public void ResetUI()
    {
        phoneInput.text = "";
        phoneInput.caretPosition = 0;
        phoneInput.selectionAnchorPosition = 0;
        phoneInput.selectionFocusPosition = 0;
        phoneInput.DeactivateInputField(false);

        if (errorText != null)
            errorText.text = "";

        if (errorTextObject != null)
            errorTextObject.SetActive(false);

        // The input was just emptied, and empty input can never validate, so the button is
        // disabled directly.
        signInBtn.interactable = false;

        Debug.Log("[LoginPhone] Screen UI reset");
    }

}
