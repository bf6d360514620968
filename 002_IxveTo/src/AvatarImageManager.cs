using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Keeps the player's avatar as a local image file, so the profile panels can show it without
/// downloading it each time. SetProfileImage downloads an avatar URL into a file; LoadProfileImage
/// reads a file back as a sprite.
/// </summary>
public class AvatarImageManager : MonoBehaviour
{
    public static AvatarImageManager Instance { get; private set; }

    private const string ImagesFolder = "ProfileImages";
    private const string ProfilePanelFile = "profile_panel.png";

    /// <summary>True while an avatar is being downloaded into its file.</summary>
    public bool IsSaving { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>The file that holds the avatar the profile panel shows.</summary>
    public string GetProfilePanelPath()
    {
        return Path.Combine(Application.persistentDataPath, ImagesFolder, ProfilePanelFile);
    }

    /// <summary>Downloads the image at url and saves it as the file at path.</summary>
    public void SetProfileImage(string path, string url)
    {
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(url))
        {
            Debug.LogWarning("[AvatarImageManager] No path or URL for the profile image.");
            return;
        }
        StartCoroutine(SaveImage(path, url));
    }

    /// <summary>The image file at path as a sprite, or null when there is none.</summary>
    public Sprite LoadProfileImage(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;

        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            Debug.LogWarning("[AvatarImageManager] Could not decode " + path);
            return null;
        }
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    private IEnumerator SaveImage(string path, string url)
    {
        IsSaving = true;
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, request.downloadHandler.data);
                Debug.Log("[AvatarImageManager] Profile image saved to " + path);
            }
            else
            {
                Debug.LogError($"[AvatarImageManager] Download of {url} failed: {request.error}");
            }
        }
        IsSaving = false;
    }
}
