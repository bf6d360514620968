/*
 * Drives a paged carousel on a ScrollRect by placing its content at x = -page × scrollAmount.
 * InitAfterLayout sizes every page and the content once layout settles. Update eases the content
 * toward targetPosition while isTransitioning is set. During a drag the content follows the
 * pointer; release, the Next button and the auto-scroll steps set targetPosition and raise that
 * flag, while SetPage jumps directly. In auto mode, each arrival schedules the next page two
 * seconds later, and after the last page the carousel snaps back to the first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WelcomeScreenScript : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public ScrollRect scrollRect;
    /// <summary>
    /// Width of one page in content units, set by InitAfterLayout. Page positions and the drag
    /// threshold derive from it.
    /// </summary>
    public float scrollAmount;
    private Vector2 startDragPosition;
    private Vector2 initialPosition;
    public Vector2 targetPosition;
    public Vector2 prevTargetPosition;
    public bool isDragging;
    public bool isTransitioning;
    public float smoothSpeed = 10f; // Adjust the speed of smoothing
    public bool autoScroll;
    public bool useAnim;
    /// <summary>
    /// Most negative x the content may reach, equal to -(pages.Count - 1) × scrollAmount.
    /// </summary>
    public float maxDistance;

    private float endPos;
    private float startPos;
    /// <summary>
    /// :::: NEW CUSTOM Fields ::::
    /// </summary>

    [Header("New Custom Fields")]
    public Button nextButton;
    public Button startButton;
    public System.Collections.Generic.List<Image> paginationDots;
    public Sprite activeDotSprite;
    public Sprite inactiveDotSprite;

    public System.Collections.Generic.List<GameObject> pages;
    public System.Collections.Generic.List<GameObject> pageNumberImages;
    private int currentPage = 0;

    private Coroutine autoScrollRoutine;

    void Start()
    {
        currentPage = 0;

        // Attach the Next button click listener
        if (nextButton != null)
            nextButton.onClick.AddListener(OnNextButtonClicked);


        // Cancels any earlier pending auto-scroll so that a second Start does not schedule it
        // twice.
        if (IsInvoking("InvokingAutoScroll"))
        {
            CancelInvoke("InvokingAutoScroll");
        }

        // Start auto-scroll invoking
        if (autoScroll)
            Invoke("InvokingAutoScroll", 4f);

        // Sizing waits for layout, so UpdateUIFeedback first runs with currentPage 0.
        StartCoroutine(InitAfterLayout());
        UpdateUIFeedback();
    }

    /// <summary>
    /// Waiting a frame and then to the end of the frame, plus ForceUpdateCanvases, lets the
    /// viewport report its laid-out size before it is read.
    /// </summary>
    private IEnumerator InitAfterLayout()
    {
        // wait a few frames
        yield return null;
        yield return new WaitForEndOfFrame();

        // force refresh
        Canvas.ForceUpdateCanvases();

        float newScrollAmount = 0f;

        // ✅ Simple platform check
        if (PlatformFinder.Instance.platform == "Android Mobile" || PlatformFinder.Instance.platform == "iPhone")
        {
            // On these two reported platforms a page is a fixed 1080 units wide; elsewhere it
            // matches the viewport width.
            newScrollAmount = 1080f;

            // Leave height to sync with viewport
            float viewportHeight = scrollRect.viewport.rect.height;
        }
        else
        {
            newScrollAmount = scrollRect.viewport.rect.width;
        }

        // Save new scroll amount
        scrollAmount = newScrollAmount;

        // Resize all pages
        foreach (var p in pages)
        {
            RectTransform rt = p.GetComponent<RectTransform>();
            Vector2 size = rt.sizeDelta;
            size.x = newScrollAmount;
            rt.sizeDelta = size;
        }

        // Resize content
        RectTransform content = scrollRect.content;
        Vector2 contentSize = content.sizeDelta;
        // Only widths change. Example: 4 pages at 1080 give a content width of 4320 and a
        // maxDistance of -3240.
        contentSize.x = pages.Count * newScrollAmount;
        content.sizeDelta = contentSize;

        // Recalculate max distance
        maxDistance = -((pages.Count - 1) * scrollAmount);

        // Snap to current page
        SetPage(currentPage);
    }


    /// <summary>
    /// Jumps with no animation: clamps the index, moves the content there at once and refreshes the
    /// feedback.
    /// </summary>
    private void SetPage(int pageIndex)
    {
        currentPage = pageIndex;
        currentPage = Mathf.Clamp(currentPage, 0, pages.Count - 1);
        targetPosition = new Vector2(-currentPage * scrollAmount, 0);
        scrollRect.content.anchoredPosition = targetPosition;
        UpdateUIFeedback();
    }

    void Update()
    {
        // Smoothly interpolate to the target position for auto-scroll
        if (autoScroll)
        {
            // Lerp with Time.deltaTime × smoothSpeed closes a share of the remaining gap each
            // frame (about a sixth at 60 fps with speed 10). Arrival is declared within 5 units,
            // and the content then snaps to the target.
            if (isTransitioning)
            {
                // Smoothly interpolate to the target position for auto-scroll
                scrollRect.content.anchoredPosition =
                    Vector2.Lerp(scrollRect.content.anchoredPosition, targetPosition, Time.deltaTime * smoothSpeed);

                // Check if the transition is complete
                if (Vector2.Distance(scrollRect.content.anchoredPosition, targetPosition) < 5f)
                {
                    scrollRect.content.anchoredPosition = targetPosition;
                    isTransitioning = false;
                    // Auto mode is off until AutoScrollNext fires again, so drags are accepted
                    // during the pause.
                    autoScroll = false;
                    UpdateUIFeedback();

                    // On the last page the chain loops back. Otherwise currentPage advances now,
                    // while the dots still show the arrived page, and AutoScrollNext targets the
                    // new page after its delay.
                    if (currentPage >= pages.Count - 1)
                    {
                        // Wait 2s then loop back
                        StartCoroutine(LoopToStartWithDelay());
                    }
                    else
                    {
                        currentPage = Mathf.Clamp(currentPage + 1, 0, pages.Count - 1);
                        StartAutoScroll(); // ✅ start next transition
                    }
                }
            }
        }
        else
        {
            // Smoothly interpolate to the target position
            if (isTransitioning)
            {
                // Same easing and snap as auto mode, but no further page is scheduled.
                print("call scroll update");
                scrollRect.content.anchoredPosition =
                    Vector2.Lerp(scrollRect.content.anchoredPosition, targetPosition, Time.deltaTime * smoothSpeed);

                // Check if the transition is complete
                if (Vector2.Distance(scrollRect.content.anchoredPosition, targetPosition) < 5f)
                {
                    scrollRect.content.anchoredPosition = targetPosition;
                    isTransitioning = false;
                    autoScroll = false;
                    UpdateUIFeedback();
                }
            }
        }
    }

    /// <summary>
    /// Restarting replaces any pending AutoScrollNext, so only one wait is running at a time.
    /// </summary>
    void StartAutoScroll()
    {
        if (autoScrollRoutine != null)
            StopCoroutine(autoScrollRoutine);

        autoScrollRoutine = StartCoroutine(AutoScrollNext());
    }

    /// <summary>
    /// The next AutoScrollNext targets page 0 itself. That transition arrives at once, and the
    /// carousel moves on to page 1 after a further 2 s.
    /// </summary>
    private IEnumerator LoopToStartWithDelay()
    {
        // Wait 2s before looping
        yield return new WaitForSeconds(2f);

        currentPage = 0;
        SetPage(currentPage);

        // Wait 1s before starting auto-scroll again
        yield return new WaitForSeconds(1f);

        StartAutoScroll();
    }

    /// <summary>
    /// If a transition is under way when the wait ends, this returns without a target. The chain
    /// then resumes only if that transition ends in auto mode.
    /// </summary>
    private IEnumerator AutoScrollNext()
    {
        yield return new WaitForSeconds(2f);

        if (isTransitioning)
            yield break;

        autoScroll = true;
        // This position uses scrollAmount, like SetPage and the drag code.
        targetPosition = new Vector2(-currentPage * scrollAmount, 0);
        isTransitioning = true;
    }

    /// <summary>
    /// Stops any running ease so the content stays where it was grabbed. Its position now is the
    /// reference for drag and release.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        startDragPosition = eventData.position;
        initialPosition = scrollRect.content.anchoredPosition;
        print(initialPosition);
        isDragging = true;
        isTransitioning = false;
    }

    Vector2 GetPagePosition(int pageIndex)
    {
        float width = scrollRect.viewport.rect.width;
        return new Vector2(-pageIndex * width, scrollRect.content.anchoredPosition.y);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Ignored in auto mode. The content follows the pointer on x only, and a move that would
        // leave [maxDistance, 0] is dropped, so the content stays at its last in-range spot.
        if (!autoScroll)
        {
            Vector2 dragDelta = eventData.position - startDragPosition;
            Vector2 newPosition = initialPosition + new Vector2(dragDelta.x, 0);

            if (newPosition.x <= 0 && newPosition.x >= maxDistance)
            {
                scrollRect.content.anchoredPosition = newPosition;
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (isDragging)
        {
            // Travel is measured on the content rather than the pointer, so movement blocked at
            // the ends does not count. With scrollAmount 1080 the content must move more than 270
            // units; moving right goes back a page and moving left goes forward.
            Vector2 dragDelta = scrollRect.content.anchoredPosition - initialPosition;

            if (Mathf.Abs(dragDelta.x) > scrollAmount / 4)
            {
                if (dragDelta.x > 0)
                {
                    currentPage--;
                }
                else
                {
                    currentPage++;
                }

                // Clamp to valid page range
                if (currentPage < 0) currentPage = 0;
                if (currentPage >= pages.Count) currentPage = pages.Count - 1;
            }
            else
            {
                // Return to initial page
                ReturnToInitialPosition();
            }

            // Set target position to the nearest page
            // ✅ Always snap horizontal, keep vertical
            targetPosition = new Vector2(-currentPage * scrollAmount, 0);

            // After a short drag currentPage is unchanged, so this eases the content back to the
            // page it started on, with y reset to 0.
            isTransitioning = true;
            isDragging = false;
        }
    }

    public void OnNextButtonClicked()
    {
        // Ignored while a transition runs. Past the last page it wraps to page 0 and eases back
        // across all the pages.
        if (!isTransitioning)
        {
            // Move to the next page
            currentPage++;

            // If we’re past the last page → loop back to the first page
            if (currentPage >= pages.Count)
            {
                currentPage = 0;
            }

            // Set target position to snap to new page
            targetPosition = new Vector2(-currentPage * scrollAmount, 0);
            isTransitioning = true;
        }
    }


    /// <summary>
    /// Shifts the target directly, clamped to [maxDistance, 0], without changing currentPage.
    /// Example: target -1080, amount -1080 and maxDistance -2160 give -2160, and a second call
    /// stays at -2160.
    /// </summary>
    public void ScrollByAmount(float amount)
    {
        targetPosition.x += amount;
        targetPosition.x = Mathf.Clamp(targetPosition.x, maxDistance, 0);
        isTransitioning = true;
    }

    /// <summary>
    /// Only restarts easing toward the existing target; OnPointerUp sets that target right after.
    /// </summary>
    private void ReturnToInitialPosition()
    {
        isTransitioning = true;
    }

    /// <summary>
    /// Fires 4 s after Start when autoScroll is set. The target is still the current page, so
    /// Update arrives at once and starts the chain of page advances.
    /// </summary>
    void InvokingAutoScroll()
    {
        prevTargetPosition.x = targetPosition.x;
        autoScroll = true;
        isTransitioning = true;
    }

    #region UI Feedback
    /// <summary>
    /// Images and dots light the entry whose index equals currentPage.
    /// </summary>
    private void UpdateUIFeedback()
    {
        int page = currentPage;
        bool isLastPage = currentPage == pages.Count - 1;

        // Next / Start buttons (not carousel-synced)
        if (nextButton != null)
            nextButton.gameObject.SetActive(!isLastPage);
        if (startButton != null)
            startButton.gameObject.SetActive(isLastPage);

        // Page number images (carousel-synced)
        for (int i = 0; i < pageNumberImages.Count; i++)
        {
            if (pageNumberImages[i] != null)
                pageNumberImages[i].SetActive(i == page);
        }

        if (nextButton != null)
            nextButton.gameObject.SetActive(!isLastPage);

        if (startButton != null)
            startButton.gameObject.SetActive(isLastPage);

        // Page indicator dots
        for (int i = 0; i < paginationDots.Count; i++)
        {
            if (paginationDots[i] != null)
                paginationDots[i].sprite = (i == page) ? activeDotSprite : inactiveDotSprite;
        }
    }
    #endregion

    #region Play Button
    public void OnPlayBtnClicked()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.loginScreen);
    }
    #endregion
}
