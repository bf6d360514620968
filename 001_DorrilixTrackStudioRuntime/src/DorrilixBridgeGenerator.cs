/*
 * Builds bridges that cross the track at straight-section points chosen by PickSpread. Each bridge
 * root sits on a path point, faces along the track, and is tagged for later prefab replacement.
 * The deck runs across the road along local x. The guard rails sit on its front and back edges
 * along local z, with concrete piers near each end and a sponsor panel on the front face.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Optional bridges on straights — piers, deck, rails and a sponsor
    /// logo placeholder panel. The bridge root is tagged as a placeholder.
    /// </summary>
    public static class DorrilixBridgeGenerator
    {
        /// <summary>
        /// Deck height also sets pier height, since the piers are centred at half of it and reach
        /// up to the deck.
        /// </summary>
        private const float DeckHeight = 7.5f;
        private const float DeckDepth = 6f;
        private const float DeckThickness = 0.7f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var s = ctx.Settings;
            if (!s.enableBridges || s.bridgeCount <= 0) return;

            var group = ctx.GetGroup("07_Bridges");
            // Same fallback as the gantries: the start/finish straight is used only when no plain
            // straight exists.
            var straights = DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.Straight);
            // Allow start/finish straight too if no other straight exists.
            if (straights.Count == 0)
                straights = DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.StartFinishStraight);
            if (straights.Count == 0) return;

            // Bridge numbers start at 1 in the order returned here and are used in the root and
            // sponsor panel names.
            var idx = DorrilixPlacementUtility.PickSpread(straights, s.bridgeCount);
            int n = 1;
            foreach (int i in idx)
                BuildBridge(ctx, lib, group, ctx.Path[i], n++);
        }

        private static void BuildBridge(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib,
            Transform group, DorrilixTrackPathPoint pt, int number)
        {
            var root = new GameObject("Bridge_" + number.ToString("000"));
            root.transform.SetParent(group, false);
            root.transform.position = pt.position;
            root.transform.rotation = Quaternion.LookRotation(pt.forward, Vector3.up);
            DorrilixGeneratedProp.Tag(root, DorrilixReplacementCategory.BridgePrefab);

            // The deck extends 12 m beyond each road edge. For example, width 12 gives a 36 m
            // deck.
            float deckLength = pt.width + 24f;

            // Deck
            var deck = DorrilixMeshUtility.CreateBox(root.transform, "Deck",
                new Vector3(0f, DeckHeight, 0f),
                new Vector3(deckLength, DeckThickness, DeckDepth), lib.Concrete);
            deck.name = "Deck";

            // Guard rails either side of the deck
            DorrilixMeshUtility.CreateBox(root.transform, "Rail_Front",
                new Vector3(0f, DeckHeight + 0.6f, DeckDepth * 0.5f),
                new Vector3(deckLength, 1f, 0.2f), lib.Metal);
            DorrilixMeshUtility.CreateBox(root.transform, "Rail_Back",
                new Vector3(0f, DeckHeight + 0.6f, -DeckDepth * 0.5f),
                new Vector3(deckLength, 1f, 0.2f), lib.Metal);

            // Two support piers
            float inset = deckLength * 0.5f - 1.5f;
            DorrilixMeshUtility.CreateBox(root.transform, "Pillar_L",
                new Vector3(-inset, DeckHeight * 0.5f, 0f),
                new Vector3(1.2f, DeckHeight, 1.2f), lib.Concrete);
            DorrilixMeshUtility.CreateBox(root.transform, "Pillar_R",
                new Vector3(inset, DeckHeight * 0.5f, 0f),
                new Vector3(1.2f, DeckHeight, 1.2f), lib.Concrete);

            // Sponsor logo placeholder mounted at deck height on the front face.
            Vector3 sponsorPos = root.transform.TransformPoint(
                new Vector3(0f, DeckHeight, DeckDepth * 0.5f + 0.2f));
            DorrilixSponsorPlaceholderGenerator.CreatePanel(ctx, root.transform,
                "SponsorPanel_" + number.ToString("000"), sponsorPos, root.transform.rotation,
                new Vector2(pt.width * 0.9f, 2.4f), lib);
        }
    }
}
