using System;

/// <summary>The player's profile details as the local player store keeps them.</summary>
[Serializable]
public class PlayerDetailModel
{
    public string Username;
    public string UserGender;
    public string PlayerPHandle;
}
