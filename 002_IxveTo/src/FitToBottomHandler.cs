/*
 * Sizes a UI panel to reach its canvas's bottom (or right) edge, less a padding. Enabling caches
 * the RectTransform and parent Canvas and starts a coroutine, which Resize also starts. After the
 * frame ends, it compares world corners, converts the gap to local units and writes sizeDelta,
 * floored at minHeight.
 */
using System.Collections;
using UnityEngine;

public class FitToBottomHandler : MonoBehaviour
{
    public enum ResizeAxis { Height, Width } // Add an enum to select the resize direction

    [Header("Dimension Setup")]
    [SerializeField]
    private ResizeAxis axisToExpand; // The new setting to choose an axis

    [SerializeField] private float bottomPadding;

    [Tooltip("The calculated height will never go lower than this value.")]
    [SerializeField] private float minHeight = 1200;

    private RectTransform rectTransform;
    private Canvas rootCanvas;

    private void OnEnable()
    {
        rectTransform = GetComponent<RectTransform>();
        rootCanvas = GetComponentInParent<Canvas>();
        StartCoroutine(ResizeToBottomCoroutine());
    }

    public void Resize()
    {
        StartCoroutine(ResizeToBottomCoroutine());
    }

    private IEnumerator ResizeToBottomCoroutine()
    {
        // Waiting until end of frame lets layout settle before corners are read.
        yield return new WaitForEndOfFrame();
        if (rectTransform == null || rootCanvas == null)
        {
            yield break;
        }

        Vector3[] panelCorners = new Vector3[4];
        rectTransform.GetWorldCorners(panelCorners);
        RectTransform canvasRect = rootCanvas.GetComponent<RectTransform>();
        Vector3[] canvasCorners = new Vector3[4];
        canvasRect.GetWorldCorners(canvasCorners);

        // Corners come bottom-left, top-left, top-right, bottom-right, so index 1 is the panel top
        // and index 0 the canvas bottom.
        if (axisToExpand == ResizeAxis.Height)
        {
            float panelTopY = panelCorners[1].y;
            float canvasBottomY = canvasCorners[0].y;
            // Dividing by lossy scale gives local units: top 1000, bottom 0, padding 50, scale 0.5
            // yields 1900.
            float newHeight = (panelTopY - canvasBottomY - bottomPadding) / rectTransform.lossyScale.y;
            newHeight = Mathf.Max(newHeight, minHeight);
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, newHeight);
        }
        else // ResizeAxis.Width
        {
            float panelLeftX = panelCorners[0].x;
            float canvasRightX = canvasCorners[2].x;
            // bottomPadding pads the right edge here.
            float newWidth = (canvasRightX - panelLeftX - bottomPadding) / rectTransform.lossyScale.x;
            // minHeight also floors the width.
            newWidth = Mathf.Max(newWidth, minHeight);
            rectTransform.sizeDelta = new Vector2(newWidth, rectTransform.sizeDelta.y);
        }
    }
}
