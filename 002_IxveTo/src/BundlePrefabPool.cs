/*
 * Keeps a map from prefab names to prefab assets and installs itself as Photon's prefab pool, so
 * network instantiation by prefab id is served from that map. Callers must register a prefab with
 * RegisterPrefab before a spawn asks for that id. ClearPool empties the map when bundles are
 * unloaded. The first instance to wake owns both the singleton and the Photon hook, and later
 * copies destroy themselves.
 */
using Photon.Pun;
using System.Collections.Generic;
using System;
using UnityEngine;
using Photon.Realtime;
using Newtonsoft.Json;

public class BundlePrefabPool : MonoBehaviour, IPunPrefabPool
{
    private const string TAG = "[Pool]";

    /// <summary>
    /// Keyed by the prefab id Photon passes to Instantiate; an entry stays until ClearPool runs.
    /// </summary>
    public Dictionary<string, GameObject> pool = new Dictionary<string, GameObject>();

    /// <summary>
    /// Mirror of the pool for viewing in the Inspector, since a Dictionary is not serialized;
    /// RegisterPrefab and ClearPool keep both in step.
    /// </summary>
    [Header("--- DEBUG: Live Pool Contents ---")]
    public List<PoolEntry> DEBUG_PoolContent = new List<PoolEntry>();

    [Serializable]
    public struct PoolEntry
    {
        public string CarName;
        public GameObject Prefab;
    }

    public bool isLocallySpawningMyOwnCar = false;

    public static BundlePrefabPool Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // From here on, Photon sends its network instantiate and destroy calls to this
            // component.
            PhotonNetwork.PrefabPool = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        ClearPool();
        // Only detach from Photon if no other pool has replaced this one.
        if (PhotonNetwork.PrefabPool == this)
        {
            PhotonNetwork.PrefabPool = null;
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void RegisterPrefab(string prefabName, GameObject prefabAsset)
    {
        if (string.IsNullOrEmpty(prefabName) || prefabAsset == null) return;

        // A duplicate name is ignored, so registering again never swaps in a newer prefab; call
        // ClearPool first to replace one.
        if (!pool.ContainsKey(prefabName))
        {
            pool[prefabName] = prefabAsset;
            DEBUG_PoolContent.Add(new PoolEntry { CarName = prefabName, Prefab = prefabAsset });
            Debug.Log($"{TAG} Registered: {prefabName}");
        }
    }

    public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
    {
        if (pool.TryGetValue(prefabId, out GameObject prefab))
        {
            // Clones the registered prefab at the given position and rotation.
            return Instantiate(prefab, position, rotation);
        }

        // Returns null when the id was never registered or the pool was cleared since.
        Debug.LogError($"{TAG} ❌ '{prefabId}' not found in Pool!");
        return null;
    }

    public void ClearPool()
    {
        Debug.Log($"{TAG} 🧹 Clearing {pool.Count} prefabs from memory.");
        pool.Clear();
        DEBUG_PoolContent.Clear();
    }

    public void Destroy(GameObject gameObject)
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    // --- Helper to fetch My Own Name ---
    private string GetMyHeroName()
    {
        try
        {
            List<GameData.ParticipantData> participants = GameData.Instance?.getParticipantDetails?.data?.participants;
            string myId = GameSessionManager.Instance?.userID;

            if (participants != null && !string.IsNullOrEmpty(myId))
            {
                var myData = participants.Find(x => x.player_id == myId);
                if (myData != null && myData.selected_car != null)
                {
                    // Builds "Game_" plus the car name, so car_name "X" gives "Game_X"; if no
                    // participant matches the user id, "Unknown_Hero_Car" is returned.
                    return "Game_" + myData.selected_car.car_name;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"{TAG} Error fetching hero name: " + ex.Message);
        }
        return "Unknown_Hero_Car";
    }

    public bool HasPrefab(string name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        return pool.ContainsKey(name);
    }
}
