/*
 * A single asset that holds every list the garage picks from: brands with their car models, plus
 * wheel rings, spoilers, tyres and sponsor logos. UpdateCarModelScript indexes these lists
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "GameDB", menuName = "Garage/Master Database")]
public class GarageDatabase : ScriptableObject
{
    public List<ManufacturerData> allBrands = new List<ManufacturerData>();
    [Header("Wheel Rings")]
    public List<WheelRing> wheelRingList = new List<WheelRing>();
    public List<Spoilers> spoilerList = new List<Spoilers>();
    public List<Tyre> tyreList = new List<Tyre>();
    public List<SponserLogo> sponserLogoList = new List<SponserLogo>();
}
