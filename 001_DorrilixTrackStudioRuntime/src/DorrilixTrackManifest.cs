/*
 * Plain serializable record of one generated track. FromSettings copies identity and layout values
 * from the settings, stores the enums as their names and takes checkpointCount from the run
 * summary.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Lightweight per-track manifest summarising a generated track.
    /// </summary>
    [Serializable]
    public class DorrilixTrackManifest
    {
        public string trackName;
        public float lengthMeters;
        public float widthMeters;
        public string environment;
        public string weather;
        public string timeOfDay;
        public string optimizationTarget;

        public int checkpointCount;
        public int bridgeCount;
        public int sponsorCount;

        public string createdDate;
        public bool isFavorite;

        // Generator metadata.
        public string version = "1.0.0";
        public string themeUsed = "";

        // Paths.
        public string trackFolder;
        public string scenePath;
        public string thumbnailPath;
        public string prefabPath;
        public string metadataPath;

        /// <summary>
        /// Fields not set here (sponsorCount, isFavorite, themeUsed and the paths) keep their
        /// defaults of zero, false, empty or null. A null summary gives 0 checkpoints, disabled
        /// bridges give 0, and createdDate is local time to the minute.
        /// </summary>
        public static DorrilixTrackManifest FromSettings(DorrilixFormulaTrackSettings s, DorrilixGenerationResultSummary summary)
        {
            return new DorrilixTrackManifest
            {
                trackName = s.trackName,
                lengthMeters = s.trackLengthMeters,
                widthMeters = s.trackWidthMeters,
                environment = s.environment.ToString(),
                weather = s.weather.ToString(),
                timeOfDay = s.timeOfDay.ToString(),
                optimizationTarget = s.optimizationTarget.ToString(),
                bridgeCount = s.enableBridges ? s.bridgeCount : 0,
                checkpointCount = summary != null ? summary.checkpointCount : 0,
                createdDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };
        }
    }

    /// <summary>
    /// Of these measured values, FromSettings reads only checkpointCount.
    /// </summary>
    [Serializable]
    public class DorrilixGenerationResultSummary
    {
        public int checkpointCount;
        public float measuredLength;
        public int pathPointCount;
    }
}
