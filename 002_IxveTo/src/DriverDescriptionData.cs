/*
 * Serializable driver profile text: name, description and country.
 */
using UnityEngine;

[System.Serializable]
public class DriverDescriptionData
{
    public string driverName;
    public string description;
    public string country;
}
