/*
 * Runs a popup that lists the user's recent tournament results. OnViewAllClicked checks the
 * connection, opens the popup, shows the loader and requests data for GameSessionManager's user id
 * through TopRaceResultsListingAPI. TopRaceResultsAPICallBackSuccess then reads the response from
 * GameData and builds one cell per entry. Clicking a cell stores the tournament id and a
 * navigation source in GameSessionManager, closes the popup and pushes the view result screen.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TopRaceResultsUIScript : MonoBehaviour
{
    [Header("Popup")]
    public GameObject listingPopupParent;

    [Header("Listing")]
    public Transform contentParent;

    [Header("Prefab")]
    public GameObject topRaceResultPrefab;

    [Header("Loading")]
    public GameObject loadingScreen;

    [Header("No Data")]
    public GameObject noDataObject;

    [Header("Buttons")]
    public Button closeButton;

    /// <summary>
    /// The close button's listeners are reset before adding, so it holds only ClosePopup.
    /// </summary>
    void Start()
    {
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(ClosePopup);
        }
    }

    /// <summary>
    /// The guard receives this method as its callback. When the guard returns false, the popup is
    /// not opened here.
    /// </summary>
    public void OnViewAllClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnViewAllClicked))
        {
            return;
        }

        Debug.Log("OnViewAllClicked");
        if (listingPopupParent != null)
        {
            listingPopupParent.SetActive(true);
        }

        ShowTableLoader();

        // On both early returns the popup stays open with an empty list and no no-data object,
        // because ShowTableLoader turned that object off.
        if (TopRaceResultsListingAPI.Instance == null)
        {
            Debug.LogError("TopRaceResultsListingAPI Instance NULL");
            HideTableLoader();
            return;
        }

        if (GameSessionManager.Instance == null || string.IsNullOrEmpty(GameSessionManager.Instance.userID))
        {
            Debug.LogError("User ID NULL");
            HideTableLoader();
            return;
        }

        TopRaceResultsListingAPI.Instance.APITopRaceResultsListing(GameSessionManager.Instance.userID);
    }

    public void TopRaceResultsAPICallBackSuccess()
    {
        LoadTopRaceResultsFromGameData();
    }

    /// <summary>
    /// Clears the cells again before building, so a repeated callback does not duplicate rows. A
    /// null response, a null list and zero entries all end in the no-data state with the loader
    /// hidden.
    /// </summary>
    void LoadTopRaceResultsFromGameData()
    {
        ClearResults();

        GameData.RecentPlayerTournamentResponse response = GameData.Instance.recentPlayerTournamentResponse;

        if (response == null || response.data == null || response.data.Count == 0)
        {
            Debug.Log("NO TOP RACE RESULTS FOUND");

            if (noDataObject != null)
            {
                noDataObject.SetActive(true);
            }

            HideTableLoader();
            return;
        }

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }

        for (int i = 0; i < response.data.Count; i++)
        {
            CreateResultCell(response.data[i]);
        }

        HideTableLoader();
    }

    void CreateResultCell(GameData.RecentPlayerTournamentData item)
    {
        GameObject cell = Instantiate(topRaceResultPrefab, contentParent, false);
        cell.SetActive(true);

        // Elements are found by name under "BG", or under the cell root when there is none. The ?.
        // lookups give null for missing children, and each null element is skipped below.
        Transform bg = FindDeepChild(cell.transform, "BG");
        if (bg == null)
        {
            bg = cell.transform;
        }

        Image bannerImage = FindDeepChild(bg, "Banner")?.GetComponent<Image>();
        Image logoImage = FindDeepChild(bg, "LogoImage")?.GetComponent<Image>();
        GameObject noLogoImage = FindDeepChild(bg, "NoLogo")?.gameObject;

        TextMeshProUGUI tournamentNameText = FindDeepChild(bg, "TournamentName")?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI typeText = FindDeepChild(bg, "Type")?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI startDateText = FindDeepChild(bg, "StartDateTimeText")?.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI endDateText = FindDeepChild(bg, "EndDateTimeText")?.GetComponent<TextMeshProUGUI>();

        // Each stat group's display text comes from GetChildValueText on the group found by name.
        TextMeshProUGUI rankValueText = FindDeepChild(bg, "Rank") != null ? GetChildValueText(FindDeepChild(bg, "Rank")) : null;
        TextMeshProUGUI goldValueText = FindDeepChild(bg, "Gold") != null ? GetChildValueText(FindDeepChild(bg, "Gold")) : null;
        TextMeshProUGUI silverValueText = FindDeepChild(bg, "Silver") != null ? GetChildValueText(FindDeepChild(bg, "Silver")) : null;
        TextMeshProUGUI bronzeValueText = FindDeepChild(bg, "Bronze") != null ? GetChildValueText(FindDeepChild(bg, "Bronze")) : null;
        TextMeshProUGUI pointsValueText = FindDeepChild(bg, "Points") != null ? GetChildValueText(FindDeepChild(bg, "Points")) : null;

        if (tournamentNameText != null)
        {
            tournamentNameText.text = string.IsNullOrEmpty(item.tournament_name) ? "-" : item.tournament_name;
        }

        if (typeText != null)
        {
            // Underscores become spaces before FormatText capitalises each word, so
            // "SINGLE_ELIMINATION" becomes "Single Elimination".
            typeText.text = string.IsNullOrEmpty(item.format_type) ? "-" : FormatText(item.format_type.Replace("_", " "));
        }

        if (startDateText != null)
        {
            startDateText.text = FormatDate(item.start_date);
        }

        if (endDateText != null)
        {
            endDateText.text = FormatDate(item.end_date);
        }

        if (rankValueText != null)
        {
            // Ranks above zero show with a hash, so 3 gives "#3". Zero or a negative rank shows
            // "-".
            rankValueText.text = (item.user_rank > 0) ? "#" + item.user_rank.ToString() : "-";
        }

        if (goldValueText != null)
        {
            goldValueText.text = item.no_of_gold.ToString();
        }

        if (silverValueText != null)
        {
            silverValueText.text = item.no_of_silver.ToString();
        }

        if (bronzeValueText != null)
        {
            bronzeValueText.text = item.no_of_bronze.ToString();
        }

        if (pointsValueText != null)
        {
            pointsValueText.text = item.points.ToString();
        }

        // The single tournament_logo URL feeds both the banner and the logo image. With a URL,
        // both are shown, NoLogo is hidden, and each image downloads only when ImageDownloader
        // exists. Without a URL, both are hidden and the NoLogo placeholder is shown.
        if (!string.IsNullOrEmpty(item.tournament_logo))
        {
            if (bannerImage != null)
            {
                bannerImage.gameObject.SetActive(true);
            }

            if (logoImage != null)
            {
                logoImage.gameObject.SetActive(true);
            }

            if (noLogoImage != null)
            {
                noLogoImage.SetActive(false);
            }

            if (ImageDownloader.Instance != null)
            {
                if (bannerImage != null)
                {
                    ImageDownloader.Instance.DownloadImage(item.tournament_logo, bannerImage);
                }

                if (logoImage != null)
                {
                    ImageDownloader.Instance.DownloadImage(item.tournament_logo, logoImage);
                }
            }
        }
        else
        {
            if (bannerImage != null)
            {
                bannerImage.gameObject.SetActive(false);
            }

            if (logoImage != null)
            {
                logoImage.gameObject.SetActive(false);
            }

            if (noLogoImage != null)
            {
                noLogoImage.SetActive(true);
            }
        }

        // The whole BG object, or the cell root when there is no BG, becomes the click target.
        AddTournamentClick(bg, item.tournament_id);
    }

    /// <summary>
    /// Reuses or adds a Button and replaces its listeners, so each cell opens only its own captured
    /// tournamentId.
    /// </summary>
    void AddTournamentClick(Transform target, string tournamentId)
    {
        if (target == null)
        {
            return;
        }

        Button btn = target.GetComponent<Button>();
        if (btn == null)
        {
            btn = target.gameObject.AddComponent<Button>();
        }

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            OpenTournamentViewInfo(tournamentId);
        });
    }

    /// <summary>
    /// The session values are set before ClosePopup and the push, so the next screen can read them.
    /// An empty id is logged and leaves the popup open.
    /// </summary>
    void OpenTournamentViewInfo(string tournamentId)
    {
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }

        GameSessionManager.Instance.tournamentID = tournamentId;
        GameSessionManager.Instance.viewResultNavigationSource = "Profile";

        ClosePopup();

        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
    }

    /// <summary>
    /// Besides clearing the cells, it hides the content parent while the loader is visible.
    /// HideTableLoader shows it again.
    /// </summary>
    public void ShowTableLoader()
    {
        ClearResults();

        if (contentParent != null)
        {
            contentParent.gameObject.SetActive(false);
        }

        if (loadingScreen != null)
        {
            loadingScreen.SetActive(true);
        }

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }
    }

    public void HideTableLoader()
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(false);
        }

        if (contentParent != null)
        {
            contentParent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Removes cells from the last index down. Destroy completes at the end of the frame.
    /// </summary>
    void ClearResults()
    {
        if (contentParent == null)
        {
            return;
        }

        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(contentParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Returns the first text named "Value" under parent, inactive ones included. Otherwise it
    /// returns the second text in hierarchy order, or null when there are fewer than two.
    /// </summary>
    TextMeshProUGUI GetChildValueText(Transform parent)
    {
        if (parent == null)
        {
            return null;
        }

        TextMeshProUGUI[] texts = parent.GetComponentsInChildren<TextMeshProUGUI>(true);

        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i].gameObject.name == "Value")
            {
                return texts[i];
            }
        }

        if (texts.Length > 1)
        {
            return texts[1];
        }

        return null;
    }

    /// <summary>
    /// Depth-first search: each child is checked, then its subtree, before the next sibling. The
    /// first match wins, and parent itself is never compared.
    /// </summary>
    Transform FindDeepChild(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }

        foreach (Transform child in parent)
        {
            if (child.name == childName)
            {
                return child;
            }

            Transform found = FindDeepChild(child, childName);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Gives "-" for empty or unparseable input. Otherwise it parses with the invariant culture,
    /// converts to device local time and formats as a two-digit day, a current-culture month
    /// abbreviation and a four-digit year.
    /// </summary>
    string FormatDate(string dateValue)
    {
        if (string.IsNullOrEmpty(dateValue))
        {
            return "-";
        }

        DateTime parsedDate;
        bool parsed = DateTime.TryParse(dateValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsedDate);

        if (!parsed)
        {
            return "-";
        }

        parsedDate = parsedDate.ToLocalTime();
        return parsedDate.ToString("dd MMM yyyy");
    }

    /// <summary>
    /// Splits on single spaces and makes each non-empty part start upper-case with the rest
    /// lower-case. Empty parts from repeated spaces stay empty, so the original spacing is kept
    /// when the parts are joined.
    /// </summary>
    string FormatText(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "-";
        }

        string[] parts = value.Split(' ');

        for (int i = 0; i < parts.Length; i++)
        {
            if (!string.IsNullOrEmpty(parts[i]))
            {
                parts[i] = char.ToUpper(parts[i][0]) + parts[i].Substring(1).ToLower();
            }
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Resets the list, the loader and the no-data object before hiding. Without a popup parent
    /// assigned, this component's own object is deactivated instead.
    /// </summary>
    public void ClosePopup()
    {
        ClearResults();

        if (loadingScreen != null)
        {
            loadingScreen.SetActive(false);
        }

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }

        if (listingPopupParent != null)
        {
            listingPopupParent.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
