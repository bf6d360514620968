/*
 * Fills one participant row from a GameData.GetParticipantList entry. SetData writes the serial
 * number and the player, team, car and driver texts. Then, only when an ImageDownloader instance
 * exists, it starts downloads for the avatar, car thumbnail and driver preview, or falls back to
 * the matching default sprite. Missing car or driver objects and empty strings become placeholder
 * text instead of errors.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ParticipantCellUI : MonoBehaviour
{
    public TextMeshProUGUI serialNumberText;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI carNameText;
    public TextMeshProUGUI carYearText;
    public TextMeshProUGUI driverNameText;
    public TextMeshProUGUI driverAgeText;

    public Image playerProfileImage;
    public Image carImage;
    public Image driverImage;

    public Sprite defaultPlayerSprite;
    public Sprite defaultCarSprite;
    public Sprite defaultDriverSprite;

    /// <summary>
    /// serialNumber is shown as given, so 7 becomes "7". Only serialNumberText is null-checked;
    /// every other text and image field must be assigned.
    /// </summary>
    public void SetData(GameData.GetParticipantList participant, int serialNumber)
    {
        // Serial Number
        if (serialNumberText != null)
        {
            serialNumberText.text = serialNumber.ToString();
        }

        // Player Name
        playerNameText.text = string.IsNullOrEmpty(participant.player_name) ? "-" : participant.player_name;

        // Team Name
        teamNameText.text = string.IsNullOrEmpty(participant.team_name) ? "" : participant.team_name;

        // Car Name
        carNameText.text = participant.selected_car == null || string.IsNullOrEmpty(participant.selected_car.car_name) ? "-" : participant.selected_car.car_name;

        // Car Year
        carYearText.text = participant.selected_car == null || !participant.selected_car.year.HasValue ? "-" : participant.selected_car.year.ToString();

        // Driver Name
        driverNameText.text = participant.driver == null || string.IsNullOrEmpty(participant.driver.driver_name) ? "-" : participant.driver.driver_name;

        // Driver Age
        driverAgeText.text = participant.driver == null || !participant.driver.age.HasValue ? "-" : participant.driver.age.ToString();

        // With no downloader instance none of the three images is touched, so a reused cell keeps
        // whatever sprites it already had.
        if (ImageDownloader.Instance != null)
        {
            Debug.Log("Download Images");
            if (!string.IsNullOrEmpty(participant.avatar_url))
            {
                ImageDownloader.Instance.DownloadImage(participant.avatar_url, playerProfileImage);
            }
            else
            {
                playerProfileImage.sprite = defaultPlayerSprite;
            }

            if (participant.selected_car != null && !string.IsNullOrEmpty(participant.selected_car.thumbnail))
            {
                ImageDownloader.Instance.DownloadImage(participant.selected_car.thumbnail, carImage);
            }
            else
            {
                carImage.sprite = defaultCarSprite;
            }

            if (participant.driver != null && !string.IsNullOrEmpty(participant.driver.preview_image))
            {
                ImageDownloader.Instance.DownloadImage(participant.driver.preview_image, driverImage);
            }
            else
            {
                driverImage.sprite = defaultDriverSprite;
            }
        }
    }
}
