/*
 * Serializable request body that pairs a user id and a tournament id with a favourite flag; both
 * ids start empty.
 */
using System;
using Best.HTTP;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.UI;

[Serializable]
public class FavouriteTournamentPayload
{
    public string user_id = "";
    public string tournament_id = "";
    public bool is_favorite;

}
