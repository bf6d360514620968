using System;
using System.Linq;
using Dorrilix.TrackStudio.Runtime;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// The track library's example: generates a track from a sample preset, prints what was built,
/// then runs the loop on console commands (drive the test car with `key W down`, demo mode with
/// `key T down`, weather and time of day with `tap Fog`, `tap Night`...).
/// Usage: Example [MobileNightRain|PCSunnyDesert|BalancedCityNight] [seed]
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        string preset = args.Length > 0 ? args[0] : "MobileNightRain";
        DorrilixFormulaTrackSettings settings = preset switch
        {
            "MobileNightRain" => DorrilixSamplePresets.MobileNightRain(),
            "PCSunnyDesert" => DorrilixSamplePresets.PCSunnyDesert(),
            "BalancedCityNight" => DorrilixSamplePresets.BalancedCityNight(),
            _ => null
        };
        if (settings == null || (args.Length > 1 && !int.TryParse(args[1], out settings.randomSeed)))
        {
            Console.Error.WriteLine("usage: Example [MobileNightRain|PCSunnyDesert|BalancedCityNight] [seed]");
            return 2;
        }
        settings.useRandomSeed = false;

        DorrilixGenerationResult result = DorrilixFormulaTrackGenerator.Generate(settings, null,
            (message, progress) => Console.WriteLine($"[{progress,4:P0}] {message}"));

        Transform root = result.root.transform;
        Console.WriteLine($"Track {result.info.trackName} (seed {result.info.usedSeed})");
        Console.WriteLine($"  path points  {result.pathPointCount}, length {result.measuredLength:0} m (asked {settings.trackLengthMeters:0} m)");
        Console.WriteLine($"  sectors      {root.GetComponentsInChildren<DorrilixSectorTrigger>(true).Length}");
        Console.WriteLine($"  checkpoints  {result.checkpointManager.totalCheckpoints}");
        Console.WriteLine($"  grid slots   {root.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("GridBox_"))}");
        Console.WriteLine("  groups       " + string.Join(", ", Enumerable.Range(0, root.childCount)
            .Select(i => root.GetChild(i)).Select(g => $"{g.name} ({g.GetComponentsInChildren<Transform>(true).Length - 1})")));

        DorrilixCheckpointManager checkpoints = result.checkpointManager;
        checkpoints.OnSectorCompleted += sector => Console.WriteLine($"{Time.time,7:0.00}s  sector {sector}");
        checkpoints.OnLapCompleted += lap => Console.WriteLine(lap == 1
            ? $"{Time.time,7:0.00}s  lap line crossed: lap 1 begins"
            : $"{Time.time,7:0.00}s  lap {lap - 1} done in {checkpoints.lastLapTime:0.00}s");
        checkpoints.OnWrongWayChanged += wrong => Console.WriteLine($"{Time.time,7:0.00}s  {(wrong ? "WRONG WAY" : "right way again")}");
        new GameObject("SwitchReporter").AddComponent<SwitchReporter>().weather = result.weatherManager;

        Host.Run(Console.In);
        return 0;
    }
}

/// <summary>Prints the weather and time of day whenever they change (the control panel's buttons).</summary>
internal sealed class SwitchReporter : MonoBehaviour
{
    public DorrilixWeatherManager weather;
    private string _last;

    private void Update()
    {
        string now = $"weather {weather.weather}, time of day {weather.timeOfDay}";
        if (now != _last) Console.WriteLine($"{Time.time,7:0.00}s  {now}");
        _last = now;
    }
}
