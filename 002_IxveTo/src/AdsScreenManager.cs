/*
 * Plays a one-time sequence of ads when the object is enabled, building one prefab item per URL in
 * GameData.Instance.AdUrls under adContainer. Video URLs, as judged by ImageDownloader.IsVideoUrl,
 * get a prepared VideoPlayer; other URLs get an Image that ImageDownloader fills. The coroutine
 * then shows the items one at a time: it picks a background sprite, fades the item and cg_BG in,
 * waits for the video to end or for displayDuration, fades out, and finally calls
 * StartupFlowController.CheckFlow. The skip button sets isSkipped, which every wait loop checks,
 * and calls CheckFlow itself. On disable the items are destroyed and their URLs are evicted from
 * ImageDownloader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class AdsScreenManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to the most recently awakened instance and never cleared here.
    /// </summary>
    public static AdsScreenManager Instance;
    /// <summary>
    /// Fade writes to this group without a null check, so it must be assigned, and it rises and
    /// falls with every item.
    /// </summary>
    public CanvasGroup cg_BG;
    [Header("UI References")]
    public RectTransform adContainer;
    public GameObject adPrefab;
    public Button skipButton;
    /// <summary>
    /// Both fields are reset in OnEnable, so each enable starts again from the first ad with skip
    /// cleared.
    /// </summary>
    private int currentIndex = 0;
    private bool isSkipped = false;

    [Header("Settings")]
    public float displayDuration = 3f;
    /// <summary>
    /// Seconds for each fade, so an image item takes 0.8 + 3 + 0.8 = 4.6 s with the defaults.
    /// </summary>
    public float fadeDuration = 0.8f;

    /// <summary>
    /// Holds the items in URL order, so currentIndex picks both the item and its background.
    /// </summary>
    private List<GameObject> spawnedAds = new List<GameObject>();

    [Header("Background Images")]
    public Image backgroundImage;
    public List<Sprite> backgroundSprites = new List<Sprite>();
    private CanvasGroup backgroundCanvasGroup;

    private void Awake()
    {
        Instance = this;

        // The listener is added once in Awake rather than in OnEnable, so repeated enables do not
        // stack click handlers.
        if (skipButton != null)
            skipButton.onClick.AddListener(OnSkipClicked);

        if (backgroundImage != null)
        {
            backgroundCanvasGroup = backgroundImage.GetComponent<CanvasGroup>();

            // A CanvasGroup is added if absent so the loop and FadeAdAndBackground always have an
            // alpha to drive.
            if (backgroundCanvasGroup == null)
            {
                backgroundCanvasGroup = backgroundImage.gameObject.AddComponent<CanvasGroup>();
            }
        }
    }

    private void OnEnable()
    {
        isSkipped = false;
        currentIndex = 0;

        StartCoroutine(ProcessAdsFlow());
    }

    private void OnDisable()
    {
        // The null check skips items that were already destroyed elsewhere.
        foreach (GameObject go in spawnedAds)
        {
            if (go != null)
                Destroy(go);
        }
        spawnedAds.Clear();

        // Eviction is skipped when either singleton or the URL list is gone.
        List<string> urls = GameData.Instance != null ? GameData.Instance.AdUrls : null;
        if (urls != null && ImageDownloader.Instance != null)
            ImageDownloader.Instance.EvictUrls(urls);
    }

    IEnumerator ProcessAdsFlow()
    {
        List<string> urls = GameData.Instance.AdUrls;

        // With no URLs there is nothing to show; the skip goes on with StartupFlowController.CheckFlow.
        if (urls == null || urls.Count == 0)
        {
            OnSkipClicked();
            yield break;
        }

        // Clears items left from an earlier run before the new ones are built.
        foreach (GameObject g in spawnedAds) Destroy(g);
        spawnedAds.Clear();

        foreach (string url in urls)
        {
            // The prefab needs a CanvasGroup on its root, since cg is used unchecked; the Image
            // and VideoPlayer are optional and are found even when inactive.
            GameObject instance = Instantiate(adPrefab, adContainer);
            CanvasGroup cg = instance.GetComponent<CanvasGroup>();
            Image img = instance.GetComponentInChildren<Image>(true);
            VideoPlayer vp = instance.GetComponentInChildren<VideoPlayer>(true);

            // Items start invisible so only the current one appears once it fades in.
            cg.alpha = 0;

            if (ImageDownloader.Instance.IsVideoUrl(url))
            {
                if (img != null) img.gameObject.SetActive(false);

                if (vp != null)
                {
                    vp.gameObject.SetActive(true);
                    vp.url = url;
                    vp.prepareCompleted += (source) => { };
                    // Preparing every video up front lets loading overlap with the ads shown
                    // before it.
                    vp.Prepare();
                }
            }
            else
            {
                if (vp != null) vp.gameObject.SetActive(false);

                if (img != null)
                {
                    img.gameObject.SetActive(true);
                    // Images download while earlier ads are on screen.
                    ImageDownloader.Instance.DownloadImage(url, img);
                }
            }

            spawnedAds.Add(instance);
        }

        currentIndex = 0;

        while (currentIndex < spawnedAds.Count)
        {
            if (isSkipped) yield break;

            // -------------------------
            // BACKGROUND
            // -------------------------
            SetBackground(currentIndex);

            // Make background visible once
            if (backgroundCanvasGroup != null)
                backgroundCanvasGroup.alpha = 1f;

            // -------------------------
            // AD
            // -------------------------
            GameObject currentItem = spawnedAds[currentIndex];
            CanvasGroup cg = currentItem.GetComponent<CanvasGroup>();
            VideoPlayer vp = currentItem.GetComponentInChildren<VideoPlayer>();

            yield return StartCoroutine(Fade(cg, 0f, 1f));

            // Image items deactivate the player object, so activeSelf separates video items from
            // image items.
            if (vp != null && vp.gameObject.activeSelf)
            {
                bool playbackFailed = false;
                // The lambda sets the captured flag, which lets a load error end the wait below
                // instead of hanging.
                vp.errorReceived += (source, message) => playbackFailed = true;
                vp.Play();
                // Waits for playback to start; a load error or a skip also ends this wait.
                yield return new WaitUntil(() => vp.isPlaying || playbackFailed || isSkipped);

                if (isSkipped) yield break;

                // Leaves 0.1 s before the clip's length or as soon as playback stops; a 10 s clip
                // exits at 9.9 s, and a failed video skips the loop at once.
                while (vp.isPlaying && vp.time < vp.length - 0.1f)
                {
                    if (isSkipped) yield break;

                    yield return null;
                }

                vp.Stop();
            }
            else
            {
                float timer = 0;

                // Time.deltaTime is summed each frame, so the wait lasts displayDuration seconds
                // whatever the frame rate.
                while (timer < displayDuration)
                {
                    if (isSkipped) yield break;

                    timer += Time.deltaTime;
                    yield return null;
                }
            }

            yield return StartCoroutine(Fade(cg, 1f, 0f));

            currentIndex++;
        }
        // Reached only when every item ran without a skip; a skip calls CheckFlow from
        // OnSkipClicked instead.
        StartupFlowController.CheckFlow();
    }

    /// <summary>
    /// Drives both the item and cg_BG through the same values; Mathf.Lerp clamps the ratio at 1,
    /// and the final assignment lands exactly on end even if the last frame stopped short.
    /// </summary>
    IEnumerator Fade(CanvasGroup cg, float start, float end)
    {
        float timer = 0;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;

            cg.alpha = Mathf.Lerp(start, end, timer / fadeDuration);
            cg_BG.alpha = Mathf.Lerp(start, end, timer / fadeDuration);

            yield return null;
        }

        cg.alpha = end;
        cg_BG.alpha = end;
    }

    /// <summary>
    /// Also called when the URL list is empty; the running loop sees isSkipped at its next check
    /// and stops, and each call runs CheckFlow again.
    /// </summary>
    public void OnSkipClicked()
    {
        isSkipped = true;
        StartupFlowController.CheckFlow();
    }

    void SetBackground(int adIndex)
    {
        if (backgroundImage == null)
        {
            Debug.LogWarning("[AdsScreenManager] Background Image is not assigned.");
            return;
        }

        if (backgroundSprites == null || backgroundSprites.Count == 0)
        {
            Debug.LogWarning("[AdsScreenManager] No background sprites assigned.");
            return;
        }

        // Map ad index -> background index
        int backgroundIndex = adIndex % backgroundSprites.Count;

        // Sprites repeat in a cycle: with 3 sprites the fifth ad (index 4) gets 4 % 3 = 1, logged
        // as "Ad 5 -> Background 2".
        backgroundImage.sprite = backgroundSprites[backgroundIndex];

        Debug.Log($"[AdsScreenManager] Ad {adIndex + 1} -> Background {backgroundIndex + 1}");
    }

    /// <summary>
    /// Uses the same interpolation as Fade but drives backgroundCanvasGroup instead of cg_BG and
    /// tolerates a null on either group.
    /// </summary>
    IEnumerator FadeAdAndBackground(CanvasGroup adCanvasGroup, float start, float end)
    {
        float timer = 0;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;

            float value = Mathf.Lerp(start, end, timer / fadeDuration);

            if (adCanvasGroup != null)
                adCanvasGroup.alpha = value;

            if (backgroundCanvasGroup != null)
                backgroundCanvasGroup.alpha = value;

            yield return null;
        }

        if (adCanvasGroup != null)
            adCanvasGroup.alpha = end;

        if (backgroundCanvasGroup != null)
            backgroundCanvasGroup.alpha = end;
    }

}
