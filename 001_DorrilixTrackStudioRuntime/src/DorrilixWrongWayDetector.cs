/*
 * Flags wrong-way driving from successive path indices. A step back of one index around the loop
 * sets the flag and a step forward of one clears it; any other jump leaves it unchanged.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public class DorrilixWrongWayDetector : MonoBehaviour
    {
        public bool isWrongWay { get; private set; }

        public void ReportProgress(int previousIndex, int newIndex, int total)
        {
            if (total <= 0) return;
            int next = (previousIndex + 1) % total;
            int prev = (previousIndex - 1 + total) % total;
            if (newIndex == prev && newIndex != next)
            {
                isWrongWay = true;
            }
            else if (newIndex == next)
            {
                isWrongWay = false;
            }
        }
    }
}
