/*
 * Checks the track library's rules in two ways: by calling pure table and layout functions
 * directly, and by building GameObjects on the Host and stepping frames. The path test builds a
 * generated layout. The sector test runs the rule pass over the hand-built Rectangle loop. The
 * checkpoint, lap, headlight and shadow tests first call Host.Reset, then add components and drive
 * them by direct calls or by Host.Frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorrilix.TrackStudio.Runtime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace TrackStudio.Tests
{
    /// <summary>The rules the track library rests on: path layout, sectors and DRS, checkpoint order, weather and light tables, quality bands.</summary>
    public class RuleTests
    {
        /// <summary>
        /// The three lengths drive the straight's window into each of its regimes: the fraction
        /// itself, then the 600 m cap.
        /// </summary>
        [Theory]
        [InlineData(800f, 1)]
        [InlineData(3600f, 2)]
        [InlineData(9000f, 3)]
        public void Path_is_resampled_every_4m_and_starts_on_a_straight_of_12_percent(float length, int seed)
        {
            var s = DorrilixSamplePresets.PCSunnyDesert();
            // Only the length is overridden; every other setting comes from the preset.
            s.trackLengthMeters = length;
            var path = DorrilixTrackPathBuilder.Build(s, new System.Random(seed));
            int n = path.Count;

            // Index (i + 1) % n makes the last gap the loop's closing gap from the final point
            // back to point 0.
            var gaps = Enumerable.Range(0, n).Select(i => Vector3.Distance(path[i].position, path[(i + 1) % n].position)).ToList();
            // The straight is 12% of the length, held to 80–600 m, then counted in 4 m points. For
            // 800 m: 96 m / 4 = 24 points. For 3600 m: 432 / 4 = 108. For 9000 m: 1080 is capped
            // to 600, giving 150. The n / 3 bound only matters on a very short path.
            int window = Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp(length * 0.12f, 80f, 600f) / 4f), 6, n / 3);

            // The resampled loop may run up to 10% short of the requested length or 5% over.
            Assert.InRange(gaps.Sum(), length * 0.9f, length * 1.05f);
            Assert.All(gaps, g => Assert.True(g < 4.5f));
            // Off the straight every gap is about 4 m, but for the loop's closing remainder.
            Assert.True(gaps.Skip(window).Count(g => g > 3.5f) >= n - window - 2);
            // The straight is laid on its chord: evenly spaced points, all heading the same way.
            Assert.All(gaps.Take(window), g => Assert.Equal(gaps[0], g, 2));
            // Distances are measured from point 0, which opens the straight.
            Assert.Equal(0f, path[0].distance);
            // This and the next check together pin the straight as exactly the first window
            // points, with none elsewhere.
            Assert.Equal(window, path.Count(p => p.segmentType == DorrilixSegmentType.StartFinishStraight));
            Assert.All(path.Take(window), p => Assert.Equal(DorrilixSegmentType.StartFinishStraight, p.segmentType));
            // Headings are compared against point 1, and only to 0 decimal places, so point 0 is
            // left out.
            Assert.All(path.Skip(2).Take(window - 2), p => Assert.Equal(0f, Vector3.Angle(path[1].forward, p.forward), 0));
        }

        /// <summary>A 40 x 20 point rectangle: two long straights, two short ones, heavy turns at the corners, one banked point.</summary>
        private static List<DorrilixTrackPathPoint> Rectangle()
        {
            var pts = new List<DorrilixTrackPathPoint>();
            // Lays count points 4 m apart from `from` along dir; the first two of every side are
            // heavy turns. The 40/20/40/20 sides close a 480 m loop of 120 points.
            void Side(Vector3 from, Vector3 dir, int count)
            {
                for (int i = 0; i < count; i++)
                    pts.Add(new DorrilixTrackPathPoint(from + dir * (4f * i), dir, 12f, i < 2 ? DorrilixSegmentType.HeavyTurn : DorrilixSegmentType.Straight));
            }
            Side(Vector3.zero, Vector3.forward, 40);
            Side(new Vector3(0f, 0f, 160f), Vector3.right, 20);
            Side(new Vector3(80f, 0f, 160f), Vector3.back, 40);
            Side(new Vector3(80f, 0f, 0f), Vector3.left, 20);
            // Index 70 is the eleventh point of the third side, a plain straight. It is read,
            // changed and written back, which keeps the change even if the point type is a struct.
            var banked = pts[70];
            banked.banking = 3f;
            pts[70] = banked;
            return pts;
        }

        /// <summary>
        /// The middle case turns DRS off. In the last case the advanced rules are off, so the test
        /// expects no DRS or braking points even with DRS on.
        /// </summary>
        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, true)]
        public void Sectors_split_the_lap_in_thirds_and_DRS_braking_and_hairpin_follow_the_switches(bool advanced, bool drs, bool hairpins)
        {
            var pts = Rectangle();
            var s = new DorrilixFormulaTrackSettings { advancedFormulaRules = advanced, enableDrsZones = drs, enableHairpins = hairpins };
            var sectors = DorrilixAdvancedTrackRules.Apply(pts, s);

            // 480 m in thirds: each 160 m sector starts 40 points on, at the start of the first
            // side, the second side and the middle of the third.
            Assert.Equal(new[] { 0, 40, 80 }, sectors.Select(x => x.startIndex));
            Assert.All(sectors, x => Assert.Equal(160f, x.lengthMeters, 3));
            Assert.Equal(new[] { 0, 1, 2 }, pts.Select(p => p.sector).Distinct());
            Assert.Equal(40, pts.Count(p => p.sector == 0));
            // DRS: the two long straights (38 points each) only; the 18-point straights are not picked.
            Assert.Equal(advanced && drs ? 76 : 0, pts.Count(p => p.isDrsZone));
            Assert.Equal(advanced && drs, pts[10].isDrsZone && pts[70].isDrsZone && !pts[50].isDrsZone);
            // Braking: the 12 points before each corner.
            Assert.Equal(advanced ? 48 : 0, pts.Count(p => p.isBrakingZone));
            // With hairpins on, the test expects the banked straight point at index 70 to be
            // promoted to a heavy turn.
            Assert.Equal(advanced && hairpins, pts[70].segmentType == DorrilixSegmentType.HeavyTurn);
        }

        /// <summary>
        /// With 5 checkpoints, 0 then 4 counts as a step back across the wrap. A skip forward, such
        /// as 0, 2, 4, raises nothing; a later forward step clears the flag.
        /// </summary>
        [Theory]
        [InlineData(new[] { 0, 1, 2, 3 }, new bool[0])]
        [InlineData(new[] { 0, 1, 2, 1 }, new[] { true })]
        [InlineData(new[] { 0, 1, 0, 1 }, new[] { true, false })]
        [InlineData(new[] { 0, 4 }, new[] { true })]
        [InlineData(new[] { 0, 2, 1 }, new[] { true })]
        [InlineData(new[] { 0, 2, 4 }, new bool[0])]
        public void Wrong_way_is_set_by_a_step_back_and_cleared_by_a_step_forward(int[] passed, bool[] changes)
        {
            Host.Reset();
            var go = new GameObject("Manager");
            var m = go.AddComponent<DorrilixCheckpointManager>();
            // The detector sits on the same object as the manager.
            m.wrongWayDetector = go.AddComponent<DorrilixWrongWayDetector>();
            m.totalCheckpoints = 5;
            var seen = new List<bool>();
            // Records each flag change in order, so repeated states that raise no event leave no
            // entry.
            m.OnWrongWayChanged += seen.Add;
            foreach (int i in passed) m.OnCheckpointPassed(i, null);

            Assert.Equal(changes, seen);
            // The last checkpoint follows every pass, including a backward one.
            Assert.Equal(passed.Last(), m.lastCheckpoint);
        }

        [Fact]
        public void Lap_line_counts_crossings_and_times_from_the_second()
        {
            Host.Reset();
            var m = new GameObject("Manager").AddComponent<DorrilixCheckpointManager>();
            // Frames run before the first crossing; the test expects them not to count, since that
            // crossing only starts lap 1 with a zero time.
            Host.Frames(10);
            m.OnLapLineCrossed(null);
            Assert.Equal((1, 0f), (m.currentLap, m.lastLapTime));
            Host.Frames(50);
            m.OnLapLineCrossed(null);
            Assert.Equal(2, m.currentLap);
            // 50 frames are expected to come to 1 s, so each host frame counts as 0.02 s.
            Assert.Equal(1f, m.lastLapTime, 3);
        }

        [Theory]
        [InlineData(DorrilixWeatherType.Clear, 0f, 0f, false)]
        [InlineData(DorrilixWeatherType.Cloudy, 0.003f, 0f, false)]
        [InlineData(DorrilixWeatherType.Fog, 0.03f, 0f, true)]
        [InlineData(DorrilixWeatherType.LightRain, 0.006f, 0.5f, true)]
        [InlineData(DorrilixWeatherType.HeavyRain, 0.012f, 1.2f, true)]
        [InlineData(DorrilixWeatherType.Thunderstorm, 0.015f, 1.4f, true)]
        [InlineData(DorrilixWeatherType.NightRain, 0.014f, 1f, true)]
        public void Weather_table_gives_fog_rain_and_wet_road(DorrilixWeatherType w, float density, float rain, bool wet)
        {
            Assert.Equal(density, DorrilixFogController.DensityFor(w));
            // Among these cases only Cloudy uses the 0–800 m fog range; all the others share −15
            // to 400 m.
            Assert.Equal(w == DorrilixWeatherType.Cloudy ? (0f, 800f) : (-15f, 400f), (DorrilixFogController.StartDistanceFor(w), DorrilixFogController.EndDistanceFor(w)));
            Assert.Equal(rain, DorrilixRainEffectGenerator.RainIntensity(w));
            // Fog counts as wet road here even though it has no rain.
            Assert.Equal(wet, DorrilixRoadMaterialBuilder.IsWetWeather(w));
        }

        [Theory]
        [InlineData(DorrilixTimeOfDay.Morning, DorrilixWeatherType.Sunny, false)]
        [InlineData(DorrilixTimeOfDay.Noon, DorrilixWeatherType.Sunny, false)]
        [InlineData(DorrilixTimeOfDay.Noon, DorrilixWeatherType.Fog, true)]
        [InlineData(DorrilixTimeOfDay.Evening, DorrilixWeatherType.Sunny, true)]
        [InlineData(DorrilixTimeOfDay.Sunset, DorrilixWeatherType.Sunny, true)]
        [InlineData(DorrilixTimeOfDay.Night, DorrilixWeatherType.Clear, true)]
        public void Time_of_day_table_orders_the_light_and_headlights_come_on_when_dark(DorrilixTimeOfDay tod, DorrilixWeatherType weather, bool headlights)
        {
            var p = DorrilixTimeOfDayController.GetPreset(tod);
            var noon = DorrilixTimeOfDayController.GetPreset(DorrilixTimeOfDay.Noon);
            // No preset's sun or ambient light is brighter than noon's.
            Assert.True(p.sunIntensity <= noon.sunIntensity && p.ambient.maxColorComponent <= noon.ambient.maxColorComponent);
            // Night is the only case whose sun pitch is below zero.
            Assert.Equal(tod == DorrilixTimeOfDay.Night, p.sunEuler.x < 0f);

            Host.Reset();
            var manager = new GameObject("Weather").AddComponent<DorrilixWeatherManager>();
            manager.timeOfDay = tod;
            manager.weather = weather;
            var car = new GameObject("Car");
            var beam = new GameObject("Beam").AddComponent<Light>();
            // The beam starts off, so an enabled beam after the frames can only come from the
            // headlights component.
            beam.enabled = false;
            car.AddComponent<DorrilixCarHeadlights>().lights = new[] { beam };
            Host.Frames(2);
            Assert.Equal(headlights, beam.enabled);
        }

        [Theory]
        [InlineData("Mobile_VeryLow", GraphicsQualityBand.VeryLow, LightShadows.None)]
        [InlineData("Mobile_Low", GraphicsQualityBand.Low, LightShadows.None)]
        [InlineData("Mobile_Medium", GraphicsQualityBand.Medium, LightShadows.Soft)]
        [InlineData("Mobile_High", GraphicsQualityBand.High, LightShadows.Soft)]
        [InlineData("Mobile_Ultra", GraphicsQualityBand.Ultra, LightShadows.Soft)]
        [InlineData(null, GraphicsQualityBand.Low, LightShadows.None)]
        public void Quality_band_comes_from_the_level_name_and_gates_sun_shadows(string level, GraphicsQualityBand band, LightShadows shadows)
        {
            // A null level is mapped to index 99, past any named level, and the test expects the
            // Low band for it.
            int index = level == null ? 99 : Array.IndexOf(QualitySettings.names, level);
            Assert.Equal(band, DorrilixGraphicsQuality.GetBand(index));
            // The out-of-range case has no level to apply, so only the band is checked.
            if (level == null) return;

            Host.Reset();
            var sun = new GameObject("Sun").AddComponent<Light>();
            int before = QualitySettings.GetQualityLevel();
            // The old level is restored in the finally block, so later tests do not run at a
            // changed quality level.
            QualitySettings.SetQualityLevel(index);
            try { DorrilixAmbientLighting.ApplySunShadows(sun); }
            finally { QualitySettings.SetQualityLevel(before); }
            Assert.Equal(shadows, sun.shadows);
        }
    }
}
