/// <summary>The API version segments passed to BaseApiManager.GetApiUrl.</summary>
public static class ApiManager
{
    public const string baseUrlv1 = "v1/";
    public const string baseUrlv21 = "v21/";
}
