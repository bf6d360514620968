/*
 * Opens community pages set in the Inspector through Application.OpenURL. Each public click
 * handler passes one serialized URL to OpenLink, which logs and skips blank values, and
 * OnClickClose just hides this object.
 */
using UnityEngine;

public class CommunityController : MonoBehaviour
{
    [Header("Community Links")]
    [SerializeField] private string instagramUrl = "https://www.instagram.com/your_page/";
    [SerializeField] private string whatsappCommunityUrl = "https://chat.whatsapp.com/YOUR_INVITE_CODE";
    [SerializeField] private string telegramUrl = "https://t.me/+YOUR_INVITE_CODE";
    [SerializeField] private string facebookUrl = "https://www.facebook.com/share/g/YOUR_GROUP_ID/";
    [SerializeField] private string discordUrl = "https://discord.gg/YourInvite";

    public void OnClickInstagram()
    {
        OpenLink(instagramUrl);
    }

    public void OnClickWhatsApp()
    {
        OpenLink(whatsappCommunityUrl);
    }

    public void OnClickTelegram()
    {
        OpenLink(telegramUrl);
    }

    public void OnClickFacebook()
    {
        OpenLink(facebookUrl);
    }

    public void OnClickDiscord()
    {
        OpenLink(discordUrl);
    }

    /// <summary>
    /// A null, empty or whitespace-only URL only logs a warning, so clearing a field in the
    /// Inspector disables that button's action.
    /// </summary>
    private void OpenLink(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            Debug.LogWarning("Community URL is empty.");
            return;
        }

        Debug.Log("Opening URL: " + url);
        Application.OpenURL(url);
    }
    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }
}
