/*
 * Places 150, 100 and 50 m countdown boards before every heavy corner on the track path.
 * FindHeavyCornerEntries finds where each heavy-turn run begins, treating the path as a closed
 * loop. PlaceBoard then walks backwards from that entry, adding up point-to-point distances, and
 * mounts a numbered board at the roadside. All boards share one parent that is removed again if no
 * corner produced a board.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// F1-style retromarker boards (150 / 100 / 50 m) counting down to the
    /// start of each heavy corner.
    /// </summary>
    public static class DorrilixBrakeBoardGenerator
    {
        /// <summary>
        /// Each distance gives one board per corner, so every corner gets three boards.
        /// </summary>
        private static readonly int[] Distances = { 150, 100, 50 };

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            if (!ctx.Settings.generateBrakeBoards) return;

            var group = ctx.GetGroup("12_FormulaProps");
            var parent = new GameObject("BrakeBoards");
            parent.transform.SetParent(group, false);

            var corners = FindHeavyCornerEntries(ctx.Path);
            int cornerIdx = 1;
            foreach (var entry in corners)
            {
                foreach (int metres in Distances)
                    PlaceBoard(ctx, parent.transform, entry, metres, cornerIdx);
                cornerIdx++;
            }

            // This only happens when no heavy-turn entry exists, including a path that is entirely
            // heavy turn.
            if (parent.transform.childCount == 0) Object.DestroyImmediate(parent);
        }

        /// <summary>Path indices that begin a contiguous heavy-turn run (zone).</summary>
        private static System.Collections.Generic.List<int> FindHeavyCornerEntries(
            System.Collections.Generic.List<DorrilixTrackPathPoint> points)
        {
            var entries = new System.Collections.Generic.List<int>();
            int n = points.Count;
            for (int i = 0; i < n; i++)
            {
                if (points[i].segmentType != DorrilixSegmentType.HeavyTurn) continue;
                // The index wraps, so a run that starts at index 0 counts only if the last point
                // is not a heavy turn.
                int prev = (i - 1 + n) % n;
                if (points[prev].segmentType == DorrilixSegmentType.HeavyTurn) continue;
                entries.Add(i);
            }
            return entries;
        }

        /// <summary>Walk back along the path until `metres` have been covered.</summary>
        private static void PlaceBoard(DorrilixGenerationContext ctx, Transform parent,
            int cornerEntry, int metres, int cornerIdx)
        {
            var points = ctx.Path;
            int n = points.Count;

            float covered = 0f;
            int idx = cornerEntry;
            // The walk stops at the first point at or beyond the distance, so it can overshoot by
            // up to one step. With points 4 m apart, 50 m takes 13 steps and ends 52 m back.
            while (covered < metres)
            {
                int prev = (idx - 1 + n) % n;
                covered += Vector3.Distance(points[idx].position, points[prev].position);
                idx = prev;
                // On a lap shorter than the distance, the walk returns to the corner entry and the
                // board is placed there.
                if (idx == cornerEntry) break; // full lap safety
            }

            var pt = points[idx];
            // Mount at the roadside, facing oncoming traffic.
            Vector3 pos = pt.position + pt.Right * (pt.width * 0.5f + 3.5f) + Vector3.up * 1.4f;
            // Looking along -forward turns the board face toward cars approaching the corner.
            Quaternion rot = Quaternion.LookRotation(-pt.forward, Vector3.up);

            var go = new GameObject($"BrakeBoard_C{cornerIdx:00}_{metres}");
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, rot);

            // A new material and number texture are created for every board, so boards do not
            // share them.
            var board = DorrilixMaterialFactory.CreateUnlit("Dorrilix_BrakeBoard_" + metres,
                Color.white, true);
            var tex = DorrilixNumberTextureFactory.CreateNumberBoard(metres, 128);
            if (tex != null)
            {
                // The texture is set on whichever of the two common shader slots exists. If the
                // texture cannot be made, the board stays plain white.
                if (board.HasProperty("_BaseMap")) board.SetTexture("_BaseMap", tex);
                if (board.HasProperty("_MainTex")) board.SetTexture("_MainTex", tex);
            }

            // A board plus a slim post — clearly placeholder.
            DorrilixMeshUtility.CreateCylinder(go.transform, "Post", new Vector3(0f, -0.8f, 0f),
                new Vector3(0.12f, 0.8f, 0.12f),
                DorrilixMaterialFactory.CreateLit("Dorrilix_BoardPost", new Color(0.20f, 0.20f, 0.20f), 0.2f));
            var face = DorrilixMeshUtility.CreateBox(go.transform, "Face", Vector3.zero,
                new Vector3(1.4f, 1.4f, 0.08f), board);
            face.name = "BrakeBoardFace";
        }
    }
}
