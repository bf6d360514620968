/*
 * Checks the phone field and a terms toggle before enabling the send-OTP button, then starts
 * registration with the number. Every change to the field or the toggle reruns ValidatePhoneEntry,
 * which reports the first rule that fails in statusErrorText. OnSendOtpClicked passes the typed
 * number to RegisterUserAPI.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class PhoneSignUpController : MonoBehaviour
{
    [Header("Input Controls")]
    [SerializeField] private TMP_InputField phoneInputField;
    [SerializeField] private Toggle agreementToggle;

    [Header("UI Feedback")]
    [SerializeField] private Button sendOtpButton;
    [SerializeField] private TextMeshProUGUI statusErrorText;
    [SerializeField] private GameObject errorTextObject;

    [Header("Settings")]
    [Range(10, 15)]
    [SerializeField] private int requiredDigits = 10;

    void Start()
    {
        statusErrorText.text = "";
        sendOtpButton.interactable = false;

        // Both listeners ignore the new value and rerun the full check.
        phoneInputField.onValueChanged.AddListener((_) => ValidatePhoneEntry());
        agreementToggle.onValueChanged.AddListener((_) => ValidatePhoneEntry());
    }

    private void OnEnable()
    {
        // On a later activation, the reset fires the listeners, but ResetPhoneUI clears the
        // message again after them.
        ResetPhoneUI();
    }

    public void ResetPhoneUI()
    {
        phoneInputField.text = "";
        agreementToggle.isOn = false;
        statusErrorText.text = "";
        sendOtpButton.interactable = false;
        Debug.Log("Phone Sign-Up Screen Reset");
    }

    public void ValidatePhoneEntry()
    {
        string input = phoneInputField.text;

        // Checks run in order and stop at the first failure, so "12a" reports numbers only, not
        // length.
        if (string.IsNullOrEmpty(input))
        {
            statusErrorText.text = "Phone number is required.";
            sendOtpButton.interactable = false;
            return;
        }

        // Digits only, so a leading + or any spaces fail.
        if (!Regex.IsMatch(input, @"^[0-9]+$"))
        {
            statusErrorText.text = "Please enter numbers only.";
            sendOtpButton.interactable = false;
            return;
        }

        if (input.Length < requiredDigits)
        {
            statusErrorText.text = $"Enter at least {requiredDigits} digits.";
            sendOtpButton.interactable = false;
            return;
        }

        if (!agreementToggle.isOn)
        {
            statusErrorText.text = "Please agree to the Terms of Use.";
            sendOtpButton.interactable = false;
            return;
        }

        statusErrorText.text = "";
        sendOtpButton.interactable = true;
    }

    public void OnSendOtpClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnSendOtpClicked)) return;

        string phone = phoneInputField.text;

        Debug.Log("Initiating Registration via Phone...");

        // Only the phone number varies; the other two arguments are fixed.
        RegisterUserAPI.Instance.APIforRegisterUser(phone, "", false);
    }

    public void OnBackClicked()
    {
        NavigationDirector.Instance.GoBack();
    }

    public void ShowErrorMessage(string message)
    {
        // The message is shown only when errorTextObject is assigned.
        if (errorTextObject != null)
        {
            errorTextObject.SetActive(true);
            if (statusErrorText != null)
            {
                statusErrorText.text = message;
                Debug.Log($"[SignupPhone] Displaying Error: {message}");
            }
        }
    }
}
