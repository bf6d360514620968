using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Distance-streams the generated track's detail scenery: every child of the
    /// Surroundings and EnvironmentPropSet groups is shown only when within
    /// <see cref="gameplayRadius"/> of the focus (the car / main camera) and
    /// switched off beyond it. While the cinematic overview is up the much larger
    /// <see cref="overviewRadius"/> is used instead.
    /// </summary>
    public class DorrilixDetailStreamer : MonoBehaviour
    {
        [Tooltip("Root of the generated track. Auto-found from DorrilixTrackInfo if left empty.")]
        public Transform trackRoot;
        [Tooltip("What to keep detail around (usually the car). Falls back to the main camera.")]
        public Transform focus;
        [Tooltip("Radius (m) of active scenery during gameplay. Smaller = faster on weak devices.")]
        public float gameplayRadius = 450f;
        /// <summary>
        /// Large enough that every item falls inside it, so the overview shows all scenery.
        /// </summary>
        [Tooltip("Radius used while the overview/top view is showing (reveal everything).")]
        public float overviewRadius = 100000f;
        /// <summary>
        /// Items switch on inside r but off only beyond r plus this margin; with 450 and 35 an item
        /// between 450 and 485 m keeps its current state.
        /// </summary>
        [Tooltip("Extra distance before a re-enabled cluster is disabled again (avoids flicker at the edge).")]
        public float hysteresis = 35f;
        [Tooltip("Seconds between visibility re-evaluations.")]
        public float refreshInterval = 0.25f;

        readonly List<Transform> _items = new List<Transform>();
        /// <summary>
        /// Positions are cached once at collection, so scenery moved afterwards is still judged by
        /// its original position.
        /// </summary>
        Vector3[] _positions;
        bool _showAll;
        float _timer;

        /// Number of streamed props being managed (for the dev overlay).
        public int ManagedCount => _items.Count;

        void Start()
        {
            if (trackRoot == null)
            {
                var info = FindAnyObjectByType<DorrilixTrackInfo>();
                if (info != null) trackRoot = info.transform;
            }
            Collect();
            // Starting with a full pass instead of waiting for the timer hides far detail on the
            // first frame.
            Refresh(); // immediate first cull so distant detail starts hidden
        }

        /// <summary>Reveals all detail while the cinematic overview is active.</summary>
        public void SetShowAll(bool value)
        {
            if (_showAll == value) return;
            _showAll = value;
            // Zeroing the timer makes the next Update refresh with the new radius straight away.
            _timer = 0f; // re-evaluate immediately
        }

        /// <summary>Stops culling and re-activates every streamed item.</summary>
        public void DisableCullingAndRestore()
        {
            if (trackRoot == null)
            {
                var info = FindAnyObjectByType<DorrilixTrackInfo>();
                if (info != null) trackRoot = info.transform;
            }
            // Collects if needed so items never streamed before are still reactivated.
            if (_items.Count == 0) Collect();

            // Disabling the component stops Update, so nothing is hidden again after restoring.
            enabled = false;
            for (int i = 0; i < _items.Count; i++)
            {
                Transform t = _items[i];
                if (t != null) t.gameObject.SetActive(true);
            }
        }

        /// <summary>Applies a <see cref="GraphicsQualityBand"/>: Low/Medium stream
        /// scenery within 180m/260m; High fully disables streaming.</summary>
        public void ConfigureForBand(GraphicsQualityBand band)
        {
            // Any band other than Low or Medium turns streaming off and shows everything.
            if (band == GraphicsQualityBand.Low || band == GraphicsQualityBand.Medium)
            {
                if (trackRoot == null)
                {
                    var info = FindAnyObjectByType<DorrilixTrackInfo>();
                    if (info != null) trackRoot = info.transform;
                }
                if (_items.Count == 0) Collect();

                // Low uses 180 m refreshed every 0.4 s; Medium uses 260 m every 0.3 s.
                gameplayRadius = band == GraphicsQualityBand.Low ? 180f : 260f;
                refreshInterval = band == GraphicsQualityBand.Low ? 0.4f : 0.3f;
                // Re-enables the component in case an earlier High band had turned it off.
                enabled = true;
                SetShowAll(false);
                Refresh();
            }
            else
            {
                DisableCullingAndRestore();
            }
        }

        void Update()
        {
            _timer -= Time.deltaTime;
            if (_timer > 0f) return;
            _timer = refreshInterval;
            Refresh();
        }

        /// <summary>Gathers every Surroundings tree and environment prop once.</summary>
        void Collect()
        {
            _items.Clear();
            // An empty array lets Refresh return early without null checks on a missing root.
            if (trackRoot == null) { _positions = new Vector3[0]; return; }

            // Only direct children of 20_Environment/Surroundings and
            // 20_Environment/EnvironmentPropSet are streamed; deeper objects move with their
            // parent.
            var env = trackRoot.Find("20_Environment");
            if (env != null)
            {
                AddChildrenOf(env.Find("Surroundings"));
                AddChildrenOf(env.Find("EnvironmentPropSet"));
            }

            _positions = new Vector3[_items.Count];
            for (int i = 0; i < _items.Count; i++) _positions[i] = _items[i].position;
        }

        void AddChildrenOf(Transform parent)
        {
            if (parent == null) return;
            for (int i = 0; i < parent.childCount; i++) _items.Add(parent.GetChild(i));
        }

        void Refresh()
        {
            // Does nothing until Collect has run and found items.
            if (_positions == null || _items.Count == 0) return;

            // While the overview is up, use the large overview radius.
            float r = _showAll ? overviewRadius : gameplayRadius;
            // Squared distances avoid a square root per item.
            float rSqr = r * r;
            float offSqr = (r + hysteresis) * (r + hysteresis);

            Vector3 f = FocusPosition();
            for (int i = 0; i < _items.Count; i++)
            {
                Transform t = _items[i];
                // Items destroyed after collection are skipped, not removed, so indices stay
                // aligned with _positions.
                if (t == null) continue;
                float d = (_positions[i] - f).sqrMagnitude;
                bool on = t.gameObject.activeSelf;
                if (on && d > offSqr) t.gameObject.SetActive(false);
                else if (!on && d < rSqr) t.gameObject.SetActive(true);
            }
        }

        Vector3 FocusPosition()
        {
            if (focus != null) return focus.position;
            var cam = Camera.main;
            // Falls back to the streamer's own position when there is neither a focus nor a main
            // camera.
            return cam != null ? cam.transform.position : transform.position;
        }
    }
}
