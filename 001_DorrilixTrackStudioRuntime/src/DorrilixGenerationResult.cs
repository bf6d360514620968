/*
 * Plain data holder returned by track generation: the scene root, track info, checkpoint and
 * weather managers, path point count and measured length.
 */
namespace Dorrilix.TrackStudio.Runtime
{
    using UnityEngine;

    /// <summary>Output of DorrilixTrackGenerator.Generate.</summary>
    public class DorrilixGenerationResult
    {
        public GameObject root;
        public DorrilixTrackInfo info;
        public DorrilixCheckpointManager checkpointManager;
        public DorrilixWeatherManager weatherManager;
        public int pathPointCount;
        public float measuredLength;
    }
}
