/*
 * Streams realtime lights around the camera according to the graphics quality band. Collect
 * gathers active lights not under Player or Racer objects, splits off directionals, skips baked
 * non-directional lights and picks one directional as the sun. Apply keeps the sun enabled as
 * RenderSettings.sun, turns off extra directionals below High, and, after the view origin has
 * moved enough, enables only the nearest other lights within budget. LateUpdate re-collects every
 * 30 seconds and re-applies every 0.3 to 0.45 seconds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public sealed class DorrilixRaceLightStreamer : MonoBehaviour
    {
        private const float RescanSeconds = 30f;
        /// <summary>
        /// Squared distance: 10 m of movement below the High band. At High and above, Apply uses
        /// 25, which is 5 m.
        /// </summary>
        private const float OriginMoveSq = 100f;

        private readonly List<Light> _floods = new List<Light>(256);
        private readonly List<Light> _directionals = new List<Light>(8);

        private Light _sun;
        private float _nextApply;
        private float _nextRescan;
        private Vector3 _lastOrigin;
        private bool _hasOrigin;
        private DorrilixWeatherManager _weather;

        // Sort key: distance squared. Floodlights sorted per solve; allocation-free scratch.
        private readonly List<Entry> _sorted = new List<Entry>(256);
        private struct Entry { public Light light; public float distSq; }

        /// <summary>
        /// Call once at setup. It schedules both the apply and the rescan timers from now.
        /// </summary>
        public void RefreshAndApply()
        {
            Collect();
            Apply();
            _nextApply = Time.unscaledTime + ApplyInterval();
            _nextRescan = Time.unscaledTime + RescanSeconds;
        }

        private void LateUpdate()
        {
            float now = Time.unscaledTime;
            if (now >= _nextRescan)
            {
                Collect();
                // Clearing the origin forces the next Apply to re-sort even if the camera has not
                // moved, so newly collected lights get budgeted.
                _hasOrigin = false;
                _nextRescan = now + RescanSeconds;
            }

            if (now < _nextApply) return;
            _nextApply = now + ApplyInterval();
            Apply();
        }

        private static float ApplyInterval()
        {
            var band = DorrilixGraphicsQuality.GetBand();
            return band switch
            {
                GraphicsQualityBand.VeryLow => 0.45f,
                GraphicsQualityBand.Low => 0.45f,
                GraphicsQualityBand.Medium => 0.35f,
                _ => 0.3f,
            };
        }

        /// <summary>
        /// Counts the nearest non-directional lights that stay on. Any band beyond High is
        /// unlimited.
        /// </summary>
        public static int FloodBudget() => DorrilixGraphicsQuality.GetBand() switch
        {
            GraphicsQualityBand.VeryLow => 1,
            GraphicsQualityBand.Low => 4,
            GraphicsQualityBand.Medium => 8,
            GraphicsQualityBand.High => 16,
            _ => int.MaxValue,
        };

        // Nearest one or two distant floodlights may keep realtime/shadows on
        public static int ShadowedExtraBudget() => DorrilixGraphicsQuality.GetBand() switch
        {
            GraphicsQualityBand.High => 1,
            GraphicsQualityBand.Ultra => 2,
            _ => 0,
        };

        private void Collect()
        {
            _floods.Clear();
            _directionals.Clear();
            _sun = null;

            // Excluding inactive objects plus the activeInHierarchy check leaves only lights in
            // live hierarchies.
            var lights = UnityEngine.Object.FindObjectsByType<Light>(
                FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (var l in lights)
            {
                if (l == null || !l.gameObject.activeInHierarchy) continue;
                if (IsVehicleLight(l)) continue;

                // Directionals are listed before the baked check, so baked directionals can still
                // become the sun.
                if (l.type == LightType.Directional)
                {
                    _directionals.Add(l);
                    continue;
                }

                // Leave baked lights alone.
                if (l.bakingOutput.lightmapBakeType == LightmapBakeType.Baked) continue;
                _floods.Add(l);
            }

            _sun = PickSun(_directionals);
        }

        /// <summary>
        /// Order of preference: a lit "Light_Day" light, then a qualifying RenderSettings.sun, then
        /// the brightest enabled directional, then the first active one. Lightning or Moon lights
        /// are never chosen. Intensity 0.2 is the cutoff for counting as lit.
        /// </summary>
        private static Light PickSun(List<Light> directionals)
        {
            Light filled = null;
            float filledPeak = -1f;
            Light day = null;
            var fromRenderSettings = RenderSettings.sun;

            for (int i = 0; i < directionals.Count; i++)
            {
                var l = directionals[i];
                if (l == null || IsOwnedDirectional(l) || !l.gameObject.activeInHierarchy) continue;

                // If several names match, the last one in the list wins.
                if (l.name.IndexOf("Light_Day", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    day = l;
                if (l.enabled && l.intensity > filledPeak)
                {
                    filledPeak = l.intensity;
                    filled = l;
                }
            }

            // Prefer the standalone day light when it is actually lit.
            if (day != null && day.gameObject.activeInHierarchy && day.intensity >= 0.2f) return day;

            if (fromRenderSettings != null
                && fromRenderSettings.type == LightType.Directional
                && fromRenderSettings.gameObject.activeInHierarchy
                && !IsVehicleLight(fromRenderSettings)
                && !IsOwnedDirectional(fromRenderSettings)
                && fromRenderSettings.intensity >= 0.2f)
                return fromRenderSettings;
            if (filled != null) return filled;

            for (int i = 0; i < directionals.Count; i++)
            {
                var l = directionals[i];
                if (l != null && l.gameObject.activeInHierarchy && !IsOwnedDirectional(l)) return l;
            }
            return null;
        }

        /// <summary>
        /// Directionals named with Lightning or Moon are never touched by Apply and are never
        /// chosen as the sun.
        /// </summary>
        private static bool IsOwnedDirectional(Light light)
        {
            if (light == null) return false;
            var n = light.name;
            return n.IndexOf("Lightning", System.StringComparison.OrdinalIgnoreCase) >= 0
                   || n.IndexOf("Moon", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsVehicleLight(Light light)
        {
            for (Transform t = light.transform; t != null; t = t.parent)
            {
                if (t.CompareTag("Player") || t.CompareTag("Racer")) return true;
            }
            return false;
        }

        private void Apply()
        {
            var band = DorrilixGraphicsQuality.GetBand();
            // This relies on the enum's order: High and every band after it keep additional
            // directionals on.
            bool keepExtraDir = band >= GraphicsQualityBand.High;

            for (int i = 0; i < _directionals.Count; i++)
            {
                var l = _directionals[i];
                if (l == null || IsOwnedDirectional(l)) continue;

                if (l == _sun)
                {
                    // Never re-enable the sun at an after-hours level
                    if (!l.enabled && !IsNightSunOff()) l.enabled = true;
                    RenderSettings.sun = l;
                    DorrilixAmbientLighting.ApplySunShadows(l);
                    continue;
                }

                if (!keepExtraDir && l.enabled)
                {
                    l.enabled = false;
                    l.shadows = LightShadows.None;
                }
            }

            var newOrigin = ResolveOrigin();
            float threshSq = band >= GraphicsQualityBand.High ? 25f : OriginMoveSq;
            // Directionals are still handled on every call, but non-directional lights are only
            // re-sorted once the origin moves past the threshold.
            if (_hasOrigin && (newOrigin - _lastOrigin).sqrMagnitude < threshSq) return;
            _lastOrigin = newOrigin;
            _hasOrigin = true;

            int budget = FloodBudget();
            int shadowed = ShadowedExtraBudget();
            // Ranks from budget to budget+1 keep a light that is already on but never switch one
            // on. Example at Medium, where the budget is 8: ranks 0–7 are on, ranks 8–9 keep their
            // current state, and rank 10 and beyond are off.
            int extendedBudget = budget == int.MaxValue
                ? int.MaxValue
                : budget + 2; // keep ring of 2 beyond hard budget for streaming slack

            _sorted.Clear();
            for (int i = 0; i < _floods.Count; i++)
            {
                var f = _floods[i];
                if (f == null) continue;
                float d2 = (f.transform.position - _lastOrigin).sqrMagnitude;
                _sorted.Add(new Entry { light = f, distSq = d2 });
            }
            _sorted.Sort(DistComparer);

            for (int i = 0; i < _sorted.Count; i++)
            {
                var f = _sorted[i].light;
                if (f == null) continue;

                bool wanted = i < budget || (f.enabled && i < extendedBudget);
                // Soft shadows go to the nearest lights only: one at High, two above High, none
                // below.
                bool useShadow = wanted && i < shadowed;

                // only write when changed
                var desiredShadows = useShadow ? LightShadows.Soft : LightShadows.None;
                // Properties are compared first so that unchanged lights are not written.
                if (f.enabled != wanted) f.enabled = wanted;
                if (f.shadows != desiredShadows) f.shadows = desiredShadows;
            }
        }

        private bool IsNightSunOff()
        {
            // The weather manager is cached once found. While none exists, each call searches
            // again.
            if (_weather == null) _weather = UnityEngine.Object.FindAnyObjectByType<DorrilixWeatherManager>();
            return _weather != null && _weather.timeOfDay == DorrilixTimeOfDay.Night;
        }

        private static readonly System.Comparison<Entry> DistComparer = CompareDist;
        private static int CompareDist(Entry a, Entry b) => a.distSq.CompareTo(b.distSq);

        /// <summary>
        /// The main camera is used first, then the first Player-tagged object, then the world
        /// origin.
        /// </summary>
        private static Vector3 ResolveOrigin()
        {
            var cam = Camera.main;
            if (cam != null) return cam.transform.position;
            var player = GameObject.FindGameObjectWithTag("Player");
            if (player != null) return player.transform.position;
            return Vector3.zero;
        }
    }
}
