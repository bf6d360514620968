using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Simple one-level LOD for map props: add a LODGroup whose single LOD covers all renderers in the prop, culled at a given screen height.
    /// </summary>
    public static class DorrilixLODUtility
    {
        public static void AddSimpleLOD(GameObject go, float cullScreenHeight = 0.02f, float lodDistanceMultiplier = 1f)
        {
            if (go == null || go.GetComponent<LODGroup>() != null) return;
            var renderers = go.GetComponentsInChildren<Renderer>(true);
            if (renderers == null || renderers.Length == 0) return;
            var lodGroup = go.AddComponent<LODGroup>();
            // A larger distance multiplier lowers the cull threshold, so the prop stays visible
            // further out; the 0.1 floor stops the division from blowing up, and the result is
            // clamped to 0..1.
            float scr = Mathf.Clamp01(cullScreenHeight / Mathf.Max(0.1f, lodDistanceMultiplier));
            var lod0 = new LOD(scr, renderers);                 // visible down to this screen height, then culled
            lodGroup.SetLODs(new[] { lod0 });
            lodGroup.RecalculateBounds();
        }
    }
}
