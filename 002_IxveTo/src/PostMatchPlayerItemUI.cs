/*
 * Fills one row of a post-match results list from a player's result record, in three variants:
 * SetData for regular races, SetTimeTrialData for time-trial results with an attempt counter, and
 * SetWindowData for window results that carry a disqualification flag. Each variant picks one of
 * three rank looks (waiting, ranked or disqualified) and writes the name, points and lap texts,
 * using "0" or "--" when data is missing. It also swaps between the downloaded and the default
 * avatar and rebinds the background button to open that player's profile. The variants write
 * mostly the same fields, so a row can be rebound to another player; the exceptions are noted
 * below. The lap button's click action is attached separately, through ConfigureTimeTrialButton.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Holds only Inspector-assigned references and keeps no player data in fields; the only per-player
/// state is in the button listeners, which capture the record from the most recent setter call.
/// </summary>
public class PostMatchPlayerItemUI : MonoBehaviour
{
    [Header("PLAYER INFO")]
    public GameObject bg;
    /// <summary>
    /// Receives gold_BG, silver_BG or bronze_BG for positions 1 to 3, and common_BG for every other
    /// position and for the waiting and disqualified looks.
    /// </summary>
    public Image rankBG; //dynamic
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI disqualifiedText;
    /// <summary>
    /// Optional in all three setters, which null-check it; it is switched on only when the position
    /// value is -1.
    /// </summary>
    public GameObject waitingObj; //dynamic
    public Image rankImage; //dynamic
    public Sprite gold_BG; //dynamic
    public Sprite silver_BG; //dynamic
    public Sprite bronze_BG; //dynamic
    public Sprite common_BG; //dynamic
    public Sprite goldLeafIcon; //dynamic
    public Sprite silverLeafIcon; //dynamic
    public Sprite bronzeLeafIcon; //dynamic
    public TextMeshProUGUI playerTotalPointsText; //dynamic
    public TextMeshProUGUI playerNameText; //dynamic
    public TextMeshProUGUI teamNameText; //dynamic

    [Header("LAP DETAILS")]
    public TextMeshProUGUI totalLapTitleText;
    public TextMeshProUGUI totalLapText; //dynamic
    public TextMeshProUGUI bestLapText; //dynamic

    [Header("POINTS")]
    public TextMeshProUGUI penaltyText; //dynamic
    public TextMeshProUGUI pointsValueText; //dynamic

    [Header("SUBPOINTS")]
    public TextMeshProUGUI gamePointsText; //dynamic
    public TextMeshProUGUI cleanRaceText; //dynamic
    public TextMeshProUGUI fastestLapText; //dynamic
    public TextMeshProUGUI penaltyPointsText; //dynamic
    public TextMeshProUGUI totalPointsText; //dynamic

    [Header("ICONS")]
    public Image avatarImage; //dynamic
    public Image defaultAvatarImage; //dynamic
    public GameObject totalLapParent;
    /// <summary>
    /// Applied to totalLapParent's Image by SetTimeTrialData, while SetData and SetWindowData write
    /// normalColor instead, so a reused row does not keep the time-trial tint.
    /// </summary>
    public Color timeTrialColor = new Color32(252, 159, 3, 255);
    public Color normalColor;

    /// <summary>
    /// Each setter clears this button's runtime listeners and adds one that opens the profile of
    /// the player it was just given.
    /// </summary>
    public Button bgButton;

    /// <summary>
    /// Every setter enables this button and makes it interactable, but only
    /// ConfigureTimeTrialButton changes its click listeners.
    /// </summary>
    public Button totalLapButton;

    /// <summary>
    /// Used only by SetData for the player name; the other setters show the name as it arrives.
    /// </summary>
    string CapitalizeFirstLetter(string text)
    {
        // Null, empty or whitespace-only names become an empty string rather than throwing on the
        // indexing below.
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        text = text.Trim();

        // Gives the same result as the general case for a single character, e.g. " a " trims to
        // "a" and returns "A".
        if (text.Length == 1)
            return char.ToUpper(text[0]).ToString();

            // Only the first character is upper-cased and the rest is kept, e.g. "  alex smith"
            // becomes "Alex smith".
            return char.ToUpper(text[0]) + text.Substring(1);
    }

    /// <summary>
    /// Shared by all three setters through the background button's click listener.
    /// </summary>
    public void OnOpenProfileScreen(string userId)
    {
        if(string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        Debug.Log("OPEN OTHER PROFILE user_id => " + userId);

        // The id is stored on the session singleton before the screen is pushed, so it is already
        // set when the navigation starts.
        GameSessionManager.Instance.otherPlayerProfileId = userId;

        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    /// <summary>
    /// teamName matters only for the "team" and "mixed" modes; any other mode hides the team label.
    /// </summary>
    public void SetData(GameData.PlayerResultData playerData, string mode, string teamName = "")
    {
         
        if (bgButton != null)
        {
            // Rows can be rebound many times, so clearing first keeps one click from opening
            // several profiles. RemoveAllListeners leaves Inspector-assigned listeners in place.
            bgButton.onClick.RemoveAllListeners();
            bgButton.onClick.AddListener(() =>
            {
                // The lambda captures this call's playerData, so a click opens the user_id of the
                // most recent record.
                OnOpenProfileScreen(playerData.user_id);
            });
        }

        // A position value of -1 means the result is still pending and shows the waiting object
        // instead of a rank.
        if (playerData.position != null && playerData.position.position == -1)
        {
            rankBG.sprite = common_BG;

            // WAITING STATE
            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(false);

            if (waitingObj != null)
            {
                waitingObj.SetActive(true);
            }

        }
        else if (playerData.position != null && playerData.position.position != null)
        {
            Debug.Log("playerData position => " + playerData.position?.ToString());

            Debug.Log("playerData position 1 => " + playerData.position.position?.ToString());

            rankImage.gameObject.SetActive(true);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(false);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }


            // The rank value is compared through its string form, e.g. 1 gives "1" and selects
            // gold, while 7 falls through to the numeric display below.
            if (playerData.position.position.Value.ToString() == "1")
            {
                rankBG.sprite = gold_BG;
                rankImage.sprite = goldLeafIcon;
            }
            else if (playerData.position.position.Value.ToString() == "2")
            {
                rankBG.sprite = silver_BG;
                rankImage.sprite = silverLeafIcon;
            }
            else if (playerData.position.position.Value.ToString() == "3")
            {
                rankBG.sprite = bronze_BG;
                rankImage.sprite = bronzeLeafIcon;
            }
            else
            {
                // Positions beyond the podium hide the leaf icon and print the number instead,
                // e.g. position 12 shows "12" on common_BG.
                rankBG.sprite = common_BG;
                rankImage.gameObject.SetActive(false);
                rankText.gameObject.SetActive(true);
                disqualifiedText.gameObject.SetActive(false);

                rankText.text = playerData.position.position.Value.ToString();
            }

        }
        else
        {
            // Reached when either the position record or its value is null; this row then shows
            // the disqualified label.
            Debug.Log("playerData position => ");
            rankBG.sprite = common_BG;
            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(true);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }
        }


        playerNameText.text = CapitalizeFirstLetter(playerData.player_name);

        bool showTeamName = false;

        // In "team" mode the label shows even when teamName is empty, while in "mixed" mode an
        // empty name hides it, e.g. mixed with "" leaves the label inactive.
        if (mode == "team")
        {
            showTeamName = true;
        }
        else if (mode == "mixed")
        {
            showTeamName = !string.IsNullOrEmpty(teamName);
        }

        teamNameText.gameObject.SetActive(showTeamName);

        if (showTeamName)
        {
            teamNameText.text = teamName;
        }

        // Uses the top-level points object, while the breakdown texts below read points_meta_data.
        playerTotalPointsText.text = playerData.points != null ? playerData.points.total_points.ToString() : "0";
        // An empty total_time shows "--" directly; otherwise the formatter gets the string, with
        // "--" as its fallback.
        totalLapText.text = !string.IsNullOrEmpty(playerData.total_time) ? FormatLapTimes(playerData.total_time) : "--";
        // best_lap is formatted whenever the position record exists, even if best_lap itself is
        // empty, so the formatter's "--" fallback covers that case.
        bestLapText.text = playerData.position != null ? FormatLapTimes(playerData.position.best_lap) : "--";
        // Each breakdown field is null-checked on its own, so one missing value shows "0" without
        // blanking the others.
        penaltyText.text = playerData.points_meta_data != null && playerData.points_meta_data.penalty_percentage != null ? playerData.points_meta_data.penalty_percentage.Value.ToString() : "0";
        pointsValueText.text = playerData.points_meta_data != null && playerData.points_meta_data.penalty_points != null ? playerData.points_meta_data.penalty_points.Value.ToString() : "0";
        gamePointsText.text = playerData.points_meta_data != null && playerData.points_meta_data.points != null ? playerData.points_meta_data.points.Value.ToString() : "0";
        totalPointsText.text = playerData.points_meta_data != null && playerData.points_meta_data.total_points != null ? playerData.points_meta_data.total_points.Value.ToString() : "0";
        fastestLapText.text = playerData.points_meta_data != null && playerData.points_meta_data.fastest_lap != null ? playerData.points_meta_data.fastest_lap.Value.ToString() : "0";
        penaltyPointsText.text = playerData.points_meta_data != null && playerData.points_meta_data.penalty_points != null ? playerData.points_meta_data.penalty_points.Value.ToString() : "0";
        cleanRaceText.text = playerData.points_meta_data != null && playerData.points_meta_data.clean_race != null ? playerData.points_meta_data.clean_race.Value.ToString() : "0";


        if (!string.IsNullOrEmpty(playerData.avatar_url))
        {
            avatarImage.gameObject.SetActive(true);
            defaultAvatarImage.gameObject.SetActive(false);
            // The download is started with a null third argument and the Image is already active;
            // until the download fills it, the Image shows its previous sprite.
            ImageDownloader.Instance.DownloadImage(playerData.avatar_url, avatarImage, null);
        }
        else
        {
            avatarImage.gameObject.SetActive(false);
            defaultAvatarImage.gameObject.SetActive(true);
        }

        // Enabling does not touch listeners, so an action added earlier through
        // ConfigureTimeTrialButton stays attached after this rebind.
        if (totalLapButton != null)
        {
            Debug.Log("TotalLap Button Object : " + totalLapButton.gameObject.name);

            totalLapButton.enabled = true;
            totalLapButton.interactable = true;
        }

        // Writes normalColor back in case this row last showed time-trial data.
        if (totalLapParent != null)
        {
            Image img = totalLapParent.GetComponent<Image>();
            if (img != null)
            {
                img.color = normalColor;
            }
        }
    }

    /// <summary>
    /// Passes "--" to the shared formatter as its fallback text, matching the placeholder used
    /// elsewhere in this row.
    /// </summary>
    string FormatLapTimes(string lapTime)
    {
        return RaceTimeFormatter.ToMmSsFff(lapTime, "--");
    }

    /// <summary>
    /// maxAttempts is shown only as the denominator of the attempt counter; it is never compared
    /// with the real count.
    /// </summary>
    public void SetTimeTrialData(GameData.SoloResult player, int maxAttempts)
    {
        if (player.position != null && player.position.position == -1)
        {
            rankBG.sprite = common_BG;

            // WAITING STATE
            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(false);

            if (waitingObj != null)
            {
                waitingObj.SetActive(true);
            }
        }
        else if (player.position != null && player.position.position != null)
        {
            rankImage.gameObject.SetActive(true);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(false);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }

            // The nullable position is read once here, after the branch above confirmed that it
            // has a value.
            int position = player.position.position.Value;

            if (position == 1)
            {
                rankBG.sprite = gold_BG;
                rankImage.sprite = goldLeafIcon;
            }
            else if (position == 2)
            {
                rankBG.sprite = silver_BG;
                rankImage.sprite = silverLeafIcon;
            }
            else if (position == 3)
            {
                rankBG.sprite = bronze_BG;
                rankImage.sprite = bronzeLeafIcon;
            }
            else
            {
                rankBG.sprite = common_BG;
                rankImage.gameObject.SetActive(false);
                rankText.gameObject.SetActive(true);

                rankText.text = position.ToString();
            }
        }
        else
        {
            rankBG.sprite = common_BG;
            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(true);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }
        }

        // The name is assigned as received, without the capitalization that SetData applies.
        playerNameText.text = player.player_name;
        teamNameText.gameObject.SetActive(false);
        playerTotalPointsText.text = player.points != null ? player.points.total_points.ToString() : "0";

        // Only this method writes the title, and SetData and SetWindowData leave it unchanged.
        if (totalLapTitleText != null)
        {
            totalLapTitleText.text = "Total Attempts";
        }

        // A null attempt list counts as zero, e.g. two entries with maxAttempts 3 show "2/3".
        int attemptsCount = player.attempt != null ? player.attempt.Count : 0;

        totalLapText.text = attemptsCount + "/" + maxAttempts.ToString();

        if (totalLapParent != null)
        {
            Image img = totalLapParent.GetComponent<Image>();
            if (img != null)
            {
                img.color = timeTrialColor;
            }
        }
        bestLapText.text = !string.IsNullOrEmpty(player.position?.best_lap) ? FormatLapTimes(player.position.best_lap) : "--";
        gamePointsText.text = player.points_meta_data != null ? player.points_meta_data.points.ToString() : "0";
        // Time trials show "-" for the fastest lap bonus, whereas the other setters show a number.
        fastestLapText.text = "-";
        // The clean-race and total values come from points, not points_meta_data as in SetData.
        cleanRaceText.text = player.points != null ? player.points.clean_race_bonus.ToString() : "0";
        totalPointsText.text = player.points != null ? player.points.total_points.ToString() : "0";
        penaltyPointsText.text = player.points_meta_data != null ? player.points_meta_data.penalty_points.ToString() : "0";
        penaltyText.text = player.points_meta_data != null ? player.points_meta_data.penalty_percentage.ToString() : "0";
        pointsValueText.text = player.points_meta_data != null ? player.points_meta_data.penalty_points.ToString() : "0";

        if (!string.IsNullOrEmpty(player.avatar_url))
        {
            avatarImage.gameObject.SetActive(true);
            defaultAvatarImage.gameObject.SetActive(false);
            ImageDownloader.Instance.DownloadImage(player.avatar_url, avatarImage, null);
        }
        else
        {
            avatarImage.gameObject.SetActive(false);
            defaultAvatarImage.gameObject.SetActive(true);
        }

        if (totalLapButton != null)
        {
            Debug.Log("TotalLap Button Object : " + totalLapButton.gameObject.name);

            totalLapButton.enabled = true;
            totalLapButton.interactable = true;
        }

        if (bgButton != null)
        {
            bgButton.onClick.RemoveAllListeners();
            bgButton.onClick.AddListener(() =>
            {
                OnOpenProfileScreen(player.user_id);
            });
        }
    }

    /// <summary>
    /// Replaces every runtime listener on totalLapButton with a single wrapper around action, so
    /// repeated calls do not stack clicks.
    /// </summary>
    public void ConfigureTimeTrialButton(UnityEngine.Events.UnityAction action)
    {
        Debug.Log("ConfigureTimeTrialButton called");

        if (totalLapButton == null)
        {
            Debug.LogError("Button NULL");
            return;
        }

        totalLapButton.onClick.RemoveAllListeners();

        totalLapButton.onClick.AddListener(() =>
        {
            Debug.Log("Button Clicked");
            // A null action is allowed; the click then only logs.
            action?.Invoke();
        });
    }

    /// <summary>
    /// Same rank logic as the other setters, but the disqualification flag is checked before the
    /// position.
    /// </summary>
    public void SetWindowData(GameData.WindowsSoloResult player)
    {
        // A disqualified player shows the disqualified label even if a valid position or -1 is
        // present.
        if (player.is_disqualified)
        {
            // DSQ STATE
            rankBG.sprite = common_BG;

            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(true);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }
        }
        else if (player.position != null && player.position.position == -1)
        {
            // WAITING STATE
            rankBG.sprite = common_BG;

            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(false);

            if (waitingObj != null)
            {
                waitingObj.SetActive(true);
            }
        }
        else if (player.position != null && player.position.position != null)
        {
            // NORMAL RANKING STATE
            rankImage.gameObject.SetActive(true);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(false);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }

            int position = player.position.position.Value;

            if (position == 1)
            {
                rankBG.sprite = gold_BG;
                rankImage.sprite = goldLeafIcon;
            }
            else if (position == 2)
            {
                rankBG.sprite = silver_BG;
                rankImage.sprite = silverLeafIcon;
            }
            else if (position == 3)
            {
                rankBG.sprite = bronze_BG;
                rankImage.sprite = bronzeLeafIcon;
            }
            else
            {
                rankBG.sprite = common_BG;
                rankImage.gameObject.SetActive(false);
                rankText.gameObject.SetActive(true);
                rankText.text = position.ToString();
            }
        }
        else
        {
            // DEFAULT / SAFE STATE
            rankBG.sprite = common_BG;

            // This branch matches the disqualified look, so a missing position looks the same as a
            // real disqualification.
            rankImage.gameObject.SetActive(false);
            rankText.gameObject.SetActive(false);
            disqualifiedText.gameObject.SetActive(true);

            if (waitingObj != null)
            {
                waitingObj.SetActive(false);
            }
        }

        // An empty or null name shows "-".
        playerNameText.text = string.IsNullOrEmpty(player.player_name) ? "-" : player.player_name;
        teamNameText.gameObject.SetActive(false);
        playerTotalPointsText.text = player.points != null ? player.points.total_points.ToString() : "0";
        totalLapText.text = !string.IsNullOrEmpty(player.total_time) ? FormatLapTimes(player.total_time) : "--";
        bestLapText.text = !string.IsNullOrEmpty(player.position?.best_lap) ? FormatLapTimes(player.position.best_lap) : "--";


        Debug.Log($"[SetWindowData] user_id={player.user_id} player_name={player.player_name} points_meta_data null? {player.points_meta_data == null} points={player.points_meta_data?.points}");


        gamePointsText.text = player.points_meta_data != null ? player.points_meta_data.points.ToString() : "0";
        // The fastest-lap text comes from best_lap_bonus on points, not from the meta data.
        fastestLapText.text = player.points != null ? player.points.best_lap_bonus.ToString() : "0";
        cleanRaceText.text = player.points != null ? player.points.clean_race_bonus.ToString() : "0";
        totalPointsText.text = player.points != null ? player.points.total_points.ToString() : "0";
        penaltyPointsText.text = player.points_meta_data != null ? player.points_meta_data.penalty_points.ToString() : "0";
        penaltyText.text = player.points_meta_data != null ? player.points_meta_data.penalty_percentage.ToString() : "0";
        pointsValueText.text = player.points_meta_data != null ? player.points_meta_data.penalty_points.ToString() : "0";


        if (!string.IsNullOrEmpty(player.avatar_url))
        {
            avatarImage.gameObject.SetActive(true);
            defaultAvatarImage.gameObject.SetActive(false);
            ImageDownloader.Instance.DownloadImage(player.avatar_url, avatarImage, null);
        }
        else
        {
            avatarImage.gameObject.SetActive(false);
            defaultAvatarImage.gameObject.SetActive(true);
        }

        Debug.Log("SetTimeTrialData Button = " + totalLapButton);

        if (totalLapButton != null)
        {
            Debug.Log("Enabling Button");

            totalLapButton.enabled = true;
            totalLapButton.interactable = true;

            // GetPersistentEventCount counts only listeners set in the Inspector, so the action
            // added by ConfigureTimeTrialButton is not included in this number.
            Debug.Log("Listeners after SetTimeTrialData = " +
                    totalLapButton.onClick.GetPersistentEventCount());
        }


        if (totalLapParent != null)
        {
            Image img = totalLapParent.GetComponent<Image>();
            if (img != null)
            {
                img.color = normalColor;
            }
        }

        // Bound last, after all texts are set; as in the other setters, the click captures this
        // call's player record.
        if (bgButton != null)
        {
            bgButton.onClick.RemoveAllListeners();
            bgButton.onClick.AddListener(() =>
            {
                OnOpenProfileScreen(player.user_id);
            });
        }
    }

}
