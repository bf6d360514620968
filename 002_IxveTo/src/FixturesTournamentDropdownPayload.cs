/*
 * Request bodies for a tournament dropdown listing, serialized with field names used as the JSON
 * keys. The defaults request the first page of three published tournaments the user is registered
 * in, newest created first.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class FixturesTournamentFilters
{
    public string team_id;
    public string player_id = "";
    public string status = "published";
    public bool user_registered_tournament = true;
    public bool my_matches = true;
}

[Serializable]
public class FixturesTournamentDropdownPayload
{
    public int start_index;
    public int length = 3;
    public string search = "";
    public string sort_by = "created_at";
    public string sort_order = "desc";
    public bool is_completed = true;
    public FixturesTournamentFilters filters = new FixturesTournamentFilters();
}
