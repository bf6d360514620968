/*
 * Shows MatchTimerManager's remaining time as hours:minutes:seconds, tinted with the buffer colour
 * during the buffer, and toggles a button based on how much time is left. It subscribes only while
 * enabled, and only if the manager already exists at that moment.
 */
using System;
using UnityEngine;
using TMPro;

public class MatchTimerUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timerText;
    public GameObject clickHereButton;
    public GameObject waitingForPlayersText;
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color bufferColor = Color.red;

    private void OnEnable()
    {
        if (MatchTimerManager.Instance != null)
        {
            MatchTimerManager.Instance.OnTimerTick += UpdateTimer;
        }
    }

    private void OnDisable()
    {
        if (MatchTimerManager.Instance != null)
        {
            MatchTimerManager.Instance.OnTimerTick -= UpdateTimer;
        }
    }

    /// <summary>
    /// At zero or less the waiting text is hidden. If a TournamentListingUIScript sits on the same
    /// object, its context picks the final label: blank in window mode, "Match Started" for
    /// non-window time trials, and otherwise left unchanged.
    /// </summary>
    private void UpdateTimer(TimeSpan remaining, bool isBuffer)
    {
        if (remaining.TotalSeconds <= 0)
        {
            // ⏱️ Time is over! Match is starting.
            if (waitingForPlayersText != null)
            {
                waitingForPlayersText.SetActive(false);
            }

            // Check if this is our specific UI
            if (gameObject.GetComponent<TournamentListingUIScript>() != null)
            {
                if (gameObject.GetComponent<TournamentListingUIScript>().currentItemContext.is_window_mode == true)
                {
                    timerText.text = "";
                    timerText.color = normalColor;
                }
                else if (gameObject.GetComponent<TournamentListingUIScript>().currentItemContext.is_window_mode == false &&
                         gameObject.GetComponent<TournamentListingUIScript>().currentItemContext.is_time_trial == true)
                {
                    timerText.text = "Match Started";
                    timerText.color = normalColor;
                }
            }
            return;
        }

        // ⏱️ IMPORTANT: Hide button if less than 15 minutes (900s), show if more
        if (clickHereButton != null)
        {
            if (remaining.TotalSeconds < 900)
            {
                if (clickHereButton.activeSelf)
                {
                    clickHereButton.SetActive(false);
                }
            }
            else
            {
                if (!clickHereButton.activeSelf)
                {
                    clickHereButton.SetActive(true);
                }
            }
        }

        timerText.color = isBuffer ? bufferColor : normalColor;

        string prefix = isBuffer ? "" : "";

        // Hours come from TotalHours, so spans over a day still show in full; 26 h 5 min 3 s
        // prints as 26:05:03.
        timerText.text =
            $"{prefix}{(int)remaining.TotalHours:D2}:{remaining.Minutes:D2}:{remaining.Seconds:D2}";
    }
}
