/*
 * Resolves a car implementing IDorrilixTrackCar plus the track API and checkpoint manager,
 * subscribes to the manager's checkpoint, lap and wrong-way events and relays them to the car.
 * Update polls the surface under this transform every surfacePollInterval seconds and reports only
 * changes. OnEnable registers and spawns the car; OnDisable unsubscribes.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Bridges a generated track to any car controller via the non-invasive
    /// IDorrilixTrackCar interface. It subscribes to the track's checkpoint manager
    /// and polls the track surface map, forwarding events to the car WITHOUT
    /// modifying any game code. Keep this script separate from your car logic.
    /// </summary>
    public class DorrilixGenericCarAdapter : MonoBehaviour
    {
        [Tooltip("Object implementing IDorrilixTrackCar. If empty, searched on this GameObject.")]
        public MonoBehaviour carBehaviour;
        [Tooltip("Optional explicit references. Found automatically when left empty.")]
        public DorrilixTrackRuntimeAPI trackApi;
        public DorrilixCheckpointManager checkpointManager;
        public float surfacePollInterval = 0.2f;

        IDorrilixTrackCar _car;
        DorrilixSurfaceType _lastSurface;
        float _pollTimer;
        bool _subscribed;

        void OnEnable()
        {
            ResolveReferences();
            Subscribe();

            if (trackApi != null)
            {
                trackApi.RegisterCar(gameObject);
                // The car is placed at the start pose only when the API supplies one and a car was
                // resolved.
                if (trackApi.GetStartPose(out Vector3 pos, out Quaternion rot))
                    _car?.SetSpawnPosition(pos, rot);
            }
        }

        void OnDisable() => Unsubscribe();

        void ResolveReferences()
        {
            // The explicit carBehaviour wins; if it does not implement the interface, the cast
            // yields null and a component on this GameObject is tried.
            if (_car == null)
                _car = (carBehaviour as IDorrilixTrackCar)
                    ?? GetComponent<IDorrilixTrackCar>();

            if (trackApi == null)
                trackApi = FindAnyObjectByType<DorrilixTrackRuntimeAPI>();

            // When a track API exists, its checkpointManager is used as-is, even if null; the
            // scene search runs only when there is no API.
            if (checkpointManager == null)
                checkpointManager = trackApi != null
                    ? trackApi.checkpointManager
                    : FindManager();
        }

        DorrilixCheckpointManager FindManager() => FindAnyObjectByType<DorrilixCheckpointManager>();

        void Subscribe()
        {
            // _subscribed guards against adding each handler twice, which would relay every event
            // twice.
            if (_subscribed || checkpointManager == null) return;
            checkpointManager.OnCheckpointPassedEvent += HandleCheckpoint;
            checkpointManager.OnLapCompleted += HandleLap;
            checkpointManager.OnWrongWayChanged += HandleWrongWay;
            _subscribed = true;
        }

        void Unsubscribe()
        {
            if (!_subscribed || checkpointManager == null) return;
            checkpointManager.OnCheckpointPassedEvent -= HandleCheckpoint;
            checkpointManager.OnLapCompleted -= HandleLap;
            checkpointManager.OnWrongWayChanged -= HandleWrongWay;
            _subscribed = false;
        }

        /// <summary>
        /// A null passer is forwarded as well, so events without a collider reach every listening
        /// adapter.
        /// </summary>
        void HandleCheckpoint(int index, Collider passer)
        {
            // Only forward triggers caused by THIS car's own colliders to
            // avoid double-counting when multiple cars share a manager.
            if (passer == null || passer.transform.root == transform.root)
                _car?.OnCheckpointPassed(index);
        }

        void HandleLap(int lap) => _car?.OnLapCompleted(lap);

        void HandleWrongWay(bool wrong) => _car?.OnWrongWayDetected(wrong);

        void Update()
        {
            if (_car == null || trackApi == null) return;

            _pollTimer += Time.deltaTime;
            if (_pollTimer < surfacePollInterval) return;
            _pollTimer = 0f;

            DorrilixSurfaceType surface = trackApi.GetSurfaceAtPosition(transform.position);
            // _lastSurface starts at the enum's default, so a car first polled on that surface
            // gets no initial OnSurfaceChanged.
            if (surface != _lastSurface)
            {
                _lastSurface = surface;
                _car.OnSurfaceChanged(surface);
            }
        }
    }
}
