using System.Linq;
using UnityEngine;

public partial class OTPScreenScript
{
    #region Paste and Unified Input
    /// <summary>
    /// Desktop Ctrl+V (Cmd+V on macOS): spreads the digits on the clipboard over the boxes, one
    /// per box from the first, and moves to the first empty box (the last box when all are
    /// filled). A clipboard with no digits leaves the boxes as they were.
    /// </summary>
    private void HandleDesktopPaste()
    {
        string digits = OtpAutoFillBridge.ExtractOtpDigits(GUIUtility.systemCopyBuffer, otpBoxes.Length);
        if (string.IsNullOrEmpty(digits))
        {
            return;
        }

        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] Pasted digits='{digits}'");
        }

        FillBoxes(digits);
        UpdateBoxStates();
    }

    /// <summary>
    /// Mobile unified keyboard: the hidden field holds the whole code, so every change of it is
    /// shown again across the visible boxes. Anything but digits is dropped from the field.
    /// </summary>
    private void OnMobileUnifiedInputChanged(string value)
    {
        string digits = new string((value ?? "").Where(char.IsDigit).Take(otpBoxes.Length).ToArray());
        if (_mobileHiddenInput != null && _mobileHiddenInput.text != digits)
        {
            // Setting the text calls this method again with the cleaned value.
            _mobileHiddenInput.text = digits;
            return;
        }

        if (enableOtpDebugLogs)
        {
            Debug.Log($"[OTP] Unified input='{digits}'");
        }

        FillBoxes(digits);
        // The hidden field keeps the keyboard, so the visible boxes are only redrawn.
        UpdateBoxStates(false);
    }

    /// <summary>
    /// Writes one digit per box and clears the rest while _isPasting is set, so OnInputChanged
    /// ignores the changes this causes.
    /// </summary>
    private void FillBoxes(string digits)
    {
        if (digits.Length > 0 && phoneErrorText != null && phoneErrorText.activeSelf)
        {
            phoneErrorText.SetActive(false);
            phoneErrorObj.SetActive(false);
        }

        _isPasting = true;
        for (int i = 0; i < otpBoxes.Length; i++)
        {
            otpBoxes[i].inputField.text = i < digits.Length ? digits[i].ToString() : "";
        }
        _isPasting = false;

        _currentIndex = Mathf.Clamp(digits.Length, 0, otpBoxes.Length - 1);
        verifyBtn.interactable = AllBoxesFilled();
    }
    #endregion
}
