using UnityEngine;

/// <summary>
/// Serializable entry pairing a label with an icon and a text colour.
/// </summary>
[System.Serializable]
public class DriverSpec
{
    public string specName;     // e.g., "Sector 1"
    public Sprite icon;         // Flag or sector icon
    public Color textColor;     // Optional: color for specName
}
