/*
 * Buttons on a follow-us panel each send one link, set in the Inspector, through OpenUrl. OpenUrl
 * opens the link with the platform's handler, or logs a warning if the link is blank. The close
 * button only deactivates the panel.
 */
using UnityEngine;

public class FollowUsController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so when there are several instances the last one to wake is held here.
    /// </summary>
    public static FollowUsController Instance;
    [Header("Social Media URLs")]
    [SerializeField] private string instagramUrl = "https://instagram.com/";
    [SerializeField] private string youtubeUrl = "https://youtube.com/";
    [SerializeField] private string discordUrl = "https://discord.gg/exampleinvite";
    [SerializeField] private string twitterUrl = "https://x.com/";
    [SerializeField] private string facebookUrl = "https://facebook.com/";
    [SerializeField] private string linkedinUrl = "https://linkedin.com/";
    void Awake()
    {
        Instance = this;
    }
    public void OnClickInstagram()
    {
        OpenUrl(instagramUrl);
    }

    public void OnClickYoutube()
    {
        OpenUrl(youtubeUrl);
    }

    public void OnClickDiscord()
    {
        OpenUrl(discordUrl);
    }

    public void OnClickTwitter()
    {
        OpenUrl(twitterUrl);
    }

    public void OnClickFacebook()
    {
        OpenUrl(facebookUrl);
    }

    /// <summary>
    /// Null and empty links are both skipped, so clearing a field in the Inspector makes that
    /// button only log a warning.
    /// </summary>
    private void OpenUrl(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
        else
        {
            Debug.LogWarning("URL is empty.");
        }
    }
    public void OnClickCloseButton()
    {
        // This only hides the panel, so the object and Instance stay valid for reactivation.
        this.gameObject.SetActive(false);
    }

    public void OnClickLinkedIn()
    {
        OpenUrl(linkedinUrl);
    }
}
