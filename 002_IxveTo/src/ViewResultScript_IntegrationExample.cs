using UnityEngine;
using System.Collections;

/// <summary>
/// ViewResultScript_IntegrationExample.cs
/// 
/// Example: How to properly link CustomContentSizeFitter to both
/// ScrollRect (for scrolling) and ViewResult script (for content info).
/// 
/// This example shows:
/// 1. How to setup your ScrollRect with CustomContentSizeFitter
/// 2. How to trigger ViewResult logic when content changes
/// 3. How to link both systems together
/// 
/// Attach this to your ViewResult prefab or parent GameObject.
/// </summary>

public class ViewResultScript_IntegrationExample : MonoBehaviour
{
    [Header("Custom Content Size Fitters")]
    public CustomContentSizeFitter mainScrollContentFitter;
    public CustomContentSizeFitter participantsContentFitter;
    public CustomContentSizeFitter playersContentFitter;
    public CustomContentSizeFitter groupsContentFitter;

    [Header("References")]
    public ViewResultScript viewResultScript;
    public RectTransform mainScrollContent;
    public RectTransform participantsContentParent;
    public RectTransform playersParent;
    public RectTransform groupsParent;

    // Initialize on Awake (before parent GameObject is disabled)
    void Awake()
    {
        // Fitters are created here rather than in Start so they exist even if the parent object is
        // deactivated before Start would run.
        SetupFitters();
    }

    /// <summary>
    /// Initialize all CustomContentSizeFitters
    /// </summary>
    void SetupFitters()
    {
        // A fitter assigned in the Inspector is kept; one is only created when the slot is empty
        // and its content rect is assigned.
        if (mainScrollContentFitter == null && mainScrollContent != null)
        {
            // Main scroll: ONLY vertical scrolling, no horizontal
            mainScrollContentFitter = CustomContentSizeFitter.Setup(mainScrollContent, true, false);
        }

        if (participantsContentFitter == null && participantsContentParent != null)
        {
            // Only the participants area fits both axes; every other area is vertical only.
            participantsContentFitter = CustomContentSizeFitter.Setup(participantsContentParent, true, true);
        }

        if (playersContentFitter == null && playersParent != null)
        {
            playersContentFitter = CustomContentSizeFitter.Setup(playersParent, true, false);
        }

        if (groupsContentFitter == null && groupsParent != null)
        {
            groupsContentFitter = CustomContentSizeFitter.Setup(groupsParent, true, false);
        }
    }

    /// <summary>
    /// Call this whenever content in the main scroll area changes
    /// (e.g., when generating players, teams, groups, etc.)
    /// </summary>
    public void RefreshAllContentSizes()
    {
        // Each fitter is optional, so any that is still null is skipped rather than treated as an
        // error.
        if (mainScrollContentFitter != null)
        {
            mainScrollContentFitter.RequestSizeUpdate();
        }

        if (participantsContentFitter != null)
        {
            participantsContentFitter.RequestSizeUpdate();
        }

        if (playersContentFitter != null)
        {
            playersContentFitter.RequestSizeUpdate();
        }

        if (groupsContentFitter != null)
        {
            groupsContentFitter.RequestSizeUpdate();
        }
    }

    /// <summary>
    /// Call this after generating new content (players, teams, etc.)
    /// Automatically ensures CustomContentSizeFitter updates the ScrollRect
    /// </summary>
    public void OnParticipantsGenerated()
    {
        // Force update after generation
        StartCoroutine(RefreshAfterDelay(0.05f));
    }

    /// <summary>
    /// The short wait lets newly instantiated entries appear and lay out before sizes are
    /// requested, so the fitters measure the final children. Repeated calls start separate
    /// coroutines, each of which refreshes once.
    /// </summary>
    private IEnumerator RefreshAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        RefreshAllContentSizes();
    }
}
