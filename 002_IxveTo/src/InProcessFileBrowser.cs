/*
 * Shows a modal file picker built entirely in code. Open resets the shared static state, picks a
 * starting folder and builds a full-screen overlay canvas. Populate then fills a scrolling list
 * with one button for each subfolder and each matching file. Clicking a folder row or the Up
 * button, or typing in the search box, changes currentDirectory or searchQuery and rebuilds the
 * list from scratch. Clicking a file or Cancel copies the stored callback, tears the UI down
 * through Close and then invokes the callback, so the overlay is gone before the callback runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Minimal in-process file browser.
/// Lets the user navigate directories, pick a file with an allowed extension,
/// and search/filter the current directory with a text field.
/// </summary>
public static class InProcessFileBrowser
{
    /// <summary>
    /// Panel size is in reference pixels of the 1920x1080 CanvasScaler set up in BuildUI, so the
    /// panel scales along with the screen instead of staying a fixed pixel size.
    /// </summary>
    private const float PanelWidth = 1500f;
    private const float PanelHeight = 900f;
    /// <summary>
    /// Height of every list row. CreateRow uses it as both preferred and minimum height, so the
    /// vertical layout never squeezes rows.
    /// </summary>
    private const float RowHeight = 40f;

    /// <summary>
    /// All UI references and picker settings are static, so they describe the single open browser.
    /// Close nulls the UI references and callbacks, and Populate checks contentRoot before doing
    /// anything.
    /// </summary>
    private static GameObject rootObject;
    private static RectTransform contentRoot;
    private static Text pathLabel;
    private static InputField searchField;

    /// <summary>
    /// Full path of the folder being listed. Folder rows and GoUp change it, and each change is
    /// followed by Populate.
    /// </summary>
    private static string currentDirectory;
    /// <summary>
    /// Suffixes matched case-insensitively against the ends of file paths. An empty array means no
    /// files are listed, only folders.
    /// </summary>
    private static string[] allowedExtensions;
    private static Action<string> onPicked;
    private static Action onCancelled;
    /// <summary>
    /// Substring filter on names. It is kept when navigating to another folder, so the same filter
    /// applies there until the search text changes.
    /// </summary>
    private static string searchQuery = "";

    /// <summary>
    /// Calling Open while a browser is showing replaces it: Close destroys the old overlay and
    /// drops its callbacks without invoking the cancel callback. A null extensions array becomes
    /// empty.
    /// </summary>
    public static void Open(string title, string[] extensions, Action<string> pickedCallback, Action cancelledCallback)
    {
        Close();

        allowedExtensions = extensions ?? Array.Empty<string>();
        onPicked = pickedCallback;
        onCancelled = cancelledCallback;
        searchQuery = "";

        // Starts in the user's Pictures folder when it exists, otherwise in the user profile
        // folder.
        currentDirectory = Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures))
            ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
            : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        // BuildUI has to run before Populate, because Populate returns early while contentRoot is
        // null.
        BuildUI(title);
        Populate();
    }

    /// <summary>
    /// Object.Destroy removes the overlay at the end of the frame. The fields are cleared at once,
    /// so later Populate calls do nothing and stale callbacks cannot fire.
    /// </summary>
    private static void Close()
    {
        if (rootObject != null)
        {
            UnityEngine.Object.Destroy(rootObject);
        }

        rootObject = null;
        contentRoot = null;
        pathLabel = null;
        searchField = null;
        onPicked = null;
        onCancelled = null;
    }

    private static void BuildUI(string title)
    {
        // Buttons and the input field need an EventSystem to receive clicks. One is created only
        // when the scene has none, and Close leaves it in place.
        if (EventSystem.current == null)
        {
            var eventSystemObject = new GameObject("InProcessFileBrowser_EventSystem");
            eventSystemObject.AddComponent<EventSystem>();
            eventSystemObject.AddComponent<StandaloneInputModule>();
        }

        rootObject = new GameObject("InProcessFileBrowser");
        var canvas = rootObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws the overlay above canvases with a lower sort order.
        canvas.sortingOrder = 30000;

        var scaler = rootObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);

        rootObject.AddComponent<GraphicRaycaster>();

        // Full-screen, semi-transparent image behind the panel. As a raycast target it takes
        // pointer clicks that would otherwise reach UI under the overlay.
        var backdrop = CreateUIObject("Backdrop", rootObject.transform);
        var backdropRect = backdrop.GetComponent<RectTransform>();
        backdropRect.anchorMin = Vector2.zero;
        backdropRect.anchorMax = Vector2.one;
        backdropRect.offsetMin = Vector2.zero;
        backdropRect.offsetMax = Vector2.zero;
        var backdropImage = backdrop.AddComponent<Image>();
        backdropImage.color = new Color(0f, 0f, 0f, 0.6f);

        var panel = CreateUIObject("Panel", rootObject.transform);
        var panelRect = panel.GetComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(0.5f, 0.5f);
        panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        panelRect.pivot = new Vector2(0.5f, 0.5f);
        panelRect.sizeDelta = new Vector2(PanelWidth, PanelHeight);
        var panelImage = panel.AddComponent<Image>();
        panelImage.color = new Color(0.12f, 0.12f, 0.12f, 0.98f);

        // Header rows are stacked down from the panel's top edge: the title spans 8 to 44, the
        // path row 48 to 78 and the search row 84 to 116. The list starts at 122.
        var titleObj = CreateUIObject("Title", panel.transform);
        var titleRect = titleObj.GetComponent<RectTransform>();
        titleRect.anchorMin = new Vector2(0f, 1f);
        titleRect.anchorMax = new Vector2(1f, 1f);
        titleRect.pivot = new Vector2(0.5f, 1f);
        titleRect.sizeDelta = new Vector2(0f, 36f);
        titleRect.anchoredPosition = new Vector2(0f, -8f);
        var titleText = titleObj.AddComponent<Text>();
        titleText.text = title;
        titleText.font = GetDefaultFont();
        titleText.fontSize = 20;
        titleText.alignment = TextAnchor.MiddleCenter;
        titleText.color = Color.white;

        var pathRow = CreateUIObject("PathRow", panel.transform);
        var pathRowRect = pathRow.GetComponent<RectTransform>();
        pathRowRect.anchorMin = new Vector2(0f, 1f);
        pathRowRect.anchorMax = new Vector2(1f, 1f);
        pathRowRect.pivot = new Vector2(0.5f, 1f);
        // With stretched anchors, a width delta of -20 leaves a 10-unit margin on each side.
        pathRowRect.sizeDelta = new Vector2(-20f, 30f);
        pathRowRect.anchoredPosition = new Vector2(0f, -48f);

        var upButton = CreateButton("UpButton", pathRow.transform, "Up", GoUp);
        var upRect = upButton.GetComponent<RectTransform>();
        upRect.anchorMin = new Vector2(0f, 0f);
        upRect.anchorMax = new Vector2(0f, 1f);
        upRect.pivot = new Vector2(0f, 0.5f);
        upRect.sizeDelta = new Vector2(60f, 0f);
        upRect.anchoredPosition = Vector2.zero;

        var pathLabelObj = CreateUIObject("PathLabel", pathRow.transform);
        var pathLabelRect = pathLabelObj.GetComponent<RectTransform>();
        pathLabelRect.anchorMin = new Vector2(0f, 0f);
        pathLabelRect.anchorMax = new Vector2(1f, 1f);
        // A left offset of 68 clears the 60-wide Up button plus an 8-unit gap.
        pathLabelRect.offsetMin = new Vector2(68f, 0f);
        pathLabelRect.offsetMax = Vector2.zero;
        pathLabel = pathLabelObj.AddComponent<Text>();
        pathLabel.font = GetDefaultFont();
        pathLabel.fontSize = 16;
        pathLabel.alignment = TextAnchor.MiddleLeft;
        pathLabel.color = Color.white;
        pathLabel.horizontalOverflow = HorizontalWrapMode.Overflow;

        var searchRow = CreateUIObject("SearchRow", panel.transform);
        var searchRowRect = searchRow.GetComponent<RectTransform>();
        searchRowRect.anchorMin = new Vector2(0f, 1f);
        searchRowRect.anchorMax = new Vector2(1f, 1f);
        searchRowRect.pivot = new Vector2(0.5f, 1f);
        searchRowRect.sizeDelta = new Vector2(-20f, 32f);
        searchRowRect.anchoredPosition = new Vector2(0f, -84f);

        var searchImage = searchRow.AddComponent<Image>();
        searchImage.color = new Color(0f, 0f, 0f, 0.35f);

        var searchTextObj = CreateUIObject("SearchText", searchRow.transform);
        var searchTextRect = searchTextObj.GetComponent<RectTransform>();
        searchTextRect.anchorMin = Vector2.zero;
        searchTextRect.anchorMax = Vector2.one;
        searchTextRect.offsetMin = new Vector2(10f, 0f);
        searchTextRect.offsetMax = new Vector2(-10f, 0f);
        var searchText = searchTextObj.AddComponent<Text>();
        searchText.font = GetDefaultFont();
        searchText.fontSize = 16;
        searchText.alignment = TextAnchor.MiddleLeft;
        searchText.color = Color.white;
        searchText.horizontalOverflow = HorizontalWrapMode.Overflow;
        // Rich text is off so that characters such as angle brackets in the query show exactly as
        // typed.
        searchText.supportRichText = false;

        var placeholderObj = CreateUIObject("Placeholder", searchRow.transform);
        var placeholderRect = placeholderObj.GetComponent<RectTransform>();
        placeholderRect.anchorMin = Vector2.zero;
        placeholderRect.anchorMax = Vector2.one;
        placeholderRect.offsetMin = new Vector2(10f, 0f);
        placeholderRect.offsetMax = new Vector2(-10f, 0f);
        var placeholderText = placeholderObj.AddComponent<Text>();
        placeholderText.font = GetDefaultFont();
        placeholderText.fontSize = 16;
        placeholderText.alignment = TextAnchor.MiddleLeft;
        placeholderText.color = new Color(1f, 1f, 1f, 0.5f);
        placeholderText.fontStyle = FontStyle.Italic;
        placeholderText.text = "Search...";

        // Every edit fires onValueChanged, which calls OnSearchChanged, so the list is rebuilt on
        // each keystroke.
        searchField = searchRow.AddComponent<InputField>();
        searchField.targetGraphic = searchImage;
        searchField.textComponent = searchText;
        searchField.placeholder = placeholderText;
        searchField.onValueChanged.AddListener(OnSearchChanged);

        var scrollView = CreateUIObject("ScrollView", panel.transform);
        var scrollRect = scrollView.GetComponent<RectTransform>();
        scrollRect.anchorMin = new Vector2(0f, 0f);
        scrollRect.anchorMax = new Vector2(1f, 1f);
        // A bottom offset of 50 keeps the list above the Cancel button, which spans 10 to 42 from
        // the bottom. A top offset of 122 puts the list 6 units below the search row.
        scrollRect.offsetMin = new Vector2(10f, 50f);
        scrollRect.offsetMax = new Vector2(-10f, -122f);
        var scroll = scrollView.AddComponent<ScrollRect>();
        scroll.horizontal = false;
        scroll.vertical = true;
        var scrollImage = scrollView.AddComponent<Image>();
        scrollImage.color = new Color(0f, 0f, 0f, 0.25f);
        // The mask clips rows that are scrolled outside the view.
        scrollView.AddComponent<Mask>().showMaskGraphic = true;

        var content = CreateUIObject("Content", scrollView.transform);
        contentRoot = content.GetComponent<RectTransform>();
        contentRoot.anchorMin = new Vector2(0f, 1f);
        contentRoot.anchorMax = new Vector2(1f, 1f);
        contentRoot.pivot = new Vector2(0.5f, 1f);
        contentRoot.anchoredPosition = Vector2.zero;

        // The layout stacks rows with 2-unit gaps, and the fitter sizes Content to their total
        // height. For example, 10 rows give 10*40 + 9*2 = 418, and this height is what gives the
        // ScrollRect something to scroll.
        var layout = content.AddComponent<VerticalLayoutGroup>();
        layout.childForceExpandHeight = false;
        layout.childForceExpandWidth = true;
        layout.spacing = 2f;

        var fitter = content.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        scroll.content = contentRoot;

        var cancelButton = CreateButton("CancelButton", panel.transform, "Cancel", HandleCancel);
        var cancelRect = cancelButton.GetComponent<RectTransform>();
        cancelRect.anchorMin = new Vector2(1f, 0f);
        cancelRect.anchorMax = new Vector2(1f, 0f);
        cancelRect.pivot = new Vector2(1f, 0f);
        cancelRect.sizeDelta = new Vector2(100f, 32f);
        cancelRect.anchoredPosition = new Vector2(-10f, 10f);
    }

    /// <summary>
    /// Null becomes an empty string, so the whitespace check in Populate treats it as no filter.
    /// </summary>
    private static void OnSearchChanged(string value)
    {
        searchQuery = value ?? "";
        Populate();
    }

    /// <summary>
    /// Rebuilds the list from currentDirectory, allowedExtensions and searchQuery. Folders come
    /// first, then files, each group sorted by full path.
    /// </summary>
    private static void Populate()
    {
        // Returns when no browser is open, for example when called after Close.
        if (contentRoot == null)
        {
            return;
        }

        // Old rows are destroyed before new ones are added. Destroy takes effect at the end of the
        // frame.
        for (int i = contentRoot.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(contentRoot.GetChild(i).gameObject);
        }

        if (pathLabel != null)
        {
            pathLabel.text = currentDirectory;
        }

        List<string> directories = new List<string>();
        List<string> files = new List<string>();

        // A folder that cannot be listed yields an empty list instead of an error, so the user can
        // still go up.
        try
        {
            directories = Directory.GetDirectories(currentDirectory).OrderBy(d => d).ToList();
        }
        catch (UnauthorizedAccessException)
        {
            // Skip directories we cannot read.
        }
        catch (IOException)
        {
            // Skip unreadable folders too.
        }

        try
        {
            // A file is kept if its full path ends with any allowed extension, ignoring case. With
            // .png, photo.PNG matches but photo.png.bak does not.
            files = Directory.GetFiles(currentDirectory)
                .Where(f => allowedExtensions.Any(ext => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(f => f)
                .ToList();
        }
        catch (UnauthorizedAccessException)
        {
            // Skip unreadable files.
        }
        catch (IOException)
        {
            // Skip unreadable files.
        }

        // Whitespace-only queries do not filter. Otherwise only the name part is searched,
        // ignoring case, so the folder part of a path never produces a match.
        if (!string.IsNullOrWhiteSpace(searchQuery))
        {
            directories = directories
                .Where(d => Path.GetFileName(d).IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
            files = files
                .Where(f => Path.GetFileName(f).IndexOf(searchQuery, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        foreach (var dir in directories)
        {
            var label = "[DIR] " + Path.GetFileName(dir);
            // The lambda captures this row's dir, so clicking opens that folder and rebuilds the
            // list in place.
            CreateRow(label, () =>
            {
                currentDirectory = dir;
                Populate();
            });
        }

        foreach (var file in files)
        {
            CreateRow(Path.GetFileName(file), () =>
            {
                // The callback is copied first because Close clears onPicked. The picked file's
                // full path is then passed to it.
                var callback = onPicked;
                Close();
                callback?.Invoke(file);
            });
        }
    }

    /// <summary>
    /// At a root, GetParent returns null and nothing changes. Any exception is logged as a warning
    /// instead of propagating.
    /// </summary>
    private static void GoUp()
    {
        try
        {
            var parent = Directory.GetParent(currentDirectory);
            if (parent != null)
            {
                currentDirectory = parent.FullName;
                Populate();
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"InProcessFileBrowser: could not navigate up: {ex.Message}");
        }
    }

    /// <summary>
    /// The callback is copied before Close clears onCancelled, and it is invoked after the overlay
    /// is torn down.
    /// </summary>
    private static void HandleCancel()
    {
        var callback = onCancelled;
        Close();
        callback?.Invoke();
    }

    /// <summary>
    /// Rows are buttons under contentRoot. The LayoutElement pins their height to RowHeight, and
    /// the label is re-aligned left with a 24-unit indent and a 12-unit right margin.
    /// </summary>
    private static void CreateRow(string label, Action onClick)
    {
        var buttonObj = CreateButton("Row", contentRoot, label, onClick);
        var rt = buttonObj.GetComponent<RectTransform>();
        var le = buttonObj.AddComponent<LayoutElement>();
        le.preferredHeight = RowHeight;
        le.minHeight = RowHeight;
        var txt = buttonObj.GetComponentInChildren<Text>();
        txt.alignment = TextAnchor.MiddleLeft;
        txt.horizontalOverflow = HorizontalWrapMode.Overflow;
        txt.verticalOverflow = VerticalWrapMode.Truncate;
        var textRect = txt.rectTransform;
        textRect.offsetMin = new Vector2(24f, textRect.offsetMin.y);
        textRect.offsetMax = new Vector2(-12f, textRect.offsetMax.y);
    }

    /// <summary>
    /// Builds a grey button with a full-size, centered label child. The click handler wraps
    /// onClick, so a null action does nothing.
    /// </summary>
    private static GameObject CreateButton(string name, Transform parent, string label, Action onClick)
    {
        var root = CreateUIObject(name, parent);
        var image = root.AddComponent<Image>();
        image.color = new Color(0.22f, 0.22f, 0.22f, 1f);

        var button = root.AddComponent<Button>();
        button.onClick.AddListener(() => onClick?.Invoke());

        var textObj = CreateUIObject("Text", root.transform);
        var textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        var txt = textObj.AddComponent<Text>();
        txt.text = label;
        txt.font = GetDefaultFont();
        txt.fontSize = 16;
        txt.alignment = TextAnchor.MiddleCenter;
        txt.color = Color.white;

        return root;
    }

    private static GameObject CreateUIObject(string name, Transform parent)
    {
        // Passing false to SetParent keeps local layout values instead of converting from world
        // space.
        var obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(parent, false);
        return obj;
    }

    private static Font GetDefaultFont()
    {
        // Uses Unity's built-in legacy font, so no font asset has to be supplied.
        return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
    }
}
