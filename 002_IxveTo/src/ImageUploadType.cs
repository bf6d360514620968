/// <summary>
/// What a picked image is for, which decides its size and where it is uploaded. UserProfile and
/// ProfilePhoto are the player's avatar under the names the two pickers use.
/// </summary>
public enum ImageUploadType
{
    UserProfile,
    CompanyLogo,
    CompanyBanner,
    ProfilePhoto = UserProfile,
}
