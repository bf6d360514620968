/*
 * Fills in missing references when the component wakes: track info comes from this object or its
 * parents, and the weather manager comes from any loaded scene.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// Ties the major runtime systems (weather, checkpoints) together.
  /// </summary>
  public class DorrilixTrackRuntimeManager : MonoBehaviour
  {
    public DorrilixTrackInfo trackInfo;
    public DorrilixWeatherManager weatherManager;
    public DorrilixCheckpointManager checkpointManager;
    public DorrilixCarSpawnPoint carSpawn;

    private void Awake()
    {
      if (trackInfo == null)
      {
        trackInfo = GetComponentInParent<DorrilixTrackInfo>();
      }

      if (weatherManager == null)
      {
        weatherManager = FindWeather();
      }
    }

    private DorrilixWeatherManager FindWeather()
    {
      // Returns any one active instance, in no guaranteed order, or null when none exists.
      return Object.FindAnyObjectByType<DorrilixWeatherManager>();
    }
  }
}
