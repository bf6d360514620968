using UnityEngine;

/// <summary>
/// Inspector-editable description of one driver texture target: which renderer and material slot
/// receive which texture and tint.
/// </summary>
[System.Serializable]
public class DriverTextureSlot
{
    public DriverPart partType;

    // Logic: Who are we applying CHANGES for? (The UI categories)
    public string partName;
    public SlotType type;
    public Renderer targetRenderer;
    /// <summary>
    /// Index into the renderer's material array, so it must be below its material count.
    /// </summary>
    public int materialIndex;

    [Header("Texture Settings")]
    [Tooltip("The filename in the Bundle OR the filename in the Resources folder")]
    public string textureNameInBundle;

    [Header("Color Settings")]
    public Color tintColor = Color.white;
}
