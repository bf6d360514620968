/*
 * Holds references for a team header row in a round summary; other scripts fill the labels and
 * choose the qualified or normal background.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundSummaryTeamHeaderUI : MonoBehaviour
{
    [Header("TEAM INFO")]
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI timeText;

    [Header("QUALIFIER BG")]
    public Image backgroundImage;
    public Sprite normalBG;
    public Sprite qualifiedBG;

    [Header("TEAM LOGO")]
    public Image teamLogoImage;
    public GameObject defaultTeamLogo;
}
