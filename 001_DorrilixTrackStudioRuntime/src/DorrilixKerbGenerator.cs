/*
 * Places short raised kerb boxes on both road edges at every path point that is neither a straight
 * nor the start/finish straight, grouped under 02_Kerbs. Each block is tagged as a kerb surface
 * zone and as a replaceable kerb-material prop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds raised red/white kerb blocks on both sides of the road
    /// along curves.
    /// </summary>
    public static class DorrilixKerbGenerator
    {
        private const float KerbWidth = 1.2f;
        private const float KerbHeight = 0.12f;
        private const float KerbSegmentSpacing = 2f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            List<DorrilixTrackPathPoint> pts = ctx.Path;
            int n = pts.Count;
            if (n < 4) return;

            Transform group = ctx.GetGroup("02_Kerbs");
            int kerbIndex = 0;

            for (int i = 0; i < n; i++)
            {
                DorrilixTrackPathPoint pt = pts[i];
                if (pt.segmentType == DorrilixSegmentType.Straight || pt.segmentType == DorrilixSegmentType.StartFinishStraight) continue;

                Vector3 right = pt.Right;
                float width = pt.width * 0.5f;
                // The colour alternates per placed pair, so both sides of one point share a colour
                // and consecutive turn points switch between red and white.
                Material mat = (kerbIndex % 2 == 0) ? lib.KerbRed : lib.KerbWhite;

                Quaternion rot = Quaternion.LookRotation(pt.forward, Vector3.up);

                // left kerb
                Vector3 leftPos = pt.position + (-right * (width + KerbWidth * 0.5f)) + Vector3.up * 0.06f;
                // Each block is centred half a kerb width beyond the road edge and raised 0.06 m,
                // half its 0.12 m height, so its base sits at the path point's height.
                CreateKerbBlock(group, "Kerb_L_" + kerbIndex.ToString("000"), leftPos, rot, mat);

                // right kerb
                Vector3 rightPos = pt.position + (right * (width + KerbWidth * 0.5f)) + Vector3.up * 0.06f;
                CreateKerbBlock(group, "Kerb_R_" + kerbIndex.ToString("000"), rightPos, rot, mat);

                kerbIndex++;
            }
        }

        private static void CreateKerbBlock(Transform parent, string name, Vector3 pos, Quaternion rot, Material mat)
        {
            // The box is created at the local origin with the rotation and then moved to the world
            // position. It is 2.2 m long, so blocks overlap wherever path points are closer
            // together than that.
            GameObject go = DorrilixMeshUtility.CreateBox(parent, name, Vector3.zero, new Vector3(KerbWidth, KerbHeight, 2.2f), mat, rot);
            go.transform.position = pos;
            go.AddComponent<DorrilixSurfaceZone>().surfaceType = DorrilixSurfaceType.Kerb;
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.KerbMaterial, true);
        }
    }
}
