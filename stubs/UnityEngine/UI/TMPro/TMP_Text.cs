// Stands in for the TextMeshPro package (TMPro): text components, font assets, link info and the text-changed event; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public static class MaterialReferenceManager
    {
        static readonly List<TMP_FontAsset> s_FontAssets = new List<TMP_FontAsset>();

        /// <summary>Registers a font asset for fallback lookups; a second registration is ignored.</summary>
        public static void AddFontAsset(TMP_FontAsset fontAsset)
        {
            if (fontAsset != null && !s_FontAssets.Contains(fontAsset)) s_FontAssets.Add(fontAsset);
        }
    }

    public class FastAction<A>
    {
        readonly List<Action<A>> m_Delegates = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!m_Delegates.Contains(rhs)) m_Delegates.Add(rhs);
        }

        public void Remove(Action<A> rhs) => m_Delegates.Remove(rhs);

        public void Call(A a)
        {
            foreach (var d in m_Delegates.ToArray()) d(a);
        }
    }

    public static class TMPro_EventManager
    {
        /// <summary>Raised with the text object after its text was regenerated (at the end-of-frame canvas update after a change).</summary>
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;

        public string GetLinkID() => linkId ?? "";
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        static readonly HashSet<TMP_Text> s_Changed = new HashSet<TMP_Text>();

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true;

        [NonSerialized] TMP_TextInfo m_TextInfo;
        [NonSerialized] string m_TextInfoSource;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (m_text == value) return;
                m_text = value;
                // This stub only drops the cached text info and queues the text-changed event.
                // TextMeshPro also marks vertices and layout dirty here, so layouts that read the
                // preferred sizes rebuild there but not here.
                MarkChanged();
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                if (m_fontAsset == value) return;
                m_fontAsset = value;
                MarkChanged();
            }
        }

        public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                if (m_fontSize == value) return;
                m_fontSize = value;
                MarkChanged();
            }
        }

        /// <summary>
        /// Unlike text, font and fontSize, changing alignment, wrapping, overflow or rich text
        /// queues no text-changed event in this stub. TextMeshPro regenerates the text for these
        /// changes too and raises the event once it has done so.
        /// </summary>
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }

        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }

        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }

        public bool richText { get => m_isRichText; set => m_isRichText = value; }

        /// <summary>Characters and links of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                // This stub rebuilds the info on demand whenever the text differs from the text it
                // was built from. In TextMeshPro, textInfo holds what the last mesh generation
                // produced, so it can lag behind text until ForceMeshUpdate or the next render.
                if (m_TextInfo == null || m_TextInfoSource != m_text) BuildTextInfo();
                return m_TextInfo;
            }
        }

        bool wraps => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;

        float wrapWidth => wraps && rectTransform != null && rectTransform.rect.width > 0f ? rectTransform.rect.width : float.PositiveInfinity;

        public virtual float preferredWidth => TextMeasure.Measure(m_text, m_fontSize, m_isRichText, float.PositiveInfinity).x;

        public virtual float preferredHeight => TextMeasure.Measure(m_text, m_fontSize, m_isRichText, wrapWidth).y;

        public virtual float minWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        /// <summary>Width unwrapped, height wrapped at the current width.</summary>
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float wrapAt = wraps ? width : float.PositiveInfinity;
            return TextMeasure.Measure(text, m_fontSize, m_isRichText, wrapAt);
        }

        /// <summary>Rebuilds the text information now; the text-changed event still comes at the canvas update.</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // TextMeshPro raises TEXT_CHANGED_EVENT during this call, when it regenerates the
            // mesh. This stub raises it only at the canvas update.
            BuildTextInfo();
        }

        void MarkChanged()
        {
            m_TextInfo = null;
            s_Changed.Add(this);
        }

        static TMP_Text()
        {
            Canvas.willRenderCanvases += FlushChanged;
        }

        /// <summary>Raises TEXT_CHANGED_EVENT once for each live text changed since the last canvas update.</summary>
        static void FlushChanged()
        {
            if (s_Changed.Count == 0) return;
            var changed = new List<TMP_Text>(s_Changed);
            s_Changed.Clear();
            foreach (var t in changed)
            {
                if (t != null && t.isActiveAndEnabled && t.gameObject.scene.IsValid()) TMPro_EventManager.TEXT_CHANGED_EVENT.Call(t);
            }
        }

        void BuildTextInfo()
        {
            var info = new TMP_TextInfo();
            var sourceIndex = new List<int>();
            string visible = TextMeasure.Visible(m_text, m_isRichText, sourceIndex);
            var links = new List<TMP_LinkInfo>();
            if (m_isRichText && !string.IsNullOrEmpty(m_text))
            {
                int search = 0;
                while (true)
                {
                    int open = m_text.IndexOf("<link", search, StringComparison.OrdinalIgnoreCase);
                    if (open < 0) break;
                    int openEnd = m_text.IndexOf('>', open);
                    if (openEnd < 0) break;
                    int close = m_text.IndexOf("</link>", openEnd, StringComparison.OrdinalIgnoreCase);
                    if (close < 0) close = m_text.Length;
                    string id = m_text.Substring(open + 5, openEnd - open - 5).Trim();
                    if (id.StartsWith("=")) id = id.Substring(1).Trim();
                    id = id.Trim('"', '\'');
                    int first = -1, count = 0;
                    for (int i = 0; i < sourceIndex.Count; i++)
                    {
                        if (sourceIndex[i] <= openEnd || sourceIndex[i] >= close) continue;
                        if (first < 0) first = i;
                        count++;
                    }
                    links.Add(new TMP_LinkInfo
                    {
                        linkId = id,
                        linkTextfirstCharacterIndex = Mathf.Max(first, 0),
                        linkTextLength = count,
                    });
                    search = close;
                }
            }
            info.linkInfo = links.ToArray();
            m_TextInfo = info;
            m_TextInfoSource = m_text;
        }

        /// <summary>The visible character under a point of the text's rectangle (local space), or -1; lines follow the alignment.</summary>
        internal int CharacterAt(Vector2 local)
        {
            RectTransform rt = rectTransform;
            if (rt == null) return -1;
            Rect rect = rt.rect;
            var glyphs = TextMeasure.Layout(m_text, m_fontSize, m_isRichText, wrapWidth, out Vector2 size);
            string name = m_textAlignment.ToString();
            float top = name.StartsWith("Top") ? rect.yMax
                : name.StartsWith("Bottom") || name.StartsWith("Baseline") ? rect.yMin + size.y
                : rect.center.y + size.y / 2f;
            // Width of each line, to place it by the horizontal alignment.
            var lineWidths = new Dictionary<float, float>();
            foreach (var g in glyphs)
                lineWidths[g.box.y] = Mathf.Max(lineWidths.TryGetValue(g.box.y, out float w) ? w : 0f, g.box.xMax);
            for (int i = 0; i < glyphs.Count; i++)
            {
                Rect box = glyphs[i].box;
                float lineWidth = lineWidths[box.y];
                float left = name.EndsWith("Right") ? rect.xMax - lineWidth
                    : name.EndsWith("Left") || name.EndsWith("Justified") || name.EndsWith("Flush") ? rect.xMin
                    : rect.center.x - lineWidth / 2f;
                var placed = new Rect(left + box.x, top - box.y - box.height, box.width, box.height);
                if (placed.Contains(local)) return i;
            }
            return -1;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Index in textInfo.linkInfo of the link under the screen position, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out Vector2 local)) return -1;
            int character = text.CharacterAt(local);
            if (character < 0) return -1;
            var links = text.textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
            {
                if (character >= links[i].linkTextfirstCharacterIndex && character < links[i].linkTextfirstCharacterIndex + links[i].linkTextLength)
                    return i;
            }
            return -1;
        }
    }
}

namespace TMPro.SpriteAssetUtilities
{
    public class TexturePacker_JsonArray
    {
    }
}
