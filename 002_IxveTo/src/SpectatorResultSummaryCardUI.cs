/*
 * Fills one spectator leaderboard card from a match-summary entry. The name and number texts are
 * written first, then the format string decides whether the card shows the team side with its logo
 * or the player side with its avatar. The qualification flag then picks the background sprite.
 * When an image URL is present it is handed to ImageDownloader along with the target Image while a
 * loading placeholder is shown; with no URL the default picture is shown instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpectatorResultSummaryCardUI : MonoBehaviour
{
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI playerNickName;
    public TextMeshProUGUI teamNickName;
    public TextMeshProUGUI teamName;
    public TextMeshProUGUI position;
    public TextMeshProUGUI totalMatches;
    public TextMeshProUGUI points;
    public Image backgroundImage;

    /// <summary>
    /// Each image slot has four parts: a parent to toggle, the Image that receives the download, a
    /// loader object shown while a URL is fetched, and a fallback object shown when there is no
    /// URL.
    /// </summary>
    public GameObject playerAvatarParent;
    public Image playerAvatarImage;
    public GameObject playerLazyLoader;
    public GameObject defaultPlayerImage;
    public GameObject teamLogoParent;
    public Image teamLogoImage;
    public GameObject teamLazyLoader;
    public GameObject defaultTeamImage;

    /// <summary>
    /// Background sprites and label chosen by the entry's is_qualified flag.
    /// </summary>
    public Sprite qualifiedSprite;
    public Sprite notQualifiedSprite;
    public TextMeshProUGUI qualifiedText;


    public void SetData(GameData.SpectatorMatchSummaryLeaderboard data, string formatType)
    {
        Debug.Log("Player: " + data.player_name + " Points: " + data.points);

        playerName.text = data.player_name;
        teamName.text = data.team_name;
        playerNickName.text = data.player_nick_name;
        teamNickName.text = data.team_nick_name;

        points.text = data.points.ToString();
        position.text = data.rank.ToString();
        totalMatches.text = data.total_matches.ToString();

        // Only "team" and "solo" are matched, and the match is case-sensitive. Any other value,
        // such as "Team", leaves the name labels and image parents in whatever active state the
        // prefab or an earlier call left them, though their texts are already set above.
        if (formatType == "team")
        {
            Debug.Log("formatType1" + formatType);
            teamName.gameObject.SetActive(true);
            teamNickName.gameObject.SetActive(true);
            teamName.text = data.team_name;
            teamNickName.text = data.team_nick_name;
            playerAvatarParent.SetActive(false);
            teamLogoParent.SetActive(true);
            // A null or empty logo URL skips the download and shows the default team image instead
            // of the loader.
            if (!string.IsNullOrEmpty(data.team_logo))
            {
                teamLazyLoader.SetActive(true);
                defaultTeamImage.SetActive(false);
                ImageDownloader.Instance.DownloadImage(data.team_logo, teamLogoImage);
            }
            else
            {
                teamLazyLoader.SetActive(false);
                defaultTeamImage.SetActive(true);
            }

            playerName.gameObject.SetActive(false);
            playerNickName.gameObject.SetActive(false);
        }
        else if (formatType == "solo")
        {
            Debug.Log("formatType2" + formatType);
            playerName.gameObject.SetActive(true);
            playerNickName.gameObject.SetActive(true);
            playerName.text = data.player_name;
            playerNickName.text = data.player_nick_name;
            playerAvatarParent.SetActive(true);
            teamLogoParent.SetActive(false);
            if (!string.IsNullOrEmpty(data.player_avatar))
            {
                playerLazyLoader.SetActive(true);
                defaultPlayerImage.SetActive(false);
                ImageDownloader.Instance.DownloadImage(data.player_avatar, playerAvatarImage);
            }
            else
            {
                playerLazyLoader.SetActive(false);
                defaultPlayerImage.SetActive(true);
            }

            teamName.gameObject.SetActive(false);
            teamNickName.gameObject.SetActive(false);
        }

        // Qualification does not depend on the format: both branches set the background sprite and
        // toggle the qualified label.
        if (data.is_qualified)
        {
            Debug.Log("is_qualified1" + data.is_qualified);
            qualifiedText.gameObject.SetActive(true);
            backgroundImage.sprite = qualifiedSprite;
        }
        else
        {
            Debug.Log("is_qualified2" + data.is_qualified);
            qualifiedText.gameObject.SetActive(false);
            backgroundImage.sprite = notQualifiedSprite;
        }

        Debug.Log("rank" + data.rank);
        Debug.Log("total_matches" + data.total_matches);
        Debug.Log("points" + data.points);
        Debug.Log("playerName" + data.player_name);
        Debug.Log("teamName" + data.team_name);
        Debug.Log("teamnickName" + data.team_nick_name);
        Debug.Log("playernickName" + data.player_nick_name);
    }
}
