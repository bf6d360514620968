/*
 * Builds a sponsor billboard as a named panel at a given world pose, tagged as a replaceable
 * billboard frame. It gets a metal frame box and a front quad with a fresh lit material in one of
 * the palette colours. The quad carries a sponsor surface sized to the face, so a rotator higher
 * in the hierarchy can later find it and swap in textures fitted to its aspect.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds a framed billboard with a coloured placeholder face that the
    /// sponsor rotator can later paint.
    /// </summary>
    public static class DorrilixSponsorPlaceholderGenerator
    {
        private static readonly Color[] Palette =
        {
            new Color(0.85f, 0.2f, 0.2f),
            new Color(0.2f, 0.45f, 0.85f),
            new Color(0.95f, 0.75f, 0.1f),
            new Color(0.2f, 0.7f, 0.4f),
            new Color(0.75f, 0.75f, 0.8f),
            new Color(0.55f, 0.25f, 0.7f)
        };

        public static GameObject CreatePanel(DorrilixGenerationContext ctx, Transform parent, string name,
                                             Vector3 position, Quaternion rotation, Vector2 size,
                                             DorrilixMaterialLibrary lib)
        {
            GameObject panel = new GameObject(name);
            panel.transform.SetParent(parent, false);
            panel.transform.position = position;
            panel.transform.rotation = rotation;
            DorrilixGeneratedProp.Tag(panel, DorrilixReplacementCategory.BillboardFramePrefab, false);

            // The frame is 0.4 wider and taller than the face, which leaves a 0.2 border on each
            // side.
            DorrilixMeshUtility.CreateBox(panel.transform, name + "_Frame", Vector3.zero,
                new Vector3(size.x + 0.4f, size.y + 0.4f, 0.25f), lib.Metal);

            // The colour is picked through the generation context's random source rather than
            // UnityEngine.Random.
            Color colour = Palette[ctx.RandomRange(0, Palette.Length)];
            Material face = DorrilixMaterialFactory.CreateLit(name + "_Face", colour, 0.1f, 0f, true);
            DorrilixSponsorSurface surface = DorrilixMeshUtility.CreateBillboardQuad(panel.transform, name + "_SponsorFace",
                new Vector3(0f, 0f, -0.16f), size, face).AddComponent<DorrilixSponsorSurface>();
            // Copying the quad size here makes the surface's AspectRatio match the visible face,
            // and the rotator fits textures to that ratio.
            surface.panelWidth = size.x;
            surface.panelHeight = size.y;
            return panel;
        }
    }
}
