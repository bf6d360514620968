/*
 * Stores a generated track's identity, output folder, source settings and a summary of its size,
 * look and content counts on the track root. ApplyFrom fills most of these from one settings
 * object, stamps the local creation time and keeps a clone of those settings.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// Identity + summary stamped onto a generated formula track root.
  /// </summary>
  [DisallowMultipleComponent]
  public class DorrilixTrackInfo : MonoBehaviour
  {
    [Header("Identity")]
    public string trackName = "MyFormulaTrack";
    public string dorrilixIdentifier = "DorrilixFormulaTrackRoot";
    /// <summary>
    /// Takes the library version constant when the component is created; ApplyFrom does not change
    /// it.
    /// </summary>
    public string version = VelleVelVersion.Version;
    /// <summary>
    /// Empty until ApplyFrom writes local time as year-month-day hours:minutes, with no seconds or
    /// time zone.
    /// </summary>
    public string createdDateIso = "";

    [Header("Paths")]
    [Tooltip("Project-relative folder this track was generated into.")]
    public string trackFolder = "";

    [Header("Source")]
    [Tooltip("The exact settings used to generate this track. Enables one-click Regenerate.")]
    public DorrilixFormulaTrackSettings sourceSettings = new DorrilixFormulaTrackSettings();

    [Header("Summary")]
    public float lengthMeters;
    public float widthMeters;
    public DorrilixEnvironmentType environment;
    public DorrilixWeatherType weather;
    public DorrilixTimeOfDay timeOfDay;
    public DorrilixOptimizationTarget optimizationTarget;

    [Header("Content")]
    public int normalTurns;
    public int heavyTurns;
    public int chicanes;
    public int bridgeCount;
    public int billboardGantryCount;
    /// <summary>
    /// checkpointCount, sponsorCount and usedSeed are not set by ApplyFrom; they keep whatever the
    /// Inspector or other code assigns.
    /// </summary>
    public int checkpointCount;
    public int sponsorCount;
    public int usedSeed;

    /// <summary>Copies the headline fields from the settings that built the track.</summary>
    public void ApplyFrom(DorrilixFormulaTrackSettings settings)
    {
      // A null settings object leaves every field as it was.
      if (settings == null) return;
      trackName = settings.trackName;
      lengthMeters = settings.trackLengthMeters;
      widthMeters = settings.trackWidthMeters;
      environment = settings.environment;
      weather = settings.weather;
      timeOfDay = settings.timeOfDay;
      optimizationTarget = settings.optimizationTarget;
      normalTurns = settings.normalTurns;
      heavyTurns = settings.heavyTurns;
      chicanes = settings.chicanes;
      // A disabled feature records zero even when its count is set; for example, enableBridges
      // false with bridgeCount 3 stores 0.
      bridgeCount = settings.enableBridges ? settings.bridgeCount : 0;
      billboardGantryCount = settings.enableBillboardGantries ? settings.billboardGantryCount : 0;
      createdDateIso = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
      // Keeps the result of Clone rather than the passed-in settings object itself.
      sourceSettings = settings.Clone();
    }
  }
}
