/*
 * Frees bundle memory each time its object is enabled. After waiting one frame, it unloads every
 * loaded bundle through DatabaseManager, empties the Photon prefab pool and drops the cached track
 * texture bundle, so nothing keeps pointing at unloaded assets. It can then also unload unused
 * assets and force a garbage collection.
 */
using System;
using UnityEngine;
using System.Collections;

[DefaultExecutionOrder(-1000)]
public class UnloadAssetBundlesOnEnable : MonoBehaviour
{
    [SerializeField]
    private bool unloadUnusedAssets = true;
    [SerializeField]
    private bool collectGarbage = true;
    [SerializeField]
    private bool unloadAllLoadedObjects = false;

    private void OnEnable()
    {
        GameSessionManager.Instance.isLoadingTextOn = false;
        if (DatabaseManager.Instance == null)
        {
            Debug.LogWarning("[UnloadAssetBundlesOnEnable] DatabaseManager.Instance is null. Skipping AssetBundle unload.");
            return;
        }

        StartCoroutine(UnloadAfterFrame());
    }

    private IEnumerator UnloadAfterFrame()
    {
        // Wait one frame before unloading.
        yield return null;

        Debug.Log("[UnloadAssetBundlesOnEnable] Screen enabled. Unloading loaded AssetBundles.");
        // The flag picks whether objects already loaded from the bundles are destroyed too; it
        // defaults to false, which leaves them alive.
        DatabaseManager.Instance.UnloadAllLoadedAssetBundles(unloadAllLoadedObjects);

        // Clear Photon Prefab Cache
        if (BundlePrefabPool.Instance != null)
        {
            BundlePrefabPool.Instance.ClearPool();
        }

        // Nullify the reference to the old, destroyed bundle
        // so the next button click doesn't try to use the dead version.
        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.currentTrackTextureBundle = null;
        }

        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.SweepDestroyedImageReferences();
        }

        if (unloadUnusedAssets)
        {
            // Yielding on the operation waits until unused assets are actually released, so the
            // collection below runs afterwards.
            yield return Resources.UnloadUnusedAssets();
        }

        if (collectGarbage)
        {
            GC.Collect();
        }
    }
}
