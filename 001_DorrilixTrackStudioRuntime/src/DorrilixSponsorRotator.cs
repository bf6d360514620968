/*
 * Cycles sponsor textures across sponsor surfaces found under this object, including inactive
 * ones. On enable it collects the surfaces, gives each a starting counter and paints it. After
 * that, every rotateEverySeconds it advances a limited batch of panels in round-robin order
 * through a cursor that persists between ticks. Each panel in the batch has its counter bumped and
 * is repainted from its group's texture list. Materials are cached by texture and panel aspect, so
 * panels showing the same image at the same shape share one material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Cycles sponsor textures across every sponsor panel below this object.
    /// </summary>
    public class DorrilixSponsorRotator : MonoBehaviour
    {
        /// <summary>
        /// While this is null, Update does nothing and ApplyCurrent returns early, so panels keep
        /// their current material.
        /// </summary>
        public DorrilixSponsorGroupSet groupSet;

        [Tooltip("Seconds between texture rotations. 0 disables rotation (static branding).")]
        public float rotateEverySeconds = 12f;

        [Tooltip("Randomise the starting image per panel so boards are not all in sync.")]
        public bool randomizeStart = true;

        [Tooltip("Rebuild at most this many panels per rotation tick (mobile safety).")]
        public int maxPanelsPerTick = 12;

        private readonly List<DorrilixSponsorSurface> _surfaces = new List<DorrilixSponsorSurface>();
        /// <summary>
        /// The counter per surface grows without bound. It is reduced modulo the group's texture
        /// count only when applied, so groups of any size can use it.
        /// </summary>
        private readonly Dictionary<DorrilixSponsorSurface, int> _index = new Dictionary<DorrilixSponsorSurface, int>();
        /// <summary>
        /// Materials are cached per texture and panel aspect, so each aspect gets its own fit.
        /// </summary>
        private readonly Dictionary<KeyValuePair<Texture2D, float>, Material> _cache =
            new Dictionary<KeyValuePair<Texture2D, float>, Material>();
        private float _timer;
        private int _cursor;

        private void OnEnable()
        {
            Rebuild();
        }

        public void Rebuild()
        {
            _surfaces.Clear();
            _index.Clear();
            // Passing true also collects surfaces on inactive children.
            _surfaces.AddRange(GetComponentsInChildren<DorrilixSponsorSurface>(true));
            for (int i = 0; i < _surfaces.Count; i++)
            {
                // The integer Random.Range excludes 997, so starts run from 0 to 996. The modulo
                // in ApplyCurrent maps them onto any list length.
                int start = randomizeStart ? Random.Range(0, 997) : 0;
                _index[_surfaces[i]] = start;
                ApplyCurrent(_surfaces[i]);
            }
        }

        private void Update()
        {
            if (rotateEverySeconds <= 0f || groupSet == null || _surfaces.Count == 0)
            {
                return;
            }

            _timer += Time.deltaTime;
            if (_timer < rotateEverySeconds)
            {
                return;
            }
            _timer = 0f;

            // The done < count test keeps any panel from being visited twice in one tick. With 30
            // panels and 12 per tick, ticks cover 0–11, 12–23, then 24–29 and 0–5.
            for (int done = 0; done < maxPanelsPerTick && done < _surfaces.Count; done++)
            {
                DorrilixSponsorSurface surface = _surfaces[_cursor % _surfaces.Count];
                _cursor++;
                // Destroyed surfaces still use up a slot in the tick budget. They stay in the list
                // until Rebuild runs.
                if (surface == null)
                {
                    continue;
                }

                int current;
                // A surface with no entry starts again at 0.
                _index[surface] = _index.TryGetValue(surface, out current) ? current + 1 : 0;
                ApplyCurrent(surface);
            }
        }

        private void ApplyCurrent(DorrilixSponsorSurface surface)
        {
            if (surface == null || groupSet == null)
            {
                return;
            }

            List<Texture2D> textures = groupSet.ForGroup(surface.group);
            if (textures == null || textures.Count == 0)
            {
                return;
            }

            // For example, a counter of 5 with 3 textures picks texture 2.
            Texture2D tex = textures[_index[surface] % textures.Count];
            if (tex == null)
            {
                return;
            }

            Material mat;
            KeyValuePair<Texture2D, float> key = new KeyValuePair<Texture2D, float>(tex, surface.AspectRatio);
            if (!_cache.TryGetValue(key, out mat))
            {
                mat = DorrilixSponsorMaterialUtility.CreateSponsorMaterial(tex, surface.AspectRatio);
                _cache[key] = mat;
            }

            Renderer r = surface.GetComponent<Renderer>();
            if (r != null)
            {
                // Assigning sharedMaterial puts the cached material straight on the renderer
                // without creating a copy for each renderer.
                r.sharedMaterial = mat;
            }
        }
    }
}
