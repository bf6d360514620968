/*
 * Runs an onboarding pager that shows one page at a time and slides pages horizontally. The Next
 * button moves forward and wraps to the first page, while a quick horizontal swipe moves one page
 * either way and stops at the ends. After Start, only SlideToPage changes currentPage. While a
 * slide runs, isFading blocks further slides, clicks and swipe starts. After each slide,
 * UpdateUIFeedback syncs the buttons, page-number images and dots, and OnPlayBtnClicked marks the
 * welcome as done and opens login.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class WelcomeScreenFadeScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("Pages")]
    public List<GameObject> pages;

    [Header("Buttons")]
    public Button nextButton;
    public Button startButton;

    [Header("Pagination Dots")]
    public List<Image> paginationDots;
    public Sprite activeDotSprite;
    public Sprite inactiveDotSprite;

    [Header("Page Number Images")]
    public List<GameObject> pageNumberImages;

    [Header("Fade Settings")]
    public float fadeDuration = 0.5f;

    [Header("Swipe Settings")]
    public float swipeThreshold = 100f;
    public float swipeTime = 0.5f;

    private int currentPage = 0;
    private bool isFading = false;
    private Vector2 startDragPosition;
    private bool isDragging = false;
    private float swipeStartTime;

    private Coroutine autoScrollRoutine;

    void Start()
    {
        // Initialize pages with CanvasGroup
        for (int i = 0; i < pages.Count; i++)
        {
            // Every page gets a CanvasGroup because SlideToPage sets its alpha. Only the first
            // page starts active.
            CanvasGroup cg = pages[i].GetComponent<CanvasGroup>();
            if (cg == null)
                cg = pages[i].AddComponent<CanvasGroup>();

            if (i == 0)
            {
                cg.alpha = 1f;
                pages[i].SetActive(true);
            }
            else
            {
                cg.alpha = 1f; // prepare for smooth slide
                pages[i].SetActive(false);
            }
        }

        currentPage = 0;
        UpdateUIFeedback();

        if (nextButton != null)
            nextButton.onClick.AddListener(OnNextButtonClicked);
    }

    // ✅ Smooth slide transition
    private IEnumerator SlideToPage(int newPage, bool moveLeft)
    {
        // Exits while another slide runs or when the target is already current. This is why a
        // swipe past either end does nothing.
        if (isFading || newPage == currentPage) yield break;
        isFading = true;

        RectTransform current = pages[currentPage].GetComponent<RectTransform>();
        RectTransform next = pages[newPage].GetComponent<RectTransform>();
        CanvasGroup currentCG = pages[currentPage].GetComponent<CanvasGroup>();
        CanvasGroup nextCG = pages[newPage].GetComponent<CanvasGroup>();

        // The slide distance is the current page's width. With moveLeft and a width of 1080, the
        // current page moves from 0 to -1080 while the next enters from 1080 to 0; moving right
        // mirrors both.
        float width = ((RectTransform)pages[currentPage].transform).rect.width;

        Vector2 currentStart = Vector2.zero;
        Vector2 currentEnd = moveLeft ? new Vector2(-width, 0) : new Vector2(width, 0);

        Vector2 nextStart = moveLeft ? new Vector2(width, 0) : new Vector2(-width, 0);
        Vector2 nextEnd = Vector2.zero;

        // Show next page before animating
        next.gameObject.SetActive(true);
        next.anchoredPosition = nextStart;

        if (nextCG != null)
            nextCG.alpha = 1f;

        float t = 0;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            float lerp = Mathf.SmoothStep(0, 1, t / fadeDuration);

            current.anchoredPosition = Vector2.Lerp(currentStart, currentEnd, lerp);
            next.anchoredPosition = Vector2.Lerp(nextStart, nextEnd, lerp);

            yield return null;
        }

        // Snap pages to final positions
        current.anchoredPosition = Vector2.zero;
        next.anchoredPosition = Vector2.zero;

        if (currentCG != null)
            currentCG.alpha = 0f;

        current.gameObject.SetActive(false);

        // State and feedback change only after the animation, and isFading is released last.
        currentPage = newPage;
        UpdateUIFeedback();
        isFading = false;
    }

    // ✅ Updated to use smooth slide
    public void OnNextButtonClicked()
    {
        if (isFading) return;

        // Wraps from the last page to the first and still slides left.
        int nextIndex = currentPage + 1;
        if (nextIndex >= pages.Count)
            nextIndex = 0; // loop to first

        StartCoroutine(SlideToPage(nextIndex, true));
    }

    #region Drag/Swipe
    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("Pointer Down");
        // Presses during a slide are ignored. isDragging ensures a release counts only after a
        // recorded press.
        if (isFading) return;
        startDragPosition = eventData.position;
        swipeStartTime = Time.time;
        isDragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("Pointer up");
        if (!isDragging || isFading) return;

        Vector2 endDragPosition = eventData.position;
        float pressTime = Time.time - swipeStartTime;
        // Only horizontal travel counts. Example: pressing at x 600 and releasing at x 450 after
        // 0.3 s gives -150, which is past 100 and under 0.5 s, so it is a left swipe to the next
        // page.
        float swipeDistance = endDragPosition.x - startDragPosition.x;

        isDragging = false;

        if (Mathf.Abs(swipeDistance) > swipeThreshold && pressTime < swipeTime)
        {
            Debug.Log("VALID SWIPE");
            if (swipeDistance < 0)
            {
                Debug.Log("Swipe left");
                // Clamped to the last page instead of wrapping. On the last page this equals
                // currentPage, so SlideToPage exits.
                int left = Mathf.Min(currentPage + 1, pages.Count - 1);
                StartCoroutine(SlideToPage(left, true));
            }
            else
            {
                Debug.Log("Swipe Right");
                int right = Mathf.Max(currentPage - 1, 0);
                StartCoroutine(SlideToPage(right, false));
            }
        }
    }
    #endregion

    #region UI Feedback
    /// <summary>
    /// Lists are indexed by page position and may differ in length from pages. On the last page,
    /// Next is hidden and Start is shown.
    /// </summary>
    private void UpdateUIFeedback()
    {
        int page = currentPage;
        bool isLastPage = currentPage == pages.Count - 1;

        if (nextButton != null) nextButton.gameObject.SetActive(!isLastPage);
        if (startButton != null) startButton.gameObject.SetActive(isLastPage);

        for (int i = 0; i < pageNumberImages.Count; i++)
        {
            if (pageNumberImages[i] != null) pageNumberImages[i].SetActive(i == page);
        }

        for (int i = 0; i < paginationDots.Count; i++)
        {
            if (paginationDots[i] != null) paginationDots[i].sprite = (i == page) ? activeDotSprite : inactiveDotSprite;
        }
    }
    #endregion

    #region Play Button
    /// <summary>
    /// Records the welcome as done before pushing the login screen.
    /// </summary>
    public void OnPlayBtnClicked()
    {
        AppSessionManager.SetWelcomeDone(true);
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.loginScreen);
    }
    #endregion
}
