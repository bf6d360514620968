/*
 * Runs a row of single-digit OTP boxes and a resend countdown. InitializeOTP masks and shows the
 * contact, clears the boxes and starts the timer. Typing into a box moves _currentIndex forward,
 * and UpdateBoxStates makes only the box at that index editable while the others show a filled or
 * empty sprite. Backspace on an empty current box steps back and clears the previous one. Verify
 * joins the digits and sends them to VerifyOTPAPI as an email or a phone number, depending on
 * whether the contact contains '@'. Resend restarts the timer and calls SendOTPAPI.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PhoneOTPVerification : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; a duplicate destroys its own GameObject.
    /// </summary>
    public static PhoneOTPVerification Instance;

    public enum BoxState { Disabled, Enabled, Completed }
    public enum OTPSource { Registration, SignIn }

    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI topPhoneNoText;
    [SerializeField] private Button verifyBtn;
    [SerializeField] private TextMeshProUGUI countDownTxt;
    [SerializeField] private TextMeshProUGUI countResendLabelTxt;
    [SerializeField] private GameObject resendOTPBtn;
    [SerializeField] private GameObject phoneErrorText;

    [Header("Box Sprites")]
    [SerializeField] private Sprite enableSprite;
    [SerializeField] private Sprite disableSprite;
    [SerializeField] private Sprite completedSprite;

    [Header("OTP Configuration")]
    [SerializeField] private OTPBox[] otpBoxes;

    /// <summary>
    /// Index of the only editable box. OnInputChanged and HandleBackspace keep it between 0 and
    /// otpBoxes.Length - 1.
    /// </summary>
    private int _currentIndex = 0;
    /// <summary>
    /// Set while HandleBackspace clears a box, so the onValueChanged event that follows does not
    /// move the index forward again.
    /// </summary>
    private bool _isBackspacing = false;
    private Coroutine _timerCoroutine;
    /// <summary>
    /// Seconds counted down before the resend button reappears.
    /// </summary>
    private int _countDownDuration = 30;
    /// <summary>
    /// Contact string as passed to InitializeOTP. Whether it contains '@' decides if verify sends
    /// it as an email or a phone number.
    /// </summary>
    private string _pendingContactInfo;
    private OTPSource _currentSource;

    [Header("Navigation References")]
    [SerializeField] private GameObject createProfileScreen;
    [SerializeField] private GameObject dashboardScreen;

    [Serializable]
    public class OTPBox
    {
        public TMP_InputField inputField;
        public BoxState state;
    }

    private void Awake()
    {
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); return; }
    }

    void Start()
    {
        // Runs once, so each box gets exactly one value-changed listener.
        SetupOTPBoxes();
    }

    public void InitializeOTP(string contactInfo)
    {
        Debug.Log("InitializeOTP : " + contactInfo);
        _pendingContactInfo = contactInfo;

        // The contact is shown first, then the boxes are cleared so focus returns to box 0, then
        // the countdown restarts.
        ApplyContactInfo(_pendingContactInfo);
        ResetAllOTPBoxes();
        StartCountdown();
    }

    public void HandleVerificationSuccess()
    {
        if (_currentSource == OTPSource.Registration)
        {
            Debug.Log("Navigating to: Create Profile");
        }
        else if (_currentSource == OTPSource.SignIn)
        {
            Debug.Log("Navigating to: Dashboard");
        }
    }

    private void ApplyContactInfo(string info)
    {
        // Null or empty input leaves the previously shown text in place.
        if (string.IsNullOrEmpty(info)) return;

        if (info.Contains("@"))
        {
            // The first character of the local part plus seven stars, whatever its real length.
            // For example, local part ab with domain d shows as a*******@d. A one-character local
            // part is shown unmasked.
            string[] parts = info.Split('@');
            if (parts[0].Length > 1)
            {
                string masked = $"{parts[0][0]}{new string('*', 7)}@{parts[1]}";
                topPhoneNoText.text = masked;
            }
            else
            {
                topPhoneNoText.text = info;
            }
        }
        else
        {
            if (info.Length >= 4)
            {
                // Every character except the last four becomes a star, so 1234567890 shows as
                // ******7890. Fewer than four characters are shown as they are.
                string masked = new string('*', info.Length - 4) + info.Substring(info.Length - 4);
                topPhoneNoText.text = "+91 " + masked;
            }
            else
            {
                topPhoneNoText.text = "+91 " + info;
            }
        }
    }

    private void SetupOTPBoxes()
    {
        for (int i = 0; i < otpBoxes.Length; i++)
        {
            int index = i;
            TMP_InputField input = otpBoxes[i].inputField;
            // One digit per box, with numeric content.
            input.characterLimit = 1;
            input.contentType = TMP_InputField.ContentType.IntegerNumber;
            // index is copied on each pass because the lambdas would otherwise all share the
            // loop's single i and see its final value.
            input.onValueChanged.AddListener((string value) => OnInputChanged(index, value));
        }
    }

    private void Update()
    {
        // Polled every frame. It acts only when the current box is already empty; a box that still
        // holds a digit deletes it through the input field itself.
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            if (string.IsNullOrEmpty(otpBoxes[_currentIndex].inputField.text))
            {
                HandleBackspace();
            }
        }
    }

    private void OnInputChanged(int index, string value)
    {
        if (_isBackspacing) return;

        if (!string.IsNullOrEmpty(value))
        {
            if (phoneErrorText != null && phoneErrorText.activeSelf)
            {
                phoneErrorText.SetActive(false);
            }

            // The last box keeps the index; filling it only re-evaluates the verify button.
            if (index < otpBoxes.Length - 1)
            {
                _currentIndex = index + 1;
                UpdateBoxStates();
            }
        }

        // Re-evaluated on every change, including a digit deleted inside a box.
        verifyBtn.interactable = AllBoxesFilled();
    }

    private void HandleBackspace()
    {
        if (_currentIndex > 0)
        {
            _isBackspacing = true;
            _currentIndex--;
            // Clearing the text fires onValueChanged, and _isBackspacing makes that call return at
            // once.
            otpBoxes[_currentIndex].inputField.text = "";
            UpdateBoxStates();
            _isBackspacing = false;
        }
    }

    private void UpdateBoxStates()
    {
        for (int i = 0; i < otpBoxes.Length; i++)
        {
            OTPBox box = otpBoxes[i];
            // Each input field is expected to carry an Image, whose sprite shows the box's state.
            Image img = box.inputField.GetComponent<Image>();

            if (i == _currentIndex)
            {
                box.state = BoxState.Enabled;
                box.inputField.interactable = true;
                img.sprite = enableSprite;
                // Gives keyboard focus to the box the user must type into next.
                box.inputField.ActivateInputField();
            }
            else
            {
                // Boxes other than the current one lock, and their sprite shows whether they
                // already hold a digit.
                box.state = string.IsNullOrEmpty(box.inputField.text) ? BoxState.Disabled : BoxState.Completed;
                box.inputField.interactable = false;
                img.sprite = (box.state == BoxState.Completed) ? completedSprite : disableSprite;
            }
        }
    }

    public void OnVerifyClicked()
    {
        // Stops when the guard returns false; the method itself is passed along as the callback.
        if (!UiManager.Instance.GuardInternetConnection(OnVerifyClicked)) return;

        string otpCode = GetOTP();
        Debug.Log("Verifying OTP");

        // Exactly one of these is filled from the contact; the other stays empty.
        string emailID = "";
        string phoneNo = "";

        if (_pendingContactInfo.Contains("@"))
        {
            emailID = _pendingContactInfo;
        }
        else
        {
            phoneNo = _pendingContactInfo;
        }

        VerifyOTPAPI.Instance.APIforVerifyOTP(otpCode, phoneNo, emailID);
    }

    public void OnResendOtpClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnResendOtpClicked)) return;

        Debug.Log("[OTP] Resending code to: " + _pendingContactInfo);
        // Clears the boxes and restarts the timer before the request, so the UI resets even if the
        // send fails.
        ResetAllOTPBoxes();
        StartCountdown();

        SendOTPAPI.Instance.APIforSendOTP(_pendingContactInfo);
    }

    public void OnBackClicked()
    {
        NavigationDirector.Instance.GoBack();
    }

    private bool AllBoxesFilled()
    {
        foreach (var box in otpBoxes)
        {
            if (string.IsNullOrEmpty(box.inputField.text)) return false;
        }
        return true;
    }

    public string GetOTP()
    {
        string result = "";
        foreach (var box in otpBoxes)
        {
            // Joins the boxes in array order, so inspector order is digit order; boxes holding 4,
            // 0, 7, 1 give "4071".
            result += box.inputField.text;
        }
        return result;
    }

    public void StartCountdown()
    {
        // Stopping the old coroutine keeps two timers from writing to the same text.
        if (_timerCoroutine != null) StopCoroutine(_timerCoroutine);
        _timerCoroutine = StartCoroutine(TimerRoutine());
    }

    IEnumerator TimerRoutine()
    {
        int time = _countDownDuration;
        // Without a resend button, nothing is shown or counted.
        if (resendOTPBtn == null) yield break;

        resendOTPBtn.SetActive(false);
        countResendLabelTxt.gameObject.SetActive(true);
        countDownTxt.gameObject.SetActive(true);

        // With 30, this shows 30s down to 1s, one step per second, then swaps to the resend
        // button; 0s is never shown.
        while (time > 0)
        {
            countDownTxt.text = $"<color=#FFD800>{time}s</color>";
            yield return new WaitForSeconds(1f);
            time--;
        }

        countDownTxt.gameObject.SetActive(false);
        countResendLabelTxt.gameObject.SetActive(false);
        resendOTPBtn.SetActive(true);
    }

    public void ResetAllOTPBoxes()
    {
        _currentIndex = 0;
        foreach (var box in otpBoxes)
        {
            box.inputField.text = "";
        }
        UpdateBoxStates();
        // The boxes are empty now, so verify stays off until all of them are filled again.
        verifyBtn.interactable = false;
    }

    public void ShowErrorMessage(string message)
    {
        if (phoneErrorText != null)
        {
            phoneErrorText.SetActive(true);
            TextMeshProUGUI tmpText = phoneErrorText.GetComponent<TextMeshProUGUI>();
            if (tmpText != null) tmpText.text = message;
        }

        // Clears the boxes after showing the message, so the user enters the whole code again.
        ResetAllOTPBoxes();
    }
}
