/*
 * Holds the references of one player row in a round summary, which other scripts fill: background
 * sprites for the normal or qualified state, text labels, avatar images with default placeholders,
 * status chips and a profile button. It also opens another player's profile screen for a given
 * user id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundSummaryPlayerItemUI : MonoBehaviour
{
    [Header("BACKGROUND")]
    public Image backgroundImage;
    public Sprite normalBG;
    public Sprite qualifiedBG;

    [Header("PARENTS")]
    public GameObject playerDetailsParent;

    [Header("PLAYER INFO")]
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI carNameText;
    public TextMeshProUGUI carYearText;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI fastestLapText;

    [Header("IMAGES")]
    public Image playeravatarImage;
    public Image teamavatarImage;
    public Image carAvatarImage;

    [Header("DEFAULTS")]
    public GameObject playerDefaultAvatar;
    public GameObject teamDefaultAvatar;
    public GameObject defaultCarAvatar;

    [Header("STATUS CHIPS")]
    public GameObject waitingChipObject;
    public GameObject qualifiedChipObject;

    [Header("BUTTONS")]
    public Button profileButton;

    /// <summary>
    /// A null or empty id logs an error and navigates nowhere. Otherwise the id is stored in
    /// GameSessionManager before the other-player profile screen is pushed.
    /// </summary>
    public void OnOpenProfileScreen(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        GameSessionManager.Instance.otherPlayerProfileId = userId;
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }
}
