/*
 * Defines the JSON request body carrying a match ID and a tournament ID for a post-match summary.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
[System.Serializable]
public class PostMatchSummaryWindowsPayload
{
    public string match_id;
    public string tournament_id;
}
