/*
 * Fills a player's race result panel from the values passed in, formatting penalty and damage as
 * labelled text. It also rebinds the close button to play a click and hide the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ViewPlayerResultSummary : MonoBehaviour
{
    public TextMeshProUGUI player_Name;
    public TextMeshProUGUI clean_Race;
    public TextMeshProUGUI Points;
    public TextMeshProUGUI penalty_Percentage;
    public TextMeshProUGUI penalty_Points;
    public TextMeshProUGUI total_Points;
    public TextMeshProUGUI fastest_Lap;
    public TextMeshProUGUI damagePercentage;
    public Button closeBtn;

    public void ViewPlayerResultSummaryFunc(string playername, int cleanrace, int points, int penaltyPercent, int penaltyPoint, int totalPoint, int fastestlap, int damagePercent)
    {
        player_Name.text = playername;
        clean_Race.text = cleanrace.ToString();
        Points.text = points.ToString();
        penalty_Percentage.text = "Penalty(" + penaltyPercent.ToString() + "%)";
        // The minus sign is added only for positive values: 12 shows "-12" and 0 shows "0". A
        // negative value keeps its own sign.
        penalty_Points.text = (penaltyPoint > 0 ? "-" : "") + penaltyPoint.ToString();
        total_Points.text = totalPoint.ToString();
        fastest_Lap.text = fastestlap.ToString();
        damagePercentage.text = "(Damage - "+damagePercent.ToString()+"%)";

        // Clearing listeners first means repeated calls leave one close handler, instead of
        // stacking extra clicks and hides.
        closeBtn.onClick.RemoveAllListeners();
        closeBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlayClick();
            gameObject.transform.gameObject.SetActive(false);
        });
    }
}
