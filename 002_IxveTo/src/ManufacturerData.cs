/*
 * One car brand: its name, its logo and the CarData assets listed under it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Manufacturer", menuName = "Garage/Manufacturer Data")]
public class ManufacturerData : ScriptableObject
{
    public string brandName;
    public Sprite brandLogo;

    public List<CarData> modelsList = new List<CarData>();
}
