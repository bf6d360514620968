/*
 * Holds serialized references to one winnerboard row's texts, highlight, buttons and menu object,
 * with no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinnerboardRowUI : MonoBehaviour
{
    public GameObject highlightImg;
    public TextMeshProUGUI posText, nameText, timeText, statusText;
    public TextMeshProUGUI pointsText, penaltyText, damageText, bestTimeText;
    public Button viewResultSummary;
    public GameObject menuBtn;
}
