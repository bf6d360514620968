/*
 * Runs a webcam photo flow: a fresh WebCamTexture is previewed in a RawImage, one frame is
 * snapshotted into an oriented Texture2D and written as a temporary JPG, and the user then
 * confirms or retries. On confirm, a coroutine reloads that file, can crop it to a centered
 * square, shows it in selectedImage, and for UserProfile uploads re-encoded JPG bytes. The
 * expected call order is OpenCamera, then CapturePhoto, then ConfirmCapturedPhoto or
 * RetryCapturedPhoto; CancelCameraPreview can end it at any point. pendingCapturedTexture and
 * pendingCapturedPath carry the snapshot between these calls. A static activeInstance lets buttons
 * wired to any picker reach the one that owns the open panel.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CameraImagePicker : MonoBehaviour
{
    [Header("Configuration")]
    public ImageUploadType uploadType;

    /// <summary>
    /// Read only after the confirmed image is reloaded, in ProcessAndCompressCapturedImage.
    /// </summary>
    [SerializeField] private bool shouldCropToSquare = true;

    [Header("UI References")]
    public Image selectedImage;

    [Tooltip("Desktop only. Assign a RawImage that is visible while the webcam is running.")]
    public RawImage desktopCameraPreview;
    [Tooltip("Optional desktop-only panel containing the webcam preview and Capture/Cancel buttons.")]
    public GameObject desktopCameraPreviewPanel;
    [Tooltip("Desktop only. Panel shown after a photo is captured, containing a preview and Confirm/Retry buttons.")]
    public GameObject capturedPhotoPreviewPanel;
    [Tooltip("Desktop only. Assign a RawImage to display the just-captured photo for review.")]
    public RawImage capturedPhotoPreview;
    [Header("Desktop Camera")]
    [SerializeField] private int desktopCameraWidth = 1280;
    [SerializeField] private int desktopCameraHeight = 720;
    [SerializeField] private int desktopCameraFps = 30;
    [Tooltip("Leave empty to use the operating system's default camera. Only enter a name when a specific camera must be used.")]
    [SerializeField] private string desktopCameraDeviceName = "";

    public TextMeshProUGUI errorMessage; 
    public GameObject errorMessageObject;

    private Coroutine errorCoroutine;

    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes, compared against the size on disk of the quality-90
    /// snapshot JPG.
    /// </summary>
    private const int MAX_FILE_SIZE = 5 * 1024 * 1024; // 5MB

    private WebCamTexture desktopCamera;
    /// <summary>
    /// Static, so it is shared by every picker; set when a preview or capture panel opens, and
    /// cleared only by the instance that set it.
    /// </summary>
    private static CameraImagePicker activeInstance;

    // Tracks the desktop webcam snapshot awaiting confirmation, so it can be kept or discarded.
    private Texture2D pendingCapturedTexture;
    private string pendingCapturedPath;

    /// <summary>
    /// Nulls errorCoroutine at the end so ShowError and ClearError never stop a coroutine that
    /// already finished.
    /// </summary>
    IEnumerator HideErrorAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (errorMessageObject != null)
            errorMessageObject.SetActive(false);
        if (errorMessage != null)
        {
            errorMessage.gameObject.SetActive(false);
            errorMessage.text = "";
        }
        errorCoroutine = null;
    }

    // ==================== PUBLIC API ====================

    public void OpenCamera()
    {
        // Unlike the other public methods, this does not forward to activeInstance; a second call
        // while this camera is playing is ignored by StartDesktopCameraPreview.
        ClearError();
        StartDesktopCameraPreview();
    }

    public void CapturePhoto()
    {
        // Forwards to the picker that owns the open preview, so the capture button works whichever
        // instance it is wired to.
        if (activeInstance != null && activeInstance != this) { activeInstance.CapturePhoto(); return; }
        // A width of 16 or less is treated as no real frame having arrived yet.
        if (desktopCamera == null || !desktopCamera.isPlaying || desktopCamera.width <= 16)
        {
            ShowError("Camera preview is not ready.");
            return;
        }

        // Freeze the captured frame into a texture we own so it doesn't mutate when the webcam stops,
        // and so we can show it to the user for Confirm/Retry.
        Texture2D capturedTexture = GetOrientedCameraTexture(desktopCamera);
        // Ticks make each snapshot's file name distinct within the temporary cache folder.
        string capturedImagePath = Path.Combine(Application.temporaryCachePath,
            "desktop_camera_" + DateTime.UtcNow.Ticks + ".jpg");
        byte[] jpgBytes = capturedTexture.EncodeToJPG(90);
        File.WriteAllBytes(capturedImagePath, jpgBytes);

        // Runs only after the pixels have been read, because stopping destroys the WebCamTexture;
        // it also clears activeInstance, which ShowCapturedPhotoPreview sets again.
        StopDesktopCameraPreview();

        pendingCapturedTexture = capturedTexture;
        pendingCapturedPath = capturedImagePath;
        ShowCapturedPhotoPreview();
    }

    public void CancelCameraPreview()
    {
        if (activeInstance != null && activeInstance != this) { activeInstance.CancelCameraPreview(); return; }
        StopDesktopCameraPreview();
        // Also deletes the temporary JPG of any snapshot still awaiting confirmation.
        ClearPendingCapturedPhoto();
    }

    void ShowCapturedPhotoPreview()
    {
        if (capturedPhotoPreview != null)
            capturedPhotoPreview.texture = pendingCapturedTexture;

        // Show the capture-confirmation panel.
        if (capturedPhotoPreviewPanel != null)
            capturedPhotoPreviewPanel.SetActive(true);

        // Reclaims the routing so Confirm and Retry from any picker reach this one.
        activeInstance = this;
    }

    public void ConfirmCapturedPhoto()
    {
        if (activeInstance != null && activeInstance != this) { activeInstance.ConfirmCapturedPhoto(); return; }
        if (string.IsNullOrEmpty(pendingCapturedPath))
        {
            ShowError("No captured photo to confirm.");
            return;
        }

        if (capturedPhotoPreviewPanel != null)
            capturedPhotoPreviewPanel.SetActive(false);

        // The path is copied and pendingCapturedPath is nulled before ClearPendingCapturedPhoto,
        // which deletes whatever file that field still names; this order keeps the JPG on disk for
        // the coroutine.
        string path = pendingCapturedPath;
        // CompanyBanner loads at 1024, every other type at 512, passed as the size argument to
        // NativeCamera.LoadImageAtPath.
        int targetCaptureSize = uploadType == ImageUploadType.CompanyBanner ? 1024 : 512;

        if (pendingCapturedTexture != null)
        {
            // The snapshot texture is released here; the coroutine works from the JPG file
            // instead.
            Destroy(pendingCapturedTexture);
            pendingCapturedTexture = null;
        }
        pendingCapturedPath = null;

        // With both fields already null, this only empties the preview RawImage and hides the
        // panel.
        ClearPendingCapturedPhoto();

        if (activeInstance == this) activeInstance = null;

        StartCoroutine(ProcessAndCompressCapturedImage(path, targetCaptureSize));
    }

    public void RetryCapturedPhoto()
    {
        if (activeInstance != null && activeInstance != this) { activeInstance.RetryCapturedPhoto(); return; }
        // Discards the snapshot and its file, then starts a new WebCamTexture.
        ClearPendingCapturedPhoto();
        StartDesktopCameraPreview();
    }

    // ==================== DESKTOP CAMERA ====================

    void StartDesktopCameraPreview()
    {
        // Prevents a second WebCamTexture while this one is running.
        if (desktopCamera != null && desktopCamera.isPlaying) return;

        WebCamDevice[] devices = WebCamTexture.devices;
        if (devices == null || devices.Length == 0)
        {
            ShowError("No camera was found on this computer.");
            return;
        }

        // Without a RawImage there is nowhere to show the preview, so it stops before creating a
        // camera.
        if (desktopCameraPreview == null)
        {
            ShowError("Check camera availability and permissions");
            return;
        }

        // Unity cannot query webcam orientation or authorization status before Play(), and
        // Android records orientation/mirroring metadata on each WebCamTexture instance.
        // Creating a fresh instance for every launch prevents stale permission or sensor
        // state from being reused after the first camera use.
        desktopCamera = string.IsNullOrWhiteSpace(desktopCameraDeviceName)
            ? new WebCamTexture(desktopCameraWidth, desktopCameraHeight, desktopCameraFps)
            : new WebCamTexture(desktopCameraDeviceName, desktopCameraWidth, desktopCameraHeight, desktopCameraFps);
        desktopCameraPreview.texture = desktopCamera;
        desktopCameraPreview.gameObject.SetActive(true);

        // Keep the preview identity-transformed until Play() has returned. On Android and iOS,
        // WebCamTexture exposes its orientation correction only after startup, and should not
        // receive manual mirroring during capture.
        desktopCameraPreview.rectTransform.localEulerAngles = Vector3.zero;
        desktopCameraPreview.rectTransform.localScale = Vector3.one;

        if (desktopCameraPreviewPanel != null)
            desktopCameraPreviewPanel.SetActive(true);
        // Set before Play so forwarded button calls already reach this instance while the camera
        // starts.
        activeInstance = this;

        desktopCamera.Play();

        // A false isPlaying right after Play fails at once; otherwise the coroutine waits for real
        // frames.
        if (desktopCamera.isPlaying)
        {
            StartCoroutine(VerifyDesktopCameraStarted(desktopCamera));
        }
        else
        {
            ShowError("Unable to start camera.");
            StopDesktopCameraPreview();
        }
    }

    /// <summary>
    /// Polls once per frame for up to 5 seconds of unscaled time, so a zero Time.timeScale does not
    /// stall it. It exits silently if desktopCamera no longer refers to cameraToVerify, meaning the
    /// preview was stopped or restarted, so a stale check never touches a newer camera.
    /// </summary>
    IEnumerator VerifyDesktopCameraStarted(WebCamTexture cameraToVerify)
    {
        const float timeout = 5f;
        for (float elapsed = 0f; elapsed < timeout; elapsed += Time.unscaledDeltaTime)
        {
            if (desktopCamera != cameraToVerify)
                yield break;

            if (cameraToVerify.isPlaying && cameraToVerify.width > 16 && cameraToVerify.height > 16)
                break;

            yield return null;
        }

        // The loop can also end on timeout, so the camera is checked again before anything is
        // applied.
        if (desktopCamera != cameraToVerify)
            yield break;

        if (!cameraToVerify.isPlaying || cameraToVerify.width <= 16 || cameraToVerify.height <= 16)
        {
            StopDesktopCameraPreview();
            ShowError("No usable camera was found. Connect or enable a camera and try again.");
            Debug.LogError("WebCamTexture could not start the selected camera.");
            yield break;
        }

        // Apply Unity's orientation and mirroring metadata only after the camera has produced
        // its first usable frames.
        desktopCameraPreview.rectTransform.localEulerAngles = new Vector3(0f, 0f, -cameraToVerify.videoRotationAngle);
        // X scale is always -1 to match the horizontal flip in GetOrientedCameraTexture, so the
        // preview and the saved photo agree; the Z rotation is the negated angle, e.g. 90 becomes
        // -90.
        desktopCameraPreview.rectTransform.localScale = new Vector3(-1f,
            cameraToVerify.videoVerticallyMirrored ? -1f : 1f, 1f);
    }

    /// <summary>
    /// Applies the same corrections as the preview to the raw pixels: a vertical flip when the
    /// metadata asks for one, an unconditional horizontal flip, then clockwise quarter turns. The
    /// caller owns the returned texture and must destroy it.
    /// </summary>
    Texture2D GetOrientedCameraTexture(WebCamTexture cam)
    {
        int width = cam.width, height = cam.height;
        Color32[] pixels = cam.GetPixels32();

        if (cam.videoVerticallyMirrored)
            pixels = FlipVertical(pixels, width, height);

        pixels = FlipHorizontal(pixels, width, height);

        // Normalizes negative angles, e.g. -90 gives ((-90 % 360) + 360) % 360 = 270, which is 3
        // quarter turns; an angle such as 100 truncates to 1 turn.
        int angle = ((cam.videoRotationAngle % 360) + 360) % 360;
        int quarterTurns = angle / 90;

        for (int i = 0; i < quarterTurns; i++)
            pixels = RotateClockwise90(pixels, ref width, ref height);

        // RGB24 drops alpha, and false means no mipmaps.
        Texture2D orientedTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
        orientedTexture.SetPixels32(pixels);
        orientedTexture.Apply();
        return orientedTexture;
    }

    /// <summary>
    /// Moves whole rows: row y is copied to row height - 1 - y.
    /// </summary>
    static Color32[] FlipVertical(Color32[] source, int width, int height)
    {
        Color32[] flipped = new Color32[source.Length];
        for (int y = 0; y < height; y++)
        {
            int sourceStart = y * width;
            int destinationStart = (height - 1 - y) * width;
            Array.Copy(source, sourceStart, flipped, destinationStart, width);
        }
        return flipped;
    }

    /// <summary>
    /// Reverses x within each row, keeping rows in place.
    /// </summary>
    static Color32[] FlipHorizontal(Color32[] source, int width, int height)
    {
        Color32[] flipped = new Color32[source.Length];
        for (int y = 0; y < height; y++)
        {
            int rowStart = y * width;
            for (int x = 0; x < width; x++)
                flipped[rowStart + (width - 1 - x)] = source[rowStart + x];
        }
        return flipped;
    }

    /// <summary>
    /// The width and height are swapped through ref, so repeated calls chain correctly. For a 2x1
    /// source, the pixel at (x=1, y=0) lands at (0, 0) in a 1x2 result.
    /// </summary>
    static Color32[] RotateClockwise90(Color32[] source, ref int width, ref int height)
    {
        int rotatedWidth = height;
        int rotatedHeight = width;
        Color32[] rotated = new Color32[source.Length];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Column x becomes row width - 1 - x, and row y becomes column y; in a 2x1 source,
                // (0, 0) goes to (0, 1).
                int rotatedX = y;
                int rotatedY = width - 1 - x;
                rotated[rotatedY * rotatedWidth + rotatedX] = source[y * width + x];
            }
        }

        width = rotatedWidth;
        height = rotatedHeight;
        return rotated;
    }

    void StopDesktopCameraPreview()
    {
        // Clears the routing only if this instance owns it, leaving another picker's preview
        // reachable.
        if (activeInstance == this) activeInstance = null;
        if (desktopCamera != null)
        {
            if (desktopCamera.isPlaying) desktopCamera.Stop();
            // Each start creates a new WebCamTexture, so the old one is stopped and destroyed.
            Destroy(desktopCamera);
            desktopCamera = null;
        }
        if (desktopCameraPreview != null)
        {
            desktopCameraPreview.texture = null;
            desktopCameraPreview.gameObject.SetActive(false);
            // Resets orientation so the next start begins from identity, as
            // StartDesktopCameraPreview expects.
            desktopCameraPreview.rectTransform.localEulerAngles = Vector3.zero;
            desktopCameraPreview.rectTransform.localScale = Vector3.one;
        }
        if (desktopCameraPreviewPanel != null)
            desktopCameraPreviewPanel.SetActive(false);
    }

    /// <summary>
    /// Releases the camera and deletes any unconfirmed snapshot when the component or its object is
    /// disabled.
    /// </summary>
    void OnDisable()
    {
        StopDesktopCameraPreview();
        ClearPendingCapturedPhoto();
    }

    void ClearPendingCapturedPhoto()
    {
        if (pendingCapturedTexture != null)
        {
            Destroy(pendingCapturedTexture);
            pendingCapturedTexture = null;
        }

        // The file is deleted only while a path is still pending, so a confirmed file, whose path
        // was nulled first, stays on disk.
        if (!string.IsNullOrEmpty(pendingCapturedPath) && File.Exists(pendingCapturedPath))
            File.Delete(pendingCapturedPath);
        pendingCapturedPath = null;

        if (capturedPhotoPreview != null)
            capturedPhotoPreview.texture = null;

        if (capturedPhotoPreviewPanel != null)
            capturedPhotoPreviewPanel.SetActive(false);
    }

    // ==================== COMMON PROCESSING ====================

    IEnumerator ProcessAndCompressCapturedImage(string path, int targetSize)
    {
        // Measures the quality-90 snapshot JPG, not the later quality-75 upload.
        FileInfo fileInfo = new FileInfo(path);
        if (fileInfo.Length > MAX_FILE_SIZE)
        {
            ShowError("Captured image is too large.");
            yield break;
        }

        Texture2D rawTex = NativeCamera.LoadImageAtPath(path, targetSize, false);
        if (rawTex == null)
        {
            ShowError("Failed to load captured image.");
            yield break;
        }

        Texture2D finalTex = rawTex;
        // CropToSquare returns a new texture, so the uncropped one is destroyed; the inequality
        // check keeps it if the same texture came back.
        if (shouldCropToSquare)
        {
            finalTex = CropToSquare(rawTex);
            if (finalTex != rawTex) Destroy(rawTex);
        }

        ClearError();

        if (selectedImage != null)
        {
            // finalTex stays alive because the sprite draws from it; the pivot is the center.
            selectedImage.sprite = Sprite.Create(finalTex, new Rect(0, 0, finalTex.width, finalTex.height), new Vector2(0.5f, 0.5f));
            selectedImage.enabled = true;
            selectedImage.preserveAspect = true;

            if (uploadType == ImageUploadType.CompanyLogo || uploadType == ImageUploadType.CompanyBanner)
            {
                // For company logo and banner uploads, hides the first two children of
                // selectedImage's parent.
                selectedImage.transform.parent.GetChild(0).gameObject.SetActive(false);
                selectedImage.transform.parent.GetChild(1).gameObject.SetActive(false);
            }
        }

        // The upload bytes come from the cropped texture at quality 75; the name is the lowercased
        // enum name plus local ticks, e.g. "userprofile_<ticks>.jpg".
        byte[] compressedBytes = finalTex.EncodeToJPG(75);
        string filename = $"{uploadType.ToString().ToLower()}_{DateTime.Now.Ticks}.jpg";

        if (uploadType == ImageUploadType.UserProfile && UploadUserProfileAPI.Instance != null)
        {
            // The upload is sent only when GuardInternetConnection returns true; otherwise the
            // image is still shown locally.
            if (UiManager.Instance.GuardInternetConnection(null))
            {
                UploadUserProfileAPI.Instance.APIUploadUserProfile(compressedBytes, filename);
            }
        }

        // When both profile controllers exist, only the create-profile placeholder is hidden and
        // the edit branch is skipped.
        if (uploadType == ImageUploadType.UserProfile && CreateProfileController.Instance != null)
        {
            if (CreateProfileController.Instance.placeholderImageObject != null)
            {
                CreateProfileController.Instance.placeholderImageObject.SetActive(false);

            }
        }
        else if (uploadType == ImageUploadType.UserProfile && EditProfileScreenController.Instance != null)
        {
            if (EditProfileScreenController.Instance.profileImage != null)
            {
                EditProfileScreenController.Instance.profileImage.enabled = true;
            }
        }

        // All work above runs synchronously on the first step; this single yield just ends the
        // coroutine.
        yield return null;
    }

    /// <summary>
    /// Always logs; the on-screen message appears only when errorMessage is assigned, and
    /// restarting the hide coroutine gives the newest message its full 5 seconds.
    /// </summary>
    void ShowError(string message)
    {
        Debug.LogError(message);
        if (errorMessage != null)
        {
            errorMessageObject.SetActive(true);
            errorMessage.gameObject.SetActive(true);
            errorMessage.text = message;
            if (errorCoroutine != null) StopCoroutine(errorCoroutine);
            errorCoroutine = StartCoroutine(HideErrorAfterDelay(5f));
        }
    }

    /// <summary>
    /// Cancels any pending auto-hide so it cannot act on a later message.
    /// </summary>
    void ClearError()
    {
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

    /// <summary>
    /// Takes a centered square: 1280x720 gives squareSize 720, xOffset (1280 - 720) / 2 = 280 and
    /// yOffset 0. It always returns a new texture, even when the source is already square.
    /// </summary>
    Texture2D CropToSquare(Texture2D source)
    {
        int squareSize = Mathf.Min(source.width, source.height);
        int xOffset = (source.width - squareSize) / 2;
        int yOffset = (source.height - squareSize) / 2;
        Color[] pixels = source.GetPixels(xOffset, yOffset, squareSize, squareSize);
        Texture2D cropped = new Texture2D(squareSize, squareSize);
        cropped.SetPixels(pixels);
        cropped.Apply();
        return cropped;
    }
}
