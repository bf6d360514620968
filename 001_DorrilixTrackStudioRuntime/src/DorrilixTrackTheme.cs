/*
 * Inspector-filled asset that groups materials, prefabs, effect objects, sponsor textures and
 * default weather, time and optimization choices for one circuit style. It has no methods, so its
 * fields are read exactly as set, and any object reference left unassigned is null.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// A ScriptableObject asset holding a visual style for a circuit: road/kerb materials,
    /// replacement prefabs, sponsor textures, effects and a few signature presets.
    /// </summary>
    [CreateAssetMenu(fileName = "DorrilixTrackTheme", menuName = "VelleVel/Track Theme", order = 20)]
    public class DorrilixTrackTheme : ScriptableObject
    {
        [Header("Identity")]
        public string themeName = "New Theme";

        [Header("Materials")]
        public Material roadMaterial;
        public Material kerbMaterial;

        [Header("Prefabs")]
        public GameObject barrierPrefab;
        public GameObject fencePrefab;
        public GameObject tireWallPrefab;
        public GameObject bridgePrefab;
        public GameObject grandstandPrefab;
        public GameObject pitBuildingPrefab;
        public GameObject billboardFramePrefab;
        public GameObject treePrefab;
        public GameObject rockPrefab;

        [Header("Effects")]
        public GameObject rainEffect;
        public GameObject fogEffect;
        public GameObject lightningEffect;
        public AudioClip thunderAudio;

        [Header("Sponsors")]
        public Texture2D[] sponsorTextures;

        /// <summary>
        /// These three defaults equal the DorrilixFormulaTrackSettings defaults (Sunny, Noon,
        /// Balanced), so a theme left untouched agrees with a fresh settings object on these
        /// fields.
        /// </summary>
        [Header("Presets")]
        public DorrilixWeatherType weather = DorrilixWeatherType.Sunny;
        public DorrilixTimeOfDay timeOfDay = DorrilixTimeOfDay.Noon;
        public DorrilixOptimizationTarget optimizationTarget = DorrilixOptimizationTarget.Balanced;
    }
}
