/*
 * Replaces materials on a car's configured renderer slots with textured or tinted instances built
 * from an asset bundle, a Resources folder or a supplied texture array, and keeps the
 * shadow-casting mode of the child mesh renderers in step with the quality level and bot status.
 * Each loader resolves an asset name from the slot's part name and the car prefix, builds a new
 * material and passes it to AssignOwnedMaterial, which writes it into sharedMaterials and records
 * it so it can be destroyed later. The loaders return early when GameSessionManager disables
 * dynamic assignment, and the batch loaders also return early in practice mode with default
 * assets. Update reapplies shadow casting only after the quality level or opponent status changes.
 */
using System.Collections.Generic;
using IxveTo;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// One inspector-configured target: which renderer and material index get a new material, and
/// whether it carries a texture or a flat tint.
/// </summary>
[System.Serializable]
public class CarTextureSlot
{
    public string partName;       // Display name of the part (e.g., "Front Light L")
    public SlotType type;         // Color or Texture
    public Renderer targetRenderer; // Where to apply the material
    /// <summary>
    /// Must lie within the renderer's sharedMaterials length, or AssignOwnedMaterial destroys the
    /// new material and leaves the renderer unchanged.
    /// </summary>
    public int materialIndex = 0;  // Slot index in that renderer

    [Header("Texture Settings")]
    [Tooltip("Only used if type is Texture")]
    public string textureNameInBundle;

    [Header("Color Settings")]
    [Tooltip("Only used if type is Color")]
    public Color tintColor = Color.white;
}

public class CarSkinHolder : MonoBehaviour
{
    public List<CarTextureSlot> textureSlots = new List<CarTextureSlot>();

    /// <summary>
    /// IDs are looked up once; each pair covers the URP Lit name and the legacy name for the same
    /// texture or color.
    /// </summary>
    private static readonly int MainTexID = Shader.PropertyToID("_MainTex");
    private static readonly int BaseMapID = Shader.PropertyToID("_BaseMap");
    private static readonly int ColorID = Shader.PropertyToID("_Color");
    private static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");

    private MaterialPropertyBlock _propBlock;
    /// <summary>
    /// Materials this component instantiated; only these are destroyed, either when displaced from
    /// a slot or in OnDestroy, so materials it did not create are left alone.
    /// </summary>
    private readonly List<Material> _ownedMaterials = new List<Material>(16);
    /// <summary>
    /// Starts at -1 to match no quality level; _hasShadowState also keeps Update from skipping
    /// before the first apply.
    /// </summary>
    private int _lastAppliedShadowQualityLevel = -1;
    private List<Renderer> _meshRenderersForShadowOverride;
    private bool _lastOpponent;
    private bool _hasShadowState;
    private Car_Position _carPosition;

    private void Awake()
    {
        _carPosition = GetComponent<Car_Position>();
        _meshRenderersForShadowOverride = new List<Renderer>();
        // Passing true includes inactive children, so parts enabled later still get the shadow
        // mode; the list is built once, so renderers added after Awake are not covered.
        _meshRenderersForShadowOverride.AddRange(GetComponentsInChildren<MeshRenderer>(true));
        _meshRenderersForShadowOverride.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>(true));
        // Sets a baseline here so the change check in Update has recorded values from the first
        // frame.
        ApplyCarShadowCasting();
    }

    private void Update()
    {
        int currentQuality = QualitySettings.GetQualityLevel();
        bool isOpponent = IsOpponentCar();
        // Skips the renderer loop unless something changed; for example, switching quality from 2
        // to 0 fails the comparison, triggers one reapply, and then the cached values match again.
        if (_hasShadowState && currentQuality == _lastAppliedShadowQualityLevel && isOpponent == _lastOpponent)
            return;
        ApplyCarShadowCasting();
    }

    private void OnDestroy()
    {
        // Only destroy materials we instantiated ourselves.
        DestroyOwnedMaterials();
    }

    /// <summary>
    /// The quality level and opponent flag are recorded before the loop so Update compares against
    /// the values this mode was chosen from.
    /// </summary>
    private void ApplyCarShadowCasting()
    {
        _lastAppliedShadowQualityLevel = QualitySettings.GetQualityLevel();
        _lastOpponent = IsOpponentCar();
        _hasShadowState = true;
        var mode = DeviceQualityAdvisor.GetCarShadowCasting(_lastOpponent);
        for (var i = 0; i < _meshRenderersForShadowOverride.Count; i++)
        {
            var r = _meshRenderersForShadowOverride[i];
            // Renderers destroyed since Awake compare equal to null and are skipped.
            if (r == null) continue;
            r.shadowCastingMode = mode;
        }
    }

    /// <summary>
    /// Prefers the isBot flag from Car_Position; without that component, the presence of a Car_AI
    /// component marks the car as an opponent.
    /// </summary>
    private bool IsOpponentCar()
    {
        if (_carPosition != null)
            return _carPosition.isBot;
        return GetComponent<Car_AI>() != null;
    }
    private void DestroyOwnedMaterials()
    {
        for (int i = 0; i < _ownedMaterials.Count; i++)
        {
            if (_ownedMaterials[i] != null)
                Object.Destroy(_ownedMaterials[i]);
        }
        // Clearing after destroying means a second call does nothing.
        _ownedMaterials.Clear();
    }

    /// <summary>
    /// Takes ownership of newMat on every path: it is either placed in the slot and tracked, or
    /// destroyed when the index is out of range.
    /// </summary>
    private void AssignOwnedMaterial(CarTextureSlot slot, Material newMat)
    {
        // Read sharedMaterials, write back, then register. The displaced material is
        // destroyed after the swap only if it was instantiated by us.
        Material[] sharedArray = slot.targetRenderer.sharedMaterials;
        if (slot.materialIndex < 0 || slot.materialIndex >= sharedArray.Length)
        {
            Object.Destroy(newMat);
            return;
        }
        Material existing = sharedArray[slot.materialIndex];
        sharedArray[slot.materialIndex] = newMat;
        slot.targetRenderer.sharedMaterials = sharedArray;
        _ownedMaterials.Add(newMat);
        // Replacing a slot twice destroys the first instance: a bundle pass followed by a
        // Resources pass finds the bundle material in _ownedMaterials and destroys it, while a
        // prefab material not in the list is kept.
        if (existing != null && existing != newMat)
        {
            int idx = _ownedMaterials.IndexOf(existing);
            if (idx >= 0)
            {
                _ownedMaterials.RemoveAt(idx);
                Object.Destroy(existing);
            }
        }
    }

    /// <summary>
    /// Builds one material per slot that has a renderer; the bundle must hold a Material and, for
    /// Texture slots, a Texture2D under the same resolved name.
    /// </summary>
    public void ApplyTexturesFromBundle(AssetBundle bundle, string carPrefix)
    {
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        // For practice mode, check if we should load default assets
        if (GameSessionManager.Instance != null &&
            GameSessionManager.Instance.currentGameMode == GameMode.Practice &&
            DefaultAssetManager.Instance != null &&
            DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.Log("[CarSkin] Practice mode with default assets enabled - skipping dynamic texture assignment.");
            return;
        }

        // Looked up once per call; when found, it replaces the shader on the copied bundle
        // material and is the only source for a fresh material when the bundle has none.
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");

        foreach (var part in textureSlots)
        {
            if (part.targetRenderer == null) continue;

            string partName = part.partName;
            string assetName;

            // Brand and Steering parts use their name without the carPrefix

            if (partName.Contains("Brand") || partName.Contains("Steering"))
            {
                assetName = partName;
            }
            else
            {
                assetName = carPrefix + "_" + partName;
            }

            Debug.Log("Asset Name : " + assetName);

            Material prefabMat = bundle.LoadAsset<Material>(assetName);
            Material mat = null;

            if (prefabMat != null)
            {
                // Instantiate a unique material for the asset when possible.
                mat = new Material(prefabMat);
                if (shader != null)
                {
                    mat.shader = shader;
                }
            }
            else
            {
                // Fall back to a fresh material with the Lit shader.
                if (shader != null)
                {
                    mat = new Material(shader);
                }
                else
                {
                    Debug.LogError("[CarSkin] Bundle material '" + assetName + "' and fallback Lit shader are both unavailable. Skipping slot '" + part.partName + "'.");
                    continue;
                }
            }

            // Steering parts render double-sided.
            if (part.partName.Contains("Steering")) mat.SetFloat("_Cull", 0);

            // --- Apply texture/color once, after instantiation. ---
            if (part.type == SlotType.Texture)
            {
                Texture2D tex = bundle.LoadAsset<Texture2D>(assetName);
                // If the texture is missing, the copied material keeps its own maps and colors.
                if (tex != null)
                {
                    mat.SetTexture(BaseMapID, tex);   // URP/Lit
                    mat.SetTexture(MainTexID, tex);   // Standard/Legacy

                    // --- white the tint multiplier. ---
                    mat.SetColor(BaseColorID, Color.white); // URP
                    mat.SetColor(ColorID, Color.white);     // Legacy
                }
            }
            else if (part.type == SlotType.Color)
            {
                mat.SetColor(BaseColorID, part.tintColor);
                mat.SetColor(ColorID, part.tintColor);
                // Clearing the maps shows the tint as a flat color instead of tinting a copied
                // texture.
                mat.SetTexture(BaseMapID, null);
                mat.SetTexture(MainTexID, null);
            }

            // Assign through sharedMaterials on every path; track owned materials for cleanup.
            AssignOwnedMaterial(part, mat);


        }
    }


    /// <summary>
    /// Loads Texture slots from Resources under basePath, and Color slots keep their current
    /// material; an empty basePath returns before any slot is touched.
    /// </summary>
    public void ApplyTexturesFromResourcesFolder(string basePath, string carPrefix)
    {
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        // For practice mode, check if we should load default assets
        if (GameSessionManager.Instance != null &&
            GameSessionManager.Instance.currentGameMode == GameMode.Practice &&
            DefaultAssetManager.Instance != null &&
            DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.Log("[CarSkin] Practice mode with default assets enabled - skipping dynamic texture assignment.");
            return;
        }

        if (string.IsNullOrEmpty(basePath))
        {
            return;
        }

        foreach (var slot in textureSlots)
        {
            // Only handle texture types here
            if (slot.type != SlotType.Texture) continue;

            string partName = slot.partName;
            string texName;

            // Brand and Steering parts use their name without the carPrefix
            if (partName.Contains("Brand") || partName.Contains("Steering"))
            {
                texName = partName;
            }
            else
            {
                texName = carPrefix + "_" + partName;
            }

            // For example, basePath "Skins" gives the Resources path "Skins/Car01_Front Light L".
            string path = basePath + "/" + texName;
            Texture2D tex = Resources.Load<Texture2D>(path);

            if (tex != null)
            {
                ApplyFromResource(slot, tex);
                Debug.Log("🎨 Applied " + texName);
            }
            else
            {
                Debug.LogWarning("⚠️ Texture not found: " + path);
            }
        }
    }

    /// <summary>
    /// Resolves names the same way as the other loaders but matches them against the names in the
    /// given array; only Texture slots are processed, and names with no match are logged and
    /// skipped.
    /// </summary>
    public void ApplyTexturesFromResources(Texture2D[] textures, string carPrefix)
    {
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        // For practice mode, check if we should load default assets
        if (GameSessionManager.Instance != null &&
            GameSessionManager.Instance.currentGameMode == GameMode.Practice &&
            DefaultAssetManager.Instance != null &&
            DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.Log("[CarSkin] Practice mode with default assets enabled - skipping dynamic texture assignment.");
            return;
        }

        foreach (var slot in textureSlots)
        {
            // Only handle texture types here
            if (slot.type != SlotType.Texture) continue;

            string partName = slot.partName;
            string texName;

            // Brand and Steering parts use their name without the carPrefix
            if (partName.Contains("Brand") || partName.Contains("Steering"))
            {
                texName = partName;
            }
            else
            {
                texName = carPrefix + "_" + partName;
            }

            // Search the provided array for a texture matching the generated name
            Texture2D tex = System.Array.Find(textures, t => t.name == texName);

            if (tex != null)
            {
                ApplyFromResource(slot, tex);
                Debug.Log("🎨 Applied " + texName);
            }
            else
            {
                Debug.LogWarning("⚠️ Texture not found: " + texName);
            }
        }
    }

    /// <summary>
    /// Always builds a fresh URP Lit material rather than copying the current one, so settings on
    /// the existing material are not carried over; it checks only the dynamic-assignment flag, not
    /// the practice-mode default-asset flag.
    /// </summary>
    public void ApplyFromResource(CarTextureSlot slot, Texture2D tex)
    {
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        if (slot.targetRenderer == null) return;

        Shader shader = Shader.Find("Universal Render Pipeline/Lit");

        if (shader == null)
        {
            Debug.LogError("[CarSkin] Lit shader not found. Skipping material update for slot '" + slot.partName + "' to avoid a shaderless (pink) material.");
            return;
        }

        // Create the replacement material first so the renderer always has a valid Unity-managed object.
        Material replacement = new Material(shader);

        if (slot.partName.Contains("Steering")) replacement.SetFloat("_Cull", 0);

        // Apply texture or color to the new material instance.
        if (slot.type == SlotType.Texture && tex != null)
        {
            replacement.SetTexture("_BaseMap", tex); // URP main texture slot
            replacement.SetTexture("_MainTex", tex); // fallback for legacy / custom shaders

            // --- white the tint multiplier. ---
            replacement.SetColor("_BaseColor", Color.white); // URP
            replacement.SetColor("_Color", Color.white);     // legacy
        }
        else if (slot.type == SlotType.Color)
        {
            replacement.SetColor("_BaseColor", slot.tintColor);
            replacement.SetColor("_Color", slot.tintColor);
        }

        // The slot's previous material is destroyed only if an earlier call created it.
        AssignOwnedMaterial(slot, replacement);
    }

}
