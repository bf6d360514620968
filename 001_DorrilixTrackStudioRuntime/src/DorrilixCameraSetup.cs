using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Creates the race cameras at runtime: a low start-grid chase camera and a
    /// high cinematic overview for the top/menu shot.
    /// </summary>
    public static class DorrilixCameraSetup
    {
        /// <summary>
        /// Places a chase camera 12 m behind and 5 m above the start line, looking at a point 1.5 m
        /// above it.
        /// </summary>
        public static Camera CreateStartCamera(Transform parent, Vector3 startLine, Quaternion startRot)
        {
            var go = new GameObject("MainCamera_Start");
            go.transform.SetParent(parent, false);
            // Tagging it MainCamera makes Camera.main return it, which the detail streamer uses as
            // its fallback focus.
            go.tag = "MainCamera";

            Vector3 fwd = startRot * Vector3.forward;
            go.transform.position = startLine - fwd * 12f + Vector3.up * 5f;
            go.transform.rotation = Quaternion.LookRotation((startLine + Vector3.up * 1.5f) - go.transform.position, Vector3.up);

            var cam = go.AddComponent<Camera>();
            cam.fieldOfView = 60f;
            // Only this camera gets an AudioListener, so enabling the overview camera does not add
            // a second listener.
            go.AddComponent<AudioListener>();
            return cam;
        }

        public static Camera CreateOverviewCamera(Transform parent, Vector3 trackCentre, float radius)
        {
            var go = new GameObject("CinematicOverviewCamera");
            go.transform.SetParent(parent, false);
            // High three-quarter view over the track centre.
            go.transform.position = trackCentre + new Vector3(0f, radius * 0.9f + 60f, -radius);
            go.transform.rotation = Quaternion.LookRotation(trackCentre - go.transform.position, Vector3.up);

            var cam = go.AddComponent<Camera>();
            cam.fieldOfView = 55f;
            // Created disabled so it does not render over the start camera until switched on.
            cam.enabled = false;   // toggled on by the race controller
            return cam;
        }
    }
}
