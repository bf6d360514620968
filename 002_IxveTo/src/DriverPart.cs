/// <summary>
/// The part of the driver model a texture slot paints. The names are part of the texture asset
/// names ("Skin", "Max_Suit"...), so they must match the bundles.
/// </summary>
public enum DriverPart
{
    Suit,
    Helmet,
    Gloves,
    Shoes,
    Skin,
    Eye,
    Hair,
    Leg,
}
