using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
  /// <summary>
  /// A queryable facade over a generated track. Discovers the track info,
  /// checkpoints and respawn points so game code can ask simple questions
  /// without walking the hierarchy itself.
  /// </summary>
  [DisallowMultipleComponent]
  public class DorrilixTrackRuntimeAPI : MonoBehaviour
  {
    public DorrilixTrackInfo trackInfo;
    public DorrilixCheckpointManager checkpointManager;
    public DorrilixWeatherManager weatherManager;
    public DorrilixRuntimeWeatherSwitcher weatherSwitcher;
    public DorrilixRuntimeTimeOfDaySwitcher timeSwitcher;
    public DorrilixCarSpawnPoint carSpawn;

    private readonly List<DorrilixCheckpoint> _checkpoints = new List<DorrilixCheckpoint>();
    private readonly List<DorrilixRespawnPoint> _respawns = new List<DorrilixRespawnPoint>();
    private GameObject _registeredCar;
    private bool _cached;

    private void Awake()
    {
      EnsureCache();
    }

    private void EnsureCache()
    {
      if (_cached) return;

      // With no assigned info the whole scene root hierarchy is searched, which may span more than
      // one track.
      Transform search = trackInfo != null ? trackInfo.transform : transform.root;
      if (trackInfo == null && search != null)
      {
        trackInfo = search.GetComponent<DorrilixTrackInfo>() ?? search.GetComponentInChildren<DorrilixTrackInfo>(true);
      }

      _checkpoints.Clear();
      _respawns.Clear();
      if (search != null)
      {
        _checkpoints.AddRange(search.GetComponentsInChildren<DorrilixCheckpoint>(true));
        _respawns.AddRange(search.GetComponentsInChildren<DorrilixRespawnPoint>(true));
      }

      // Sorted by index so list positions follow the track order, not hierarchy order; equal
      // indices keep no guaranteed order.
      _checkpoints.Sort((a, b) => a.index.CompareTo(b.index));
      _respawns.Sort((a, b) => a.index.CompareTo(b.index));
      // The cache is built once; checkpoints or respawns created afterwards are never seen.
      _cached = true;
    }

    public string GetTrackName()
    {
      return trackInfo != null ? trackInfo.trackName : name;
    }

    public float GetTrackLength()
    {
      return trackInfo != null ? trackInfo.lengthMeters : 0f;
    }

    public Transform GetStartPosition()
    {
      return carSpawn != null ? carSpawn.transform : null;
    }

    /// <summary>Start pose of the car spawn; returns false when no spawn is available.</summary>
    public bool GetStartPose(out Vector3 position, out Quaternion rotation)
    {
      if (carSpawn != null)
      {
        position = carSpawn.transform.position;
        rotation = carSpawn.transform.rotation;
        return true;
      }

      position = Vector3.zero;
      rotation = Quaternion.identity;
      return false;
    }

    /// <summary>Respawn point by index, clamped into range; null when there are none.</summary>
    public Transform GetRespawnPoint(int index)
    {
      EnsureCache();
      if (_respawns.Count == 0) return null;
      // Out-of-range requests return the nearest end rather than null, e.g. −1 gives the first
      // point and 99 the last.
      index = Mathf.Clamp(index, 0, _respawns.Count - 1);
      return _respawns[index].transform;
    }

    public int GetCheckpointCount()
    {
      EnsureCache();
      return _checkpoints.Count;
    }

    public Transform GetCheckpoint(int index)
    {
      EnsureCache();
      // Unlike respawns, checkpoint indices are not clamped: out of range yields null.
      if (index < 0 || index >= _checkpoints.Count) return null;
      return _checkpoints[index].transform;
    }

    public DorrilixWeatherType GetCurrentWeather()
    {
      return weatherManager != null ? weatherManager.weather : DorrilixWeatherType.Clear;
    }

    /// <summary>Change weather. Uses the runtime switcher when present.</summary>
    public void SetWeather(DorrilixWeatherType weather)
    {
      if (weatherSwitcher != null)
      {
        weatherSwitcher.SetWeather(weather);
        return;
      }

      if (weatherManager != null)
      {
        weatherManager.weather = weather;
        weatherManager.ApplyWeather();
      }
    }

    /// <summary>Change time of day. Uses the runtime switcher when present.</summary>
    public void SetTimeOfDay(DorrilixTimeOfDay timeOfDay)
    {
      if (timeSwitcher != null)
      {
        timeSwitcher.SetTimeOfDay(timeOfDay);
        return;
      }

      if (weatherManager != null && weatherManager.timeOfDayController != null)
      {
        weatherManager.timeOfDayController.timeOfDay = timeOfDay;
        weatherManager.timeOfDayController.ApplyNow();
      }
    }

    /// <summary>Surface of the zone hit by a downward ray at a position; asphalt when none.</summary>
    public DorrilixSurfaceType GetSurfaceAtPosition(Vector3 worldPosition)
    {
      // Starts 3 units above the point and reaches 20, so surfaces from 3 above to 17 below the
      // position are found; only the first collider hit counts.
      if (Physics.Raycast(worldPosition + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 20f))
      {
        DorrilixSurfaceZone zone = hit.collider.GetComponent<DorrilixSurfaceZone>();
        if (zone != null)
        {
          return zone.surfaceType;
        }
      }

      return DorrilixSurfaceType.Asphalt;
    }

    /// <summary>Teleport a car root to the track start pose and hand the main camera to the weather.</summary>
    public void RegisterCar(GameObject car)
    {
      if (car == null) return;
      _registeredCar = car;

      Vector3 pos;
      Quaternion rot;
      if (GetStartPose(out pos, out rot))
      {
        // Lifted 0.5 units so the car does not start intersecting the road surface.
        car.transform.SetPositionAndRotation(pos + Vector3.up * 0.5f, rot);
        Rigidbody rb = car.GetComponent<Rigidbody>();
        if (rb != null)
        {
          // Cleared so momentum from before the teleport does not carry into the start.
          rb.linearVelocity = Vector3.zero;
          rb.angularVelocity = Vector3.zero;
        }
      }

      // Without a start pose the car is still registered and not moved.
      if (weatherManager != null && Camera.main != null)
      {
        weatherManager.followCamera = Camera.main;
      }
    }

    /// <summary>Car root most recently passed to <see cref="RegisterCar"/>, or null.</summary>
    public GameObject GetRegisteredCar()
    {
      return _registeredCar;
    }
  }
}
