using UnityEngine;

/// <summary>
/// The local store of the player's profile details: the latest details are kept in PlayerPrefs,
/// so they outlive the session like the device's database does.
/// </summary>
public class PlayerDetailDexieDB
{
    public static PlayerDetailDexieDB Instance { get; } = new PlayerDetailDexieDB();

    private const string PlayerDetailKey = "PlayerDetail";

    /// <summary>Stores details, keeping the stored value of any field that details leaves null.</summary>
    public void AddPlayerDetailData(PlayerDetailModel details)
    {
        if (details == null) return;

        PlayerDetailModel stored = null;
        string json = PlayerPrefs.GetString(PlayerDetailKey, "");
        if (!string.IsNullOrEmpty(json)) stored = JsonUtility.FromJson<PlayerDetailModel>(json);
        if (stored == null) stored = new PlayerDetailModel();

        if (details.Username != null) stored.Username = details.Username;
        if (details.UserGender != null) stored.UserGender = details.UserGender;
        if (details.PlayerPHandle != null) stored.PlayerPHandle = details.PlayerPHandle;

        PlayerPrefs.SetString(PlayerDetailKey, JsonUtility.ToJson(stored));
        PlayerPrefs.Save();
    }
}
