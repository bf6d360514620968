/*
 * Keeps this RectTransform's height equal to the rendered height of a reference RectTransform,
 * checked every frame in LateUpdate, which runs after all Update calls.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MatchRectHeightToReference : MonoBehaviour
{
    [Tooltip("Drag the RectTransform whose height this object should match.")]
    public RectTransform referenceTarget;

    private RectTransform selfRect;

    private void Awake()
    {
        selfRect = GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        if (referenceTarget == null) return;

        float targetHeight = referenceTarget.rect.height;

        Vector2 currentSizeDelta = selfRect.sizeDelta;

        // Assigns only when the heights differ, and the width is carried over unchanged.
        if (!Mathf.Approximately(currentSizeDelta.y, targetHeight))
        {
            selfRect.sizeDelta = new Vector2(currentSizeDelta.x, targetHeight);
        }
    }
}
