/*
 * Defines one serialisable payload of player-profile fields: id, names, location, driving style
 * and avatar URL.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


[Serializable]
public class UpdateDriverPayload
{
    public string user_id;
    public string player_name;
    public string nick_name;
    public string country;
    public string state;
    public string driving_style;
    public string avatar_url;
}
