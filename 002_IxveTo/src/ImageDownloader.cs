using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP;
using System;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using SixLabors.ImageSharp.Processing;

public class ImageDownloader : MonoBehaviour
{
    public static ImageDownloader Instance;
    /// <summary>
    /// At most 30 network fetches with decoding run at once. Every WaitAsync is matched by a
    /// Release in FetchAndCacheMasterSpriteAsync's finally block.
    /// </summary>
    System.Threading.SemaphoreSlim downloadSemaphore = new System.Threading.SemaphoreSlim(30);

    [Header("Fallback Content")]
    [Tooltip("This sprite will show up if the URL is empty or the download fails.")]
    public Sprite fallbackDefaultSprite;

    // Cache downloaded textures so repeated lists reuse images instead of downloading again.
    Dictionary<string, Sprite> imageCache = new();

    // LRU order tracking for imageCache. Key = url, value = logical timestamp (higher = more
    // recently used). TrimImageCacheIfOverCap() evicts the least-recently-used entries once
    // we pass MAX_CACHED_MASTER_SPRITES.
    Dictionary<string, int> imageCacheTouchOrder = new();
    const int MAX_CACHED_TEXTURE_DIMENSION = 2048; // largest size kept in the cache
    const int MAX_SOURCE_IMAGE_DIMENSION = 4096;   // reject source downloads above this outright
                                                   // to avoid worst case memory blowups

    int imageCacheTouchCounter = 0;

    // Max number of downloaded master sprites kept resident at once. Once exceeded, the
    // least-recently-used entries are evicted.
    const int MAX_CACHED_MASTER_SPRITES = 80;

    // One shared download task per URL currently in flight.
    Dictionary<string, Task<Sprite>> inFlightDownloads = new();

    // Downscaled sprite currently shown by each Image, and the scaled cache key it came from.
    Dictionary<UnityEngine.UI.Image, Sprite> perInstanceScaledSprites = new();
    Dictionary<string, Sprite> scaledSpriteCache = new();
    Dictionary<Sprite, int> scaledSpriteRefCounts = new();
    Dictionary<UnityEngine.UI.Image, string> perInstanceScaledKeys = new();

    HashSet<CancellationTokenSource> activeTokenSources = new();
    Dictionary<UnityEngine.UI.Image, CancellationTokenSource> activeImageRequests = new();
    HashSet<UnityEngine.UI.Image> trackedImages = new();

    public bool isInternetNotThere;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // The handler is registered only by the surviving instance; duplicates are destroyed
            // before they subscribe.
            Application.lowMemory += HandleLowMemoryWarning;
        }
        else
        {
            Destroy(gameObject); // Ensures only one instance exists
        }
    }

    void OnDestroy()
    {
        CancelAllDownloads();
        ResetDownloader(false);
        Application.lowMemory -= HandleLowMemoryWarning;

        if (downloadSemaphore != null)
        {
            downloadSemaphore.Dispose();
            downloadSemaphore = null;
        }

        // Duplicate instances also run OnDestroy, so the singleton is cleared only by the instance
        // that owns it.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void HandleLowMemoryWarning()
    {
        SweepDestroyedImageReferences();
        StartCoroutine(UnloadUnusedAssetsRoutine());
    }

    System.Collections.IEnumerator UnloadUnusedAssetsRoutine()
    {
        yield return Resources.UnloadUnusedAssets();
    }

    // Cancels anything already downloading into this exact Image slot before we start (or
    // hand off) a new request for it, so an older request can't overwrite a newer one.
    void SupersedeImageRequest(UnityEngine.UI.Image uiImage, CancellationTokenSource newCts)
    {
        if (uiImage == null) return;
        if (activeImageRequests.TryGetValue(uiImage, out var existing) && existing != null)
        {
            try { existing.Cancel(); } catch (ObjectDisposedException) { }
        }

        if (newCts != null) activeImageRequests[uiImage] = newCts;
        else activeImageRequests.Remove(uiImage);
    }

    // Returns true only if `cts` is still the request currently assigned to this exact slot.
    // Continuations that resume later use this to stop writing to an image that a newer
    // request already took over, and to avoid wiping another request's state on a stale
    // cancellation.
    bool IsLatestRequest(UnityEngine.UI.Image uiImage, CancellationTokenSource cts)
    {
        return uiImage != null
            && activeImageRequests.TryGetValue(uiImage, out var current)
            && current == cts;
    }
   
    public async void DownloadImage(string url, UnityEngine.UI.Image uiImage, Action onComplete = null)
    {
        if (uiImage == null) return;

        // Preview images keep their aspect ratio
        if (!string.IsNullOrEmpty(url) && url.IndexOf("driver/preview_image", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            uiImage.preserveAspect = true;
        }
        // The Image stays hidden until ApplySprite re-enables it, so the previous sprite is not
        // shown while the new one loads.
        uiImage.enabled = false;
        if (string.IsNullOrEmpty(url))
        {
            // No URL: nothing in-flight applies here, drop any stale entry for this slot before
            // falling back, so an earlier task for the same slot can't later wipe this
            // fallback out by mistake.
            SupersedeImageRequest(uiImage, null);
            SetShimmerActive(uiImage, false);
            ApplySprite(uiImage, fallbackDefaultSprite);
            onComplete?.Invoke(); // Trigger completion even if failed, to allow subsequent chains
            return;
        }

        if (UiManager.Instance.IsInternetAvailable())
        {
            var cts = new CancellationTokenSource();
            activeTokenSources.Add(cts);
            // This must come before the first await. Any older request for the same slot is
            // cancelled, and this cts becomes the one that IsLatestRequest checks.
            SupersedeImageRequest(uiImage, cts);
            try
            {
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    url = "https://" + url;
                }
                await ImageDownloadCallBack(url, uiImage, cts);
                // The yield lets onComplete run on a later continuation, after the sprite
                // assignment and layout changes made by ApplySprite.
                await Task.Yield();
                onComplete?.Invoke();
            }
            catch (OperationCanceledException)
            {
                Debug.Log($"[ImageDownloader] Download canceled for: {url}");
                // Only this request still owns the slot - if a newer DownloadImage call for the
                // same sprite has already replaced it, leave the newer one's loading indicator
                // and fallback state alone instead of wiping it out.
                if (IsLatestRequest(uiImage, cts))
                {
                    SetShimmerActive(uiImage, false);
                    ApplySprite(uiImage, fallbackDefaultSprite);
                }
                // We intentionally arrive to 'finally' to remove this cts from activeTokenSources
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ImageDownloader] Unexpected error: {ex.Message}");
                if (IsLatestRequest(uiImage, cts))
                {
                    SetShimmerActive(uiImage, false);
                    ApplySprite(uiImage, fallbackDefaultSprite);
                }
            }
            finally
            {
                activeTokenSources.Remove(cts);
                // The slot entry is removed only if this request still owns it; otherwise a
                // finishing old request would delete a newer request's entry.
                if (IsLatestRequest(uiImage, cts)) activeImageRequests.Remove(uiImage);
                cts.Dispose();
            }
        }
        else
        {
            SupersedeImageRequest(uiImage, null);
            SetShimmerActive(uiImage, false);
            ApplySprite(uiImage, fallbackDefaultSprite);
            if (SceneManager.GetActiveScene().name == "MainMenuScene")
            {
                UiManager.Instance.SetLoadingScreen(false);
                UiManager.Instance.SetNoInternetScreen(true, true);
                UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            }
        }
    }

    async Task ImageDownloadCallBack(string url, UnityEngine.UI.Image uiImage, CancellationTokenSource cts)
    {
        var token = cts.Token;
        // A cache hit returns without awaiting, so the sprite is applied in the same frame and the
        // shimmer is never shown.
        if (TryGetLiveCachedSprite(url, out var cachedSprite))
        {
            TouchImageCache(url);
            SetShimmerActive(uiImage, false);
            ApplyImageForTarget(uiImage, cachedSprite, url);
            return;
        }

        SetShimmerActive(uiImage, true);
        Transform loadingTransform = uiImage.transform.Find("Loading");
        if (loadingTransform != null) loadingTransform.gameObject.SetActive(true);

        Sprite sprite;
        try
        {
            sprite = await AwaitSharedDownload(GetOrStartSharedDownloadAsync(url), token);
        }
        catch (TimeoutException)
        {
            // Only the latest request for this exact slot should commit the fallback - if a
            // newer DownloadImage call has already taken over `uiImage`, leave its state alone.
            if (IsLatestRequest(uiImage, cts))
            {
                SetShimmerActive(uiImage, false);
                ApplySprite(uiImage, fallbackDefaultSprite);
            }
            return;
        }
        catch (OperationCanceledException)
        {
            if (IsLatestRequest(uiImage, cts))
            {
                SetShimmerActive(uiImage, false);
                ApplySprite(uiImage, fallbackDefaultSprite);
            }
            return;
        }
        catch (Exception)
        {
            if (IsLatestRequest(uiImage, cts))
            {
                SetShimmerActive(uiImage, false);
                ApplySprite(uiImage, fallbackDefaultSprite);
            }
            return;
        }

        // The Image may have been destroyed by Unity while we were awaiting - touching it would
        // throw MissingReferenceException. Just bail out silently; the screen that owned it is
        // already gone, so there's nothing for us to restore.
        if (uiImage == null) return;

        // This request may have been superseded by a newer call for the same slot while we
        // were waiting for the shared download - don't overwrite the newer request's state.
        if (!IsLatestRequest(uiImage, cts)) return;

        SetShimmerActive(uiImage, false);

        if (sprite != null)
        {
            ApplyImageForTarget(uiImage, sprite, url);
        }
        else
        {
            ApplySprite(uiImage, fallbackDefaultSprite);
        }
    }

    // Starts one shared download per URL that actually hits the network - any other caller
    // asking for the same URL while one is in flight gets handed the same task instead of
    // spending its own semaphore slot and re-requesting the same thing. The shared download
    // runs under its OWN dedicated token and is only cancelled by a global cancel
    // (via activeTokenSources in CancelAllDownloads), never by any single caller.
    Task<Sprite> GetOrStartSharedDownloadAsync(string url)
    {
        if (inFlightDownloads.TryGetValue(url, out var existingTask))
        {
            return existingTask;
        }

        // The shared download gets its own token source instead of the first caller's, so one slot
        // being superseded cannot abort a download that other slots are waiting for. It is added
        // to activeTokenSources so that CancelAllDownloads can still stop it.
        var sharedCts = new CancellationTokenSource();
        activeTokenSources.Add(sharedCts);

        var task = RunSharedDownloadAsync(url, sharedCts);
        // The task is stored only after RunSharedDownloadAsync has returned it. If that method
        // completed synchronously, its finally would already have run Remove, and this line would
        // leave behind an entry holding a finished task.
        inFlightDownloads[url] = task;
        return task;
    }

    async Task<Sprite> RunSharedDownloadAsync(string url, CancellationTokenSource sharedCts)
    {
        try
        {
            return await FetchAndCacheMasterSpriteAsync(url, sharedCts.Token);
        }
        finally
        {
            // Removing the URL in finally lets a failed or cancelled download be retried by the
            // next request, instead of every later caller receiving the same faulted task.
            inFlightDownloads.Remove(url);
            activeTokenSources.Remove(sharedCts);
            sharedCts.Dispose();
        }
    }

    // Lets `callerToken` (typically a per-call CTS) stop *this caller* from waiting, without
    // ever cancelling the shared download other callers may still be depending on. Pre-
    // cancellation is still honored: if the caller's own token is already canceled, it's
    // rethrown immediately.
    static async Task<Sprite> AwaitSharedDownload(Task<Sprite> sharedTask, CancellationToken callerToken)
    {
        // A completed shared task, or a caller token that can never be cancelled, needs no race,
        // so the shared task is awaited directly and its result or exception passes straight
        // through.
        if (sharedTask.IsCompleted || !callerToken.CanBeCanceled)
        {
            return await sharedTask;
        }

        // The caller's cancellation only completes this side signal; it never cancels the shared
        // task, so other callers waiting on the same URL still receive the sprite.
        var callerCancelled = new TaskCompletionSource<bool>();
        // Disposing the registration when the scope ends detaches the callback, so a token that is
        // cancelled later does not keep this closure alive.
        using (callerToken.Register(() => callerCancelled.TrySetResult(true)))
        {
            // Whichever finishes first wins. If the signal wins, this caller throws
            // OperationCanceledException while the shared download keeps running and still fills
            // imageCache for later requests.
            var winner = await Task.WhenAny(sharedTask, callerCancelled.Task);
            if (winner != sharedTask)
            {
                callerToken.ThrowIfCancellationRequested();
            }

            // Reached when the shared task won, or when the signal fired without the token
            // reporting cancellation. Awaiting again returns the sprite or rethrows the download's
            // own exception.
            return await sharedTask;
        }
    }

    async Task<Sprite> FetchAndCacheMasterSpriteAsync(string url, CancellationToken sharedToken)
    {
        // This waits on the shared token, so a global cancel also releases callers still queued
        // for one of the 30 slots.
        await downloadSemaphore.WaitAsync(sharedToken);
        try
        {
            // A cancel can arrive just after a slot is granted; checking here avoids starting a
            // request that nobody needs.
            sharedToken.ThrowIfCancellationRequested();

            var request = HTTPRequest.CreateGet(url);
            request.DownloadSettings.DisableCache = false;
            request.TimeoutSettings.Timeout = TimeSpan.FromSeconds(20);

            var response = await request.GetHTTPResponseAsync(sharedToken);

            if (response == null || !response.IsSuccess || response.Data == null || response.Data.Length == 0)
            {
                return null;
            }

            // Reject oversized sources before decoding. Identify only reads the header,
            // so it never allocates the full pixel buffer itself.
            if (TryGetImageDimensions(response.Data, out int srcWidth, out int srcHeight)
                && (srcWidth > MAX_SOURCE_IMAGE_DIMENSION || srcHeight > MAX_SOURCE_IMAGE_DIMENSION))
            {
                Debug.LogWarning($"[ImageDownloader] {url} is {srcWidth}x{srcHeight} - exceeds MAX_SOURCE_IMAGE_DIMENSION ({MAX_SOURCE_IMAGE_DIMENSION}), skipping decode to avoid an OOM crash. Using fallback sprite.");
                return null;
            }
            Sprite newSprite;
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);

            // LoadImage resizes the 2x2 placeholder to the decoded size, so the starting
            // dimensions have no effect on the result.
            if (texture.LoadImage(response.Data))
            {
                // ClampToMaxDimension must run before CompressForCache because Blit and ReadPixels
                // work on uncompressed data; compressing first would leave a block-compressed
                // texture to be copied.
                texture.Apply(true);
                texture = ClampToMaxDimension(texture);
                texture = CompressForCache(texture);
                texture.name = url;
                newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                newSprite.name = url;
            }
            else
            {
                // Unity's decoder couldn't read the data - retry with ImageSharp's managed
                // decoder. Anything that also fails there falls through to the fallback sprite.
                Destroy(texture);
                Texture2D decoded = TryDecodeWithImageSharp(response.Data);
                if (decoded == null)
                {
                    return null;
                }

                decoded.name = url;
                newSprite = Sprite.Create(decoded, new Rect(0, 0, decoded.width, decoded.height), new Vector2(0.5f, 0.5f));
                newSprite.name = url;
            }

            // This is checked again after decoding so that a download cancelled part way through
            // is not added to the cache. The sprite just built is not destroyed here.
            sharedToken.ThrowIfCancellationRequested();

            // The sprite is cached before the trim, so the new entry counts toward the cap.
            // Because it has the highest timestamp, it is never the one evicted.
            imageCache[url] = newSprite;
            TouchImageCache(url);
            TrimImageCacheIfOverCap();
            return newSprite;
        }
        finally
        {
            if (downloadSemaphore != null)
            {
                downloadSemaphore.Release();
            }
        }
    }
    public async void DownloadImageAsSprite(string url, Action<Sprite> callback)
    {
        if (string.IsNullOrEmpty(url)) { callback?.Invoke(fallbackDefaultSprite); return; }
        if (!url.StartsWith("http://") && !url.StartsWith("https://")) url = "https://" + url;

        if (TryGetLiveCachedSprite(url, out var cachedSprite))
        {
            TouchImageCache(url);
            callback?.Invoke(cachedSprite);
            return;
        }

        var cts = new CancellationTokenSource();
        activeTokenSources.Add(cts);
        try
        {
            var sprite = await AwaitSharedDownload(GetOrStartSharedDownloadAsync(url), cts.Token);
            callback?.Invoke(sprite != null ? sprite : fallbackDefaultSprite);
        }
        catch (Exception e)
        {
            Debug.LogError($"[ImageDownloader] Preload failed: {e.Message}");
            callback?.Invoke(fallbackDefaultSprite);
        }
        finally
        {
            activeTokenSources.Remove(cts);
            cts.Dispose();
        }
    }

    // Managed decoder via ImageSharp. Decodes to 8-bit RGBA32, flips vertically to match
    // Unity's bottom-up row order, then clamps and compresses like the LoadImage path.
    static Texture2D TryDecodeWithImageSharp(byte[] data)
    {
        try
        {
            using (var rgba = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(data))
            {
                // ImageSharp stores rows from top to bottom, while LoadRawTextureData fills them
                // from the bottom up; without this flip the image would show upside down.
                rgba.Mutate(ctx => ctx.Flip(SixLabors.ImageSharp.Processing.FlipMode.Vertical));

                var tex = new Texture2D(rgba.Width, rgba.Height, TextureFormat.RGBA32, false);
                // RGBA32 uses 4 bytes per pixel, so a 100x50 image needs 20,000 bytes.
                // LoadRawTextureData expects exactly width*height*4 bytes for this format and mip
                // setting.
                var pixels = new byte[rgba.Width * rgba.Height * 4];
                rgba.CopyPixelDataTo(pixels);

                tex.LoadRawTextureData(pixels);
                tex.Apply(true);
                return CompressForCache(ClampToMaxDimension(tex));
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[ImageDownloader] Managed image decode failed: {DescribeWithInnerExceptions(e)}");
            return null;
        }
    }

    // ImageSharp wraps real decode failures in generic wrapper exceptions whose own message
    // is often just a format/plugin name, so the root cause can sit one or two levels deep.
    static string DescribeWithInnerExceptions(Exception ex)
    {
        var parts = new System.Collections.Generic.List<string>();
        for (Exception current = ex; current != null; current = current.InnerException)
        {
            parts.Add($"{current.GetType().Name}: {current.Message}\n{current.StackTrace}");
        }

        return string.Join("\n---\n", parts);
    }

    // Returns the exact pixel size the target Image will actually be displayed at right now,
    // so we can draw a texture that already matches that display size instead of handing over
    // a much larger master and letting the GPU downscale it every frame. Returns false if the
    // layout hasn't been built yet (size would be zero), in which case the caller should fall
    // back to the master sprite untouched.
    bool TryGetTargetPixelSize(UnityEngine.UI.Image uiImage, out int width, out int height)
    {
        width = 0;
        height = 0;
        if (uiImage == null) return false;

        RectTransform rt = uiImage.rectTransform;
        Canvas canvas = uiImage.canvas;
        if (rt == null || canvas == null) return false;

        float rectW = rt.rect.width;
        float rectH = rt.rect.height;
        if (rectW <= 0f || rectH <= 0f) return false;

        // scaleFactor converts UGUI canvas units to real device pixels (accounts for the
        // Canvas Scaler / screen DPI). Falls back to 1:1 if it hasn't been set yet.
        float scaleFactor = canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
        // Sizes are rounded and kept at least 1, so a 100.4x50 rect at scale factor 2.5 becomes
        // 251x125 pixels.
        width = Mathf.Max(1, Mathf.RoundToInt(rectW * scaleFactor));
        height = Mathf.Max(1, Mathf.RoundToInt(rectH * scaleFactor));
        return true;
    }

    // Either hands back the shared master sprite unchanged (target display size >= master, or
    // no usable layout info yet), or a pre-downscaled copy shared across every Image asking
    // for the same URL at the same target size.
    void ApplyImageForTarget(UnityEngine.UI.Image uiImage, Sprite masterSprite, string url)
    {
        if (uiImage == null || masterSprite == null) return;

        Texture2D masterTex = masterSprite.texture;
        if (TryGetTargetPixelSize(uiImage, out int targetW, out int targetH) && masterTex != null)
        {
            // Only ever downscale, never upscale - upscaling past source resolution just smears pixels.
            if (masterTex.width > targetW || masterTex.height > targetH)
            {
                // The key includes the pixel size, so Images showing the same URL at the same size
                // share one downscaled sprite, and different sizes get separate copies.
                string scaledKey = $"{url}|{targetW}x{targetH}";

                if (!scaledSpriteCache.TryGetValue(scaledKey, out var scaledSprite) || scaledSprite == null)
                {
                    Texture2D scaledTex = CreateDownscaledCopy(masterTex, targetW, targetH);
                    scaledTex.name = scaledKey;
                    scaledSprite = Sprite.Create(scaledTex, new Rect(0, 0, scaledTex.width, scaledTex.height), new Vector2(0.5f, 0.5f));
                    scaledSprite.name = scaledKey;
                    scaledSpriteCache[scaledKey] = scaledSprite;
                }

                ApplySprite(uiImage, scaledSprite, isThrowaway: true, scaledKey: scaledKey);
                return;
            }
        }

        ApplySprite(uiImage, masterSprite);
    }

    static Texture2D CreateDownscaledCopy(Texture2D source, int maxWidth, int maxHeight)
    {
        // The smaller of the two ratios keeps the aspect ratio inside the box. For example,
        // 4000x2000 into 2048x2048 gives a scale of 0.512, which produces 2048x1024.
        float scale = Mathf.Min((float)maxWidth / source.width, (float)maxHeight / source.height);
        int newWidth = Mathf.Max(1, Mathf.RoundToInt(source.width * scale));
        int newHeight = Mathf.Max(1, Mathf.RoundToInt(source.height * scale));

        RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight, 0, RenderTextureFormat.ARGB32);
        // The previous active render target is saved so it can be put back after ReadPixels, which
        // reads from RenderTexture.active.
        RenderTexture previous = RenderTexture.active;
        Graphics.Blit(source, rt);
        RenderTexture.active = rt;

        Texture2D result = new Texture2D(newWidth, newHeight, TextureFormat.RGBA32, false);
        result.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        result.Apply(true);

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(rt);
        return result;
    }

    // Caps stored texture dimensions at MAX_CACHED_TEXTURE_DIMENSION before Compress() runs,
    // since this has to be applied at load time.
    static Texture2D ClampToMaxDimension(Texture2D source)
    {
        if (source.width <= MAX_CACHED_TEXTURE_DIMENSION && source.height <= MAX_CACHED_TEXTURE_DIMENSION)
        {
            return source;
        }

        Texture2D downscaled = CreateDownscaledCopy(source, MAX_CACHED_TEXTURE_DIMENSION, MAX_CACHED_TEXTURE_DIMENSION);
        Destroy(source);
        return downscaled;
    }

    // ImageSharp's own header-only dimension probe - cheaper than a full Load<Rgba32> just
    // to find out the source is unusable - before we commit to allocating a buffer for it.
    static bool TryGetImageDimensions(byte[] data, out int width, out int height)
    {
        width = 0;
        height = 0;
        try
        {
            var info = SixLabors.ImageSharp.Image.Identify(data);
            if (info == null)
            {
                return false;
            }

            width = info.Width;
            height = info.Height;
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Only use this on fresh textures that are about to be stored in the cache.
    static Texture2D CompressForCache(Texture2D source)
    {
        // Block-compressed textures need dimensions aligned to a 4x4 block boundary -
        // Compress() fails if source dimensions aren't multiples of 4, and sprite textures
        // exist at all sorts of odd sizes.
        int alignedWidth = (source.width + 3) / 4 * 4;
        int alignedHeight = (source.height + 3) / 4 * 4;

        if (alignedWidth == source.width && alignedHeight == source.height)
        {
            source.Compress(true);
            return source;
        }

        // Stretch the source onto a block-aligned copy (at most 3 px of padding per axis),
        // then compress that copy instead.
        {
            RenderTexture rt = RenderTexture.GetTemporary(alignedWidth, alignedHeight, 0, RenderTextureFormat.ARGB32);
            RenderTexture previous = RenderTexture.active;
            // Blit stretches the image to fill the aligned size, so up to 3 pixels are spread
            // across the image rather than added as a transparent border.
            Graphics.Blit(source, rt);
            RenderTexture.active = rt;

            Texture2D aligned = new Texture2D(alignedWidth, alignedHeight, TextureFormat.RGBA32, false);
            aligned.ReadPixels(new Rect(0, 0, alignedWidth, alignedHeight), 0, 0);
            aligned.Apply(true);

            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(rt);
            Destroy(source);

            aligned.Compress(true);
            return aligned;
        }
    }

    void ApplySprite(UnityEngine.UI.Image uiImage, Sprite sprite, bool isThrowaway = false, string scaledKey = null)
    {
        if (uiImage == null)
        {
            return;
        }

        // Always release whatever this Image was previously showing before overwriting its
        // reference - otherwise swapping from one scaled sprite to another (or to the
        // master) silently drops the last reference to the old one without ever
        // decrementing its shared ref count, leaking one entry in both dictionaries per
        // swap.
        if (perInstanceScaledSprites.TryGetValue(uiImage, out var previous) && previous != null && previous != sprite)
        {
            ReleaseScaledSpriteReference(uiImage, previous);
        }

        if (isThrowaway)
        {
            perInstanceScaledSprites[uiImage] = sprite;
            perInstanceScaledKeys[uiImage] = scaledKey;
            // Every throwaway assignment adds one reference. ReleaseScaledSpriteReference removes
            // one, and the texture is destroyed when the count reaches zero.
            scaledSpriteRefCounts[sprite] = scaledSpriteRefCounts.TryGetValue(sprite, out var existingRefCount) ? existingRefCount + 1 : 1;
        }
        else
        {
            perInstanceScaledSprites.Remove(uiImage);
            perInstanceScaledKeys.Remove(uiImage);
        }

        uiImage.sprite = sprite;
        uiImage.enabled = true;
        Transform loadingTransform = uiImage.transform.Find("Loading");
        if (loadingTransform != null) loadingTransform.gameObject.SetActive(false);
        trackedImages.Add(uiImage);
    }

    // Shared between ApplySprite's swap path and SweepDestroyedImageReferences - drops one
    // owner's reference to a scaled sprite and only frees its backing texture/ref-count
    // entry once no other Image is still showing that same shared instance.
    void ReleaseScaledSpriteReference(UnityEngine.UI.Image uiImage, Sprite sprite)
    {
        // The key is read before the sprite null check so that a stale key entry is cleared even
        // when the sprite is already gone.
        perInstanceScaledKeys.TryGetValue(uiImage, out var scaledKey);
        perInstanceScaledKeys.Remove(uiImage);

        if (sprite == null) return;

        if (scaledSpriteRefCounts.TryGetValue(sprite, out var refCount))
        {
            refCount--;
            if (refCount <= 0)
            {
                scaledSpriteRefCounts.Remove(sprite);
                if (scaledKey != null) scaledSpriteCache.Remove(scaledKey);
                if (sprite.texture != null) Destroy(sprite.texture);
                Destroy(sprite);
            }
            else
            {
                scaledSpriteRefCounts[sprite] = refCount;
            }
        }
        else
        {
            // Not tracked as shared - defensive cleanup only.
            if (sprite.texture != null) Destroy(sprite.texture);
            Destroy(sprite);
        }
    }

    // Shows or hides the ShimmerEffect under this Image (if any) while it is loading.
    void SetShimmerActive(UnityEngine.UI.Image uiImage, bool isActive)
    {
        if (uiImage == null) return;

        ShimmerEffect shimmer = uiImage.GetComponentInChildren<ShimmerEffect>(true);
        if (shimmer != null)
        {
            if (isActive) shimmer.Show(); else shimmer.Hide();
        }
    }
    // -------------------------------
    // CANCELLATION & MEMORY CLEANUP LOGIC
    // -------------------------------
    public void CancelAllDownloads()
    {
        Debug.Log("[ImageDownloader] Cancelling all active downloads.");
        // A snapshot is taken first because cancelling can run continuations synchronously, and
        // their finally blocks remove entries from this set.
        foreach (var cts in activeTokenSources.ToList())
        {
            try
            {
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // CTS already disposed; ignore.
            }
        }

        // Drop stale UI slot links so a later, unrelated DownloadImage call isn't considered
        // superseded by a request that no longer exists.
        activeImageRequests.Clear();
    }
    /// <summary>
    /// Resets the downloader for a fresh start. 
    /// Call this when a "Retry" is triggered to clear old images and stop stale tasks.
    /// </summary>
    public void ResetDownloader(bool cancelActive = false)
    {
        if (cancelActive)
            CancelAllDownloads();

        //Reset local tracking
        foreach (var img in trackedImages)
        {
            if (img != null)
            {
                img.sprite = null;
                img.enabled = false; // Ensure it's hidden so no grey box shows
            }
        }
        trackedImages.Clear();

        foreach (var kvp in imageCache)
        {
            if (kvp.Value != null)
            {
                if (kvp.Value.texture != null) Destroy(kvp.Value.texture);
                Destroy(kvp.Value);
            }
        }
        imageCache.Clear();
        imageCacheTouchOrder.Clear();
        imageCacheTouchCounter = 0;

        //Also release the per-instance downscaled sprites + shared downscaled cache,
        //so those don't silently carry over into the next session either.
        var releasedScaledSprites = new HashSet<Sprite>();
        foreach (var kvp in perInstanceScaledSprites)
        {
            // The set makes sure a sprite shared by several Images is destroyed only once.
            if (kvp.Value != null && releasedScaledSprites.Add(kvp.Value))
            {
                if (kvp.Value.texture != null) Destroy(kvp.Value.texture);
                Destroy(kvp.Value);
            }
        }
        perInstanceScaledSprites.Clear();
        perInstanceScaledKeys.Clear();
        scaledSpriteCache.Clear();
        scaledSpriteRefCounts.Clear();
    }

    void TouchImageCache(string url)
    {
        imageCacheTouchOrder[url] = ++imageCacheTouchCounter;
    }

    // Evicts the least-recently-used master sprites once we go over
    // MAX_CACHED_MASTER_SPRITES. Only touches imageCache itself - downscaled copies held
    // by per-instance ui state (perInstanceScaledSprites) are never destroyed from here,
    // since a currently-visible list row may still be using one.
    void TrimImageCacheIfOverCap()
    {
        int overflow = imageCache.Count - MAX_CACHED_MASTER_SPRITES;
        if (overflow <= 0) return;

        // Ordering by last-touch timestamp: lowest value = least recently used.
        var keysByLeastRecentlyUsed = imageCache.Keys
            .OrderBy(url => imageCacheTouchOrder.TryGetValue(url, out int seq) ? seq : 0)
            .ToList();

        foreach (var url in keysByLeastRecentlyUsed.Take(overflow))
        {
            // Deliberately NOT destroying here - a master sprite evicted from
            // imageCache may still be referenced by a currently-visible UI Image.
            // Reloading it just re-decodes on demand via the normal miss path.
            imageCache.Remove(url);
            imageCacheTouchOrder.Remove(url);
        }
    }

    // Drops cache entries (and any derived shared scaled sprites/textures) whose URL matches
    // one of the given entries, so a later reload doesn't keep showing a stale local copy.
    public void EvictUrls(IEnumerable<string> urls)
    {
        foreach (var url in urls)
        {
            if (imageCache.TryGetValue(url, out var sprite) && sprite != null)
            {
                if (sprite.texture != null) Destroy(sprite.texture);
                Destroy(sprite);
            }
            imageCache.Remove(url);
            imageCacheTouchOrder.Remove(url);

            var urlPrefix = url + "|";
            // Scaled keys use the form "url|WxH", so the "|" suffix avoids matching another URL
            // that merely begins with this one.
            foreach (var scaledKey in scaledSpriteCache.Keys.Where(k => k.StartsWith(urlPrefix)).ToList())
            {
                if (scaledSpriteCache.TryGetValue(scaledKey, out var scaledSprite) && scaledSprite != null)
                {
                    // Per-Image entries still refer to these destroyed sprites. Unity then reports
                    // them as null, and the release and sweep code skips null sprites.
                    scaledSpriteRefCounts.Remove(scaledSprite);
                    if (scaledSprite.texture != null) Destroy(scaledSprite.texture);
                    Destroy(scaledSprite);
                }
                scaledSpriteCache.Remove(scaledKey);
            }
        }

        SweepDestroyedImageReferences();
    }

    /// <summary>
    /// Removes per-instance tracking for Images that have since been destroyed (e.g. their
    /// row was replaced when the UI rebuilt). Without this, perInstanceScaledSprites slowly
    /// accumulates dead {key, value} pairs across navigation.
    /// </summary>
    public void SweepDestroyedImageReferences()
    {
        // Collect first - ReleaseScaledSpriteReference and the Remove below modify the
        // dictionaries, so a clean snapshot avoids modifying a collection mid-enumeration.
        var deadImages = perInstanceScaledSprites.Keys.Where(image => image == null).ToList();
        foreach (var image in deadImages)
        {
            if (perInstanceScaledSprites.TryGetValue(image, out var sprite) && sprite != null)
            {
               ReleaseScaledSpriteReference(image, sprite);
            }
            perInstanceScaledSprites.Remove(image);
        }

        var deadRequests = activeImageRequests.Keys.Where(image => image == null).ToList();
        foreach (var image in deadRequests) activeImageRequests.Remove(image);

        trackedImages.RemoveWhere(image => image == null);
    }

    bool TryGetLiveCachedSprite(string url, out Sprite sprite)
    {
        // The texture check catches a sprite whose texture was destroyed elsewhere. The stale
        // entry is dropped and the URL is downloaded again.
        if (imageCache.TryGetValue(url, out sprite) && sprite != null && sprite.texture != null)
        {
            return true;
        }

        imageCache.Remove(url);
        imageCacheTouchOrder.Remove(url);
        sprite = null;
        return false;
    }

    // True only when the given sprite is the shared master instance cached for some URL,
    // not a per-URL downscaled copy (which is per-Image-size and throwaway).
    public bool IsCachedMasterSprite(Sprite sprite)
    {
        if (sprite == null) return false;
        return imageCache.ContainsValue(sprite);
    }

    public bool IsVideoUrl(string url)
    {
        if (string.IsNullOrEmpty(url)) return false;
        string lowerUrl = url.ToLower();
        return lowerUrl.EndsWith(".mp4") || lowerUrl.EndsWith(".mov") || lowerUrl.EndsWith(".webm");
    }

    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.imagedownloaderAction?.Invoke();
        }
        else
        {
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // The check runs again 0.4 seconds later through Invoke, which depends on this
        // MonoBehaviour staying enabled.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.imagedownloaderAction.Invoke();
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
