/*
 * Lines both sides of the track with fence segments placed by DorrilixSidePlacer.Walk. Each
 * segment gets a tagged root, a mesh band, a top rail, one post and a box collider. Outside the
 * city environment the fences stand farther from the road.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Safety fencing along both sides of the track, set further out from the
    /// road outside the city variant.
    /// </summary>
    public static class DorrilixFenceGenerator
    {
        private const float SegmentLength = 12f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var s = ctx.Settings;
            if (!s.generateSafetyFences) return;

            var group = ctx.GetGroup("04_Fences");
            float wallHalf = s.environment == DorrilixEnvironmentType.City ? 3f : 6f;
            // The fence sits 1.5 m outside the wall distance: 4.5 m in a city and 7.5 m elsewhere.
            float offset = wallHalf + 1.5f;

            // This evaluates to 3.
            int interval = Mathf.Max(1, Mathf.RoundToInt(3f));
            // The counter is shared by both sides, so fence names stay unique across the whole
            // track.
            int n = 0;
            for (int side = 0; side < 2; side++)
            {
                // Side 0 is the right side and side 1 the left.
                bool isLeft = side == 1;
                foreach (var pose in DorrilixSidePlacer.Walk(ctx.Path, interval, isLeft, offset))
                {
                    var go = new GameObject("Fence_" + n.ToString("0000"));
                    go.transform.SetParent(group, false);
                    go.transform.SetPositionAndRotation(pose.position, pose.rotation);
                    DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.FencePrefab);

                    float len = SegmentLength + 0.3f; // tiny overlap hides seams
                    // Thin mesh rail band + posts.
                    DorrilixMeshUtility.CreateBox(go.transform, "Mesh",
                        new Vector3(0f, 1.6f, 0f), new Vector3(0.06f, 2.9f, len), lib.Fence);
                    DorrilixMeshUtility.CreateBox(go.transform, "TopRail",
                        new Vector3(0f, 3.05f, 0f), new Vector3(0.09f, 0.1f, len), lib.Metal);
                    DorrilixMeshUtility.CreateBox(go.transform, "Post",
                        new Vector3(0f, 1.6f, -SegmentLength * 0.5f), new Vector3(0.12f, 3.2f, 0.12f), lib.Metal);

                    n++;

                    var col = go.AddComponent<BoxCollider>();
                    col.center = new Vector3(0f, 1.6f, 0f);
                    // The collider is thicker than the visible mesh but matches its overlapped
                    // length and full post height.
                    col.size = new Vector3(0.25f, 3.2f, len);
                }
            }
        }
    }
}
