/*
 * Fills one tournament row in a registration list from a DashboardUpcomingtournamentsListData
 * record and wires its two buttons. Populate first hides every object in elementsToHide, then
 * re-activates the named text, banner and button elements, so anything in both groups ends up
 * visible. Text comes straight from the record, the banner is fetched through ImageDownloader, and
 * the registration end date is parsed and formatted. Both button handlers close the passed popup,
 * if any, before calling the dashboard controller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using static GameData;

public class RegisterFlowTournamentListItemUI : MonoBehaviour
{
    [SerializeField] private Image bannerImage;
    [SerializeField] private TextMeshProUGUI tournamentNameText;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private TextMeshProUGUI modeText; // Added for tournament mode
    [SerializeField] private TextMeshProUGUI prizeText; // For first prize
    [SerializeField] private Button registerNowButton;
    [SerializeField] private TextMeshProUGUI dateText;
    [SerializeField] private Button cardSelectButton;
    /// <summary>
    /// Used only to override the prize font; when unassigned, the prize keeps the font set on the
    /// prefab.
    /// </summary>
    public TMP_FontAsset notoSansFont;

    [SerializeField]
    private GameObject[] elementsToHide;

    public void Populate(DashboardUpcomingtournamentsListData detail, DashBoardUIScript controller, DashboardTournamentRegistrationPopupUIScript popup)
    {
        if (elementsToHide != null)
        {
            foreach (var obj in elementsToHide)
            {
                if (obj != null) obj.SetActive(false);
            }
        }

        if (registerNowButton != null)
        {
            registerNowButton.gameObject.SetActive(true);
        }
        
        if (bannerImage != null)
        {
            bannerImage.gameObject.SetActive(true);
        }
        
        if (tournamentNameText != null)
        {
            tournamentNameText.gameObject.SetActive(true);
        }
        
        if (modeText != null)
        {
            modeText.gameObject.SetActive(true);
        }
        
        if (prizeText != null)
        {
            prizeText.gameObject.SetActive(true);
        }
        
        if (dateText != null)
        {
            dateText.gameObject.SetActive(true);
        }
        
        if (description != null)
        {
            description.gameObject.SetActive(true);
        }

        if (tournamentNameText != null)
        {
            tournamentNameText.text = detail.name;
        }
        if (description != null)
        {
            description.text = detail.short_description;
        }
        
        if (modeText != null)
        {
            modeText.text = detail.mode;
        }
        
        if (prizeText != null)
        {
            // The font and its shared material are swapped together, so the material matches the
            // new font atlas before the text is assigned.
            if (notoSansFont != null)
            {
                prizeText.font = notoSansFont;
                prizeText.fontSharedMaterial = notoSansFont.material;
            }
            prizeText.text = detail.first_prize;
        }
        
        // Without a URL or a live ImageDownloader, the banner keeps whatever sprite it already
        // showed.
        if (bannerImage != null && !string.IsNullOrEmpty(detail.banner_image) && ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(detail.banner_image, bannerImage, null);
        }

        Debug.Log("registration_end_date: " + detail.registration_end_date);
        DateTime tournamentDate = DateTimeHelper.ParseISOStringToIST(detail.registration_end_date);

        // DateTime.MinValue is treated as a parse failure; in that case dateText keeps its
        // previous text and an error is logged.
        if (tournamentDate != DateTime.MinValue)
        {
            if (dateText != null)
            {
                // The formatted date is upper-cased in the current culture: month abbreviation,
                // two-digit day, year and 12-hour time with AM/PM, wrapped in rich-text colour
                // tags.
                dateText.text = "<color=#FFFFFF>Registration Ends On </color><color=#FF8900>" + tournamentDate.ToString("MMM dd yyyy, hh:mm tt").ToUpper() + "</color>";
            }
        }
        else
        {
            Debug.LogError("Failed to parse date: " + detail.registration_end_date);
        }

        if (registerNowButton != null)
        {
            // Listeners are cleared first, so a repopulated row cannot fire handlers captured for
            // an earlier record.
            registerNowButton.onClick.RemoveAllListeners();
            registerNowButton.onClick.AddListener(() => 
            {
                if (popup != null)
                {
                    popup.ClosePopup();
                }
                // The == true comparison passes true only when is_college is exactly true.
                controller.RegisterButtonClick(detail.id, detail.tournament_version, detail.is_college == true, detail.college_id, detail.college_name);
            });
        }

        if (cardSelectButton != null)
        {
            cardSelectButton.onClick.RemoveAllListeners();
            cardSelectButton.onClick.AddListener(() => 
            {
                if (popup != null)
                {
                    popup.ClosePopup();
                }
                controller.ViewTournamentDetail(detail.id, detail.banner_image, detail.format_type);
            });
        }
    }
}
