// Stands in for the NativeGallery plugin (device photo gallery). The game only loads an image file it already has
// a path for (its own picker finds the file), so this reads that file from disk.
using UnityEngine;

public static class NativeGallery
{
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true,
        bool generateMipmaps = true, bool linearColorSpace = false)
    {
        return ImageFileLoader.Load(imagePath, maxSize, markTextureNonReadable, generateMipmaps, linearColorSpace);
    }
}
