/*
 * Holds an AI racing line as path positions raised 0.1 m; SetFrom clears the list first, so
 * repeated calls replace rather than append.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public class DorrilixAIRacingLine : MonoBehaviour
    {
        public List<Vector3> points = new List<Vector3>();

        public void SetFrom(IList<DorrilixTrackPathPoint> path)
        {
            points.Clear();
            foreach (var p in path)
            {
                points.Add(p.position + Vector3.up * 0.1f);
            }
        }
    }
}
