/*
 * Fills one leaderboard row from a GameData.LeaderboardPlayerData record and sends taps on it to
 * the right profile screen. SetData is the entry point. It writes the name, country, stats and
 * avatar, and stores the record in currentData. It then calls SetRankUI, which first calls
 * SetHighlightBG to pick normal or highlighted styling. OnClickPlayerCard reads the stored record
 * later, so it returns early until SetData has run. Both paths read
 * LeaderboardUIScript.Instance.currentType ("player" or "team") and compare ids with
 * GameSessionManager to tell whether the row belongs to the viewer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One instance per visible row. Every Image and Sprite field is dereferenced without null checks
/// in SetData and SetHighlightBG, except profileImage, so all of them must be assigned in the
/// Inspector.
/// </summary>
public class LeaderboardCardUI : MonoBehaviour
{

    [Header("Texts")]
    public TMP_Text awardNameText;
    public GameObject awardBG;
    public Image pointBG;
    public Image bestLapBG;
    public Image totalRaceBG;
    public Image winBG;
    public Image cardAvatarBG;
    public Sprite statsNormalBG;
    public Sprite avatarNormalBG;
    public Sprite avatarNormalTeamBG;
    public Sprite avatarNormalPlayerBG;
    public TMP_Text playerNameText;
    public TMP_Text countryText;
    public Image countryFlag;
    public TMP_Text winsText;
    public TMP_Text racesText;
    public TMP_Text pointsText;
    public TMP_Text bestLapText;

    [Header("Images")]
    public Image awardIcon;
    public Image profileImage;

    [Header("Rank Sprites")]
    public Sprite goldSprite;
    public Sprite silverSprite;
    public Sprite bronzeSprite;

    [Header("Card BG")]
    public Image bgImage;
    public Sprite normalSprite;
    public Sprite selectedSprite;
    public Sprite avaterHighlightBG;
    public Sprite statsHighlightBG;
    /// <summary>
    /// Holds the record last passed to SetData. It stays null until then, and OnClickPlayerCard
    /// checks for that null before doing anything.
    /// </summary>
    GameData.LeaderboardPlayerData currentData;

    [Header("Highlight BG")]
    public Sprite topHighlightBG;
    public Sprite centerHighlightBG;
    public Sprite bottomHighlightBG;
    public Sprite normalBG;

    public Button playerButton;
    Button btn;
    public GameObject countryIcon;
    public GameObject rankImage;

    [Header("Highlight Color")]
    public Image bgFillImage;
    public Image bgBorderImage;

    [Header("Stats Highlight Color")]
    public Image statsTotalFillImage;
    public Image statsBorderTotalImage;

    public Image statsBestFillImage;
    public Image statsBorderBestImage;

    public Image statsTotalRaceFillImage;
    public Image statsBorderTotalRacesImage;

    public Image statsWinsFillImage;
    public Image statsBorderWinsImage;
    void Start()
    {



    }
    void Awake()
    {
        UnityEngine.Debug.Log("LeaderboardCardUI Awake Called");
        // Prefers the explicitly assigned playerButton and falls back to a Button on this same
        // GameObject.
        btn = playerButton != null ? playerButton : GetComponent<Button>();
        if (btn != null)
        {
            UnityEngine.Debug.Log("Button Component Found, adding listener");
        }
        else
        {
            UnityEngine.Debug.LogWarning("No Button found on " + gameObject.name);
            return;
        }
    }
    public void SetData(GameData.LeaderboardPlayerData data)
    {
        currentData = data;
        // The placeholder "-" stays only when both driver and team are null or empty.
        playerNameText.text="-";
         // Driver name takes precedence over team name. For example, driver "  sTORM riders "
         // becomes "Storm riders" after CapitalizeFirstLetter trims and re-cases it.
         if (!string.IsNullOrEmpty(data.driver))
        {
              playerNameText.text = CapitalizeFirstLetter(data.driver);
         }
        else if (!string.IsNullOrEmpty(data.team))
        {
            playerNameText.text = CapitalizeFirstLetter(data.team);
        }

        countryText.text = string.IsNullOrEmpty(data.abbreviation) ? "-" : data.abbreviation;

        // When no flag is found, the sprite already on countryFlag is left in place rather than
        // cleared.
        Sprite flag = LeaderboardUIScript.Instance.GetCountryFlag(data.country);
        if (flag != null)
        {
            countryFlag.sprite = flag;

        }
        // The flag and the country layout switch on country, not on abbreviation. A row can
        // therefore show "-" as text while its flag stays visible, or the reverse.
        if (string.IsNullOrEmpty(data.country))
        {
            countryIcon.gameObject.SetActive(false);
            UpdateCountryLayout(false);
        }
        else
        {
            countryIcon.gameObject.SetActive(true);
            UpdateCountryLayout(true);
        }
        winsText.text = data.wins.ToString();

        // In team mode the avatar slot shows team_logo. Otherwise it shows avatar_url.
        bool isTeam = LeaderboardUIScript.Instance != null && LeaderboardUIScript.Instance.currentType == "team";
        string imgUrl = isTeam ? data.team_logo : data.avatar_url;

        if (profileImage != null)
        {
            // Downloads only when there is a URL and a downloader instance. Otherwise a local
            // fallback sprite is chosen by mode and the image is re-enabled.
            if (!string.IsNullOrEmpty(imgUrl) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(imgUrl, profileImage, null);
            }
            else
            {
                profileImage.sprite = isTeam ? avatarNormalTeamBG : avatarNormalPlayerBG;
                profileImage.enabled = true;
            }
        }
        racesText.text = data.races.ToString();
        pointsText.text = data.total_points.ToString();
        // Empty lap times show "-" here and never reach FormatLapTime.
        bestLapText.text = string.IsNullOrEmpty(data.best_lap) ? "-" : FormatLapTime(data.best_lap);
        currentData = data;
        // A null rank becomes 0, which falls into SetRankUI's numeric branch and displays "0".
        SetRankUI(data.rank ?? 0);
    }
    public void OnClickPlayerCard()
    {
        Debug.Log("Player Card Clicked");

        // Guards against a tap before SetData has stored a record, and against a missing
        // leaderboard controller.
        if (LeaderboardUIScript.Instance == null || currentData == null)
            return;

        if (LeaderboardUIScript.Instance.currentType == "team")
        {
            // Team rows without a team_id cannot open any profile, so the tap is ignored.
            if (string.IsNullOrEmpty(currentData.team_id))
                return;

            // Your own team → My Profile
            if (currentData.team_id == GameSessionManager.Instance.teamID)
            {
                LeaderboardUIScript.Instance.OnClickMyProfile();
                return;
            }

            // Another team → view their profile
            if (!UiManager.Instance.GuardInternetConnection(() => OnClickPlayerCard()))
                return;

            // The session fields are written before the API call so the team profile screen can
            // read which team and which entry point it came from.
            GameSessionManager.Instance.otherPlayerProfileTeamID = currentData.team_id;
            GameSessionManager.Instance.isTeamProfileClicked = "IsTeamProfileClickedFromLeaderboard";
            LeaderboardUIScript.Instance.SkipReloadOnNextEnable();

            if (TeamProfileAPIController.Instance != null)
                TeamProfileAPIController.Instance.APITeamProfile(currentData.team_id);
        }
        else if (LeaderboardUIScript.Instance.currentType == "player")
        {
            Debug.Log("Current User ID : " + GameSessionManager.Instance.userID);

            // For the viewer's own row, only the screen changes. Unlike the other-player path
            // below, otherPlayerProfileId is left untouched.
            if (currentData.user_id == GameSessionManager.Instance.userID)
            {
                Debug.Log("My Profile Clicked");
                if (LeaderboardUIScript.Instance != null)
                    LeaderboardUIScript.Instance.SkipFilterEnable();
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
                return;
            }

            // The selected id is stored on the session before the screen is pushed, so the
            // other-player screen can read it when it opens.
            GameSessionManager.Instance.otherPlayerProfileId = currentData.user_id;
            Debug.Log("Other Player Selected : " + currentData.user_id);
            if (LeaderboardUIScript.Instance != null)
                LeaderboardUIScript.Instance.SkipFilterEnable();
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
        }
    }
    /// <summary>
    /// Ranks 1, 2 and 3 get the gold, silver or bronze sprite and hide awardBG. Any other value,
    /// including 0 or negatives, shows awardBG with the rank number as text. For example, rank 7
    /// displays "7".
    /// </summary>
    void SetRankUI(int rank)
    {
        // The highlight is applied first and reads currentData. SetData must therefore store the
        // record before calling this method.
        SetHighlightBG(currentData);
        if (rank == 1)
        {
            awardIcon.sprite = goldSprite;
            awardIcon.gameObject.SetActive(true);
            awardBG.gameObject.SetActive(false);
            rankImage.SetActive(true);
        }
        else if (rank == 2)
        {
            awardIcon.sprite = silverSprite;
            awardBG.gameObject.SetActive(false);
            awardIcon.gameObject.SetActive(true);
            rankImage.SetActive(true);
        }
        else if (rank == 3)
        {
            awardIcon.sprite = bronzeSprite;
            awardBG.gameObject.SetActive(false);
            awardIcon.gameObject.SetActive(true);
            rankImage.SetActive(true);
        }
        else
        {
            awardIcon.gameObject.SetActive(false);
            awardBG.SetActive(true);
            awardNameText.gameObject.SetActive(true);
            rankImage.SetActive(true);
            awardNameText.text = rank.ToString();

        }


    }


    /// <summary>
    /// Decides whether the row is the viewer's own. Other rows get the normal sprites, and the
    /// viewer's row gets highlighted sprites and tints. The flag lookup repeats the one in SetData
    /// with the same result.
    /// </summary>
    void SetHighlightBG(GameData.LeaderboardPlayerData data)
    {
        bool isMe = false;
        Sprite flag = LeaderboardUIScript.Instance.GetCountryFlag(data.country);
        if (flag != null)
        {
            countryFlag.sprite = flag;

        }
        if (LeaderboardUIScript.Instance.currentType == "player")
        {
            // In player mode ownership is decided by user_id.
            isMe = data.user_id == GameSessionManager.Instance.userID;
        }
        else
        {
            // Any mode other than "player" compares team_id.
            isMe = data.team_id == GameSessionManager.Instance.teamID;

        }
        // Rows that are not the viewer's get every background sprite reset. This matters when a
        // card is refilled with a different record. The Image colors set in the highlight branch
        // are not touched here.
        if (!isMe)
        {
            bgImage.sprite = normalBG;
            pointBG.sprite = statsNormalBG;
            bestLapBG.sprite = statsNormalBG;
            totalRaceBG.sprite = statsNormalBG;
            winBG.sprite = statsNormalBG;
            cardAvatarBG.sprite = LeaderboardUIScript.Instance.currentType == "team" ? avatarNormalBG : avatarNormalBG;
        }

        else
        {
            cardAvatarBG.sprite = avaterHighlightBG;

            // A null total_count becomes 0. The "last" branch is chosen when rank equals
            // total_count, for example rank 50 with total_count 50.
            int totalPlayers = GameData.Instance.getLeaderboardResponse.total_count ?? 0;


            if (data.rank == 1)  // First
            {
                Color fill;
                ColorUtility.TryParseHtmlString("#FC9F03", out fill);
                bgBorderImage.color = fill;
                // Only the alpha of the existing fill color is forced to 1. Its RGB, as set in the
                // prefab, is kept.
                fill = bgFillImage.color;
                fill.a = 1f;
                bgFillImage.color = fill;


                // The parsed hex color at alpha 0.5 becomes the final color of the card border and
                // all four stat borders.
                Color colorRGB;
                ColorUtility.TryParseHtmlString("#FC9F03", out colorRGB);
                colorRGB.a = 0.5f;
                bgBorderImage.color = colorRGB;

                statsBorderTotalImage.color = colorRGB;
                statsBorderBestImage.color = colorRGB;
                statsBorderTotalRacesImage.color = colorRGB;
                statsBorderWinsImage.color = colorRGB;

                // Each stat fill keeps its own RGB and is only made fully opaque.
                var fillRGB = statsTotalFillImage.color;
                fillRGB.a = 1f;
                statsTotalFillImage.color = fillRGB;

                fillRGB = statsBestFillImage.color;
                fillRGB.a = 1f;
                statsBestFillImage.color = fillRGB;

                fillRGB = statsTotalRaceFillImage.color;
                fillRGB.a = 1f;
                statsTotalRaceFillImage.color = fillRGB;

                fillRGB = statsWinsFillImage.color;
                fillRGB.a = 1f;
                statsWinsFillImage.color = fillRGB;


            }
            else if (data.rank == totalPlayers) // Last
            {
                Color fill;
                ColorUtility.TryParseHtmlString("#FC9F03", out fill);
                bgBorderImage.color = fill;
                fill = bgFillImage.color;
                fill.a = 1f;
                bgFillImage.color = fill;

                Color colorRGB;
                ColorUtility.TryParseHtmlString("#FC9F03", out colorRGB);
                colorRGB.a = 0.5f;
                bgBorderImage.color = colorRGB;

                statsBorderTotalImage.color = colorRGB;
                statsBorderBestImage.color = colorRGB;
                statsBorderTotalRacesImage.color = colorRGB;
                statsBorderWinsImage.color = colorRGB;


                var fillRGB = statsTotalFillImage.color;
                fillRGB.a = 1f;
                statsTotalFillImage.color = fillRGB;

                fillRGB = statsBestFillImage.color;
                fillRGB.a = 1f;
                statsBestFillImage.color = fillRGB;

                fillRGB = statsTotalRaceFillImage.color;
                fillRGB.a = 1f;
                statsTotalRaceFillImage.color = fillRGB;

                fillRGB = statsWinsFillImage.color;
                fillRGB.a = 1f;
                statsWinsFillImage.color = fillRGB;

            }
            else // Center
            {
                Color fill;
                ColorUtility.TryParseHtmlString("#FC9F03", out fill);
                bgBorderImage.color = fill;
                fill = bgFillImage.color;
                fill.a = 1f;
                bgFillImage.color = fill;


                Color colorRGB;
                ColorUtility.TryParseHtmlString("#FC9F03", out colorRGB);
                colorRGB.a = 0.5f;
                bgBorderImage.color = colorRGB;

                statsBorderTotalImage.color = colorRGB;
                statsBorderBestImage.color = colorRGB;
                statsBorderTotalRacesImage.color = colorRGB;
                statsBorderWinsImage.color = colorRGB;

                var fillRGB = statsTotalFillImage.color;
                fillRGB.a = 1f;
                statsTotalFillImage.color = fillRGB;

                fillRGB = statsBestFillImage.color;
                fillRGB.a = 1f;
                statsBestFillImage.color = fillRGB;

                fillRGB = statsTotalRaceFillImage.color;
                fillRGB.a = 1f;
                statsTotalRaceFillImage.color = fillRGB;

                fillRGB = statsWinsFillImage.color;
                fillRGB.a = 1f;
                statsWinsFillImage.color = fillRGB;
            }


        }
    }

    /// <summary>
    /// Delegates to RaceTimeFormatter.ToMmSsFff and passes "--" as its second argument.
    /// </summary>
    string FormatLapTime(string timeString)
    {
        return RaceTimeFormatter.ToMmSsFff(timeString, "--");
    }
    /// <summary>
    /// Expects this hierarchy: the flag image sits inside a container whose parent is the shared
    /// grid, and the country text sits inside its own container. If any parent is not a
    /// RectTransform, the method returns without changing the layout.
    /// </summary>
    void UpdateCountryLayout(bool showFlag)
    {
        var flagRT = countryFlag.rectTransform.parent as RectTransform;        // flag container
        var textRT = countryText.rectTransform.parent as RectTransform;        // country text container

        if (flagRT == null || textRT == null)
        {
            return;
        }

        // 🟦 Grid container (holds both flag & country name)
        var gridRT = flagRT.parent as RectTransform;
        if (gridRT == null)
        {
            return;
        }

        // 🖼️ Flag width
        float flagWidth = (showFlag)
            ? flagRT.sizeDelta.x
            : 0f;

        // ↔ Spacing
        float spacing = showFlag ? 10f : 0f;

        // 🔤 Text width
        float textPreferred = countryText.GetPreferredValues(countryText.text).x;
        // The text container is sized to the text's preferred width, capped at 196.439 units. A
        // preferred width of 250 becomes 196.439, while 80 stays 80.
        float maxWidth = 196.439f;
        float textWidth = Mathf.Min(textPreferred, maxWidth);

        // 🔹 Fix the width of text object (optional, prevents overflow)
        textRT.sizeDelta = new Vector2(textWidth, textRT.sizeDelta.y);

        // ------------------------------------------------
        // 🎯 Apply Positions
        // ------------------------------------------------

        if (showFlag)
        {
            // The flag is pinned to x = 0 only when it is shown. A hidden flag keeps whatever
            // position it had.
            Vector2 flagPos = flagRT.anchoredPosition;
            flagPos.x = 0;
            flagRT.anchoredPosition = flagPos;
        }

        Vector2 textPos = textRT.anchoredPosition;
        // The text starts after the flag width plus 10 units of spacing. With a 40-unit flag
        // container it sits at x = 50, and with no flag at x = 0.
        textPos.x = flagWidth + spacing;
        textRT.anchoredPosition = textPos;
    }
    /// <summary>
    /// Returns "-" for null or whitespace. Otherwise it trims the text, upper-cases the first
    /// character and lower-cases the rest. A single character works because Substring(1) returns an
    /// empty string.
    /// </summary>
    string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "-";

        text = text.Trim();
        return char.ToUpper(text[0]) + text.Substring(1).ToLower();
    }
}
