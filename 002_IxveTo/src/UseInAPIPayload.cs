/*
 * Holds the request body fields for a call that names a player and one of that player's cars, with
 * a boolean apply flag.
 */
using System;
using TMPro;
using UnityEngine;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using Best.HTTP;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using static NavigationDirector;
using System.Net.NetworkInformation;
using static GameData;
using Best.HTTP.Request.Upload.Forms;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Request payload for use in API
/// </summary>
internal class UseInAPIPayload
{
    public string player_id;
    public string player_car_id;
    /// <summary>
    /// Sent with the player and car ids.
    /// </summary>
    public bool apply;
}
