/*
 * Shows another player's profile. OnEnable clears the fields, puts up the loading screen and asks
 * GetProfileDetailsV2API for the id stored in GameSessionManager.Instance.otherPlayerProfileId.
 * GetProfileDetailsAPICallBack then runs LoadProfileData, which fills the screen from
 * GameData.Instance.getPlayerProfileDetails.data and starts up to three image downloads. The
 * imagesLoaded and totalImages counters link LoadProfileData to OnImageDownloaded, which swaps the
 * loading screen for the content once every started download has reported back. The button
 * handlers copy the player id, go back, open another player's profile, or request the shown
 * player's team profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OtherPlayerProfileController : MonoBehaviour
{
    [Header("Navigation Settings")]
    private const NavigationDirector.UIPopup MENU_POPUP = NavigationDirector.UIPopup.menuPopup;

    [Header("Profile UI")]
    public TMP_Text playerNameText;
    public TMP_Text playerIdText;
    public TMP_Text teamNameText;
    public TMP_Text countryText;

    public TMP_Text nickName;

    [Header("Copy Player ID")]
    public Button copyPlayerIdButton;
    public Image countryFlagImage;

    [Header("Stats")]
    public TMP_Text trophiesText;
    public TMP_Text racesPlayedText;
    public TMP_Text podiumText;
    public TMP_Text bestTimeText;
    public TMP_Text winsText;
    public TMP_Text matchesPlayedText;
    public TMP_Text cleanRacesText;
    public TMP_Text goldFinishText;
    public TMP_Text silverFinishText;
    public TMP_Text bronzeFinishText;

    [Header("Images")]
    public Image profileImage;
    public Image carImage;
    public Image driverImage;
    public Sprite defaultProfileSprite;

    [Header("Overall Stats")]
    public TMP_Text totalMatchesText;
    public TMP_Text goldText;
    public TMP_Text silverText;
    public TMP_Text bronzeText;
    public TMP_Text cleanRaceText;
    public TMP_Text cleanRacePercentageText;

    [Header("Default Sprites")]
    public Sprite defaultCarSprite;
    public Sprite defaultDriverSprite;

    public TMP_Text carNameText;
    public TMP_Text carYearText;
    public TMP_Text carDescriptionText;
    public TMP_Text driverNameText;
    public TMP_Text driverAgeText;
    public TMP_Text driverDescriptionText;

    public GameObject copyToastObject;
    public GameObject tournament1Card;
    public GameObject tournament2Card;
    public TMP_Text tournament1Name;
    public TMP_Text tournament1Date;
    public TMP_Text tournament1Gold;
    public TMP_Text tournament1Silver;
    public TMP_Text tournament1Bronze;

    public TMP_Text tournament2Name;
    public TMP_Text tournament2Date;
    public TMP_Text tournament2Gold;
    public TMP_Text tournament2Silver;
    public TMP_Text tournament2Bronze;

    public TMP_Text tournament3Name;
    public TMP_Text tournament3Gold;
    public TMP_Text tournament3Silver;
    public TMP_Text tournament3Bronze;

    public GameObject teamNameParent;


    [Header("Country Flags")]
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();

    public GameObject teamLogoIcon;

    public GameObject countryPanel;


    [Header("Loader")]
    public GameObject loadingScreen;
    public GameObject profileContent;


    [Header("Status")]
    [SerializeField] private GameObject inactiveImg;

    /// <summary>
    /// Counters shared by LoadProfileData, which resets and raises totalImages, and
    /// OnImageDownloaded, which raises imagesLoaded and compares the two.
    /// </summary>
    int imagesLoaded = 0;
    int totalImages = 0;

    public GameObject noDataObj;


    void OnEnable()
    {
        // Clearing runs first so the previous player's text and images are not visible while the
        // new request is pending.
        ClearOldData();
        copyToastObject.SetActive(false);
        // The loading screen stays up and the content stays hidden until LoadProfileData or
        // OnImageDownloaded reveals them.
        if (loadingScreen != null)
            loadingScreen.SetActive(true);

        if (profileContent != null)
            profileContent.SetActive(false);
        if (copyPlayerIdButton != null)
        {
            // Removing before adding keeps exactly one handler, so repeated enables don't make a
            // single click copy and start the toast several times.
            copyPlayerIdButton.onClick.RemoveListener(OnClickCopyPlayerID);
            copyPlayerIdButton.onClick.AddListener(OnClickCopyPlayerID);
        }
        else
        {
            Debug.LogError("Copy Player ID Button is not assigned");
        }


        Debug.Log("GetProfileDetailsV2API.Instance = " + GetProfileDetailsV2API.Instance);
        Debug.Log("GameSessionManager.Instance = " + GameSessionManager.Instance);

        if (GameSessionManager.Instance != null)
        {
            Debug.Log("OtherPlayerProfileId = [" + GameSessionManager.Instance.otherPlayerProfileId + "]");
        }


        // Requests the profile for whichever id was stored last, for example by OnClickPlayer;
        // OnClickBack clears it to an empty string.
        GetProfileDetailsV2API.Instance.APIforGetProfileDetails(
        GameSessionManager.Instance.otherPlayerProfileId,
        true
        );

        if (teamLogoIcon != null)
            teamLogoIcon.SetActive(false);
    }


    /// <summary>
    /// Resets every field to a blank state. The text fields and tournament cards are used without
    /// null checks, so they must be assigned in the Inspector or this throws. The noDataObj
    /// placeholder is shown here and stays visible until LoadProfileData finds at least one top
    /// winning.
    /// </summary>
    private void ClearOldData()
    {
        // Clear Texts
        playerNameText.text = "";
        playerIdText.text = "";
        teamNameText.text = "";
        countryText.text = "";

        nickName.text = "";

        trophiesText.text = "";
        racesPlayedText.text = "";
        podiumText.text = "";
        bestTimeText.text = "";
        winsText.text = "";
        matchesPlayedText.text = "";
        cleanRacesText.text = "";
        goldFinishText.text = "";
        silverFinishText.text = "";
        bronzeFinishText.text = "";

        totalMatchesText.text = "";
        goldText.text = "";
        silverText.text = "";
        bronzeText.text = "";
        cleanRaceText.text = "";
        cleanRacePercentageText.text = "";

        carNameText.text = "";
        carYearText.text = "";
        carDescriptionText.text = "";
        driverNameText.text = "";
        driverAgeText.text = "";
        driverDescriptionText.text = "";

        tournament1Name.text = "";
        tournament1Gold.text = "";
        tournament1Silver.text = "";
        tournament1Bronze.text = "";

        tournament2Name.text = "";
        tournament2Gold.text = "";
        tournament2Silver.text = "";
        tournament2Bronze.text = "";

        // Reset Images
        if (profileImage != null)
        {
            profileImage.sprite = defaultProfileSprite;
        }

        if (carImage != null)
        {
            carImage.sprite = defaultCarSprite;
        }

        if (driverImage != null)
        {
            driverImage.sprite = defaultDriverSprite;
        }

        // Hide Cards Initially
        tournament1Card.SetActive(false);
        tournament2Card.SetActive(false);


        if (noDataObj != null)
            noDataObj.SetActive(true);

        if (inactiveImg != null)
            inactiveImg.SetActive(false);

        if (countryPanel != null)
            countryPanel.SetActive(true);
    }


    // =========================================================
    // LOAD API DATA
    // =========================================================

    public void LoadProfileData()
    {
        // Resetting here means completions counted during an earlier load don't count toward this
        // one.
        imagesLoaded = 0;
        totalImages = 0;

        // On missing data the method returns early, so the loading screen set in OnEnable stays
        // visible and the content stays hidden.
        if (GameData.Instance == null ||
            GameData.Instance.getPlayerProfileDetails == null ||
            GameData.Instance.getPlayerProfileDetails.data == null)
        {
            Debug.LogError("Player Profile Data NULL");
            return;
        }

        GameData.PlayerProfileData profile =
            GameData.Instance.getPlayerProfileDetails.data;

        // Activate Inactive Overlay
        if (inactiveImg != null)
        {
            // The overlay appears only when status equals "inactive" ignoring case: "Inactive"
            // shows it, while null, empty or "active" hide it.
            inactiveImg.SetActive(
                !string.IsNullOrEmpty(profile.status) &&
                profile.status.Equals("inactive", StringComparison.OrdinalIgnoreCase)
            );
        }

        playerNameText.text = FormatName(profile.player_name);

        Debug.Log("Other profile name " + profile.player_name);

        Debug.Log("Country = [" + profile.country + "]");

        playerIdText.text = profile.player_display_id;

        // A team name that is null, empty or only whitespace hides the whole team row instead of
        // showing a blank name.
        if (string.IsNullOrWhiteSpace(profile.team_name))
        {
            teamNameParent.SetActive(false);
        }
        else
        {
            teamNameParent.SetActive(true);
            teamNameText.text = profile.team_name;
        }


        // A null display id becomes an empty string, and this text is what OnClickCopyPlayerID
        // puts on the clipboard.
        playerIdText.text =
        profile.player_display_id ?? "";

        nickName.text =
            profile.nick_name ?? "";


        // With no abbreviation the country panel is hidden; countryText is still written later, as
        // "-" in that case.
        if (string.IsNullOrWhiteSpace(profile.abbreviation))
        {
            if (countryPanel != null)
                countryPanel.SetActive(false);
        }
        else
        {
            if (countryPanel != null)
                countryPanel.SetActive(true);

            countryText.text = profile.abbreviation;
        }



        // Podium / Trophies
        int gold = profile.overall_stats.podium_gold;
        int silver = profile.overall_stats.podium_silver;
        int bronze = profile.overall_stats.podium_bronze;


        ///////////////////////////////////////////////////////
        //PROFILE IMAGE LOAD
        ///////////////////////////////////////////////////////

        if (!string.IsNullOrEmpty(profile.avatar_url))
        {
            totalImages++;

            ImageDownloader.Instance.DownloadImage(
                profile.avatar_url,
                profileImage,
                OnImageDownloaded
            );
        }
        else
        {
            // Only the avatar has an explicit fallback here; the car and driver images keep the
            // defaults that ClearOldData set when their URLs are empty.
            profileImage.sprite = defaultProfileSprite;
        }


        ///////////////////////////////////////////////////////
        //CAR IMAGE Load
        ///////////////////////////////////////////////////////

        if (!string.IsNullOrEmpty(profile.car_thumbnail))
        {
            totalImages++;

            ImageDownloader.Instance.DownloadImage(
                profile.car_thumbnail,
                carImage,
                OnImageDownloaded
            );
        }

        ///////////////////////////////////////////////////////
        //Driver IMAGE Load
        ///////////////////////////////////////////////////////

        if (!string.IsNullOrEmpty(profile.preview_image))
        {
            totalImages++;

            ImageDownloader.Instance.DownloadImage(
                profile.preview_image,
                driverImage,
                OnImageDownloaded
            );
        }

        // With no downloads started, no callback will reveal the content, so reveal it here.
        if (totalImages == 0)
        {
            // For example, when all three URLs are empty, totalImages stays 0 and the content is
            // shown at once.
            if (loadingScreen != null)
                loadingScreen.SetActive(false);

            if (profileContent != null)
                profileContent.SetActive(true);
        }



        // The car and driver texts are written only inside this block, so they stay blank when
        // overall_stats is null. Empty names and descriptions show "-" rather than nothing.
        if (profile.overall_stats != null)
        {
            totalMatchesText.text =
                profile.overall_stats.total_matches.ToString();

            goldText.text =
                profile.overall_stats.podium_gold.ToString();

            silverText.text =
                profile.overall_stats.podium_silver.ToString();

            bronzeText.text =
                profile.overall_stats.podium_bronze.ToString();

            cleanRaceText.text =
                profile.overall_stats.clean_races.ToString();

            // Appends a percent sign to the value as given, so 75 becomes "75%".
            cleanRacePercentageText.text =
                profile.overall_stats.clean_race_percentage.ToString() + "%";

            carNameText.text =
                string.IsNullOrEmpty(profile.car_name)
                ? "-"
                : profile.car_name;

            carYearText.text =
                profile.car_year.ToString();

            carDescriptionText.text =
                string.IsNullOrEmpty(profile.car_description)
                ? "-"
                : profile.car_description;


            Debug.Log("Other profile country" + profile.country);


            driverNameText.text =
                string.IsNullOrEmpty(profile.driver_name)
                ? "-"
                : profile.driver_name;

            // The age is concatenated without a check, so an empty value shows just "Age : ".
            driverAgeText.text =
                "Age : " + profile.driver_age;

            driverDescriptionText.text =
                string.IsNullOrEmpty(profile.driver_description)
                ? "-"
                : profile.driver_description;
        }

        totalMatchesText.text =
            profile.overall_stats.total_matches.ToString();

        goldText.text =
            profile.overall_stats.podium_gold.ToString();

        silverText.text =
            profile.overall_stats.podium_silver.ToString();

        bronzeText.text =
            profile.overall_stats.podium_bronze.ToString();

        countryText.text =
            string.IsNullOrEmpty(profile.abbreviation)
            ? "-"
            : profile.abbreviation;


        // The flag is looked up by the full country name, not by the abbreviation shown in
        // countryText. When nothing matches, the image is disabled rather than left showing an old
        // sprite.
        if (countryFlagImage != null)
        {
            Sprite flag = GetCountryFlag(profile.country);

            if (flag != null)
            {
                countryFlagImage.enabled = true;
                countryFlagImage.sprite = flag;

                // Reset tint so the flag is not drawn darkened.
                countryFlagImage.color = Color.white;
            }
            else
            {
                countryFlagImage.enabled = false;
            }
        }


        // Trophies are the sum of the three podium counts; for example, gold 3, silver 2 and
        // bronze 1 show "6".
        trophiesText.text =
            (
                profile.overall_stats.podium_gold +
                profile.overall_stats.podium_silver +
                profile.overall_stats.podium_bronze
            ).ToString();

        racesPlayedText.text =
            profile.overall_stats.total_matches.ToString();

        // The label has no space after the colon, so 4 wins shows "Win :4".
        winsText.text =
            "Win :" + profile.overall_stats.wins.ToString();

        matchesPlayedText.text =
            profile.overall_stats.total_matches.ToString();

        cleanRacesText.text =
            profile.overall_stats.clean_races.ToString();

        goldFinishText.text =
            profile.overall_stats.podium_gold.ToString();

        silverFinishText.text =
            profile.overall_stats.podium_silver.ToString();

        bronzeFinishText.text =
            profile.overall_stats.podium_bronze.ToString();


        Debug.Log("Best Time API Value = " + profile.best_time);

        // best_time arrives as a string and is handed to RaceTimeFormatter.ToMmSsFff with
        // "00:00:000" as its fallback text.
        bestTimeText.text =
            FormatMillisecondsToTime(profile.best_time);


        // =====================================================
        // TOP WINNINGS
        // =====================================================

        tournament1Card.SetActive(false);
        tournament2Card.SetActive(false);

        if (noDataObj != null)
            noDataObj.SetActive(true);

        // ---------------------------------------------
        // TOP WINNING #1
        // ---------------------------------------------

        if (
            profile.top_winnings != null &&
            profile.top_winnings.Count > 0
        )
        {
            Debug.Log(
                "TOP WINNING CARD 1 ENABLED => " +
                profile.top_winnings[0].tournament_name
            );

            tournament1Card.SetActive(true);
            noDataObj.SetActive(false);

            tournament1Name.text =
                SafeText(profile.top_winnings[0].tournament_name);

            tournament1Date.text =
                FormatTournamentDate(profile.top_winnings[0].start_date);

            tournament1Gold.text =
                profile.top_winnings[0].no_of_gold.ToString();

            tournament1Silver.text =
                profile.top_winnings[0].no_of_silver.ToString();

            tournament1Bronze.text =
                profile.top_winnings[0].no_of_bronze.ToString();
        }

        // ---------------------------------------------
        // TOP WINNING #2
        // ---------------------------------------------

        if (
            profile.top_winnings != null &&
            profile.top_winnings.Count > 1
        )
        {
            Debug.Log(
                "TOP WINNING CARD 2 ENABLED => " +
                profile.top_winnings[1].tournament_name
            );

            tournament2Card.SetActive(true);
            noDataObj.SetActive(false);

            tournament2Name.text =
                SafeText(profile.top_winnings[1].tournament_name);

            tournament2Date.text =
                FormatTournamentDate(profile.top_winnings[1].start_date);

            tournament2Gold.text =
                profile.top_winnings[1].no_of_gold.ToString();

            tournament2Silver.text =
                profile.top_winnings[1].no_of_silver.ToString();

            tournament2Bronze.text =
                profile.top_winnings[1].no_of_bronze.ToString();
        }


        // =====================================================
        // FORCE CHECK
        // =====================================================

        Debug.Log("CARD1 ACTIVE => " + tournament1Card.activeSelf);
        Debug.Log("CARD2 ACTIVE => " + tournament2Card.activeSelf);

        Debug.Log("Other Player Profile Loaded");
    }


    /// <summary>
    /// Returns "-" for null, empty or unparsable input. Otherwise it parses with the current
    /// culture and converts to local time; an input without zone information is treated as UTC by
    /// ToLocalTime. The result has an abbreviated month name, a two-digit day and a four-digit
    /// year.
    /// </summary>
    private string FormatTournamentDate(string utcDate)
    {
        if (string.IsNullOrEmpty(utcDate))
            return "-";

        if (DateTime.TryParse(utcDate, out DateTime parsedDate))
        {
            return parsedDate.ToLocalTime()
                .ToString("MMM dd, yyyy");
        }

        return "-";
    }

    // =========================================================
    // FORMAT TIME TO MM:SS:FFF
    // =========================================================

    private string FormatMillisecondsToTime(string millisecondsString)
    {
        return RaceTimeFormatter.ToMmSsFff(millisecondsString, "00:00:000");
    }

    /// <summary>
    /// Null, empty or whitespace-only values become "-"; any other value is returned as is,
    /// untrimmed.
    /// </summary>
    private string SafeText(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
            return value;

        return "-";
    }

    /// <summary>
    /// Reloads everything from GameData, so GameData.Instance.getPlayerProfileDetails must already
    /// hold the new profile when this is called.
    /// </summary>
    public void GetProfileDetailsAPICallBack()
    {
        LoadProfileData();
    }


    /// <summary>
    /// Trims the name, splits it on single spaces, and gives each word an uppercase first letter
    /// and lowercase rest. For example, "rED  fOX" splits into "rED", "" and "fOX". The empty piece
    /// is skipped, and the result is "Red  Fox", keeping the double space. Null or whitespace-only
    /// input gives "-".
    /// </summary>
    private string FormatName(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "-";

        value = value.Trim();

        string[] words = value.Split(' ');

        for (int i = 0; i < words.Length; i++)
        {
            if (string.IsNullOrEmpty(words[i]))
                continue;

            words[i] =
                char.ToUpper(words[i][0]) +
                words[i].Substring(1).ToLower();
        }

        return string.Join(" ", words);
    }



    /// <summary>
    /// Does a linear search that ignores case and surrounding spaces, skipping null entries and
    /// entries with blank names. The first match wins when names repeat, and null is returned when
    /// nothing matches.
    /// </summary>
    private Sprite GetCountryFlag(string countryName)
    {
        if (string.IsNullOrEmpty(countryName))
            return null;

        string targetCountry = countryName.Trim().ToLower();

        foreach (var item in countryFlagList)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.countryName))
                continue;

            string listCountry =
                item.countryName.Trim().ToLower();

            if (listCountry == targetCountry)
            {
                return item.countryFlag;
            }
        }

        return null;
    }

    // =========================================================
    // BUTTON EVENTS
    // =========================================================

    public void OnClickBack()
    {
        // The id is cleared even when no NavigationDirector exists to go back.
        GameSessionManager.Instance.otherPlayerProfileId = "";
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }

    public void OnClickMenu()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.OpenPopup(
                NavigationDirector.UIPopup.menuPopup
            );
        }
    }



    /// <summary>
    /// Copies the displayed text rather than the profile field, so an empty label copies an empty
    /// string.
    /// </summary>
    public void OnClickCopyPlayerID()
    {
        Debug.Log("Copy button clicked");

        // Always keep clipboard working (mobile + desktop + editor)
        GUIUtility.systemCopyBuffer = playerIdText.text;

        Debug.Log("Player ID Copied : " + playerIdText.text);

        StartCoroutine(ShowCopyToast());
    }


    private bool ShouldShowCustomToast()
    {
        return true;
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so the toast hides after two seconds of game time, and
    /// never while Time.timeScale is 0.
    /// </summary>
    private IEnumerator ShowCopyToast()
    {
        copyToastObject.SetActive(true);

        yield return new WaitForSeconds(2f);

        copyToastObject.SetActive(false);
    }

    /// <summary>
    /// Lets a player row reopen this same screen for a different player.
    /// </summary>
    public void OnClickPlayer(string playerId)
    {
        GameSessionManager.Instance.otherPlayerProfileId = playerId;

        Debug.Log("Clicked User : " + GameSessionManager.Instance.otherPlayerProfileId);

        // This sets otherPlayerProfileId, which is the value OnEnable reads.
        NavigationDirector.Instance.PushScreen(
            NavigationDirector.UIScreen.otherPlayerProfileScreen
        );
    }

    /// <summary>
    /// Needs a loaded profile, because team_id is read from GameData without a null check. It also
    /// returns early when no NavigationDirector exists, even though only the team profile API is
    /// called here.
    /// </summary>
    public void OnClickTeamProfile()
    {
        if (NavigationDirector.Instance == null)
            return;

        // The shown player's team, fetched and then pushed as a leaderboard team row does.
        GameSessionManager.Instance.otherPlayerProfileTeamID = GameData.Instance.getPlayerProfileDetails.data.team_id;
        GameSessionManager.Instance.isTeamProfileClicked = "IsTeamProfileClickedFromLeaderboard";

        TeamProfileAPIController.Instance.APITeamProfile(GameSessionManager.Instance.otherPlayerProfileTeamID);
    }



    /// <summary>
    /// Because the check uses &gt;=, an extra callback still reveals the content. If a started
    /// download never calls back, the loading screen stays up.
    /// </summary>
    void OnImageDownloaded()
    {
        imagesLoaded++;

        Debug.Log($"Images Loaded : {imagesLoaded}/{totalImages}");

        // Show content only after all images loaded
        if (imagesLoaded >= totalImages)
        {
            if (loadingScreen != null)
                loadingScreen.SetActive(false);

            if (profileContent != null)
                profileContent.SetActive(true);
        }
    }
}
