/*
 * Fills one recent-race history row from a RecentMatchData record: tournament and track names,
 * points, a local date and 12-hour time from created_at, a coloured rank label with its badge
 * object, and a downloaded track image. Missing names show "-" and missing points show "0".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecentRaceHistoryItem : MonoBehaviour
{
    [Header("UI")]
    public Image trackImage;
    public TMP_Text trackNameText;
    public TMP_Text trackDescriptionText;
    public TMP_Text dateText;
    public TMP_Text positionText;

    /// <summary>
    /// Text tints for ranks 1 to 3; every other rank uses white.
    /// </summary>
    readonly Color goldColor = new Color32(252, 184, 4, 255);
    readonly Color silverColor = new Color32(192, 192, 192, 255);
    readonly Color bronzeColor = new Color32(205, 127, 50, 255);

    public TMP_Text pointsText;

    public GameObject winObject;
    public GameObject podiumObject;
    public GameObject emptyObject;

    /// <summary>
    /// All three badge objects are hidden first so exactly one ends up active whatever the row
    /// showed before. Rank 4 shows "#4" in white with the empty badge; a missing rank arrives as 0
    /// and shows "#0".
    /// </summary>
    void SetRank(int rank)
    {
        winObject.SetActive(false);
        podiumObject.SetActive(false);
        emptyObject.SetActive(false);

        switch (rank)
        {
            case 1:
                positionText.text = "1ST";
                positionText.color = goldColor;
                winObject.SetActive(true);
                break;
            case 2:
                positionText.text = "2ND";
                positionText.color = silverColor;
                podiumObject.SetActive(true);
                break;
            case 3:
                positionText.text = "3RD";
                positionText.color = bronzeColor;
                podiumObject.SetActive(true);
                break;

            default:
                positionText.text = $"#{rank}";
                positionText.color = Color.white;
                emptyObject.SetActive(true);
                break;
        }
    }
    public TMP_Text timeText;

    public void Setup(GameData.RecentMatchData data)
    {
        Debug.Log($"Track: {data.track_name}");
        Debug.Log($"Rank: {data.rank}");
        Debug.Log($"Points: {data.points}");

        trackNameText.text = data.tournament_name ?? "-";
        trackDescriptionText.text = data.track_name ?? "-";
        pointsText.text = data.points?.ToString() ?? "0";

        dateText.text = FormatDate(data.created_at);
        timeText.text = FormatTime(data.created_at);
        SetRank(data.rank.GetValueOrDefault());

        Debug.Log($"Track UI: {trackNameText.text}");
        Debug.Log($"Position UI: {positionText.text}");
        Debug.Log($"Points UI: {pointsText.text}");

        if (!string.IsNullOrEmpty(data.track_image))
            ImageDownloader.Instance.DownloadImage(data.track_image, trackImage);
    }

    string FormatDate(string dateString)
    {
        if (string.IsNullOrWhiteSpace(dateString))
            return "-";

        DateTimeOffset dto;
        // AssumeUniversal treats a timestamp without an offset as UTC, and ToLocalTime shifts it
        // to the device's time zone, so the shown day can differ from the stored one near
        // midnight.
        if (DateTimeOffset.TryParse(
                dateString,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal,
                out dto))
        {
            return dto.ToLocalTime().ToString("dd MMM yyyy");
        }

        Debug.LogError($"Failed to parse date: {dateString}");
        return "-";
    }
    /// <summary>
    /// Parses the same way as FormatDate, but a failed parse returns "-" without logging.
    /// </summary>
    string FormatTime(string dateString)
    {
        if (string.IsNullOrWhiteSpace(dateString))
            return "-";

        if (DateTimeOffset.TryParse(dateString, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var dto))
        {
            // "hh:mm tt" = 12h with AM/PM, "HH:mm" = 24h
            return dto.ToLocalTime().ToString("hh:mm tt");
        }

        return "-";
    }

}
