using System.Collections;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Single persistent downloader that saves bundles under persistentDataPath and checks each one
/// before reporting success.
/// </summary>
public class AssetBundleDownloader : MonoBehaviour
{
    public static AssetBundleDownloader instance;
    private string _persistentRoot;

    // Tracks the current in-flight download (if any) so callers can force-abort it.
    // e.g., when the user cancels the download from the UI.
    private UnityWebRequest currentRequest;

    public string LastError { get; private set; }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        _persistentRoot = Application.persistentDataPath;
    }

    private void OnDestroy()
    {
        // Only clear if we're being destroyed and it's currently this instance
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Aborts the currently-running download request, if any. Safe to call
    /// from the UI — if nothing is downloading it just no-ops.
    /// </summary>
    public void AbortCurrentDownload()
    {
        if (currentRequest == null) return;
        try
        {
            if (!currentRequest.isDone)
            {
                currentRequest.Abort();
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[Downloader] Error aborting in-flight request: {ex.Message}");
        }
        finally
        {
            try { currentRequest.Dispose(); } catch { /* already disposed by coroutine, fine */ }
            currentRequest = null;
        }
    }

    /// <summary>
    /// Coroutine that calls onComplete once with false on path, cancel, network or integrity
    /// failure, and once with true after validation.
    /// </summary>
    public IEnumerator DownloadDirectly(string url, string relativePath, string version, Action<float> onProgress, Action<bool> onComplete)
    {
        // 1. DECODE & PREPARE PATH
        string fileName;
        string fullSavePath;
        try
        {
            // Only the file name comes from the unescaped path; the directory part keeps its
            // escaped form.
            string decodedPath = UnityWebRequest.UnEscapeURL(relativePath);

            fileName = Path.GetFileName(decodedPath);
            string relativeDir = Path.GetDirectoryName(relativePath);
            fullSavePath = Path.Combine(_persistentRoot, relativeDir, fileName);
            // Rejects relative paths such as "../x" that would leave the persistent data folder.
            if (!IsUnderPersistentRoot(fullSavePath))
            {
                throw new InvalidOperationException("path resolves outside the persistent data folder");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"<color=red>[Downloader] Could not resolve save path for '{relativePath}': {ex.Message}. Skipping.</color>");
            onComplete?.Invoke(false);
            yield break;
        }

        // Clear any error from a previous attempt at this same bundle,
        // so a stale error message doesn't leak into the next retry.
        LastError = "";

        if (DatabaseManager.Instance != null && DatabaseManager.isDownloadCancelled)
        {
            Debug.LogWarning($"<color=red>[Downloader] CANCELLED: {fileName}. Download was cancelled by user.</color>");
            onComplete?.Invoke(false);
            yield break;
        }

        // Make sure the local nested folders exist before we try to save into them
        string directory = Path.GetDirectoryName(fullSavePath);
        if (!Directory.Exists(directory))
        {
            // CreateDirectory builds every missing nested folder in one call.
            Directory.CreateDirectory(directory);
        }

        // Make sure no stale/partial file from a previous attempt is sitting at
        // the destination path.
        if (File.Exists(fullSavePath))
        {
            try
            {
                File.Delete(fullSavePath);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[Downloader] Could not delete existing file before download: {ex.Message}");
            }
        }

        // 2. DOWNLOAD
        UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);

        // Track it before SendWebRequest so AbortCurrentDownload() can reach it
        // from the UI.
        currentRequest = uwr;
        try
        {
            using (uwr)
            {
                // Streams straight to disk rather than into memory, so large bundles do not sit in
                // RAM.
                var handler = new DownloadHandlerFile(fullSavePath);
                // Prevent the corrupted file from sitting on the disk
                handler.removeFileOnAbort = true;
                uwr.downloadHandler = handler;
                // No limit on the whole transfer (uwr.timeout counts from the start, so a large bundle
                // on a slow link could never finish): the loop below aborts the request once no byte
                // has arrived for 30 seconds.
                const float stallTimeout = 30f;
                ulong lastDownloadedBytes = 0;
                float lastByteTime = Time.realtimeSinceStartup;

                var operation = uwr.SendWebRequest();
                while (!operation.isDone)
                {
                    // Check cancellation flag immediately during download
                    if (DatabaseManager.Instance != null && DatabaseManager.isDownloadCancelled)
                    {
                        Debug.LogWarning($"<color=red>[Downloader] CANCELLED during download: {fileName}. Download was cancelled by user.</color>");
                        uwr.Abort();
                        onComplete?.Invoke(false);
                        yield break;
                    }

                    // Freeze the download mid-way until internet is back
                    if (DatabaseManager.Instance != null)
                    {
                        // Waits on the DatabaseManager coroutine and blocks the loop until
                        // internet is back.
                        yield return DatabaseManager.Instance.StartCoroutine("WaitForInternet");
                    }

                    // Leaves the loop early on a connection error so the failure branch below
                    // reports it.
                    if (uwr.result == UnityWebRequest.Result.ConnectionError)
                        break;

                    if (uwr.downloadedBytes != lastDownloadedBytes)
                    {
                        lastDownloadedBytes = uwr.downloadedBytes;
                        lastByteTime = Time.realtimeSinceStartup;
                    }
                    else if (Time.realtimeSinceStartup - lastByteTime > stallTimeout)
                    {
                        // Aborted like a timed-out request: the failure branch below reports it.
                        uwr.Abort();
                        break;
                    }

                    onProgress?.Invoke(uwr.downloadProgress);
                    yield return null;
                }

                // Check that the request succeeded, then do a hard integrity check
                // by opening the bundle file with Unity's AssetBundle loader.
                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    LastError = "Network Error: " + uwr.error;
                    onComplete?.Invoke(false);
                }
                else
                {
                    // Make sure any stale copy of this bundle in memory is gone
                    // before opening the freshly-downloaded file.
                    ForceUnloadSpecificBundle(fileName);

                    // Hard validate the file we just saved.
                    string validationError;
                    if (!IsValidAssetBundleFile(fullSavePath, out validationError, true))
                    {
                        Debug.LogError($"❌ [Downloader] Downloaded file failed integrity check ({validationError}): {fileName}. Deleting and reporting failure so it gets retried.");
                        LastError = "Corrupted download: " + validationError;
                        try
                        {
                            if (File.Exists(fullSavePath)) File.Delete(fullSavePath);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning($"[Downloader] Failed to delete corrupted file: {ex.Message}");
                        }
                        onComplete?.Invoke(false);
                    }
                    else
                    {
                        Debug.Log($"✅ [Downloader] Saved and validated: {fileName}");
                        // Forces progress to 1 because downloadProgress may not reach exactly 1
                        // before isDone.
                        onProgress?.Invoke(1f);
                        onComplete?.Invoke(true);
                    }
                }
            }
        }
        finally
        {
            // Cleared in finally so even an early yield break leaves no stale request for the
            // abort call.
            currentRequest = null;
        }

        // Encourage release of temporary memory
        Resources.UnloadUnusedAssets();
    }

    private bool IsUnderPersistentRoot(string path)
    {
        // A trailing separator is added so a sibling folder like "/data2" does not match "/data"
        // as a prefix.
        string root = Path.GetFullPath(string.IsNullOrEmpty(_persistentRoot) ? "." : _persistentRoot)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Verifies that the file at <paramref name="path"/> exists, is not empty and
    /// can be opened as a Unity AssetBundle. The test bundle is unloaded right
    /// away so nothing is left loaded.
    /// </summary>
    public static bool IsValidAssetBundleFile(string path, out string failureReason, bool unloadAllLoadedObjects = false)
    {
        failureReason = null;

        if (!File.Exists(path))
        {
            failureReason = "File does not exist";
            return false;
        }

        // A zero-byte file can exist after an interrupted write, so it is rejected before any load
        // is tried.
        if (new FileInfo(path).Length <= 0)
        {
            failureReason = "File is empty (0 bytes)";
            return false;
        }

        AssetBundle testBundle;
        try
        {
            testBundle = AssetBundle.LoadFromFile(path);
        }
        catch (Exception ex)
        {
            failureReason = "Exception while loading bundle: " + ex.Message;
            return false;
        }

        if (testBundle == null)
        {
            failureReason = "AssetBundle.LoadFromFile returned null (corrupted or invalid bundle)";
            return false;
        }
        // Release the test copy immediately so nothing is left loaded.
        testBundle.Unload(unloadAllLoadedObjects);
        return true;
    }

    /// <summary>
    /// Find and unload the first already-loaded AssetBundle whose name matches
    /// <paramref name="bundleName"/>, with or without its extension.
    /// </summary>
    private void ForceUnloadSpecificBundle(string bundleName)
    {
        // Stops at the first match, so only one bundle with that name is unloaded.
        var allBundles = AssetBundle.GetAllLoadedAssetBundles();
        foreach (var bundle in allBundles)
        {
            // name is typically the bundle file name (e.g., "AssetBundle_Sand_Newmap_1094_706_21_2.ab")
            if (string.Equals(bundle.name, bundleName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(bundle.name, Path.GetFileNameWithoutExtension(bundleName), StringComparison.OrdinalIgnoreCase))
            {
                // unloadAllLoadedObjects: true so any faulty textures/materials are freed too.
                bundle.Unload(true);
                Debug.Log($"[Downloader] Unloaded bundle to free RAM: {bundle.name}");
                return;
            }
        }
    }

}
