/*
 * Fills one racer row in a stage-wise standings list from the values passed to SetData. These are
 * name, position, total points, a completed-count label worded by stage type, and a best lap time
 * formatted through RaceTimeFormatter. The row is highlighted when the given user id equals the
 * current user's id, and it shows either a downloaded profile picture or a default placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StageWiseRacerListItemUI : MonoBehaviour
{
    public GameObject playerProfileImage;
    public GameObject defaultPlayerProfileImage;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI playerPositionText;
    public TextMeshProUGUI playerPointsText;
    public TextMeshProUGUI bestLapText;
    public TextMeshProUGUI matchCountText;
    public Image selectedPlayerImage;


    public void SetData(string userId, string playerName, int? playerPosition, int? totalPoints, string profileImage, string currentUserId,float? bestLapTime , int? completedCountMatch, int? totalCountMatch, string stageType)
    {
          if (matchCountText != null)
        {
            string stageTypeLower = "";
            // The label uses the singular only when the total is exactly 1. An unrecognized stage
            // type blanks the label, and null counts print as 0.
            if (stageType == "time_trial")
            {
                stageTypeLower = totalCountMatch == 1 ? "Completed Attempt: " : "Completed Attempts: ";
            }
            else if (stageType == "window")
            {
                stageTypeLower = totalCountMatch == 1 ? "Completed Round: " : "Completed Rounds: ";
            }
            else if (stageType == "knockout" || stageType == "group")
            {
                stageTypeLower = totalCountMatch == 1 ? "Completed Match: " : "Completed Matches: ";
            }

            if (!string.IsNullOrEmpty(stageTypeLower))
            {
                matchCountText.text = stageTypeLower + (completedCountMatch ?? 0)+ " / " + (totalCountMatch ?? 0);
            }
            else
            {
                matchCountText.text = "";
            }
            
        }

         
        playerNameText.text = playerName;
        playerPositionText.text = playerPosition.HasValue ? "#" + playerPosition.Value : "#0";
        // A null totalPoints converts to an empty string, so the text reads " pts".
        playerPointsText.text = totalPoints.ToString() + " pts";

        if (bestLapText != null)
        {
            if (bestLapTime != null)
            {
                 // The float is passed on in its default string form. FormatLapTimes hands it to
                 // RaceTimeFormatter with "--" as the second argument.
                 bestLapText.text = "Best Lap: " +FormatLapTimes(bestLapTime.ToString());
            }
            else
            {
                bestLapText.text = "";
            }
        }

        if(selectedPlayerImage!=null)
        {
             // Unlike the rounds list, the ids here are compared without trimming, so a whitespace
             // difference leaves the highlight off.
             selectedPlayerImage.enabled = userId == currentUserId;
        }
        if (!string.IsNullOrEmpty(profileImage))
        {
            
            //set profile image bactive
            playerProfileImage.SetActive(true);
            defaultPlayerProfileImage.SetActive(false);
            Image image = playerProfileImage.GetComponent<Image>();
            // Without the downloader singleton, the profile object is shown but no download is
            // requested.
            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    profileImage,
                    image);
            }
        }
        else
        {
            //set default profile image active
            playerProfileImage.SetActive(false);
            defaultPlayerProfileImage.SetActive(true);
        }
    }

    private string FormatLapTimes(string lapTime)
    {
        return RaceTimeFormatter.ToMmSsFff(lapTime, "--");
    }
}
