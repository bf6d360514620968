/// <summary>Whether a car or driver paint slot takes a texture or a tint colour.</summary>
public enum SlotType
{
    Texture,
    Color,
}
