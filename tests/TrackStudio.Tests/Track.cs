using System.Collections.Generic;
using Dorrilix.TrackStudio.Runtime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrackStudio.Tests
{
    /// <summary>Small generated tracks for the tests (800 m keeps generation and frames short).</summary>
    internal static class Track
    {
        public static DorrilixFormulaTrackSettings Settings(bool car = false)
        {
            var s = DorrilixSamplePresets.MobileNightRain();
            s.trackLengthMeters = 800f;
            s.useRandomSeed = false;
            s.randomSeed = 42;
            s.generateDrivableTestCar = car;
            return s;
        }

        public static DorrilixGenerationResult Generate(DorrilixFormulaTrackSettings s = null)
        {
            Host.Reset();
            return DorrilixFormulaTrackGenerator.Generate(s ?? Settings());
        }

        public static List<Vector3> Line(DorrilixGenerationResult r) => r.root.GetComponentInChildren<DorrilixAIRacingLine>().points;

        /// <summary>A kinematic body with a 9 m long box, the stand-in for a car passing the triggers.</summary>
        public static GameObject Probe(string name = "Probe")
        {
            var go = new GameObject(name);
            go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 9f);
            go.AddComponent<Rigidbody>().isKinematic = true;
            return go;
        }

        /// <summary>Moves the body along the racing line, two points (8 m) per frame; a negative count drives backwards.</summary>
        public static void Drive(GameObject body, List<Vector3> line, int from, int count)
        {
            int n = line.Count, dir = count < 0 ? -1 : 1;
            for (int k = 0; k <= System.Math.Abs(count); k += 2)
            {
                int i = ((from + dir * k) % n + n) % n;
                body.transform.SetPositionAndRotation(line[i] + Vector3.up, Quaternion.LookRotation(line[(i + 1) % n] - line[i]));
                Host.Frame();
            }
        }
    }
}
