/*
 * Builds a closed racing line: a seeded ring of control points, shaped by lobes and wiggles, is
 * smoothed with a closed Catmull-Rom spline, scaled about its centroid toward the requested length
 * and resampled at about 4 m spacing. The positions become path points that carry a forward
 * direction, cumulative distance, width and elevation. The straightest stretch is then flattened,
 * rotated to index 0 and tagged as start/finish. Classification runs last and skips the tagged
 * points, so that order is required; it fills in each remaining point's segment type and signed
 * banking.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Generation-time path builder: produces a closed polyline with
    /// chicanes, corners, elevation and banking from <see cref="DorrilixFormulaTrackSettings"/>.
    /// </summary>
    public static class DorrilixTrackPathBuilder
    {
        // Sampling / layout constants (kept internal; visible params live in settings).
        private const float SampleSpacing = 4f; // metres between resampled points.

        /// <summary>
        /// Build the closed path, resample it uniformly, then post-process:
        /// rotate so a long straight is the start/finish, build world points, and
        /// classify each segment (straight / bank / chicane / hill / etc.).
        /// </summary>
        public static List<DorrilixTrackPathPoint> Build(DorrilixFormulaTrackSettings settings, System.Random rng)
        {
            // At least one corner, so the lobe and wiggle counts below never start from a zero or
            // negative total.
            int corners = Mathf.Max(1, settings.TotalCorners);

            // Raw closed layout: a perturbed circle sized to the requested length plus chicane wiggles.
            int controlCount = Mathf.Clamp(8 + corners + settings.chicanes, 10, 32);
            // Radius of a circle whose circumference equals the target length, with a floor of 80
            // m; e.g. 4000 m gives about 636.6 m. The control count above adds 8 to the corners
            // and chicanes and is held to 10..32, so 10 corners and 3 chicanes give 21 points.
            float baseRadius = Mathf.Max(80f, settings.trackLengthMeters / (Mathf.PI * 2f));

            List<Vector3> control = new List<Vector3>(controlCount);
            // Two independent random phases: the first shifts the lobes and the hill wave, the
            // second shifts the wiggles, so the layout varies with rng.
            float seed = (float)rng.NextDouble() * Mathf.PI * 2f;
            float seed2 = (float)rng.NextDouble() * Mathf.PI * 2f;

            // With 10 corners this gives 5 lobes and 10 wiggles; low corner counts still get 2
            // lobes and 3 wiggles.
            int lobes = Mathf.Clamp(corners / 2, 2, 6);       // number of macro lobes
            int wiggles = Mathf.Clamp(corners, 3, 11);        // chicane-ish wiggles

            for (int i = 0; i < controlCount; i++)
            {
                // Control points are evenly spaced in angle around a full turn, so the horizontal
                // shape comes only from the varying radius.
                float a = i / (float)controlCount * Mathf.PI * 2f;
                // Radius modulated by lobes and wiggles around a circle.
                float macro = 0.22f * Mathf.Sin(a * lobes + seed) + 0.12f * Mathf.Sin(a * wiggles + seed2);
                float jitter = 0.06f * ((float)rng.NextDouble() - 0.5f);
                // The two sine terms span ±0.34 and the jitter ±0.03, so the radius stays between
                // 0.63 and 1.37 of baseRadius and never reaches zero.
                float radius = baseRadius * (1f + macro + jitter);
                float x = Mathf.Cos(a) * radius;
                float z = Mathf.Sin(a) * radius;

                float y = -0.05f; // base height
                // Height follows a sine with one crest per hill, remapped from -1..1 to 0..1, so y
                // runs from -0.05 up to maxElevationMeters - 0.05. With elevation off, every point
                // stays at -0.05.
                if (settings.enableElevation && settings.hills > 0)
                {
                    float phase = Mathf.Sin(a * Mathf.Max(1, settings.hills) + seed) * 0.5f + 0.5f;
                    y += phase * settings.maxElevationMeters;
                }

                control.Add(new Vector3(x, y, z));
            }

            // Samples per span are derived from chord length, so spacing here is only near 4 m;
            // the uniform pass below evens it out.
            List<Vector3> resampled = SampleClosedCatmullRom(control, SampleSpacing);
            // Scale horizontally towards the requested track length.
            float rawLength = MeasureLength(resampled, true);
            // Guards the division; a degenerate loop skips scaling and keeps the spline samples as
            // they are.
            if (rawLength > 1f)
            {
                // Example: a 4000 m target over a 3200 m raw loop gives 1.25; the clamp holds any
                // correction to 0.25..4.
                float scale = settings.trackLengthMeters / rawLength;
                scale = Mathf.Clamp(scale, 0.25f, 4f);
                Vector3 cen = Centroid(resampled);
                for (int i = 0; i < resampled.Count; i++)
                {
                    Vector3 p = resampled[i];
                    // Only x and z are scaled about the centroid, so heights, and with them the
                    // hill amplitude, are unchanged.
                    p.x = cen.x + (p.x - cen.x) * scale;
                    p.z = cen.z + (p.z - cen.z) * scale;
                    resampled[i] = p;
                }
                // Scaling stretched the gaps by the same factor, so points are respaced to about 4
                // m again before directions are derived.
                resampled = ResampleUniform(resampled, SampleSpacing, true);
            }

            List<DorrilixTrackPathPoint> points = BuildPoints(resampled, settings.trackWidthMeters);
            // Must precede ClassifySegments, which leaves points already tagged as start/finish
            // untouched.
            ForceStartFinishStraight(points, settings);
            ClassifySegments(points);

            return points;
        }

        // ------------------------------------------------------------------
        // Point construction
        // ------------------------------------------------------------------
        private static List<DorrilixTrackPathPoint> BuildPoints(List<Vector3> raw, float width)
        {
            List<DorrilixTrackPathPoint> points = new List<DorrilixTrackPathPoint>(raw.Count);
            int n = raw.Count;
            float dist = 0f;
            for (int i = 0; i < n; i++)
            {
                Vector3 pos = raw[i];
                // Indices wrap with modulo n, so the first and last points take their neighbours
                // across the seam of the closed loop.
                Vector3 next = raw[(i + 1) % n];
                Vector3 prev = raw[(i - 1 + n) % n];
                // Central difference of the two neighbours, flattened to the horizontal plane. If
                // both neighbours coincide, it falls back to the one-sided step towards next.
                Vector3 dir = next - prev;
                dir.y = 0f;
                if (dir.sqrMagnitude < 1e-4f) dir = next - pos;

                DorrilixTrackPathPoint pt = new DorrilixTrackPathPoint(pos, dir, width, DorrilixSegmentType.Straight)
                {
                    elevation = pos.y,
                    distance = dist
                };
                points.Add(pt);
                // Distance is cumulative 3D length from index 0 and is assigned before this
                // point's own step is added, so index 0 holds 0.
                dist += Vector3.Distance(pos, next);
            }
            return points;
        }

        // ------------------------------------------------------------------
        // Start/finish: rotate so the straightest stretch becomes the start.
        // ------------------------------------------------------------------
        private static void ForceStartFinishStraight(List<DorrilixTrackPathPoint> points, DorrilixFormulaTrackSettings settings)
        {
            int n = points.Count;
            // Too few points for a meaningful window; the path is then left unrotated and has no
            // start/finish tag.
            if (n < 12) return;

            // The window is 12% of the track length, held to 80..600 m and converted to points at
            // 4 m each; e.g. 4000 m gives 480 m, which is 120 points, capped at a third of the
            // loop.
            int window = Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp(settings.trackLengthMeters * 0.12f, 80f, 600f) / SampleSpacing), 6, n / 3);

            // Find the locally straightest window.
            int bestStart = 0;
            float bestScore = float.MaxValue;
            // Every start index is scored with a wrapping window by summing the degrees between
            // successive headings. Strict < keeps the earliest of equal scores.
            for (int s = 0; s < n; s++)
            {
                float score = 0f;
                for (int j = 0; j < window; j++)
                {
                    Vector3 a = points[(s + j) % n].forward;
                    Vector3 b = points[(s + j + 1) % n].forward;
                    score += Vector3.Angle(a, b); // lower = straighter
                }
                if (score < bestScore)
                {
                    bestScore = score;
                    bestStart = s;
                }
            }

            // FORCE STRAIGHTNESS: lay the points of the chosen window on the line
            // between its start and end so the grid starts on a straight.
            int bestEnd = (bestStart + window) % n;
            Vector3 startPos = points[bestStart].position;
            Vector3 endPos = points[bestEnd].position;
            // Interior points j = 1..window-1 are moved onto the chord from the start point to the
            // point window steps ahead, height included, so the stretch is exactly straight; both
            // endpoints keep their positions.
            for (int j = 1; j < window; j++)
            {
                int idx = (bestStart + j) % n;
                float t = j / (float)window;
                Vector3 blended = Vector3.Lerp(startPos, endPos, t);
                DorrilixTrackPathPoint pt = points[idx];
                pt.position = blended;
                pt.elevation = blended.y;
                points[idx] = pt;
            }

            // The moved positions make the old headings stale, so forwards and distances are
            // rebuilt before rotating.
            RecomputeForwardAndDistance(points);

            // Rotate & mark the straight explicitly.
            RotateList(points, bestStart);
            // Distances are rebuilt after rotation so the chosen start reads 0 and grows from
            // there.
            RecomputeForwardAndDistance(points);

            // After rotation the straight occupies indices 0..window-1.
            for (int i = 0; i < window; i++)
            {
                DorrilixTrackPathPoint pt = points[i];
                pt.segmentType = DorrilixSegmentType.StartFinishStraight;
                points[i] = pt;
            }
        }

        // ------------------------------------------------------------------
        // Segment classification & banking
        // ------------------------------------------------------------------
        private static void ClassifySegments(List<DorrilixTrackPathPoint> points)
        {
            int n = points.Count;
            // turnAmount[i] is the signed heading change from point i to i+1 in degrees per metre
            // at the nominal 4 m spacing. It is positive when the turn is clockwise seen from
            // above.
            float[] turnAmount = new float[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 f0 = points[i].forward;
                Vector3 f1 = points[(i + 1) % n].forward;
                float angle = Vector3.Angle(f0, f1);
                float sign = Mathf.Sign(Vector3.Cross(f0, f1).y);
                // Example: an 8 degree change gives 2 per metre, which classifies as HeavyTurn.
                turnAmount[i] = angle / Mathf.Max(SampleSpacing, 1f) * sign;
            }

            for (int i = 0; i < n; i++)
            {
                DorrilixTrackPathPoint pt = points[i];
                if (pt.segmentType == DorrilixSegmentType.StartFinishStraight) continue;

                float absTurn = Mathf.Abs(turnAmount[i]);
                // Grade from this point to the next over the nominal spacing; a 0.5 m rise gives
                // 0.125, just over the hill threshold.
                float elev = Mathf.Abs(points[(i + 1) % n].position.y - pt.position.y) / SampleSpacing;

                // Chicane detection: neighbouring turns in opposite directions.
                float prevTurn = turnAmount[(i - 1 + n) % n];
                float nextTurn = turnAmount[(i + 1) % n];
                // Both neighbours must turn more than 0.4 per metre in opposite directions. The
                // magnitude check also stops zero turns, whose sign is 1, from counting.
                bool flip = Mathf.Sign(prevTurn) != Mathf.Sign(nextTurn) && Mathf.Abs(prevTurn) > 0.4f && Mathf.Abs(nextTurn) > 0.4f;

                // Tests run in order, so a steep point that turns less than 1.2 is a Hill even if
                // it also meets the chicane or turn thresholds.
                if (elev > 0.12f && absTurn < 1.2f)
                    pt.segmentType = DorrilixSegmentType.Hill;
                else if (flip && absTurn > 0.4f)
                    pt.segmentType = DorrilixSegmentType.Chicane;
                else if (absTurn > 1.8f)
                    pt.segmentType = DorrilixSegmentType.HeavyTurn;
                else if (absTurn > 0.5f)
                    pt.segmentType = DorrilixSegmentType.NormalTurn;
                else
                    pt.segmentType = DorrilixSegmentType.Straight;

                // Banking stores the raw signed turn rate; start/finish points skip this step and
                // keep the value they already had.
                pt.banking = turnAmount[i]; // signed
                points[i] = pt;
            }
        }

        // ------------------------------------------------------------------
        // Geometry utilities
        // ------------------------------------------------------------------
        private static List<Vector3> SampleClosedCatmullRom(List<Vector3> control, float spacing)
        {
            List<Vector3> output = new List<Vector3>();
            int n = control.Count;
            // Each control point starts a span to the next one, with its neighbours as tangent
            // controls, and indices wrap so the curve closes.
            for (int i = 0; i < n; i++)
            {
                Vector3 p0 = control[(i - 1 + n) % n];
                Vector3 p1 = control[i];
                Vector3 p2 = control[(i + 1) % n];
                Vector3 p3 = control[(i + 2) % n];

                float estimatedLen = Vector3.Distance(p1, p2);
                // At least two samples are taken per span. Because t stays below 1, each span's
                // end point is emitted as the start of the next span, and the loop has no
                // duplicate seam point.
                int steps = Mathf.Max(2, Mathf.CeilToInt(estimatedLen / spacing));
                for (int s = 0; s < steps; s++)
                {
                    float t = s / (float)steps;
                    output.Add(CatmullRom(p0, p1, p2, p3, t));
                }
            }
            return output;
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            // Uniform Catmull-Rom: returns p1 at t = 0 and p2 at t = 1, with tangents shaped by p0
            // and p3.
            return 0.5f * (
                (2f * p1) +
                (-p0 + p2) * t +
                (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                (-p0 + 3f * p1 - 3f * p2 + p3) * t3
            );
        }

        private static List<Vector3> ResampleUniform(List<Vector3> pts, float spacing, bool closed)
        {
            List<Vector3> resampled = new List<Vector3>();
            if (pts.Count < 2) return new List<Vector3>(pts);

            resampled.Add(pts[0]);
            // leftover carries the distance already travelled into the next segment. Example with
            // spacing 4: a 10 m segment emits points at 0, 4 and 8 and ends with d = 12, so the
            // next segment starts at 2 m.
            float leftover = 0f;
            // For a closed path the wrap segment from the last point back to the first is walked
            // too.
            int last = closed ? pts.Count : pts.Count - 1;

            for (int i = 0; i < last; i++)
            {
                Vector3 a = pts[i];
                Vector3 b = pts[(i + 1) % pts.Count];
                float seg = Vector3.Distance(a, b);
                float d = leftover;
                // A zero-length segment emits nothing, and the division only happens when d < seg,
                // so seg is never zero there.
                while (d < seg)
                {
                    float t = d / seg;
                    resampled.Add(Vector3.Lerp(a, b, t));
                    d += spacing;
                }
                leftover = d - seg;
            }

            return resampled;
        }

        private static float MeasureLength(List<Vector3> pts, bool closed)
        {
            float total = 0f;
            // Closed paths include the wrap segment, matching ResampleUniform.
            int last = closed ? pts.Count : pts.Count - 1;
            for (int i = 0; i < last; i++)
                total += Vector3.Distance(pts[i], pts[(i + 1) % pts.Count]);
            return total;
        }

        private static Vector3 Centroid(List<Vector3> pts)
        {
            Vector3 sum = Vector3.zero;
            foreach (var p in pts) sum += p;
            // An empty list returns zero instead of dividing by zero.
            return pts.Count > 0 ? sum / pts.Count : Vector3.zero;
        }

        /// <summary>
        /// Uses the same neighbour rule as BuildPoints, but normalizes forward here and keeps
        /// segment types and other fields.
        /// </summary>
        private static void RecomputeForwardAndDistance(List<DorrilixTrackPathPoint> points)
        {
            int n = points.Count;
            float dist = 0f;
            for (int i = 0; i < n; i++)
            {
                Vector3 pos = points[i].position;
                Vector3 next = points[(i + 1) % n].position;
                Vector3 prev = points[(i - 1 + n) % n].position;
                Vector3 dir = next - prev;
                dir.y = 0f;
                if (dir.sqrMagnitude < 1e-4f) dir = next - pos;

                DorrilixTrackPathPoint pt = points[i];
                pt.forward = dir.normalized;
                pt.distance = dist;
                points[i] = pt;

                dist += Vector3.Distance(pos, next);
            }
        }

        private static void RotateList(List<DorrilixTrackPathPoint> points, int newStart)
        {
            // Zero or an out-of-range start leaves the order unchanged.
            if (newStart <= 0 || newStart >= points.Count) return;
            // The reordering is built in a new list and copied back, so the caller's own list
            // instance is reordered in place.
            List<DorrilixTrackPathPoint> rotated = new List<DorrilixTrackPathPoint>(points.Count);
            for (int i = 0; i < points.Count; i++)
                rotated.Add(points[(newStart + i) % points.Count]);
            points.Clear();
            points.AddRange(rotated);
        }
    }
}
