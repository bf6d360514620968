using System.Collections.Generic;
using UnityEngine;

// Creates the "Right-Click" menu option in Unity
[CreateAssetMenuAttribute(fileName = "New Car Data", menuName = "Garage/Car Data")]
public class CarData : ScriptableObject
{
    [Header("Info")]
    public string carName;
    public string textureName;

    [Header("Model Group")]
    // The folder name in Resources/Cars/...
    // e.g. "Mclaren-720S"
    public string modelGroupFolder;

    [Header("UI")]
    public Sprite carThumbnail;

    [Header("Textures / Liveries")]
    // List of texture names found inside the folder
    // e.g. "Mc-Laren_720", "Player_BMW_M4_F8_2023"
    public List<string> textureNames = new List<string>();
}
