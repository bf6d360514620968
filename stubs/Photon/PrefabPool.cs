// Stands in for Photon PUN 2's IPunPrefabPool and DefaultPool (Photon.Pun): where PhotonNetwork.Instantiate gets
// its objects. The default pool loads the prefab with Resources.Load and clones it inactive; PhotonNetwork sets up
// the views and then activates it.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    public class DefaultPool : IPunPrefabPool
    {
        readonly Dictionary<string, GameObject> resourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!resourceCache.TryGetValue(prefabId, out GameObject prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null)
                {
                    Debug.LogError($"DefaultPool failed to load \"{prefabId}\". Make sure it's in a \"Resources\" folder.");
                    return null;
                }
                resourceCache[prefabId] = prefab;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject instance = Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }
}
