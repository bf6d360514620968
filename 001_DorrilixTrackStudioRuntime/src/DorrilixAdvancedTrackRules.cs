/*
 * Post-processes a closed loop of track path points in place: it splits the lap into three
 * length-based sectors, then, as the settings allow, flags DRS and braking zones and promotes one
 * strongly banked point to a heavy turn. Every pass treats the last point as joined back to the
 * first, and PositionBefore walks that same loop backwards by distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixAdvancedTrackRules
    {
        /// <summary>
        /// A null settings object enables every optional pass. Braking zones are marked before the
        /// hairpin promotion, so a point promoted here gets no approach marked by this call.
        /// </summary>
        public static List<SectorInfo> Apply(List<DorrilixTrackPathPoint> points, DorrilixFormulaTrackSettings settings)
        {
            List<SectorInfo> sectors = new List<SectorInfo>();
            // Fewer than six points returns an empty table and changes no point.
            if (points == null || points.Count < 6)
            {
                return sectors;
            }

            AssignSectors(points, sectors);

            if (settings == null || settings.advancedFormulaRules)
            {
                if (settings == null || settings.enableDrsZones)
                {
                    MarkDrsZones(points);
                }

                MarkBrakingZones(points);

                if (settings == null || settings.enableHairpins)
                {
                    PromoteHairpin(points);
                }
            }

            return sectors;
        }

        /// <summary>Splits the lap into three sectors by path length.</summary>
        private static void AssignSectors(List<DorrilixTrackPathPoint> points, List<SectorInfo> sectors)
        {
            int count = points.Count;
            float total = 0f;
            for (int i = 0; i < count; i++)
            {
                // The modulo adds the closing segment from the last point back to the first, so
                // total is the full lap length.
                total += Vector3.Distance(points[i].position, points[(i + 1) % count].position);
            }

            float third = total / 3f;
            float walked = 0f;
            int sector = 0;

            sectors.Add(new SectorInfo { startIndex = 0, lengthMeters = third });

            for (int i = 0; i < count; i++)
            {
                DorrilixTrackPathPoint point = points[i];
                // A point takes the sector in force before its outgoing segment is added, so the
                // point where the threshold is crossed stays in the earlier sector.
                point.sector = Mathf.Clamp(sector, 0, 2);
                points[i] = point;

                walked += Vector3.Distance(points[i].position, points[(i + 1) % count].position);
                // Example: ten points 30 m apart make a 300 m lap with a 100 m third; walked
                // reaches 120 at i = 3, so sector 1 starts at index 4 and sector 2 at index 8. The
                // overshoot is dropped on reset rather than carried into the next sector.
                if (walked >= third && sector < 2)
                {
                    sector++;
                    sectors.Add(new SectorInfo { startIndex = (i + 1) % count, lengthMeters = third });
                    walked = 0f;
                }
            }
        }

        /// <summary>Long straights become DRS zones.</summary>
        private static void MarkDrsZones(List<DorrilixTrackPathPoint> points)
        {
            int count = points.Count;
            List<(int start, int length)> runs = new List<(int, int)>();
            int runStart = -1;
            // Runs are not joined across the wrap, so a straight spanning the last index and index
            // 0 counts as two separate runs.
            for (int i = 0; i < count; i++)
            {
                bool straight = points[i].segmentType == DorrilixSegmentType.Straight
                    || points[i].segmentType == DorrilixSegmentType.StartFinishStraight;
                if (straight)
                {
                    if (runStart < 0) runStart = i;
                }
                else if (runStart >= 0)
                {
                    runs.Add((runStart, i - runStart));
                    runStart = -1;
                }
            }
            if (runStart >= 0) runs.Add((runStart, count - runStart));

            // Longest first: runs of 20, 15 and 9 points mark the first two, and any picked run
            // under 12 points is skipped.
            runs.Sort((a, b) => b.length.CompareTo(a.length));
            int picks = Mathf.Min(2, runs.Count); // at most two DRS zones
            for (int p = 0; p < picks; p++)
            {
                if (runs[p].length < 12) continue;
                for (int j = 0; j < runs[p].length; j++)
                {
                    int idx = runs[p].start + j;
                    DorrilixTrackPathPoint point = points[idx];
                    point.isDrsZone = true;
                    points[idx] = point;
                }
            }
        }

        /// <summary>Straight approaches leading into heavy turns are braking zones.</summary>
        private static void MarkBrakingZones(List<DorrilixTrackPathPoint> points)
        {
            int count = points.Count;
            for (int i = 0; i < count; i++)
            {
                if (points[i].segmentType != DorrilixSegmentType.HeavyTurn) continue;
                // Only the entry point of a heavy-turn run starts an approach, so a multi-point
                // turn is marked once.
                int prev = (i - 1 + count) % count;
                if (points[prev].segmentType == DorrilixSegmentType.HeavyTurn) continue;

                // Walk backwards up to 12 points marking the approach as a braking zone.
                for (int k = 1; k <= 12; k++)
                {
                    // Indices wrap: a turn entered at index 2 of 100 points marks 1, 0, then 99
                    // down to 90.
                    int idx = (i - k + count) % count;
                    DorrilixTrackPathPoint point = points[idx];
                    if (point.segmentType == DorrilixSegmentType.HeavyTurn) break;
                    point.isBrakingZone = true;
                    points[idx] = point;
                }
            }
        }

        /// <summary>The most strongly banked point becomes a heavy turn.</summary>
        private static void PromoteHairpin(List<DorrilixTrackPathPoint> points)
        {
            int count = points.Count;
            int best = -1;
            float bestBank = 0f;
            for (int i = 0; i < count; i++)
            {
                float banking = Mathf.Abs(points[i].banking);
                if (banking > bestBank)
                {
                    bestBank = banking;
                    best = i;
                }
            }

            // Ties keep the earliest point, and with no banking anywhere best stays -1; at most
            // one point is promoted, and only above 1.8.
            if (best >= 0 && bestBank > 1.8f)
            {
                DorrilixTrackPathPoint point = points[best];
                point.segmentType = DorrilixSegmentType.HeavyTurn;
                points[best] = point;
            }
        }

        /// <summary>
        /// Returns the first point at or beyond metresBack along the loop, without interpolation:
        /// with points 5 m apart, 12 m back lands three points earlier. A zero or negative distance
        /// returns the point at index itself, and a distance past a full lap stops back at index.
        /// </summary>
        public static Vector3 PositionBefore(List<DorrilixTrackPathPoint> points, int index, float metresBack)
        {
            int count = points.Count;
            float walked = 0f;
            int i = index;
            while (walked < metresBack)
            {
                int prev = (i - 1 + count) % count;
                walked += Vector3.Distance(points[i].position, points[prev].position);
                i = prev;
                if (i == index) break;
            }
            return points[i].position;
        }

        public struct SectorInfo
        {
            public int startIndex;
            public float lengthMeters;
        }
    }
}
