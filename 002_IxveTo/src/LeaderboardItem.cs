/*
 * Fills one leaderboard row from a rank, a name, a local-player flag and a status string. Setup
 * writes the texts and, on the local player's row, swaps the row's own background Image for a
 * highlight object. It shows at most one of the finished label or the disconnect icon, and
 * GetOrdinal supplies the suffix for the finished label.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    [Header("Basic References")]
    public TextMeshProUGUI posText;
    public TextMeshProUGUI nameText;
    public GameObject highlightPlayerImg;

    [Header("Status References")]
    public Image disconnectImage;
    public TextMeshProUGUI finishedText;

    /// <summary>
    /// LeaderboardManager reads this to find the row to scroll to.
    /// </summary>
    public bool isMe { get; private set; } = false;

    public void Setup(int rank, string playerName, bool isLocalPlayer, string status)
    {
        isMe = isLocalPlayer;

        // 1. Basic Stats
        posText.text = rank.ToString();
        nameText.text = playerName;

        // 2. Highlight the local player
        if (isLocalPlayer)
        {
            GetComponent<Image>().enabled = false;
            highlightPlayerImg.SetActive(true);
        }
        else
        {
            GetComponent<Image>().enabled = true;
            highlightPlayerImg.SetActive(false);
        }

        // Any status other than completed or disconnected hides both indicators, and missing
        // optional references are skipped.
        switch (status)
        {
            case "completed":
                if (finishedText)
                {
                    finishedText.gameObject.SetActive(true);
                    finishedText.text = rank.ToString() + GetOrdinal(rank);
                }
                if (disconnectImage)
                {
                    disconnectImage.gameObject.SetActive(false);
                }
                break;

            case "disconnected":
                if (disconnectImage)
                {
                    disconnectImage.gameObject.SetActive(true);
                }
                if (finishedText)
                {
                    finishedText.gameObject.SetActive(false);
                }
                break;

            default: // "racing"
                if (disconnectImage)
                {
                    disconnectImage.gameObject.SetActive(false);
                }
                if (finishedText)
                {
                    finishedText.gameObject.SetActive(false);
                }
                break;
        }
    }

    private string GetOrdinal(int num)
    {
        if (num <= 0) return "";

        // Numbers ending in 11, 12 or 13 take th whatever their last digit, so 112 gives th while
        // 22 gives nd. Zero and negative numbers get no suffix.
        int lastTwoDigits = num % 100;
        if (lastTwoDigits >= 11 && lastTwoDigits <= 13) return "th";

        int lastDigit = num % 10;
        switch (lastDigit)
        {
            case 1: return "st";
            case 2: return "nd";
            case 3: return "rd";
            default: return "th";
        }
    }
}
