/*
 * ApplyNow walks the hand-assigned road renderers and, for each non-null one, runs two one-time
 * steps: it swaps non-lit materials for lit copies, then gives a sibling minimap road a fresh
 * transparent unlit material. Two hash sets record the renderers already handled, so later calls
 * only do work for newly added entries. TintRenderer works separately from that path. It
 * multiplies each material slot's base colour by a tint through a reused MaterialPropertyBlock, so
 * shared materials stay unchanged. TintFor maps each time of day to the tint colour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Road material upkeep for time-of-day changes.
    /// The first time it sees a hand-built road renderer, it converts that renderer's materials
    /// to lit copies and keeps the existing texture and colour (ConvertToLit). If a sibling
    /// minimap road exists, that renderer gets its own transparent material so it stops
    /// sharing the main-scene material.
    /// </summary>
    [ExecuteAlways]
    public class DorrilixRoadTimeOfDayTint : MonoBehaviour
    {
        public Transform trackRoot;

        /// <summary>
        /// Null entries are skipped by ApplyNow, so empty list slots are harmless.
        /// </summary>
        [Tooltip("Road renderers outside the procedural generator (not tagged with DorrilixSurfaceZone) — drag any hand-built road/track renderer here to have it tinted too.")]
        public List<Renderer> extraRoadRenderers = new List<Renderer>();

        /// <summary>
        /// Created lazily by TintRenderer and reused for every slot; each use first reloads the
        /// slot's current overrides before changing colours.
        /// </summary>
        MaterialPropertyBlock _block;
        /// <summary>
        /// Holds renderers whose minimap step has run, including ones where no minimap was found,
        /// so the search happens once per renderer.
        /// </summary>
        readonly HashSet<Renderer> _minimapReady = new HashSet<Renderer>();
        /// <summary>
        /// Holds renderers already processed for lit conversion, marked even when none of their
        /// materials needed converting.
        /// </summary>
        readonly HashSet<Renderer> _litConverted = new HashSet<Renderer>();

        /// <summary>
        /// Both helpers return early for renderers they have seen before, so repeated calls only
        /// touch renderers added to the list since the last call.
        /// </summary>
        public void ApplyNow(DorrilixTimeOfDay tod)
        {
            foreach (var r in extraRoadRenderers)
            {
                if (r == null) continue;
                EnsureLitMaterials(r);
                EnsureMinimapMaterial(r);
            }
        }

        /// <summary>
        /// Looks for a "Minimap_Road" child under the road renderer's parent and gives it its own
        /// transparent unlit material, leaving the main-scene road alone.
        /// </summary>
        void EnsureMinimapMaterial(Renderer roadRenderer)
        {
            // The renderer is marked before any lookup, so a renderer with no parent or no minimap
            // sibling is not searched again on later calls.
            if (_minimapReady.Contains(roadRenderer)) return;
            _minimapReady.Add(roadRenderer);

            var trackRootViaParent = roadRenderer.transform.parent;
            if (trackRootViaParent == null) return;

            // Transform.Find with a plain name checks only direct children, so the minimap road
            // must be a direct child of the road renderer's parent.
            var minimapRoad = trackRootViaParent.Find("Minimap_Road");
            if (minimapRoad == null) return;

            var minimapRenderer = minimapRoad.GetComponent<Renderer>();
            if (minimapRenderer == null) return;

            // Each first visit builds a new material, so the minimap stops sharing whatever
            // material it had before.
            minimapRenderer.sharedMaterial = CreateMinimapMaterial();
        }

        static Material CreateMinimapMaterial()
        {
            var m = new Material(DorrilixMaterialFactory.UnlitShader) { name = "Dorrilix_MinimapRoad_Runtime" };
            // If the unlit shader has no _Surface property, the transparent setup is skipped, but
            // the colour and tiling below are still applied.
            if (m.HasProperty("_Surface"))
            {
                m.SetFloat("_Surface", 1f);  // Transparent
                m.SetFloat("_Blend", 0f);    // Alpha blend
                m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                m.SetFloat("_ZWrite", 0f);
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                // 3000 is Unity's Transparent render queue, so the minimap draws after opaque
                // geometry.
                m.renderQueue = 3000;
            }
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
            if (m.HasProperty("_Color")) m.SetColor("_Color", Color.white);
            // A tiling of 0.2 on V stretches the texture so that one repeat spans five UV units
            // along the road.
            if (m.HasProperty("_BaseMap")) m.SetTextureScale("_BaseMap", new Vector2(1f, 0.2f));
            return m;
        }

        /// <summary>
        /// Converts every material on this renderer that doesn't already use the lit shader into
        /// a runtime-allocated lit copy, the first time the renderer is seen.
        /// </summary>
        void EnsureLitMaterials(Renderer renderer)
        {
            // The renderer is marked before the loop, so its new lit copies are never converted
            // again.
            if (_litConverted.Contains(renderer)) return;
            _litConverted.Add(renderer);

            // The sharedMaterials getter returns an array copy, so the edited slots only take
            // effect when assigned back below.
            var mats = renderer.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < mats.Length; i++)
            {
                var mat = mats[i];
                // Null and already-lit slots keep their positions, so each slot index still lines
                // up with its submesh.
                if (mat == null || mat.shader == DorrilixMaterialFactory.LitShader) continue;

                mats[i] = ConvertToLit(mat);
                changed = true;
            }
            if (changed) renderer.sharedMaterials = mats;
        }

        static Material ConvertToLit(Material source)
        {
            // For example, a source named "Asphalt" yields "Asphalt_Lit".
            var lit = new Material(DorrilixMaterialFactory.LitShader) { name = source.name + "_Lit" };

            // The texture, tiling and offset are copied only when both shaders expose _BaseMap;
            // otherwise the lit copy keeps its default.
            if (source.HasProperty("_BaseMap") && lit.HasProperty("_BaseMap"))
            {
                lit.SetTexture("_BaseMap", source.GetTexture("_BaseMap"));
                lit.SetTextureScale("_BaseMap", source.GetTextureScale("_BaseMap"));
                lit.SetTextureOffset("_BaseMap", source.GetTextureOffset("_BaseMap"));
            }

            // A source without _BaseColor gives white. The same colour goes into both _BaseColor
            // and _Color, so it covers either property name.
            var baseColor = source.HasProperty("_BaseColor") ? source.GetColor("_BaseColor") : Color.white;
            if (lit.HasProperty("_BaseColor")) lit.SetColor("_BaseColor", baseColor);
            if (lit.HasProperty("_Color")) lit.SetColor("_Color", baseColor);

            // Preserve transparency.
            bool sourceTransparent = source.HasProperty("_Surface") && source.GetFloat("_Surface") > 0.5f;
            if (lit.HasProperty("_Surface"))
            {
                // Opaque sources write 0 explicitly, so the copy never keeps a transparent
                // default.
                lit.SetFloat("_Surface", sourceTransparent ? 1f : 0f);
                if (sourceTransparent)
                {
                    lit.SetFloat("_Blend", 0f);
                    lit.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    lit.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    lit.SetFloat("_ZWrite", 0f);
                    lit.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                    lit.renderQueue = 3000;
                }
            }

            return lit;
        }

        /// <summary>
        /// Example: a base colour of (0.5, 0.5, 0.5, 1) under the Night tint (0.45, 0.5, 0.65)
        /// becomes (0.225, 0.25, 0.325, 1). Alpha always comes from the material, never from the
        /// tint.
        /// </summary>
        void TintRenderer(Renderer renderer, Color tint)
        {
            if (_block == null) _block = new MaterialPropertyBlock();
            var mats = renderer.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
            {
                var mat = mats[i];
                if (mat == null) continue;
                var baseColor = mat.HasProperty("_BaseColor") ? mat.GetColor("_BaseColor") : Color.white;
                var tinted = new Color(baseColor.r * tint.r, baseColor.g * tint.g, baseColor.b * tint.b, baseColor.a);
                // Reading the slot's block first keeps any other per-renderer overrides already
                // set on that slot.
                renderer.GetPropertyBlock(_block, i);
                _block.SetColor("_BaseColor", tinted);
                _block.SetColor("_Color", tinted);
                renderer.SetPropertyBlock(_block, i);
            }
        }

        /// <summary>
        /// Channels above 1 brighten, so Sunset raises red by 10% and lowers blue to 72%. Any value
        /// without a case returns white, which leaves colours unchanged.
        /// </summary>
        static Color TintFor(DorrilixTimeOfDay tod)
        {
            switch (tod)
            {
                case DorrilixTimeOfDay.Morning: return new Color(1f, 0.98f, 0.95f);
                case DorrilixTimeOfDay.Evening: return new Color(1.05f, 0.9f, 0.8f);
                case DorrilixTimeOfDay.Sunset: return new Color(1.1f, 0.85f, 0.72f);
                case DorrilixTimeOfDay.Night: return new Color(0.45f, 0.5f, 0.65f);
                default: return Color.white;
            }
        }
    }
}
