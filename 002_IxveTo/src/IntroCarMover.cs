using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Drives a stationary garage car along a list of world-space waypoints (Path_1 … Path_6)
/// and loops.
/// </summary>
public class IntroCarMover : MonoBehaviour
{
    private List<Transform> waypoints;
    private float speed;
    private float startDelay;

    public void Init(List<Transform> waypointList, float moveSpeed, float delay)
    {
        waypoints = waypointList;
        speed = moveSpeed;
        startDelay = delay;
        StartCoroutine(Drive());
    }

    System.Collections.IEnumerator Drive()
    {
        // Stagger delay so cars don't all start at the same moment
        if (startDelay > 0f)
            yield return new WaitForSeconds(startDelay);

        int current = 0;
        
        // Each mover plays the reveal sound once, when its own stagger delay is over.
        if (CutsceneAudioManager.Instance != null) CutsceneAudioManager.Instance.PlayCarReveal();

        // Car's current resting height — kept constant so it doesn't dip into the ground
        // when the last waypoint sits lower than the spawn point.
        float fixedY = transform.position.y;

        while (true)
        {
            Transform targetWp = waypoints[current];
            Vector3 targetPos = targetWp.position;
            targetPos.y = fixedY; // override waypoint Y — car stays on ground
            // Counts as reached within 1 unit, so the car never lands exactly on a waypoint.
            while (Vector3.Distance(transform.position, targetPos) > 1f)
            {
                transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);
                Vector3 dir = targetPos - transform.position;
                // Steering uses only the horizontal direction, so the car stays level; it turns at
                // most 180 degrees per second.
                dir.y = 0f;
                if (dir.sqrMagnitude > 0.001f)
                {
                    Quaternion wpRot = Quaternion.LookRotation(dir);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, wpRot, 180f * Time.deltaTime);
                }
                yield return null;
            }

            // Wraps back to the first waypoint, so the car loops until it is destroyed; an empty
            // list would throw at the index above.
            current = (current + 1) % waypoints.Count;
        }
    }
}
