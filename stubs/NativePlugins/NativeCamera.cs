// Stands in for the NativeCamera plugin (device camera). The game captures through its own code and only loads the
// captured file, so this reads that file from disk.
using UnityEngine;

public static class NativeCamera
{
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true)
    {
        return ImageFileLoader.Load(imagePath, maxSize, markTextureNonReadable, true, false);
    }
}
