/*
 * Keeps a serialized copy of the path's centre positions for inspection in the editor. SetPath
 * replaces the whole list, and CentrePoints exposes it read-only.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Holds a snapshot of the path centre-points for editor inspection.
    /// </summary>
    public class DorrilixTrackPathVisualizer : MonoBehaviour
    {
        [SerializeField] private List<Vector3> centrePoints = new List<Vector3>();
        [SerializeField] private bool drawGizmos = true;
        [SerializeField] private Color lineColor = new Color(0.16f, 0.55f, 0.95f, 1f);

        public IReadOnlyList<Vector3> CentrePoints => centrePoints;

        public void SetPath(List<DorrilixTrackPathPoint> points)
        {
            centrePoints.Clear();
            // A null path leaves the list empty, because it was cleared first.
            if (points == null) return;
            foreach (var point in points)
                centrePoints.Add(point.position);
        }
    }
}
