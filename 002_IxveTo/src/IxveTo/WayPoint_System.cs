/*
 * Runs in the editor to keep the waypoint list equal to this object's children, in hierarchy
 * order, and renames them by index; it then draws each waypoint and the open path that joins them
 * in the scene view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxveTo 
{
    /// <summary>
    /// This attribute makes Update run in edit mode too, so the list refreshes while the scene is
    /// being edited.
    /// </summary>
    [ExecuteInEditMode]
    public class Waypoint_System : MonoBehaviour
    {
        int index;
        public List<Transform> waypoints = new List<Transform>();
        public Color lineColor = Color.red;
        //Runs in Editor Mode
        void Update()
        {
            if (Application.isPlaying == false)
            {
                // The result includes this object's own transform, so the array is never empty,
                // and the loop below skips that transform.
                Transform[] newWaypoints = GetComponentsInChildren<Transform>();
                if (newWaypoints.Length > 0)
                {
                    waypoints.Clear();
                    index = 0;
                    foreach (Transform transform in newWaypoints)
                    {
                        if (transform != this.transform)
                        {
                            // Names follow list position: the third child found becomes "Way 2".
                            transform.name = "Way " + index.ToString();
                            waypoints.Add(transform);
                            index++;
                        }
                    }
                }
            }
        }
        //Runs in Editor Mode on Scene
        void OnDrawGizmos()
        {
            if (waypoints.Count > 0)
            {
                Gizmos.color = Color.green;
                foreach (Transform transform in waypoints)
                {
                    Gizmos.DrawSphere(transform.position, 1f);
                }
                Gizmos.color = lineColor;
                // Stops at Count - 2, so the path is not closed from the last point back to the
                // first.
                for (int i = 0; i < waypoints.Count - 1; i++)
                {
                    Gizmos.DrawLine(waypoints[i].position, waypoints[i + 1].position);
                }
            }
        }
    }
}
