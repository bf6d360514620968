using UnityEngine;
using TMPro;
using System.Collections;
using Photon.Pun;

/// <summary>
/// Script for MultiDeviceLoginPopup
/// Auto-closes after 5 seconds and redirects to dashboard
/// </summary>
public class MultiDeviceLoginPopup : MonoBehaviour
{
    /// <summary>
    /// Popup that counts down from autoCloseDelay, then disconnects from Photon and returns to the
    /// dashboard.
    /// </summary>
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI errorMessageText;
    [SerializeField] private TextMeshProUGUI countdownText; // Optional: show countdown

    [Header("Settings")]
    public float autoCloseDelay = 5f;

    private int remainingSeconds;
    private Coroutine countdownCoroutine;

    /// <summary>
    /// Called on the first frame the popup is active
    /// </summary>
    void Start()
    {
        // Start countdown when popup appears
        if (countdownCoroutine != null)
            StopCoroutine(countdownCoroutine);

        // OnEnable has already started a countdown before Start runs, so this restarts it. The
        // first appearance therefore has one fresh countdown, not two.
        countdownCoroutine = StartCoroutine(AutoRedirectRoutine());
    }

    void OnEnable()
    {
        // Reset and start countdown
        remainingSeconds = Mathf.CeilToInt(autoCloseDelay);

        if (countdownCoroutine != null)
            StopCoroutine(countdownCoroutine);

        countdownCoroutine = StartCoroutine(AutoRedirectRoutine());

        // Update error message if already set
        UpdateErrorMessage();
    }

    void OnDisable()
    {
        // Stop coroutine if popup is disabled
        if (countdownCoroutine != null)
            StopCoroutine(countdownCoroutine);

        // Reset error message in GameSessionManager after popup closes
        if (GameSessionManager.Instance != null)
        {
            // The message is cleared on close, so the next popup shows the default text unless a
            // new message is set.
            GameSessionManager.Instance.multiDeviceLoginErrorMessage = "";
        }
    }

    /// <summary>
    /// Auto-redirect routine with countdown display
    /// </summary>
    IEnumerator AutoRedirectRoutine()
    {
        // The count is reset here too, so a restart from Start or OnEnable always begins from the
        // full delay.
        remainingSeconds = Mathf.CeilToInt(autoCloseDelay);

        // Countdown loop
        while (remainingSeconds > 0)
        {
            if (countdownText != null)
            {
                countdownText.text = $"Redirecting in {remainingSeconds}...";
            }

            // Wait 1 second
            yield return new WaitForSeconds(1f);
            remainingSeconds--;
        }

        // Auto-redirect to dashboard
        RedirectToDashboard();
    }

    /// <summary>
    /// Redirect to dashboard screen
    /// </summary>
    void RedirectToDashboard()
    {
        Debug.Log("[MultiDeviceLoginPopup] Auto-redirecting to dashboard...");

        // Disconnect from Photon
        if (PhotonNetwork.IsConnected)
        {
            Debug.Log("[MultiDeviceLoginPopup] Disconnecting from Photon...");
            // Disconnect comes before navigation, so the dashboard is not shown while still in the
            // room.
            PhotonNetwork.Disconnect();
        }

        // Navigate to dashboard
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClearHistoryAndPush(NavigationDirector.UIScreen.dashBoardScreen);
        }

        // Close this popup
        if (NavigationDirector.Instance != null)
        {
            // Closing disables the popup, and OnDisable then stops the countdown and clears the
            // message.
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.multiDeviceLoginPopup);
        }
    }

    /// <summary>
    /// Update error message from GameSessionManager
    /// </summary>
    void UpdateErrorMessage()
    {
        if (errorMessageText != null)
        {
            // This default text is shown when the session has no message, or when
            // GameSessionManager is missing.
            string message = "Unable to join the game.";

            if (GameSessionManager.Instance != null &&
                !string.IsNullOrEmpty(GameSessionManager.Instance.multiDeviceLoginErrorMessage))
            {
                message = GameSessionManager.Instance.multiDeviceLoginErrorMessage;
            }

            errorMessageText.text = message;
            Debug.Log($"[MultiDeviceLoginPopup] Displaying error: {message}");
        }
    }

    /// <summary>
    /// Manual close button
    /// Attach this to a button's OnClick event in Inspector
    /// </summary>
    public void OnClick_Close()
    {
        Debug.Log("[MultiDeviceLoginPopup] Manual close clicked");
        // A manual close skips the remaining countdown but goes through the same disconnect and
        // redirect.
        RedirectToDashboard();
    }
}
