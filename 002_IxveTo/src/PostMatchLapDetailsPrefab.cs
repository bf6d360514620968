/*
 * Fills one lap row with a "Lap n" label and a formatted time, or resets both texts to "-". Either
 * text field may be unassigned.
 */
using UnityEngine;
using TMPro;

public class PostMatchLapDetailsPrefab : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI lapText;
    [SerializeField] private TextMeshProUGUI timeText;

    public void SetData(int lapNumber, string lapTime)
    {
        if (lapText != null)
            lapText.text = "Lap " + lapNumber;

        if (timeText != null)
        {
            // An empty time shows "-" and returns before the formatter is called.
            if (string.IsNullOrEmpty(lapTime))
            {
                timeText.text = "-";
                return;
            }

            // Format: MM:SS:FFF
            timeText.text = RaceTimeFormatter.ToMmSsFff(lapTime, "--");
        }
    }

    public void ResetData()
    {
        if (lapText != null) lapText.text = "-";
        if (timeText != null) timeText.text = "-";
    }
}
