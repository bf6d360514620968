/*
 * Cycles a TextMeshPro label through loading messages while the object is enabled. On each enable
 * it rebuilds one combined list from the three fixed message arrays. If the session manager exists
 * and its loading-text flag is set, it starts a coroutine that shows a random message every two
 * seconds; otherwise it shows a plain "Loading..." text. Disabling stops the coroutine, and the
 * start and stop methods keep at most one run alive by tracking its handle in a single field.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class LoadingTextScript : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI loadingText;

    private readonly string[] racingcarTips =
    {
        // CAR TIPS
        "Downloading high-quality car models...",
        "Loading vehicle textures and materials...",
        "Preparing detailed car interiors...",
        "Optimizing car assets for smooth performance...",
        "Loading engine components and details...",
        "Streaming car data for best experience...",
        "Applying shaders to vehicle surfaces...",
        "Loading wheels, tires, and suspension systems...",
        "Preparing realistic lighting for cars...",
        "Fetching car customization assets...",
        "Building high-resolution car meshes...",
        "Loading vehicle physics configurations...",
        "Syncing car animations and effects...",
        "Importing premium vehicle assets...",
        "Finalizing car models for gameplay...",
    };

    private readonly string[] racingDriverTips =
    {
        // DRIVER TIPS
        "Downloading high-quality driver models...",
        "Loading driver textures and materials...",
        "Preparing detailed driver outfits...",
        "Optimizing driver assets for smooth performance...",
        "Loading driver animations and movements...",
        "Streaming driver data for best experience...",
        "Applying shaders to driver models...",
        "Loading helmets, suits, and gear...",
        "Preparing realistic lighting for drivers...",
        "Fetching driver customization assets...",
        "Building high-resolution driver meshes...",
        "Loading driver physics and rigging...",
        "Syncing driver animations and effects...",
        "Importing premium driver assets...",
        "Finalizing driver models for gameplay..."
    };

    private readonly string[] racingTrackTips =
    {
        // TRACK TIPS
        "Downloading high-quality track models...",
        "Loading track textures and materials...",
        "Preparing detailed track environments...",
        "Optimizing track assets for smooth performance...",
        "Loading road surfaces and layouts...",
        "Streaming track data for best experience...",
        "Applying shaders to track surfaces...",
        "Loading barriers, curbs, and surroundings...",
        "Preparing realistic lighting for tracks...",
        "Fetching track environment assets...",
        "Building high-resolution track meshes...",
        "Loading track physics and collision data...",
        "Syncing environment animations and effects...",
        "Importing premium track assets...",
        "Finalizing track for gameplay..."
    };

    /// <summary>
    /// Rebuilt on every enable. Clearing it first keeps repeated enables from appending the arrays
    /// again and growing the list by another 15 + 15 + 15 = 45 entries each time.
    /// </summary>
    private List<string> allLoadingTips = new List<string>();

    /// <summary>
    /// Handle of the running tip coroutine, or null when none runs, so that start and stop cancel
    /// that exact run.
    /// </summary>
    private Coroutine loadingTipCoroutine;

    private void OnEnable()
    {
        allLoadingTips.Clear();
        allLoadingTips.AddRange(racingcarTips);
        allLoadingTips.AddRange(racingDriverTips);
        allLoadingTips.AddRange(racingTrackTips);

        // The null check covers a scene with no session manager, which falls through to the static
        // text.
        if (GameSessionManager.Instance != null &&
            GameSessionManager.Instance.isLoadingTextOn)
        {
            StartRandomLoadingTips();
        }
        else
        {
            // Any run still active is stopped before the static text is written, so a later tick
            // cannot overwrite "Loading...".
            StopRandomLoadingTips();
            loadingText.text = "Loading...";
        }
    }
    private void OnDisable()
    {
        StopRandomLoadingTips();
    }

    public void StartRandomLoadingTips()
    {
        // Stopping the previous run first keeps two coroutines from writing to the label on
        // interleaved timers.
        if (loadingTipCoroutine != null)
        {
            StopCoroutine(loadingTipCoroutine);
        }
        loadingTipCoroutine = StartCoroutine(RandomLoadingTipsRoutine());
    }


    public void StopRandomLoadingTips()
    {
        if (loadingTipCoroutine != null)
        {
            StopCoroutine(loadingTipCoroutine);
            // Clearing the handle makes a second stop call do nothing.
            loadingTipCoroutine = null;
        }
    }

    private IEnumerator RandomLoadingTipsRoutine()
    {
        // With an empty list, Random.Range(0, 0) returns 0 and indexing would throw, so the
        // routine ends at once.
        if (allLoadingTips.Count == 0) yield break;

        int previousIndex = -1;

        while (true)
        {
            // The int overload of Random.Range excludes its upper bound, so the index falls in
            // 0..Count-1.
            int randomIndex = Random.Range(0, allLoadingTips.Count);

            // Avoid repeating the same tip consecutively
            if (allLoadingTips.Count > 1)
            {
                // A repeat pick rerolls at once, because continue skips the wait and the new pick
                // lands in the same frame. With a single tip this check is skipped, since a reroll
                // could never give a different index and the loop would never yield.
                if (randomIndex == previousIndex) continue;
            }

            previousIndex = randomIndex;
            loadingText.text = allLoadingTips[randomIndex];
            yield return new WaitForSeconds(2f); // change tips every 2 seconds
        }
    }
}
