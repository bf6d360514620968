/*
 * Holds the UI references for one winner or participant row and sends clicks to profile screens.
 * SetProfileData stores the user and team IDs and rewires the profile button. That button opens
 * the user's own profile when the ID matches the session user, and otherwise opens the
 * other-player profile.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentWinnerItemUI : MonoBehaviour
{
    [Header("Heading")]
    public TMP_Text headingText;

    [Header("Profile")]
    public Image profileImage;

    [Header("Details")]
    public TMP_Text playerNameText;
    public TMP_Text teamNameText;
    public TMP_Text prizeText;
    public TextMeshProUGUI descriptionText;

    [Header("Winner Medal")]
    public Image medalImage;
    public TMP_Text medalRankText;

    [Header("Trophy Counts")]
    public TMP_Text goldCountText;
    public TMP_Text silverCountText;
    public TMP_Text bronzeCountText;
    /// <summary>
    /// userId and teamId are set only by SetProfileData; until then both are null and the click
    /// handlers do nothing.
    /// </summary>
    private string userId;
    private string teamId;
    private Button btn;
    public Button profileButton;
    public TMP_FontAsset notoSansFont;

    void Awake()
    {
    }

    public void SetProfileData(string uid, string tid)
    {
        userId = uid;
        teamId = tid;
        // Clearing listeners first stops repeated SetProfileData calls from stacking handlers. The
        // lambda reads the userId field when clicked, so it uses the latest stored ID.
        profileButton.onClick.RemoveAllListeners();
        profileButton.onClick.AddListener(() => { OnPlayerParticipantClicked(userId); });
    }

    public void OnPlayerParticipantClicked(string userId)
    {
        // An empty ID logs an error. Whitespace-only IDs and "TBD" in any case are skipped with a
        // plain log.
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }
        if (string.IsNullOrWhiteSpace(userId) || userId.Trim().Equals("TBD", StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("Other Profile userId is invalid. Navigation skipped.");
            return;
        }

        // Comparing with the session user ID picks the own-profile screen. For any other ID,
        // otherPlayerProfileId is set first so that screen knows whom to show.
        if (GameSessionManager.Instance.userID == userId)
        {
            //Show own player profile screen
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
        }
        else
        {
            //Show other player profile screen
            GameSessionManager.Instance.otherPlayerProfileId = userId;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
        }
    }
    public void OnClickWinnerCard()
    {
        Debug.Log("Winner Card Clicked");
        // Any non-empty team ID blocks navigation, so this card opens a profile only for solo
        // entries. It always uses the other-player screen, even for the user's own ID.
        if (!string.IsNullOrEmpty(teamId)) return;
        if (string.IsNullOrEmpty(userId)) return;
        GameSessionManager.Instance.otherPlayerProfileId = userId;
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }
}
