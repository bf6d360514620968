/*
 * Fills one lap row from lap data, showing the lap number and the time string as given, and skips
 * null data or unassigned text fields.
 */
using UnityEngine;
using TMPro;

public class LapItemUI : MonoBehaviour
{
    [Header("Lap")]
    public TextMeshProUGUI lapText;

    public TextMeshProUGUI lapTimeText;

    public void SetLapData(GameData.TimeTrialPostMatchPointsLapDetailData lap)
    {
        if (lap == null) return;

        if (lapText != null)
            lapText.text = lap.lap_number.ToString();

        if (lapTimeText != null)
            lapTimeText.text = lap.time_ms;
    }
}
