using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player settings screen's profile picture: it shows the avatar AvatarImageManager keeps
/// for the profile panel, when the screen starts and again after a profile edit saves a new one.
/// </summary>
public class PlayerSettingScreenControllerV2 : MonoBehaviour
{
    public static PlayerSettingScreenControllerV2 Instance { get; private set; }

    [Header("Profile")]
    public Image profileImage;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        RefreshProfilesImageOnStart();
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Shows the saved avatar; when a new one is still downloading, waits for it first.
    /// </summary>
    public void RefreshProfilesImageOnStart()
    {
        if (!isActiveAndEnabled) return;
        StartCoroutine(RefreshProfileImage());
    }

    private IEnumerator RefreshProfileImage()
    {
        AvatarImageManager avatars = AvatarImageManager.Instance;
        if (avatars == null || profileImage == null) yield break;

        while (avatars.IsSaving) yield return null;

        Sprite sprite = avatars.LoadProfileImage(avatars.GetProfilePanelPath());
        if (sprite != null) profileImage.sprite = sprite;
    }
}
