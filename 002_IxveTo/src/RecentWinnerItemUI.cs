using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Controls the UI for a single recent tournament winner card.
/// Attach this script to the recent-team card prefab.
/// </summary>
public class RecentWinnerItemUI : MonoBehaviour
{
    /// <summary>
    /// Holds only references to the card's UI parts; other scripts fill them in.
    /// </summary>
    public Image profileImage;         // Winner's profile picture (or team logo)
    public Image medalImage;
    public TMP_Text titleText;         // "Individual Winner" / "Team Winner"
    public TMP_Text playerNameText;    // Winner's name
    public TMP_Text teamNameText;      // Team name
    public TMP_Text tournamentNameText;
    public TMP_Text prizeText;         // Cash/voucher + points
    public TextMeshProUGUI descriptionText; // "Awarded for Fastest Lap...."
    public Button profileButton;       // Navigate to profile
}
