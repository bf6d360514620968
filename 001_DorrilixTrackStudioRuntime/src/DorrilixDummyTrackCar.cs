/*
 * Answers each track callback by storing its value in a public field and optionally logging it;
 * SetSpawnPosition is the only one that moves the transform.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Optional no-op implementation of IDorrilixTrackCar. It lets you test
    /// DorrilixGenericCarAdapter (checkpoints, laps, surfaces, wrong-way) without any
    /// real car controller. Replace it with your own IDorrilixTrackCar implementation.
    /// </summary>
    public class DorrilixDummyTrackCar : MonoBehaviour, IDorrilixTrackCar
    {
        public bool logEvents = true;

        public int currentLap;
        /// <summary>
        /// -1 marks that no checkpoint has been reported yet; indices from OnCheckpointPassed
        /// overwrite it.
        /// </summary>
        public int lastCheckpoint = -1;
        public DorrilixSurfaceType currentSurface;
        public bool wrongWay;

        public void SetSpawnPosition(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
            Log($"Spawned at {position}");
        }

        public void OnCheckpointPassed(int index)
        {
            lastCheckpoint = index;
            Log($"Checkpoint {index} passed");
        }

        public void OnLapCompleted(int lap)
        {
            currentLap = lap;
            Log($"Lap {lap} completed");
        }

        public void OnSurfaceChanged(DorrilixSurfaceType surface)
        {
            currentSurface = surface;
            Log($"Surface -> {surface}");
        }

        public void OnWrongWayDetected(bool isWrongWay)
        {
            wrongWay = isWrongWay;
            // The flag is stored as given, so repeated true events log WRONG WAY again each time.
            Log(isWrongWay ? "WRONG WAY!" : "Back on track");
        }

        void Log(string msg)
        {
            // Turning logEvents off silences the messages, but the fields above still update.
            if (logEvents) VelleVelLogger.Info($"[DummyCar] {msg}");
        }
    }
}
