/*
 * Two static helper classes. DorrilixReplacementCategoryInfo maps each replacement category to a
 * UI label, an asset family and the Unity type its asset is expected to have, and it lists every
 * category in a fixed order for iteration. ExpectedType derives its answer from Kind, so the two
 * cannot disagree about a category. DorrilixSamplePresets returns ready-made settings, each built
 * fresh with an object initializer, so any field it does not name keeps its
 * DorrilixFormulaTrackSettings default.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>Static labels & category mapping for the replacement categories.</summary>
    public static class DorrilixReplacementCategoryInfo
    {
        /// <summary>
        /// The label is for display only; a category without a case falls back to its enum member
        /// name through ToString, so a newly added enum value still gets a readable label.
        /// </summary>
        public static string DisplayName(DorrilixReplacementCategory category)
        {
            switch (category)
            {
                case DorrilixReplacementCategory.RoadMaterial: return "Road Material";
                case DorrilixReplacementCategory.KerbMaterial: return "Kerb Material";
                case DorrilixReplacementCategory.BarrierPrefab: return "Barriers";
                case DorrilixReplacementCategory.TireWallPrefab: return "Tire Walls";
                case DorrilixReplacementCategory.FencePrefab: return "Fences";
                case DorrilixReplacementCategory.GrandstandPrefab: return "Grandstands";
                case DorrilixReplacementCategory.PitBuildingPrefab: return "Pit Building";
                case DorrilixReplacementCategory.FloodlightPrefab: return "Floodlights";
                case DorrilixReplacementCategory.BridgePrefab: return "Bridges";
                case DorrilixReplacementCategory.BillboardFramePrefab: return "Billboard Frames";
                case DorrilixReplacementCategory.TreePrefab: return "Trees";
                case DorrilixReplacementCategory.RockPrefab: return "Rocks";
                case DorrilixReplacementCategory.MountainPrefab: return "Mountains";
                case DorrilixReplacementCategory.CityBuildingPrefab: return "City Buildings";
                case DorrilixReplacementCategory.RainEffectPrefab: return "Rain Effect";
                case DorrilixReplacementCategory.FogEffectPrefab: return "Fog Effect";
                case DorrilixReplacementCategory.LightningEffectPrefab: return "Lightning Effect";
                case DorrilixReplacementCategory.ThunderAudioClip: return "Thunder Audio";
                default: return category.ToString();
            }
        }

        /// <summary>Which asset family a category belongs to.</summary>
        public static DorrilixReplacementKind Kind(DorrilixReplacementCategory category)
        {
            // Only the listed cases get a special family; every other category, including any enum
            // value added later, is treated as a plain Prefab. Example: BridgePrefab has no case
            // and returns Prefab.
            switch (category)
            {
                case DorrilixReplacementCategory.RoadMaterial:
                case DorrilixReplacementCategory.KerbMaterial:
                    return DorrilixReplacementKind.Material;
                case DorrilixReplacementCategory.RainEffectPrefab:
                case DorrilixReplacementCategory.FogEffectPrefab:
                case DorrilixReplacementCategory.LightningEffectPrefab:
                    return DorrilixReplacementKind.ParticlePrefab;
                case DorrilixReplacementCategory.ThunderAudioClip:
                    return DorrilixReplacementKind.AudioClip;
                default:
                    return DorrilixReplacementKind.Prefab;
            }
        }

        /// <summary>The runtime Unity type expected for a category's asset.</summary>
        public static Type ExpectedType(DorrilixReplacementCategory category)
        {
            // Switches on Kind rather than on the category, so both Prefab and ParticlePrefab fall
            // to the default. Example: FogEffectPrefab gives ParticlePrefab and then
            // typeof(GameObject), while KerbMaterial gives Material and then typeof(Material).
            switch (Kind(category))
            {
                case DorrilixReplacementKind.Material: return typeof(Material);
                case DorrilixReplacementKind.AudioClip: return typeof(AudioClip);
                default: return typeof(GameObject);
            }
        }

        /// <summary>
        /// All eighteen categories, in the same order as the DisplayName switch; code that loops
        /// over this array sees a new enum member only after it is added here.
        /// </summary>
        public static readonly DorrilixReplacementCategory[] All = new DorrilixReplacementCategory[]
        {
            DorrilixReplacementCategory.RoadMaterial,
            DorrilixReplacementCategory.KerbMaterial,
            DorrilixReplacementCategory.BarrierPrefab,
            DorrilixReplacementCategory.TireWallPrefab,
            DorrilixReplacementCategory.FencePrefab,
            DorrilixReplacementCategory.GrandstandPrefab,
            DorrilixReplacementCategory.PitBuildingPrefab,
            DorrilixReplacementCategory.FloodlightPrefab,
            DorrilixReplacementCategory.BridgePrefab,
            DorrilixReplacementCategory.BillboardFramePrefab,
            DorrilixReplacementCategory.TreePrefab,
            DorrilixReplacementCategory.RockPrefab,
            DorrilixReplacementCategory.MountainPrefab,
            DorrilixReplacementCategory.CityBuildingPrefab,
            DorrilixReplacementCategory.RainEffectPrefab,
            DorrilixReplacementCategory.FogEffectPrefab,
            DorrilixReplacementCategory.LightningEffectPrefab,
            DorrilixReplacementCategory.ThunderAudioClip
        };
    }

    /// <summary>
    /// Built-in starting points the Settings panel loads into
    /// <see cref="DorrilixFormulaTrackSettings"/>.
    /// </summary>
    public static class DorrilixSamplePresets
    {
        /// <summary>Small mobile circuit: night + rain, low props.</summary>
        public static DorrilixFormulaTrackSettings MobileNightRain()
        {
            // Each call returns a new instance that callers can edit without affecting later
            // calls. Unnamed fields keep class defaults, such as enableSky and grandstandCount 5,
            // and generateFloodlights is set to true, which is already its default. TotalCorners
            // gives 7 + 3 + 1 = 11.
            return new DorrilixFormulaTrackSettings
            {
                trackName = "MobileNightRain",
                trackLengthMeters = 3600f,
                trackWidthMeters = 13f,
                optimizationTarget = DorrilixOptimizationTarget.Mobile,
                normalTurns = 7,
                heavyTurns = 3,
                chicanes = 1,
                straights = 4,
                hills = 1,
                enableElevation = true,
                environment = DorrilixEnvironmentType.City,
                nightCircuit = true,
                weather = DorrilixWeatherType.NightRain,
                timeOfDay = DorrilixTimeOfDay.Night,
                enableBridges = true,
                bridgeCount = 1,
                enableBillboardGantries = true,
                billboardGantryCount = 3,
                propDensity = DorrilixPropDensity.Low,
                generateFloodlights = true
            };
        }

        /// <summary>Flagship PC circuit: high props, bridges, billboards, sunny desert.</summary>
        public static DorrilixFormulaTrackSettings PCSunnyDesert()
        {
            // nightCircuit is not named, so it stays false; TotalCorners is 10 + 5 + 2 = 17, and
            // this is the only sample with High prop density.
            return new DorrilixFormulaTrackSettings
            {
                trackName = "PCSunnyDesert",
                trackLengthMeters = 5200f,
                trackWidthMeters = 15f,
                optimizationTarget = DorrilixOptimizationTarget.PC,
                normalTurns = 10,
                heavyTurns = 5,
                chicanes = 2,
                straights = 5,
                hills = 3,
                enableElevation = true,
                environment = DorrilixEnvironmentType.Desert,
                weather = DorrilixWeatherType.Sunny,
                timeOfDay = DorrilixTimeOfDay.Noon,
                enableBridges = true,
                bridgeCount = 3,
                enableBillboardGantries = true,
                billboardGantryCount = 5,
                propDensity = DorrilixPropDensity.High
            };
        }

        /// <summary>Balanced showcase night race through the city.</summary>
        public static DorrilixFormulaTrackSettings BalancedCityNight()
        {
            // Length, width, turn counts, straights, hills and target all equal the class
            // defaults, so this differs mainly in the City environment, the night settings, Clear
            // weather, four gantries instead of six, and the city skyline.
            return new DorrilixFormulaTrackSettings
            {
                trackName = "BalancedCityNight",
                trackLengthMeters = 4200f,
                trackWidthMeters = 14f,
                optimizationTarget = DorrilixOptimizationTarget.Balanced,
                normalTurns = 8,
                heavyTurns = 4,
                chicanes = 2,
                straights = 4,
                hills = 2,
                enableElevation = true,
                environment = DorrilixEnvironmentType.City,
                nightCircuit = true,
                weather = DorrilixWeatherType.Clear,
                timeOfDay = DorrilixTimeOfDay.Night,
                enableBridges = true,
                bridgeCount = 2,
                enableBillboardGantries = true,
                billboardGantryCount = 4,
                propDensity = DorrilixPropDensity.Medium,
                generateFloodlights = true,
                generateCitySkyline = true
            };
        }
    }
}
