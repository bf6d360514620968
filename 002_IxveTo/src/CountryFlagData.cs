/*
 * Serializable pair of a country name and its flag sprite.
 */
using UnityEngine;

[System.Serializable]
public class CountryFlagData
{
    public string countryName;
    public Sprite countryFlag;   // Flag image
}
