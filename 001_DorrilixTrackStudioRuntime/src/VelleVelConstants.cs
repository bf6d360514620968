/*
 * Holds compile-time names and paths for the tool. These are a menu prefix, an asset folder tree
 * built by joining strings onto one root, bare subfolder names, numbered child-group names, name
 * prefixes for generated objects, a root identifier and a ground height.
 */
namespace Dorrilix.TrackStudio.Runtime
{
    public static class VelleVelConstants
    {
        public const string ProductName = "VelleVel";
        /// <summary>
        /// Ends with a slash, so an item name can be appended directly.
        /// </summary>
        public const string MenuRoot = "Tools/VelleVel/";

        /// <summary>
        /// Every folder constant below is concatenated from this root at compile time, so changing
        /// it moves the whole tree; DefaultMaterialsFolder, for example, resolves to
        /// "Assets/VelleVel/DefaultAssets/Materials".
        /// </summary>
        public const string RootFolder = "Assets/VelleVel";
        public const string RuntimeFolder = RootFolder + "/Runtime";
        public const string EditorFolder = RootFolder + "/Editor";
        public const string DefaultAssetsFolder = RootFolder + "/DefaultAssets";
        public const string DefaultMaterialsFolder = DefaultAssetsFolder + "/Materials";
        public const string DefaultPrefabsFolder = DefaultAssetsFolder + "/Prefabs";
        public const string DefaultEffectsFolder = DefaultAssetsFolder + "/Effects";
        public const string DefaultTexturesFolder = DefaultAssetsFolder + "/Textures";
        public const string GeneratedTracksFolder = RootFolder + "/GeneratedTracks";
        public const string SponsorLogosFolder = RootFolder + "/SponsorLogos";
        public const string PresetsFolder = RootFolder + "/Presets";
        public const string ExportsFolder = RootFolder + "/Exports";
        public const string SamplesFolder = RootFolder + "/Samples";
        public const string DocumentationFolder = RootFolder + "/Documentation";

        /// <summary>
        /// Unlike the rooted folders above, these are bare names with no slash on either side, so
        /// joining one onto a folder needs a separator.
        /// </summary>
        public const string ScenesSubFolder = "Scenes";
        public const string MaterialsSubFolder = "Materials";
        public const string MeshesSubFolder = "Meshes";
        public const string ThumbnailsSubFolder = "Thumbnails";
        public const string InfoSubFolder = "Info";

        /// <summary>
        /// Under plain string ordering, the two-digit prefixes make these names sort in the listed
        /// order, from 00_Path first to 20_Environment last.
        /// </summary>
        public const string GroupPath = "00_Path";
        public const string GroupRoad = "01_Road";
        public const string GroupKerbs = "02_Kerbs";
        public const string GroupBarriers = "03_Barriers";
        public const string GroupFences = "04_Fences";
        public const string GroupRunoff = "05_Runoff";
        public const string GroupGravelTraps = "06_GravelTraps";
        public const string GroupBridges = "07_Bridges";
        public const string GroupBillboardGantries = "08_BillboardGantries";
        public const string GroupSponsorBillboards = "09_SponsorBillboards";
        public const string GroupPitLane = "10_PitLane";
        public const string GroupPitBuildings = "11_PitBuildings";
        public const string GroupFormulaProps = "12_FormulaProps";
        public const string GroupGrandstands = "13_Grandstands";
        public const string GroupWeather = "14_Weather";
        public const string GroupLighting = "15_Lighting";
        public const string GroupPhysics = "16_Physics";
        public const string GroupCheckpoints = "17_Checkpoints";
        public const string GroupRespawnPoints = "18_RespawnPoints";
        public const string GroupTestScene = "19_TestScene";
        public const string GroupEnvironment = "20_Environment";

        /// <summary>
        /// ExportPrefix is the start of TestScenePrefix, so a StartsWith check on ExportPrefix also
        /// matches test-scene names. TrackRootPrefix starts with different text and is not matched.
        /// </summary>
        public const string TrackRootPrefix = "DorrilixFormulaTrack_";
        public const string TestScenePrefix = "DorrilixTrack_TestScene_";
        public const string ExportPrefix = "DorrilixTrack_";

        /// <summary>
        /// This identifier shares the DorrilixFormulaTrack text with TrackRootPrefix but has no
        /// trailing underscore, so a StartsWith check on TrackRootPrefix does not match it.
        /// </summary>
        public const string TrackRootIdentifier = "DorrilixFormulaTrackRoot";

        /// <summary>
        /// A small negative height that sits just under Y = 0.
        /// </summary>
        public const float GroundLevelY = -0.05f;
    }
}
