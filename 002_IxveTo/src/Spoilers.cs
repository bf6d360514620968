/*
 * A spoiler option: a thumbnail plus the prefab whose mesh SetSpoiler copies.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Spoilers", menuName = "Garage/Spoilers")]
public class Spoilers : ScriptableObject
{
    public Sprite spoilersThumbnail;
    public GameObject SpoilersPrefab;
}
