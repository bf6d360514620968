/*
 * Declares a serializable slot that pairs a renderer and material index with a Resources path and
 * a bundle filename for an ad texture. It also declares an empty manager component.
 */
using UnityEngine;

namespace RacingAds
{
    [System.Serializable]
    public class AdTextureSlot
    {
        [Tooltip("The MeshRenderer or Object containing the ad surface")]
        public Renderer targetRenderer;

        [Tooltip("If the object has multiple materials, which index is the ad? (Usually 0)")]
        public int materialIndex = 0;

        [Tooltip("Path inside Resources (Offline Mode)")]
        public string texturePathFromResource;

        [Tooltip("Exact Filename inside the Bundle (e.g. 'ads_cocacola.png')")]
        public string texturePathFromAssetBundle;
    }
    public class DynamicAdsManager : MonoBehaviour
    {

    }
}
