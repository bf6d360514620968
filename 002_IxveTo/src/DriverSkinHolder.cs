/*
 * Retextures a driver model's parts at runtime. Each DriverTextureSlot pairs a part with a
 * renderer and a mode. ApplyFromBundle and ApplyFromResources walk the slots, build texture names
 * from the driver name and part, and load a Texture2D from an AssetBundle or from Resources. They
 * pass each slot to ApplySingleSlot, which writes the texture or tint into that renderer's
 * material. All three apply methods return early when GameSessionManager's
 * allowDynamicTextureAssignment flag is off, and the two loaders also return in Practice mode when
 * DefaultAssetManager reports LoadDefalutAsset; Awake turns off shadow casting on every child mesh
 * renderer.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DriverSkinHolder : MonoBehaviour
{
    private MaterialPropertyBlock _propBlock;
    /// <summary>
    /// Configured slots. The loaders visit every entry, but GetSlot and GetRendererByPart return
    /// only the first slot with a given part.
    /// </summary>
    public List<DriverTextureSlot> driverSlots = new List<DriverTextureSlot>();

    /// <summary>
    /// Set by both loaders after the early-return checks and before any texture is loaded, so it
    /// holds the last requested driver even when loading fails.
    /// </summary>
    public string currentDriverName;
    /// <summary>
    /// Set only by ApplyFromBundle, and set even when the bundle passed in is null.
    /// </summary>
    public AssetBundle currentAssetBundle;

    private void Awake()
    {
        // Passing true includes inactive children, so renderers that are enabled later also stay
        // shadowless.
        List<Renderer> renderers = new List<Renderer>();
        renderers.AddRange(GetComponentsInChildren<MeshRenderer>(true));
        renderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>(true));

        foreach (var r in renderers)
        {
            if (r != null)
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    /// <summary>
    /// Apply driver textures from an already-loaded AssetBundle.
    /// </summary>
    public void ApplyFromBundle(AssetBundle bundle, string driverRawName)
    {
        // Global Flag Check
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        if (GameSessionManager.Instance != null &&
            GameSessionManager.Instance.currentGameMode == GameMode.Practice &&
            DefaultAssetManager.Instance != null &&
            DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.Log("[DriverSkinHolder] Practice mode with default assets enabled - skipping dynamic texture assignment.");
            return;
        }

        Debug.Log("<color=cyan>[DriverSkinHolder]</color> ApplyFromBundle started for: <b>" + driverRawName + "</b>");
        currentDriverName = driverRawName;
        currentAssetBundle = bundle;

        if (bundle == null)
        {
            Debug.LogError("<color=red>[DriverSkinHolder]</color> AssetBundle is NULL. Cannot apply textures.");
            return;
        }

        foreach (var slot in driverSlots)
        {
            // Leg slots are switched permanently to Color mode and tinted with their tintColor.
            // Slots that are already in Color mode and are not Leg are skipped by this loop.
            if (slot.partType == DriverPart.Leg)
            {
                slot.type = SlotType.Color;
                ApplySingleSlot(slot, null);
            }
            else if (slot.type == SlotType.Texture)
            {
                // For the driver name "Rider" and the Shoes part this tries "Rider Shoe" first,
                // then "Rider_Shoe". Trim drops surrounding spaces, so "Rider " builds the same
                // names.
                string rawName = driverRawName.Trim();
                string suffix = GetPartSuffix(slot.partType);
                string assetNameFull = rawName + " " + suffix; // underscore in assets sometimes uses [rawName_Suffix], but mostly " "
                string assetNameUnderscore = rawName + "_" + suffix;

                // SPECIAL CASES
                if (slot.partType == DriverPart.Skin || slot.partType == DriverPart.Eye || slot.partType == DriverPart.Hair)
                {
                    // Skin, Eye and Hair try the bare part name, such as "Skin", first, while the
                    // underscore fallback still carries the driver prefix ("Rider_Skin").
                    assetNameFull = slot.partType.ToString();
                }

                Texture2D tex = null;

                // Try Full Name (Space or Underscore)
                if (bundle.Contains(assetNameFull)) tex = bundle.LoadAsset<Texture2D>(assetNameFull);
                else if (bundle.Contains(assetNameUnderscore)) tex = bundle.LoadAsset<Texture2D>(assetNameUnderscore);

                // A missing texture still goes through ApplySingleSlot, which for Texture slots
                // only logs and leaves the material unchanged.
                if (tex != null)
                {
                    ApplySingleSlot(slot, tex);
                }
                else
                {
                    Debug.LogWarning($"<color=red>[DriverSkinHolder]</color> FAILED to find texture in bundle for: {slot.partType}");
                    ApplySingleSlot(slot, null);
                }
            }
        }
    }

    /// <summary>
    /// Applies driver textures based on the driver name.
    /// Assumes textures live under "Drivers/DriverName/DriverName Texture/Textures/".
    /// </summary>
    public void ApplyFromResources(string driverRawName, string bundleName)
    {
        // Global Flag Check
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        if (GameSessionManager.Instance != null &&
            GameSessionManager.Instance.currentGameMode == GameMode.Practice &&
            DefaultAssetManager.Instance != null &&
            DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.Log("[DriverSkinHolder] Practice mode with default assets enabled - skipping dynamic texture assignment.");
            return;
        }

        currentDriverName = driverRawName;
        string folderName = driverRawName + " Texture";
        // The folder path uses the untrimmed name, while the file names below use the trimmed one.
        // For "Rider" the path is Drivers/Rider/Rider Texture/Textures/.
        string assetDir = "Drivers/" + driverRawName + "/" + folderName + "/Textures/";

        foreach (var slot in driverSlots)
        {
            if (slot.partType == DriverPart.Leg)
            {
                slot.type = SlotType.Color;
                ApplySingleSlot(slot, null);
            }
            else if (slot.type == SlotType.Texture)
            {
                string rawName = driverRawName.Trim();

                // Name Construction Logic
                string suffix = GetPartSuffix(slot.partType);

                string assetNameFull = rawName + " " + suffix;       // With Space (Gloves)
                string assetNameUnderscore = rawName + "_" + suffix; // With Underscore (Suit_RF)

                // SPECIAL CASES
                if (slot.partType == DriverPart.Skin || slot.partType == DriverPart.Eye || slot.partType == DriverPart.Hair)
                {
                    assetNameFull = slot.partType.ToString(); // No prefix (e.g. "Skin")
                }

                // Try Full Name First
                Texture2D tex = Resources.Load<Texture2D>(assetDir + assetNameFull);

                // If failed, Try Underscore
                if (tex == null)
                {
                    // Resources.Load returns null when no asset exists at the path, which is what
                    // triggers this fallback.
                    tex = Resources.Load<Texture2D>(assetDir + assetNameUnderscore);
                }

                if (tex != null)
                {
                    Debug.Log($"<color=green>[DriverSkinHolder]</color> Success: {tex.name}");
                }
                else
                {
                    Debug.LogWarning($"<color=red>[DriverSkinHolder]</color> MISSING: {assetDir}{assetNameFull} (checked _ fallback too)");
                }

                // Called whether or not a texture was found; with a null texture it only logs.
                ApplySingleSlot(slot, tex);
            }
        }
    }

    private static readonly int MainTexID = Shader.PropertyToID("_MainTex");
    private static readonly int BaseMapID = Shader.PropertyToID("_BaseMap");
    private static readonly int ColorID = Shader.PropertyToID("_Color");
    private static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");

    /// <summary>
    /// For a Texture slot with a texture, it switches to the URP Lit shader when that shader can be
    /// found, sets both color properties to white and puts the texture in _BaseMap. For a Color
    /// slot, it writes tintColor to both color properties. Unlike the loaders, it does not check
    /// for Practice mode, so direct calls still apply.
    /// </summary>
    public void ApplySingleSlot(DriverTextureSlot slot, Texture2D tex = null)
    {
        // Global Flag Check
        if (GameSessionManager.Instance != null && !GameSessionManager.Instance.allowDynamicTextureAssignment)
        {
            Debug.Log("[CarSkin] Dynamic texture assignment is disabled. Skipping ApplyTexturesFromBundle.");
            return;
        }

        if (slot == null) return;

        if (slot.targetRenderer == null)
        {
            Debug.LogError($"<color=red>[DriverSkinHolder]</color> Renderer is MISSING on slot: {slot.partType}");
            return;
        }

        // Renderer.material gives this renderer its own material instance, so these edits do not
        // reach other renderers that share the asset.
        Material mat = slot.targetRenderer.material;

        if (slot.type == SlotType.Texture)
        {
            if (tex != null)
            {
                // Ensure the material has a URP/Lit shader so the "Surface Type" (Opaque/Transparent)
                // dropdown exists.
                Shader litShader = Shader.Find("Universal Render Pipeline/Lit");

                if (litShader != null)
                {
                    // The shader is swapped before any properties are set, so the colors and
                    // texture below are written to the Lit shader's properties.
                    mat.shader = litShader;
                }
                else
                {
                    // Fall back: keep whatever shader is already on the material so we never
                    // leave a shaderless material (which URP renders as pink/magenta).
                    Debug.LogWarning($"<color=yellow>[DriverSkinHolder]</color> Lit shader not found; keeping existing shader for {slot.partType} to avoid a shaderless (pink) material.");
                }

                // Force color to WHITE so the texture is shown at full brightness.
                mat.SetColor("_BaseColor", Color.white);
                // Both color names are set so the texture stays untinted whichever one the shader
                // reads.
                mat.SetColor("_Color", Color.white);

                mat.SetTexture("_BaseMap", tex);

                Debug.Log($"<color=green>[DriverSkinHolder]</color> Applied Texture: {tex.name} and forced Color to White.");
            }
            else
            {
                Debug.LogWarning($"<color=yellow>[DriverSkinHolder]</color> Texture is null for {slot.partType}, skipping.");
            }
        }
        else if (slot.type == SlotType.Color)
        {
            mat.SetColor("_BaseColor", slot.tintColor);
            // Both names are written so the tint shows whichever color property the current shader
            // uses.
            mat.SetColor("_Color", slot.tintColor);
            Debug.Log($"<color=yellow>[DriverSkinHolder]</color> Applied Tint Color: {slot.tintColor} to {slot.partType}");
        }
    }

    public DriverTextureSlot GetSlot(DriverPart part)
    {
        // List.Find returns null when no slot has this part.
        return driverSlots.Find(s => s.partType == part);
    }

    /// <summary>
    /// Helper to get renderer by part type
    /// </summary>
    public Renderer GetRendererByPart(DriverPart part)
    {
        DriverTextureSlot slot = driverSlots.Find(s => s.partType == part);
        if (slot != null && slot.targetRenderer != null)
        {
            return slot.targetRenderer;
        }
        Debug.LogWarning($"[DriverSkinHolder] No renderer found for part: {part}");
        // Null covers both a missing slot and a slot with no renderer assigned.
        return null;
    }

    // Helper for consistency (Suit -> Suit)
    private string GetPartSuffix(DriverPart part)
    {
        // Returns the enum name for every part except Shoes, whose assets use the singular "Shoe".
        switch (part)
        {
            case DriverPart.Suit: return "Suit";
            case DriverPart.Helmet: return "Helmet";
            case DriverPart.Gloves: return "Gloves";
            case DriverPart.Shoes: return "Shoe"; // NAME FIX: "Shoes" uses "Shoe"
            default: return part.ToString();
        }
    }
}
