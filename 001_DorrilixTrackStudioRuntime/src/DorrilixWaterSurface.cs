using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Scrolls a water surface's texture so lake/pond/water-barrier sheets flow instead
    /// of sitting mirror-still. Self-contained: attach to any water renderer. The scroll
    /// is applied to the renderer's own material instance (Renderer.material) so the
    /// shared asset isn't mutated, and the transient copy is destroyed on destroy to stay
    /// Editor-safe (no leaked instances).
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public class DorrilixWaterSurface : MonoBehaviour
    {
        [Tooltip("Texture-units scrolled per second (direction + speed of the flow).")]
        public Vector2 flow = new Vector2(0.01f, 0.015f);

        [Tooltip("Renderer whose material is scrolled. Uses this object's renderer if left empty.")]
        public Renderer targetRenderer;

        private Material _mat;
        private Vector2 _offset;

        private void Awake()
        {
            // Resolved in Awake so OnEnable, which runs after it, already has a renderer.
            if (targetRenderer == null) targetRenderer = GetComponent<Renderer>();
        }

        private void OnEnable()
        {
            // Instance only at play time — touching Renderer.material in edit mode
            // instantiates a permanent asset that lingers after exit.
            if (targetRenderer != null && Application.isPlaying) _mat = targetRenderer.material;
        }

        private void Update()
        {
            // Stays null in edit mode, so nothing scrolls outside play.
            if (_mat == null) return;
            // The offset grows without bound; float precision drops only after very long sessions.
            _offset += flow * Time.deltaTime;
            // Water shaders scroll via _BaseMap tiling/offset on URP Lit water shaders.
            if (_mat.HasProperty("_BaseMap")) _mat.SetTextureOffset("_BaseMap", _offset);
            _mat.mainTextureOffset = _offset;
        }

        private void OnDestroy()
        {
            // Destroys only the instance created in OnEnable, never the shared material.
            if (_mat != null) Destroy(_mat);
        }
    }
}
