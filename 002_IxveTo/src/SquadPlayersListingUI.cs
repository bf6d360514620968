/*
 * Holds inspector references for one squad player row: name, state and country texts, an avatar
 * image, two default avatar objects and a selection button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SquadPlayersListingUI : MonoBehaviour
{
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI stateText;
    public TextMeshProUGUI countryText;
    public Image avatarImage;
    public GameObject defaultPlayerAvatar;
    public GameObject defaultTeamAvatar;

    public Button button;//for squad team change selection
}
