/*
 * Generates numbered respawn markers along the context path, spaced about 80 m apart by
 * accumulated centre-line distance, each set half a metre above the path and facing along it.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public class DorrilixRespawnPoint : MonoBehaviour
    {
        public int index;
    }

    public static class DorrilixRespawnPointGenerator
    {
        public static void Build(DorrilixGenerationContext ctx)
        {
            if (!ctx.Settings.generateRespawnPoints) return;
            var grp = ctx.GetGroup("18_RespawnPoints");
            int path = ctx.Path.Count;
            if (path < 4) return;
            float every = 80f;
            float acc = 0f;
            int idx = 1;
            for (int i = 0; i < path; i++)
            {
                acc += Vector3.Distance(ctx.Path[i].position, ctx.Path[(i + 1) % path].position);
                // Point 0 always gets a marker. Each step adds the length from i to i+1, so with
                // 10 m spacing markers land at points 0, 8, 16 and so on. Names are zero-padded
                // from 001.
                if (acc < every && i != 0) continue;
                acc = 0f;
                var p = ctx.Path[i];
                var go = new GameObject("RespawnPoint_" + idx.ToString("000"));
                go.transform.SetParent(grp, false);
                go.transform.position = p.position + Vector3.up * 0.5f;
                go.transform.rotation = Quaternion.LookRotation(p.forward, Vector3.up);
                var rp = go.AddComponent<DorrilixRespawnPoint>();
                rp.index = idx;
                idx++;
            }
        }
    }
}
