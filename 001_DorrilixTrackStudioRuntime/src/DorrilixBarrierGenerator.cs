/*
 * Lines both sides of the track with barrier segments: DorrilixSidePlacer.Walk yields offset poses
 * along the path with a stride of 2, and each pose becomes a tagged root holding either an armco
 * rail or a concrete wall plus one box collider. Concrete is used everywhere on city or night
 * layouts, and otherwise only where IsDangerousCorner reports the pose's segment type as
 * dangerous.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixBarrierGenerator
    {
        private const float SegmentLength = 8f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            Transform parent = ctx.GetGroup("03_Barriers");
            DorrilixFormulaTrackSettings settings = ctx.Settings;
            bool concreteEverywhere = settings.environment == DorrilixEnvironmentType.City
                || settings.environment == DorrilixEnvironmentType.NightCircuit
                || settings.nightCircuit;

            // Evaluates to a stride of 2.
            int stride = Mathf.Max(1, Mathf.RoundToInt(2f));
            // One counter runs across both sides, so names stay unique within the group.
            int index = 0;
            for (int side = 0; side < 2; side++)
            {
                bool left = side == 1;
                foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, stride, left, BarrierOffset(settings)))
                {
                    // The non-short-circuit | still calls IsDangerousCorner when concrete is
                    // already forced; the result is the same.
                    bool concrete = concreteEverywhere | DorrilixSidePlacer.IsDangerousCorner(pose.segmentType);

                    GameObject root = new GameObject((concrete ? "ConcreteWall_" : "Barrier_") + index.ToString("0000"));
                    root.transform.SetParent(parent, false);
                    root.transform.position = pose.position;
                    root.transform.rotation = pose.rotation;
                    DorrilixGeneratedProp.Tag(root, DorrilixReplacementCategory.BarrierPrefab);
                    if (concrete)
                    {
                        BuildConcreteWall(root.transform, lib);
                    }
                    else
                    {
                        BuildArmco(root.transform, lib);
                    }

                    // Barrier collider spanning the whole segment.
                    AddSegmentCollider(root.transform, SegmentLength + 0.3f, concrete ? 1.1f : 0.75f, 0.5f);
                    index++;
                }
            }
        }

        private static void BuildArmco(Transform root, DorrilixMaterialLibrary lib)
        {
            // Rails span 8.3 m, 0.3 m longer than SegmentLength, matching the collider length; the
            // single post stands at the rear end, z = -4.
            float length = SegmentLength + 0.3f;
            DorrilixMeshUtility.CreateBox(root, "RailTop", new Vector3(0, 0.62f, 0), new Vector3(0.14f, 0.16f, length), lib.Barrier);
            DorrilixMeshUtility.CreateBox(root, "RailMid", new Vector3(0, 0.42f, 0), new Vector3(0.14f, 0.14f, length), lib.Barrier);
            DorrilixMeshUtility.CreateBox(root, "Post", new Vector3(0.02f, 0.36f, -SegmentLength * 0.5f), new Vector3(0.1f, 0.72f, 0.1f), lib.Metal);
        }

        private static void BuildConcreteWall(Transform root, DorrilixMaterialLibrary lib)
        {
            float length = SegmentLength + 0.3f;
            // The cap tops out at 1.1 m, the height the collider uses for concrete; the armco's
            // top rail and post reach about 0.7 m, under its 0.75 m collider.
            DorrilixMeshUtility.CreateBox(root, "Wall", new Vector3(0, 0.5f, 0), new Vector3(0.4f, 1f, length), lib.Concrete);
            DorrilixMeshUtility.CreateBox(root, "Cap", new Vector3(0, 1.05f, 0), new Vector3(0.48f, 0.1f, length), lib.Metal);
        }

        private static float BarrierOffset(DorrilixFormulaTrackSettings settings)
        {
            // City layouts use an offset of 3, every other environment 6.
            return settings.environment == DorrilixEnvironmentType.City ? 3f : 6f;
        }

        private static void AddSegmentCollider(Transform root, float length, float height, float depth)
        {
            BoxCollider box = root.gameObject.AddComponent<BoxCollider>();
            // Centred at half height, so the collider rises from the root's origin up to the given
            // height.
            box.center = new Vector3(0f, height * 0.5f, 0f);
            box.size = new Vector3(depth, height, length);
        }
    }
}
