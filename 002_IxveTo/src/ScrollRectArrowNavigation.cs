using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attach to any ScrollRect that has left/right arrow buttons.
/// - Hides the arrow when there is nothing to scroll in that direction
/// - Left arrow  -> moves toward the right end, hides once the right end is reached
/// - Right arrow -> moves toward the left end, hides once the left end is reached
/// - Hides both arrows when all content fits in the viewport (no scroll needed)
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectArrowNavigation : MonoBehaviour
{
    [Header("Arrow Buttons")]
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;

    [Header("Scroll Settings")]
    [Range(0.05f, 1f)]
    [SerializeField] private float normalizedScrollStep = 0.25f;

    /// <summary>
    /// Buttons set in the Inspector are kept; only null ones are looked up by child name.
    /// </summary>
    [SerializeField] private bool autoFindButtons = true;

    private ScrollRect scrollRect;

    // ──────────────────────────────────────────
    // Lifecycle
    // ──────────────────────────────────────────

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();

        if (autoFindButtons)
        {
            if (leftButton == null)
                leftButton = transform.Find("LeftArrow")?.GetComponent<Button>();
            if (rightButton == null)
                rightButton = transform.Find("RightArrow")?.GetComponent<Button>();
        }
    }

    private void OnEnable()
    {
        if (leftButton != null) leftButton.onClick.AddListener(ScrollLeft);
        if (rightButton != null) rightButton.onClick.AddListener(ScrollRight);
        // Listeners are added on enable and removed on disable, so toggling the object never
        // stacks duplicate handlers.
        scrollRect.onValueChanged.AddListener(OnScrollValueChanged);

        // Delay first update by one frame so layout groups have finished calculating
        StartCoroutine(DelayedRefresh());
    }

    private void OnDisable()
    {
        if (leftButton != null) leftButton.onClick.RemoveListener(ScrollLeft);
        if (rightButton != null) rightButton.onClick.RemoveListener(ScrollRight);
        scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
    }

    private System.Collections.IEnumerator DelayedRefresh()
    {
        yield return null;
        Refresh();
    }

    // ──────────────────────────────────────────
    // Public
    // ──────────────────────────────────────────

    /// <summary>
    /// Call this from outside after you dynamically spawn items inside the ScrollRect,
    /// so arrow visibility refreshes immediately without waiting.
    /// </summary>
    public void Refresh()
    {
        // Safe to call before Awake has found the ScrollRect or when content or viewport is unset;
        // it then does nothing.
        if (scrollRect == null || scrollRect.content == null || scrollRect.viewport == null)
            return;

        // Force layout to fully update BEFORE reading content width
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);

        UpdateArrowState();
    }

    // ──────────────────────────────────────────
    // Private
    // ──────────────────────────────────────────

    private void OnScrollValueChanged(Vector2 _) => UpdateArrowState();

    private void UpdateArrowState()
    {
        if (scrollRect.content == null || scrollRect.viewport == null)
            return;

        float contentWidth = scrollRect.content.rect.width;
        float viewportWidth = scrollRect.viewport.rect.width;

        // A one-unit margin stops rounding from showing arrows when content barely equals the
        // viewport.
        if (contentWidth <= viewportWidth + 1f)
        {
            // Everything fits — no scrolling possible at all
            if (leftButton != null) leftButton.gameObject.SetActive(false);
            if (rightButton != null) rightButton.gameObject.SetActive(false);
            return;
        }

        float pos = scrollRect.horizontalNormalizedPosition; // 0 = left, 1 = right

        // Show left arrow while the right end has not been reached
        bool showLeft = pos < 0.99f;

        // Show right arrow while the left end has not been reached
        bool showRight = pos > 0.01f;

        if (leftButton != null) leftButton.gameObject.SetActive(showLeft);
        if (rightButton != null) rightButton.gameObject.SetActive(showRight);
    }

    private void ScrollLeft()
    {
        // Clamp01 keeps repeated clicks from pushing past the end; with step 0.25, four clicks
        // from 0 reach 1.
        scrollRect.horizontalNormalizedPosition =
            Mathf.Clamp01(scrollRect.horizontalNormalizedPosition + normalizedScrollStep);
        UpdateArrowState();
    }

    private void ScrollRight()
    {
        scrollRect.horizontalNormalizedPosition =
            Mathf.Clamp01(scrollRect.horizontalNormalizedPosition - normalizedScrollStep);
        UpdateArrowState();
    }
}
