/// <summary>How far the signed-in user got through sign-up; kept in PlayerPrefs as an int.</summary>
public enum UserSessionState
{
    none,
    completedProfileCreation,
}
