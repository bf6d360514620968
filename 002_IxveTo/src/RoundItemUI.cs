/*
 * Holds references to the text labels of one round row for other scripts to fill; it has no logic
 * of its own.
 */
using TMPro;
using UnityEngine;

public class RoundItemUI : MonoBehaviour
{
    public TextMeshProUGUI roundCountText;
    public TextMeshProUGUI stageNameText;
    public TextMeshProUGUI positionText;
    public TextMeshProUGUI fastLapText;
    public TextMeshProUGUI cleanRaceText;
    public TextMeshProUGUI penaltyText;
    public TextMeshProUGUI pointsEarnedText;
}
