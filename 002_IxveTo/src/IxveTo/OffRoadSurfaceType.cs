/*
 * Holds a surface kind reachable through a static Instance, and the last component to run Awake
 * overwrites it.
 */
using UnityEngine;

namespace IxveTo
{
    public class OffRoadSurfaceType : MonoBehaviour
    {
        public OffRoadSurfaceKind surface;

        public static OffRoadSurfaceType Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }
    }
}
