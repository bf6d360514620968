/*
 * Loads a track preview texture and shows it as the sprite of the Image on the same object. Start
 * first derives a bundle name from the session's track, then starts a coroutine. After waiting a
 * frame, the coroutine reads the texture either from Resources or from an already loaded asset
 * bundle, depending on the session's asset-bundle mode. Both paths end in ApplyToImage. When the
 * texture or bundle can't be found, the Image is left unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RacingAds
{
    // Important: This script must be on the UI Image itself
    [RequireComponent(typeof(Image))]
    public class TrackImageDownloader : MonoBehaviour
    {
        [Header("Texture Source")]
        [Tooltip("Exact Filename inside the Bundle (e.g. 'map_preview')")]
        public string textureNameInBundle;

        [Tooltip("Path inside Resources (e.g. 'Tracks/Spa/Previews/map')")]
        public string texturePathInResources;

        [Header("Settings")]
        public bool setNativeSize; // Optional: usually turn off if using Image Type 'Sliced'

        private Image uiImage;
        /// <summary>
        /// This is set by InitializeTrackPath in Start before the coroutine reads it.
        /// </summary>
        private string targetBundleName;
        private const string bundleSuffix = "_texture";

        void Awake()
        {
            // Cache the Image component on this UI element
            uiImage = GetComponent<Image>();
        }

        void Start()
        {
            InitializeTrackPath();
            StartCoroutine(LoadTextureRoutine());
        }

        void InitializeTrackPath()
        {
            if (GameSessionManager.Instance != null && !string.IsNullOrEmpty(GameSessionManager.Instance.track))
            {
                string track = GameSessionManager.Instance.track;

                // Both names resolve to the same bundle, and the comparison ignores case.
                if (track.Equals("F_Track_1", System.StringComparison.OrdinalIgnoreCase) ||
                    track.Equals("Spa Circuit", System.StringComparison.OrdinalIgnoreCase))
                {
                    track = "spacircuit";
                }

                // For example, "Spa Circuit" becomes "spacircuit" and then "spacircuit_texture",
                // while "Monza Park" would become "monza_park_texture".
                string safeName = track.ToLower().Trim().Replace(" ", "_");
                targetBundleName = safeName + bundleSuffix;
            }
            else
            {
                // This fixed name is used when there is no session or its track is null or empty.
                targetBundleName = "default_track_texture";
            }
        }

        IEnumerator LoadTextureRoutine()
        {
            // This defers loading by one frame, so it begins only after Start has returned.
            yield return null;

            // --- OFFLINE MODE ---
            if (GameSessionManager.Instance == null || GameSessionManager.Instance.isAssetBundleMode == false)
            {
                Debug.Log("texturePathInResources" + texturePathInResources);
                if (!string.IsNullOrEmpty(texturePathInResources))
                {
                    ResourceRequest request = Resources.LoadAsync<Texture2D>(texturePathInResources);
                    yield return request;
                    Debug.Log("APPLYTExture");

                    // When no asset exists at that path, nothing is applied.
                    if (request.asset != null)
                    {
                        Debug.Log("APPLYTExture");
                        ApplyToImage(request.asset as Texture2D);
                    }
                }
            }
            // --- DLC MODE ---
            else
            {
                AssetBundle foundBundle = null;
                // Only bundles that are already loaded are searched; this routine never loads a
                // bundle itself. An exact name match is required.
                foreach (AssetBundle loadedBundle in AssetBundle.GetAllLoadedAssetBundles())
                {
                    if (loadedBundle.name == targetBundleName)
                    {
                        foundBundle = loadedBundle;
                        break;
                    }
                }

                // When no bundle matches, the routine ends silently.
                if (foundBundle != null && !string.IsNullOrEmpty(textureNameInBundle))
                {
                    string correctKey = "";
                    string[] allKeys = foundBundle.GetAllAssetNames();

                    foreach (string key in allKeys)
                    {
                        // Keys are full asset paths, so a substring match is used and the first
                        // key containing the lowered name wins. For example, "map" would also
                        // match "minimap.png".
                        if (key.Contains(textureNameInBundle.ToLower()))
                        {
                            correctKey = key;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(correctKey))
                    {
                        AssetBundleRequest assetReq = foundBundle.LoadAssetAsync<Texture2D>(correctKey);
                        yield return assetReq;

                        if (assetReq.asset != null)
                        {
                            ApplyToImage(assetReq.asset as Texture2D);
                        }
                    }
                    else
                    {
                        // The warning lists every key in the bundle to help find the right
                        // textureNameInBundle.
                        Debug.LogWarning($"[TrackImage] Texture {textureNameInBundle} not found in {foundBundle.name}. Available assets: {string.Join(", ", allKeys)}");
                    }
                }
            }
        }

        void ApplyToImage(Texture2D tex)
        {
            Debug.Log("APPLY@@");
            // The "as" cast yields null when the loaded asset isn't a Texture2D, so that case also
            // exits here.
            if (tex == null || uiImage == null) return;

            // Create the Sprite
            Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            // Apply to UI Image
            uiImage.sprite = sp;

            if (setNativeSize)
            {
                // This resizes the Image to the sprite's pixel dimensions.
                uiImage.SetNativeSize();
            }
        }
    }
}
