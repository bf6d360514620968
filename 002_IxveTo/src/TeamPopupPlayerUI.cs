/*
 * Holds Inspector references for one player row in a team popup: name, state, country, role,
 * location icon, avatar and button, with no logic.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeamPopupPlayerUI : MonoBehaviour
{
    [Header("PLAYER INFO")]
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI stateText;
    public TextMeshProUGUI countryText;

    public TextMeshProUGUI roleText;

    public GameObject locationIcon;

    [Header("AVATAR")]
    public Image avatarImage;

    public GameObject defaultAvatar;

    public Button button;
}
