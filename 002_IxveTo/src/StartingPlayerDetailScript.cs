/*
 * Shows a timed popup with one racer's name and profile, driver and car images, then hands control
 * back to the race manager. Awake hides the object. ShowStartingSinglePlayerDetail passes the
 * first racer position to Initialize, which sets the name, picks an image source by game mode and
 * starts a coroutine. The coroutine fades in, holds, fades out, deactivates the object and then
 * calls StartRaceSession. Images come from default sprites in practice or default-asset mode, from
 * the participant response in quick race time trial, and otherwise from game details and dashboard
 * data, with each download handed to ImageDownloader along with the target Image.
 */
using System.Collections;
using IxveTo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartingPlayerDetailScript : MonoBehaviour
{
    [Header("UI References")]
    public CanvasGroup canvasGroup;

    public TMP_Text playerNameText;

    public Image profileImage;
    public Image driverImage;
    public Image carImage;

    [Header("Default")]
    public Sprite defaultDriverSprite;
    public Sprite defaultCarSprite;
    public Sprite defaultProfileSprite;

    /// <summary>
    /// Looked up once in Awake; both the entry point and the end of the popup routine depend on it.
    /// </summary>
    Race_Manager raceManager;

    [Header("Animation")]
    public float fadeInTime = 0.5f;
    /// <summary>
    /// Private and not serialized, so unlike the fade times it cannot be changed in the Inspector;
    /// the popup stays fully visible for 8 seconds between the fades.
    /// </summary>
    float displayTime = 8f;
    public float fadeOutTime = 0.5f;

    void Awake()
    {
        raceManager = FindFirstObjectByType<Race_Manager>();
        canvasGroup.alpha = 0f;
        // The object starts inactive, so Initialize must reactivate it before calling
        // StartCoroutine, because Unity cannot start coroutines on an inactive GameObject.
        gameObject.SetActive(false);
    }

    public void ShowStartingSinglePlayerDetail()
    {
        if (raceManager == null)
        {
            Debug.LogError("Race_Manager not found.");
            return;
        }

        if (raceManager.positions == null || raceManager.positions.Count == 0)
        {
            Debug.LogWarning("No racer positions available.");
            return;
        }

        // Only index 0 of positions is shown; any other racers are ignored.
        Initialize(raceManager.positions[0]);
    }

    public void Initialize(Race_Manager.Racer_Position racerPosition)
    {
        // A null position leaves the popup hidden, so StartRaceSession is never reached through
        // this path.
        if (racerPosition == null)
            return;

        playerNameText.text = racerPosition.Name;

        // In the participant path this may overwrite the name that was just set.
        LoadPlayerImages();

        gameObject.SetActive(true);
        StartCoroutine(ShowPopupRoutine());
    }

    IEnumerator ShowPopupRoutine()
    {
        // With fadeInTime 0.5 at 60 fps, deltaTime is about 0.0167, so alpha rises about 0.033 per
        // frame over roughly 30 frames; Mathf.Lerp clamps, so overshooting on the last frame still
        // gives 1.
        float t = 0f;

        // Fade In
        while (t < fadeInTime)
        {
            t += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, t / fadeInTime);
            yield return null;
        }

        // If fadeInTime is 0 or less the loop is skipped and this line shows the panel at once.
        canvasGroup.alpha = 1f;

        // WaitForSeconds uses scaled time, so with Time.timeScale at 0 the hold never ends.
        yield return new WaitForSeconds(displayTime);

        t = 0f;
        while (t < fadeOutTime)
        {
            t += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, t / fadeOutTime);
            yield return null;
        }

        canvasGroup.alpha = 0f;
        gameObject.SetActive(false);

        if (raceManager != null)
        {
            // The race session begins only after the fade-out has finished and the popup is gone.
            raceManager.StartRaceSession();
        }
    }

    void LoadPlayerImages()
    {
        // Practice and the default-asset flag are checked first, so either one wins over the quick
        // race time trial branch.
        bool isPractice = GameSessionManager.Instance.currentGameMode == GameMode.Practice;
        bool usingDefaultAsset = DefaultAssetManager.Instance != null && DefaultAssetManager.Instance.LoadDefalutAsset;

        if (isPractice || usingDefaultAsset)
        {
            Debug.Log("Practice/Default Asset mode. Loading default images.");
            LoadDefaultImages();
        }
        else if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
        {
            Debug.Log("Quick Race Time Trial mode. Loading images from GetParticipant API.");
            LoadImagesFromParticipantAPI();
        }
        else
        {
            Debug.Log("Other game mode. Loading images from Game Details.");
            LoadImagesFromGameDetails();
        }
    }

    void LoadImagesFromParticipantAPI()
    {
        // Every early exit below falls back to the full set of default sprites.
        string currentUserId = GameSessionManager.Instance.userID;

        if (string.IsNullOrEmpty(currentUserId))
        {
            Debug.LogWarning("Current User ID is empty.");
            LoadDefaultImages();
            return;
        }

        GameData.GetParticipantDetails participantResponse = GameData.Instance?.getParticipantDetails;

        if (participantResponse == null || participantResponse.data == null || participantResponse.data.participants == null)
        {
            Debug.LogWarning("GetParticipant response or participants list is null.");
            LoadDefaultImages();
            return;
        }

        // Find returns the first participant whose player_id equals the user ID exactly; if the ID
        // appears twice, the later entries are ignored.
        GameData.ParticipantData currentPlayer =
            participantResponse.data.participants.Find(
                p => p.player_id == currentUserId
            );

        if (currentPlayer == null)
        {
            Debug.LogWarning("Current player not found in GetParticipant API. User ID = " + currentUserId);
            LoadDefaultImages();
            return;
        }

        Debug.Log("Participant found: " + currentPlayer.player_name);

        // Optional: Update player name if needed
        if (!string.IsNullOrEmpty(currentPlayer.player_name))
        {
            // Replaces the racer-position name only when the participant name is non-empty.
            playerNameText.text = currentPlayer.player_name;
        }

        // Load Profile Image
        LoadParticipantProfileImage(currentPlayer.avatar_url);

        // Load Driver Image
        string driverPreviewImage = "";

        // These strings start empty, so a missing driver or car object sends the helper to its
        // default sprite.
        if (currentPlayer.driver != null)
        {
            driverPreviewImage = currentPlayer.driver.preview_image;
        }

        LoadParticipantDriverImage(driverPreviewImage);

        // Load Car Image
        string carThumbnail = "";

        if (currentPlayer.selected_car != null)
        {
            carThumbnail = currentPlayer.selected_car.thumbnail;
        }

        LoadParticipantCarImage(carThumbnail);
    }

    /// <summary>
    /// The three participant helpers follow the same steps: skip when the target Image is null, use
    /// the default sprite for an empty URL or a missing downloader, and otherwise download. The
    /// profile helper also re-enables the Image in both branches.
    /// </summary>
    void LoadParticipantProfileImage(string profileUrl)
    {
        if (profileImage == null)
            return;

        if (!string.IsNullOrEmpty(profileUrl))
        {
            profileImage.enabled = true;

            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(profileUrl, profileImage);
            }
            else
            {
                Debug.LogWarning("ImageDownloader.Instance is NULL.");
                profileImage.sprite = defaultProfileSprite;
            }
        }
        else
        {
            profileImage.enabled = true;
            profileImage.sprite = defaultProfileSprite;
        }
    }

    void LoadParticipantDriverImage(string driverUrl)
    {
        if (driverImage == null)
            return;

        if (!string.IsNullOrEmpty(driverUrl))
        {
            Debug.Log("Loading participant driver image: " + driverUrl);

            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(driverUrl, driverImage);
            }
            else
            {
                driverImage.sprite = defaultDriverSprite;
            }
        }
        else
        {
            Debug.LogWarning("Participant driver preview image is empty.");
            driverImage.sprite = defaultDriverSprite;
        }
    }

    void LoadParticipantCarImage(string carUrl)
    {
        if (carImage == null)
            return;

        if (!string.IsNullOrEmpty(carUrl))
        {
            Debug.Log("Loading participant car image: " + carUrl);

            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(carUrl, carImage);
            }
            else
            {
                carImage.sprite = defaultCarSprite;
            }
        }
        else
        {
            Debug.LogWarning("Participant car thumbnail is empty.");
            carImage.sprite = defaultCarSprite;
        }
    }

    /// <summary>
    /// This is the fallback for several paths; each Image is null-checked on its own, so a partly
    /// wired prefab still gets its defaults.
    /// </summary>
    void LoadDefaultImages()
    {
        if (driverImage != null)
            driverImage.sprite = defaultDriverSprite;

        if (carImage != null)
            carImage.sprite = defaultCarSprite;

        if (profileImage != null)
        {
            profileImage.enabled = true;
            profileImage.sprite = defaultProfileSprite;
        }
    }

    /// <summary>
    /// Driver and car come from the first entries of the game-details lists, and the profile comes
    /// from the dashboard listing.
    /// </summary>
    void LoadImagesFromGameDetails()
    {
        LoadDriverImageFromGameDetails();
        LoadCarImageFromGameDetails();
        LoadProfileImageFromDashboard();
    }

    void LoadDriverImageFromGameDetails()
    {
        string driverPreviewImage = "";

        var drivers = GameData.Instance?.gameDetailsResponse?.data?.drivers;

        if (drivers != null && drivers.Count > 0)
        {
            // The nested driver's preview image is preferred. For example, if drivers[0].driver is
            // null or has an empty preview_image, the entry's own preview_image is used instead.
            driverPreviewImage = drivers[0].driver?.preview_image;

            if (string.IsNullOrEmpty(driverPreviewImage))
                driverPreviewImage = drivers[0].preview_image;
        }

        if (!string.IsNullOrEmpty(driverPreviewImage) && ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(driverPreviewImage, driverImage);
        }
        else
        {
            driverImage.sprite = defaultDriverSprite;
        }
    }

    void LoadCarImageFromGameDetails()
    {
        string carThumbnail = "";

        var cars = GameData.Instance?.gameDetailsResponse?.data?.cars;

        if (cars != null && cars.Count > 0)
        {
            carThumbnail = cars[0].car?.thumbnail;

            if (string.IsNullOrEmpty(carThumbnail))
                carThumbnail = cars[0].car?.thumbnail;
        }

        if (!string.IsNullOrEmpty(carThumbnail) && ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(carThumbnail, carImage);
        }
        else
        {
            carImage.sprite = defaultCarSprite;
        }
    }

    void LoadProfileImageFromDashboard()
    {
        // The null-conditional chain plus ?? turns any missing link into an empty string, which
        // selects the default sprite below.
        string profileUrl =
            GameData.Instance?.getDashboardListingDetails?.data?.player?.avatar_url
            ?? "";

        if (!string.IsNullOrEmpty(profileUrl) && ImageDownloader.Instance != null)
        {
            profileImage.enabled = true;
            ImageDownloader.Instance.DownloadImage(profileUrl, profileImage);
        }
        else
        {
            profileImage.enabled = true;
            profileImage.sprite = defaultProfileSprite;
        }
    }
}
