/*
 * Fills one racer row in a rounds list from the values passed to SetData. These are name,
 * position, points, a completed-count label worded by stage type, and damage and penalty
 * percentages that are hidden for time trials. The row is highlighted when the given user id
 * matches the current user's id, after trimming both. It then shows either a downloaded profile
 * picture or a default placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RoundsRacerListItemUI : MonoBehaviour
{
    public GameObject playerProfileImage;
    public GameObject defaultPlayerProfileImage;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI playerPositionText;
    public TextMeshProUGUI playerPointsText;
    public Image selectedPlayerImage;
    public GameObject tempSelectedPlayerImage;
    public TextMeshProUGUI matchCountText;

    public TextMeshProUGUI damagePercentageText;
    public TextMeshProUGUI penaltyPercentageText;
    
    public GameObject damageObjParent;
    
    /// <summary>
    /// playerPoints is a plain int, while position, counts and percentages are nullable. A null
    /// stageType selects no label and keeps the damage block shown.
    /// </summary>
    public void SetData(string userId, string playerName, int? playerPosition, int playerPoints, string profileImage, string currentUserId, int? completedCountMatch, int? totalCountMatch, string stageType, int? damagePercent, int? penaltyPercent)
    {

        playerNameText.text = playerName;

               if (matchCountText != null)
        {
            string stageTypeLower = "";
            // The wording depends on the stage type and on whether the total is exactly 1. For
            // example, "window" with a total of 1 gives "Completed Round: ", and with a total of 3
            // gives "Completed Rounds: ". A null total takes the plural.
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

            // An unrecognized stage type leaves the prefix empty and blanks the label. Otherwise
            // null counts print as 0: completed 2 with total null gives "Completed Matches: 2 /
            // 0".
            if (!string.IsNullOrEmpty(stageTypeLower))
            {
                matchCountText.text = stageTypeLower + (completedCountMatch ?? 0)+ " / " + (totalCountMatch ?? 0);
            }
            else
            {
                matchCountText.text = "";
            }
            
        }

        // A null position shows as "#0" rather than as empty text.
        playerPositionText.text = playerPosition.HasValue ? "#" + playerPosition.Value : "#0";
        playerPointsText.text = playerPoints.ToString() + " pts";

        // Time trials hide the whole damage and penalty block. Other stage types re-enable it,
        // which matters if an earlier call had hidden it.
        if(stageType=="time_trial")
        {
            damageObjParent.SetActive(false);
        }
        else
        {
               damageObjParent.SetActive(true);
             if(damagePercentageText!=null)
            {
                 // Null, zero or negative values all show "--". A value of 15 gives "Damage (%) :
                 // 15".
                 damagePercentageText.text = (damagePercent != null && damagePercent>0) ? "Damage (%) : " + damagePercent : "Damage (%) : --";

            }

            if(penaltyPercentageText!=null)
            {
               penaltyPercentageText.text = (penaltyPercent != null && penaltyPercent>0) ? "Penalty (%) : " + penaltyPercent : "Penalty (%) : --";
            }
        }

        if(selectedPlayerImage==null)
        {
            Debug.Log("SelectPlayerImage Null");
            // When the reference is unassigned, it falls back to the first child's Image. If that
            // child has no Image, the reference stays null and the highlight step below is
            // skipped.
            selectedPlayerImage = transform.GetChild(0).GetComponent<Image>();
        }
         if(selectedPlayerImage!=null)
        {
             Debug.Log("!SelectPlayerImage Null"+currentUserId);
             Debug.Log("!SelectPlayerImage Null Another"+userId);
             Debug.Log("ImageEnable state"+selectedPlayerImage.enabled.ToString());
             // Ids are trimmed before comparing, so surrounding whitespace does not prevent a
             // match. Two null ids compare equal and also enable the highlight.
             selectedPlayerImage.enabled = userId?.Trim() == currentUserId?.Trim();
        }
        // The second highlight object follows the same trimmed comparison.
        if (userId?.Trim() == currentUserId?.Trim())
        {
            tempSelectedPlayerImage.SetActive(true);
        }
        else
        {
            tempSelectedPlayerImage.SetActive(false);
        }
        if (!string.IsNullOrEmpty(profileImage))
        {
            
            //set profile image bactive

            Image image = playerProfileImage.GetComponent<Image>();
            playerProfileImage.SetActive(true);
            defaultPlayerProfileImage.SetActive(false);
            // A download is only requested when the downloader singleton exists. Otherwise the
            // profile object is still shown with whatever sprite its Image already holds.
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
            defaultPlayerProfileImage.SetActive(true);
            playerProfileImage.SetActive(false);
        }
    }
}
