/*
 * Displays the current user's recent tournament results as a scrolling list. OnEnable requests the
 * listing from RecentRacerListingAPI. InitializeRecentRacerlistData then rebuilds the list from
 * GameData.Instance.recentRacersListingResponse, filling each prefab row through fixed child
 * indices and wiring its button to open that tournament's result screen. Race times go through
 * RaceTimeFormatter, and creation times are shown five and a half hours ahead of UTC.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class RecentRacersListingUIScript : MonoBehaviour
{
    public GameObject recentRacerListPrefab;
    public RectTransform recentRacerRectTransform;
    public GameObject noDataObject;
    public GameObject loadingScreen;

    void OnEnable()
    {
        // GameSessionManager.Instance must exist here. The request is skipped without a message if
        // the API object is missing.
        string userid = GameSessionManager.Instance.userID;
        if (RecentRacerListingAPI.Instance != null)
        {
            RecentRacerListingAPI.Instance.APIForRecentRacerListingAPI(userid);
        }
    }
    public void CloseBtnClick()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.recentRacersHistoryScreen);

    }
    void OpenTournamentViewInfo(string tournamentId)
    {
        // Empty ids are logged and ignored, so the popup stays open.
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }
        GameSessionManager.Instance.tournamentID = tournamentId;

        // Set provenance and close the Recent Racers popup before opening the results,
        // so the popup is not left beneath the result screen.
        GameSessionManager.Instance.viewResultNavigationSource = "Profile";
        CloseBtnClick();

        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
    }
    public void InitializeRecentRacerlistData()
    {
        // Existing rows are destroyed, walking back from the last child, before new rows are
        // created.
        for (int i = recentRacerRectTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(recentRacerRectTransform.GetChild(i).gameObject);
        }

        GameData.RecentRacersListingResponse response = GameData.Instance.recentRacersListingResponse;

        // A missing response or an empty data list shows the no-data object and hides the loading
        // screen.
        if (response is null)
        {
            noDataObject.SetActive(true);
            loadingScreen.SetActive(false);
            return;
        }
        if (response.data is null || response.data.Count == 0)
        {
            noDataObject.SetActive(true);
            loadingScreen.SetActive(false);
            return;
        }
        noDataObject.SetActive(false);

        for (int i = 0; i < response.data.Count; i++)
        {
            GameObject item = Instantiate(recentRacerListPrefab, recentRacerRectTransform);

            // Rank and points are shown only when present and above zero; null, zero or negative
            // values display as --.
            if (response.data[i].rank.HasValue && response.data[i].rank.Value > 0)
            {
                // These index paths follow the prefab layout. Child 4 holds the text block, whose
                // child 2 holds rank, points and fastest lap at its children 0, 2 and 4. Child 3
                // holds the track image.
                item.transform.GetChild(4).GetChild(2).GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text =
                    response.data[i].rank.Value.ToString();
            }
            else
            {
                item.transform.GetChild(4).GetChild(2).GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text = "--";
            }

            if (response.data[i].points.HasValue && response.data[i].points.Value > 0)
            {
                item.transform.GetChild(4).GetChild(2).GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>().text =
                    response.data[i].points.Value.ToString();
            }
            else
            {
                item.transform.GetChild(4).GetChild(2).GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>().text = "--";
            }

            if (!string.IsNullOrEmpty(response.data[i].fastest_lap))
            {
                item.transform.transform.GetChild(4).GetChild(2).GetChild(4).GetChild(1).GetComponent<TextMeshProUGUI>().text =
                    FormatTimeWithMilliseconds(response.data[i].fastest_lap);
            }
            else
            {
                item.transform.transform.GetChild(4).GetChild(2).GetChild(4).GetChild(1).GetComponent<TextMeshProUGUI>().text = "--";
            }

            item.transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text =
            response.data[i].tournament_name;
            item.transform.GetChild(4).GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().text =
                ConvertUtcToIST(response.data[i].created_at);

            Image tournamentImage = item.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>();
            if (!string.IsNullOrEmpty(response.data[i].track_image) && tournamentImage != null)
            {
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(response.data[i].track_image, tournamentImage, null);
                }
            }
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            // Copied into a per-iteration local so that each button's lambda opens its own
            // tournament rather than reading the shared loop index.
            string tournamentId = response.data[i].tournament_id;
            Debug.Log("Tournament id" + tournamentId);
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                OpenTournamentViewInfo(tournamentId);
            });

        }
        loadingScreen.SetActive(false);
    }


    public static string FormatTimeWithMilliseconds(string secondsString)
    {
        // The second argument is the fallback text passed to RaceTimeFormatter.
        return RaceTimeFormatter.ToMmSsFff(secondsString, "00:00.000");
    }

    private string ConvertUtcToIST(string utcDateTime)
    {
        // Parse the UTC time
        DateTime utcTime;
        // Strings without an offset are read as UTC, and strings with one are converted to UTC.
        // Adding 5.5 hours then turns 18:30 UTC into 12:00 AM of the next day. Input that cannot
        // be parsed returns --.
        if (DateTime.TryParse(utcDateTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out utcTime))
        {
            DateTime istTime = utcTime.AddHours(5.5);

            // Define your format
            string formatted = istTime.ToString("dd MMMM yyyy h:mm tt", CultureInfo.InvariantCulture);

            return formatted;
        }

        return "--";
    }
}
