/// <summary>
/// Category ids of the bundles the free-play track screen checks and loads, named for what that
/// screen does with them; the ids are the ones DatabaseManager keeps. A track loads as three
/// bundles, in the order GameSessionManager.StartTrackLoad takes them: PHYSICS its textures,
/// GRAPHICS its model and TRACK the bundle that holds the scene.
/// </summary>
public static class AssetTypeIndex
{
    public const int CAR = DatabaseManager.CAT_ID_CARS;
    public const int DRIVER = DatabaseManager.CAT_ID_DRIVERS;
    public const int PHYSICS = DatabaseManager.CAT_ID_TRACK_TEXTURES;
    public const int GRAPHICS = DatabaseManager.CAT_ID_TRACKS;
    public const int TRACK = DatabaseManager.CAT_ID_TRACK_SCENES;
}
