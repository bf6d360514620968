/*
 * A sponsor-logo option that holds a single texture.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "SponserLogo", menuName = "Garage/Sponser Logo")]
public class SponserLogo : ScriptableObject
{
    public Texture2D sponserLogoThumbnail;
}
