/*
 * Fills one notification card from a NotificationListData record and binds its buttons back to the
 * listing controller. SetData does the work: it picks a colour, icon and dot sprite from the type
 * string, shows the title and message, formats the creation time relative to today, and shows the
 * unread dot unless the session user's ID is in is_read. SetData can be called again on the same
 * card to re-render it and rebind its buttons.
 */
using global::System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attached to each notification prefab card.
/// Handles colors, type icons, unread dot and forwards click events to the controller.
/// </summary>
public class NotificationItemUI : MonoBehaviour
{
    [Header("Color Indicators")]

    [Header("Icon")]
    [SerializeField] private Image iconImage;

    [SerializeField] private Sprite scheduleIcon;   // Meeting / event icon
    [SerializeField] private Sprite systemIcon;     // Update / approved icon
    [SerializeField] private Sprite alertIcon;      // Missed / alert icon
    [SerializeField] private Sprite defaultIcon;    // Fallback for "all" type

    /// <summary>
    /// Dot sprites are picked in SetData by exact, case-sensitive comparison, while the icon and
    /// colour lookups lower-case the type first.
    /// </summary>
    [SerializeField] private Sprite scheduleDotIcon;
    [SerializeField] private Sprite systemDotIcon;
    [SerializeField] private Sprite alertDotIcon;
    [SerializeField] private Sprite defaultDotIcon;

    [Header("Texts")]
    [SerializeField] private TextMeshProUGUI categoryText;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI timeText;

    [Header("Unread Dot")]
    [SerializeField] private GameObject unreadDot;

    [Header("Delete")]
    [SerializeField] private Button deleteButton;
    [SerializeField] private Button viewDetailsButton;

    public TMP_FontAsset notoSansFont;

    /// <summary>
    /// Last record passed to SetData; the button lambdas read this field at click time, so they act
    /// on the newest data.
    /// </summary>
    private GameData.NotificationListData _data;

    // ─── Populate ────────────────────────────────────────────────────────────

    public void SetData(GameData.NotificationListData data, NotificationListingScreenController controller)
    {
        _data = data;

        // ── Type colour & icon ───────────────────────────────────────────────
        Color32 typeColor = GetTypeColor(data.type);

        // A null or empty type shows as GENERAL; any other is upper-cased, so "alert" becomes
        // ALERT.
        string categoryName = string.IsNullOrEmpty(data.type) ? "GENERAL" : data.type.ToUpper();
        categoryText.text = categoryName;
        categoryText.color = typeColor;

        if (iconImage != null)
        {
            iconImage.sprite = GetTypeIcon(data.type);
        }

        titleText.text = data.title;
        UpdateDesc(data.message);

        timeText.text = FormatTime(data.created_at);

        // ── Unread dot ───────────────────────────────────────────────────────
        bool isUnread = data.is_read == null || !data.is_read.Contains(GameSessionManager.Instance.userID);
        if (unreadDot != null)
        { 
            unreadDot.SetActive(isUnread);
        }

        // A type matching none of these four strings, including null, leaves whatever sprite the
        // dot already had.
        if(data.type == "")
        {
            unreadDot.GetComponent<Image>().sprite = defaultDotIcon;
        }
        else if(data.type == "schedule")
        {
            unreadDot.GetComponent<Image>().sprite = scheduleDotIcon;
        }
        else if (data.type == "system")
        {
            unreadDot.GetComponent<Image>().sprite = systemDotIcon;
        }
        else if (data.type == "alert")
        {
            unreadDot.GetComponent<Image>().sprite = alertDotIcon;
        }

        // ── Delete button ────────────────────────────────────────────────────
        deleteButton.onClick.RemoveAllListeners();
        deleteButton.onClick.AddListener(() => controller.DeleteItem(_data, this));

        viewDetailsButton.onClick.RemoveAllListeners();
        viewDetailsButton.onClick.AddListener(() => controller.showDetails(_data, this));
    }

    // ─── Color / Icon helpers ─────────────────────────────────────────────────

    private Color32 GetTypeColor(string type)
    {
        // The null-conditional sends a null type to the default branch; "Schedule" and "schedule"
        // both give purple.
        switch (type?.ToLower())
        {
            case "schedule": return new Color32(163, 53, 238, 255); // purple
            case "system": return new Color32(0, 180, 255, 255); // blue
            case "alert": return new Color32(255, 140, 0, 255); // orange
            default: return Color.white;
        }
    }

    private Sprite GetTypeIcon(string type)
    {
        switch (type?.ToLower())
        {
            case "schedule": return scheduleIcon;

            case "system": return systemIcon;

            case "alert": return alertIcon;

            default: return defaultIcon;
        }
    }

    /// <summary>
    /// Font and material are set before the text so it is laid out with the assigned asset;
    /// ForceMeshUpdate rebuilds the text mesh at once instead of at the next render.
    /// </summary>
    public void UpdateDesc(string desc) //for handling composite characters
    {
        if (notoSansFont != null)
        {
            descriptionText.font = notoSansFont;
            descriptionText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("NotificationItemUI: notoSansFont is not assigned in the Inspector.");
        }

        descriptionText.text = desc;
        descriptionText.ForceMeshUpdate();
       
    }


    private string FormatTime(string isoDate)
    {
        if (string.IsNullOrEmpty(isoDate)) return "";

        // RoundtripKind keeps a trailing Z or offset, so UTC text parses with Utc kind; text that
        // cannot be parsed is shown unchanged.
        if (!DateTime.TryParse(
                isoDate,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind,
                out DateTime date))
        {
            return isoDate;
        }

        DateTime localDate = date.ToLocalTime();

        DateTime today = DateTime.Today;
        string timePart = localDate.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture);

        // Example: a time of 15:05 local today shows "3:05 PM", the same time the day before shows
        // "Yesterday, 3:05 PM", and older times get day, short month and year in front.
        if (localDate.Date == today)
            return $"{timePart}";

        if (localDate.Date == today.AddDays(-1))
            return $"Yesterday, {timePart}";

        return $"{localDate.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture)}, {timePart}";
    }
}
