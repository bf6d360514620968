/*
 * A wheel-ring option: a thumbnail plus the prefab whose mesh and material SetWheelRing copies.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "WheelRing", menuName = "Garage/Wheel Ring")]
public class WheelRing : ScriptableObject
{
    public Sprite wheelRingThumbnail;
    public GameObject wheelPrefab;
}
