using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Square number boards (brake-distance boards, sector panels): black digits in a 3 x 5 pixel
    /// font, scaled up and centred on a white face inside a black border.
    /// </summary>
    public static class DorrilixNumberTextureFactory
    {
        /// <summary>Rows of each digit 0-9, top row first, three bits per row (left bit high).</summary>
        private static readonly int[][] Glyphs =
        {
            new[] { 7, 5, 5, 5, 7 }, new[] { 2, 6, 2, 2, 7 }, new[] { 7, 1, 7, 4, 7 }, new[] { 7, 1, 7, 1, 7 },
            new[] { 5, 5, 7, 1, 1 }, new[] { 7, 4, 7, 1, 7 }, new[] { 7, 4, 7, 5, 7 }, new[] { 7, 1, 2, 2, 2 },
            new[] { 7, 5, 7, 5, 7 }, new[] { 7, 5, 7, 1, 7 }
        };

        /// <summary>A new size x size texture showing the number's digits (a minus sign is dropped).</summary>
        public static Texture2D CreateNumberBoard(int number, int size)
        {
            size = Mathf.Max(size, 8);
            string digits = Mathf.Abs(number).ToString();
            var pixels = new Color[size * size];
            int border = Mathf.Max(1, size / 16);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    bool edge = x < border || y < border || x >= size - border || y >= size - border;
                    pixels[y * size + x] = edge ? Color.black : Color.white;
                }

            // Each digit is 3 cells wide with a 1-cell gap; the text fills at most 70% of the face.
            int cellsWide = digits.Length * 4 - 1;
            int cell = Mathf.Max(1, Mathf.Min(size * 7 / 10 / cellsWide, size * 7 / 10 / 5));
            int left = (size - cellsWide * cell) / 2;
            int top = (size + 5 * cell) / 2; // texture rows run bottom-up
            for (int d = 0; d < digits.Length; d++)
            {
                int[] glyph = Glyphs[digits[d] - '0'];
                for (int row = 0; row < 5; row++)
                    for (int col = 0; col < 3; col++)
                    {
                        if ((glyph[row] & (4 >> col)) == 0) continue;
                        int x0 = left + (d * 4 + col) * cell, y0 = top - (row + 1) * cell;
                        if (x0 < 0 || x0 + cell > size) continue;
                        for (int y = y0; y < y0 + cell; y++)
                            for (int x = x0; x < x0 + cell; x++)
                                pixels[y * size + x] = Color.black;
                    }
            }

            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "Dorrilix_Number_" + digits };
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }
    }
}
