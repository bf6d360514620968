/*
 * Holds inspector-assigned references for one ranked row: its text fields, images, the first-place
 * and normal background sprites, the top-three rank sprites, and the objects that can be shown or
 * hidden. It has no methods, so anything that fills or switches these fields lives outside this
 * class.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryUI : MonoBehaviour
{
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI teamNameText;

    public GameObject playerNameObject;
    public GameObject teamNameObject;

    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI matchesText;
    public TextMeshProUGUI cleanRaceText;
    public TextMeshProUGUI goldText;
    public TextMeshProUGUI silverText;
    public TextMeshProUGUI bronzeText;

    public Image backgroundImage;
    public Image rankImage;
    public Image playerAvatar;
    public GameObject defaultPlayerImage;
    public Sprite firstPlaceBG;
    public Sprite normalBG;
    public Sprite firstRank;
    public Sprite secondRank;
    public Sprite thirdRank;
    public GameObject rankImageObject;
    public GameObject rankTextObject;
    public GameObject youImage;
}
