/*
 * Declares the fixed option sets the track runtime picks from: segment shapes, driving surfaces,
 * weather, time of day, scenery themes, sponsor placement groups, asset-replacement slots with
 * their asset kinds, visual style presets, and device, quality, prop-density and optimization
 * levels.
 */
namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// None of these enums gives explicit numbers, so members count up from zero in declaration
    /// order; inserting or reordering a member shifts the number of every member after it.
    /// </summary>
    public enum DorrilixSegmentType
    {
        StartFinishStraight,
        Straight,
        NormalTurn,
        HeavyTurn,
        Chicane,
        Hill
    }

    /// <summary>
    /// The wet-road controller acts only on Asphalt and WetAsphalt zones, switching a zone between
    /// these two as wetness is turned on or off, and leaves every other surface alone.
    /// </summary>
    public enum DorrilixSurfaceType
    {
        Asphalt,
        WetAsphalt,
        Gravel,
        Grass,
        Sand,
        Snow,
        Kerb,
        Concrete,
        Rock
    }

    public enum DorrilixWeatherType
    {
        Clear,
        Sunny,
        Cloudy,
        Fog,
        LightRain,
        HeavyRain,
        Thunderstorm,
        NightRain
    }

    public enum DorrilixTimeOfDay
    {
        Morning,
        Noon,
        Evening,
        Sunset,
        Night
    }

    public enum DorrilixEnvironmentType
    {
        Desert,
        Forest,
        City,
        Coastal,
        Mountain,
        Snow,
        NightCircuit
    }

    public enum DorrilixSponsorGroup
    {
        Main,
        Trackside,
        Bridge,
        PitLane
    }

    public enum DorrilixReplacementCategory
    {
        RoadMaterial,
        KerbMaterial,
        BarrierPrefab,
        TireWallPrefab,
        FencePrefab,
        GrandstandPrefab,
        PitBuildingPrefab,
        FloodlightPrefab,
        BridgePrefab,
        BillboardFramePrefab,
        TreePrefab,
        RockPrefab,
        MountainPrefab,
        CityBuildingPrefab,
        RainEffectPrefab,
        FogEffectPrefab,
        LightningEffectPrefab,
        ThunderAudioClip
    }

    public enum DorrilixReplacementKind
    {
        Material,
        Prefab,
        ParticlePrefab,
        AudioClip
    }

    public enum DorrilixSandStyle { FineDesert, RippledDunes, PaleBeach, RedDesert, CoarseSand }
    public enum DorrilixRoadSurfaceStyle { ClassicAsphalt, DarkTarmac, WeatheredAsphalt, SmoothModern, ConcreteSlab, RedTarmac }
    public enum DorrilixGrassStyle { LushGreen, Meadow, DrySavanna, SportsTurf, Autumn }

    public enum DorrilixDeviceTier { Low, Medium, High }

    public enum GraphicsQualityBand { VeryLow, Low, Medium, High, Ultra }

    public enum DorrilixPropDensity { Low, Medium, High }

    public enum DorrilixOptimizationTarget { Mobile, Balanced, PC }
}
