/*
 * Callbacks a car implements to take a spawn pose and receive checkpoint, lap, surface and
 * wrong-way notices.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public interface IDorrilixTrackCar
    {
        void SetSpawnPosition(Vector3 position, Quaternion rotation);
        void OnCheckpointPassed(int index);
        void OnLapCompleted(int lap);
        void OnSurfaceChanged(DorrilixSurfaceType surface);
        void OnWrongWayDetected(bool wrongWay);
    }
}
