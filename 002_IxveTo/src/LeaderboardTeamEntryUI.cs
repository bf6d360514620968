/*
 * Holds inspector-assigned references for one leaderboard team row: text fields for rank, name,
 * points, matches and medal counts, plus images and GameObjects. The class has no logic of its
 * own, so other code sets these public fields directly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardTeamEntryUI : MonoBehaviour
{
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI matchesText;
    public TextMeshProUGUI cleanRaceText;
    public TextMeshProUGUI goldText;
    public TextMeshProUGUI silverText;
    public TextMeshProUGUI bronzeText;
    public Image backgroundImage;
    public Image rankImage;

    public Image playerAvatar;

    /// <summary>
    /// Alternative sprites that can be swapped into the background and rank images.
    /// </summary>
    public Sprite firstPlaceBG;
    public Sprite normalBG;
    
    public Sprite firstRank;
    public Sprite secondRank;
    public Sprite thirdRank;

    public GameObject rankImageObject;
    public GameObject rankTextObject;
    public GameObject youImage;
    
}
