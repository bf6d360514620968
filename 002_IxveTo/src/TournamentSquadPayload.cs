/*
 * Serializable data holder carrying a tournament ID and a stage ID as public string fields.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;

[System.Serializable]
public class TournamentSquadPayload
{
    public string tournament_id;
    public string stage_id;
}
