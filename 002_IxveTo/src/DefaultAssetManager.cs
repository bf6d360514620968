/*
 * Persistent singleton that writes fixed default car, driver and track choices into
 * GameSessionManager, loads the default track scene, and builds bundle and Resources paths. Free
 * Play sets the car, driver and track, while Practice sets only the car and driver.
 * AssetBundleExists builds a lower-cased file name from the cleaned identifier, the category tag,
 * an optional quality suffix and a tournament ID, then checks it under
 * basePath/GameAssets/<subfolder>. Each session-writing method needs GameSessionManager.Instance
 * to exist first, or it logs an error and does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Manager class for handling default assets (car, driver, track)
/// </summary>
public class DefaultAssetManager : MonoBehaviour
{
    [Header("Default Asset Paths")]
    private const string DEFAULT_RESOURCES_PATH = "Defaults";
    
    // Hardcoded track scene for default/fallback 
    private const string DEFAULT_TRACK_SCENE = "spacircuit";

    [Header("Default Asset IDs")]
    public const string DEFAULT_CAR_ID = "Core_F1-75_Car";
    public const string DEFAULT_CAR_TEXTURE_ID = "F1-75-V 0.1";
    public const string DEFAULT_DRIVER_ID = "Core_Lando_White_Driver";
    public const string DEFAULT_DRIVER_TEXTURE_ID = "Lando White";
    /// <summary>
    /// The track ID is the scene name itself, so the same string serves as the selection ID and as
    /// the argument to SceneManager.LoadScene.
    /// </summary>
    public const string DEFAULT_TRACK_ID = DEFAULT_TRACK_SCENE; // Default track scene name
    public bool LoadDefalutAsset;
    [Header("Hot Lab Settings")]
    public bool useDefaultTexturesForHotLab = false;
    /// <summary>
    /// All default car texture folder IDs.
    /// </summary>
    public readonly string[] DEFAULT_HOT_LAP_CAR_TEXTURE_IDS = new string[]
    {
        "F1-75-V 0.1"
    };
    
    // Singleton instance
    public static DefaultAssetManager Instance { get; private set; }

    /// <summary>
    /// The first instance claims Instance and survives scene loads. Any later copy destroys its own
    /// GameObject, and the return stops it from overwriting Instance.
    /// </summary>
    void Awake()
    {
        // Singleton pattern
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Load default assets for Free Play mode
    /// </summary>
    public void LoadDefaultAssetsForFreePlay()
    {
        Debug.Log("🔄 [DefaultAssetManager] Loading default assets for Free Play...");
        
        if (GameSessionManager.Instance == null)
        {
            Debug.LogError("❌ [DefaultAssetManager] GameSessionManager is null!");
            return;
        }

        GameSessionManager.Instance.selectedCarID = DEFAULT_CAR_ID;
        GameSessionManager.Instance.selectedCarName = "F1-75";
        GameSessionManager.Instance.selectedCarDescription = "Default Formula 1 Car";
        
        GameSessionManager.Instance.selectedDriverID = DEFAULT_DRIVER_ID;
        // The driver name field receives the driver texture ID constant rather than a separate
        // display name.
        GameSessionManager.Instance.selectedDriverName = DEFAULT_DRIVER_TEXTURE_ID;
        GameSessionManager.Instance.selectedDriverDescription = "Default Driver";
        
    
        
        // Only Free Play writes the track. Practice leaves GameSessionManager.track unchanged.
        GameSessionManager.Instance.track = DEFAULT_TRACK_SCENE;
        
        Debug.Log($"✅ [DefaultAssetManager] Defaults set - Car: {DEFAULT_CAR_ID}, Driver: {DEFAULT_DRIVER_ID}, Track: {DEFAULT_TRACK_SCENE}");
    }

    /// <summary>
    /// Load default assets for Practice mode
    /// </summary>
    public void LoadDefaultAssetsForPractice()
    {
        Debug.Log("🔄 [DefaultAssetManager] Loading default assets for Practice...");
        
        if (GameSessionManager.Instance == null)
        {
            Debug.LogError("❌ [DefaultAssetManager] GameSessionManager is null!");
            return;
        }

        GameSessionManager.Instance.selectedCarID = DEFAULT_CAR_ID;
        GameSessionManager.Instance.selectedCarName = "F1-75";
        GameSessionManager.Instance.selectedCarDescription = "Default Formula 1 Car";
        
        GameSessionManager.Instance.selectedDriverID = DEFAULT_DRIVER_ID;
        GameSessionManager.Instance.selectedDriverName = DEFAULT_DRIVER_TEXTURE_ID;
        GameSessionManager.Instance.selectedDriverDescription = "Default Driver";
        
        Debug.Log($"✅ [DefaultAssetManager] Practice defaults set - Car: {DEFAULT_CAR_ID}, Driver: {DEFAULT_DRIVER_ID}");
    }

    /// <summary>
    /// Check if default track scene exists in build settings
    /// </summary>
    public bool DefaultTrackSceneExists()
    {
        // CanStreamedLevelBeLoaded reports whether Unity can load the scene by name, for example
        // from build settings. It does not load anything.
        return Application.CanStreamedLevelBeLoaded(DEFAULT_TRACK_SCENE);
    }

    /// <summary>
    /// Load the default track scene
    /// </summary>
    public void LoadDefaultTrackScene()
    {
        // Evict dashboard-only images before scene switch.
        if (DashBoardUIScript.Instance != null)
        {
            // Eviction runs before LoadScene replaces the current scene.
            DashBoardUIScript.Instance.EvictDashboardOnlyImages();
        }

        Debug.Log($"🎬 [DefaultAssetManager] Loading default track scene: {DEFAULT_TRACK_SCENE}");
        
        string sceneName = DEFAULT_TRACK_SCENE;
        
        if (Application.CanStreamedLevelBeLoaded(sceneName))
        {
            Debug.Log($"✅ [DefaultAssetManager] Loading scene: {sceneName}");
            SceneManager.LoadScene(sceneName);
        }
        else
        {
            Debug.LogError($"❌ [DefaultAssetManager] Scene '{sceneName}' not found in build settings!");
            // Fallback
            SceneManager.LoadScene(DEFAULT_TRACK_SCENE);
        }
    }

    /// <summary>
    /// Check if asset bundle exists for given identifier
    /// </summary>
    public bool AssetBundleExists(string identifier, int catID, string tournamentID = "")
    {
        // basePath comes from GameSessionManager, so without it the method reports that no bundle
        // exists.
        if (GameSessionManager.Instance == null) return false;

        try
        {
            string cleanName = GetCleanName(identifier);
            string subfolder = GetSubfolderName(catID);
            string categoryTag = GetCategoryTag(catID);
            // Only cars and car textures get the device quality suffix. Every other category uses
            // the bare name.
            string qualitySuffix = (catID == DatabaseManager.CAT_ID_CARS || catID == DatabaseManager.CAT_ID_TEXTURES) ? GetQualitySuffix() : "";
            // For a driver with identifier "Red_high", the name becomes "red_driver". With
            // tournamentID "T1", it becomes "red_driver_T1", because the tournament part is
            // appended after lower-casing and keeps its case.
            string bundleFileName = $"{cleanName}_{categoryTag}{qualitySuffix}".ToLower();

           if (!string.IsNullOrEmpty(tournamentID))
                bundleFileName += $"_{tournamentID}";

            // An unrecognised catID gives an empty subfolder and tag. Path.Combine skips the empty
            // segment, so the check becomes basePath/GameAssets/<name>_.
            bool exists = System.IO.File.Exists(System.IO.Path.Combine(GameSessionManager.Instance.basePath, "GameAssets", subfolder, bundleFileName));
            
            return exists;
        }
        catch (System.Exception e)
        {
            // Any exception while building the path or checking the file is logged and reported as
            // a missing bundle.
            Debug.LogError($"❌ [DefaultAssetManager] Error checking asset bundle: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Helper methods for asset naming
    /// </summary>
    private string GetCleanName(string identifier)
    {
        // Each listed token is removed wherever it occurs, in the order shown, and the result is
        // trimmed. For example, "Blue-V 0.2_med" becomes "Blue", and null or empty input gives "".
        if (string.IsNullOrEmpty(identifier)) return "";
        // Simple cleanup - remove common suffixes
        return identifier.Replace("_low", "").Replace("_med", "").Replace("_high", "")
                        .Replace("-V 0.1", "").Replace("-V 0.2", "").Replace("-V 0.3", "")
                        .Replace("-V 0.4", "").Replace("-V 0.5", "").Trim();
    }

    /// <summary>
    /// Maps each category to its folder under GameAssets. Unknown IDs give "".
    /// </summary>
    private string GetSubfolderName(int catID) => catID switch
    {
        DatabaseManager.CAT_ID_CARS => "Cars",
        DatabaseManager.CAT_ID_TEXTURES => "Textures",
        DatabaseManager.CAT_ID_DRIVERS => "Drivers",
        DatabaseManager.CAT_ID_DRIVER_TEXTURES => "DriverTextures",
        DatabaseManager.CAT_ID_TRACKS => "Tracks",
        DatabaseManager.CAT_ID_TRACK_TEXTURES => "TrackTextures",
        DatabaseManager.CAT_ID_TRACK_SCENES => "TrackScenes",
        _ => ""
    };

    /// <summary>
    /// The three texture categories share the tag "texture", so their bundles differ only by
    /// subfolder.
    /// </summary>
    private string GetCategoryTag(int catID) => catID switch
    {
        DatabaseManager.CAT_ID_CARS => "car",
        DatabaseManager.CAT_ID_TEXTURES => "texture",
        DatabaseManager.CAT_ID_DRIVERS => "driver",
        DatabaseManager.CAT_ID_DRIVER_TEXTURES => "texture",
        DatabaseManager.CAT_ID_TRACKS => "track",
        DatabaseManager.CAT_ID_TRACK_TEXTURES => "texture",
        DatabaseManager.CAT_ID_TRACK_SCENES => "scn",
        _ => ""
    };

    private string GetQualitySuffix()
    {
        return DeviceQualityAdvisor.GetBundleSuffix();
    }

    /// <summary>
    /// Get resource paths for default assets
    /// </summary>
    public string GetDefaultCarResourcePath(string polyFolder)
    {
        // With polyFolder "P", this yields Cars/<car ID>/P/<car ID>/Game_Car, with the car ID
        // appearing twice.
        return $"Cars/{DEFAULT_CAR_ID}/{polyFolder}/{DEFAULT_CAR_ID}/Game_Car";
    }

    /// <summary>
    /// With polyFolder "P" and the default texture ID, this yields
    /// Cars/&lt;id&gt;/P/&lt;id&gt;_Texture/Textures. Passing another textureID changes both
    /// occurrences.
    /// </summary>
    public string GetDefaultCarTextureResourcePath(string polyFolder, string textureID = DEFAULT_CAR_TEXTURE_ID)
    {
        return $"Cars/{textureID}/{polyFolder}/{textureID}_Texture/Textures";
    }

    public string GetDefaultDriverResourcePath()
    {
        return $"Drivers/{DEFAULT_DRIVER_ID}/Textures";
    }
}
