/*
 * Holds inspector references for one points breakdown entry: texts, a rank image, three rank
 * sprites and two rank objects. It has no logic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PointsBreakdownLeftUI : MonoBehaviour
{
    public TextMeshProUGUI positionText;
    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI rankText;
    public Image rankImage;

    public Sprite firstRank;
    public Sprite secondRank;
    public Sprite thirdRank;

    public GameObject rankImageObject;
    public GameObject rankTextObject;
}
