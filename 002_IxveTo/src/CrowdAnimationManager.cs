/*
 * Gathers every Animator under this object, sets each to idle through the integer parameter
 * "animIndex", then runs an endless coroutine. Each cycle shuffles a copy of the list and gives
 * the first share of it, sized by activePercentage, a random state of 1 or 2. It then waits a
 * random play time, returns those animators to 0, and waits a random gap. animStates records the
 * last value written to each animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrowdAnimationManager : MonoBehaviour
{
    [Header("Animators (Auto Filled)")]
    public List<Animator> allAnimators = new List<Animator>();

    private Dictionary<Animator, int> animStates = new Dictionary<Animator, int>();

    [Header("Active Percentage (0 to 1)")]
    // Recommended: 0.6 (60% active at any given time)
    // Hint: 0.7 = 70% active, 0.3 = only 30% animating
    [Range(0.1f, 1f)]
    public float activePercentage = 0.5f;

    [Header("Timing")]
    public float playDurationMin = 1.5f;
    public float playDurationMax = 3f;
    public float gapDurationMin = 0.2f;
    public float gapDurationMax = 0.8f;

    void Awake()
    {
        // AddRange appends, so animators set in the Inspector stay and the children found here are
        // added after them.
        allAnimators.AddRange(GetComponentsInChildren<Animator>());
    }

    void Start()
    {
        // Set all to Idle
        foreach (var anim in allAnimators)
        {
            if (anim != null)
            {
                animStates[anim] = 0;
                anim.SetInteger("animIndex", 0);
            }
        }

        StartCoroutine(RandomCrowdRoutine());
    }

    IEnumerator RandomCrowdRoutine()
    {
        while (true)
        {
            int totalObjects = allAnimators.Count;
            // With no animators the coroutine ends for good and is not started again.
            if (totalObjects == 0) yield break;

            // Calculate percentage
            int targetActiveCount = Mathf.RoundToInt(totalObjects * activePercentage);

            // Create shuffled copy
            List<Animator> shuffled = new List<Animator>(allAnimators);
            Shuffle(shuffled);

            List<Animator> activeAnims = new List<Animator>();

            // Start animations with percentage limit
            for (int i = 0; i < targetActiveCount; i++)
            {
                var a = shuffled[i];
                if (a != null)
                {
                    // The int overload of Random.Range excludes its upper bound, so the state is 1
                    // or 2 and never the idle 0.
                    int newAnimState = Random.Range(1, 3);
                    animStates[a] = newAnimState;
                    a.SetInteger("animIndex", newAnimState);
                    // Restarting layer 0 at a random normalized time keeps the animators from
                    // starting in step.
                    a.Play(0, 0, Random.value);
                    activeAnims.Add(a);
                }
            }

            yield return new WaitForSeconds(
                Random.Range(playDurationMin, playDurationMax)
            );

            // Reset to Idle
            foreach (var a in activeAnims)
            {
                if (a != null)
                {
                    animStates[a] = 0;
                    a.SetInteger("animIndex", 0);
                }
            }

            yield return new WaitForSeconds(
                Random.Range(gapDurationMin, gapDurationMax)
            );
        }
    }

    void Shuffle(List<Animator> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Each slot swaps with a random slot from i to the end, a Fisher-Yates shuffle; the
            // exclusive upper bound keeps rnd below Count.
            int rnd = Random.Range(i, list.Count);
            Animator temp = list[i];
            list[i] = list[rnd];
            list[rnd] = temp;
        }
    }
}
