/*
 * Holds every option for one track generation run as plain serializable fields with defaults,
 * grouped into layout counts, environment and surface looks, weather and sky, structures and
 * props, gameplay helpers, per-biome extras, water and seeding. The Unity attributes on the fields
 * only shape the Inspector: Range limits sliders and Tooltip explains each option, and neither
 * checks values assigned from code. Two derived members compute their results from the fields on
 * each read: TotalCorners sums the corner counts, and SafeTrackName turns the name into a
 * disk-safe token. Clone gives an independent copy, which DorrilixTrackPreset uses both when
 * capturing settings and when handing them out.
 */
using System.Text;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// The single source of truth for a generation run. Every panel reads from and writes to
    /// one instance of this class. It is serializable so settings can be saved/loaded and so
    /// the editor can keep it across domain reloads.
    /// </summary>
    [System.Serializable]
    public class DorrilixFormulaTrackSettings
    {
        /// <summary>
        /// Raw free-text display name that SafeTrackName derives its disk-safe form from; this
        /// default has only letters, so it passes through unchanged.
        /// </summary>
        public string trackName = "MyFormulaTrack";
        public float trackLengthMeters = 4200f;
        public float trackWidthMeters = 14f;
        public DorrilixOptimizationTarget optimizationTarget = DorrilixOptimizationTarget.Balanced;

        /// <summary>
        /// TotalCorners sums normalTurns, heavyTurns and chicanes, which is 8 + 4 + 2 = 14 with
        /// these defaults; straights and hills are not part of that sum.
        /// </summary>
        public int normalTurns = 8;
        public int heavyTurns = 4;
        public int chicanes = 2;
        public int straights = 4;
        public int hills = 2;
        public bool enableElevation = true;
        /// <summary>
        /// The 0 to 30 range applies only to the Inspector slider, so a value assigned in code or
        /// read from serialized data is not clamped; the height itself is independent of the
        /// enableElevation flag stored beside it.
        /// </summary>
        [Range(0f, 30f)]
        [Tooltip("Peak elevation of the circuit above the ground plane. Graded grass verges slope from the track down to the ground so a car leaving the road can always drive back on. Keep this modest so the track reads as grounded.")]
        public float maxElevationMeters = 6f;

        public DorrilixEnvironmentType environment = DorrilixEnvironmentType.Coastal;
        [Tooltip("Line both sides of the track with a green grass verge regardless of the biome (otherwise the verge follows the environment: sand in the desert, snow in winter, etc.).")]
        public bool grassVerges = true;
        public bool nightCircuit = false;
        [Tooltip("Look of the racing surface: classic/dark tarmac, weathered, smooth modern, concrete slab or a reddish tarmac.")]
        public DorrilixRoadSurfaceStyle roadSurfaceStyle;
        [Tooltip("Look of grassy verges and grassy ground: lush green, meadow, dry savanna, vivid sports turf or autumn.")]
        public DorrilixGrassStyle grassStyle;
        [Tooltip("Look of sandy off-road ground near the track (Desert & Coastal): fine desert, rippled dunes, pale beach, red desert or coarse sand.")]
        public DorrilixSandStyle sandStyle;
        public bool generateCitySkyline = false;

        public DorrilixWeatherType weather = DorrilixWeatherType.Sunny;
        public DorrilixTimeOfDay timeOfDay = DorrilixTimeOfDay.Noon;

        [Tooltip("Adds a procedural atmospheric skybox, plus a moon and a soft moon light at night.")]
        public bool enableSky = true;
        [Tooltip("Fades a procedural star field in at night.")]
        public bool enableStars = true;
        [Tooltip("Adds a drifting procedural cloud layer that thickens in overcast/rainy weather.")]
        public bool enableClouds = true;

        public bool enableBridges = true;
        /// <summary>
        /// Count fields stand apart from their enable flags; the manifest and metadata record
        /// bridgeCount as 0 when enableBridges is false, whatever this count holds.
        /// </summary>
        public int bridgeCount = 2;
        public bool enableBillboardGantries = true;
        public int billboardGantryCount = 6;
        [Tooltip("How many sponsor panels hang from each overhead gantry (arranged across the span).")]
        public int billboardPanelsPerGantry = 1;
        [Tooltip("Scatters advertising hoardings along the barrier walls and taller banners on the debris fences, randomly on both sides.")]
        public bool generateTrackSideBillboards = true;
        /// <summary>
        /// The 0 to 1 range is enforced only by the Inspector slider.
        /// </summary>
        [Range(0f, 1f)]
        [Tooltip("How densely the trackside advertising boards are scattered (0 = none, 1 = almost continuous).")]
        public float trackSideBillboardDensity = 0.55f;
        public DorrilixPropDensity propDensity = DorrilixPropDensity.Medium;
        public bool generatePitBuilding = true;
        public bool generateGrandstands = true;
        /// <summary>
        /// The gallery count is a single number, and the four style flags below only say which
        /// kinds are allowed.
        /// </summary>
        [Tooltip("How many spectator galleries (grandstands) to place around the circuit. They vary between roofed, open, VIP hospitality and terrace styles.")]
        public int grandstandCount = 5;
        [Tooltip("Include big roofed grandstands (with floodlight towers).")]
        public bool galleryRoofed = true;
        [Tooltip("Include open (roofless) seated stands.")]
        public bool galleryOpen = true;
        [Tooltip("Include glazed VIP hospitality stands.")]
        public bool galleryHospitality = true;
        [Tooltip("Include grassy standing terraces/banks.")]
        public bool galleryTerrace = true;
        [Tooltip("Add advertising hoardings across the front of each gallery (extra sponsor placements).")]
        public bool grandstandSponsorBoards = true;
        public bool generateFloodlights = true;
        public bool generateSafetyFences = true;
        public bool generateTireWalls = true;
        [Tooltip("Parks service vehicles around the circuit: ambulance, safety car, medical car and a recovery truck.")]
        public bool generateServiceVehicles = true;
        [Tooltip("Adds animated aerial props: circling TV helicopters, hovering camera drones, descending parachutists and slow blimps.")]
        public bool generateAerialProps = true;
        /// <summary>
        /// Aerial prop counts carry Inspector-only ranges (helicopters 0 to 4, drones 0 to 12,
        /// blimps 0 to 3, parachutists 0 to 8); values set from code are not clamped by the
        /// attribute.
        /// </summary>
        [Range(0, 4)]
        [Tooltip("How many TV helicopters circle the circuit.")]
        public int helicopterCount = 1;
        [Range(0, 12)]
        [Tooltip("How many hovering camera drones to scatter over the track.")]
        public int droneCount = 3;
        [Range(0, 3)]
        [Tooltip("How many advertising blimps drift over the circuit.")]
        public int blimpCount = 1;
        [Range(0, 8)]
        [Tooltip("How many parachutists descend over the infield.")]
        public int parachutistCount = 2;
        /// <summary>
        /// Gameplay helper flags from here to holdCarAtStart all default to true, except
        /// enableDemoDrive and holdCarAtStart, which start off.
        /// </summary>
        public bool generateTestCamera = true;
        public bool generateCarSpawn = true;
        public bool generateDrivableTestCar = true;
        public bool generateCheckpoints = true;
        public bool generateAIRacingLine = true;
        public bool generateRespawnPoints = true;
        [Tooltip("Build the five red/green starting lights on the start/finish gantry. On Play they run a red countdown then go green.")]
        public bool generateStartLights = true;
        [Tooltip("Start the test car in self-driving Demo Drive mode (great for trailers). Press T in Play to toggle.")]
        public bool enableDemoDrive = false;
        [Tooltip("On Play, open on a top-down view of the whole track then glide down to the car. Press V any time to toggle the top view.")]
        public bool cinematicIntroCamera = true;

        [Tooltip("Hold the car on the grid until the lights go green, then release it (auto-releases after the countdown). Off by default so the car is free to drive immediately.")]
        public bool holdCarAtStart = false;

        public bool advancedFormulaRules = true;

        public bool enableDrsZones = true;
        public bool enableHairpins = true;
        public bool generateBrakeBoards = true;
        public bool generateSectorMarkers = true;
        public bool generateEnvironmentPropSets = true;
        public bool enableTunnels = false;
        public int tunnelCount = 1;

        /// <summary>
        /// The 0.25 to 2 bounds come only from the Inspector slider; nothing in this class applies
        /// the multiplier to the counts.
        /// </summary>
        [Range(0.25f, 2f)]
        [Tooltip("Overall multiplier applied on top of every per-prop count below. 1 = use the counts as-is, 2 = twice as many.")]
        public float environmentExtrasDensity = 1f;

        /// <summary>
        /// Per-biome extras come in pairs of an include flag and an int count; the biome named in
        /// each tooltip is only a label here, and nothing in this class ties a pair to the
        /// environment field.
        /// </summary>
        [Tooltip("Saguaro cacti (Desert).")]
        public bool extraCacti = true;
        public int cactiCount = 14;
        [Tooltip("Layered sandstone buttes/mesas (Desert).")]
        public bool extraButtes = true;
        public int buttesCount = 5;

        [Tooltip("Stacked log piles (Forest).")]
        public bool extraLogPiles = true;
        public int logPileCount = 10;
        [Tooltip("Timber ranger cabins (Forest).")]
        public bool extraRangerCabins = true;
        public int rangerCabinCount = 3;

        [Tooltip("Bus shelters along the pavement (City).")]
        public bool extraBusShelters = true;
        public int busShelterCount = 6;
        [Tooltip("Parked cars along the kerb (City).")]
        public bool extraParkedCars = true;
        public int parkedCarCount = 12;

        [Tooltip("A landmark lighthouse with a sweeping beam (Coastal).")]
        public bool extraLighthouse = true;
        public int lighthouseCount = 1;
        [Tooltip("Beach parasols on the shore (Coastal).")]
        public bool extraBeachUmbrellas = true;
        public int beachUmbrellaCount = 10;
        [Tooltip("Sailboats out at sea (Coastal).")]
        public bool extraSailboats = true;
        public int sailboatCount = 4;

        [Tooltip("Alpine chalets (Mountain).")]
        public bool extraChalets = true;
        public int chaletCount = 4;
        [Tooltip("Ski-lift pylons carrying a cable (Mountain).")]
        public bool extraSkiPylons = true;
        public int skiPylonCount = 6;

        [Tooltip("Snowmen (Snow).")]
        public bool extraSnowmen = true;
        public int snowmanCount = 6;
        [Tooltip("Frozen ice patches (Snow).")]
        public bool extraIcePatches = true;
        public int icePatchCount = 8;
        [Tooltip("Snow-capped fir trees (Snow).")]
        public bool extraSnowyFirs = true;
        public int snowyFirCount = 16;

        [Tooltip("Sweeping rotating searchlights (Night Circuit).")]
        public bool extraSearchlights = true;
        public int searchlightCount = 4;
        [Tooltip("Floating hologram pylons (Night Circuit).")]
        public bool extraHolograms = true;
        public int hologramCount = 4;

        [Tooltip("Add stylised low-poly water to the surroundings: ponds, a lake and a winding river.")]
        public bool generateWater = true;
        /// <summary>
        /// The 0 to 16 pond range applies only in the Inspector.
        /// </summary>
        [Range(0, 16)]
        [Tooltip("How many ponds/lakes to scatter around the circuit (kept clear of the track).")]
        public int pondCount = 4;
        [Tooltip("Add a winding river across the surrounding landscape (kept outside the track ring).")]
        public bool generateRiver = true;
        [Tooltip("Add cascading waterfalls down the embankments of elevated/hilly track sections, into a plunge pool.")]
        public bool generateWaterfalls = true;
        [Tooltip("Build a low-poly bridge that visibly spans the river.")]
        public bool generateRiverBridge = true;
        [Tooltip("Add reflection probes near water for sharper, mirror-like reflections (auto-skipped on the Mobile target).")]
        public bool waterReflectionProbes = true;

        /// <summary>
        /// Both seed fields are serialized with everything else, so a Clone or a saved preset
        /// carries the same seed choice along.
        /// </summary>
        public bool useRandomSeed = false;
        public int randomSeed = 12345;

        /// <summary>Total number of corners the layout will contain.</summary>
        public int TotalCorners => normalTurns + heavyTurns + chicanes;

        /// <summary>
        /// A filesystem-safe version of <see cref="trackName"/> used for the per-track folder,
        /// file names and log lines. Strips characters that are invalid on disk and falls back
        /// to "UnnamedTrack" so the pipeline never tries to create an unnamed folder.
        /// </summary>
        public string SafeTrackName
        {
            // Recomputed on every read from the current trackName, with nothing cached.
            get
            {
                // Null, empty and whitespace-only names return here before Trim runs, so Trim is
                // never called on null.
                if (string.IsNullOrWhiteSpace(trackName))
                {
                    return "UnnamedTrack";
                }

                // The capacity uses the untrimmed length, which is an upper bound on the output
                // because each kept character adds at most one character.
                StringBuilder sb = new StringBuilder(trackName.Length);
                string trimmed = trackName.Trim();
                // Example: "  My Track #1! " trims to "My Track #1!" and becomes "My_Track_1";
                // letters and digits stay, each space becomes an underscore, and '#' and '!' are
                // dropped.
                for (int i = 0; i < trimmed.Length; i++)
                {
                    char c = trimmed[i];
                    // char.IsLetterOrDigit accepts any Unicode letter or digit, so accented or
                    // non-Latin names keep those characters; underscores and hyphens also pass
                    // through.
                    if (char.IsLetterOrDigit(c) || c == '_' || c == '-')
                    {
                        sb.Append(c);
                    }
                    else if (c == ' ')
                    {
                        // Only the plain space character becomes an underscore; tabs and other
                        // inner whitespace match neither branch and are dropped, and runs of
                        // spaces give runs of underscores.
                        sb.Append('_');
                    }
                }

                string safe = sb.ToString();
                // A name made only of dropped symbols, such as "#!?", builds an empty string and
                // falls back to the same default as a blank name.
                return string.IsNullOrEmpty(safe) ? "UnnamedTrack" : safe;
            }
        }

        /// <summary>Copy of the settings. Fields are value types, enums and strings, so MemberwiseClone is sufficient.</summary>
        public DorrilixFormulaTrackSettings Clone()
        {
            // Shallow copy: the clone is a separate object, so assigning a field on it leaves the
            // source unchanged.
            return (DorrilixFormulaTrackSettings)MemberwiseClone();
        }
    }
}
