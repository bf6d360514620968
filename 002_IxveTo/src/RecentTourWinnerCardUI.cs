/*
 * Fills one recent-tournament-winner card from a list entry, using the DashBoardUIScript
 * controller for sprites, fonts, flags, name formatting and profile navigation. The entry's title
 * drives both the position label and the theme: "1", "2" and "3" get gold, silver and bronze art,
 * and other numbers or non-numeric category titles get the common art with the blur hidden.
 * is_team chooses between the team and player fields and decides which profile screen the card
 * button opens. Most serialized references are null-checked before use, so a card prefab may leave
 * optional elements unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecentTourWinnerCardUI : MonoBehaviour
{
    [Header("Functional Layout Interaction Buttons")]
    [SerializeField] private Button cardButton;

    [Header("Explicit Element Reference Fields")]
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image blurImage;
    [SerializeField] private Image circleImage;
    [SerializeField] private Image avatarImage;
    [SerializeField] private Image countryFlagImage;
    [SerializeField] private TextMeshProUGUI playerNameText;
    [SerializeField] private TextMeshProUGUI countryNameText;
    [SerializeField] private TextMeshProUGUI tournamentNameText;
    [SerializeField] private Image leafIconImage;
    [SerializeField] private TextMeshProUGUI rankText;
    [SerializeField] private TextMeshProUGUI prizeText;
    [SerializeField] private TextMeshProUGUI positionTitleText;

    public void Populate(GameData.DashboardRecentTourWinnersListData detail, DashBoardUIScript controller)
    {
        // 0. Update Rank Title Position Label
        if (positionTitleText != null)
        {
            positionTitleText.text = GetPositionTitle(detail.title);
        }

        // 1. Configure Interaction Button
        if (cardButton != null)
        {
            // Listeners are cleared first, so populating the same card again does not stack click
            // handlers.
            cardButton.onClick.RemoveAllListeners();
            cardButton.onClick.AddListener(() =>
            {
                // The lambda captures detail. A team opens by team_id, and a player opens by
                // player_id, falling back to the entry's id when player_id is empty.
                if (detail.is_team)
                {
                    controller.OnOpenTeamProfileScreen(detail.team_id);
                }
                else
                {
                    controller.OnOpenProfileScreen(!string.IsNullOrEmpty(detail.player_id) ? detail.player_id : detail.id);
                }
            });
        }

        // 2. Background Themes
        if (detail.title == "1")
        {
            if (backgroundImage != null) backgroundImage.sprite = controller.gold_BG;
            if (blurImage != null) blurImage.sprite = controller.gold_Blur;
            if (circleImage != null) circleImage.sprite = controller.gold_Circle;
        }
        else if (detail.title == "2")
        {
            if (backgroundImage != null) backgroundImage.sprite = controller.silver_BG;
            if (blurImage != null) blurImage.sprite = controller.silver_Blur;
            if (circleImage != null) circleImage.sprite = controller.silver_Circle;
        }
        else if (detail.title == "3")
        {
            if (backgroundImage != null) backgroundImage.sprite = controller.bronze_BG;
            if (blurImage != null) blurImage.sprite = controller.bronze_Blur;
            if (circleImage != null) circleImage.sprite = controller.bronze_Circle;
        }
        else
        {
            if (backgroundImage != null) backgroundImage.sprite = controller.common_BG;
            // Ranks from 4 down, and any non-numeric title, hide the blur image instead of
            // swapping its sprite.
            if (blurImage != null) blurImage.gameObject.SetActive(false);  // 🔥 Hide blur for 4th and below
            if (circleImage != null) circleImage.sprite = controller.common_Circle;

            // Rank Leaf Icon & Rank Label Visuals
            int rankValue;
            // A non-numeric title, such as a category name, hides both the leaf icon and the rank
            // label. The leaf's sprite is still set to the controller's trophy icon.
            if (!int.TryParse(detail.title, out rankValue))
            {
                // Category Title (e.g. "Top Student", "Top Trainer") – Use trophy instead of leaf
                if (leafIconImage != null)
                {
                    leafIconImage.gameObject.SetActive(false); // 👈 FORCE HIDE leaf icon if present in prefab
                    leafIconImage.sprite = controller.trophyIcon;
                }
                if (rankText != null) rankText.gameObject.SetActive(false);
            }
            else
            {
                if (blurImage != null) blurImage.gameObject.SetActive(false);  // 🔥 Hide blur for numbered ranks
                // Numeric Rank (e.g. rank 6) – Leafs hidden in hierarchy
                if (circleImage != null) circleImage.sprite = controller.common_Circle;
                if (leafIconImage != null) leafIconImage.gameObject.SetActive(false);

                // Rank Number Label keeps the rank but stays hidden
                if (rankText != null)
                {
                    // The rank number is written into the label even though the label is then
                    // hidden.
                    rankText.text = detail.title;
                    rankText.gameObject.SetActive(false);
                }
            }
        }

        // 3. Assign Name, Country, and Avatar (dynamic team/player resolution)
        bool isTeam = detail.is_team;
        // Team entries use the team name, country and logo, and player entries the player
        // equivalents. The name always passes through the controller's FormatWinnerDisplayName.
        string displayName = controller.FormatWinnerDisplayName(isTeam ? detail.team_name : detail.player_name);
        string countryName = isTeam ? detail.team_country : detail.player_country;
        string avatarUrl = isTeam ? detail.team_logo_url : detail.player_avatar_url;

        if (avatarImage != null)
        {
            avatarImage.enabled = true;
            // GetChild(0) requires avatarImage to have at least one child, otherwise Unity throws.
            // The alternative avatar is hidden here and shown again only when there is no avatar
            // URL.
            avatarImage.transform.GetChild(0).gameObject.SetActive(false); // 🔥 Hide Transparent Alternative Avatar object (child index 0)
        }

        if (playerNameText != null)
        {
            playerNameText.text = displayName;
        }

        if (countryNameText != null)
        {
            countryNameText.text = countryName;
        }

        if (tournamentNameText != null)
        {
            tournamentNameText.text = detail.tournament_name;
        }

        if (prizeText != null)
        {
            // The font is swapped before the text is set. When the font is missing, an error is
            // logged but the prize text is still assigned with the existing font.
            if (controller.notoSansFont != null)
            {
                prizeText.font = controller.notoSansFont;
                prizeText.fontSharedMaterial = controller.notoSansFont.material;
            }
            else
            {
                Debug.LogError("RecentTourWinnerCardUI: notoSansFont is not assigned on DashBoardUIScript.");
            }
            prizeText.text = detail.prize;
            prizeText.ForceMeshUpdate(); // Prevent layout collapse
        }

        if (!string.IsNullOrEmpty(avatarUrl))
        {
            if (ImageDownloader.Instance != null && avatarImage != null)
            {
                // When ImageDownloader has no instance, the avatar keeps whatever sprite it
                // already had.
                ImageDownloader.Instance.DownloadImage(avatarUrl, avatarImage);
            }
        }
        else
        {
            if (avatarImage != null)
            {
                avatarImage.enabled = true;
                avatarImage.transform.GetChild(0).gameObject.SetActive(true); // 🔥 Show alternative Avatar (child index 0) when no server image
                // Without a URL, the alternative avatar child is shown and the controller's
                // default player sprite is used.
                avatarImage.sprite = controller.defaultPlayerImage;
            }
        }

        // 5. Assign Country Flag
        if (countryFlagImage != null)
        {
            // The flag shows only when the country name is non-empty and the controller returns a
            // sprite for it; otherwise the flag object is hidden.
            if (string.IsNullOrEmpty(countryName))
            {
                countryFlagImage.gameObject.SetActive(false);
            }
            else
            {
                Sprite flag = controller.GetCountryFlag(countryName);
                if (flag != null)
                {
                    countryFlagImage.gameObject.SetActive(true);
                    countryFlagImage.sprite = flag;
                }
                else
                {
                    countryFlagImage.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// For example, "1" gives "Winner", "5" and "05" both give "Position : 5", and "Top Student" is
    /// returned unchanged. A null title is returned as null, since int.TryParse fails on it.
    /// </summary>
    private string GetPositionTitle(string title)
    {
        switch (title)
        {
            case "1": return "Winner";
            case "2": return "Runner Up";
            case "3": return "2nd Runner Up";
            default:
                if (int.TryParse(title, out int pos))
                {
                    return "Position : " + pos;
                }
                return title;
        }
    }
}
