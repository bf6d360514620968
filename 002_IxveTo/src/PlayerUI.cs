/*
 * Holds inspector references for one player result row: rank, name, team, score, car and time
 * texts, three images and three rank sprites. It has no logic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    public TextMeshProUGUI rankTxt;
    public TextMeshProUGUI playerNameTxt;
    public TextMeshProUGUI teamNameTxt;
    public TextMeshProUGUI scoreTxt;
    public TextMeshProUGUI carNameTxt;
    public TextMeshProUGUI carYearTxt;
    public TextMeshProUGUI timeTxt;

    public Image avatarImage;
    public Image carImage;
    public Image rankImage;

    public Sprite firstRank;
    public Sprite secondRank;
    public Sprite thirdRank;
}
