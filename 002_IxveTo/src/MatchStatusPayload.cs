/// <summary>
/// Serializable carrier for a match id, a boolean status and a type.
/// </summary>
[System.Serializable]
public class MatchStatusPayload
{
    public string match_id;
    public bool status;
    public string type;
}
