using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

/// <summary>
/// The app's string tables and the font for each language. A table is a flat JSON object of
/// key to text in StreamingAssets/Localization/&lt;language&gt;.json; the language is the one
/// GameSessionManager holds (set from the desktop host's user details), with English as the
/// fallback table. One instance lives across scene loads.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance { get; private set; }

    private const string DefaultLanguage = "en";
    private const string TablesFolder = "Localization";

    /// <summary>
    /// The language code of the loaded table ("en", "hi", ...). Empty until the first table is
    /// loaded, which the loading screens wait for.
    /// </summary>
    public string currentLanguage;

    [Header("Fonts")]
    public TMP_FontAsset englishFont;
    public TMP_FontAsset tamilFont;
    public TMP_FontAsset teluguFont;
    public TMP_FontAsset hindiFont;
    public TMP_FontAsset marathiFont;
    public TMP_FontAsset gujaratiFont;
    public TMP_FontAsset bengaliFont;
    public TMP_FontAsset kanadaFont;
    public TMP_FontAsset malayalamFont;
    public TMP_FontAsset punjabiFont;

    private Dictionary<string, string> table = new Dictionary<string, string>();
    private Dictionary<string, string> fallbackTable = new Dictionary<string, string>();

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
            return;
        }

        InitLoadLanguage();
    }

    /// <summary>
    /// Loads the table of the session's language and rewrites every LocalizedText in the scene.
    /// A language without a table uses the English one.
    /// </summary>
    public void InitLoadLanguage()
    {
        string language = GameSessionManager.Instance != null && !string.IsNullOrEmpty(GameSessionManager.Instance.language)
            ? GameSessionManager.Instance.language.Trim().ToLowerInvariant()
            : DefaultLanguage;

        fallbackTable = LoadTable(DefaultLanguage) ?? new Dictionary<string, string>();
        Dictionary<string, string> loaded = language == DefaultLanguage ? fallbackTable : LoadTable(language);
        if (loaded == null)
        {
            Debug.LogWarning($"[LocalizationManager] No table for '{language}', using '{DefaultLanguage}'.");
            language = DefaultLanguage;
            loaded = fallbackTable;
        }

        table = loaded;
        currentLanguage = language;
        Debug.Log($"[LocalizationManager] Language '{currentLanguage}' loaded ({table.Count} entries).");

        foreach (LocalizedText text in FindObjectsByType<LocalizedText>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            text.Refresh();
        }
    }

    /// <summary>
    /// The text for a key in the current language, else in English, else the key itself, so a
    /// caller can tell a missing entry by getting its key back.
    /// </summary>
    public string GetText(string key)
    {
        if (string.IsNullOrEmpty(key)) return key;
        if (table.TryGetValue(key, out string value)) return value;
        if (fallbackTable.TryGetValue(key, out value)) return value;
        return key;
    }

    /// <summary>The text for a key with its {0}, {1}... placeholders filled from args.</summary>
    public string GetFormattedText(string key, params object[] args)
    {
        string format = GetText(key);
        try
        {
            return string.Format(format, args);
        }
        catch (FormatException)
        {
            Debug.LogWarning($"[LocalizationManager] Text for '{key}' does not take {args.Length} values.");
            return format;
        }
    }

    /// <summary>Sets the font that has the current language's script on a text.</summary>
    public void ApplyCorrectFont(TextMeshProUGUI text)
    {
        if (text == null) return;
        TMP_FontAsset font = GetFont(currentLanguage);
        if (font != null) text.font = font;
    }

    private TMP_FontAsset GetFont(string language)
    {
        switch (language)
        {
            case "ta": return tamilFont;
            case "te": return teluguFont;
            case "hi": return hindiFont;
            case "mr": return marathiFont;
            case "gu": return gujaratiFont;
            case "bn": return bengaliFont;
            case "kn": return kanadaFont;
            case "ml": return malayalamFont;
            case "pa": return punjabiFont;
            default: return englishFont;
        }
    }

    private static Dictionary<string, string> LoadTable(string language)
    {
        string path = Path.Combine(Application.streamingAssetsPath, TablesFolder, language + ".json");
        if (!File.Exists(path)) return null;
        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                   ?? new Dictionary<string, string>();
        }
        catch (Exception e)
        {
            Debug.LogError($"[LocalizationManager] Could not read {path}: {e.Message}");
            return null;
        }
    }
}
