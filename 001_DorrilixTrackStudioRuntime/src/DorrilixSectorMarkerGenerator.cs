/*
 * Marks the start of each sector with a coloured line across the track and a numbered board beside
 * it, grouped under SectorMarkers in the formula props group. Nothing is built when the setting is
 * off or the sector list is null or empty. Each sector's start index picks the path point whose
 * position and heading the marker copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixSectorMarkerGenerator
    {
        /// <summary>
        /// Red, blue and yellow, cycled by sector number, so a fourth sector reuses red.
        /// </summary>
        private static readonly Color[] SectorColors = new[]
        {
            new Color(0.9f,0.2f,0.2f),
            new Color(0.2f,0.55f,0.95f),
            new Color(0.95f,0.8f,0.15f),
        };

        public static void Build(DorrilixGenerationContext ctx, List<DorrilixAdvancedTrackRules.SectorInfo> sectors)
        {
            if (!ctx.Settings.generateSectorMarkers || sectors == null || sectors.Count == 0) return;
            Transform parent = ctx.GetGroup("12_FormulaProps");
            GameObject holder = new GameObject("SectorMarkers");
            holder.transform.SetParent(parent, false);

            for (int s = 0; s < sectors.Count; s++)
            {
                // Clamping keeps an out-of-range start index on the first or last path point.
                int idx = Mathf.Clamp(sectors[s].startIndex, 0, ctx.Path.Count - 1);
                DorrilixTrackPathPoint p = ctx.Path[idx];
                Color color = SectorColors[s % SectorColors.Length];

                GameObject root = new GameObject($"Sector_{s + 1}");
                root.transform.SetParent(holder.transform, false);
                root.transform.position = p.position + Vector3.up * 0.05f;
                root.transform.rotation = Quaternion.LookRotation(p.forward, Vector3.up);

                Material lineMat = DorrilixMaterialFactory.CreateUnlit("Dorrilix_SectorLine_" + (s + 1).ToString(), color, true);
                DorrilixMeshUtility.CreateBox(root.transform, "Line", Vector3.zero,
                    new Vector3(p.width + 2f, 0.02f, 0.6f), lineMat).name = "SectorLine";

                Material panelMat = DorrilixMaterialFactory.CreateUnlit("Dorrilix_SectorPanel_" + (s + 1).ToString(), color, true);
                Texture2D numberTex = DorrilixNumberTextureFactory.CreateNumberBoard(s + 1, 128);
                // The number texture goes to whichever texture slot the shader exposes, _BaseMap
                // or _MainTex, and is skipped if the factory returned null.
                if (numberTex != null && panelMat.HasProperty("_BaseMap")) panelMat.SetTexture("_BaseMap", numberTex);
                if (numberTex != null && panelMat.HasProperty("_MainTex")) panelMat.SetTexture("_MainTex", numberTex);

                var side = p.Right * (p.width * 0.5f + 3f);
                // This rotation is relative to the root, and it makes the panel's forward axis
                // point back along the track, against the driving direction.
                var rot = Quaternion.Inverse(root.transform.rotation) * Quaternion.LookRotation(-p.forward, Vector3.up);
                // The world-space offset, 3 m past the right road edge and 2.2 m up, is converted
                // into the root's local space to match the root-relative rotation.
                DorrilixMeshUtility.CreateBox(root.transform, "Panel", root.transform.InverseTransformVector(side + Vector3.up * 2.2f), new Vector3(1.6f, 1.6f, 0.1f), panelMat, rot).name = "SectorPanel";
            }
        }
    }
}
