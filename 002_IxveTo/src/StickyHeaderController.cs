/*
 * Swaps a scrolling header for a fixed temporary header once it passes a trigger point. Start
 * checks the inspector references, hides the temporary header and subscribes to the ScrollRect's
 * value change event, and OnDestroy unsubscribes. On each scroll, the world Y of the header and
 * the trigger are compared; the temporary header is toggled and the real one is faded through its
 * CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

public class StickyHeaderController : MonoBehaviour
{
    [Header("Scroll References")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform scrollHeader;
    [SerializeField] private RectTransform triggerTarget;

    [Header("Sticky Reference")]
    [SerializeField] private GameObject tempHeader;

    private Canvas canvas;

    void Start()
    {
        // If any reference is missing, Start returns before subscribing, so the header never
        // switches.
        if (scrollRect == null || scrollHeader == null || triggerTarget == null || tempHeader == null)
        {
            Debug.LogError("StickyHeaderController: Please assign all references in the Inspector!");
            return;
        }

        canvas = scrollRect.GetComponentInParent<Canvas>();

        // By default, hide temp header
        tempHeader.SetActive(false);

        // Listen to scroll events instead of checking every frame
        scrollRect.onValueChanged.AddListener(OnScrollChanged);
    }

    void OnDestroy()
    {
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
        }
    }

    private void OnScrollChanged(Vector2 scrollPosition)
    {
        // Get world Y positions
        float headerY = scrollHeader.position.y;
        float triggerY = triggerTarget.position.y;

        // When real header goes ABOVE trigger → activate temp
        if (headerY >= triggerY)
        {
            // The activeSelf checks make the swap run only when the header crosses the trigger,
            // not on every scroll event. The real header needs a CanvasGroup component for the
            // alpha change.
            if (!tempHeader.activeSelf)
            {
                tempHeader.SetActive(true);

                scrollHeader.gameObject.GetComponent<CanvasGroup>().alpha = 0f;
            }
        }
        else
        {
            // Header below trigger → disable temp
            if (tempHeader.activeSelf)
            {
                tempHeader.SetActive(false);

                scrollHeader.gameObject.GetComponent<CanvasGroup>().alpha = 1f;
            }
        }
    }
}
