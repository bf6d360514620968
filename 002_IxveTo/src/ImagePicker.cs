/*
 * Lets the user choose an image, checks its size on disk and its pixel dimensions, scales it to
 * the target size and shows it on profileDisplayImage. BrowseImage tries the PowerShell dialog
 * from DesktopImagePicker first and falls back to InProcessFileBrowser only when that dialog
 * reports an error; either way the path ends in LoadAndCompressImage. That coroutine also encodes
 * the result as JPG, uploads it when the type is ProfilePhoto, and updates whichever profile
 * screen is active. Errors go through ShowError, which keeps one auto-hide timer in
 * errorCoroutine, and through ClearError, which cancels that timer.
 */
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ImagePicker : MonoBehaviour
{
    [Header("Configuration")]
    public ImageUploadType uploadType;

    [Header("Validation Settings")]
    [SerializeField] private int targetWidth = 512;
    [SerializeField] private int targetHeight = 512;
    [SerializeField] private int maxFileSizeInMB = 5;

    [Header("UI References")]
    public Image profileDisplayImage;
    public TextMeshProUGUI errorMessage;
    public GameObject errorMessageObject;

    // Timer logic for auto-hiding errors
    private Coroutine errorCoroutine;

    // --- COROUTINE TO AUTO HIDE ---
    private IEnumerator HideErrorAfterDelay(float delay)
    {
        // Wait for X seconds
        yield return new WaitForSeconds(delay);

        // Hide the error object
        if (errorMessageObject != null)
        {
            // Runs 5 seconds after the last ShowError, unless ClearError or a newer ShowError
            // stopped it first.
            errorMessageObject.SetActive(false);
        }

        // Clear text and deactivate the Text component itself
        if (errorMessage != null)
        {
            errorMessage.gameObject.SetActive(false);
            errorMessage.text = "";
        }

        // Clear reference since coroutine finished
        errorCoroutine = null;
    }
    // --- FILE PICKER LOGIC ---
    public void BrowseImage()
    {
        // Reset errors before opening
        ClearError();

        Debug.Log($"Opening Gallery for: {uploadType}");

        if (DesktopImagePicker.TryPickImage(out string pickedPath, out string pickerError))
        {
            StartCoroutine(LoadAndCompressImage(pickedPath));
            return;
        }

        // A cancelled dialog returns false with no error, so only a real failure falls back to the
        // in-process browser.
        if (!string.IsNullOrEmpty(pickerError))
        {
            Debug.LogWarning("Native file dialog unavailable, falling back to in-process browser: " + pickerError);
            // The first callback loads the chosen path through the same coroutine, and the second
            // only logs a cancel.
            InProcessFileBrowser.Open("Select an image", new string[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" }, (path) => {
                StartCoroutine(LoadAndCompressImage(path));
            }, () => {
                Debug.Log("Image selection cancelled.");
            });
            return;
        }

        Debug.Log("Image selection cancelled.");
    }

    // --- CORE LOGIC ---
    private IEnumerator LoadAndCompressImage(string path)
    {
        // Catches a null or blank path from either picker, and a file removed after it was chosen.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            ShowError("The selected image could not be found. Please choose it again.");
            Debug.LogError("Selected image does not exist: " + path);
            yield break;
        }

        // --- 1. Validate File Size ---
        FileInfo fileInfo = new FileInfo(path);
        // With the default of 5 this is 5,242,880 bytes; a file of exactly that size passes, since
        // the check is strictly greater.
        long maxSizeBytes = maxFileSizeInMB * 1024 * 1024;

        if (fileInfo.Length > maxSizeBytes)
        {
            ShowError($"File size must be {maxFileSizeInMB}MB or lower.");
            yield break;
        }

        // Load Image
        Texture2D rawTexture = NativeGallery.LoadImageAtPath(path, -1, false, true, false);

        if (rawTexture == null)
        {
            ShowError("Failed to load image.");
            yield break;
        }

        // Check dimensions: only 256x256 or 512x512 are accepted
        if (rawTexture.width != 256 || rawTexture.height != 256) {
             // Reached only when the image is not exactly 256x256, so here it must be exactly
             // 512x512; 512x256 or 300x300 fail, and the decoded texture is destroyed before exit.
             if (rawTexture.width != 512 || rawTexture.height != 512) {
                ShowError($"Image must be 256x256 or 512x512.");
                Destroy(rawTexture);
                yield break;
            }
        }

        // Resize for consistency
        Texture2D processedTexture = ResizeTexture(rawTexture, targetWidth, targetHeight);

        // Update UI Display
        if (profileDisplayImage != null)
        {
            // processedTexture has the target size, so with the defaults a 256x256 pick is shown
            // upscaled to 512x512; the sprite's pivot is its centre.
            profileDisplayImage.sprite = Sprite.Create(processedTexture, new Rect(0, 0, processedTexture.width, processedTexture.height), new Vector2(0.5f, 0.5f));
            profileDisplayImage.enabled = true;
            profileDisplayImage.preserveAspect = true;

            if (uploadType == ImageUploadType.CompanyLogo || uploadType == ImageUploadType.CompanyBanner) {
                // For logos and banners, the objects at child indices 0 and 1 of the image's
                // parent are hidden, so this step depends on that sibling order.
                profileDisplayImage.transform.parent.GetChild(0).gameObject.SetActive(false);
                profileDisplayImage.transform.parent.GetChild(1).gameObject.SetActive(false);
            }
        }
                
        // Clear Error on Success
        ClearError();

        // Encode to JPG
        byte[] imageBytes = processedTexture.EncodeToJPG(75);
        // For ProfilePhoto and "C:\pics\me.png" this gives "profilephoto_me.jpg".
        string fileName = uploadType.ToString().ToLower() + "_" + Path.GetFileNameWithoutExtension(path) + ".jpg";

        // --- 2. DELEGATE THE ROUTING LOGIC ---
        if (uploadType == ImageUploadType.ProfilePhoto && UploadUserProfileAPI.Instance != null && UiManager.Instance.GuardInternetConnection())
        {
            // Only profile photos are sent from here, and only when the upload API exists and the
            // connection check passes.
            UploadUserProfileAPI.Instance.APIUploadUserProfile(imageBytes, fileName);
        }



        // Cleanup
        Destroy(rawTexture);



        // --- UI ROUTING FOR PROFILE PHOTO (After an account is successfully created, either during In-App Signup OR EditProfile) ---
        if (uploadType == ImageUploadType.ProfilePhoto && CreateProfileController.Instance != null && CreateProfileController.Instance.gameObject.activeInHierarchy)
        {
            // If we are in the initial account creation screen, hide the placeholder
            if (CreateProfileController.Instance.placeholderImageObject != null)
            {
                CreateProfileController.Instance.placeholderImageObject.SetActive(false);
            }  
        }

        else if (uploadType == ImageUploadType.ProfilePhoto && EditProfileScreenController.Instance != null && EditProfileScreenController.Instance.gameObject.activeInHierarchy)
        {
            if(EditProfileScreenController.Instance.profileImage != null) 
            {
                EditProfileScreenController.Instance.profileImage.enabled = true;
            }
        }
        // This is the only yield that does not end the coroutine, so all the work above runs
        // inside the StartCoroutine call that began it.
        yield return null;
    }

    // --- HELPERS ---
    Texture2D ResizeTexture(Texture2D source, int targetW, int targetH) {
        // Blit scales the source into a temporary render texture, which must be the active one
        // when ReadPixels copies it back; afterwards active is reset and the temporary texture
        // released. The caller owns the returned texture.
        RenderTexture rt = RenderTexture.GetTemporary(targetW, targetH);
        Graphics.Blit(source, rt);
        Texture2D result = new Texture2D(targetW, targetH);
        RenderTexture.active = rt;
        result.ReadPixels(new Rect(0, 0, targetW, targetH), 0, 0);
        result.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        return result;
    }

    // --- ERROR MANAGEMENT ---
    void ShowError(string message)
    {
        Debug.LogError(message);

        // Only errorMessage is null-checked, so errorMessageObject must be assigned whenever
        // errorMessage is. Each new message restarts the 5-second timer, so it stays visible the
        // full time.
        if (errorMessage != null)
        {
            // 1. Ensure Object is Active
            errorMessageObject.SetActive(true);
            errorMessage.gameObject.SetActive(true);

            // 2. Set Text
            errorMessage.text = message;

            // 3. Start Timer to clear it
            if (errorCoroutine != null) StopCoroutine(errorCoroutine);
            errorCoroutine = StartCoroutine(HideErrorAfterDelay(5f)); // 5 seconds
        }
    }

    void ClearError()
    {
        // Stop timer if user fixes it early
        if (errorCoroutine != null)
        {
            StopCoroutine(errorCoroutine);
            errorCoroutine = null;
        }

        if (errorMessage != null)
        {
            errorMessageObject.SetActive(false);

            errorMessage.gameObject.SetActive(false);
            errorMessage.text = "";
        }
    }
}
