using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes the leaderboard panel to its rows, clamped between minHeight and a cap that is the smaller
/// of the device limit and the room above the active mobile control.
/// </summary>
public class DynamicScrollParentResizer : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private RectTransform mainParent;
    [SerializeField] private RectTransform content;
    /// <summary>
    /// Found lazily on the first boundary lookup and cached; it stays null on screens without one.
    /// </summary>
    private IxveTo.InputSystem inputSystem;
    private CanvasScaler scaler;
    /// <summary>
    /// Set by ApplyMatchSetting and read at the start of every resize to pick the device cap.
    /// </summary>
    private bool isTablet;

    [Header("Overlap Prevention")]
    [Tooltip("Extra gap kept above the active mobile control (Arrow Keys / Steering Wheel), in the same local units as minHeight/maxHeight.")]
    [SerializeField] private float boundaryPadding = 20f;

    [Header("Size Settings")]
    private float minHeight = 120f;
    /// <summary>
    /// Overwritten by each AdjustParentHeight with the clamped cap, so OnEnable resets it before
    /// the panel is reused.
    /// </summary>
    private float maxHeight = 550f;
    private float extraPadding = 30f;

    [Tooltip("Fallback per-item height (in content's local units) used when the real content preferred height comes back as 0 - e.g. TMP text in newly-instantiated items hasn't generated its mesh yet this frame.")]
    [SerializeField] private float fallbackItemHeight = 76f;

    /// <summary>
    /// Device cap used when the screen is proportionally wider than the reference resolution.
    /// </summary>
    private float maxHeightIPAD = 670f;

   
    void OnEnable()
    {
        Debug.Log("OnEnable Called For InGame Leaderboard");
        // Restores the caps because the previous resize may have left maxHeight shrunk by the
        // control boundary.
        maxHeight = 550f;
        maxHeightIPAD = 670f;
    }
   

    public void AdjustParentHeight()
    {
        // Runs first so isTablet is current before the device cap is chosen.
        ApplyMatchSetting();
        if (mainParent == null || content == null)
        {
            Debug.LogError("DynamicScrollParentResizer: Missing references.");
            return;
        }

        // Device-based cap, then shrink further if the active mobile control
        // (Arrow Keys / Steering Wheel) needs the room below this panel.
        float deviceMaxHeight = isTablet ? maxHeightIPAD : maxHeight;
        // Returns float.MaxValue when no control or scale is found, so only the device cap
        // applies.
        float availableHeight = GetAvailableHeightAboveBoundary();
        Debug.Log($"DynamicScrollParentResizer: availableHeight={availableHeight}, deviceMaxHeight={deviceMaxHeight}, minHeight={minHeight}");
        // Never below minHeight, even if the control leaves less room; for example a cap of 550
        // with 90 available gives 120.
        maxHeight = Mathf.Max(minHeight, Mathf.Min(deviceMaxHeight, availableHeight));

        // 1. Force canvas update so layout is recalculated
        Canvas.ForceUpdateCanvases();

        // 2. Force rebuild the content layout group
        LayoutRebuilder.ForceRebuildLayoutImmediate(content);

        // 3. Get preferred height from content
        float contentHeight = LayoutUtility.GetPreferredHeight(content);

        // Fallback: if the content's own preferred height came back 0 (e.g.
        // TMP text mesh isn't generated yet in this frame, right after
        // Instantiate), calculate the height manually from known item size
        // + layout settings.
        if (contentHeight <= 0)
        {
            // Only active rows count, because inactive children take no space in the layout group.
            int activeChildCount = 0;
            for (int ci = 0; ci < content.childCount; ci++)
            {
                if (content.GetChild(ci).gameObject.activeSelf) activeChildCount++;
            }

            if (activeChildCount > 0)
            {
                VerticalLayoutGroup vlg = content.GetComponent<VerticalLayoutGroup>();
                float spacing = vlg != null ? vlg.spacing : 0f;
                float verticalPadding = vlg != null ? (vlg.padding.top + vlg.padding.bottom) : 0f;
                // For example 5 rows of 76 with spacing 4 and padding 10+10 give 380 + 16 + 20 =
                // 416.
                contentHeight = (activeChildCount * fallbackItemHeight) + (Mathf.Max(0, activeChildCount - 1) * spacing) + verticalPadding;
                Debug.Log($"DynamicScrollParentResizer: contentHeight was 0, using fallback from activeChildCount={activeChildCount} -> {contentHeight}");
            }
        }

        // If there are no active rows either, contentHeight stays 0 and the clamp below lifts it
        // to minHeight.
        float targetHeight = contentHeight + extraPadding;
        Debug.Log($"DynamicScrollParentResizer: contentHeight={contentHeight}, targetHeight={targetHeight}, maxHeight={maxHeight}, minHeight={minHeight}");

        // 4. Clamp height between min and max
        targetHeight = Mathf.Clamp(targetHeight, minHeight, maxHeight);

        // 5. Apply height to main parent
        mainParent.sizeDelta = new Vector2(
            mainParent.sizeDelta.x,
            targetHeight
        );

        Debug.Log($"DynamicScrollParentResizer: Adjusted mainParent height to {targetHeight}");
    }

    /// Resolves the currently-active mobile control (Arrow Keys or Steering
    /// Wheel — whichever one is live) that the leaderboard must not cover.
    /// Returns null if no such control exists on this screen.
    private RectTransform GetActiveMobileControlBoundary()
    {
        if (inputSystem == null)
        {
            inputSystem = FindFirstObjectByType<IxveTo.InputSystem>();
        }

        if (inputSystem == null) return null;

        GameObject target = null;

        // Arrow keys win when both are active; only active controls are considered.
        if (inputSystem.arrowKeys != null && inputSystem.arrowKeys.activeSelf)
        {
            target = inputSystem.arrowKeys;
        }
        else if (inputSystem.steerControl != null && inputSystem.steerControl.activeSelf)
        {
            target = inputSystem.steerControl;
        }

        return target != null ? target.GetComponent<RectTransform>() : null;
    }

    /// Computes how much local-height the leaderboard panel can grow by without
    /// its bottom edge crossing into the active mobile control. Uses a common
    /// base-screen-pixel boundary converted into each panel/control's own
    /// canvas local scale so it works for both overlay and canvas-based setups.
    private float GetAvailableHeightAboveBoundary()
    {
        RectTransform boundaryRect = GetActiveMobileControlBoundary();
        // float.MaxValue means no limit, so the Min in AdjustParentHeight keeps the device cap.
        if (boundaryRect == null) return float.MaxValue;

        Vector3[] panelCorners = new Vector3[4];
        mainParent.GetWorldCorners(panelCorners);
        float panelHeight = mainParent.rect.height;
        // World units per local unit of the panel, used to convert padding to world units and the
        // result back to local units.
        float panelScale = panelHeight > 0 ? (panelCorners[1].y - panelCorners[0].y) / panelHeight : 0f;
        // A zero-height or zero-scale panel would make the division below meaningless, so no limit
        // is applied.
        if (panelHeight <= 0 || panelScale <= 0) return float.MaxValue;

        Vector3[] controlCorners = new Vector3[4];
        boundaryRect.GetWorldCorners(controlCorners);
        // Highest point (screen pixels, Y increases upward) of the control.
        float controlTopScreenY = controlCorners[1].y;

        // Leaderboard panel's bottom edge in screen pixels when sizeDelta.y = 0.
        float panelBottomScreenY = panelCorners[1].y;

        // boundaryPadding is in local units, so it is scaled to world units before subtracting.
        float availablePixels = (panelBottomScreenY - controlTopScreenY) - (boundaryPadding * panelScale);
        // For example 300 world units of room minus 20 padding at scale 2 gives 260, which is 130
        // local units.
        return availablePixels / panelScale;
    }

    public void ApplyMatchSetting()
    {
        if (scaler == null)
        {
            scaler = GetComponentInParent<CanvasScaler>();
        }

        if (scaler == null)
        {
            return;
        }

        Vector2 reference = scaler.referenceResolution;

        // Integer Screen sizes divide by float reference values, so these are float ratios.
        float scaleWidth = Screen.width / reference.x;
        float scaleHeight = Screen.height / reference.y;

        float ratioDiff = Mathf.Abs(scaleWidth - scaleHeight);

        // Narrower than the reference aspect counts as phone and equal or wider counts as tablet;
        // ratioDiff is not used.
        if (scaleWidth < scaleHeight)
        {
            isTablet = false;
        }
        else 
        {
            isTablet = true;
        }
    }
}
