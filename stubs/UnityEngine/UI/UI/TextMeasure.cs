// Stands in for Unity's text generator (UI Text and TextMeshPro): a plain fixed-advance layout that gives text sizes and character places.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.UI
{
    /// <summary>
    /// Lays text out with every glyph half the font size wide and lines 1.2 font sizes high, wrapping words at the
    /// given width. Rich-text tags take no room. Sizes and hit tests of both text kinds come from here.
    /// </summary>
    internal static class TextMeasure
    {
        public const float AdvancePerSize = 0.5f;
        public const float LinePerSize = 1.2f;

        /// <summary>A laid-out visible character: its index in the source string and its box from the text's top-left (y down).</summary>
        public struct Glyph
        {
            public int sourceIndex;
            public Rect box;
        }

        public static Vector2 Measure(string text, float fontSize, bool richText, float wrapWidth)
        {
            var glyphs = Layout(text, fontSize, richText, wrapWidth, out Vector2 size);
            return size;
        }

        /// <summary>Strips rich-text tags (when richText), keeping for each visible character its index in the source.</summary>
        public static string Visible(string text, bool richText, List<int> sourceIndex)
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(text)) return "";
            for (int i = 0; i < text.Length; i++)
            {
                if (richText && text[i] == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(text.Substring(i + 1, close - i - 1)))
                    {
                        i = close;
                        continue;
                    }
                }
                sb.Append(text[i]);
                sourceIndex?.Add(i);
            }
            return sb.ToString();
        }

        static bool IsTag(string inner)
        {
            if (inner.Length == 0 || inner.Contains("<")) return false;
            char c = inner[0] == '/' ? (inner.Length > 1 ? inner[1] : ' ') : inner[0];
            return char.IsLetter(c) || c == '#';
        }

        public static List<Glyph> Layout(string text, float fontSize, bool richText, float wrapWidth, out Vector2 size)
        {
            var glyphs = new List<Glyph>();
            var sourceIndex = new List<int>();
            string visible = Visible(text, richText, sourceIndex);
            float advance = Mathf.Max(fontSize, 0f) * AdvancePerSize;
            float lineHeight = Mathf.Max(fontSize, 0f) * LinePerSize;
            if (visible.Length == 0)
            {
                size = Vector2.zero;
                return glyphs;
            }
            int maxColumns = advance > 0f && !float.IsInfinity(wrapWidth) && wrapWidth > 0f
                ? Mathf.Max(1, Mathf.FloorToInt(wrapWidth / advance + 0.001f))
                : int.MaxValue;
            int line = 0, column = 0, widest = 0;
            int i = 0;
            while (i < visible.Length)
            {
                char c = visible[i];
                if (c == '\n')
                {
                    line++;
                    column = 0;
                    i++;
                    continue;
                }
                // A word that does not fit on a started line moves to the next one.
                int wordEnd = i;
                while (wordEnd < visible.Length && !char.IsWhiteSpace(visible[wordEnd])) wordEnd++;
                int wordLength = wordEnd - i;
                if (wordLength > 0 && column > 0 && column + wordLength > maxColumns)
                {
                    line++;
                    column = 0;
                }
                if (c == ' ' && column == 0 && line > 0 && maxColumns != int.MaxValue && i > 0 && visible[i - 1] != '\n')
                {
                    i++;
                    continue;
                }
                if (column >= maxColumns)
                {
                    line++;
                    column = 0;
                }
                glyphs.Add(new Glyph { sourceIndex = sourceIndex[i], box = new Rect(column * advance, line * lineHeight, advance, lineHeight) });
                column++;
                if (column > widest) widest = column;
                i++;
            }
            size = new Vector2(widest * advance, (line + 1) * lineHeight);
            return glyphs;
        }
    }
}
