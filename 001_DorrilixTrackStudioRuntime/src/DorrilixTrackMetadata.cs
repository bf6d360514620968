/*
 * ScriptableObject form of a track summary that keeps enums as enum values rather than names.
 * ApplyFrom overwrites its identity, summary and bridge fields from the settings and stamps the
 * current local time.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Lightweight, importable summary of an exported track (the asset counterpart of
    /// <see cref="DorrilixTrackManifest"/>). Paths are stored project-relative.
    /// </summary>
    [CreateAssetMenu(fileName = "DorrilixTrackMetadata", menuName = "VelleVel/Track Metadata")]
    public class DorrilixTrackMetadata : ScriptableObject
    {
        [Header("Identity")]
        public string trackName;
        public string createdDate;
        public string generatorVersion = "1.0.0";
        public string themeUsed = "";

        [Header("Summary")]
        public float trackLength;
        public float trackWidth;
        public DorrilixEnvironmentType environment;
        public DorrilixWeatherType weather;
        public DorrilixTimeOfDay timeOfDay;
        public DorrilixOptimizationTarget optimizationTarget;

        [Header("Content")]
        public int checkpointCount;
        public int sponsorCount;
        public int bridgeCount;

        [Header("Paths (project-relative)")]
        public string thumbnailPath;
        public string scenePath;
        public string prefabPath;

        [Header("Thumbnail")]
        public Texture2D thumbnail;

        public void ApplyFrom(DorrilixFormulaTrackSettings s)
        {
            // A null argument leaves the asset unchanged. The checkpoint and sponsor counts, the
            // paths, the thumbnail, generatorVersion and themeUsed are never written here, so they
            // keep their earlier values.
            if (s == null) return;
            trackName = s.trackName;
            trackLength = s.trackLengthMeters;
            trackWidth = s.trackWidthMeters;
            environment = s.environment;
            weather = s.weather;
            timeOfDay = s.timeOfDay;
            optimizationTarget = s.optimizationTarget;
            // With bridges disabled this records 0, even if the settings hold a bridgeCount of,
            // say, 2.
            bridgeCount = s.enableBridges ? s.bridgeCount : 0;
            createdDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }
    }
}
