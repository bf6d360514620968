using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Lightweight wet-road controller that tints asphalt/wet-asphalt zones and
    /// adjusts specular smoothness. No nested shader; uses Unity Standard-friendly
    /// _BaseColor / _Color and _Smoothness / _Glossiness properties.
    /// </summary>
    [ExecuteAlways]
    public class DorrilixWetRoadController : MonoBehaviour
    {
        public bool wet = true;
        [Range(0f, 1f)] public float wetness = 0.85f;
        public Transform trackRoot;

        private MaterialPropertyBlock _block;

        public void ApplyNow()
        {
            // With no trackRoot set, the top of this object's hierarchy is searched, so zones
            // anywhere under that root are affected.
            var root = trackRoot != null ? trackRoot : transform.root;
            if (root == null) return;
            // One block is reused for every renderer; it is refilled from each renderer before
            // being changed, so earlier zones' values don't carry over.
            if (_block == null) _block = new MaterialPropertyBlock();
            // Passing true includes inactive zones, so hidden parts of the track are updated too.
            var zones = root.GetComponentsInChildren<DorrilixSurfaceZone>(true);
            foreach (var z in zones)
            {
                // WetAsphalt zones pass this filter as well, so calling again with wet off turns
                // them back to dry.
                if (z.surfaceType != DorrilixSurfaceType.Asphalt && z.surfaceType != DorrilixSurfaceType.WetAsphalt) continue;
                var r = z.GetComponent<Renderer>();
                if (r == null || r.sharedMaterial == null) continue;
                var mat = r.sharedMaterial;
                // Smoothness runs from 0.25 when dry to 0.9 at full wetness; for example, wetness
                // 0.85 gives 0.25 + 0.65 * 0.85 = 0.8025.
                float smooth = wet ? Mathf.Lerp(0.25f, 0.9f, wetness) : 0.25f;
                // Colour multiplier runs from 1 down to 0.55; for example, wetness 0.85 gives 1 -
                // 0.45 * 0.85 = 0.6175.
                float darken = wet ? Mathf.Lerp(1f, 0.55f, wetness) : 1f;
                // The base colour comes from the shared material, not the block, so repeated calls
                // never darken twice. Materials without _BaseColor start from _Color, else white.
                Color baseC = mat.HasProperty("_BaseColor") ? mat.GetColor("_BaseColor") : (mat.HasProperty("_Color") ? mat.GetColor("_Color") : Color.white);
                Color tinted = new Color(baseC.r * darken, baseC.g * darken, baseC.b * darken, baseC.a);
                // Reading the existing block first keeps any other per-renderer overrides.
                r.GetPropertyBlock(_block);
                _block.SetColor("_BaseColor", tinted);
                // Both colour names are set so either shader convention picks up the tint.
                _block.SetColor("_Color", tinted);
                if (mat.HasProperty("_Smoothness")) _block.SetFloat("_Smoothness", smooth);
                if (mat.HasProperty("_Glossiness")) _block.SetFloat("_Glossiness", smooth);
                r.SetPropertyBlock(_block);
                // The zone's type is rewritten to match, so its surface type follows the visual
                // state.
                z.surfaceType = wet ? DorrilixSurfaceType.WetAsphalt : DorrilixSurfaceType.Asphalt;
            }
        }
    }
}
