/*
 * Fills one row of a top race results list from a TopWinningData record by writing its tournament
 * name, points, rank and end date into four text fields. Setup writes the rank as a plain number,
 * and SetRank then colours it gold, silver or bronze for ranks 1 to 3. Any other rank is rewritten
 * with a leading "#" in white. FormatDate shows the end date as day, short month and year, or "-"
 * when it is blank or can't be parsed.
 */
using static GameData;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TopRaceResultItem : MonoBehaviour
{
    public TMP_Text tournamentNameText;
    public TMP_Text positionText;
    public TMP_Text pointsText;
    public TMP_Text dateText;
    public Sprite goldSprite;
    public Sprite silverSprite;
    public Sprite bronzeSprite;

    // RGBA 252,184,4,255
    private readonly Color goldColor = new Color32(252, 184, 4, 255);
    // RGBA 192,192,192,255
    private readonly Color silverColor = new Color32(192, 192, 192, 255);
    // RGBA 205,127,50,255
    private readonly Color bronzeColor = new Color32(205, 127, 50, 255);
    // For positions > 3
    private readonly Color defaultColor = Color.white;


    public void Setup(TopWinningData data)
    {
        Debug.Log($"Tournament: {data.tournament_name}");
        Debug.Log($"End Date: {data.end_date}");
        tournamentNameText.text = data.tournament_name;

        pointsText.text = string.Format("{0}", data.points);


        positionText.text = string.Format("{0}", data.user_rank);
        // This must run after the rank text is set, because the default case overwrites it: rank 7
        // becomes "#7", while rank 2 stays "2" in silver.
        SetRank(data.user_rank);

        Debug.Log($"Formatted Date: '{FormatDate(data.end_date)}'");

        dateText.text = FormatDate(data.end_date);
    }

    private void SetRank(int rank)
    {
        positionText.gameObject.SetActive(true);

        switch (rank)
        {
            case 1:
                positionText.gameObject.SetActive(true);
                positionText.color = goldColor;
                break;
          case 2:
                positionText.gameObject.SetActive(true);
                positionText.color = silverColor;
                break;
           case 3:
                positionText.gameObject.SetActive(true);
                positionText.color = bronzeColor;
                break;

            default:
                // Zero and negative ranks also land here, so 0 shows as "#0".
                positionText.text = string.Format("#{0}", rank);
                positionText.color = defaultColor;
                positionText.gameObject.SetActive(true);
                break;
        }
    }

    private string FormatDate(string dateString)
    {


        if (string.IsNullOrWhiteSpace(dateString))
        {
            return "-";
        }
        // Try parsing the date using InvariantCulture without strict style requirements
        if (DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
        {
            return parsedDate.ToString("dd MMM yyyy");
        }

        // Unparseable text is logged and then gets the same "-" as blank input.
        Debug.LogError("Failed to parse date: " + dateString);
        return "-";
    }



}
