/*
 * Builds race-timing objects for a generated track under the "17_Checkpoints" group and wires them
 * to the one DorrilixCheckpointManager that Build returns. The manager and its wrong-way detector
 * are always created. Checkpoints, a start-line lap trigger and three sector triggers are added
 * only when checkpoint generation is on and the path has at least four points, and each of them is
 * given the manager. When enabled, the AI racing line goes under "00_Path". Respawn points are
 * built last in every case.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixCheckpointGenerator
    {
        private const float CheckpointSpacing = 60.0f; // metres

        public static DorrilixCheckpointManager Build(DorrilixGenerationContext ctx)
        {
            var group = ctx.GetGroup("17_Checkpoints");
            var path = ctx.Path;
            int n = path.Count;

            var mgrGo = new GameObject("CheckpointManager");
            mgrGo.transform.SetParent(group, false);
            var manager = mgrGo.AddComponent<DorrilixCheckpointManager>();
            var wrongWay = mgrGo.AddComponent<DorrilixWrongWayDetector>();
            manager.wrongWayDetector = wrongWay;

            // With fewer than four path points, no triggers are built and totalCheckpoints stays
            // 0. The manager then skips wrong-way reporting entirely.
            if (ctx.Settings.generateCheckpoints && n >= 4)
            {
                BuildCheckpoints(ctx, group, manager);
                BuildLapTrigger(ctx, group, manager);
                BuildSectors(ctx, group, manager);
            }

            if (ctx.Settings.generateAIRacingLine)
            {
                var aiLineGo = new GameObject("AIRacingLine");
                aiLineGo.transform.SetParent(ctx.GetGroup("00_Path"), false);
                var line = aiLineGo.AddComponent<DorrilixAIRacingLine>();
                line.SetFrom(path);
            }

            // Runs whether or not checkpoints or the racing line were generated.
            DorrilixRespawnPointGenerator.Build(ctx);

            return manager;
        }

        private static void BuildCheckpoints(DorrilixGenerationContext ctx, Transform group, DorrilixCheckpointManager manager)
        {
            var path = ctx.Path;
            int n = path.Count;
            var checkpointsGroup = new GameObject("Checkpoints");
            checkpointsGroup.transform.SetParent(group, false);

            // The distance accumulator resets to 0 at each checkpoint, so any overshoot is
            // dropped. Example with points 25 m apart: the running totals are 25, 50 and then 75
            // at i=2, so a checkpoint is placed at path[2]; the next one lands at path[5], giving
            // an actual spacing of 75 m.
            float travelled = 0f;
            int cpIndex = 0;
            for (int i = 0; i < n; i++)
            {
                // The modulo includes the closing segment from the last point back to point 0,
                // which treats the path as a loop.
                travelled += Vector3.Distance(path[i].position, path[(i + 1) % n].position);
                if (travelled < CheckpointSpacing) continue;
                travelled = 0f;

                var pathPoint = path[i];
                var cpGo = new GameObject("Checkpoint_" + cpIndex.ToString("000"));
                cpGo.transform.SetParent(checkpointsGroup.transform, false);
                cpGo.transform.position = pathPoint.position + Vector3.up * 2.5f;
                // Facing the path's forward direction puts the box's thin z side along the
                // direction of travel. The box size is then track width plus a 4 m margin across,
                // 5 m tall and 1.5 m deep.
                cpGo.transform.rotation = Quaternion.LookRotation(pathPoint.forward, Vector3.up);

                var col = cpGo.AddComponent<BoxCollider>();
                col.isTrigger = true;
                col.size = new Vector3(pathPoint.width + 4.0f, 5.0f, 1.5f);

                var cp = cpGo.AddComponent<DorrilixCheckpoint>();
                cp.index = cpIndex;
                cp.manager = manager;

                cpIndex++;
            }

            // A loop shorter than 60 m yields 0 here, and the manager then skips wrong-way checks.
            manager.totalCheckpoints = cpIndex;
        }

        private static void BuildLapTrigger(DorrilixGenerationContext ctx, Transform group, DorrilixCheckpointManager manager)
        {
            var lapGo = new GameObject("LapTrigger");
            lapGo.transform.SetParent(group, false);
            lapGo.transform.position = ctx.StartLinePosition + Vector3.up * 2.5f;
            lapGo.transform.rotation = ctx.StartLineRotation;

            var col = lapGo.AddComponent<BoxCollider>();
            col.isTrigger = true;
            // Uses the first path point's width, or the settings width when the path is empty,
            // plus the same 4 m margin as the checkpoints.
            float width = ctx.Path.Count > 0 ? ctx.Path[0].width + 4.0f : ctx.Settings.trackWidthMeters + 4.0f;
            col.size = new Vector3(width, 5.0f, 1.2f);

            var lapTrigger = lapGo.AddComponent<DorrilixLapTrigger>();
            lapTrigger.manager = manager;
        }

        private static void BuildSectors(DorrilixGenerationContext ctx, Transform group, DorrilixCheckpointManager manager)
        {
            var path = ctx.Path;
            int n = path.Count;
            var sectorsGroup = new GameObject("Sectors");
            sectorsGroup.transform.SetParent(group, false);

            for (int s = 0; s < 3; s++)
            {
                // Places each sector at the middle of its third of the path. Example for n=100:
                // s=0 gives round(16.67)=17, s=1 gives 50 and s=2 gives round(83.33)=83. The clamp
                // keeps the index in range for small n.
                int idx = Mathf.Clamp(Mathf.RoundToInt((s + 0.5f) / 3.0f * n), 0, n - 1);
                var pathPoint = path[idx];
                var sGo = new GameObject("Sector_" + (s + 1));
                sGo.transform.SetParent(sectorsGroup.transform, false);
                sGo.transform.position = pathPoint.position + Vector3.up * 2.5f;
                sGo.transform.rotation = Quaternion.LookRotation(pathPoint.forward, Vector3.up);

                var col = sGo.AddComponent<BoxCollider>();
                col.isTrigger = true;
                col.size = new Vector3(pathPoint.width + 4.0f, 5.0f, 1.0f);

                var sectorTrigger = sGo.AddComponent<DorrilixSectorTrigger>();
                sectorTrigger.sector = s + 1;
                sectorTrigger.manager = manager;
            }
        }
    }

    public class DorrilixCheckpointManager : MonoBehaviour
    {
        public int totalCheckpoints;
        /// <summary>
        /// -1 means no checkpoint has been passed yet.
        /// </summary>
        public int lastCheckpoint = -1;
        public int currentLap;
        public float lastLapTime;
        public DorrilixWrongWayDetector wrongWayDetector;

        private float _lapStartTime;

        public event Action<int> OnLapCompleted;
        public event Action<int> OnSectorCompleted;
        public event Action<int, Collider> OnCheckpointPassedEvent;
        public event Action<bool> OnWrongWayChanged;

        public void OnCheckpointPassed(int index, Collider passer)
        {
            // The state is captured before reporting, so OnWrongWayChanged fires only when the
            // detector's verdict actually flips.
            bool wasWrongWay = wrongWayDetector != null && wrongWayDetector.isWrongWay;

            if (wrongWayDetector != null && totalCheckpoints > 0)
            {
                // Before the first checkpoint, the previous index is reported as 0.
                wrongWayDetector.ReportProgress(Mathf.Max(0, lastCheckpoint), index, totalCheckpoints);
                if (wrongWayDetector.isWrongWay != wasWrongWay)
                {
                    OnWrongWayChanged?.Invoke(wrongWayDetector.isWrongWay);
                }
            }

            // Updated only after the detector has seen both the previous and the new index.
            lastCheckpoint = index;
            OnCheckpointPassedEvent?.Invoke(index, passer);
        }

        public void OnSectorPassed(int sector, Collider passer)
        {
            OnSectorCompleted?.Invoke(sector);
        }

        public void OnLapLineCrossed(Collider passer)
        {
            // The first crossing only starts the clock, because _lapStartTime is still 0. It still
            // increments currentLap, so the event reports lap 1. The passer is not used, so every
            // collider advances the same counter.
            if (_lapStartTime > 0f)
            {
                lastLapTime = Time.time - _lapStartTime;
            }
            _lapStartTime = Time.time;
            currentLap++;
            OnLapCompleted?.Invoke(currentLap);
        }
    }
}
