using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// The final pass over a procedural map:
    ///  - enables GPU instancing on every material of every renderer under a root;
    ///  - marks the never-moving visual geometry <see cref="GameObject.isStatic"/>.
    /// The sky, <see cref="DorrilixKeepDynamic"/> objects and anything with a Rigidbody stay dynamic with their whole subtree;
    /// gameplay triggers/spawn points, cameras, lights and particle systems stay dynamic themselves.
    /// </summary>
    public static class DorrilixBatchingUtility
    {
        /// <summary>
        /// The flag is set on the shared materials, so every other user of those materials is
        /// affected as well.
        /// </summary>
        public static void EnableInstancing(Transform root)
        {
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                var materials = r.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                    if (materials[i] != null) materials[i].enableInstancing = true;
            }
        }

        public static void MarkStatic(Transform root)
        {
            MarkRecursive(root);
        }

        /// <summary>
        /// The early returns skip the whole subtree, while the gameplay/camera/light/particle
        /// branch skips only that node and still visits its children.
        /// </summary>
        static void MarkRecursive(Transform t)
        {
            // don't touch the sky (it's driven at runtime)
            if (t.GetComponent<DorrilixSkyController>() != null) return;
            // keep-dynamic objects (moving pieces) must stay dynamic with their children.
            if (t.GetComponent<DorrilixKeepDynamic>() != null) return;
            // physics-driven objects stay dynamic with their children.
            if (t.GetComponent<Rigidbody>() != null) { return; }
            if (t.GetComponent<DorrilixCheckpoint>() != null || t.GetComponent<DorrilixLapTrigger>() != null || t.GetComponent<DorrilixSectorTrigger>() != null
                || t.GetComponent<DorrilixCarSpawnPoint>() != null || t.GetComponent<DorrilixRespawnPoint>() != null || t.GetComponent<Camera>() != null
                || t.GetComponent<Light>() != null || t.GetComponent<ParticleSystem>() != null) { /* leave this object dynamic */ }
            else if (t.GetComponent<Renderer>() != null)
            {
                // Only objects with a renderer become static; empty grouping nodes keep their
                // flag.
                t.gameObject.isStatic = true;
            }

            for (int i = 0; i < t.childCount; i++) MarkRecursive(t.GetChild(i));
        }
    }
}
