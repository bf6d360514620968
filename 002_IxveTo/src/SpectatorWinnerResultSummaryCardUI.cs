/*
 * Fills a podium-style card for a top finisher in a spectator match summary. Texts are set first,
 * and the format string then shows either the team side with its logo or the player side with its
 * avatar. The entry's rank picks the background and label: rank 1 gets the winner sprite and text,
 * and rank 2 gets the runner sprite and text. Images are fetched through ImageDownloader when a
 * URL exists; otherwise the default picture is shown. No position text is written on this card.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpectatorWinnerResultSummaryCardUI : MonoBehaviour
{
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI playerNickName;
    public TextMeshProUGUI teamName;
    public TextMeshProUGUI teamNickName;
    public TextMeshProUGUI totalMatches;
    public TextMeshProUGUI points;
    public Image backgroundImage;


    public GameObject playerAvatarParent;
    public Image playerAvatarImage;
    public GameObject playerLazyLoader;
    public GameObject defaultPlayerImage;
    public GameObject teamLogoParent;
    public Image teamLogoImage;
    public GameObject teamLazyLoader;
    public GameObject defaultTeamImage;

    /// <summary>
    /// Sprites and labels for the first two ranks; the two labels are optional and are null-checked
    /// before use.
    /// </summary>
    public Sprite winnerSprite;
    public Sprite runnerSprite;
    public TextMeshProUGUI winnerText;
    public TextMeshProUGUI runnerText;
    public void SetWinnerData(GameData.SpectatorMatchSummaryLeaderboard data, string formatType)
    {
        Debug.Log("Player: " + data.player_name + " Points: " + data.points);

        teamName.text = data.team_name;
        teamNickName.text = data.team_nick_name;
        playerName.text = data.player_name;
        playerNickName.text = data.player_nick_name;
        totalMatches.text = data.total_matches.ToString();
        points.text = data.points.ToString();

        // Only the exact strings "team" and "solo" change visibility; any other value keeps the
        // active states left by the prefab or a previous call.
        if (formatType == "team")
        {
            Debug.Log("formatType1" + formatType);
            teamName.gameObject.SetActive(true);
            teamNickName.gameObject.SetActive(true);
            playerAvatarParent.SetActive(false);
            teamLogoParent.SetActive(true);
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
            playerAvatarParent.SetActive(true);
            teamLogoParent.SetActive(false);
            // With an avatar URL, the loader is shown and the default hidden while ImageDownloader
            // fills playerAvatarImage; with none, the default avatar appears.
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


        // For any rank other than 1 or 2, both labels are hidden but backgroundImage.sprite is not
        // assigned, so the card keeps the sprite it already had.
        if (data.rank == 1)
        {
            Debug.Log("?? Winner");

            backgroundImage.sprite = winnerSprite;
            if (winnerText != null) winnerText.gameObject.SetActive(true);
            if (runnerText != null) runnerText.gameObject.SetActive(false);
        }
        else if (data.rank == 2)
        {
            Debug.Log("?? Runner");

            backgroundImage.sprite = runnerSprite;
            if (runnerText != null) runnerText.gameObject.SetActive(true);
            if (winnerText != null) winnerText.gameObject.SetActive(false);
        }
        else
        {
            if (winnerText != null) winnerText.gameObject.SetActive(false);
            if (runnerText != null) runnerText.gameObject.SetActive(false);
        }

        Debug.Log("total_matches" + data.total_matches);
        Debug.Log("points" + data.points);
    }
}
