/// <summary>
/// Request body that pairs a user id with a slug, serialized by field name.
/// </summary>
[System.Serializable]
public class NicknameCheckPayload
{
    public string user_id;
    public string slug;
}
