/*
 * A tyre option: a thumbnail plus the prefab that SetTyre reads.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Tyre", menuName = "Garage/Tyre")]
public class Tyre : ScriptableObject
{
    public Sprite tyreThumbnail;
    public GameObject tyrePrefab;
}
