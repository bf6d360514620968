// Shared by the NativeGallery and NativeCamera stand-ins: reads an image file from disk into a Texture2D through
// Texture2D.LoadImage, scaled down (bilinear) so that its longer side is at most maxSize when maxSize > 0.
using System;
using System.IO;
using UnityEngine;

internal static class ImageFileLoader
{
    internal static Texture2D Load(string imagePath, int maxSize, bool markTextureNonReadable, bool generateMipmaps, bool linearColorSpace)
    {
        // An empty path or a missing file only logs an error and gives null here, where the
        // NativeGallery and NativeCamera plugins throw an ArgumentException or a
        // FileNotFoundException.
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
        {
            Debug.LogError("Image not found at path: " + imagePath);
            return null;
        }

        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(imagePath);
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't read image at " + imagePath + ": " + e.Message);
            return null;
        }

        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
        if (!texture.LoadImage(bytes))
        {
            Debug.LogError("Couldn't load image at " + imagePath);
            UnityEngine.Object.Destroy(texture);
            return null;
        }

        int longer = Math.Max(texture.width, texture.height);
        if (maxSize > 0 && longer > maxSize)
        {
            float scale = (float)maxSize / longer;
            int width = Math.Max(1, (int)(texture.width * scale));
            int height = Math.Max(1, (int)(texture.height * scale));
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = texture.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
            UnityEngine.Object.Destroy(texture);
            texture = new Texture2D(width, height, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
            texture.SetPixels(pixels);
        }

        texture.Apply(generateMipmaps, markTextureNonReadable);
        return texture;
    }
}
