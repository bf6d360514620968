/*
 * Sets LOD and occlusion state for racing. Track LOD groups return to automatic selection, player
 * vehicles are pinned to their most detailed LOD, and occlusion culling stays on only for cameras
 * classified as chase cameras. ApplyNow runs these steps in that order. Afterwards LateUpdate
 * re-pins player LODs on an eight-second cycle whenever the cached array is empty or its first
 * group was destroyed.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Race draw-call policy: LODs are used as distance geometry (not segment
    /// toggles), so wrong-way around a winding track never breaks occlusion.
    /// Minimap/mirror/spectator cameras get occlusion culling disabled so
    /// auxiliary views do not pop.
    /// </summary>
    public sealed class DorrilixRaceDrawPolicy : MonoBehaviour
    {
        private const float RefreshSeconds = 8f;

        private float _next;
        private LODGroup[] _playerLods;

        public void ApplyNow()
        {
            RestoreTrackLods();
            ConfigureCameras();
            CacheAndPinPlayerLods();
            // The first LateUpdate check comes after one second instead of eight, so a player
            // spawned shortly after setup is pinned quickly.
            _next = Time.unscaledTime + 1f;
        }

        private void LateUpdate()
        {
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + RefreshSeconds;
            // Comparing a destroyed LODGroup with null uses Unity's destroyed-object equality, so
            // a removed player car triggers a rescan.
            if (_playerLods == null || _playerLods.Length == 0 || _playerLods[0] == null)
                CacheAndPinPlayerLods();
        }

        /// <summary>
        /// Counts as a utility camera when it is null, renders into a texture, or it or any
        /// ancestor has a name containing one of the keywords.
        /// </summary>
        public static bool IsUtilityCamera(Camera cam)
        {
            if (cam == null) return true;
            if (cam.targetTexture != null) return true;
            for (var t = cam.transform; t != null; t = t.parent)
            {
                if (NameLooksUtility(t.name)) return true;
            }
            return false;
        }

        /// <summary>
        /// Utility cameras are excluded first. After that, any camera under an object with a
        /// component type named SmoothFollow2 qualifies, and so does Camera.main rendering to
        /// screen.
        /// </summary>
        public static bool IsChaseCamera(Camera cam)
        {
            if (cam == null || IsUtilityCamera(cam)) return false;
            for (var t = cam.transform; t != null; t = t.parent)
            {
                if (t.GetComponent("SmoothFollow2") != null) return true;
            }
            return Camera.main == cam && cam.targetTexture == null;
        }

        private static bool NameLooksUtility(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            return name.IndexOf("Minimap", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("Mirror", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("Spectator", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("Cutscene", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("TrackCamera", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("Track Camera", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("track_cam", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("MapCamera", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static void ConfigureCameras()
        {
            var cams = UnityEngine.Object.FindObjectsByType<Camera>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var cam in cams)
            {
                if (cam == null) continue;
                // Every camera not classified as a chase camera loses occlusion culling, including
                // inactive ones.
                cam.useOcclusionCulling = IsChaseCamera(cam);
            }
        }

        private static void RestoreTrackLods()
        {
            var groups = UnityEngine.Object.FindObjectsByType<LODGroup>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var g in groups)
            {
                // Player groups are skipped so this reset does not undo the pin that
                // CacheAndPinPlayerLods applies afterwards in ApplyNow.
                if (g == null || IsUnderPlayer(g.transform)) continue;
                g.enabled = true;
                // -1 releases any forced level and returns the group to distance-based selection.
                g.ForceLOD(-1);
            }
        }

        private void CacheAndPinPlayerLods()
        {
            _playerLods = null;
            var players = GameObject.FindGameObjectsWithTag("Player");
            foreach (var p in players)
            {
                if (p == null) continue;
                var grps = p.GetComponentsInChildren<LODGroup>(true);
                for (int i = 0; i < grps.Length; i++)
                {
                    if (grps[i] == null) continue;
                    grps[i].enabled = true;
                    // 0 forces the most detailed level regardless of distance.
                    grps[i].ForceLOD(0);
                }
                // Every player found is pinned, but only the last one with LOD groups is kept for
                // the LateUpdate check.
                if (grps.Length > 0) _playerLods = grps;
            }
        }

        private static bool IsUnderPlayer(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (t.CompareTag("Player")) return true;
            }
            return false;
        }
    }
}
